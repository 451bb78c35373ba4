// Stand-in for the maker's RENRALIO.Exceptions library: EnvironmentalException (own code, written from its callers).
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace RENRALIO.Exceptions
{
    /// <summary>
    /// An exception caused by the environment: files, network, configuration or data.
    /// </summary>
    [Serializable]
    public class EnvironmentalException : BaseException
    {
        /// <summary>
        /// Initializes a new instance with a default message.
        /// </summary>
        public EnvironmentalException()
        {
        }

        /// <summary>
        /// Initializes a new instance with the given message.
        /// </summary>
        /// <param name="message">The message.</param>
        public EnvironmentalException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance with the given message and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public EnvironmentalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance with a message formatted from a composite format string.
        /// </summary>
        /// <param name="format">The composite format string.</param>
        /// <param name="args">The objects to format.</param>
        public EnvironmentalException(string format, params object[] args)
            : base(string.Format(CultureInfo.CurrentCulture, format, args))
        {
        }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        /// <param name="info">The serialized data.</param>
        /// <param name="context">The serialization context.</param>
        protected EnvironmentalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the category of this exception: <see cref="ExceptionCategory.Environmental"/>.
        /// </summary>
        public override ExceptionCategory Category
        {
            get { return ExceptionCategory.Environmental; }
        }
    }
}
