// Stand-in for BepInEx's logging (not the real one): only what Skald calls.
// Each call prints one entry at once to the console, as "[Info   :  Skald] message".
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        void Write(string level, object data) => Console.Out.WriteLine("[" + level.PadRight(7) + ":  " + SourceName + "] " + data);
    }
}
