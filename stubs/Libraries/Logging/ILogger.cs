// Stand-in for the maker's RENRALIO.Logging library: ILogger (own code, written from its callers).
namespace RENRALIO.Logging
{
    /// <summary>
    /// A named log that writes messages of the severities it is enabled for.
    /// </summary>
    public interface ILogger
    {
        /// <summary>Logs a message at <see cref="SEVERITY.TRACE"/>.</summary>
        /// <param name="msg">The message.</param>
        void trace(string msg);

        /// <summary>Logs a message at <see cref="SEVERITY.DEBUG"/>.</summary>
        /// <param name="msg">The message.</param>
        void debug(string msg);

        /// <summary>Logs a formatted message at <see cref="SEVERITY.DEBUG"/>.</summary>
        /// <param name="format">The composite format string.</param>
        /// <param name="args">The objects to format.</param>
        void debug(string format, params object[] args);

        /// <summary>Logs a message at <see cref="SEVERITY.INFO"/>.</summary>
        /// <param name="msg">The message.</param>
        void info(string msg);

        /// <summary>Logs a message at <see cref="SEVERITY.WARNING"/>.</summary>
        /// <param name="msg">The message.</param>
        void warning(string msg);

        /// <summary>Logs a formatted message at <see cref="SEVERITY.WARNING"/>.</summary>
        /// <param name="format">The composite format string.</param>
        /// <param name="args">The objects to format.</param>
        void warning(string format, params object[] args);

        /// <summary>Logs a message at <see cref="SEVERITY.SEVERE"/>.</summary>
        /// <param name="msg">The message.</param>
        void error(string msg);

        /// <summary>Logs a message at the given severity.</summary>
        /// <param name="severity">The severity.</param>
        /// <param name="msg">The message.</param>
        void message(SEVERITY severity, string msg);

        /// <summary>Logs a formatted message at the given severity.</summary>
        /// <param name="severity">The severity.</param>
        /// <param name="format">The composite format string.</param>
        /// <param name="args">The objects to format.</param>
        void message(SEVERITY severity, string format, params object[] args);

        /// <summary>Tells whether messages of the severity are written.</summary>
        /// <param name="severity">The severity.</param>
        /// <returns>true when they are written.</returns>
        bool isSeverityEnabled(SEVERITY severity);
    }
}
