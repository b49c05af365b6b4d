/*
 * Builds Skald's own list of world saves from the game's save system and acts on it. Refresh
 * rebuilds the shared cache and keeps the selection by name. Move, Delete and DeleteBackup change
 * files through SaveSystem, invalidate the world cache, call Refresh and set Status for the screen
 * to show. Every failure goes to Safety.Failed, so the title screen carries on.
 */
using System;
using System.Collections.Generic;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// The local and cloud saves, in Skald's own list rather than <c>FejdStartup</c>'s.
    /// </summary>
    internal static class Saves
    {
        /// <summary>
        /// One world save as the list shows it. Every property reads through to the wrapped
        /// SaveWithBackups on each call rather than keeping a copy. A null Save gives false, zero
        /// or the minimum date instead of throwing.
        /// </summary>
        internal sealed class Entry
        {
            public string Name;
            public SaveWithBackups Save;

            public SaveFile Primary
            {
                get { return Save?.PrimaryFile; }
            }

            public bool IsCloud
            {
                // A save with no primary file counts as local.
                get { return Primary is not null && FileSourceHelper.IsCloud(Primary.m_source); }
            }

            public int Backups
            {
                get { return Save?.BackupFiles?.Length ?? 0; }
            }

            public ulong Size
            {
                get { return Save?.SizeWithBackups ?? 0UL; }
            }

            public DateTime Modified
            {
                // DateTime.MinValue stands in when there is no primary file, so such a save sorts
                // as older than any real one.
                get { return Primary?.LastModified ?? DateTime.MinValue; }
            }
        }

        /// <summary>
        /// Refresh clears and refills this one list object, so anyone holding the list from Current
        /// sees the new contents without fetching it again.
        /// </summary>
        private static readonly List<Entry> Cache = new List<Entry>();

        internal static List<Entry> Current
        {
            get { return Cache; }
        }

        internal static Entry Selected { get; private set; }

        /// <summary>
        /// A refusal is worth saying out loud, because a move that changes nothing is indistinguishable from a
        /// button that does not work.
        /// </summary>
        internal static string Status { get; private set; }

        internal static void Select(Entry e)
        {
            Selected = e;
        }

        internal static void Refresh()
        {
            try
            {
                // The selection is remembered by name because Refresh builds new Entry objects,
                // and the old reference would never match one in the rebuilt list.
                string keep = Selected?.Name;
                Cache.Clear();

                List<World> worlds = SaveSystem.GetWorldList();
                if (worlds is null)
                {
                    return;
                }

                foreach (World w in worlds)
                {
                    if (w is null)
                    {
                        continue;
                    }
                    // Worlds that the save system lists but has no save for, or marks as deleted,
                    // are left out.
                    if (!SaveSystem.TryGetSaveByName(w.m_name, SaveDataType.World, out SaveWithBackups save) || save is null || save.IsDeleted)
                    {
                        continue;
                    }
                    Cache.Add(new Entry { Name = w.m_name, Save = save });
                }

                Selected = null;
                if (keep is not null)
                {
                    foreach (Entry e in Cache)
                    {
                        if (e.Name == keep)
                        {
                            Selected = e;
                            break;
                        }
                    }
                }
                // When the remembered name is gone, for example after a delete, the first entry is
                // chosen. An empty list leaves Selected null.
                if (Selected is null && Cache.Count > 0)
                {
                    Selected = Cache[0];
                }
            }
            catch (Exception ex)
            {
                Safety.Failed("Saves.Refresh", ex);
            }
        }

        /// <summary>
        /// Moves every file of a save, local to cloud or the other way round, stopping at the first file
        /// that will not move.
        /// </summary>
        internal static void Move(Entry e, bool toCloud)
        {
            if (e?.Save is null)
            {
                return;
            }

            try
            {
                FileHelpers.FileSource target = toCloud ? FileHelpers.FileSource.Cloud : FileHelpers.FileSource.Local;

                // refusedForSpace is only ever set together with failed, so the status text tests
                // it first.
                bool refusedForSpace = false, failed = false;
                foreach (SaveFile f in e.Save.AllFiles)
                {
                    // Files already at the target are skipped, so a save that is part local and
                    // part cloud only moves the rest.
                    if (f is null || f.m_source == target)
                    {
                        continue;
                    }
                    if (SaveSystem.MoveSource(f, f.IsBackup, target, out bool deniedForCapacity))
                    {
                        continue;
                    }
                    failed = true;
                    if (deniedForCapacity)
                    {
                        refusedForSpace = true;
                    }
                    // Files moved before the failure stay where they now are; the loop just stops
                    // here.
                    break;
                }

                // The world cache is invalidated before Refresh so the rebuilt list reflects the
                // files' new sources.
                SaveSystem.InvalidateCache(SaveDataType.World);
                Refresh();

                Status = refusedForSpace
                    ? "Not Enough Cloud Storage. Nothing Was Moved."
                    : failed ? "That Move Failed."
                    : toCloud ? "Moved To Cloud." : "Moved To Local.";
            }
            catch (Exception ex)
            {
                Safety.Failed("Saves.Move", ex);
                // The status is still set here, so the player sees the failure even after the log
                // has stopped repeating it.
                Status = "That Move Failed.";
            }
        }

        internal static void Delete(Entry e)
        {
            if (e?.Save is null)
            {
                return;
            }

            try
            {
                foreach (SaveFile f in e.Save.AllFiles)
                {
                    if (f is not null)
                    {
                        SaveSystem.Delete(f);
                    }
                }

                SaveSystem.InvalidateCache(SaveDataType.World);
                Refresh();
                Status = "Save Deleted.";
            }
            catch (Exception ex)
            {
                Safety.Failed("Saves.Delete", ex);
                Status = "That Delete Failed.";
            }
        }

        /// <summary>
        /// Backups only: the save on top is never deleted here.
        /// </summary>
        internal static void DeleteBackup(Entry e, SaveFile backup)
        {
            // Anything not flagged as a backup is refused, which keeps the primary file out of
            // reach of this method.
            if (e is null || backup is null || !backup.IsBackup)
            {
                return;
            }

            try
            {
                SaveSystem.Delete(backup);
                SaveSystem.InvalidateCache(SaveDataType.World);
                Refresh();
                Status = "Backup Deleted.";
            }
            catch (Exception ex)
            {
                Safety.Failed("Saves.DeleteBackup", ex);
                Status = "That Delete Failed.";
            }
        }

        internal static void ClearStatus()
        {
            Status = null;
        }

        /// <summary>
        /// Uses binary units, checked from largest down. For example, 3,500,000 bytes divided by
        /// 1,048,576 is about 3.34, shown as 3.3 MB. 2048 bytes gives 2 KB, and anything under 1024
        /// is shown in whole bytes. The decimal separator follows the current culture.
        /// </summary>
        internal static string SizeText(ulong bytes)
        {
            if (bytes >= 1024UL * 1024 * 1024)
            {
                return (bytes / (1024.0 * 1024 * 1024)).ToString("0.0") + " GB";
            }
            if (bytes >= 1024UL * 1024)
            {
                return (bytes / (1024.0 * 1024)).ToString("0.0") + " MB";
            }
            if (bytes >= 1024UL)
            {
                return (bytes / 1024.0).ToString("0") + " KB";
            }
            return bytes.ToString() + " B";
        }
    }
}
