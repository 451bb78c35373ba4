using System.Diagnostics;
using RENRALIO.Logging;

namespace RENRALIO.ECSystem.Logging
{
    /// <summary>
    /// Creates the loggers of the ECSystem and its services.
    /// </summary>
    public static class LoggerManager
    {
        /// <summary>
        /// Creates a logger.
        /// </summary>
        /// <param name="name">The name of the logger, usually the namespace of its users.</param>
        /// <returns>A logger that writes through the trace listeners under its name.</returns>
        public static ILogger CreateLogger(string name)
        {
            return new TraceLogger(name);
        }

        /// <summary>
        /// Logs an error and, in a debug build, fails an assertion with it.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="message">The error message.</param>
        public static void LogErrorAndAssert(ILogger logger, string message)
        {
            LogErrorAndAssert(logger, message, true);
        }

        /// <summary>
        /// Logs an error and, in a debug build when asked, fails an assertion with it.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="message">The error message.</param>
        /// <param name="assert">Whether a debug build fails an assertion.</param>
        public static void LogErrorAndAssert(ILogger logger, string message, bool assert)
        {
            logger.error(message);
            if (assert)
            {
                // Debug.Fail is compiled only into debug builds.
                Debug.Fail(message);
            }
        }
    }
}
