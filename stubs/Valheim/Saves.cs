// Stand-in for the game's own code (not the real game): plain behaviour, only what Skald and the example call.
//
// Saves are files in the game folder (TitleScreen.Build sets it):
//   worlds_local/NAME.fwl            a world, text: "seed=SEED", then one "Key=Value" line per world modifier
//   worlds_cloud/NAME.fwl            the same, stored "in the cloud"
//   worlds_*/NAME.fwl.STAMP.old      a backup of world NAME (any STAMP), beside it in either folder
// SaveSystem.CloudQuota (bytes, default unlimited) caps what the cloud folder may hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public static class FileHelpers
{
    public enum FileSource { Local, Cloud }
}

public static class FileSourceHelper
{
    public static bool IsCloud(FileHelpers.FileSource source) => source == FileHelpers.FileSource.Cloud;
}

public enum SaveDataType { World }

public class World
{
    public string m_name;
    public string m_worldName;
    public string m_seedName;
    public FileHelpers.FileSource m_fileSource;
    // World modifier values (slider and switch keys), kept in the world file.
    internal Dictionary<string, string> m_settings = new Dictionary<string, string>();

    internal string FilePath => SaveSystem.PathOf(m_worldName + ".fwl", m_fileSource);

    internal static World Load(string path, FileHelpers.FileSource source)
    {
        string name = Path.GetFileNameWithoutExtension(path);
        var w = new World { m_name = name, m_worldName = name, m_fileSource = source };
        foreach (string line in File.ReadAllLines(path))
        {
            int eq = line.IndexOf('=');
            if (eq <= 0) continue;
            string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
            if (key == "seed") w.m_seedName = value;
            else w.m_settings[key] = value;
        }
        return w;
    }

    internal void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        var lines = new List<string> { "seed=" + m_seedName };
        lines.AddRange(m_settings.Select(kv => kv.Key + "=" + kv.Value));
        File.WriteAllLines(FilePath, lines);
    }

    public static string GenerateSeed()
    {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        var rng = new Random();
        return new string(Enumerable.Range(0, 10).Select(_ => chars[rng.Next(chars.Length)]).ToArray());
    }

    public static void RemoveWorld(string name, FileHelpers.FileSource source)
    {
        string dir = SaveSystem.PathOf("", source);
        if (Directory.Exists(dir))
            foreach (string f in Directory.GetFiles(dir, name + ".fwl*"))
                if (Path.GetFileName(f) == name + ".fwl" || f.EndsWith(".old")) File.Delete(f);
        SaveSystem.InvalidateCache(SaveDataType.World);
        Console.WriteLine("[game] removed world '" + name + "' and its backups from " + source);
    }
}

public class SaveFile
{
    internal string m_path;
    public FileHelpers.FileSource m_source;
    public bool IsBackup { get; }
    public DateTime LastModified { get; }
    public ulong Size { get; }

    internal SaveFile(string path, FileHelpers.FileSource source, bool isBackup)
    {
        m_path = path;
        m_source = source;
        IsBackup = isBackup;
        LastModified = File.GetLastWriteTime(path);
        Size = (ulong)new FileInfo(path).Length;
    }
}

public class SaveWithBackups
{
    public SaveFile PrimaryFile;
    public SaveFile[] BackupFiles = new SaveFile[0];
    public SaveFile[] AllFiles => (PrimaryFile != null ? new[] { PrimaryFile } : new SaveFile[0]).Concat(BackupFiles).ToArray();
    public ulong SizeWithBackups => AllFiles.Aggregate(0UL, (total, f) => total + f.Size);
    public bool IsDeleted => PrimaryFile == null || !File.Exists(PrimaryFile.m_path);
}

public static class SaveSystem
{
    // Host-settable: the most bytes the cloud folder may hold.
    public static long CloudQuota = long.MaxValue;

    static List<World> s_worlds;
    static readonly FileHelpers.FileSource[] Sources = { FileHelpers.FileSource.Local, FileHelpers.FileSource.Cloud };

    internal static string PathOf(string file, FileHelpers.FileSource source) =>
        Path.Combine(TitleScreen.Folder, source == FileHelpers.FileSource.Cloud ? "worlds_cloud" : "worlds_local", file);

    static IEnumerable<string> Files(FileHelpers.FileSource source, string pattern)
    {
        string dir = PathOf("", source);
        return Directory.Exists(dir) ? Directory.GetFiles(dir, pattern).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
    }

    public static List<World> GetWorldList()
    {
        if (s_worlds == null)
            s_worlds = Sources.SelectMany(s => Files(s, "*.fwl").Select(f => World.Load(f, s)))
                .OrderBy(w => w.m_name, StringComparer.OrdinalIgnoreCase).ToList();
        return new List<World>(s_worlds);
    }

    public static void InvalidateCache(SaveDataType type) => s_worlds = null;

    public static bool TryGetSaveByName(string name, SaveDataType type, out SaveWithBackups save)
    {
        save = null;
        if (string.IsNullOrEmpty(name)) return false;
        var result = new SaveWithBackups();
        var backups = new List<SaveFile>();
        foreach (var s in Sources)
        {
            string primary = PathOf(name + ".fwl", s);
            if (result.PrimaryFile == null && File.Exists(primary)) result.PrimaryFile = new SaveFile(primary, s, false);
            backups.AddRange(Files(s, name + ".fwl.*.old").Select(f => new SaveFile(f, s, true)));
        }
        result.BackupFiles = backups.OrderByDescending(f => f.LastModified).ToArray();
        if (result.PrimaryFile == null && backups.Count == 0) return false;
        save = result;
        return true;
    }

    public static bool MoveSource(SaveFile file, bool isBackup, FileHelpers.FileSource target, out bool deniedForCapacity)
    {
        deniedForCapacity = false;
        string name = Path.GetFileName(file.m_path);
        if (target == FileHelpers.FileSource.Cloud)
        {
            long used = Files(FileHelpers.FileSource.Cloud, "*").Sum(f => new FileInfo(f).Length);
            if (used + (long)file.Size > CloudQuota)
            {
                deniedForCapacity = true;
                Console.WriteLine("[game] not enough cloud storage to move " + name + " (" + used + " + " + file.Size + " bytes > quota " + CloudQuota + ")");
                return false;
            }
        }
        string dest = PathOf(name, target);
        Directory.CreateDirectory(Path.GetDirectoryName(dest));
        if (File.Exists(dest)) File.Delete(dest);
        File.Move(file.m_path, dest);
        file.m_path = dest;
        file.m_source = target;
        Console.WriteLine("[game] moved " + (isBackup ? "backup " : "") + name + " to " + target);
        return true;
    }

    public static void Delete(SaveFile file)
    {
        File.Delete(file.m_path);
        Console.WriteLine("[game] deleted " + (file.IsBackup ? "backup " : "") + Path.GetFileName(file.m_path) + " from " + file.m_source);
    }
}
