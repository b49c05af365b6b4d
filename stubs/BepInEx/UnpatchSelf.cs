// Stand-in for HarmonyX's Harmony.UnpatchSelf (Lib.Harmony, which is used here, lacks it).
namespace HarmonyLib
{
    public static class UnpatchSelfExtension
    {
        /// <summary>Removes only the patches made under this instance's id.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
