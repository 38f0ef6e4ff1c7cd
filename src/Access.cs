/*
 * Decides whether the local player may use the menu by testing the no-cost condition first and the
 * admin restriction second, with the admin-only flag supplied by ServerSync. MenuAllowed stores
 * the result of Check for the current rendered frame, so repeated reads within one frame evaluate
 * it only once.
 */
using UnityEngine;

namespace ValheimCreativeMenu
{
    internal static class Access
    {
        internal enum Denial
        {
            None,
            NoCostRequired,
            AdminOnly
        }

        /// <summary>
        /// -1 never equals Time.frameCount, so the first read always runs Check.
        /// </summary>
        private static int _cachedFrame = -1;
        private static bool _cachedAllowed;

        internal static bool MenuAllowed
        {
            get
            {
                int frame = Time.frameCount;
                if (frame != _cachedFrame)
                {
                    _cachedFrame = frame;
                    _cachedAllowed = Check() == Denial.None;
                }

                return _cachedAllowed;
            }
        }

        internal static Denial Check()
        {
            // Either the player's no-cost cheat or the world's no-build-cost key is enough; access
            // is refused here only when both are off.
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
            return denial == Denial.AdminOnly ? Lang.Get("no_access_admin") : Lang.Get("no_access");
        }

        private static bool NoCostActive
        {
            get { return Player.m_localPlayer != null && Player.m_localPlayer.NoCostCheat(); }
        }

        private static bool WorldHasNoBuildCost
        {
            get
            {
                return ZoneSystem.instance != null &&
                       ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoBuildCost);
            }
        }

        private static bool IsAdmin
        {
            // With no ZNet instance the player counts as admin, so only the no-cost rule can deny
            // access.
            get { return ZNet.instance == null || ZNet.instance.LocalPlayerIsAdminOrHost(); }
        }
    }
}
