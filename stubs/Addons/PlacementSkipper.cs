// Stand-in of another plug-in whose prefix skips Player.TryPlacePiece (it places pieces its own way, here
// not at all) while it runs.
using HarmonyLib;
using UnityEngine;

namespace OtherPlugin
{
    public partial class PlacementSkipper : MonoBehaviour
    {
        private Harmony _harmony;

        private void Awake() => (_harmony = new Harmony("addon.skipplace")).CreateClassProcessor(typeof(PlacementSkipper)).Patch();

        private void OnDestroy() => _harmony.UnpatchAll(_harmony.Id);

        [HarmonyPatch(typeof(Player), "TryPlacePiece"), HarmonyPrefix]
        private static bool Skip(ref bool __result)
        {
            __result = false;
            return false;
        }
    }
}
