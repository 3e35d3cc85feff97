// Stand-in for the web services the program calls (account API, versions on offer, VPN API, blog feed, hash lookup): starts them on 127.0.0.1.
using System;
using System.Threading;

namespace Security.Servers
{
    public static class Program
    {
        /// <summary>
        /// Servers.exe [port]: listens on http://127.0.0.1:port/ (52780 by default, the port the brand config names)
        /// until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 52780;
            using (var server = new StandInServer(port))
            {
                server.Start();
                Console.WriteLine("Stand-in servers listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
