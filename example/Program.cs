// The start: plays the host's part for the plug-ins in a game folder. It loads them as BepInEx does, builds
// the game's title screen, runs Unity's frames and gives them the player's input, read as commands from
// standard input (see README).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

static class Program
{
    static string _game;

    static void Main(string[] args)
    {
        _game = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
        if (args.Length > 1) SaveSystem.CloudQuota = long.Parse(args[1], CultureInfo.InvariantCulture);
        string plugins = Path.Combine(_game, "BepInEx", "plugins");
        Directory.CreateDirectory(plugins);
        Paths.ConfigPath = Path.Combine(_game, "BepInEx", "config");
        Directory.CreateDirectory(Paths.ConfigPath);

        // BepInEx's part: every plug-in class in the plugins folder goes on the loader's object, which
        // outlives the scenes.
        var manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        foreach (var dll in Directory.GetFiles(plugins, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
            foreach (var type in Assembly.LoadFrom(dll).GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
                manager.AddComponent(type);

        Title();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            if (verb == "quit") break;
            Run(verb, rest);
        }
    }

    static void Title()
    {
        Engine.LoadScene(() => TitleScreen.Build(_game));
        Engine.Run(5);
    }

    static void Run(string verb, string rest)
    {
        switch (verb)
        {
            case "frames": Engine.Run(int.Parse(rest)); break;
            case "start": FejdStartup.instance.ShowStartGame(); Engine.Run(2); break;
            case "click": Click(rest); break;
            case "type": Type(rest); break;
            case "key": Engine.Press((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); Settle(); break;
            case "screen": Screen(); break;
            case "console": Terminal.TryRunCommand(rest); break;
            case "scene": Scene(); break;
            case "title": Title(); break;
            default: Console.WriteLine("commands: frames N, start, click TEXT, click X Y, type TEXT, key NAME, screen, console LINE, scene, title, quit"); break;
        }
    }

    /// <summary>Runs frames until the queued input has been taken, and one more so the screen shows its effect.</summary>
    static void Settle()
    {
        while (Engine.InputPending) Engine.Run(1);
        Engine.Run(1);
    }

    static void Click(string target)
    {
        var xy = target.Split(' ');
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
        {
            Engine.Click(x, y);
        }
        else
        {
            // The last control drawn with that text is the one on top.
            var hit = Engine.Drawn.LastOrDefault(c => c.Text == target);
            if (hit == null) { Console.WriteLine("nothing on screen reads '" + target + "'"); return; }
            Engine.Click(hit.Rect.center.x, hit.Rect.center.y);
        }
        Settle();
    }

    /// <summary>Types into the field that has the keyboard; with none, the player clicks the first field on screen first.</summary>
    static void Type(string text)
    {
        var field = Engine.Drawn.FirstOrDefault(c => c.Kind == "field" || c.Kind == "password");
        if (!Engine.KeyboardTaken && field != null) Engine.Click(field.Rect.center.x, field.Rect.center.y);
        Engine.Type(text);
        Settle();
    }

    static void Screen()
    {
        foreach (var c in Engine.Drawn)
            Console.WriteLine("  " + c.Kind.PadRight(8) + " \"" + c.Text + "\" " + c.Rect + (c.Enabled ? "" : " (greyed)"));
    }

    /// <summary>What Skald has put in the scene: its own objects and the copies it made.</summary>
    static void Scene()
    {
        var roots = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .Where(t => t.parent == null && (t.name.StartsWith("Skald") || t.name.EndsWith("(Clone)")));
        foreach (var t in roots)
        {
            string line = "  " + t.name + " at " + t.position;
            var vis = t.GetComponent<VisEquipment>();
            if (vis != null)
            {
                var joint = t.GetComponentsInChildren<Transform>().FirstOrDefault(c => c.name == "SkaldJoint");
                var held = vis.m_rightItem != 0 ? ObjectDB.instance?.GetItemPrefab(vis.m_rightItem)?.name : null;
                line += ", holding " + (held ?? (joint != null ? "a joint" : "nothing"));
            }
            var animator = t.GetComponentInChildren<Animator>();
            if (animator != null) line += ", emote " + animator.currentState;
            Console.WriteLine(line);
        }
    }
}
