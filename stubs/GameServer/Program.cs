// Stand-in for the game's server: runs it alone. Usage: GameServer [--port N] [--seed FILE] [--assets DIR] [--data DIR]
using System;
using System.Threading;

namespace GameServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string seed = null, assets = null, data = null;
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--seed": seed = args[i + 1]; break;
                    case "--assets": assets = args[i + 1]; break;
                    case "--data": data = args[i + 1]; break;
                }
            }
            var server = new GameServer(seed) { AssetRoot = assets };
            if (data != null) server.DataRoot = data;
            server.Start(port);
            Console.WriteLine("game server stand-in on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
