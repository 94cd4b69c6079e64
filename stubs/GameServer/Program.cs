// Stand-in game server's start: dotnet run --project stubs/GameServer -- [--port 3150] [--files-port 3151] [--files DIR] [--version V]
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 3150, filesPort = 3151;
            string version = null;
            string filesDir = Path.Combine(AppContext.BaseDirectory, "files");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--files-port")
                    filesPort = int.Parse(args[i + 1]);
                else if (args[i] == "--files")
                    filesDir = args[i + 1];
                else if (args[i] == "--version")
                    version = args[i + 1];
                else
                {
                    Console.Error.WriteLine("usage: GameServer [--port N] [--files-port N] [--files DIR] [--version V]");
                    Environment.Exit(2);
                }
            }
            Server server = new Server();
            server.Start(port, filesPort, filesDir, version);
            Console.WriteLine("game server on 127.0.0.1:" + port + ", file store on http://127.0.0.1:" + filesPort + "/ serving " + Path.GetFullPath(filesDir));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
