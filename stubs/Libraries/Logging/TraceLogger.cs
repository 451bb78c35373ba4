// Stand-in for the maker's RENRALIO.Logging library: TraceLogger, the working logger (own code, written from its callers).
using System;
using System.Diagnostics;
using System.Globalization;

namespace RENRALIO.Logging
{
    /// <summary>
    /// A named logger that writes through <see cref="Trace"/>, with its name as the category.
    /// It is enabled for the severity named by the environment variable RENRALIO_LOG_SEVERITY
    /// (a <see cref="SEVERITY"/> name such as DEBUG, read once per process) and all higher ones;
    /// without the variable, for <see cref="SEVERITY.WARNING"/> and higher.
    /// </summary>
    public class TraceLogger : ILogger
    {
        /// <summary>
        /// The environment variable that names the lowest enabled severity.
        /// </summary>
        public const string SeverityVariable = "RENRALIO_LOG_SEVERITY";

        private static readonly SEVERITY s_enabledSeverity = ReadEnabledSeverity();

        private readonly string m_name;

        /// <summary>
        /// Initializes a new logger with the given name.
        /// </summary>
        /// <param name="name">The name, written as the category of each message.</param>
        public TraceLogger(string name)
        {
            m_name = name;
        }

        private static SEVERITY ReadEnabledSeverity()
        {
            string value = Environment.GetEnvironmentVariable(SeverityVariable);
            SEVERITY severity;
            if (!string.IsNullOrEmpty(value) && Enum.TryParse(value.Trim(), true, out severity))
            {
                return severity;
            }
            return SEVERITY.WARNING;
        }

        /// <summary>Logs a message at <see cref="SEVERITY.TRACE"/>.</summary>
        public void trace(string msg)
        {
            message(SEVERITY.TRACE, msg);
        }

        /// <summary>Logs a message at <see cref="SEVERITY.DEBUG"/>.</summary>
        public void debug(string msg)
        {
            message(SEVERITY.DEBUG, msg);
        }

        /// <summary>Logs a formatted message at <see cref="SEVERITY.DEBUG"/>.</summary>
        public void debug(string format, params object[] args)
        {
            message(SEVERITY.DEBUG, format, args);
        }

        /// <summary>Logs a message at <see cref="SEVERITY.INFO"/>.</summary>
        public void info(string msg)
        {
            message(SEVERITY.INFO, msg);
        }

        /// <summary>Logs a message at <see cref="SEVERITY.WARNING"/>.</summary>
        public void warning(string msg)
        {
            message(SEVERITY.WARNING, msg);
        }

        /// <summary>Logs a formatted message at <see cref="SEVERITY.WARNING"/>.</summary>
        public void warning(string format, params object[] args)
        {
            message(SEVERITY.WARNING, format, args);
        }

        /// <summary>Logs a message at <see cref="SEVERITY.SEVERE"/>.</summary>
        public void error(string msg)
        {
            message(SEVERITY.SEVERE, msg);
        }

        /// <summary>Writes the message when its severity is enabled.</summary>
        public void message(SEVERITY severity, string msg)
        {
            if (isSeverityEnabled(severity))
            {
                Trace.WriteLine(severity.ToString() + ": " + msg, m_name);
            }
        }

        /// <summary>Formats and writes the message when its severity is enabled; without
        /// arguments the format is written as it is.</summary>
        public void message(SEVERITY severity, string format, params object[] args)
        {
            if (isSeverityEnabled(severity))
            {
                message(severity, args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args));
            }
        }

        /// <summary>Tells whether the severity is the enabled one or higher.</summary>
        public bool isSeverityEnabled(SEVERITY severity)
        {
            return severity >= s_enabledSeverity;
        }
    }
}
