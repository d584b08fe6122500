namespace Example
{
    using System;
    using System.Threading;
    using Microsoft.Applications.Telemetry;
    using Microsoft.Applications.Telemetry.Desktop;
    using Microsoft.Applications.Telemetry.Models;

    /// <summary>
    /// Example.exe collectorUrl: logs a few events the way a caller does and sends them to the
    /// collector at collectorUrl (the stub collector: stubs/Collector).
    /// </summary>
    public static class Program
    {
        // A token passes the check when the part after its last '-' is the checksum of the part before.
        private const string TenantToken = "exampletenant-1659";

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <collectorUrl>");
                return 2;
            }

            long sent = 0, dropped = 0;
            ILogger logger = LogManager.Initialize(TenantToken, new LogConfiguration { EventCollectorUri = new Uri(args[0]) });
            LogManager.GetTelemetryEvents().EventsSent += (sender, e) => Interlocked.Add(ref sent, e.EventsCount);
            LogManager.GetTelemetryEvents().EventsDropped += (sender, e) => Interlocked.Add(ref dropped, e.EventsCount);
            LogManager.SetContext("AppVersion", "1.0.0");

            logger.LogEvent(new EventProperties("ExampleStarted")
                .SetProperty("Text", "hello")
                .SetProperty("Count", 42L)
                .SetProperty("Ratio", 0.5)
                .SetProperty("Enabled", true)
                .SetProperty("When", new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc))
                .SetProperty("RunId", Guid.NewGuid()));
            logger.LogFailure("ExampleSignature", "something went wrong", "ExampleCategory", "failure1");

            using (var operation = new Operation("ExampleOperation"))
            {
                operation.Begin();
                Thread.Sleep(10);
                operation.End(ResultType.Success);
            }

            LogManager.FlushAndTearDown();
            Console.WriteLine("EventsSent: {0}, EventsDropped: {1}", Interlocked.Read(ref sent), Interlocked.Read(ref dropped));
            return 0;
        }
    }
}
