// Stand-in for the game's own code (not the real game): plain behaviour, only what Skald and the example call.
// The item database, items, the player prefab's parts and the character creator's colour ranges.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    // A hash that is the same on every run (32-bit FNV-1a over the characters).
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in text) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public class PieceTable
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, Chest, Legs, Helmet, Shoulder, Tool, Customization, Misc }

        public class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
            public PieceTable m_buildPieces;
        }

        public SharedData m_shared = new SharedData();
    }

    public ItemData m_itemData = new ItemData();
}

// The item database: a scene object; other mods add their items in its Awake.
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        instance = this;
        System.Console.WriteLine("[game] ObjectDB up with " + m_items.Count + " items");
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i != null && i.name == name);

    public GameObject GetItemPrefab(int hash) => m_items.FirstOrDefault(i => i != null && i.name.GetStableHashCode() == hash);

    public List<ItemDrop> GetAllItems(ItemDrop.ItemData.ItemType type, string startWith) =>
        m_items.Where(i => i != null).Select(i => i.GetComponent<ItemDrop>())
            .Where(d => d != null && d.m_itemData.m_shared.m_itemType == type && d.name.StartsWith(startWith)).ToList();
}

public class Player : MonoBehaviour { }

// What a character wears and holds, kept as set (item name hashes, see GetStableHashCode).
public class VisEquipment : MonoBehaviour
{
    public Transform m_rightHand;
    public int m_model;
    public int m_hairItem, m_beardItem, m_chestItem, m_legItem, m_helmetItem;
    public int m_shoulderItem, m_shoulderItemVariant, m_shoulderItemQuality;
    public int m_rightItem, m_rightItemVariant;
    public Vector3 m_skinColor, m_hairColor;

    public void SetModel(int index) => m_model = index;
    public void SetHairItem(int hash) => m_hairItem = hash;
    public void SetBeardItem(int hash) => m_beardItem = hash;
    public void SetSkinColor(Vector3 color) => m_skinColor = color;
    public void SetHairColor(Vector3 color) => m_hairColor = color;
    public void SetChestItem(int hash) => m_chestItem = hash;
    public void SetLegItem(int hash) => m_legItem = hash;
    public void SetHelmetItem(int hash) => m_helmetItem = hash;

    public void SetShoulderItem(int hash, int variant, int quality)
    {
        m_shoulderItem = hash;
        m_shoulderItemVariant = variant;
        m_shoulderItemQuality = quality;
    }

    public void SetRightItem(int hash, int variant)
    {
        m_rightItem = hash;
        m_rightItemVariant = variant;
    }
}

// The character creator's colour ranges.
public class PlayerCustomizaton : MonoBehaviour
{
    public Color m_skinColor0 = new Color(1f, 0.88f, 0.78f);
    public Color m_skinColor1 = new Color(0.5f, 0.36f, 0.26f);
    public Color m_hairColor0 = new Color(1f, 0.93f, 0.7f);
    public Color m_hairColor1 = new Color(0.18f, 0.11f, 0.07f);
    public float m_hairMinLevel = 0.1f;
    public float m_hairMaxLevel = 1f;
}

// A networked object's view; m_forceDisableInit keeps new ones from initialising.
public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;
}
