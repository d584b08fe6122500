/*
 * Turns per-tenant-token data packages into one Bond-serialized, optionally HMAC-signed and
 * gzip-compressed POST to the collector URL, and runs the blocking retry loop around that POST.
 * SendToCollector owns the loop: it drops packages whose token is killed, raises sending, sent,
 * retrying and failed events, asks a retry policy created fresh for each call, and sleeps the
 * calling thread between attempts. Each attempt goes through SendToCollectorNoRetry and
 * PrepareAndIssueRequest, which serializes via DataPackageToStream into a pooled buffer and posts
 * with one shared HttpClient. When retrying is refused for a retryable reason, records go back to
 * the inbound queue manager until their dequeue count passes the configured limit.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using Microsoft.Applications.Telemetry.BufferPool;
using Microsoft.Applications.Telemetry.Constants;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.Diagnostics;
using Microsoft.Applications.Telemetry.Events;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Settings;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Diagnostics;

namespace Microsoft.Applications.Telemetry
{
    internal class DataPackageSender
    {
        private const string BondContentType = "application/bond-compact-binary";
        private const string ClientIdHeader = "Client-Id";
        private const string CollectorInfoHeader = "Collector";
        private const string ContentEncodingType = "gzip";
        /// <summary>
        /// User-Agent value built once in the constructor from the library name, the library
        /// version and the configured source.
        /// </summary>
        private readonly string _userAgentName;
        private readonly string _sdkVersion;


        private readonly TelemetryManagerSettings _settings;
        private readonly IRetryPolicyFactory _retryPolicyFactory;
        private readonly TelemetryManagerEvents _events;
        private readonly KillSwitchManager _killSwitchManager;

        private readonly SendTaskCounters _counters;

        /// <summary>
        /// Created once per sender and reused for every request, so the default headers set in the
        /// constructor go out on every POST.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Receives the records of packages whose retries were refused but whose dequeue count is
        /// still within the limit.
        /// </summary>
        private InboundQueueManager _preBatchingQueueManager;

        public DataPackageSender(TelemetryManagerSettings settings, IRetryPolicyFactory retryPolicyFactory, 
            TelemetryManagerEvents telemetryManagerEvents, SendTaskCounters counters, 
            InboundQueueManager preBatchingQueueManager, KillSwitchManager killSwitchManager)
        {
            _counters = Preconditions.IsNotNull(counters, "counters");
            _settings = Preconditions.IsNotNull(settings, "settings");
            _retryPolicyFactory = Preconditions.IsNotNull(retryPolicyFactory, "retryPolicyFactory");
            _events = Preconditions.IsNotNull(telemetryManagerEvents, "telemetryManagerEvents");
            _preBatchingQueueManager = Preconditions.IsNotNull(preBatchingQueueManager, "preBatchingQueueManager");
            _killSwitchManager = Preconditions.IsNotNull(killSwitchManager, "killSwitchManager");
            _userAgentName = String.Format("{0}, version: {1}, [{2}]", 
                LibraryInfo.LibraryName, LibraryInfo.LibraryVersion, settings.Source);
            _sdkVersion = LibraryInfo.LibraryName + "-" + LibraryInfo.LibraryVersion;
            _httpClient = new HttpClient();
            // TryAddWithoutValidation skips header-format parsing, so the free-form user agent
            // string is added as it is.
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", _userAgentName);
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("sdk-version", _sdkVersion);
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation(ClientIdHeader, _settings.AuthenticationSettings.ClientId);
            Trace.TraceInformation("DataPackageSender with UserAgent name: {0}", _userAgentName);
        }

        /// <summary>
        /// Sends records synchronously.
        /// Caller of this should limit the number of records to be sent to 1 data package or at the most 2
        /// If sending fails, it will be retried inside this function and this thread will be blocked
        /// So it will be specially bad if this is called on a worker thread
        /// </summary>
        /// <param name="tokenToDataPackage">DataPackages per tenant token to turn into HttpRequest and sent to the collector</param>
        public void SendToCollector(Dictionary<string, DataPackage> tokenToDataPackage)
        {
            // Checked before anything is sent, so an empty package fails the precondition instead
            // of producing an empty request.
            foreach(DataPackage package in tokenToDataPackage.Values)
            {
                Preconditions.IsTrue(package.Records.Count > 0, "Trying to send DP [{0}] with 0 records", package.DataPackageId);
            }

            // A new policy instance for each call, so its attempt state covers exactly the retries
            // of this set of packages.
            IRetryPolicy retryPolicy = _retryPolicyFactory.CreateRetryPolicyInstance();
            // Collects every failure across all attempts; each failure event wraps the full list
            // so far in an AggregateException.
            List<Exception> caughtExceptions = new List<Exception>();

            // There is no loop condition: it ends only through the breaks for success, no tokens
            // left or a refused retry, or through an exception the catches below don't handle.
            for (int retryIteration = 0; ; retryIteration++)
            {
                //Remove and drop tokens that have been killed since last loop
                List<string> tokensToRemove = new List<string>();
                foreach (KeyValuePair<string, DataPackage> item in tokenToDataPackage)
                {
                    // Checked on each iteration because a token can be killed between attempts,
                    // and a killed token must not be sent again.
                    if (_killSwitchManager.IsTenantKilled(item.Key))
                    {
                        LimitingTraceLogger.TraceError("TenantToken [{1}] has been marked to be killed. DP [{0}] - FAILING", 
                            item.Value.DataPackageId, item.Key);
                        _events.TriggerPackageSendFailed(item.Value.Records, new AggregateException(caughtExceptions),
                            item.Value.DataPackageId, item.Key, EventsDroppedArgs.EventsDroppedReason.TenantTokenKilled);
                        tokensToRemove.Add(item.Key);
                    }
                }
                // Removal happens after the enumeration above, since a Dictionary can't be changed
                // while it is being iterated.
                foreach (string token in tokensToRemove)
                {
                    tokenToDataPackage.Remove(token);
                }
                if (tokenToDataPackage.Count < 1)
                {
                    break;
                }

                // Sending and dequeue-retry events fire only on the first attempt, so listeners
                // see each package once and not once per retry.
                if (retryIteration == 0)
                {
                    foreach (KeyValuePair<string, DataPackage> item in tokenToDataPackage)
                    {
                        _events.TriggerPackageSending(item.Value.Records, item.Value.DataPackageId, item.Key);
                        TriggerRetryEventIfRequestContainsRecordsRetriedDueToDequeue(item.Value, item.Key);
                    }
                }

                Exception catchException = null;
                HttpResponseMessage httpResponse = null;
                // Stays Unused when the post throws or returns null; in those cases Unused is the
                // status the retry policy and the counters receive.
                HttpStatusCode httpStatus = HttpStatusCode.Unused;
                IEnumerable<string> tokensKilled = null;
                try
                {
                    httpResponse = SendToCollectorNoRetry(tokenToDataPackage, retryIteration);
                    // Kill-switch state is read from every response, failures included, before the
                    // status is checked; a null response is passed on as well.
                    tokensKilled = _killSwitchManager.SetKillSwitchTenants(httpResponse);
                    if (httpResponse != null)
                    {
                        httpStatus = httpResponse.StatusCode;
                        // Only 200 counts as success; any other status, including other 2xx codes,
                        // falls through to the failure path.
                        if (httpStatus == HttpStatusCode.OK)
                        {
                            foreach (KeyValuePair<string, DataPackage> item in tokenToDataPackage)
                            {
                                _events.TriggerPackageSent(item.Value.Records, retryIteration, item.Value.DataPackageId, item.Key);
                            }

                            break;
                        }
                    }
                }
                catch (HttpRequestException e)
                {
                    caughtExceptions.Add(e);
                    catchException = e;
                }
                catch (AggregateException aggregateException)
                {
                    caughtExceptions.AddRange(aggregateException.InnerExceptions);
                    catchException = aggregateException;
                }
                // If we got past the try block having not sent our data, set our status code to indicate a WebException
                if (catchException == null)
                {
                    // Reached for a null or non-OK response. A WebException whose message is the
                    // status name becomes the failure cause, e.g. a 503 gives the message
                    // ServiceUnavailable.
                    catchException = new WebException(httpStatus.ToString());
                    caughtExceptions.Add(catchException);
                }
                //use this counter to cover both network error and error response 
                StaticTelemetryManager.UpdateMetricForIntenalKPI(TelemetryManagerMetrics.TotalCaughtExceptionsCount, 1);

                _counters.RecordHttpStatus(httpStatus);

                //Kill tokens
                if (tokensKilled != null)
                {
                    // Tokens killed by this response are failed at once. Removing entries here is
                    // allowed because the loop enumerates tokensKilled, not the dictionary.
                    foreach (string token in tokensKilled)
                    {
                        if (tokenToDataPackage.ContainsKey(token))
                        {
                            LimitingTraceLogger.TraceError("DP [{0}] with tenantToken [{1}] has been killed - FAILING", 
                                tokenToDataPackage[token].DataPackageId, token);
                            _events.TriggerPackageSendFailed(tokenToDataPackage[token].Records, new AggregateException(caughtExceptions),
                                tokenToDataPackage[token].DataPackageId, token, EventsDroppedArgs.EventsDroppedReason.TenantTokenKilled);
                            tokenToDataPackage.Remove(token);
                        }
                    }
                }

                TimeSpan backoffDuration;
                // The policy decides from the status alone and supplies the backoff to sleep;
                // after a thrown exception it sees Unused.
                bool shouldRetry = retryPolicy.ShouldRetry(out backoffDuration, httpStatus);

                foreach (KeyValuePair<string, DataPackage> item in tokenToDataPackage)
                {
                    LimitingTraceLogger.TraceWarning(
                        "Sending DP [{0}], retry {1} failed, tenantToken: {2} records num: {3}, shouldRetry: {4}, returnCode: {5}",
                        item.Value.DataPackageId, retryIteration, item.Key, item.Value.Records.Count, shouldRetry,
                        httpStatus);
                }

                // If shouldn't retry break
                if (!shouldRetry)
                {
                    // A refusal splits two ways: a non-retryable status fails every remaining
                    // package outright, and any other refusal hands the records back to the queue.
                    if (retryPolicy.ShouldNotRetryBecauseNonRetryableStatus(httpStatus))
                    {
                        foreach (KeyValuePair<string, DataPackage> item in tokenToDataPackage)
                        {
                            LimitingTraceLogger.TraceError("No more retries for DP [{0}] with tenantToken [{1}] - FAILING",
                            item.Value.DataPackageId, item.Key);
                            _events.TriggerPackageSendFailed(item.Value.Records, new AggregateException(caughtExceptions),
                                item.Value.DataPackageId, item.Key, EventsDroppedArgs.EventsDroppedReason.NonRetryableHttpStatus);
                        }
                    }
                    else
                    {
                        foreach (KeyValuePair<string, DataPackage> item in tokenToDataPackage)
                        {
                            DropRecordsThatExceedDeadLetterCountOtherwiseAddBackToQueue(item.Value, item.Key, caughtExceptions);
                        }
                    }
                    break;
                }
                StaticTelemetryManager.UpdateMetricForIntenalKPI(TelemetryManagerMetrics.RetriesCount, 1);
                // Retrying events carry only this attempt's exception, while failure events carry
                // every exception collected so far.
                foreach (KeyValuePair<string, DataPackage> item in tokenToDataPackage)
                {
                    _events.TriggerPackageSendRetrying(item.Value.Records, catchException,
                        item.Value.DataPackageId, item.Key, EventsRetryingArgs.EventsRetryReason.RetryableHttpStatus);
                }

                _counters.RecordBackoffSleepDuration(backoffDuration.TotalMilliseconds);
                // Blocks the calling thread for the whole backoff; nothing here interrupts the
                // sleep.
                Thread.Sleep(backoffDuration);
            }
        }

        /// <summary>
        /// Sends records synchronously.
        /// Caller of this should limit the number of records to be sent to 1 data package or at the most 2
        /// The function will NOT retry, but it will return the response.
        /// </summary>
        /// <param name="tokenToDataPackage">DataPackages per tenant token to turn into HttpRequest and sent to the collector</param>
        protected virtual HttpResponseMessage SendToCollectorNoRetry(Dictionary<string, DataPackage> tokenToDataPackage, int retryNum)
        {
            // Performs a single attempt. Network failures reach SendToCollector as
            // HttpRequestException or a flattened AggregateException, which it catches; otherwise
            // the response is returned to it.
            return PrepareAndIssueRequest(tokenToDataPackage, retryNum);
        }

        private void DropRecordsThatExceedDeadLetterCountOtherwiseAddBackToQueue(DataPackage dataPackage, string tenantToken,
                List<Exception> caughtExceptions)
        {
            List<Record> recordsOverDequeueLimit = new List<Record>();
            List<RecordWithMetadata> recordsWithinDequeueLimit = new List<RecordWithMetadata>();

            foreach (Record record in dataPackage.Records)
            {
                // DequeueCount grows by one for each refused send. With a limit of 3, a record on
                // its fourth refusal reaches 4 and is dropped, while records at 1 to 3 are
                // requeued.
                record.DequeueCount = record.DequeueCount + 1;
                if (record.DequeueCount > _settings.DequeueCount)
                {
                    recordsOverDequeueLimit.Add(record);
                }
                else
                {
                    // Requeued entries get a fresh TimeAdded and keep the token, so they are
                    // batched again for the same tenant.
                    recordsWithinDequeueLimit.Add(new RecordWithMetadata(record)
                    {
                        TimeAdded = DateTime.UtcNow,
                        TenantToken = tenantToken
                    });
                }
            }

            //Even if not all the records could be requeued, a best effort on adding them back is taken
            if (!_preBatchingQueueManager.AddRecordsToProperQueueAssumingTokensAcquired(recordsWithinDequeueLimit))
            {
                // When the queue manager returns false, every within-limit record is also reported
                // failed under the DequeueCountExceeded reason.
                recordsOverDequeueLimit.AddRange(recordsWithinDequeueLimit.Select(recordsWithMetadata => recordsWithMetadata.Record));
            }

            LimitingTraceLogger.TraceError("No more retries for DP [{0}] with tenantToken [{1}] - PARTIALLY FAILING",
            dataPackage.DataPackageId, tenantToken);

            if (recordsOverDequeueLimit.Any())
            {
                // A null token falls back to the configured default tenant token for the event.
                _events.TriggerPackageSendFailed(recordsOverDequeueLimit, new AggregateException(caughtExceptions),
                    dataPackage.DataPackageId, tenantToken ?? _settings.TenantToken, EventsDroppedArgs.EventsDroppedReason.DequeueCountExceeded);
            }
        }

        private void TriggerRetryEventIfRequestContainsRecordsRetriedDueToDequeue(DataPackage dataPackage, string tenantToken)
        {
            List<Record> recordsRetried = new List<Record>();
            dataPackage.Records.ForEach(record =>
            {
                // A DequeueCount above zero marks a record that came back through the requeue
                // path, so the first attempt of its new package reports it as retried.
                if (record.DequeueCount > 0)
                {
                    recordsRetried.Add(record);
                }
            });

            if (recordsRetried.Any())
            {
                _events.TriggerPackageSendRetrying(recordsRetried, null, dataPackage.DataPackageId, tenantToken,
                    EventsRetryingArgs.EventsRetryReason.EventsRetriedAfterDequeue);
            }
        }

        /// <summary>
        /// Prepares and issues the POST request to the collector
        /// </summary>
        /// <param name="tokenToDataPackage"></param>
        private HttpResponseMessage PrepareAndIssueRequest(Dictionary<string, DataPackage> tokenToDataPackage, int retryNum)
        {
            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Post, _settings.CollectorUrl);

            // The body is serialized into a pooled large buffer and posted straight from that
            // array; the nested using blocks hold the pooled item until the post has finished.
            using (PooledItem<byte[]> buffer = BufferPoolInstances.LargeBuffers.TakePooledItem())
            {
                // A MemoryStream over a fixed array can't grow, so a request larger than the
                // pooled buffer makes the write throw NotSupportedException.
                using (MemoryStream bufferStream = new MemoryStream(buffer.Item))
                {
                    // A MemoryStream built on an array starts with the array's full length;
                    // SetLength(0) makes it start empty.
                    bufferStream.SetLength(0);
                    Stopwatch serializationStopwatch = Stopwatch.StartNew();

                    //serializes and sets the hmac at stream start by seeking backwards
                    DataPackageToStream(tokenToDataPackage, _settings.AuthenticationSettings.ClientKey, retryNum, bufferStream);
                    // Measured after serialization, so it includes the HMAC prefix when signing is
                    // on.
                    int uncompressedPackageSize = (int)bufferStream.Length;

                    int packageSize;
                    if (_settings.CompressPackage)
                    {
                        // Compression rewrites the same underlying array from index 0, so
                        // buffer.Item then holds the gzip bytes that ByteArrayContent sends.
                        CompressStream(bufferStream);
                        // ToArray still works after the gzip stream has closed the MemoryStream,
                        // and it gives the compressed length.
                        packageSize = bufferStream.ToArray().Length;
                    }
                    else
                    {
                        packageSize = uncompressedPackageSize;
                    }

                    _counters.RecordSerializationEnd(serializationStopwatch.ElapsedMilliseconds);
                    _counters.RecordRequestSize(packageSize);

                    // The limit is checked against the uncompressed size. Going over it is only
                    // logged and counted, and the request is still sent.
                    if (uncompressedPackageSize > _settings.DataPackageSizeLimitBytes)
                    {
                        LimitingTraceLogger.TraceWarning("Request [{0} bytes] is bigger than the DataPackage limit [{1} bytes]",
                            uncompressedPackageSize, _settings.DataPackageSizeLimitBytes);
                        _counters.RecordContentLengthExceeded();
                    }

                    

                    // post to Collector
                    using (ByteArrayContent httpContent = new ByteArrayContent(buffer.Item, 0, packageSize))
                    {
                        httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(BondContentType);
                        // All tenant tokens of the request go into one comma-joined header, e.g.
                        // tokens A and B give "A,B". Aggregate throws on an empty dictionary, and
                        // SendToCollector breaks out of its loop before that happens.
                        httpContent.Headers.Add("x-apikey", tokenToDataPackage.Keys.Aggregate((k1, k2) => k1 + "," + k2));
                        httpContent.Headers.Add("client-time-epoch-millis", DateTime.UtcNow.ToEpochMillis().ToString());
                        if (_settings.CompressPackage)
                        {
                            httpContent.Headers.ContentEncoding.Add(ContentEncodingType);
                        }
                        httpRequest.Content = httpContent;

                        Stopwatch sendOutStopwatch = Stopwatch.StartNew();

                        try
                        {
                            // Result blocks until the response arrives and wraps any failure in an
                            // AggregateException.
                            HttpResponseMessage result = _httpClient.PostAsync(_settings.CollectorUrl, httpContent).Result;

                            var status = (result != null) ? result.ReasonPhrase : "null";
                            if (result != null && result.Headers.Contains(CollectorInfoHeader))
                            {
                                result.Headers.GetValues(CollectorInfoHeader).First();
                            }
                            return result;
                        }
                        catch (AggregateException e)
                        {
                            // Flattening unwraps nested aggregates, so the caller's catch adds the
                            // underlying exceptions to its list.
                            throw e.Flatten();
                        }
                        finally
                        {
                            // Send time is recorded whether the post succeeds or throws.
                            _counters.RecordRawSendingEnd(sendOutStopwatch.ElapsedMilliseconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each token maps to a one-element package list. The retry number is written into the
        /// request itself, and the serializer leaves the stream at position 0.
        /// </summary>
        public static void DataPackageToStream(Dictionary<string, DataPackage> tokenToDataPackage, 
            string authenicationKey, int sendRetryNum, Stream outStream)
        {
            ClientToCollectorRequest request = new ClientToCollectorRequest();

            foreach (KeyValuePair<string, DataPackage> item in tokenToDataPackage)
            {
                request.TokenToDataPackagesMap.Add(item.Key, new List<DataPackage>() {item.Value});
            }
            request.RequestRetryCount = sendRetryNum;

            Serializer.SerializeWithHmac(request, authenicationKey, outStream);
        }

        /// <summary>
        /// Reads the stream's whole content, empties the stream and gzips the bytes back into it.
        /// Because leaveOpen is false, disposing the gzip stream writes its trailer and closes
        /// memoryStream, after which only ToArray-style access still works.
        /// </summary>
        public static void CompressStream(MemoryStream memoryStream)
        {
            using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, false))
            {
                var dataToZip = memoryStream.ToArray();
                memoryStream.SetLength(0);
                gzipStream.Write(dataToZip, 0, dataToZip.Length);
            }
        }
    }
}
