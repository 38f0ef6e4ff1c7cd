/*
 * Carries the World card's server-wide actions over routed RPCs. The page calls Request, which
 * sends the action, the player's position, the radius and one argument to the server as a single
 * string. The server refuses a sender who is neither admin nor host; otherwise it acts within the
 * radius around that position and answers with a language key and a count, which the client shows
 * as a message before redrawing the page. Register binds both handlers on every network start.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ValheimCreativeMenu
{
    /// <summary>
    /// Kill, tame and clean around a player, the bosses' defeat keys and the raids, done by the
    /// server for the whole world.
    /// </summary>
    internal static class WorldActions
    {
        private const string RpcRequest = "CreativeMenu_WorldRequest";
        private const string RpcResult = "CreativeMenu_WorldResult";

        /// <summary>
        /// The actions a request can carry. The boss actions take a defeat key and the raid start a
        /// raid event name as their argument.
        /// </summary>
        internal const string Kill = "kill", TameAll = "tame", Clean = "clean",
            BossOn = "boss_on", BossOff = "boss_off", RaidStart = "raid", RaidStop = "raid_stop";

        internal static void Register()
        {
            // ServerSync calls this only once ZRoutedRpc exists; a new instance comes with each
            // network start, so binding again never collides.
            ZRoutedRpc.instance.Register<string>(RpcRequest, new System.Action<long, string>(OnRequest));
            ZRoutedRpc.instance.Register<string>(RpcResult, new System.Action<long, string>(OnResult));
        }

        /// <summary>
        /// Asks the server to run an action around the local player. The payload is the action,
        /// x, y, z, the radius and the argument, joined by semicolons.
        /// </summary>
        internal static void Request(string action, float radius, string arg)
        {
            Player player = Player.m_localPlayer;
            if (player == null || ZRoutedRpc.instance == null)
            {
                return;
            }

            Vector3 p = player.transform.position;
            string payload = string.Join(";", action, Num(p.x), Num(p.y), Num(p.z), Num(radius), arg ?? string.Empty);
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), RpcRequest, payload);
        }

        private static void OnRequest(long sender, string payload)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }

            string[] parts = (payload ?? string.Empty).Split(';');
            if (parts.Length < 6)
            {
                return;
            }

            if (!IsAdminOrHost(sender))
            {
                Reply(sender, "world_not_admin", 0);
                return;
            }

            Vector3 centre = new Vector3(Parse(parts[1]), Parse(parts[2]), Parse(parts[3]));
            float radius = Parse(parts[4]);
            string arg = parts[5];
            switch (parts[0])
            {
                case Kill:
                    Reply(sender, "killed", KillAround(centre, radius));
                    break;
                case TameAll:
                    Reply(sender, "tamed_count", TameAround(centre, radius));
                    break;
                case Clean:
                    Reply(sender, "drops_removed", CleanAround(centre, radius));
                    break;
                case BossOn:
                    ZoneSystem.instance.SetGlobalKey(arg);
                    // An empty key shows no message: the client only redraws its switches.
                    Reply(sender, string.Empty, 0);
                    break;
                case BossOff:
                    ZoneSystem.instance.RemoveGlobalKey(arg);
                    Reply(sender, string.Empty, 0);
                    break;
                case RaidStart:
                    RandEventSystem.instance.SetRandomEventByName(arg, centre);
                    Reply(sender, "raid_started", 1);
                    break;
                case RaidStop:
                    RandEventSystem.instance.ResetRandomEvent();
                    Reply(sender, "raid_stopped", 0);
                    break;
            }
        }

        /// <summary>
        /// The host's own requests carry the server's id; any other sender must be on the
        /// server's admin list.
        /// </summary>
        private static bool IsAdminOrHost(long sender)
        {
            if (sender == ZRoutedRpc.instance.GetServerPeerID())
            {
                return true;
            }

            ZNetPeer peer = ZNet.instance.GetPeer(sender);
            return peer != null && peer.m_socket != null && ZNet.instance.IsAdmin(peer.m_socket.GetHostName());
        }

        private static void Reply(long target, string key, int count)
        {
            ZRoutedRpc.instance.InvokeRoutedRPC(target, RpcResult, key + ";" + count);
        }

        private static void OnResult(long sender, string payload)
        {
            // Replies from any peer other than the server are dropped.
            if (sender != ZRoutedRpc.instance.GetServerPeerID())
            {
                return;
            }

            string[] parts = (payload ?? string.Empty).Split(';');
            if (parts[0].Length > 0)
            {
                PageKit.Message(string.Format(Lang.Get(parts[0]), parts.Length > 1 ? parts[1] : "0"));
            }

            WorldPage.Refresh();
        }

        /// <summary>
        /// The creatures within the radius that are not players. A copy, since killing one may
        /// change the game's own list.
        /// </summary>
        private static List<Character> Around(Vector3 centre, float radius)
        {
            var found = new List<Character>();
            foreach (Character character in Character.GetAllCharacters())
            {
                if (character != null && !(character is Player) && Vector3.Distance(character.transform.position, centre) <= radius)
                {
                    found.Add(character);
                }
            }

            return found;
        }

        private static int KillAround(Vector3 centre, float radius)
        {
            int count = 0;
            foreach (Character character in Around(centre, radius))
            {
                if (character.IsDead())
                {
                    continue;
                }

                // A hit far beyond any health; the game routes it to the creature's owner.
                HitData hit = new HitData();
                hit.m_damage.m_damage = 1E+10f;
                character.Damage(hit);
                count++;
            }

            return count;
        }

        private static int TameAround(Vector3 centre, float radius)
        {
            int count = 0;
            foreach (Character character in Around(centre, radius))
            {
                Tameable tameable = character.GetComponent<Tameable>();
                if (tameable == null || tameable.IsTamed())
                {
                    continue;
                }

                // Taming writes the creature's ZDO, which only its owner may do.
                ZNetView nview = character.GetComponent<ZNetView>();
                if (nview != null)
                {
                    nview.ClaimOwnership();
                }

                CreativeActions.Tame(tameable);
                count++;
            }

            return count;
        }

        /// <summary>
        /// Removes the items lying within the radius. Decor placed with the hammer is an item too,
        /// but its ZDO flag keeps it.
        /// </summary>
        private static int CleanAround(Vector3 centre, float radius)
        {
            int count = 0;
            foreach (ItemDrop drop in UnityEngine.Object.FindObjectsOfType<ItemDrop>())
            {
                if (Vector3.Distance(drop.transform.position, centre) > radius || CreativeDecor.IsDecor(drop))
                {
                    continue;
                }

                ZNetView nview = drop.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid())
                {
                    continue;
                }

                nview.ClaimOwnership();
                ZNetScene.instance.Destroy(drop.gameObject);
                count++;
            }

            return count;
        }

        /// <summary>Each boss's shown name and defeat key, in the scene's prefab order.</summary>
        internal static List<KeyValuePair<string, string>> Bosses()
        {
            var bosses = new List<KeyValuePair<string, string>>();
            if (ZNetScene.instance == null)
            {
                return bosses;
            }

            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                Character boss = prefab != null ? prefab.GetComponent<Character>() : null;
                if (boss != null && boss.IsBoss() && !string.IsNullOrEmpty(boss.m_defeatSetGlobalKey))
                {
                    bosses.Add(new KeyValuePair<string, string>(CreativeCatalog.Loc(boss.m_name, PageKit.Pretty(prefab.name)), boss.m_defeatSetGlobalKey));
                }
            }

            return bosses;
        }

        /// <summary>The names of the game's raid events, in its order.</summary>
        internal static List<string> Raids()
        {
            var names = new List<string>();
            if (RandEventSystem.instance == null)
            {
                return names;
            }

            foreach (RandomEvent raid in RandEventSystem.instance.m_events)
            {
                if (raid != null && !string.IsNullOrEmpty(raid.m_name))
                {
                    names.Add(raid.m_name);
                }
            }

            return names;
        }

        private static string Num(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static float Parse(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
