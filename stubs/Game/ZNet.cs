// Stand-in of the game's ZNet: the network session. Alone it is the host; otherwise a server or a client joined over a loopback TCP socket, carrying routed RPCs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

/// <summary>
/// Alone (no StartServer / Connect) the process is the host: a server with the local player,
/// admin, whose routed RPCs to itself run locally. StartServer listens on 127.0.0.1:port;
/// Connect joins such a server and waits for its answer. Each connection's reader thread queues
/// what arrives, and Update handles it on the main thread.
/// </summary>
public partial class ZNet : MonoBehaviour
{
    private const byte MsgRpc = 1;
    private const byte MsgAdmin = 2;

    public static ZNet instance;

    /// <summary>Host-facing (server): the host names (ids given to Connect) of the clients that are admins.</summary>
    public List<string> m_adminList = new List<string>();
    /// <summary>Host-facing (server): every client is admin.</summary>
    public bool m_clientsAreAdmin;

    private long m_uid;
    private bool m_isServer = true;
    private bool m_localAdmin;
    private TcpListener m_listener;
    private ZNetPeer m_serverPeer;
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    private readonly ConcurrentQueue<Action> m_inbox = new ConcurrentQueue<Action>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_uid = NewUid();
        ZRoutedRpc.instance = new ZRoutedRpc(this);
        ZoneSystem.RegisterRpcs(ZRoutedRpc.instance);
    }

    private void Update()
    {
        while (m_inbox.TryDequeue(out Action action)) action();
    }

    private void OnDestroy()
    {
        Shutdown();
        if (instance == this)
        {
            instance = null;
            ZRoutedRpc.instance = null;
        }
    }

    public bool IsServer() => m_isServer;

    public long GetUID() => m_uid;

    /// <summary>The host (server) always; a client when the server's admin list holds its id.</summary>
    public bool LocalPlayerIsAdminOrHost() => m_isServer || m_localAdmin;

    /// <summary>A client's connection to the server; null on the server.</summary>
    public ZNetPeer GetServerPeer() => m_isServer ? null : m_serverPeer;

    public ZNetPeer GetPeer(long uid) => m_peers.Find(p => p.m_uid == uid);

    /// <summary>Server side: whether a client's host name (see ISocket.GetHostName) is on the admin list.</summary>
    public bool IsAdmin(string hostName)
    {
        if (m_clientsAreAdmin) return true;
        lock (m_adminList) return hostName != null && m_adminList.Contains(hostName);
    }

    /// <summary>Host-facing (server): adds or removes a client id in the admin list and tells a connected client with that id.</summary>
    public void SetAdmin(string id, bool admin)
    {
        lock (m_adminList)
        {
            m_adminList.Remove(id);
            if (admin) m_adminList.Add(id);
        }
        foreach (ZNetPeer peer in m_peers.ToArray())
        {
            if (peer.m_socket.GetHostName() == id) Send(peer, w => { w.Write(MsgAdmin); w.Write(admin); });
        }
    }

    /// <summary>Host-facing: listens on 127.0.0.1:port as the server.</summary>
    public void StartServer(int port, bool clientsAreAdmin)
    {
        m_isServer = true;
        m_clientsAreAdmin = clientsAreAdmin;
        m_listener = new TcpListener(IPAddress.Loopback, port);
        m_listener.Start();
        new Thread(AcceptLoop) { IsBackground = true, Name = "ZNet accept" }.Start();
    }

    /// <summary>
    /// Host-facing: joins the server on 127.0.0.1:port as a client known by id (what the server's
    /// admin list holds); returns once the server has answered (false: no answer in time).
    /// </summary>
    public bool Connect(int port, string id = "client", int timeoutMs = 10000)
    {
        m_isServer = false;
        var socket = new TcpClient();
        try
        {
            if (!socket.ConnectAsync(IPAddress.Loopback, port).Wait(timeoutMs)) throw new TimeoutException();
            var peer = NewPeer(socket);
            peer.Tcp.m_hostName = "127.0.0.1:" + port;
            peer.Tcp.m_writer.Write(id ?? string.Empty);
            peer.Tcp.m_writer.Write(m_uid);
            peer.Tcp.m_writer.Flush();
            socket.ReceiveTimeout = timeoutMs;
            peer.m_uid = peer.Tcp.m_reader.ReadInt64();
            m_localAdmin = peer.Tcp.m_reader.ReadBoolean();
            socket.ReceiveTimeout = 0;
            m_serverPeer = peer;
            m_peers.Add(peer);
            StartReader(peer);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("ZNet: can't join 127.0.0.1:" + port + ": " + e.Message);
            socket.Close();
            return false;
        }
    }

    /// <summary>Closes the listener and every connection.</summary>
    public void Shutdown()
    {
        try { m_listener?.Stop(); } catch (Exception) { }
        m_listener = null;
        foreach (ZNetPeer peer in m_peers) peer.Tcp.Close();
        m_peers.Clear();
        m_serverPeer = null;
    }

    /// <summary>
    /// Routes one call: runs it here when it targets this process or everybody; the server passes
    /// it on to the targeted clients (never back to where it came from); a client sends whatever is
    /// not for itself to the server.
    /// </summary>
    internal void Route(long sender, long target, string name, object[] args, ZNetPeer from)
    {
        bool everybody = target == ZRoutedRpc.Everybody;
        if ((everybody || target == m_uid) && ZRoutedRpc.instance != null) ZRoutedRpc.instance.Deliver(sender, name, args);
        if (m_isServer)
        {
            foreach (ZNetPeer peer in m_peers.ToArray())
            {
                if (peer != from && (everybody || peer.m_uid == target)) SendRpc(peer, sender, target, name, args);
            }
        }
        else if (from == null && target != m_uid && m_serverPeer != null)
        {
            SendRpc(m_serverPeer, sender, target, name, args);
        }
    }

    private static long NewUid()
    {
        var bytes = Guid.NewGuid().ToByteArray();
        long uid = BitConverter.ToInt64(bytes, 0) & long.MaxValue;
        return uid == 0 ? 1 : uid;
    }

    private static ZNetPeer NewPeer(TcpClient socket)
    {
        return new ZNetPeer { m_socket = new ZTcpSocket(socket) };
    }

    // Background thread: takes each new client, answers its hello, then hands it to the main thread.
    private void AcceptLoop()
    {
        TcpListener listener = m_listener;
        while (true)
        {
            TcpClient socket;
            try { socket = listener.AcceptTcpClient(); }
            catch (Exception) { return; }
            try
            {
                ZNetPeer peer = NewPeer(socket);
                ZTcpSocket tcp = peer.Tcp;
                tcp.m_hostName = tcp.m_reader.ReadString();
                peer.m_uid = tcp.m_reader.ReadInt64();
                tcp.m_writer.Write(m_uid);
                tcp.m_writer.Write(IsAdmin(tcp.m_hostName));
                tcp.m_writer.Flush();
                m_inbox.Enqueue(() => AddClient(peer));
                StartReader(peer);
            }
            catch (Exception)
            {
                socket.Close();
            }
        }
    }

    private void AddClient(ZNetPeer peer)
    {
        m_peers.Add(peer);
        if (ZoneSystem.instance != null) ZoneSystem.instance.SendKeys(peer.m_uid);
    }

    private void StartReader(ZNetPeer peer)
    {
        new Thread(() => ReadLoop(peer)) { IsBackground = true, Name = "ZNet read" }.Start();
    }

    // Background thread: reads messages until the connection ends, queueing each for Update.
    private void ReadLoop(ZNetPeer peer)
    {
        BinaryReader reader = peer.Tcp.m_reader;
        try
        {
            while (true)
            {
                byte kind = reader.ReadByte();
                if (kind == MsgAdmin)
                {
                    bool admin = reader.ReadBoolean();
                    m_inbox.Enqueue(() => m_localAdmin = admin);
                    continue;
                }
                long sender = reader.ReadInt64();
                long target = reader.ReadInt64();
                string name = reader.ReadString();
                var args = new object[reader.ReadInt32()];
                for (int i = 0; i < args.Length; i++) args[i] = ReadArg(reader);
                m_inbox.Enqueue(() => Route(sender, target, name, args, peer));
            }
        }
        catch (Exception)
        {
            m_inbox.Enqueue(() => DropPeer(peer));
        }
    }

    private void DropPeer(ZNetPeer peer)
    {
        peer.Tcp.Close();
        m_peers.Remove(peer);
        if (peer == m_serverPeer) m_serverPeer = null;
    }

    private void SendRpc(ZNetPeer peer, long sender, long target, string name, object[] args)
    {
        var buffer = new MemoryStream();
        try
        {
            var w = new BinaryWriter(buffer);
            w.Write(MsgRpc);
            w.Write(sender);
            w.Write(target);
            w.Write(name);
            w.Write(args.Length);
            foreach (object arg in args) WriteArg(w, arg);
            w.Flush();
        }
        catch (ArgumentException e)
        {
            Debug.LogError("Routed RPC " + name + " not sent: " + e.Message);
            return;
        }
        byte[] bytes = buffer.ToArray();
        Send(peer, w => w.Write(bytes));
    }

    private void Send(ZNetPeer peer, Action<BinaryWriter> write)
    {
        try
        {
            write(peer.Tcp.m_writer);
            peer.Tcp.m_writer.Flush();
        }
        catch (Exception)
        {
            DropPeer(peer);
        }
    }

    private static void WriteArg(BinaryWriter w, object arg)
    {
        switch (arg)
        {
            case null: w.Write((byte)0); break;
            case string s: w.Write((byte)1); w.Write(s); break;
            case int i: w.Write((byte)2); w.Write(i); break;
            case long l: w.Write((byte)3); w.Write(l); break;
            case float f: w.Write((byte)4); w.Write(f); break;
            case bool b: w.Write((byte)5); w.Write(b); break;
            case Vector3 v: w.Write((byte)6); w.Write(v.x); w.Write(v.y); w.Write(v.z); break;
            case Quaternion q: w.Write((byte)7); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
            case double d: w.Write((byte)8); w.Write(d); break;
            default: throw new ArgumentException("ZNet can't send a " + arg.GetType().Name);
        }
    }

    private static object ReadArg(BinaryReader r)
    {
        switch (r.ReadByte())
        {
            case 0: return null;
            case 1: return r.ReadString();
            case 2: return r.ReadInt32();
            case 3: return r.ReadInt64();
            case 4: return r.ReadSingle();
            case 5: return r.ReadBoolean();
            case 6: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            case 7: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            case 8: return r.ReadDouble();
            default: throw new InvalidDataException("unknown RPC argument type");
        }
    }
}
