using System;
using System.Diagnostics;

namespace RENRALIO.ECSystem.PerfCounters
{
    /// <summary>
    /// Measures the execution time of a piece of code with the high-resolution performance
    /// counter: call <see cref="Start"/> before it, <see cref="Stop"/> after it, then read
    /// <see cref="Duration"/>.
    /// </summary>
    public class QueryPerfCounter
    {
        private readonly Stopwatch m_stopwatch = new Stopwatch();

        /// <summary>
        /// Starts measuring, from zero.
        /// </summary>
        public void Start()
        {
            m_stopwatch.Reset();
            m_stopwatch.Start();
        }

        /// <summary>
        /// Stops measuring.
        /// </summary>
        public void Stop()
        {
            m_stopwatch.Stop();
        }

        /// <summary>
        /// Gets the time measured between <see cref="Start"/> and <see cref="Stop"/> (or until
        /// now, while the counter is still running).
        /// </summary>
        /// <returns>The measured time.</returns>
        public TimeSpan Duration()
        {
            return m_stopwatch.Elapsed;
        }
    }
}
