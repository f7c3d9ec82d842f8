// Stand-in for the game's online web-service server: plain replacement written for this project.
// Starts OnlineServicesServer on 127.0.0.1 and runs until the process is stopped.
using System;
using System.IO;
using System.Threading;

namespace OnlineServices
{
    public static class Program
    {
        public const int DEFAULT_PORT = 52234;

        public static void Main(string[] args)
        {
            int port = DEFAULT_PORT;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.WriteLine("Usage: OnlineServices.exe [port]");
                return;
            }

            string folder = AppDomain.CurrentDomain.BaseDirectory;
            OnlineServicesServer server = new OnlineServicesServer(port, Path.Combine(folder, "OnlineServicesNews.txt"), Path.Combine(folder, "CrashReports"));
            server.Start();
            Console.WriteLine("SFD online services stand-in listening on http://127.0.0.1:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
