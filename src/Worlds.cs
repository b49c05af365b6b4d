/*
 * Drives world selection through FejdStartup's own handlers. Tick refreshes the shared list from
 * SaveSystem and keeps the selection by name. Select writes the chosen world into FejdStartup's
 * private m_world field by reflection. The actions that hand control to a game handler call Select
 * first, so that field matches Selected. If the field cannot be found or written, _broken stops
 * further writes and Unavailable reports it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// World selection through Valheim's own code rather than a copy of it: the list comes from
    /// <c>SaveSystem</c>, and starting, creating, removing and managing worlds go through
    /// <c>FejdStartup</c>'s own handlers.
    /// </summary>
    internal static class Worlds
    {
        /// <summary>
        /// Refilled in place by Tick, so the list that Current returns stays the same object.
        /// </summary>
        private static readonly List<World> Cache = new List<World>();

        internal static List<World> Current
        {
            get { return Cache; }
        }

        /// <summary>
        /// Select updates this even after writing to the game has been turned off, so it can then
        /// differ from what the game holds.
        /// </summary>
        internal static World Selected { get; private set; }

        /// <summary>
        /// Looked up by name on first use and reused after that.
        /// </summary>
        private static FieldInfo _worldField;
        private static bool _broken;

        internal static bool Unavailable
        {
            get { return _broken; }
        }

        internal static void Tick()
        {
            try
            {
                Cache.Clear();
                List<World> list = SaveSystem.GetWorldList();
                if (list is not null)
                {
                    Cache.AddRange(list);
                }

                if (Selected is not null)
                {
                    bool still = false;
                    for (int i = 0; i < Cache.Count; i++)
                    {
                        // Matched by name and replaced with the entry from the current list, so
                        // Selected refers to an object that Tick just read.
                        if (Cache[i] is not null && Cache[i].m_name == Selected.m_name)
                        {
                            Selected = Cache[i];
                            still = true;
                            break;
                        }
                    }
                    if (!still)
                    {
                        Selected = null;
                    }
                }

                // Nothing selected: choose the first world, so the game has one to start.
                if (Selected is null && Cache.Count > 0)
                {
                    // Goes through Select rather than setting the property, so the game's field is
                    // written too.
                    Select(Cache[0]);
                }
            }
            catch (Exception ex)
            {
                Safety.Failed("Worlds.Tick", ex);
            }
        }

        internal static void Select(World world)
        {
            Selected = world;

            // Once broken, the selection still changes in Skald, but the game's field is left
            // alone.
            if (_broken)
            {
                return;
            }
            try
            {
                FejdStartup f = FejdStartup.instance;
                if (f == null)
                {
                    return;
                }

                if (_worldField is null)
                {
                    // A null result sets _broken just below, so a failed lookup is not repeated.
                    _worldField = typeof(FejdStartup).GetField("m_world", BindingFlags.NonPublic | BindingFlags.Instance);
                }
                if (_worldField is null)
                {
                    // A game update renamed it: stop choosing worlds rather than guess.
                    _broken = true;
                    Safety.Warn("Worlds.NoField", "FejdStartup.m_world could not be found, so Skald cannot choose a world. Turn the browser off in the config to get Valheim's own window back. This is a bug in Skald, most likely after a game update.");
                    return;
                }

                _worldField.SetValue(f, world);
            }
            catch (Exception ex)
            {
                Safety.Failed("Worlds.Select", ex);
                // Any exception while writing also turns off writes for the rest of the session.
                _broken = true;
            }
        }

        /// <summary>
        /// Starts the world the player chose here: sets the game's own server toggles and password, assigns
        /// the world, then calls OnWorldStart.
        /// </summary>
        internal static void StartSelected(bool openServer, bool community, bool crossplay, string password)
        {
            try
            {
                FejdStartup f = FejdStartup.instance;
                if (f == null || Selected is null)
                {
                    return;
                }

                if (f.m_openServerToggle != null)
                {
                    // Each game control is written only when it exists; a missing one is skipped
                    // and keeps its current value.
                    f.m_openServerToggle.isOn = openServer;
                }
                if (f.m_publicServerToggle != null)
                {
                    f.m_publicServerToggle.isOn = community;
                }
                if (f.m_crossplayServerToggle != null)
                {
                    f.m_crossplayServerToggle.isOn = crossplay;
                }
                if (f.m_serverPassword != null)
                {
                    // A null password becomes an empty field.
                    f.m_serverPassword.text = password ?? "";
                }

                // Make sure the game's own field holds the chosen world before it starts.
                Select(Selected);
                // The game's own start handler runs last, after every control and the world field
                // have been set.
                f.OnWorldStart();
            }
            catch (Exception ex)
            {
                Safety.Failed("Worlds.StartSelected", ex);
            }
        }

        internal static string NewSeed()
        {
            try
            {
                // On failure an empty string is returned instead of a seed.
                return World.GenerateSeed();
            }
            catch (Exception ex)
            {
                Safety.Failed("Worlds.NewSeed", ex);
                return "";
            }
        }

        internal static void Create(string name, string seed)
        {
            try
            {
                FejdStartup f = FejdStartup.instance;
                if (f == null)
                {
                    return;
                }

                // Fill the game's own new-world inputs and let its handler create the world.
                if (f.m_newWorldName != null)
                {
                    f.m_newWorldName.text = name ?? "";
                }
                if (f.m_newWorldSeed != null)
                {
                    f.m_newWorldSeed.text = seed ?? "";
                }
                // Called only after both inputs are filled, so the handler runs with the name and
                // seed passed in here; the false argument is passed as it stands.
                f.OnNewWorldDone(false);
            }
            catch (Exception ex)
            {
                Safety.Failed("Worlds.Create", ex);
            }
        }

        internal static void NewWorld()
        {
            try
            {
                FejdStartup.instance?.OnWorldNew();
            }
            catch (Exception ex)
            {
                Safety.Failed("Worlds.NewWorld", ex);
            }
        }

        internal static void DeleteSelected()
        {
            try
            {
                World w = Selected;
                if (w is null)
                {
                    return;
                }

                // Removes the world by its file name and source, then invalidates the cache so
                // Tick rebuilds the list without it.
                World.RemoveWorld(w.m_worldName, w.m_fileSource);
                SaveSystem.InvalidateCache(SaveDataType.World);

                // Selected is cleared first so Tick does not look for the deleted name.
                // Select(null) then empties the game's field, and Tick chooses the first remaining
                // world, if there is one.
                Selected = null;
                Select(null);
                Tick();
            }
            catch (Exception ex)
            {
                Safety.Failed("Worlds.DeleteSelected", ex);
            }
        }

        internal static void RemoveSelected()
        {
            try
            {
                if (Selected is null)
                {
                    return;
                }
                // Writes the game's field again before handing over, so the game's handler acts on
                // the world chosen here.
                Select(Selected);
                FejdStartup.instance?.OnWorldRemove();
            }
            catch (Exception ex)
            {
                Safety.Failed("Worlds.RemoveSelected", ex);
            }
        }

        internal static void Modifiers()
        {
            try
            {
                if (Selected is null)
                {
                    return;
                }
                Select(Selected);
                FejdStartup.instance?.OnServerOptions();
            }
            catch (Exception ex)
            {
                Safety.Failed("Worlds.Modifiers", ex);
            }
        }

        internal static void ManageSaves()
        {
            try
            {
                if (Selected is not null)
                {
                    Select(Selected);
                }
                // Unlike removal and modifiers, this runs even with nothing selected; the 0 is
                // passed to the game as it stands.
                FejdStartup.instance?.OnManageSaves(0);
            }
            catch (Exception ex)
            {
                Safety.Failed("Worlds.ManageSaves", ex);
            }
        }

        internal static void Back()
        {
            try
            {
                FejdStartup.instance?.OnStartGameBack();
            }
            catch (Exception ex)
            {
                Safety.Failed("Worlds.Back", ex);
            }
        }

        internal static string SeedOf(World w)
        {
            // A missing world or an empty seed is shown as a dash.
            return w is not null && !string.IsNullOrEmpty(w.m_seedName) ? w.m_seedName : "-";
        }

        internal static string SourceOf(World w)
        {
            if (w is null)
            {
                return "";
            }
            // Any source other than Cloud is shown as Local.
            return w.m_fileSource != FileHelpers.FileSource.Cloud ? "Local" : "Cloud";
        }
    }
}
