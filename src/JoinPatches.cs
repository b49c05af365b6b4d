using System;
using System.Reflection;
using HarmonyLib;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Manages join, for Skald's browser.
    ///
    /// A join from the browser ends in Valheim's own code: FejdStartup's
    /// m_joinServer is written, then FejdStartup.JoinServer() is called, and
    /// the game takes over from there. Nothing about the connection itself is
    /// made, reported or decided by Skald. A saved password is armed through
    /// FejdStartup.ServerPassword before the join.
    /// </summary>
    internal static class JoinPatches
    {
        static FieldInfo _joinServerField;
        /// <summary>
        /// Once the field is found to be missing, every later join fails fast with no repeat
        /// warning.
        /// </summary>
        static bool _joinBroken;

        /// <summary>True once the server has been handed to the game.</summary>
        internal static bool Start(ServerJoinData join)
        {
            if (_joinBroken) return false;
            try
            {
                var f = FejdStartup.instance;
                if (f == null) return false;

                if (_joinServerField == null)
                    _joinServerField = typeof(FejdStartup).GetField("m_joinServer", BindingFlags.NonPublic | BindingFlags.Instance);

                if (_joinServerField == null)
                {
                    _joinBroken = true;
                    Safety.Warn("JoinPatches.NoField", "FejdStartup.m_joinServer could not be found, so Skald's browser cannot start a join. Use Valheim's own Join Game screen. This is a bug in Skald, most likely after a game update; please report it.");
                    return false;
                }

                var key = Servers.KeyFor(join);

                // The password goes in before the join, so the game already has it
                // when it asks for one.
                ArmPassword(key);

                // Set after the password is armed, so the launch password captured there is the game's
                // own rather than one the ServerPassword getter patch hands back, and before the join,
                // because that patch reads it while the join runs.
                _pendingKey = key;

                // m_joinServer must be written before JoinServer is called, because the game reads
                // it as the target of the join.
                _joinServerField.SetValue(f, join);

                // Recorded in the game's own list of recent servers.
                try { ServerListGui.AddToRecentServersList(join); }
                catch (Exception e) { Safety.Failed("JoinPatches.Recents", e); }

                // From here the connection belongs to the game. True only means the server was
                // handed over, not that the join succeeded.
                f.JoinServer();
                return true;
            }
            catch (Exception e)
            {
                Safety.Failed("JoinPatches.Start", e);
                return false;
            }
        }

        /// <summary>
        /// The key of the server a join is in flight for, because the
        /// ServerPassword getter below is static and runs on every join the
        /// game starts, not only Skald's.
        /// </summary>
        static string _pendingKey;

        static PropertyInfo _passwordProp;

        /// <summary>
        /// The launch argument is remembered once, the first time Skald writes
        /// ServerPassword, so the "no saved password" case can always hand back
        /// what the game had rather than an empty string.
        /// </summary>
        static bool _launchPasswordCaptured;
        static string _launchPassword;

        static void ArmPassword(string key)
        {
            try
            {
                // Captured before Skald's first write. Reading it later would return a password
                // Skald had set itself.
                if (!_launchPasswordCaptured)
                {
                    _launchPasswordCaptured = true;
                    _launchPassword = FejdStartup.ServerPassword;
                }

                var saved = SkaldPlugin.BrowserPasswords.Value ? Servers.PasswordFor(key) : null;

                // Reflection is used because the setter may be non-public, which is why
                // GetSetMethod is passed true.
                if (_passwordProp == null) _passwordProp = typeof(FejdStartup).GetProperty("ServerPassword", BindingFlags.Public | BindingFlags.Static);
                var setter = _passwordProp?.GetSetMethod(true);
                if (setter == null)
                {
                    Safety.Warn("JoinPatches.NoPasswordSetter", "FejdStartup.ServerPassword could not be written, so saved passwords cannot be sent automatically. You will be asked for them as normal. This is a bug in Skald, most likely after a game update.");
                    return;
                }

                // With no saved password, the launch value is written back, so a password left
                // over from a previous browser join does not linger.
                setter.Invoke(null, new object[] { string.IsNullOrEmpty(saved) ? _launchPassword : saved });
                SkaldPlugin.Log?.LogInfo("Skald: joining " + key + " with " + (string.IsNullOrEmpty(saved) ? "no saved password." : "a saved password."));
            }
            catch (Exception e) { Safety.Failed("JoinPatches.ArmPassword", e); }
        }

        /// <summary>
        /// Returns Skald's remembered password to the game while a join is in
        /// flight and the game has none of its own.
        /// </summary>
        [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.ServerPassword), MethodType.Getter)]
        internal static class ServerPassword_Patch
        {
            static void Postfix(ref string __result)
            {
                try
                {
                    // A password the game already has always wins over Skald's.
                    if (!string.IsNullOrEmpty(__result)) return;
                    if (!SkaldPlugin.BrowserPasswords.Value) return;

                    var key = JoinPatches._pendingKey;
                    // No join has been started through Skald, so the game's own joins are left
                    // untouched.
                    if (string.IsNullOrEmpty(key)) return;

                    var saved = Servers.PasswordFor(key);
                    if (string.IsNullOrEmpty(saved)) return;
                    __result = saved;
                }
                catch (Exception e) { Safety.Failed("JoinPatches.ServerPassword", e); }
            }
        }

        /// <summary>
        /// Opens Skald's browser whenever the game shows its Start Game screen.
        /// </summary>
        [HarmonyPatch(typeof(FejdStartup), "ShowStartGame")]
        internal static class ShowStartGame_Patch
        {
            static void Postfix(FejdStartup __instance)
            {
                try
                {
                    if (!SkaldPlugin.BrowserEnabled.Value) return;
                    Browser.Open();
                }
                catch (Exception e) { Safety.Failed("JoinPatches.ShowStartGame", e); }
            }
        }

        /// <summary>
        /// Runs when FejdStartup.Start completes, which is when the user comes
        /// back to the title. It forgets a pending join, the browser's data, the modifier controls the
        /// title screen has just rebuilt, and closes the browser.
        /// </summary>
        [HarmonyPatch(typeof(FejdStartup), "Start")]
        internal static class FejdStart_Patch
        {
            static void Postfix()
            {
                // Clears the pending key, so a later join started by the game cannot pick up the
                // password of a server chosen earlier.
                JoinPatches._pendingKey = null;
                BrowserData.Invalidate();
                Modifiers.Invalidate();
                Browser.ForceClose();
            }
        }
    }
}
