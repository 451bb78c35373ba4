// Stand-in for the maker's RENRALIO.Exceptions library: BaseException (own code, written from its callers).
using System;
using System.Runtime.Serialization;

namespace RENRALIO.Exceptions
{
    /// <summary>
    /// Root of the categorized exceptions. An exception of this class itself counts as
    /// environmental, as does any exception outside the hierarchy.
    /// </summary>
    [Serializable]
    public class BaseException : Exception
    {
        /// <summary>
        /// Initializes a new instance with a default message.
        /// </summary>
        public BaseException()
        {
        }

        /// <summary>
        /// Initializes a new instance with the given message.
        /// </summary>
        /// <param name="message">The message.</param>
        public BaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance with the given message and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public BaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        /// <param name="info">The serialized data.</param>
        /// <param name="context">The serialization context.</param>
        protected BaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the category of this exception.
        /// </summary>
        public virtual ExceptionCategory Category
        {
            get { return ExceptionCategory.Environmental; }
        }
    }
}
