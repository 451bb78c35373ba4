// Stand-in for the maker's RENRALIO.Logging library: EmptyLogger (own code, written from its callers).
namespace RENRALIO.Logging
{
    /// <summary>
    /// A logger that writes nothing and is enabled for no severity.
    /// </summary>
    public class EmptyLogger : ILogger
    {
        /// <summary>Discards the message.</summary>
        public void trace(string msg)
        {
        }

        /// <summary>Discards the message.</summary>
        public void debug(string msg)
        {
        }

        /// <summary>Discards the message.</summary>
        public void debug(string format, params object[] args)
        {
        }

        /// <summary>Discards the message.</summary>
        public void info(string msg)
        {
        }

        /// <summary>Discards the message.</summary>
        public void warning(string msg)
        {
        }

        /// <summary>Discards the message.</summary>
        public void warning(string format, params object[] args)
        {
        }

        /// <summary>Discards the message.</summary>
        public void error(string msg)
        {
        }

        /// <summary>Discards the message.</summary>
        public void message(SEVERITY severity, string msg)
        {
        }

        /// <summary>Discards the message.</summary>
        public void message(SEVERITY severity, string format, params object[] args)
        {
        }

        /// <summary>Returns false: no severity is enabled.</summary>
        public bool isSeverityEnabled(SEVERITY severity)
        {
            return false;
        }
    }
}
