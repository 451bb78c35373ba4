// Stand-in for the maker's RENRALIO.Exceptions library: ProgrammerException (own code, written from its callers).
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace RENRALIO.Exceptions
{
    /// <summary>
    /// An exception caused by a fault of the calling code.
    /// </summary>
    [Serializable]
    public class ProgrammerException : BaseException
    {
        /// <summary>
        /// Initializes a new instance with a default message.
        /// </summary>
        public ProgrammerException()
        {
        }

        /// <summary>
        /// Initializes a new instance with the given message.
        /// </summary>
        /// <param name="message">The message.</param>
        public ProgrammerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance with the given message and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public ProgrammerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance with a message formatted from a composite format string.
        /// </summary>
        /// <param name="format">The composite format string.</param>
        /// <param name="args">The objects to format.</param>
        public ProgrammerException(string format, params object[] args)
            : base(string.Format(CultureInfo.CurrentCulture, format, args))
        {
        }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        /// <param name="info">The serialized data.</param>
        /// <param name="context">The serialization context.</param>
        protected ProgrammerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the category of this exception: <see cref="ExceptionCategory.Programmer"/>.
        /// </summary>
        public override ExceptionCategory Category
        {
            get { return ExceptionCategory.Programmer; }
        }
    }
}
