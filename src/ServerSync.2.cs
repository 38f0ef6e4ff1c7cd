/*
 * Keeps client and server agreed on the admin-only flag through two routed RPCs. Register resets
 * the state and installs the handlers on both ends. A client then calls RequestFromServer, and the
 * server answers in OnRequest with a "version;flag" string. OnConfig stores that flag on the
 * client and marks it synced. AdminOnly reads the local setting on a server or without a network,
 * and the server's value on a synced client. Update, called repeatedly, warns once if no reply
 * arrives within the timeout.
 */
using System;
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Keeps client and server in agreement on the admin-only configuration.
    /// </summary>
    internal static class ServerSync
    {
        private const string RpcRequest = "CreativeMenu_Request";
        private const string RpcConfig = "CreativeMenu_Config";
        /// <summary>
        /// Seconds of unscaled time a client waits for the reply before warning.
        /// </summary>
        private const float Timeout = 15f;

        private static bool _synced;
        private static bool _serverAdminOnly;
        private static bool _warned;
        /// <summary>
        /// A negative value means no request is pending, and Update ignores it.
        /// </summary>
        private static float _requestTime = -1f;

        internal static bool AdminOnly
        {
            get
            {
                if (ZNet.instance == null || ZNet.instance.IsServer())
                {
                    return CreativeMenuPlugin.AdminOnly.Value;
                }

                // Until the reply arrives, a client falls back to its own local setting.
                return _synced ? _serverAdminOnly : CreativeMenuPlugin.AdminOnly.Value;
            }
        }

        internal static void Register()
        {
            // Reset so a new session does not inherit the previous server's answer or warning.
            _synced = false;
            _requestTime = -1f;
            _warned = false;

            if (ZRoutedRpc.instance == null)
            {
                return;
            }

            ZRoutedRpc.instance.Register(RpcRequest, new Action<long>(OnRequest));
            ZRoutedRpc.instance.Register<string>(RpcConfig, new Action<long, string>(OnConfig));
        }

        /// <summary>Asks the server for its configuration once the player has spawned.</summary>
        internal static void RequestFromServer()
        {
            if (ZNet.instance == null || ZNet.instance.IsServer() || ZRoutedRpc.instance == null)
            {
                return;
            }

            ZNetPeer server = ZNet.instance.GetServerPeer();
            if (server == null)
            {
                return;
            }

            // Clearing _synced makes AdminOnly use the local setting until this request is
            // answered. Example: with a request at time 100 and no reply, Update warns once the
            // clock reaches 115.
            _synced = false;
            _requestTime = Time.unscaledTime;
            ZRoutedRpc.instance.InvokeRoutedRPC(server.m_uid, RpcRequest);
        }

        internal static void Update()
        {
            // Nothing to do once synced, once already warned, or when no request was ever sent.
            if (_synced || _warned || _requestTime < 0f)
            {
                return;
            }

            if (Time.unscaledTime - _requestTime < Timeout)
            {
                return;
            }

            _warned = true;
            CreativeMenuPlugin.Log.LogWarning("Le serveur n'a pas répondu : il n'a probablement pas Creative Menu.");
            if (Player.m_localPlayer != null)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, Lang.Get("server_no_mod"));
            }
        }

        private static void OnRequest(long sender)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }

            // The flag part is "1" when admin-only is on and "0" otherwise.
            string payload = "2.0.2" + ";" + (CreativeMenuPlugin.AdminOnly.Value ? "1" : "0");
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, RpcConfig, payload);
        }

        private static void OnConfig(long sender, string payload)
        {
            if (ZNet.instance == null || ZNet.instance.IsServer())
            {
                return;
            }

            // A null payload becomes a single empty part, giving an empty version and admin-only
            // false. A payload with no second part also yields false.
            string[] parts = (payload ?? string.Empty).Split(';');
            string version = parts.Length > 0 ? parts[0] : "?";
            _serverAdminOnly = parts.Length > 1 && parts[1] == "1";
            _synced = true;

            CreativeMenuPlugin.Log.LogInfo("Configuration serveur reçue : version " + version + ", admin seulement = " + _serverAdminOnly);

            // Any version other than the client's own string shows a centre-screen notice naming
            // both versions.
            if (version != "2.0.2" && Player.m_localPlayer != null)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center,
                    string.Format(Lang.Get("version_mismatch"), version, "2.0.2"));
            }
        }
    }
}
