// Stand-in for the maker's RENRALIO.Exceptions library: ThrowingPolicy (own code, written from its callers).
using System;
using System.Diagnostics;

namespace RENRALIO.Exceptions
{
    /// <summary>
    /// The policy every exception passes before it is thrown: <c>throw ThrowingPolicy.Apply(new XException(...))</c>.
    /// </summary>
    public static class ThrowingPolicy
    {
        /// <summary>
        /// Records the exception through <see cref="Trace"/> and returns it, so that the caller
        /// throws it.
        /// </summary>
        /// <param name="exception">The exception about to be thrown.</param>
        /// <returns>The same exception.</returns>
        public static Exception Apply(Exception exception)
        {
            Trace.WriteLine(exception.GetType().FullName + ": " + exception.Message, "RENRALIO.Exceptions.Throwing");
            return exception;
        }
    }
}
