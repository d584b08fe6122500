/*
 * Turns each semantic logging call into one Record and passes it to an IRecordSink. Every public
 * Log* method calls Send with its API name and a lambda that adds that API's own fields. Send
 * first adds the type, event type, timestamp, EventInfo fields, merged properties and semantic
 * context, and then runs the lambda and sends. Each send reads and updates static state of
 * InternalLogManager: the per-token InitId and Sequence maps, the context properties, the
 * initialized flag, the semantic context and the action id. A logger whose LoggingEnabled is false
 * returns from Send before it builds anything.
 */
namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.DataTags;
    using Microsoft.Applications.Telemetry.Settings;

    /// <summary>
    /// The logger that InternalLogManager creates. Each Log* call builds one record and hands it
    /// to the record sink with the logger's tenant token (null for the default logger).
    /// </summary>
    internal class InternalLogger : ILogger
    {
        /// <summary>
        /// Receives every record this logger builds, together with _tenantToken as it stands,
        /// including null.
        /// </summary>
        private readonly IRecordSink _recordSink;
        /// <summary>
        /// Written to the EventInfo source field of each record, and left out when null or empty.
        /// </summary>
        private readonly string _source;
        /// <summary>
        /// Also keys the InitId and Sequence counters in Send. When it is null, the settings' token
        /// or the empty string is used as that key instead.
        /// </summary>
        private readonly string _tenantToken;

        internal InternalLogger(IRecordSink recordSink, TelemetryManagerSettings settings, string source, string tenantToken)
        {
            _recordSink = recordSink;
            _source = source;
            _tenantToken = tenantToken;
            Settings = settings;
            // A new logger logs at once. LoggingEnabled is the only switch that Send checks.
            LoggingEnabled = true;
        }

        /// <summary>
        /// Null for a logger created before Initialize, which sets it later.
        /// </summary>
        internal TelemetryManagerSettings Settings { get; set; }

        /// <summary>
        /// Turned off by FlushAndDisableLoggers. A disabled logger sends nothing.
        /// </summary>
        internal bool LoggingEnabled { get; set; }

        public void LogEvent(EventProperties properties)
        {
            // Custom events add no API fields, so the lambda is empty and the record carries only
            // what Send adds.
            Send(DataModelType.Custom, properties, record => { });
        }

        public void LogFailure(string signature, string detail, string category, string id, EventProperties properties = null)
        {
            // AddString drops each of the four strings when it is null or empty, so a failure
            // record may carry only some of them.
            Send(DataModelType.Failure, properties, record =>
            {
                AddString(record, DataModelType.FailureType.Signature, signature);
                AddString(record, DataModelType.FailureType.Detail, detail);
                AddString(record, DataModelType.FailureType.Category, category);
                AddString(record, DataModelType.FailureType.Id, id);
            });
        }

        public void LogSampledMetric(string name, double value, string units, string instanceName, string objectClass, string objectId, EventProperties properties)
        {
            Send(DataModelType.SampledMetric, properties, record =>
            {
                AddString(record, DataModelType.SampledMetricType.Name, name);
                // The value is written even when it is zero or NaN, unlike the strings around it,
                // which are dropped when empty.
                record.TypedExtensionDouble[DataModelType.SampledMetricType.Value] = value;
                AddString(record, DataModelType.SampledMetricType.Units, units);
                AddString(record, DataModelType.SampledMetricType.InstanceName, instanceName);
                AddString(record, DataModelType.SampledMetricType.ObjectClass, objectClass);
                AddString(record, DataModelType.SampledMetricType.ObjectId, objectId);
            });
        }

        public void LogAggregatedMetric(AggregatedMetricData metricData, EventProperties properties)
        {
            Send(DataModelType.AggregatedMetric, properties, record =>
            {
                AddString(record, DataModelType.AggregatedMetricType.Name, metricData.Name);
                // Duration and Count are always written to the Int64 map, even when they are zero.
                record.TypedExtensionInt64[DataModelType.AggregatedMetricType.Duration] = metricData.Duration;
                record.TypedExtensionInt64[DataModelType.AggregatedMetricType.Count] = metricData.Count;
                // One entry per aggregate, e.g. "AggregatedMetric.Aggregates.Sum".
                foreach (var aggregate in metricData.Aggregates)
                {
                    record.TypedExtensionDouble[DataModelType.AggregatedMetricType.Aggregates + "." + aggregate.Key] = aggregate.Value;
                }

                // Buckets may be null. One entry per bucket, keyed by its upper bound.
                if (metricData.Buckets != null)
                {
                    foreach (var bucket in metricData.Buckets)
                    {
                        // InvariantCulture keeps the bucket key the same on every machine,
                        // whatever number format the current culture uses.
                        record.TypedExtensionInt64[DataModelType.AggregatedMetricType.Buckets + "." + bucket.Key.ToString(CultureInfo.InvariantCulture)] = bucket.Value;
                    }
                }

                AddString(record, DataModelType.AggregatedMetricType.Units, metricData.Units);
                AddString(record, DataModelType.AggregatedMetricType.InstanceName, metricData.InstanceName);
                AddString(record, DataModelType.AggregatedMetricType.ObjectClass, metricData.ObjectClass);
                AddString(record, DataModelType.AggregatedMetricType.ObjectId, metricData.ObjectId);
            });
        }

        public void LogOperation(OperationData operationData, EventProperties properties)
        {
            Send(DataModelType.Operation, properties, record =>
            {
                AddString(record, DataModelType.OperationType.Name, operationData.Name);
                record.TypedExtensionInt64[DataModelType.OperationType.Duration] = operationData.Duration;
                AddString(record, DataModelType.OperationType.ObjectClass, operationData.ObjectClass);
                AddString(record, DataModelType.OperationType.ObjectId, operationData.ObjectId);
                // ApiType and Result are written by their enum names. ApiType has no named member,
                // so its zero value is written as "0", and ResultType.Unknown is written as
                // "Unknown".
                AddString(record, DataModelType.OperationType.ApiType, operationData.ApiType.ToString());
                AddString(record, DataModelType.OperationType.Result, operationData.Result.ToString());
                AddString(record, DataModelType.OperationType.ResultSignature, operationData.ResultSignature);
                AddString(record, DataModelType.OperationType.ResultDetail, operationData.ResultDetail);
                // The three optional counts are added only when they are set, so a missing count
                // is absent from the record rather than zero.
                if (operationData.RetryAttempt.HasValue)
                {
                    record.TypedExtensionInt64[DataModelType.OperationType.RetryAttempt] = operationData.RetryAttempt.Value;
                }

                if (operationData.InputSize.HasValue)
                {
                    record.TypedExtensionInt64[DataModelType.OperationType.InputSize] = operationData.InputSize.Value;
                }

                if (operationData.OutputSize.HasValue)
                {
                    record.TypedExtensionInt64[DataModelType.OperationType.OutputSize] = operationData.OutputSize.Value;
                }

                AddString(record, DataModelType.OperationType.Uri, operationData.Uri);
            });
        }

        public void LogAction(Models.ActionModel.Action action, EventProperties properties)
        {
            Send(DataModelType.Action, properties, record =>
            {
                AddString(record, DataModelType.ActionType.Type, action._type.ToString());
                // The Id field is read from InternalLogManager.ActionId, state shared by all
                // loggers. Type, class and name come from the action itself.
                AddString(record, DataModelType.ActionType.Id, InternalLogManager.ActionId.ToString());
                AddString(record, DataModelType.ActionType.Class, action._class);
                AddString(record, DataModelType.ActionType.Name, action.ActionName);
            });
        }

        /// <summary>
        /// Builds the record of one Log* call: type and event type, EventInfo fields, the caller's
        /// properties merged with the context of LogManager.SetContext, the semantic context and
        /// the API's own fields. The caller's properties are left unchanged.
        /// </summary>
        private void Send(string apiName, EventProperties properties, Action<Record> addApiFields)
        {
            // Checked before anything else, so a disabled logger also leaves the InitId and
            // Sequence counters untouched.
            if (!LoggingEnabled)
            {
                return;
            }

            // A non-empty properties name is escaped and used as the event type; otherwise the API
            // name is used. For example, LogFailure with no name gets DataModelType.Failure as its
            // event type.
            string eventType = properties != null && !string.IsNullOrEmpty(properties.Name) ? Record.EscapeEventType(properties.Name) : apiName;
            // The record type falls back to the API name only when properties or its Type is null.
            // An empty Type string is kept, unlike an empty Name.
            var record = new Record(properties != null && properties.Type != null ? properties.Type : apiName, eventType);
            // When properties carry no timestamp, Send does not overwrite record.Timestamp.
            if (properties != null && properties.Timestamp.HasValue)
            {
                record.Timestamp = properties.Timestamp.Value.ToEpochMillis();
            }

            // InitId and Sequence are kept per tenant token the record is sent with: the default
            // logger's is the settings' token (the empty key while there are no settings).
            string tokenKey = _tenantToken ?? (Settings == null ? null : Settings.TenantToken) ?? string.Empty;
            // The EventInfo name repeats the event type chosen above, whether it came from
            // properties or from the API name.
            AddString(record, DataModelType.EventInfoType.Name, eventType);
            AddString(record, DataModelType.EventInfoType.Source, _source);
            // EventInfo time copies record.Timestamp, so it must follow the timestamp override
            // above to pick up properties.Timestamp.
            record.TypedExtensionDateTime[DataModelType.EventInfoType.Time] = record.Timestamp;
            AddString(record, DataModelType.EventInfoType.SdkVersion, LibraryInfo.LibraryName + "-" + LibraryInfo.LibraryVersion);
            // GetOrAdd creates a GUID once per token key and returns the stored one afterward, so
            // every record of one key shares an InitId.
            AddString(record, DataModelType.EventInfoType.InitId, InternalLogManager.TenantTokenInitId.GetOrAdd(tokenKey, key => Guid.NewGuid().ToString()));
            // AddOrUpdate starts a key at 1 and adds 1 for each record, so the first three records
            // of one token get 1, 2 and 3. The result is cast to long for the Int64 map.
            record.TypedExtensionInt64[DataModelType.EventInfoType.Sequence] = (long)InternalLogManager.TenantTokenSequence.AddOrUpdate(tokenKey, 1, (key, sequence) => sequence + 1);

            // Merge keeps the first value of a key, so the caller's properties win over the context.
            var mergedProperties = new EventProperties();
            if (properties != null)
            {
                // Copying into a fresh object lets the context be added without touching the
                // caller's instance.
                mergedProperties.Merge(properties);
            }

            // Because the caller's properties are merged first, a caller's "Env"="test" stays when
            // the context also holds "Env"="prod". A key found only in the context is added.
            mergedProperties.Merge(InternalLogManager.CustomProperties);
            AddProperties(record, mergedProperties);

            // Before InternalLogManager is initialized, records carry no cloud or correlation
            // fields.
            if (InternalLogManager.IsInitialized)
            {
                // The cast needs the concrete SemanticContext, because AddSemanticContext reads
                // CloudServiceInfo, which ISemanticContext does not expose.
                AddSemanticContext(record, (SemanticContext)InternalLogManager.SemanticContext);
            }

            // API fields are added last, so for a shared key they replace an entry from properties
            // or context. An empty API value is skipped by AddString and leaves the earlier entry
            // in place.
            addApiFields(record);
            // The sink gets the logger's own token, which is null for the default logger, not the
            // tokenKey used for the counters.
            _recordSink.SendRecord(record, _tenantToken);
        }

        /// <summary>
        /// Each property goes to the map of its type; a property with a PII kind goes to
        /// PIIExtensions instead, as the PII that PIITag builds.
        /// </summary>
        private static void AddProperties(Record record, EventProperties properties)
        {
            foreach (var property in properties.Properties)
            {
                PiiType piiKind;
                // A PII property is written as an invariant-culture string whatever its stored
                // type. Its PiiType is cast straight to PIIKind.
                if (properties.piiProperties.TryGetValue(property.Key, out piiKind))
                {
                    record.AddPII(property.Key, Convert.ToString(property.Value, CultureInfo.InvariantCulture), (PIIKind)piiKind);
                    continue;
                }

                // propertiesKeys names the typed map for each key, and the value is unboxed to
                // that type, so the two must agree or the cast throws InvalidCastException.
                switch (properties.propertiesKeys[property.Key])
                {
                    case EventProperties.DictionaryTypeEnum.String:
                        record.Extension[property.Key] = (string)property.Value;
                        break;
                    case EventProperties.DictionaryTypeEnum.Long:
                        record.TypedExtensionInt64[property.Key] = (long)property.Value;
                        break;
                    case EventProperties.DictionaryTypeEnum.Double:
                        record.TypedExtensionDouble[property.Key] = (double)property.Value;
                        break;
                    case EventProperties.DictionaryTypeEnum.Bool:
                        record.TypedExtensionBoolean[property.Key] = (bool)property.Value;
                        break;
                    case EventProperties.DictionaryTypeEnum.DateTime:
                        // DateTime values become epoch milliseconds, the same unit as the record
                        // timestamp.
                        record.TypedExtensionDateTime[property.Key] = ((DateTime)property.Value).ToEpochMillis();
                        break;
                    case EventProperties.DictionaryTypeEnum.Guid:
                        // A GUID is stored as its 16 bytes in Guid.ToByteArray order, in which the
                        // first three groups are little-endian.
                        record.TypedExtensionGuid[property.Key] = ((Guid)property.Value).ToByteArray().ToList();
                        break;
                }
            }
        }

        private static void AddSemanticContext(Record record, SemanticContext semanticContext)
        {
            CloudServiceData cloudServiceInfo = semanticContext.CloudServiceInfo;
            // Cloud fields need a non-null CloudServiceInfo, and AddString still drops each of
            // them that is null or empty.
            if (cloudServiceInfo != null)
            {
                AddString(record, DataModelType.CloudServiceInfoType.ServiceName, cloudServiceInfo.ServiceName);
                AddString(record, DataModelType.CloudServiceInfoType.RoleName, cloudServiceInfo.RoleName);
                AddString(record, DataModelType.CloudServiceInfoType.RoleInstanceName, cloudServiceInfo.RoleInstanceName);
                AddString(record, DataModelType.CloudServiceInfoType.DeploymentId, cloudServiceInfo.DeploymentId);
                AddString(record, DataModelType.CloudServiceInfoType.DeploymentEnvironment, cloudServiceInfo.DeploymentEnvironment);
                AddString(record, DataModelType.CloudServiceInfoType.RoleVersion, cloudServiceInfo.RoleVersion);
                AddString(record, DataModelType.CloudServiceInfoType.RoleLocation, cloudServiceInfo.RoleLocation);
            }

            // Each id is empty while no operation is open, and is then left out.
            ICorrelationInfoContext correlationInfo = semanticContext.CorrelationInfoContext;
            AddString(record, DataModelType.CorrelationInfoType.OperationId, correlationInfo.OperationId);
            AddString(record, DataModelType.CorrelationInfoType.ParentId, correlationInfo.ParentOperationId);
            AddString(record, DataModelType.CorrelationInfoType.TransactionId, correlationInfo.TransactionId);
        }

        /// <summary>
        /// A null or empty value is left out.
        /// </summary>
        private static void AddString(Record record, string key, string value)
        {
            // IsNullOrEmpty lets a whitespace value such as " " through, so it is written.
            if (!string.IsNullOrEmpty(value))
            {
                record.Extension[key] = value;
            }
        }
    }
}
