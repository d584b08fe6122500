// Stand-in for the collector service, which cannot be had here: see StubCollector.
namespace Stubs.Collector
{
    using System;
    using System.Linq;
    using System.Threading;

    public static class Program
    {
        /// <summary>
        /// Collector.exe port clientKey [killedToken ...]. Runs until the process is killed.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Collector.exe <port> <clientKey|NO_AUTH> [killedToken ...]");
                return 2;
            }

            using (var collector = new StubCollector(int.Parse(args[0]), args[1], args.Skip(2).ToArray()))
            {
                Console.WriteLine("listening on {0}", collector.Url);
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
