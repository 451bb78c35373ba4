// Stand-in for the maker's RENRALIO.Exceptions library: ExceptionPolicyConfiguration (own code, written from its callers).
using System;
using System.Diagnostics;

namespace RENRALIO.Exceptions
{
    /// <summary>
    /// Central recording of exceptions that cannot be reported any other way.
    /// </summary>
    public static class ExceptionPolicyConfiguration
    {
        /// <summary>
        /// Records the exception with a title and a message as an error through <see cref="Trace"/>.
        /// </summary>
        /// <param name="exception">The exception to record.</param>
        /// <param name="message">The message that goes with it.</param>
        /// <param name="title">A short title naming the situation.</param>
        public static void LogException(Exception exception, string message, string title)
        {
            Trace.TraceError("{0}: {1}{2}{3}", title, message, Environment.NewLine, exception);
        }
    }
}
