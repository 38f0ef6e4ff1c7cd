// Stand-in of the game's ZRoutedRpc: named remote calls routed by ZNet to a peer uid, the server or everybody.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handlers by name, each called with the sender's uid and the arguments. ZNet.Awake makes a new
/// one. A call to Everybody (0) or to the local uid runs here at once; other calls go over ZNet.
/// </summary>
public partial class ZRoutedRpc
{
    public const long Everybody = 0L;

    public static ZRoutedRpc instance;

    private readonly ZNet m_net;
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    public ZRoutedRpc(ZNet net)
    {
        m_net = net;
    }

    public void Register(string name, Action<long> f)
    {
        m_functions[name] = (sender, args) => f(sender);
    }

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions[name] = (sender, args) => f(sender, Arg<T>(args, 0));
    }

    /// <summary>The server's uid: this process's own uid on the server, the server peer's on a client (0 before joining).</summary>
    public long GetServerPeerID()
    {
        if (m_net.IsServer()) return m_net.GetUID();
        ZNetPeer server = m_net.GetServerPeer();
        return server != null ? server.m_uid : 0L;
    }

    /// <summary>
    /// Calls a handler on a target: Everybody (0), a peer uid or the server's uid. Arguments may
    /// be string, int, long, float, bool, Vector3, Quaternion or ZPackage.
    /// </summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        m_net.Route(m_net.GetUID(), targetPeerID, methodName, parameters ?? new object[0], null);
    }

    /// <summary>Runs the named handler here (no handler: nothing happens).</summary>
    internal void Deliver(long sender, string name, object[] args)
    {
        if (name == null || !m_functions.TryGetValue(name, out Action<long, object[]> f)) return;
        try
        {
            f(sender, args);
        }
        catch (Exception e)
        {
            Debug.LogError("Routed RPC " + name + " failed: " + e);
        }
    }

    private static T Arg<T>(object[] args, int index)
    {
        if (args == null || index >= args.Length || args[index] == null) return default(T);
        if (args[index] is T value) return value;
        return (T)Convert.ChangeType(args[index], typeof(T));
    }
}
