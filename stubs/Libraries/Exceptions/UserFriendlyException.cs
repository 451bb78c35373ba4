// Stand-in for the maker's RENRALIO.Exceptions library: UserFriendlyException (own code, written from its callers).
using System;
using System.Runtime.Serialization;

namespace RENRALIO.Exceptions
{
    /// <summary>
    /// An exception whose message is meant to be shown to the user.
    /// </summary>
    [Serializable]
    public class UserFriendlyException : BaseException
    {
        /// <summary>
        /// Initializes a new instance with a default message.
        /// </summary>
        public UserFriendlyException()
        {
        }

        /// <summary>
        /// Initializes a new instance with the given message.
        /// </summary>
        /// <param name="message">The message.</param>
        public UserFriendlyException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance with the given message and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public UserFriendlyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        /// <param name="info">The serialized data.</param>
        /// <param name="context">The serialization context.</param>
        protected UserFriendlyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the category of this exception: <see cref="ExceptionCategory.User"/>.
        /// </summary>
        public override ExceptionCategory Category
        {
            get { return ExceptionCategory.User; }
        }
    }
}
