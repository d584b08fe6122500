/*
 * Sets up enum-based metrics and builds aggregators that all share one MetricsEmitter. Enums are
 * registered under a prefix, per-metric options may be overridden, and aggregated-emitter
 * factories are added. The first Build then freezes registration, expands every registered enum
 * into names of the form prefix_Label, runs the factories and creates the emitter. Start and Stop
 * drive that emitter and require a prior Build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    public class MetricsAggregatorBuilder
    {
        private readonly TimeSpan _aggregationInterval;
        /// <summary>
        /// Each entry already wraps a user factory with the merging step; only OnFirstBuild reads
        /// the list, so factories added after the first Build are never used.
        /// </summary>
        private readonly List<Func<IEnumerable<string>, IMetricOptionsDb, IAggregatedMetricEmitter>> _aggregatedMetricEmitterFactoryFuncList;
        private bool _buildPhaseStarted;
        private readonly IDictionary<Type, string> _registeredEnums;
        private MetricsEmitter _emitter;
        private readonly MetricOptionsDb _metricOptionsDb;
        internal bool EmittingStarted { get; set; }

        public MetricsAggregatorBuilder(TimeSpan aggregationInterval, MetricOptions defaultMetricOptions)
        {
            _registeredEnums = new Dictionary<Type, string>();
            _aggregationInterval = aggregationInterval;
            _metricOptionsDb = new MetricOptionsDb(defaultMetricOptions);
            _buildPhaseStarted = false;
            EmittingStarted = false;
            _aggregatedMetricEmitterFactoryFuncList = new List<Func<IEnumerable<string>, IMetricOptionsDb, IAggregatedMetricEmitter>>();
        }

        public void AddAggregatedMetricEmitter(
            Func<IEnumerable<string>, IMetricOptionsDb, IAggregatedMetricEmitter> aggregatedMetricEmitterFactoryFunc,
            int mergeFactorBeforeEmitting)
        {
            Func<IEnumerable<string>, IMetricOptionsDb, IAggregatedMetricEmitter> wrapperFunc =
                (allMetrics, optionsDb) =>
                    WrapWithMergingEmitter(mergeFactorBeforeEmitting, aggregatedMetricEmitterFactoryFunc(allMetrics, optionsDb));

            _aggregatedMetricEmitterFactoryFuncList.Add(wrapperFunc);
        }

        /// <summary>
        /// The prefix must be non-empty, and registering the same enum type twice makes
        /// Dictionary.Add throw.
        /// </summary>
        public void RegisterEnumBasedMetrics<TEnum> (string metricsPrefix) where TEnum : struct, IConvertible
        {
            Preconditions.IsNotNullOrEmpty(metricsPrefix, "metricsPrefix");
            Preconditions.IsTrue(!_buildPhaseStarted, "Registration is not possible after the first call to Build.");
            Preconditions.IsTrue(typeof(TEnum).IsEnum, "TEnum must be an enumerated type");
            // Each value gets the options MetricsOptionExtractor finds for it, or the builder's
            // defaults when that call returns null.
            SearchForMetricsOptionsAndInsertToDb<TEnum>(metricsPrefix);
            _registeredEnums.Add(typeof(TEnum), metricsPrefix);
        }

        public void ConfigureMetric<TEnum>(TEnum metrics, MetricOptions options) where TEnum : struct, IConvertible
        {
            Preconditions.IsTrue(!_buildPhaseStarted, "ConfigureMetric is not possible after the first call to Build.");
            Type enumType = typeof(TEnum);
            Preconditions.IsTrue(enumType.IsEnum, "TEnum must be an enumerated type");
            Preconditions.IsTrue(_registeredEnums.ContainsKey(enumType), "TEnum should have been registered first.");
            // The key matches the one built at registration, so prefix Net with member Timeout
            // gives Net_Timeout and this replaces that entry.
            string fullyQualifiedName = GenerateMetricName(_registeredEnums[enumType], metrics.ToString());
            _metricOptionsDb.AddOrUpdate(fullyQualifiedName, options);
        }

        /// <summary>
        /// Only the first call creates the emitter; every call returns a new aggregator that shares
        /// it.
        /// </summary>
        public IMetricsAggregator<TEnum> Build<TEnum>() where TEnum : struct, IConvertible
        {
            if (!_buildPhaseStarted)
            {
                _buildPhaseStarted = true;
                OnFirstBuild();
            }

            return BuildImpl<TEnum>();
        }

        public void Start()
        {
            Preconditions.IsTrue(_buildPhaseStarted, "You should call some Build() first!");
            Preconditions.IsTrue(!EmittingStarted, "Start called twice?");
            EmittingStarted = true;
            _emitter.Start();
        }

        /// <summary>
        /// EmittingStarted stays true after Stop, so a later Start fails its precondition.
        /// </summary>
        public void Stop()
        {
            Preconditions.IsTrue(EmittingStarted, "Stop without Start?");
            _emitter.Stop();
        }

        private IMetricsAggregator<TEnum> BuildImpl<TEnum>() where TEnum : struct, IConvertible
        {
            Preconditions.IsTrue(_registeredEnums.ContainsKey(typeof (TEnum)), "This enum type hasn't been registered!");
            Preconditions.IsNotNull(_emitter, "emitter should be not null");
            string metricNamePrefix = _registeredEnums[typeof (TEnum)];
            // The name lambda captures this enum's prefix, so each push maps the member to
            // prefix_Label.
            return new MetricsAggregator<TEnum>(
                _emitter,
                label => GenerateMetricName(metricNamePrefix, label.ToString()));
        }

        private void SearchForMetricsOptionsAndInsertToDb<TEnum>(string metricsPrefix) where TEnum : struct, IConvertible
        {
            foreach (TEnum enumValue in EnumHelper.GetAllValues<TEnum>())
            {
                _metricOptionsDb.AddOrUpdate(
                    GenerateMetricName(metricsPrefix, enumValue.ToString()),
                    MetricsOptionExtractor.ExtractMetricOptions(enumValue) ?? _metricOptionsDb.DefaultMetricOptions);
            }
        }

        private IList<string> GenerateAllMetricsNames()
        {
            return _registeredEnums
                .SelectMany(enumTypeAndMetricPrefix => GenerateMetricNames(enumTypeAndMetricPrefix.Value, enumTypeAndMetricPrefix.Key))
                .ToList();
        }

        private static IEnumerable<string> GenerateMetricNames(string prefix, Type enumType)
        {
            // Enum.GetNames lists the declared labels, producing the same prefix_Label names that
            // registration stored options under.
            return Enum.GetNames(enumType).Select(enumLabel => GenerateMetricName(prefix, enumLabel));
        }

        private static string GenerateMetricName(string prefix, string enumLabel)
        {
            return prefix + "_" + enumLabel;
        }

        private void OnFirstBuild()
        {
            IList<string> allMetrics = GenerateAllMetricsNames();
            // Select is deferred: the factories run only when MetricsEmitter enumerates this
            // sequence, and again on each further enumeration.
            IEnumerable<IAggregatedMetricEmitter> aggregatedMetricEmitters = _aggregatedMetricEmitterFactoryFuncList.Select(factoryFunc => factoryFunc(allMetrics, _metricOptionsDb));
            _emitter = new MetricsEmitter(
                _aggregationInterval,
                _metricOptionsDb,
                aggregatedMetricEmitters);
        }

        private IAggregatedMetricEmitter WrapWithMergingEmitter(int mergingFactor, IAggregatedMetricEmitter emitterToWrap)
        {
            IAggregatedMetricEmitter actualEmitter = emitterToWrap;
            // A factor of 1 or less leaves the emitter unwrapped; with 5, AggregatedMetricMerger
            // combines the statistics of five Emit calls and forwards them once.
            if (mergingFactor > 1)
            {
                actualEmitter = new AggregatedMetricMerger(
                    mergingFactor,
                    new List<IAggregatedMetricEmitter>() { emitterToWrap });
            }

            return actualEmitter;
        }
    }
}
