using RENRALIO.ECSystem.Logging;
using RENRALIO.Logging;

namespace RENRALIO.ECSystem
{
    /// <summary>
    /// The logger of the ECSystem code.
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// Created once when the class is first used; shared by every caller.
        /// </summary>
        private static ILogger s_logInstance = LoggerManager.CreateLogger("RENRALIO.ECSystem");

        internal static ILogger Instance
        {
            get { return s_logInstance; }
        }
    }
}
