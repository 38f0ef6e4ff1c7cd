// Stand-in of the game's ZoneSystem: the world's global keys (boss defeats, world settings), held by the server.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The set of global keys, lower-cased. The server holds them: a client's Set/Remove goes to the
/// server too, and the server sends its whole set to every client after each change and when one
/// connects.
/// </summary>
public partial class ZoneSystem : MonoBehaviour
{
    private const string RpcKeys = "ZoneSystem_GlobalKeys";
    private const string RpcSet = "ZoneSystem_SetGlobalKey";
    private const string RpcRemove = "ZoneSystem_RemoveGlobalKey";

    public static ZoneSystem instance;

    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool GetGlobalKey(GlobalKeys key) => GetGlobalKey(key.ToString());

    public bool GetGlobalKey(string name) => name != null && m_globalKeys.Contains(name.ToLowerInvariant());

    public void SetGlobalKey(string name)
    {
        if (string.IsNullOrEmpty(name)) return;
        m_globalKeys.Add(name.ToLowerInvariant());
        Changed(RpcSet, name);
    }

    public void RemoveGlobalKey(string name)
    {
        if (string.IsNullOrEmpty(name)) return;
        m_globalKeys.Remove(name.ToLowerInvariant());
        Changed(RpcRemove, name);
    }

    private void Changed(string rpc, string name)
    {
        ZNet net = ZNet.instance;
        if (net == null || ZRoutedRpc.instance == null) return;
        if (net.IsServer()) SendKeys(ZRoutedRpc.Everybody);
        else if (net.GetServerPeer() != null) ZRoutedRpc.instance.InvokeRoutedRPC(net.GetServerPeer().m_uid, rpc, name);
    }

    /// <summary>Server: sends the whole set to one peer, or to every client.</summary>
    internal void SendKeys(long target)
    {
        ZNet net = ZNet.instance;
        if (net == null || !net.IsServer() || ZRoutedRpc.instance == null) return;
        ZRoutedRpc.instance.InvokeRoutedRPC(target, RpcKeys, string.Join(",", m_globalKeys));
    }

    /// <summary>Binds the key RPCs on a new routed RPC layer (ZNet.Awake).</summary>
    internal static void RegisterRpcs(ZRoutedRpc rpc)
    {
        rpc.Register<string>(RpcKeys, (sender, keys) =>
        {
            if (instance == null || ZNet.instance == null || ZNet.instance.IsServer()) return;
            instance.m_globalKeys.Clear();
            foreach (string key in keys.Split(',')) if (key.Length > 0) instance.m_globalKeys.Add(key);
        });
        rpc.Register<string>(RpcSet, (sender, name) =>
        {
            if (instance != null && ZNet.instance != null && ZNet.instance.IsServer()) instance.SetGlobalKey(name);
        });
        rpc.Register<string>(RpcRemove, (sender, name) =>
        {
            if (instance != null && ZNet.instance != null && ZNet.instance.IsServer()) instance.RemoveGlobalKey(name);
        });
    }
}
