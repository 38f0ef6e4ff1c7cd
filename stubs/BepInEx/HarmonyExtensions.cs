// Stand-in of HarmonyX's Harmony.UnpatchSelf, which BepInEx's Harmony build has and Lib.Harmony
// 2.4.3 lacks: removes only the patches made under this instance's id.
namespace HarmonyLib
{
    public static partial class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
