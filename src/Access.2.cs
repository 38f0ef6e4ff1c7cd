/*
 * Decides whether the local player may use the creative menu. Check first requires either the
 * player's own No Cost cheat or a world flagged with no build costs. It then applies the admin
 * rule, but only when the admin-only setting from ServerSync is on. MenuAllowed and DenialMessage
 * turn that single verdict into a yes/no or a localized reason.
 */
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Who is allowed to spawn things: players with the built-in No Cost cheat or on a world
    /// without build costs, optionally restricted to admins.
    /// </summary>
    internal static class Access
    {
        internal enum Denial
        {
            None,
            NoCostRequired,
            AdminOnly
        }

        internal static bool MenuAllowed => Check() == Denial.None;

        /// <summary>
        /// The cost condition is tested before the admin rule. So a non-admin without No Cost is
        /// told about No Cost, not about admins.
        /// </summary>
        internal static Denial Check()
        {
            if (!NoCostActive && !WorldHasNoBuildCost)
            {
                return Denial.NoCostRequired;
            }

            if (ServerSync.AdminOnly && !IsAdmin)
            {
                return Denial.AdminOnly;
            }

            return Denial.None;
        }

        internal static string DenialMessage(Denial denial)
        {
            return denial == Denial.AdminOnly
                ? Lang.Get("no_access_admin")
                : Lang.Get("no_access");
        }

        /// <summary>Access is tied to the client's own No Cost cheat.</summary>
        private static bool NoCostActive =>
            Player.m_localPlayer != null && Player.m_localPlayer.NoCostCheat();

        /// <summary>On a world started with "No build costs", everyone gets the access because
        /// pieces are natively buildable for free there.</summary>
        private static bool WorldHasNoBuildCost =>
            ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoBuildCost);

        /// <summary>
        /// With no ZNet instance the player counts as admin, so the admin-only rule never blocks in
        /// that case.
        /// </summary>
        private static bool IsAdmin => ZNet.instance == null || ZNet.instance.LocalPlayerIsAdminOrHost();
    }
}
