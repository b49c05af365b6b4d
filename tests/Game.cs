using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Skald.Tests
{
    /// <summary>
    /// A game folder with Skald installed in BepInEx/plugins, as a player installs it, and the example
    /// started on it in a process of its own, so every run is a fresh start of the game.
    /// </summary>
    internal sealed class Game : IDisposable
    {
        static readonly string Bin = AppContext.BaseDirectory;

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "skald-" + Guid.NewGuid().ToString("N"));

        /// <summary>The cloud storage quota in bytes handed to the example, when set.</summary>
        public long? CloudQuota;

        public Game(bool weedheim = false)
        {
            string plugins = File("BepInEx", "plugins");
            Directory.CreateDirectory(plugins);
            foreach (var name in weedheim ? new[] { "Skald.dll", "bratavik_logo.png", "bratavik_menu.ogg", "Weedheim.dll" }
                                          : new[] { "Skald.dll", "bratavik_logo.png", "bratavik_menu.ogg" })
                System.IO.File.Copy(Path.Combine(Bin, name), Path.Combine(plugins, name));
        }

        /// <summary>A path inside the game folder.</summary>
        public string File(params string[] parts) => Path.Combine(Folder, Path.Combine(parts));

        /// <summary>Writes a file inside the game folder, making its folder first.</summary>
        public void Write(string relative, string text)
        {
            string path = File(relative.Split('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
        }

        /// <summary>Starts the example, feeds it the commands and quit, and returns all it printed.</summary>
        public string Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Path.Combine(Bin, "SkaldExample.dll"));
            start.ArgumentList.Add(Folder);
            if (CloudQuota.HasValue) start.ArgumentList.Add(CloudQuota.Value.ToString());
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000), "the example did not finish");
            Assert.True(process.ExitCode == 0, "the example failed:\n" + output + error.Result);
            return output + error.Result;
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
