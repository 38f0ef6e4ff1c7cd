/*
 * Runs a request and reply exchange over routed RPCs. A client calls RequestFromServer, the server
 * answers in OnRequest with its version and admin-only flag joined by a semicolon, and OnConfig
 * stores the flag and marks the state synced. Register must run first to reset state and bind both
 * handlers. Update is polled afterwards and warns once when no reply has come within the timeout.
 */
using UnityEngine;

namespace ValheimCreativeMenu
{
    // Vérifie la version du mod installée côté serveur et synchronise le mode
    // "admin seulement" : une fois reçue, la valeur du mod installé sur le serveur
    // prévaut sur la configuration locale du joueur.
    internal static class ServerSync
    {
        private const string RpcRequest = "CreativeMenu_Request";
        private const string RpcConfig = "CreativeMenu_Config";
        /// <summary>
        /// Measured in unscaled seconds, so changes to the game's time scale do not delay the
        /// warning.
        /// </summary>
        private const float Timeout = 15f;

        private static bool _synced;
        private static bool _serverAdminOnly;
        /// <summary>
        /// -1 means no request is pending, and Update does nothing until RequestFromServer stores a
        /// real timestamp.
        /// </summary>
        private static float _requestTime = -1f;
        /// <summary>
        /// Keeps the missing-reply warning to at most one per Register call.
        /// </summary>
        private static bool _warned;

        internal static bool AdminOnly
        {
            get
            {
                if (ZNet.instance == null || ZNet.instance.IsServer())
                {
                    return CreativeMenuPlugin.AdminOnly.Value;
                }

                return !_synced ? CreativeMenuPlugin.AdminOnly.Value : _serverAdminOnly;
            }
        }

        internal static void Register()
        {
            // Clearing the state drops any earlier reply, so AdminOnly uses the local setting
            // until a new reply arrives.
            _synced = false;
            _requestTime = -1f;
            _warned = false;

            // Without a routed RPC instance nothing is bound, and RequestFromServer returns early
            // for the same reason.
            if (ZRoutedRpc.instance == null)
            {
                return;
            }

            ZRoutedRpc.instance.Register(RpcRequest, new System.Action<long>(OnRequest));
            ZRoutedRpc.instance.Register<string>(RpcConfig, new System.Action<long, string>(OnConfig));
            WorldActions.Register();
        }

        internal static void RequestFromServer()
        {
            // Only a connected client asks, and once a reply has been stored, further calls are
            // ignored.
            if (_synced || ZNet.instance == null || ZNet.instance.IsServer() || ZRoutedRpc.instance == null)
            {
                return;
            }

            ZNetPeer server = ZNet.instance.GetServerPeer();
            if (server == null)
            {
                return;
            }

            _synced = false;
            // This timestamp starts the countdown that Update compares against Timeout.
            _requestTime = Time.unscaledTime;
            ZRoutedRpc.instance.InvokeRoutedRPC(server.m_uid, RpcRequest, new object[0]);
        }

        internal static void Update()
        {
            if (_synced || _warned || _requestTime < 0f)
            {
                return;
            }

            // Example: with the request sent at 100 s, at 110 s the gap of 10 is under 15 and
            // Update keeps waiting; at 115 s the warning fires.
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

            // The payload is the version, a semicolon, then 1 when the server's admin-only setting
            // is on and 0 otherwise.
            string payload = CreativeMenuPlugin.PluginVersion + ";" + (CreativeMenuPlugin.AdminOnly.Value ? "1" : "0");
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, RpcConfig, payload);
        }

        private static void OnConfig(long sender, string payload)
        {
            if (ZNet.instance == null || ZNet.instance.IsServer())
            {
                return;
            }

            ZNetPeer server = ZNet.instance.GetServerPeer();
            // Replies from any peer other than the server are dropped, so another client cannot
            // set the flag.
            if (server == null || sender != server.m_uid)
            {
                return;
            }

            // A null payload becomes an empty string, and a missing second field reads as
            // admin-only off; for example "x" gives version x with the flag false.
            string[] parts = (payload ?? string.Empty).Split(';');
            string serverVersion = parts.Length > 0 ? parts[0] : "?";
            _serverAdminOnly = parts.Length > 1 && parts[1] == "1";
            // Setting this also stops Update from raising the timeout warning.
            _synced = true;

            CreativeMenuPlugin.Debug("Configuration serveur reçue : version " + serverVersion +
                                     ", admin seulement = " + _serverAdminOnly);

            // A version mismatch only shows a message; the received flag has already been applied.
            if (serverVersion != CreativeMenuPlugin.PluginVersion && Player.m_localPlayer != null)
            {
                Player.m_localPlayer.Message(
                    MessageHud.MessageType.Center,
                    string.Format(Lang.Get("version_mismatch"), serverVersion, CreativeMenuPlugin.PluginVersion));
            }
        }
    }
}
