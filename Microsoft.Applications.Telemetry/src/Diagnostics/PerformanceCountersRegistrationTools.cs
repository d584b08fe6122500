/*
 * Decides at construction whether custom performance counters can be used, collects counter
 * definitions and callbacks through Register, and in one CreateCounters call either rebuilds the
 * whole category (as administrator) or keeps the installed one and logs the counters it lacks.
 * Counters are enabled only when settings allow it and either the process is an administrator or
 * the category already exists. Registered creation callbacks run once the category is ready, and
 * clean-up callbacks run on Dispose. Register must come before CreateCounters, which may run only
 * once.
 */
namespace Microsoft.Applications.Telemetry.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Microsoft.Applications.Telemetry.External;
    using System.Security.Principal;
    using System.Text;

    internal sealed class PerformanceCountersRegistrationTools : IDisposable
    {
        /// <summary>
        /// Caps how many missing counter names InstallExistingCounters writes into its warning.
        /// </summary>
        private const int MaximumPerformanceCounterMissingLogs = 5;

        /// <summary>
        /// Definitions gathered by Register: with admin rights all of them, otherwise only those
        /// missing from the installed category.
        /// </summary>
        private readonly List<CounterCreationData> _creationDatasOfCountersToBeCreated;
        private readonly List<StatsCounter> _statsCounter;
        /// <summary>
        /// Set by CreateCounters; it then blocks further Register calls and a second
        /// CreateCounters.
        /// </summary>
        private bool _created;

        public PerformanceCountersRegistrationTools(string categoryName, bool countersEnabled)
        {
            _creationDatasOfCountersToBeCreated = new List<CounterCreationData>();
            _statsCounter = new List<StatsCounter>();
            CategoryName = categoryName;
            CountersCreatable = CanPerformanceCountersBeCreated();
            CountersEnabled = ComputeShouldCountersBeEnabled(countersEnabled, CountersCreatable, CategoryName);
        }

        ~PerformanceCountersRegistrationTools()
        {
            Dispose(false);
        }
         
        /// <summary>
        /// Raised by NotifyCategoryCreated after the category has been created.
        /// </summary>
        private event Action CategoryCreated;

        /// <summary>
        /// Accumulates the onCleanUp callbacks, which are invoked once by Dispose(true).
        /// </summary>
        private event Action CleanUp;

        /// <summary>
        /// Accumulates the onCounterCreation callbacks, which are invoked after the category is
        /// either created or found installed.
        /// </summary>
        private event Action CountersCreation;

        /// <summary>
        /// Name of the counter category.
        /// </summary>
        public string CategoryName { get; private set; }

        /// <summary>
        /// A value indicating whether custom performance counters are enabled.
        /// </summary>
        public bool CountersEnabled { get; private set; }

        /// <summary>
        /// True when the current Windows identity is in the Administrators role, as computed in the
        /// constructor.
        /// </summary>
        public bool CountersCreatable { get; internal set; }

        /// <summary>
        /// Returns the live list, so later RegisterStatCounter calls show up to callers already
        /// holding it.
        /// </summary>
        public IEnumerable<StatsCounter> GetAllStatsCounters()
        {
            return _statsCounter;
        }

        /// <summary>
        /// Registers a <paramref name="counterCreationData"/> with <see cref="PerformanceCountersRegistrationTools"/>.
        /// The <paramref name="onCleanUp"/> and <paramref name="onCounterCreation"/> functions will be called
        /// during <see cref="CreateCounters"/>.
        /// </summary>
        /// <param name="counterCreationData">The counter creation data.</param>
        /// <param name="onCleanUp">The on clean up.</param>
        /// <param name="onCounterCreation">The on counter creation.</param>
        public void Register(CounterCreationData counterCreationData, Action onCleanUp, Action onCounterCreation)
        {
            // Wraps the single definition so that both overloads share one path.
            Register(new[] { counterCreationData }, onCleanUp, onCounterCreation);
        }

        /// <summary>
        /// Registers <paramref name="counterCreationDatas"/> with <see cref="PerformanceCountersRegistrationTools"/>.
        /// The <paramref name="onCleanUp"/> and <paramref name="onCounterCreation"/> functions will be called
        /// during <see cref="CreateCounters"/>.
        /// </summary>
        /// <param name="counterCreationDatas">The counter creation datas.</param>
        /// <param name="onCleanUp">The on clean up.</param>
        /// <param name="onCounterCreation">The on counter creation.</param>
        public void Register(IEnumerable<CounterCreationData> counterCreationDatas, Action onCleanUp, Action onCounterCreation)
        {
            Preconditions.IsTrue(!_created, "Register must be called before CreateCounters!");

            // counters aren't even created in this case...
            if (!CountersEnabled)
            {
                // When counters are disabled, neither definitions nor callbacks are kept, so
                // CreateCounters and Dispose never invoke these callbacks.
                return;
            }

            // only track the counters that have to be created
            bool categoryExists = PerformanceCounterCategory.Exists(CategoryName);
            foreach (var data in counterCreationDatas)
            {
                // CounterExists is asked only when the category exists; without admin rights, an
                // installed counter A is skipped while a missing counter B is kept so that it can
                // be reported.
                var counterAlreadyCreated = categoryExists && PerformanceCounterCategory.CounterExists(data.CounterName, CategoryName);
                // With admin rights every definition is kept, because CreateCategoryAndCounters
                // deletes and rebuilds the whole category.
                if (CountersCreatable || !counterAlreadyCreated)
                {
                    _creationDatasOfCountersToBeCreated.Add(data);
                }
            }

            // Callbacks are subscribed even if every definition was filtered out.
            CountersCreation += onCounterCreation;
            CleanUp += onCleanUp;
        }

        public void RegisterStatCounter(StatsCounter statsCounters)
        {
            _statsCounter.Add(statsCounters);
        }

        /// <summary>
        /// Create counter category.
        /// </summary>
        public void CreateCounters()
        {
            // The flag is set before any work starts, so a failure during creation still counts as
            // the one allowed call.
            Preconditions.IsTrue(!_created, "CreateCounters must be called once only!");
            _created = true;
            // There are three outcomes: rebuild the category, use the installed one, or only trace
            // that counters are off.
            if (CountersEnabled)
            {
                if (CountersCreatable)
                {
                    CreateCategoryAndCounters();
                }
                else
                {
                    InstallExistingCounters();
                }
            }
            else
            {
                Trace.TraceInformation("Performance counters are disabled. Skipping creation of counters category.");
            }
        }

        /// <summary>
        /// Dispose resources.
        /// </summary>
        public void Dispose()
        {
            // Runs the clean-up callbacks; suppressing finalization skips the finalizer, whose
            // Dispose(false) would do nothing.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal static bool CanPerformanceCountersBeCreated()
        {
            try
            {
                // Any failure while querying the identity or the role falls through to false, and
                // the process is treated as unable to create counters.
                var currentWindowsIdentity = WindowsIdentity.GetCurrent();
                if (currentWindowsIdentity != null)
                {
                    return new WindowsPrincipal(currentWindowsIdentity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception)
            {
                // Fall back on error
            }

            return false;
        }

        /// <summary>
        /// Lets tests call CreateCounters again on the same instance.
        /// </summary>
        internal void TEST_ONLY_ResetCreatedFlag()
        {
            _created = false;
        }

        private static bool ComputeShouldCountersBeEnabled(bool areCountersEnabledInSettings, bool areCountersCreateable, string categoryName)
        {
            if (!areCountersEnabledInSettings)
            {
                return false;
            }

            bool categoryALreadyCreated = PerformanceCounterCategory.Exists(categoryName);
            // An existing category lets non-administrators use counters installed earlier; if
            // neither condition holds, a warning is traced and counters stay off even though
            // settings enabled them.
            bool shouldCountersBeEnabled = areCountersCreateable || categoryALreadyCreated;

            if (!shouldCountersBeEnabled)
            {
                Trace.TraceWarning("Performance counters will be DISABLED even though they are enabled in the Settings. Please initialize the library or install performance counters as an administrator.");
            }

            return shouldCountersBeEnabled;
        }

        private void CreateCategoryAndCounters()
        {
            // in case of updates the interface of the new version might change, so we
            // have to have a clean installation
            if (PerformanceCounterCategory.Exists(CategoryName))
            {
                // The old category is removed before Create is called, so any counter not
                // registered this time disappears from it.
                PerformanceCounterCategory.Delete(CategoryName);
            }

            var creationCollection = new CounterCreationDataCollection(_creationDatasOfCountersToBeCreated.ToArray());
            // The category name also serves as its help text, and SingleInstance means the
            // counters have no named instances.
            PerformanceCounterCategory.Create(CategoryName, CategoryName, PerformanceCounterCategoryType.SingleInstance, creationCollection);

            // Category-created handlers run before counter-creation handlers, so the counters
            // exist when the latter run.
            NotifyCategoryCreated();
            NotifyCreateCounters();
        }

        private void InstallExistingCounters()
        {
            StringBuilder sb = new StringBuilder();
            // In this path every kept definition is a counter missing from the installed category,
            // because Register dropped the ones already present.
            List<CounterCreationData> notEnoughPermCounters = _creationDatasOfCountersToBeCreated.ToList();

            // log only the first MaximumPerformanceCounterMissingLogs counters not installed
            if (notEnoughPermCounters.Count > MaximumPerformanceCounterMissingLogs)
            {
                // For example, with 8 missing counters only the first 5 names are listed.
                notEnoughPermCounters = notEnoughPermCounters.GetRange(0, MaximumPerformanceCounterMissingLogs);
            }

            notEnoughPermCounters.ForEach(data =>
                {
                    sb.Append(data.CounterName);
                    sb.Append("; ");
                });

            // Nothing is logged when every counter was already installed, but the creation
            // callbacks run either way.
            if (notEnoughPermCounters.Any())
            {
                Trace.TraceWarning(
                    string.Concat(
                        "Not enough permissions available to create the following performance counters (Please reinstall the performance counter and the category again): {0}. ",
                        "Note that this only shows the first {1} counters"),
                    sb.ToString(),
                    MaximumPerformanceCounterMissingLogs);
            }

            NotifyCreateCounters();
        }

        private void NotifyCreateCounters()
        {
            // Null when no callback was registered, in which case no trace line is written either.
            if (CountersCreation != null)
            {
                CountersCreation();
                Trace.TraceInformation("Counters in category {0} created.", CategoryName);
            }
        }

        private void NotifyCategoryCreated()
        {
            if (CategoryCreated != null)
            {
                CategoryCreated();
                Trace.TraceInformation("Counter category {0} created.", CategoryName);
            }
        }

        private void Dispose(bool disposing)
        {
            // Only an explicit Dispose runs clean-up, because the finalizer passes false; nulling
            // the event makes a second Dispose do nothing.
            if (disposing && CleanUp != null)
            {
                CleanUp();
                CleanUp = null;
            }
        }
    }
}
