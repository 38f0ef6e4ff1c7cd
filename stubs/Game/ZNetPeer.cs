// Stand-in of the game's ZNetPeer: the other end of a connection (the server for a client, a client for the server).

public partial class ZNetPeer
{
    /// <summary>The peer's ZNet uid (routed RPC address).</summary>
    public long m_uid;
    public ISocket m_socket;

    internal ZTcpSocket Tcp => (ZTcpSocket)m_socket;
}
