using System;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry
{
    public class DataPackageConfiguration
    {
        private int _maxRecordsInBatchNum = 10000;

        /// <summary>
        /// The default is 15 seconds. The setter accepts zero or more.
        /// </summary>
        private TimeSpan _daxBatchingWaitingThreshold = TimeSpan.FromSeconds(15.0);

        private int _batchesNumWaitingForSendingToKeepBatching = 2;

        private int _maxRecordNumToDequeueAtOneTimeByBatcher = 200;

        /// <summary>
        /// Null means no jitter is applied. A value that is set must lie between 0 and 0.9.
        /// </summary>
        double? _batchingWaitingThresholdJitter = null;        

        /// <summary>
        /// Internal only. Only used in tests.
        /// </summary>
        private long _collectorRequestSizeLimitBytes = 3 * 1024 * 1024;
        
        /// <summary>
        /// Internal. Only used in tests.
        /// </summary>
        private TimeSpan _singleWaitingOnDequeueDurationWhenBatching = TimeSpan.FromMilliseconds(50.0);
        
        /// <summary>
        /// This indicates the maximum records we dequeue from the incoming record queue at one time by batcher thread. 
        /// Minimum value is 1.
        /// </summary>
        /// <remarks>
        /// When consumption side has an increase on dequeue performance, please increase this value to improve the batching performance, vice versa.
        /// Don't need to change much from our experiments and default value use highest value of max.
        /// </remarks>
        /// <example>
        /// Default value is 200.
        /// </example>
        public int MaxRecordNumToDequeueAtOneTimeByBatcher
        {
            get
            {
                return _maxRecordNumToDequeueAtOneTimeByBatcher;
            }
            set
            {
                // Must be at least 1.
                _maxRecordNumToDequeueAtOneTimeByBatcher =
                    Preconditions.IsInRange(value, nameof(MaxRecordNumToDequeueAtOneTimeByBatcher), 1, int.MaxValue);
            }
        }

        /// <summary>
        /// Maximum records in a batch number that the schdeuler has to form. 
        /// </summary>
        /// <example>
        /// The batcher combines multiple records into a batch for upload, tries to fill the batch as many records as possible 
        /// until meets the duration threshold, batch is full or the stop to our batcher. 
        /// The lower boundary that the batcher obey is BatchingWaitingThreshold, so MaxBatchingWaitingThreshold will be 
        /// overridden to be BatchingWaitingThreshold if its default value is smaller than BatchingWaitingThreshold.
        /// </example>
        public int MaxRecordsInBatch
        {
            get
            {
                return _maxRecordsInBatchNum;
            }

            set
            {
                // Must be at least 1. This value maps to the builder's MaxRecordsInBatchNum.
                _maxRecordsInBatchNum = Preconditions.IsInRange(value, "MaxRecordsInBatchNum", 1, int.MaxValue);
            }
        }

        /// <summary>
        /// Threshold when batching Records into Batch. Batching Records means grouping many Records together into a batch. 
        /// The batcher will pack as more records as possible hence maintain better batching performance until meets the duration threshold.
        /// This argument defines the duration threshold.
        /// </summary>
        public TimeSpan DefaultBatchingWaitingThreshold
        {
            get
            {
                return _daxBatchingWaitingThreshold;
            }

            set
            {
                // Zero is accepted; a negative duration throws.
                _daxBatchingWaitingThreshold = Preconditions.IsNotNegative(value, nameof(DefaultBatchingWaitingThreshold));
            }
        }

        /// <summary>
        /// This defines the percentage jitter to the BatchingWaitingThreshold we use when the batcher waits to form the batch. 
        /// </summary>
        /// <remarks>
        /// Jitter has range [0, 0.9].
        /// The batcher tends to retry in synchronous way when fail to send the batch, 
        /// so to prevent the retries are all hitting backend at the same time after each of the failure, 
        /// we randomly catch a value around BatchingWaitingThreshold as our actual batching waiting threshold. 
        /// The value we catch is in the range [BatchingWaitingThreshold - Jitter * BatchingWaitingThreshold, BatchingWaitingThreshold + Jitter * BatchingWaitingThreshold]. 
        /// For example, BatchingWaitingThreshold is 30s and BatchingWaitingThresholdJitter is 0.1, 
        /// our batching waiting threshold will be caught in the range [27s, 33s].
        /// </remarks>
        public double? BatchingWaitingThresholdJitter
        {
            get
            {
                return _batchingWaitingThresholdJitter;
            }

            set
            {
                // Null passes through unchecked, and a value outside 0 to 0.9 throws. Example: a
                // 15 s threshold with jitter 0.1 gives a window from 13.5 s to 16.5 s.
                _batchingWaitingThresholdJitter = value.HasValue ? (Preconditions.IsInRange(value.Value,
                        nameof(BatchingWaitingThresholdJitter), 0, 0.9))
                    : value;
            }
        }

        /// <summary>
        /// This indicates the threshold that the number of batches waiting for sending are not too many and can keep batching.
        /// </summary>
        /// <remarks>
        /// If the number of batches waiting for sending is more than this value, the batcher should not wake up after it uploaded the batch. 
        /// It will be blocked until the batch threshold is met or reach waiting timeout or it is being stopped. 
        /// </remarks>
        /// <example>
        /// Default is 2.
        /// </example>
        public int BatchesNumWaitingForSendingToKeepBatching
        {
            get
            {
                return _batchesNumWaitingForSendingToKeepBatching;
            }
            set
            {
                // Zero is allowed here, unlike the other counts in this class, which must be at
                // least 1.
                _batchesNumWaitingForSendingToKeepBatching =
                    Preconditions.IsInRange(value, nameof(BatchesNumWaitingForSendingToKeepBatching), 0, int.MaxValue);
            }
        }
        
        /// <summary>
        /// Maximum byte size of payload we are gonna upload to collector for each request. Default value is 3MB.
        /// </summary>
        /// <remarks>
        /// Maximum allowed request size at the ARIA Collector end-point.
        /// If you are publishing using Data Exporter agent, the setting is 6MB.
        /// If you are publishing directly from client to application backed, the setting is 3MB.
        /// </remarks>
        internal long CollectorRequestSizeLimitBytes
        {
            get
            {
                return _collectorRequestSizeLimitBytes;
            }
            set
            {
                // Must be at least 1 byte. This value also sizes every pooled large buffer in
                // BufferPoolInstances, so raising it raises the memory held per buffer. The
                // default 3 MB is 3,145,728 bytes.
                _collectorRequestSizeLimitBytes =
                    Preconditions.IsInRange(value, nameof(CollectorRequestSizeLimitBytes), 1, long.MaxValue);
            }
        }

        /// <summary>
        /// Single constant waiting duration when consumer tries to dequeue, the batcher will keeping waiting until block queue has at least 1 record enqueued or time out
        /// </summary>
        internal TimeSpan SingleWaitingOnDequeueDurationWhenBatching
        {
            get
            {
                return _singleWaitingOnDequeueDurationWhenBatching;
            }
            set
            {
                // Zero is accepted; a negative duration throws.
                _singleWaitingOnDequeueDurationWhenBatching =
                    Preconditions.IsNotNegative(value, nameof(SingleWaitingOnDequeueDurationWhenBatching));
            }
        }
    }
}
