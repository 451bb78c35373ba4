// Stand-in for the maker's RENRALIO.Exceptions library: HandlingPolicy (own code, written from its callers).
using System;
using System.Diagnostics;

namespace RENRALIO.Exceptions
{
    /// <summary>
    /// The policy for an exception that is caught and not thrown on.
    /// </summary>
    public static class HandlingPolicy
    {
        /// <summary>
        /// Records the handled exception, with its stack, through <see cref="Trace"/>.
        /// </summary>
        /// <param name="exception">The exception that was caught.</param>
        public static void Apply(Exception exception)
        {
            Trace.TraceWarning("Handled exception: {0}", exception);
        }
    }
}
