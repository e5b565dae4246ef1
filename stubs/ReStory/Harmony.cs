// Stand-in for the one member that the BepInEx build of Harmony has beyond Lib.Harmony: the real
// Lib.Harmony 2.4.3 does the patching, and UnpatchSelf hands on to its UnpatchAll.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        /// <summary>Removes the patches made under this instance's id, and no others.</summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
