// Stand-in for the game's server: not its code.
using System;

namespace GameServerStandIn
{
    /// <summary>
    /// dotnet run --project stubs/GameServer -- 8080
    /// Runs the stand-in on http://127.0.0.1:8080 until Ctrl+C or SIGTERM. Point the game at it with
    /// QUATEVIA_SERVER_ADDRESS=http://127.0.0.1:8080.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: GameServer <port>");
                return 2;
            }
            StandInServer server = new StandInServer();
            server.Start(port);
            Console.WriteLine("Game server stand-in listening on " + server.Address + " (QUATEVIA_SERVER_ADDRESS=" + server.Address + ")");
            server.WaitForShutdown();
            return 0;
        }
    }
}
