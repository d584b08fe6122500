using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// LogConfiguration.MapMemoryConfig copies these limits into the builder. The numeric setters
    /// here reject values below 1.
    /// </summary>
    public class MemoryConfiguration
    {
        /// <summary>
        /// Constant default extra bytes considered for overhead for each library when not sends
        /// </summary>
        private const long DefaultDataPackageSizeSafetyMarginBytes = 200 * 1024;

        /// <summary>
        /// Data package is the uploading representation of Record and Records_Map data. 
        /// This limit determines the maximum allowable size for such DataPackages when adding records.
        /// Default value is 3MB - DefaultDataPackageSizeSafetyMarginBytes.
        /// </summary>
        private long _dataPackageSizeLimitBytes = (3 * 1024 * 1024 - DefaultDataPackageSizeSafetyMarginBytes);

        /// <summary>
        /// This is the maximum number of records that exist in memory as eventual byte array payloads
        /// that will get compressed and sent out to collector. To disable pooling, set <see cref="PoolBuffers"/> to false.
        /// </summary>
        private int _recordsKeptInMemoryLimit = 80000;

        /// <summary>
        /// Pooling is on by default. When it is false, BufferPooler creates a new record or buffer
        /// on every take and keeps none that are returned.
        /// </summary>
        private bool _poolBuffers = true;

        /// <summary>
        /// Data package is the uploading representation of Record and Records_Map data. 
        /// This limit determines the maximum allowable size for such DataPackages when adding records.
        /// Setting this value lower than the collector request size limit has only one 
        /// implication that the batching of records will be done faster with higher memory overhead. It does not affect sending 
        /// batch sizes. Please use it only when you are looking for performance optimizations for batching add crit performance.
        /// </summary>
        /// <example>
        /// For PC/Mobile telemetry data uploader on managed local Agent, default value is 3MB - MemoryConfiguration.DataPackageSafetyMarginBytes = 2.8MB,
        /// for S2S telemetry data uploader on AML Agent, the value should be 5MB - MemoryConfiguration.DataPackageSafetyMarginBytes.
        /// </example>
        public long DataPackageSizeLimitBytes
        {
            get
            {
                return _dataPackageSizeLimitBytes;
            }

            set
            {
                // Must be at least 1. The default is 3 MB minus the 200 KB margin: 3,145,728 −
                // 204,800 = 2,940,928 bytes.
                _dataPackageSizeLimitBytes =
                    Preconditions.IsInRange(value, nameof(DataPackageSizeLimitBytes), 1, long.MaxValue);
            }
        }

        /// <summary>
        /// Data can be serialized to bytes in CS and C++. Enabling this method raises the internal memory buffer usage high but reduces the number of intermediate copies.
        /// In CS, DON'T enable this method unless you have over 30k records maintained in memory at any time.
        /// </summary>
        public bool PoolBuffers
        {
            get
            {
                return _poolBuffers;
            }

            set
            {
                _poolBuffers = value;
            }
        }

        /// <summary>
        /// This is the maximum number of records that exist in memory as eventual byte array payloads
        /// that will get compressed and sent out to collector.
        /// To disable pooling, set <see cref="PoolBuffers"/> to false.
        /// </summary>
        /// <remarks>
        /// By layering the limitation one level up, SDK give higher priority to making send and batch done best effort than holding records in memory for a longer duration
        /// </remarks>
        public int RecordsKeptInMemoryLimit
        {
            get
            {
                return _recordsKeptInMemoryLimit;
            }

            set
            {
                // Must be at least 1. This value also caps how many idle records the record pool
                // keeps for reuse; the default keeps up to 80000.
                _recordsKeptInMemoryLimit =
                    Preconditions.IsInRange(value, nameof(RecordsKeptInMemoryLimit), 1, int.MaxValue);
            }
        }
    }
}
