// Stand-in for the maker's RENRALIO.Exceptions library: ExceptionCategory (own code, written from its callers).
namespace RENRALIO.Exceptions
{
    /// <summary>
    /// The category of an exception of the <see cref="BaseException"/> hierarchy. Each category is
    /// declared under two names of equal value.
    /// </summary>
    public enum ExceptionCategory
    {
        /// <summary>A failure caused by the environment (files, network, configuration, data).</summary>
        ENVIRONMENT_EXCEPTION = 0,

        /// <summary>A fault of the calling code.</summary>
        PROGRAMMER_EXCEPTION = 1,

        /// <summary>A failure whose message is meant for the user.</summary>
        USERFRIENDLY_EXCEPTION = 2,

        /// <summary>Same value as <see cref="ENVIRONMENT_EXCEPTION"/>.</summary>
        Environmental = ENVIRONMENT_EXCEPTION,

        /// <summary>Same value as <see cref="PROGRAMMER_EXCEPTION"/>.</summary>
        Programmer = PROGRAMMER_EXCEPTION,

        /// <summary>Same value as <see cref="USERFRIENDLY_EXCEPTION"/>.</summary>
        User = USERFRIENDLY_EXCEPTION
    }
}
