using System;
using System.Collections.Generic;
using UnityEngine;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Everything about a character's looks that can be drawn at random. Hair and beard come from the
    /// game's own item lists, the colour ranges from the character creator, and the armour pieces from
    /// the fixed lists below.
    ///
    /// An item that no longer exists just draws nothing, which is the safe way for an out-of-date list
    /// to fail.
    /// </summary>
    internal class Wardrobe
    {
        /// <summary>
        /// The hair and beard lists are filled before the palette, and both only once per Build, so
        /// a new Wardrobe is needed to pick up items or colour ranges that appear later.
        /// </summary>
        public static Wardrobe Build()
        {
            Wardrobe w = new Wardrobe();
            w.LoadHair();
            w.LoadPalette();
            return w;
        }

        /// <summary>
        /// Hair and beard come out of the game's own customization items, so only names the game actually
        /// has are ever drawn.
        /// </summary>
        private void LoadHair()
        {
            try
            {
                // Before ObjectDB exists both lists stay empty, and Hair and Beard then fall back
                // to "HairNone" and "BeardNone".
                if (ObjectDB.instance == null)
                {
                    return;
                }

                Collect(ObjectDB.instance.GetAllItems(ItemDrop.ItemData.ItemType.Customization, "Hair"), Hairs);
                Collect(ObjectDB.instance.GetAllItems(ItemDrop.ItemData.ItemType.Customization, "Beard"), Beards);
            }
            catch (Exception ex)
            {
                Safety.Failed("Wardrobe.LoadHair", ex);
            }
        }

        /// <summary>
        /// Adds only non-null items whose name is non-empty and contains no underscore. A null list
        /// adds nothing, and names already in the list are not checked for, so a repeat makes that
        /// name more likely to be drawn.
        /// </summary>
        private static void Collect(List<ItemDrop> items, List<string> into)
        {
            if (items is null)
            {
                return;
            }

            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop item = items[i];
                if (item == null)
                {
                    continue;
                }

                string name = item.name;
                if (!string.IsNullOrEmpty(name) && name.IndexOf('_') < 0)
                {
                    into.Add(name);
                }
            }
        }

        /// <summary>
        /// The skin and hair colour ranges come from the character creator's own component rather than
        /// being restated here, so the title screen can never produce a colour the creator itself would
        /// not have served.
        /// </summary>
        private void LoadPalette()
        {
            try
            {
                // Inactive objects are included in the search, so the creator's component is found
                // even while its panel is hidden.
                PlayerCustomizaton customiser = UnityEngine.Object.FindFirstObjectByType<PlayerCustomizaton>(FindObjectsInactive.Include);
                if (customiser == null)
                {
                    return;
                }

                _skin0 = customiser.m_skinColor0;
                _skin1 = customiser.m_skinColor1;
                _hair0 = customiser.m_hairColor0;
                _hair1 = customiser.m_hairColor1;
                _hairMin = customiser.m_hairMinLevel;
                _hairMax = customiser.m_hairMaxLevel;
            }
            catch (Exception ex)
            {
                // The defaults below stay in use.
                Safety.Warn("Wardrobe.Palette", "could not read the character creator's colour ranges (" + ex.Message + "), using defaults.");
            }
        }

        public string Hair(System.Random rng)
        {
            // An empty list gives the fixed "HairNone" name instead of letting rng.Next(0) hand
            // back index 0 on an empty list.
            return Hairs.Count > 0 ? Hairs[rng.Next(Hairs.Count)] : "HairNone";
        }

        public string Beard(System.Random rng)
        {
            return Beards.Count > 0 ? Beards[rng.Next(Beards.Count)] : "BeardNone";
        }

        /// <summary>
        /// The set must hold at least one name: an empty array makes the index zero and the lookup
        /// throws.
        /// </summary>
        public string Pick(string[] set, System.Random rng)
        {
            return set[rng.Next(set.Length)];
        }

        /// <summary>
        /// A value between the character creator's two skin tones.
        /// </summary>
        public Vector3 SkinColor(System.Random rng)
        {
            Color c = Color.Lerp(_skin0, _skin1, (float)rng.NextDouble());
            return new Vector3(c.r, c.g, c.b);
        }

        public Vector3 HairColor(System.Random rng)
        {
            // The tint is a random point between the two hair colours, scaled by a brightness
            // drawn between _hairMin and _hairMax. With the defaults, a brightness draw of 0.5
            // gives 0.55, so the chosen tint is taken at 55% strength.
            Color c = Color.Lerp(_hair0, _hair1, (float)rng.NextDouble()) * Mathf.Lerp(_hairMin, _hairMax, (float)rng.NextDouble());
            return new Vector3(c.r, c.g, c.b);
        }

        public readonly List<string> Hairs = new List<string>();
        public readonly List<string> Beards = new List<string>();

        public readonly string[] Chests = { "ArmorRagsChest", "ArmorLeatherChest", "ArmorTrollLeatherChest", "ArmorBronzeChest", "ArmorIronChest", "ArmorFenringChest" };
        public readonly string[] Legs = { "ArmorRagsLegs", "ArmorLeatherLegs", "ArmorTrollLeatherLegs", "ArmorBronzeLegs", "ArmorIronLegs", "ArmorFenringLegs" };
        public readonly string[] Helmets = { "HelmetLeather", "HelmetBronze", "HelmetTrollLeather", "HelmetDverger", "HelmetFenring", "HelmetOdin" };
        public readonly string[] Capes = { "CapeDeerHide", "CapeTrollHide", "CapeWolf", "CapeLinen", "CapeOdin" };

        /// <summary>
        /// Defaults, used only if the live ones cannot be read.
        /// </summary>
        private Color _skin0 = new Color(0.98f, 0.87f, 0.77f);
        private Color _skin1 = new Color(0.55f, 0.4f, 0.3f);
        private Color _hair0 = new Color(0.95f, 0.9f, 0.72f);
        private Color _hair1 = new Color(0.2f, 0.13f, 0.09f);
        private float _hairMin = 0.1f;
        private float _hairMax = 1f;
    }
}
