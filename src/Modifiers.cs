using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Drives Valheim's own World Modifier controls.
    ///
    /// Skald draws none of that layout itself. Instead it walks the array of
    /// controls the game builds, lifts the label and the allowed values off
    /// each one, and leaves every load, write and preset to the game's own
    /// ReadKeys, SetKeys and SetPreset. Every failure is caught and leaves the
    /// game exactly as it was.
    /// </summary>
    internal static class Modifiers
    {
        /// <summary>One click on a slider: a label and the value it means.</summary>
        internal sealed class Option
        {
            public string Name;
            public WorldModifierOption Value;
        }

        /// <summary>
        /// A KeySlider with its label and the values it allows.
        /// </summary>
        internal sealed class Slider
        {
            public KeySlider Key;
            public WorldModifiers Modifier;
            public string Label;
            public readonly List<Option> Options = new List<Option>();

            /// <summary>
            /// Returns -1 when the value is not one of this slider's options, so callers must
            /// handle that case.
            /// </summary>
            public int IndexOf(WorldModifierOption v)
            {
                for (int i = 0; i < Options.Count; i++) if (Options[i].Value == v) return i;
                return -1;
            }
        }

        /// <summary>An On/Off switch and the Toggle behind it.</summary>
        internal sealed class Switch
        {
            public KeyToggle Key;
            public Toggle Control;
            public string Label;
        }

        static readonly List<Slider> SliderList = new List<Slider>();
        static readonly List<Switch> SwitchList = new List<Switch>();

        /// <summary>The controls found by the last successful read of the game's array.</summary>
        internal static List<Slider> Sliders { get { return SliderList; } }
        internal static List<Switch> Switches { get { return SwitchList; } }

        /// <summary>
        /// The preset buttons, in the order they are offered.
        /// </summary>
        internal static readonly WorldPresets[] Presets = new WorldPresets[]
        {
            WorldPresets.Casual, WorldPresets.Easy, WorldPresets.Hard,
            WorldPresets.Hardcore, WorldPresets.Hammer, WorldPresets.Immersive,
        };

        /// <summary>
        /// Looked up once and reused. A null result means the field is missing, which Resolve
        /// reports as a failure.
        /// </summary>
        static FieldInfo _modifiersField;

        /// <summary>
        /// Once this is set, Resolve returns false without retrying until Invalidate clears it, so
        /// a layout mismatch is warned about once.
        /// </summary>
        static bool _broken;

        /// <summary>True once a layout mismatch has been reported for this session.</summary>
        internal static bool Unavailable { get { return _broken; } }

        /// <summary>
        /// A readable name for a preset: Hammer is shown as "Hammer Mode", the
        /// rest by their own names.
        /// </summary>
        internal static string PresetName(WorldPresets p)
        {
            if (p == WorldPresets.Hammer) return "Hammer Mode";
            return p.ToString();
        }

        static bool Resolve()
        {
            if (_broken) return false;
            // A non-empty list counts as already resolved, so the game's array is read only once
            // until Invalidate is called.
            if (SliderList.Count > 0) return true;

            try
            {
                // The options GUI can exist while inactive, so the search includes inactive
                // objects. If it does not exist yet, the result is a plain false without marking
                // anything broken.
                if (ServerOptionsGUI.m_instance == null &&
                    UnityEngine.Object.FindFirstObjectByType<ServerOptionsGUI>(FindObjectsInactive.Include) == null)
                    return false;

                if (_modifiersField == null)
                    _modifiersField = typeof(ServerOptionsGUI).GetField("m_modifiers", BindingFlags.NonPublic | BindingFlags.Static);

                // The field is static and is read with a null target. A type other than KeyUI[]
                // becomes null and is reported as not built.
                var array = _modifiersField != null ? _modifiersField.GetValue(null) as KeyUI[] : null;
                if (array == null || array.Length == 0) { Fail("the game's modifier controls have not been built"); return false; }

                // Both lists are cleared before refilling so that an earlier partial read never
                // leaves stale entries.
                SliderList.Clear();
                SwitchList.Clear();

                foreach (var ui in array)
                {
                    var slider = ui as KeySlider;
                    if (slider != null)
                    {
                        var s = new Slider { Key = slider, Modifier = slider.m_modifier, Label = Pretty(slider.m_modifier) };
                        if (slider.m_settings != null)
                            foreach (var setting in slider.m_settings)
                                s.Options.Add(new Option { Name = Localize(setting.m_name), Value = setting.m_modifierValue });
                        // A slider with no settings would give the user no values to pick, so it
                        // is dropped.
                        if (s.Options.Count > 0) SliderList.Add(s);
                        continue;
                    }

                    var sw = ui as KeyToggle;
                    // Controls that are neither sliders nor toggles are skipped without complaint.
                    if (sw == null) continue;
                    var text = sw.GetComponentInChildren<TMP_Text>();
                    SwitchList.Add(new Switch
                    {
                        Key = sw,
                        Control = sw.GetComponentInParent<Toggle>(true),
                        Label = text != null && !string.IsNullOrEmpty(text.text) ? text.text : Pretty(sw.m_enabledKey),
                    });
                }

                // Switches alone are not enough. With no sliders the whole feature is treated as
                // unavailable.
                if (SliderList.Count == 0) { Fail("no modifier sliders could be read"); return false; }
                return true;
            }
            catch (Exception e)
            {
                Safety.Failed("Modifiers.Resolve", e);
                _broken = true;
                return false;
            }
        }

        static void Fail(string what)
        {
            _broken = true;
            Safety.Warn("Modifiers.Unavailable", what + ", so Skald cannot show World Modifiers. Nothing has been changed. This is a bug in Skald, most likely after a game update; please report it.");
        }

        /// <summary>
        /// Forgets the controls found so far, so the next call reads the game's
        /// array again.
        /// </summary>
        internal static void Invalidate()
        {
            SliderList.Clear();
            SwitchList.Clear();
            // Clearing _broken gives a later read another chance, for example once the game's
            // controls have been rebuilt.
            _broken = false;
        }

        internal static bool Available() { return Resolve(); }

        static string Localize(string token)
        {
            if (string.IsNullOrEmpty(token)) return "";
            // If localisation is not ready or it throws, the raw token is shown rather than
            // nothing.
            try { return Localization.instance != null ? Localization.instance.Localize(token) : token; }
            catch { return token; }
        }

        /// <summary>Fallback for a label that cannot be read off the control.</summary>
        static string Pretty(object value)
        {
            var raw = value?.ToString() ?? "";
            if (raw.Length == 0) return raw;

            var sb = new StringBuilder(raw.Length + 4);
            for (int i = 0; i < raw.Length; i++)
            {
                // Inserts a space at each lower-to-upper boundary. For example, "CombatDifficulty"
                // becomes "Combat Difficulty", while a run of capitals such as "PVP" stays
                // together.
                if (i > 0 && char.IsUpper(raw[i]) && !char.IsUpper(raw[i - 1])) sb.Append(' ');
                sb.Append(i == 0 ? char.ToUpper(raw[i]) : raw[i]);
            }
            return sb.ToString();
        }

        internal static WorldModifierOption ValueOf(Slider s)
        {
            try { return s.Key.GetValue(); }
            catch (Exception e) { Safety.Failed("Modifiers.ValueOf", e); return WorldModifierOption.Default; }
        }

        /// <summary>Sets the value through the game's own control.</summary>
        internal static void Set(Slider s, WorldModifierOption value)
        {
            try { s.Key.SetValue(value); }
            catch (Exception e) { Safety.Failed("Modifiers.Set", e); }
        }

        internal static bool IsOn(Switch t)
        {
            // A missing Toggle reads as off.
            try { return t.Control != null && t.Control.isOn; }
            catch (Exception e) { Safety.Failed("Modifiers.IsOn", e); return false; }
        }

        internal static void Toggle(Switch t, bool on)
        {
            try { if (t.Control != null) t.Control.isOn = on; }
            catch (Exception e) { Safety.Failed("Modifiers.Toggle", e); }
        }

        /// <summary>
        /// Loads the world's modifiers into the controls through the game's own
        /// ReadKeys, which Skald has no business reimplementing.
        /// </summary>
        internal static void Load(World world)
        {
            if (!Resolve() || world == null) return;
            // These checks are made before anything is loaded. A null world or an unresolved
            // layout does nothing, and no partial load is attempted.
            try { ServerOptionsGUI.m_instance?.ReadKeys(world); }
            catch (Exception e) { Safety.Failed("Modifiers.Load", e); }
        }

        /// <summary>
        /// Applies a preset through Valheim's own SetPreset.
        /// </summary>
        internal static void ApplyPreset(World world, WorldPresets preset)
        {
            if (!Resolve() || world == null) return;
            try { ServerOptionsGUI.m_instance?.SetPreset(world, preset); }
            catch (Exception e) { Safety.Failed("Modifiers.ApplyPreset", e); }
        }

        internal static void Commit(World world)
        {
            if (!Resolve() || world == null) return;
            try { ServerOptionsGUI.m_instance?.SetKeys(world); }
            catch (Exception e) { Safety.Failed("Modifiers.Commit", e); }
        }
    }
}
