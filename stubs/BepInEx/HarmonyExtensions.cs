// Stand-in for HarmonyX's UnpatchSelf, which BepInEx ships; Lib.Harmony does the real work.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        // Removes only the patches made under this instance's id.
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
