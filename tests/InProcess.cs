using System;
using System.IO;
using BepInEx;
using UnityEngine;
using Xunit;

namespace Skald.Tests
{
    /// <summary>
    /// The game stand-in run inside the test process, once for the whole "in-process" collection, as the
    /// example runs it: a game folder with servers.txt and Skald's servers.json written before anything
    /// reads them, Skald and Weedheim added to the loader's object, the title screen built.
    /// The plug-in keeps static state (Servers' one read of servers.json, Safety's reported sites, the
    /// Harmony patches, the logo cache), so every test that reads it runs in this one collection, one
    /// at a time, and each test that needs the scene rebuilds the title itself, so order does not matter.
    /// </summary>
    public sealed class InProcess : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "skald-inproc-" + Guid.NewGuid().ToString("N"));

        /// <summary>Friends for the sort test; community servers from two backends for the merge test.</summary>
        const string ServersTxt =
            "friends|-|Bravo|10.1.0.1:2456|3|10|0.217.46|no|yes|\n" +
            "friends|-|alpha|10.1.0.2:2456|3|10|0.216.999|yes|yes|\n" +
            "friends|-|charlie|10.1.0.3:2456|5|10|0.217.5|no|no|\n" +
            "friends|-|delta|10.1.0.4:2456|1|10||no|yes|\n" +
            "community|A|a0|10.2.0.1:2456|1|10|0.217.46|no|yes|2024-05-01T12:00:00Z\n" +
            "community|A|x-old|10.2.0.9:2456|1|10|0.217.46|no|yes|2024-05-01T10:00:00Z\n" +
            "community|A|y-new|10.2.0.8:2456|1|10|0.217.46|no|yes|2024-05-01T12:00:00Z\n" +
            "community|A|a3|10.2.0.3:2456|1|10|0.217.46|no|yes|2024-05-01T12:00:00Z\n" +
            "community|A|a4|10.2.0.4:2456|1|10|0.217.46|no|yes|2024-05-01T12:00:00Z\n" +
            "community|B|b0|10.2.0.5:2456|1|10|0.217.46|no|yes|2024-05-01T12:00:00Z\n" +
            "community|B|b1|10.2.0.6:2456|1|10|0.217.46|no|yes|2024-05-01T12:00:00Z\n" +
            "community|B|x-new|10.2.0.9:2456|1|10|0.217.46|no|yes|2024-05-01T11:00:00Z\n" +
            "community|B|y-old|10.2.0.8:2456|1|10|0.217.46|no|yes|2024-05-01T09:00:00Z\n";

        public string ConfigPath => Path.Combine(Folder, "BepInEx", "config");

        public InProcess()
        {
            Directory.CreateDirectory(Path.Combine(ConfigPath, "Skald"));
            Paths.ConfigPath = ConfigPath;
            File.WriteAllText(Path.Combine(Folder, "servers.txt"), ServersTxt);
            // Servers reads this once per process, on its first use: it must be there before the plug-in is.
            File.WriteAllText(Path.Combine(ConfigPath, "Skald", "servers.json"), StoredRules.ServersJson);

            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            manager.AddComponent<BRATAVIK.Skald.SkaldPlugin>();
            manager.AddComponent<Weedheim.WeedheimMod>();
            Title();
        }

        /// <summary>Loads the title screen again, as after leaving a world, and lets it settle.</summary>
        public void Title()
        {
            Engine.LoadScene(() => TitleScreen.Build(Folder));
            Engine.Run(5);
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("in-process")]
    public sealed class InProcessCollection : ICollectionFixture<InProcess> { }
}
