// Starts the stand-in for the Lanvora back-end services: Lanvora.Services.exe <data folder> [port] (README, "Back-end services").
using System;
using System.Threading;

namespace Lanvora.Services
{
    public static class Program
    {
        public const int DefaultPort = 8741;

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Lanvora.Services.exe <data folder> [port]");
                // Exit code 2 means no data folder was given. A port that isn't a number throws in
                // int.Parse.
                Environment.Exit(2);
            }

            using (var server = new ServicesServer(args[0], args.Length > 1 ? int.Parse(args[1]) : DefaultPort))
            {
                Console.WriteLine($"Lanvora services on {server.BaseUrl}, data in {args[0]}");
                // This blocks forever, so the server is only disposed if the thread is
                // interrupted. Otherwise the process is ended from outside.
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
