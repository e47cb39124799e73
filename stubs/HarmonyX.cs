// Stand-in for HarmonyX, the Harmony fork that BepInEx ships: its Harmony.UnpatchSelf(), handed on to
// the real Lib.Harmony, which names it UnpatchAll(id).
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
