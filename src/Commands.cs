/*
 * Registers a console command once, from a Harmony postfix that runs after Terminal.InitTerminal.
 * A static flag keeps repeated terminal initialisation from registering again, and exceptions are
 * caught and passed to Safety.Failed. The command prints Props.Report one line at a time.
 */
using System;
using HarmonyLib;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Console commands, registered from a postfix on Terminal.InitTerminal.
    /// </summary>
    [HarmonyPatch(typeof(Terminal), "InitTerminal")]
    public static class Commands
    {
        private static bool _registered;

        [HarmonyPostfix]
        public static void Postfix()
        {
            try
            {
                if (_registered) return;
                // The flag is set before Register runs, so a registration that throws is not
                // retried on a later InitTerminal.
                _registered = true;
                Register();
            }
            catch (Exception e)
            {
                Safety.Failed("Terminal.InitTerminal command registration", e);
            }
        }

        private static void Register()
        {
            // Reports, line by line, what the title screen decorations could find.
            new Terminal.ConsoleCommand("skald_props",
                "skald_props - report what the title screen revel can actually find: whether Weedheim is loaded, and whether the bong, the joints and the smoke effects resolved. Run it on the main menu.",
                args =>
                {
                    try
                    {
                        // Each newline-separated report line becomes its own prefixed console
                        // entry; with a null Context the output is dropped.
                        foreach (var line in Props.Report().Split('\n'))
                            args.Context?.AddString("Skald: " + line);
                    }
                    catch (Exception e)
                    {
                        Safety.Failed("skald_props", e);
                        args.Context?.AddString("Skald: skald_props failed, check the log.");
                    }
                });
        }
    }
}
