// Stand-in for the DI.WebService server, which is not to be had: starts the stand-in Server.
using System;
using System.Linq;
using System.Threading;

namespace DI.WebService
{
    /// <summary>
    /// Start: DI.WebService.exe PORT SESSION_TIMEOUT_SECONDS USER:PASSWORD [USER:PASSWORD ...]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Serves until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var users = args.Skip(2).Select(user => user.Split(new[] { ':' }, 2)).ToDictionary(user => user[0], user => user[1]);
            using (Server server = new Server(int.Parse(args[0]), TimeSpan.FromSeconds(int.Parse(args[1])), users))
            {
                Console.WriteLine("DI.WebService stand-in listening on " + server.Prefix + "Service.asmx");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
