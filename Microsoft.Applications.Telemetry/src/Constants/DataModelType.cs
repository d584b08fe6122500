namespace Microsoft.Applications.Telemetry.Constants
{
    /// <summary>
    /// Schema in ACT template used to transport data from SDK to Service
    /// </summary>
    internal static class DataModelType
    {
        /// <summary>
        /// Each value here is also the text before the dot in the field names of the matching
        /// nested class, for example Alert gives "Alert.Severity". Renaming one without its fields
        /// breaks that pairing. These are const, so other assemblies keep the old text until they
        /// are rebuilt.
        /// </summary>
        internal const string Alert = "Alert";
        internal const string Audit = "Audit";
        internal const string CloudServiceInfo = "CloudServiceInfo";
        internal const string CorrelationInfo = "CorrelationInfo";
        internal const string Deployment = "Deployment";
        /// <summary>
        /// BlobMetadata keeps its own "BlobMetadata." prefix even though it sits among the service
        /// event types, so a prefix lookup still finds it.
        /// </summary>
        internal const string BlobMetadata = "BlobMetadata";
        internal const string EventInfo = "EventInfo";
        internal const string Failure = "Failure";
        internal const string Metering = "Metering";
        /// <summary>
        /// "SampledMetric" and "AggregatedMetric" both end in "Metric". A match on that suffix
        /// would merge the two; matching the full name plus the dot keeps them apart.
        /// </summary>
        internal const string SampledMetric = "SampledMetric";
        internal const string AggregatedMetric = "AggregatedMetric";
        internal const string Operation = "Operation";
        /// <summary>
        /// "HealthState.Name" contains "State." as a substring. A contains-check for the State
        /// prefix would therefore also match HealthState fields; only a starts-with check on
        /// "State." separates them.
        /// </summary>
        internal const string HealthState = "HealthState";
        /// <summary>
        /// State fields start with "State.", which is a proper suffix of "HealthState.", so order
        /// matters if a lookup walks these names looking for the first match.
        /// </summary>
        internal const string State = "State";
        internal const string Trace = "Trace";
        /// <summary>
        /// Custom has the same text as its name, like every other value in this list.
        /// </summary>
        internal const string Custom = "Custom";
        /// <summary>
        /// Action fields use the "Action." prefix even though their comments describe health state
        /// values.
        /// </summary>
        internal const string Action = "Action";

        /// <summary>
        /// An Alert represents a situation which may require additional investigation on the part of a service owner
        /// </summary>
        internal abstract class AlertType
        {
            /// <summary>
            /// Alert Severity (Critical, Warning, Informational)
            /// </summary>
            internal const string Severity = "Alert.Severity";

            /// <summary>
            /// Alert Object Class, e.g if we are alerting on file missing, then this might be "File"
            /// </summary>
            internal const string ObjectClass = "Alert.ObjectClass";

            /// <summary>
            /// Alert Object Identifier, e.g if we are alerting on file missing, then this might be "MyVital.data"
            /// </summary>
            internal const string ObjectId = "Alert.ObjectId";

            /// <summary>
            /// Alert Category, e.g if we are alerting on leadership, then this might be "Leadership"
            /// </summary>
            internal const string Category = "Alert.Category";

            /// <summary>
            /// Alert Signature, a client-generated id aggregating 'similar' events together
            /// </summary>
            internal const string Signature = "Alert.Signature";

            /// <summary>
            /// Alert Details, e.g if we are alerting on file missing, then this might be "File C:\MyVital.data missing"
            /// </summary>
            internal const string Detail = "Alert.Detail";

            /// <summary>
            /// Alert Policy Identifier, a service-generated id which can be mapped back to a particular support agreement or other config item.
            /// </summary>
            internal const string PolicyId = "Alert.PolicyId";

            /// <summary>
            /// WER next alert time
            /// </summary>
            internal const string NextAlertTime = "Alert.NextAlertTime";
        }

        /// <summary>
        /// An audit represents a security situation which may require additional investigation on the part of a service owner
        /// </summary>
        internal abstract class AuditType
        {
            /// <summary>
            /// Audit Signature, a client-generated id aggregating 'similar' events together
            /// </summary>
            internal const string Signature = "Audit.Signature";

            /// <summary>
            /// Audit Detail, e.g if we are reporting access was denied, then this might be "Access Denied to C:\MyData.data",
            /// </summary>
            internal const string Detail = "Audit.Detail";

            /// <summary>
            /// Audit Object Class, e.g if we are auditing file access, then this might be "File"
            /// </summary>
            internal const string ObjectClass = "Audit.ObjectClass";
            /// <summary>
            /// Audit Object Identifier, e.g if we are auditing file access, then this might be "MyVital.data"
            /// </summary>
            internal const string ObjectId = "Audit.ObjectId";

            /// <summary>
            /// Audit Category, e.g if we are auditing leadership, then this might be "Security"
            /// </summary>
            internal const string Category = "Audit.Category";
        }

        /// <summary>
        /// CloudServiceInfo template
        /// </summary>
        internal abstract class CloudServiceInfoType
        {
            /// <summary>
            /// The CloudServiceInfo.DeploymentEnvironment section describes the deployment of the current module (SKU)  (example--Production SKU, Developement, Manual, etc.).
            /// </summary>
            internal const string DeploymentEnvironment = "CloudServiceInfo.DeploymentEnvironment";

            /// <summary>
            /// The deployment identifier for the service to which this event pertains.
            /// </summary>
            internal const string DeploymentId = "CloudServiceInfo.DeploymentId";

            /// <summary>
            /// The role instance name for this specific event is in this variable.
            /// </summary>
            internal const string RoleInstanceName = "CloudServiceInfo.RoleInstanceName";

            /// <summary>
            /// The role containing the modules deployment location.
            /// </summary>
            internal const string RoleLocation = "CloudServiceInfo.RoleLocation";

            /// <summary>
            /// The role name for the current module for the event is in this variable.
            /// </summary>
            internal const string RoleName = "CloudServiceInfo.RoleName";

            /// <summary>
            /// The version of the role deployment that is responsible for this event is supplied here.
            /// </summary>
            internal const string RoleVersion = "CloudServiceInfo.RoleVersion";

            /// <summary>
            /// The name of the service responsible for this event is supplied here.
            /// </summary>
            internal const string ServiceName = "CloudServiceInfo.ServiceName";
        }

        /// <summary>
        /// Used to correlate an event with one or more child operations
        /// </summary>
        internal abstract class CorrelationInfoType
        {
            /// <summary>
            /// Transaction Id for client-side correlation
            /// </summary>
            internal const string TransactionId = "CorrelationInfo.TransactionId";

            /// <summary>
            /// ParentId for correlation into common schema Span.ParentId
            /// </summary>
            internal const string ParentId = "CorrelationInfo.ParentId";

            /// <summary>
            /// OperationId for correlation into common schema Span.OperationId
            /// </summary>
            internal const string OperationId = "CorrelationInfo.OperationId";
        }

        /// <summary>
        /// Metadata about a blob, created by a service so a client can access the blob
        /// </summary>
        internal abstract class BlobMetadataType
        {
            /// <summary>
            /// The globally unique id for a blob
            /// </summary>
            internal const string Id = "BlobMetadata.Id";

            /// <summary>
            /// The category of the blob
            /// </summary>
            internal const string Category = "BlobMetadata.Category";

            /// <summary>
            /// The SAS (uri) which can be used to access the blob
            /// </summary>
            internal const string Uri = "BlobMetadata.Uri";

            /// <summary>
            /// The starting timestamp of the blob
            /// </summary>
            internal const string StartTime = "BlobMetadata.StartTime";

            /// <summary>
            /// The ending timestamp of the blob
            /// </summary>
            internal const string EndTime = "BlobMetadata.EndTime";

            /// <summary>
            /// A description of the blob
            /// </summary>
            internal const string Description = "BlobMetadata.Description";

            /// <summary>
            /// The size of the blob
            /// </summary>
            internal const string Size = "BlobMetadata.Size";
        }

        /// <summary>
        /// An D event is emitted by regular software deployment systems to indicate that a change has occurred
        /// </summary>
        internal abstract class DeploymentType
        {
            /// <summary>
            /// The Deployment.Category section includes the type of change (Build, Release, Configuration, FileBased, etc.).
            /// </summary>
            internal const string Category = "Deployment.Category";

            /// <summary>
            /// The Deployment.Detail section includes the who, what, how, metadata of the change (who changed it, what changed, how  was it changed, etc.)
            /// </summary>
            internal const string Detail = "Deployment.Detail";

            /// <summary>
            /// The Deployment.ChangeLists section includes information about the list/s of changes that have been made (as logged  in the source control systems like CVS, Perforce, etc.).
            /// </summary>
            internal const string ChangeLists = "Deployment.ChangeLists";

            /// <summary>
            /// The Deployment.Target section includes the staging locations, directories, machines, etc. where the change has occurred
            /// </summary>
            internal const string Target = "Deployment.Target";
        }

        /// <summary>
        /// EventInfo template containing standard information about the event
        /// </summary>
        internal abstract class EventInfoType
        {
            /// <summary>
            /// Id of the logger from which the event was reported
            /// </summary>
            internal const string InitId = "EventInfo.InitId";

            /// <summary>
            /// Full name  of the event
            /// </summary>
            internal const string Name = "EventInfo.Name";

            /// <summary>
            /// Sequence Number for the event from the logger which reported it
            /// This will monotonically increase per logger per hour, to track sequencing/missing events
            /// </summary>
            internal const string Sequence = "EventInfo.Sequence";

            /// <summary>
            /// Source UniqueHWId(if not officeClassicHWId) or SQMMachneId
            /// </summary>
            internal const string Source = "EventInfo.Source";

            /// <summary>
            /// Timestamp when the event occurred
            /// </summary>
            internal const string Time = "EventInfo.Time";

            /// <summary>
            /// SDK Version string (eg: 2.0.0.0) from which the event was generated
            /// </summary>
            internal const string SdkVersion = "EventInfo.SdkVersion";
        }

        /// <summary>
        /// Used to indicate a failure
        /// </summary>
        internal abstract class FailureType
        {
            /// <summary>
            /// Failure Category (Crash, Hang, MissedSLA etc)
            /// </summary>
            internal const string Category = "Failure.Category";

            /// <summary>
            /// Failure Details, e.g if the operation threw an exception, this would be the exception message
            /// </summary>
            internal const string Detail = "Failure.Detail";

            /// <summary>
            /// Failure Id, eg. a full process dump, or a failed trace event id
            /// </summary>
            internal const string Id = "Failure.Id";

            /// <summary>
            /// Failure Signature, a client-generated id aggregating 'similar' events together
            /// </summary>
            internal const string Signature = "Failure.Signature";
        }

        /// <summary>
        /// Used to emit billing-related data
        /// </summary>
        internal abstract class MeteringType
        {
            /// <summary>
            /// Metering Object Class  e.g if this metering data is for a single machine, this might be "Machine"
            /// </summary>
            internal const string ObjectClass = "Metering.ObjectClass";

            /// <summary>
            /// Metering Object Identifier  e.g if this metering data is for a single machine, this might be "MyCoolMachine123"
            /// </summary>
            internal const string ObjectId = "Metering.ObjectId";

            /// <summary>
            /// Metering Name  e.g. KeptildaysetLegacyCustomerTime etc
            /// </summary>
            internal const string Name = "Metering.Name";

            /// <summary>
            /// Metering CustomerId is the id for the Customer for whom the audit is being done.
            /// </summary>
            internal const string CustomerId = "Metering.CustomerId";
            
            /// <summary>
            /// Metering Value This is the object being metered, e.g. the service name might be “Exchange”, and the component might be “SMTP Server”
            /// </summary>
            internal const string Value = "Metering.Value";

            /// <summary>
            /// Metering Units of values  e.g Hours, Days or any time Units.
            /// </summary>
            internal const string Units = "Metering.Units";
        }

        /// <summary>
        /// A State event indicates that something is changing or has changed
        /// </summary>
        internal abstract class StateType
        {
            /// <summary>
            /// State.IsTransition indicates whether this State event represents a state transition.
            /// </summary>
            internal const string IsTransition = "State.IsTransition";

            /// <summary>
            /// State Name,  e.g ArmerPendingSubmit
            /// </summary>
            internal const string Name = "State.Name";

            /// <summary>
            /// State Object Class, e.g if this state data is for a single machine, this might be "Machine"
            /// </summary>
            internal const string ObjectClass = "State.ObjectClass";

            /// <summary>
            /// State Object Identifier, e.g if this state data is for a single machine, this might be "MyCoolMachine123"
            /// </summary>
            internal const string ObjectId = "State.ObjectId";

            /// <summary>
            /// The State.TimeToLive section indicates when the given state event will be considered as “stale” and should be discarded.
            /// </summary>
            internal const string TimeToLive = "State.TimeToLive";

            /// <summary>
            /// State Transition Details, e.g if we are reporting that a service is in a maintenance state
            /// </summary>
            internal const string TransitionDetail = "State.TransitionDetail";

            /// <summary>
            /// State Transition Signature, a client-generated id aggregating 'similar' events together
            /// </summary>
            internal const string TransitionSignature = "State.TransitionSignature";

            /// <summary>
            /// State Value,  e.g ArmerPendingSubmit
            /// </summary>
            internal const string Value = "State.Value";
        }

        /// <summary>
        /// Used to emit a traditional logging event
        /// </summary>
        internal abstract class TraceType
        {
            /// <summary>
            /// Trace Level (Debug, Info, Warning, Error, etc.)
            /// </summary>
            internal const string Level = "Trace.Level";

            /// <summary>
            /// Trace Message
            /// </summary>
            internal const string Message = "Trace.Message";

            /// <summary>
            /// Stack Trace for the Message
            /// </summary>
            internal const string StackTrace = "Trace.StackTrace";
        }

        /// <summary>
        /// Used to emit a sampled metric, typically to evaluate some measurement of a process or operation on any machine
        /// </summary>
        internal abstract class SampledMetricType
        {
            /// <summary>
            /// The metric name e.g. "POP3 Connections", "Exchange.POP3.Connections", etc.  This is a user-friendly display name
            /// </summary>
            internal const string Name = "SampledMetric.Name";

            /// <summary>
            /// The value of the metric
            /// </summary>
            internal const string Value = "SampledMetric.Value";

            /// <summary>
            /// The Sampled Metric object class, e.g if this is a throughput measurement for a POP3 machine, this might be “POP3Machine”
            /// </summary>
            internal const string ObjectClass = "SampledMetric.ObjectClass";

            /// <summary>
            /// The Sampled Metric object Id, e.g if this is a throughput measurement for a POP3 machine, this might be “POP3Machine001”
            /// </summary>
            internal const string ObjectId = "SampledMetric.ObjectId";

            /// <summary>
            /// The Sampled Metric instance name. This is used when collecting a sample for multiple instances of an object class and object Id. If there are multiple instances of the same counter on a single object, this Id would be used to differentiate between the instances.
            /// </summary>
            internal const string InstanceName = "SampledMetric.InstanceName";

            /// <summary>
            /// The Sampled Metric units(items, connections, bytes, milliseconds, etc)
            /// </summary>
            internal const string Units = "SampledMetric.Units";
        }

        /// <summary>
        /// An AggregatedMetric can be used to emit a metric, calculated using statistical aggregation over a collection
        /// of values collected, using various functions (Sum, Avg, Max, Min, StddDev, etc)
        /// </summary>
        internal abstract class AggregatedMetricType
        {
            /// <summary>
            /// AggregatedMetric Name e.g. “Transaction Throughput”, “Exchange.POP3.Connections”, etc.  This is a user-friendly display name
            /// </summary>        
            internal const string Name = "AggregatedMetric.Name";

            /// <summary>
            /// The Metric Object Class, e.g if this is a throughput measurement for a POP3 machine, this might be “POP3Machine”
            /// </summary>        
            internal const string ObjectClass = "AggregatedMetric.ObjectClass";

            /// <summary>
            /// The Metric Object Id, e.g if this is a throughput measurement for a POP3 machine, this might be “POP3Machine001”
            /// </summary>        
            internal const string ObjectId = "AggregatedMetric.ObjectId";

            /// <summary>
            /// Metric Instance Name.  e.g. POP3Connection, OWAConnection.  Multiple metric measurements being sampled simultaneously from the same machine would be identified by instance id.
            /// </summary>        
            internal const string InstanceName = "AggregatedMetric.InstanceName";

            /// <summary>
            /// AggregatedMetric Duration for collecting the metric, e.g. 30 (seconds), 300 (seconds)
            /// </summary>        
            internal const string Duration = "AggregatedMetric.Duration";

            /// <summary>
            /// AggregatedMetric Value count, when asked for either a sum or avg, it is very useful to know how many measurements were taken.
            /// </summary>        
            internal const string Count = "AggregatedMetric.Count";

            /// <summary>
            /// AggregatedMetric Aggregates container for "Value", map with key is the aggregation name(e.g. SUM, AVG) and value is the value of the aggregated metric - (e.g. 1000, 350)
            /// </summary>        
            internal const string Aggregates = "AggregatedMetric.Aggregates";

            /// <summary>
            /// AggregatedMetric Units  e.g items, connections, bytes, milliseconds, etc
            /// </summary>        
            internal const string Units = "AggregatedMetric.Units";

            /// <summary>
            /// AggregatedMetric Buckets    Buckets are sets of "counters" for predefined ranges to account for all measurements taken.
            /// </summary>        
            internal const string Buckets = "AggregatedMetric.Buckets";
        }

        /// <summary>
        /// Represents one operation in a workflow
        /// </summary>
        internal abstract class OperationType
        {
            /// <summary>
            /// Operation Name, e.g if this operation was executing a stored procedure called "GetItems", this name might be "GetItems"
            /// </summary>
            internal const string Name = "Operation.Name";

            /// <summary>
            /// Operation Duration, e.g if this operation took 124ms, the duration would be "124ms"
            /// </summary>
            internal const string Duration = "Operation.Duration";

            /// <summary>
            /// Operation Object Class, e.g if this operation is specific to a particular machine (called X) then this might be "Machine"
            /// </summary>
            internal const string ObjectClass = "Operation.ObjectClass";

            /// <summary>
            /// Operation Object Identifier, e.g if this operation is specific to a particular machine (called X) then this might be "X"
            /// </summary>
            internal const string ObjectId = "Operation.ObjectId";
            
            /// <summary>
            /// API used if the operation is a network call
            /// </summary>
            internal const string ApiType = "Operation.ApiType";

            /// <summary>
            /// Operation result (Success, UserError, Failure) etc
            /// </summary>
            internal const string Result = "Operation.Result";

            /// <summary>
            /// Operation Signature,  eg. Failure -> Exception.GetHashCodeOfStack() etc.
            /// </summary>
            internal const string ResultSignature = "Operation.ResultSignature";

            /// <summary>
            /// Operation Result (Success, UserError, Failure) Details, eg. Failure -> Exception Message etc.
            /// </summary>
            internal const string ResultDetail = "Operation.ResultDetail";

            /// <summary>
            /// Retry Attempt for this operation(if this operation is a retry of a previous failed operation
            /// </summary>
            internal const string RetryAttempt = "Operation.RetryAttempt";

            /// <summary>
            /// Input Size of request to the API (in bytes)
            /// </summary>
            internal const string InputSize = "Operation.InputSize";

            /// <summary>
            /// Output Size of response for the API call(in bytes)
            /// </summary>
            internal const string OutputSize = "Operation.OutputSize";

            /// <summary>
            /// Resource Uri of the API call
            /// </summary>
            internal const string Uri = "Operation.Uri";
        }

        /// <summary>
        /// Used to report a health evaluation of a service
        /// </summary>
        internal abstract class HealthStateType
        {
            /// <summary>
            /// HeatlhState Name, e.g “POP3 Service”, “Net Core Files Healthy”, “Can connect to admin DB”,  etc.  This is intended as a user-friendly display name
            /// </summary>
            internal const string Name = "HealthState.Name";

            /// <summary>
            /// HealthState Color  ch value field indicates the Health Score for a value being reported.  If the score is above a certain threshold, this is expected to be perceived as Blue by the end-user.  Above a lower threshold is Green.  All other values are Red.
            /// </summary>
            internal const string Color = "HealthState.Color";

            /// <summary>
            /// HealthState Object Class, e.g “POP3Service”.  This is intended to identify the object class to which this health score pertains.
            /// </summary>
            internal const string ObjectClass = "HealthState.ObjectClass";

            /// <summary>
            /// HealthState Object Id, e.g. "CAS.Contoso.Com".  This is intended to identify the instance of the object class to which this health score pertains.
            /// </summary>
            internal const string ObjectId = "HealthState.ObjectId";

            /// <summary>
            /// HealthState Score, e.g. 84.  This is intended to convey a health score associated with the monitored condition
            /// </summary>
            internal const string Score = "HealthState.Score";

            /// <summary>
            /// HealthState Dimension, for dashboard and scorecard grouping, the dimension is used to enable a service to organize how state is shown to the end-user (such as dividing the service into “Scalability, Functionality, and Manageability” reporting dimensions, in an example).
            /// </summary>
            internal const string Dimension = "HealthState.Dimension";

            /// <summary>
            /// HealthState PolicyId, which contains an Id which maps to which health model (calculation) was used to evaluate the condition.  It is not intended to immediately convey enough information to be interpreted by a human (Ex:AD.Scalability).
            /// </summary>
            internal const string PolicyId = "HealthState.PolicyId";

            /// <summary>
            /// HealthState Signature.  The HealthScore.Signature is used so that if a particular health score changes for a given HealthScore.ObjectClass and HealthScore.ObjectId pair, the new score will cause the old ones to be overridden by the new score and not displayed to the end user.
            /// </summary>
            internal const string TransitionSignature = "HealthState.TransitionSignature";

            /// <summary>
            /// HealthState IsCritical flag.  If the object being tracked is a required component of the service, this flag should be set to true.  It is used by a dashboard service to decide whether the colorization of the overall service’s bar on a dashboard should be impacted by a red score.
            /// </summary>
            internal const string IsCritical = "HealthState.IsCritical";
        }

        /// <summary>
        /// Used to emit health state action, status etc.
        /// </summary>
        internal abstract class ActionType
        {
            /// <summary>
            /// Type of health state, e.g; "IcmIncident" etc.
            /// </summary>
            internal const string Type = "Action.Type";

            /// <summary>
            /// HealthState Icm
            /// </summary>
            internal const string Id = "Action.Id";

            /// <summary>
            /// Current Status, e.g. "Success", "Failed", "Resolved" etc.
            /// </summary>
            internal const string Class = "Action.Class";

            /// <summary>
            /// Icm Name
            /// </summary>
            internal const string Name = "Action.Name";
        }
    }
}
