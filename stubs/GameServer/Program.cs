// Stand-in of the game server and CDN for running the game here.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        // Arguments: [port] [data folder]; defaults 5080 and stubs/GameServer/data under the current directory.
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            string data = args.Length > 1 ? args[1] : "stubs/GameServer/data";
            Server server = new Server(data);
            server.Start(port);
            Console.WriteLine("listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
