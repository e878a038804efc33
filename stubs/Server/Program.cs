// Stand-in for the game server, run as its own process: starts GameServer and PhotonServer on 127.0.0.1 and serves until its input closes.
using System;
using System.IO;

namespace LanesServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = "server-data";
            int httpPort = 0;
            int tcpPort = 0;
            int photonPort = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--http") httpPort = int.Parse(args[i + 1]);
                else if (args[i] == "--tcp") tcpPort = int.Parse(args[i + 1]);
                else if (args[i] == "--photon") photonPort = int.Parse(args[i + 1]);
                else
                {
                    Console.Error.WriteLine("usage: Server [--data DIR] [--http PORT] [--tcp PORT] [--photon PORT]");
                    return 2;
                }
            }
            GameServer server = new GameServer(Path.GetFullPath(data));
            server.Start(httpPort, tcpPort);
            PhotonServer photon = new PhotonServer(server);
            photon.Start(photonPort);
            Console.WriteLine("LOBBY " + server.LobbyAddress);
            while (Console.In.ReadLine() != null)
            {
            }
            photon.Stop();
            server.Stop();
            return 0;
        }
    }
}
