/*
 * Builds the two shared static pools from telemetry settings: one of large byte buffers sized to
 * the collector request limit and one of placeholder Record objects. Each Configure call replaces
 * both pools with fresh, empty instances.
 */
namespace Microsoft.Applications.Telemetry
{
    using BufferPool;
    using DataModels;
    using Diagnostics;
    using External;
    using Settings;

    /// <summary>
    /// Instances used by TM
    /// </summary>
    internal static class BufferPoolInstances
    {
        private static object lockObject = new object();
        internal static BufferPooler<byte[]> LargeBuffers;

        internal static BufferPooler<Record> Records;

        internal static void Configure(TelemetryManagerSettings settings, BufferPoolerCounters bufferCounters)
        {
            // Two pooled large buffers are allowed per parallel sender task; for example, 10
            // sender tasks give a limit of 20. Every argument is passed explicitly, so the
            // defaults on ConfigurePooling are not used here.
            ConfigurePooling(bufferCounters, settings.ParallelSenderTasksNum * 2, settings.RecordsKeptInMemoryLimit,
                settings.CollectorRequestSizeLimitBytes, settings.PoolBuffers);
        }

        private static void ConfigurePooling(BufferPoolerCounters bufferCounters,
            int largeBufferLimit = 4,
            int recordLimit = 50000,
            long maxLargeBufferSize = 6 * 1024 * 1024,
            bool poolingEnabled = true)
        {
            lock (BufferPoolInstances.lockObject)
            {
                LargeBuffers = new BufferPooler<byte[]>(largeBufferLimit, enablePooling: poolingEnabled);
                // The pool only calls this when it is empty or pooling is off, and each new buffer
                // is the full request size limit long.
                LargeBuffers.Creator = () => { return new byte[maxLargeBufferSize]; };

                Records = new BufferPooler<Record>(recordLimit, enablePooling: poolingEnabled);
                Records.Creator = () =>
                {
                    return new Record("NotSet", "NotSet");
                };

                // Counters are optional; when they are null, neither pool reports statistics.
                if (bufferCounters != null)
                {
                    LargeBuffers.Statistics += bufferCounters.LargeByteCounts;
                    Records.Statistics += bufferCounters.RecordCounts;
                }
            }
        }
    }
}
