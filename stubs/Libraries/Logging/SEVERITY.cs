// Stand-in for the maker's RENRALIO.Logging library: SEVERITY (own code, written from its callers).
namespace RENRALIO.Logging
{
    /// <summary>
    /// Severities of log messages, from the most detailed to the most severe. A logger enabled
    /// for a severity writes the messages of that severity and of every higher one.
    /// </summary>
    public enum SEVERITY
    {
        /// <summary>System tracing: every step.</summary>
        SAP_SYSTRACE = 100,

        /// <summary>System debugging details.</summary>
        SAP_SYSDEBUG = 200,

        /// <summary>Details for the developers of a component.</summary>
        SEV_DEVELOPERDEBUG = 300,

        /// <summary>Tracing of the flow through a component.</summary>
        TRACE = 400,

        /// <summary>Debugging details.</summary>
        DEBUG = 500,

        /// <summary>More information than <see cref="INFO"/>.</summary>
        VERBOSE = 600,

        /// <summary>Information on what happens.</summary>
        INFO = 700,

        /// <summary>Something unexpected that the code works around.</summary>
        WARNING = 800,

        /// <summary>An error.</summary>
        SEVERE = 900
    }
}
