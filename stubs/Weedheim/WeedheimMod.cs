// Stand-in for the optional Weedheim mod (not the real one): only the prefabs Skald looks up.
// Its item prefabs reach ObjectDB each time ObjectDB wakes; the mouth smoke is a public static field.
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Weedheim
{
    [BepInPlugin("CyvaNix.Weedheim", "Weedheim", "1.0.0")]
    public class WeedheimMod : BaseUnityPlugin
    {
        public static GameObject spliffMouthSmoke;
        static readonly List<GameObject> Prefabs = new List<GameObject>();

        void Awake()
        {
            if (spliffMouthSmoke == null)
            {
                // Prefabs sit under an inactive holder that survives title reloads, so they never
                // wake, update or show as scene objects.
                var holder = new GameObject("WeedheimPrefabs");
                holder.SetActive(false);
                DontDestroyOnLoad(holder);

                Prefabs.Add(Item(holder, "LokisMagicalBong", "$item_lokismagicalbong", ItemDrop.ItemData.ItemType.Misc));
                foreach (string joint in new[] { "jointbadger", "jointcherry", "jointdesire", "jointkush",
                                                 "jointlights", "jointmystic", "jointpoison", "jointwidow" })
                    Prefabs.Add(Item(holder, joint, "$item_" + joint, ItemDrop.ItemData.ItemType.Consumable));

                spliffMouthSmoke = Child(holder, "spliffMouthSmoke");

                new Harmony("CyvaNix.Weedheim").Patch(AccessTools.Method(typeof(ObjectDB), "Awake"),
                    postfix: new HarmonyMethod(typeof(WeedheimMod), nameof(AddItems)));
            }
            Logger.LogInfo("Weedheim stand-in loaded: " + Prefabs.Count + " items.");
        }

        static GameObject Child(GameObject holder, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(holder.transform, false);
            return go;
        }

        // An item prefab: an ItemDrop with its data, plus a rigidbody and a collider, as dropped items have.
        static GameObject Item(GameObject holder, string name, string token, ItemDrop.ItemData.ItemType type)
        {
            GameObject go = Child(holder, name);
            ItemDrop drop = go.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = token;
            drop.m_itemData.m_shared.m_itemType = type;
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>();
            return go;
        }

        // Postfix on ObjectDB.Awake.
        static void AddItems(ObjectDB __instance)
        {
            foreach (GameObject prefab in Prefabs)
                if (!__instance.m_items.Contains(prefab)) __instance.m_items.Add(prefab);
        }
    }
}
