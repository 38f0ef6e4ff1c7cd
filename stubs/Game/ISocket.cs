// Stand-in of the game's ISocket: a peer's connection, known by the host name it joined with.

public interface ISocket
{
    /// <summary>The name the remote end is known by (the server's admin list holds these).</summary>
    string GetHostName();
}
