/*
 * Polling and repetition helpers. WaitForConditionAsync re-evaluates a condition after each delay
 * until it holds or the time limit passes. WaitForCondition blocks the calling thread on that same
 * loop.
 */
namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Threading.Tasks;

    static class Loop
    {
        public static void Repeat(int times, Action action)
        {
            for (int i = 0; i < times; i++)
            {
                action();
            }
        }

        /// <summary>
        /// Blocks with Task.Wait, so a timeout reaches the caller wrapped in an AggregateException.
        /// With the defaults of 5000 ms and 10 ms, the condition is polled roughly 500 times.
        /// </summary>
        public static void WaitForCondition(Func<bool> condFunc, int maxWaitingMs = 5000, int checkCondEveryMs = 10)
        {
            WaitForConditionAsync(condFunc, TimeSpan.FromMilliseconds(maxWaitingMs), TimeSpan.FromMilliseconds(checkCondEveryMs)).Wait();
        }

        public static async Task WaitForConditionAsync(Func<bool> condFunc, TimeSpan maxWaitingTime, TimeSpan checkCondEvery)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before any delay, so one that already holds returns at
            // once. After each delay the time limit is checked before the condition is evaluated
            // again.
            while (!condFunc())
            {
                await Task.Delay(checkCondEvery).ConfigureAwait(continueOnCapturedContext: false);
                if (watch.Elapsed > maxWaitingTime)
                {
                    throw new OperationCanceledException("Waiting for condition timed out!");
                }
            }
        }
    }
}
