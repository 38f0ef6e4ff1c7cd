// Stand-in of an add-on that marks planted objects in their ZDO: while it runs, every pickable that wakes
// with a new ZDO is marked planted and starts picked (it has to grow first).
using HarmonyLib;
using UnityEngine;

namespace Groundwork
{
    public partial class CultivationSystem : MonoBehaviour
    {
        /// <summary>The ZDO key of the planted mark.</summary>
        public static readonly int PlantedKey = "Groundwork_planted".GetStableHashCode();

        private Harmony _harmony;

        private void Awake() => (_harmony = new Harmony("addon.groundwork")).CreateClassProcessor(typeof(CultivationSystem)).Patch();

        private void OnDestroy() => _harmony.UnpatchAll(_harmony.Id);

        [HarmonyPatch(typeof(Pickable), "Awake"), HarmonyPostfix]
        private static void MarkPlanted(Pickable __instance)
        {
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsOwner() || nview.GetZDO().Has(PlantedKey)) return;
            nview.GetZDO().Set(PlantedKey, true);
            __instance.SetPicked(true);
        }
    }
}
