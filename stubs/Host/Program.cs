// Stand-in of the game's host program: builds the sample world, loads the plug-in the way
// BepInEx does, runs frames and reads one command a line from standard input (see README).
// Start options: --dir FOLDER (working folder, default the current one), --server PORT (a
// dedicated server on 127.0.0.1:PORT), --connect PORT (a client of the server on 127.0.0.1:PORT),
// --no-plugin (loads no plug-in), --admin (with --server: every client that connects is admin).
using System.Collections.Concurrent;
using System.Threading;

namespace Host
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var options = new SessionOptions();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--dir": options.Folder = args[++i]; break;
                    case "--server": options.ServerPort = int.Parse(args[++i]); break;
                    case "--connect": options.ConnectPort = int.Parse(args[++i]); break;
                    case "--no-plugin": options.LoadPlugin = false; break;
                    case "--admin": options.ClientsAreAdmin = true; break;
                    default: System.Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            var session = new Session(options);
            session.Start();
            // Frames keep running while no command comes, as the game does (a server answers its
            // clients between commands).
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string read;
                while ((read = System.Console.ReadLine()) != null) lines.Add(read);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            while (!lines.IsCompleted)
            {
                if (lines.TryTake(out string line, 16))
                {
                    if (line.Trim() == "quit") break;
                    System.Console.WriteLine(session.Run(line));
                }
                else
                {
                    session.Frames(1);
                }
            }
            session.Stop();
            return 0;
        }
    }
}
