// Stand-in for the game's own code (not the real game): plain behaviour, only what Skald and the example call.
// The world modifier controls: a few sliders and switches, built by ServerOptionsGUI's Awake; each world keeps
// its values in its world file (see Saves.cs): a non-default slider as "Combat=Hard", a switch that is on as "NoMap=on".
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public enum WorldModifiers { Combat, DeathPenalty, Resources, Raids, Portals }

public enum WorldModifierOption { Default, None, MuchLess, Less, More, MuchMore, VeryEasy, Easy, Hard, VeryHard, Casual, Hardcore }

public enum WorldPresets { Normal, Casual, Easy, Hard, Hardcore, Hammer, Immersive }

public class KeyUI : MonoBehaviour { }

public class KeySlider : KeyUI
{
    public class SliderSetting
    {
        public string m_name;
        public WorldModifierOption m_modifierValue;
    }

    public WorldModifiers m_modifier;
    public List<SliderSetting> m_settings = new List<SliderSetting>();
    WorldModifierOption m_value;

    public WorldModifierOption GetValue() => m_value;
    public void SetValue(WorldModifierOption value) => m_value = value;
}

// A switch: its Toggle is on the parent object, its label a TMP_Text child.
public class KeyToggle : KeyUI
{
    public string m_enabledKey;
    internal Toggle Toggle => GetComponentInParent<Toggle>(true);
}

public class ServerOptionsGUI : MonoBehaviour
{
    public static ServerOptionsGUI m_instance;
    private static KeyUI[] m_modifiers;

    static readonly (WorldModifiers, string)[] Sliders =
    {
        (WorldModifiers.Combat, "VeryEasy Easy Default Hard VeryHard"),
        (WorldModifiers.DeathPenalty, "Casual VeryEasy Easy Default Hard Hardcore"),
        (WorldModifiers.Resources, "MuchLess Less Default More MuchMore"),
        (WorldModifiers.Raids, "None Less Default More"),
        (WorldModifiers.Portals, "Casual Default Hard VeryHard"),
    };

    static readonly (string, string)[] Switches = { ("NoBuildCost", "No Build Cost"), ("PassiveMobs", "Passive Enemies"), ("NoMap", "No Map") };

    static readonly Dictionary<WorldPresets, string> Presets = new Dictionary<WorldPresets, string>
    {
        { WorldPresets.Normal, "" },
        { WorldPresets.Casual, "Combat=VeryEasy DeathPenalty=Casual Resources=More Raids=None Portals=Casual PassiveMobs=on" },
        { WorldPresets.Easy, "Combat=Easy DeathPenalty=Easy Resources=More Raids=Less" },
        { WorldPresets.Hard, "Combat=Hard DeathPenalty=Hard Raids=More" },
        { WorldPresets.Hardcore, "Combat=VeryHard DeathPenalty=Hardcore Portals=VeryHard NoMap=on" },
        { WorldPresets.Hammer, "NoBuildCost=on Raids=None PassiveMobs=on" },
        { WorldPresets.Immersive, "Portals=VeryHard NoMap=on" },
    };

    void Awake()
    {
        m_instance = this;
        var controls = new List<KeyUI>();
        foreach (var (modifier, options) in Sliders)
        {
            var slider = Child("Slider" + modifier, transform).AddComponent<KeySlider>();
            slider.m_modifier = modifier;
            foreach (string o in options.Split(' '))
                slider.m_settings.Add(new KeySlider.SliderSetting { m_name = "$modifier_" + o.ToLowerInvariant(), m_modifierValue = (WorldModifierOption)Enum.Parse(typeof(WorldModifierOption), o) });
            controls.Add(slider);
        }
        foreach (var (key, label) in Switches)
        {
            var toggle = Child("Toggle" + key, transform);
            toggle.AddComponent<Toggle>();
            var keyToggle = Child("Key", toggle.transform).AddComponent<KeyToggle>();
            keyToggle.m_enabledKey = key;
            Child("Label", keyToggle.transform).AddComponent<TextMeshProUGUI>().text = label;
            controls.Add(keyToggle);
        }
        m_modifiers = controls.ToArray();
    }

    void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    static string Describe(Dictionary<string, string> values) =>
        values.Count == 0 ? "all normal" : string.Join(", ", values.Select(kv => kv.Key + "=" + kv.Value));

    static void Show(Dictionary<string, string> values)
    {
        foreach (var ui in m_modifiers)
        {
            if (ui is KeySlider s)
                s.SetValue(values.TryGetValue(s.m_modifier.ToString(), out string v) ? (WorldModifierOption)Enum.Parse(typeof(WorldModifierOption), v) : WorldModifierOption.Default);
            else if (ui is KeyToggle t)
                t.Toggle.isOn = values.ContainsKey(t.m_enabledKey);
        }
    }

    // Puts the world's values into the controls.
    public void ReadKeys(World world)
    {
        Show(world.m_settings);
        Console.WriteLine("[game] world modifiers of '" + world.m_name + "' shown: " + Describe(world.m_settings));
    }

    // Puts a preset's values into the controls (the world keeps its own until SetKeys).
    public void SetPreset(World world, WorldPresets preset)
    {
        var values = Presets[preset].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
        Show(values);
        Console.WriteLine("[game] preset " + preset + " shown for '" + world.m_name + "': " + Describe(values));
    }

    // Writes the controls' values into the world and its file.
    public void SetKeys(World world)
    {
        world.m_settings.Clear();
        foreach (var ui in m_modifiers)
        {
            if (ui is KeySlider s && s.GetValue() != WorldModifierOption.Default) world.m_settings[s.m_modifier.ToString()] = s.GetValue().ToString();
            else if (ui is KeyToggle t && t.Toggle.isOn) world.m_settings[t.m_enabledKey] = "on";
        }
        world.Save();
        Console.WriteLine("[game] world modifiers of '" + world.m_name + "' saved: " + Describe(world.m_settings));
    }
}
