using Microsoft.Applications.Telemetry.BufferPool;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Settings;
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Helper class that gets the size of a package whitout the records
    /// Useful to determine the maximal size of a data package based on the maximum size
    /// </summary>
    internal static class DataPackageSizeHelper
    {
        /// <summary>
        /// 5 * 1024 = 5,120 bytes reserved beyond the measured overhead.
        /// </summary>
        public const int SafetyMargin = 5 * 1024;

        /// <summary>
        /// Measures through the same path as real requests, including the HMAC slot. It uses
        /// MaxRetries as the retry count and the settings' tenant token as the key.
        /// </summary>
        public static long ComputeSizeOfDataPackageAfterSerializationToHttpRequest(TelemetryManagerSettings settings, List<Record> records = null)
        {
            if (records == null)
            {
                records = new List<Record>();
            }
            DataPackage dataPackage = new DataPackage(settings.Source, records);

            try
            {
                using (var buffer = BufferPoolInstances.LargeBuffers.TakePooledItem())
                {
                    using (MemoryStream bufferStream = new MemoryStream(buffer.Item))
                    {
                        bufferStream.SetLength(0);
                        DataPackageSender.DataPackageToStream(
                            new Dictionary<string, DataPackage>() { { settings.TenantToken, dataPackage } },
                            settings.AuthenticationSettings.ClientKey, settings.MaxRetries, bufferStream);
                        return bufferStream.Length;
                    }
                }
            }
            catch (NotSupportedException)
            {
                // The fixed pooled buffer cannot grow, so int.MaxValue marks the result as over
                // any limit.
                return int.MaxValue;
            }
        }

        public static long ComputeSizeOfRecordAfterSerializationInBytes(Record recordToSerialize)
        {
            try
            {
                using (var buffer = BufferPoolInstances.LargeBuffers.TakePooledItem())
                {
                    using (MemoryStream memoryStream = new MemoryStream(buffer.Item))
                    {
                        memoryStream.SetLength(0);
                        Serializer.Serialize(recordToSerialize, memoryStream);
                        return memoryStream.Length;
                    }
                }
            }
            catch (NotSupportedException)
            {
                return int.MaxValue;
            }
        }

        public static long ComputeMaximalRecordBatchSizeInBytes(TelemetryManagerSettings settings)
        {
            //calculate the maximal allowed batch size
            //The size of the request can vary as more records are added, so we use this conservative method to find the maximal possible record batch size
            long dataPackageSize = ComputeSizeOfDataPackageAfterSerializationToHttpRequest(settings);

            // Example: a 3,145,728-byte limit and 300 bytes of empty-package overhead give
            // 3,145,728 − 300 − 5,120 = 3,140,308.
            long maximalRecordBatchSizeInBytes = (settings.DataPackageSizeLimitBytes - dataPackageSize - SafetyMargin);
            // Fails when measurement hits the int.MaxValue fallback, since the difference then
            // goes negative.
            Preconditions.IsTrue(maximalRecordBatchSizeInBytes > 0, "Batch size must be positive: {0}, dp: {1}", maximalRecordBatchSizeInBytes, dataPackageSize);
            return maximalRecordBatchSizeInBytes;
        }
    }
}
