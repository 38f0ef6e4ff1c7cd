// Stand-in of a game socket (ISocket) over a loopback TCP connection.
using System.IO;
using System.Net.Sockets;

/// <summary>One TCP connection with its reader and writer; the host name is the id the client joined with.</summary>
public partial class ZTcpSocket : ISocket
{
    internal readonly TcpClient m_client;
    internal readonly BinaryWriter m_writer;
    internal readonly BinaryReader m_reader;
    internal string m_hostName = string.Empty;

    internal ZTcpSocket(TcpClient client)
    {
        m_client = client;
        client.NoDelay = true;
        NetworkStream stream = client.GetStream();
        m_writer = new BinaryWriter(stream);
        m_reader = new BinaryReader(stream);
    }

    public string GetHostName() => m_hostName;

    public void Close() => m_client.Close();
}
