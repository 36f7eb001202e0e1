// Stand-in for the one HarmonyX call the plugin makes that Lib.Harmony lacks: it hands on to
// Lib.Harmony's UnpatchAll with this instance's id, so other instances' patches stay.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
