// Stand-in for the maker's RENRALIO.Exceptions library: ArgumentChecker (own code, written from its callers).
using System;

namespace RENRALIO.Exceptions
{
    /// <summary>
    /// Checks of method arguments.
    /// </summary>
    public static class ArgumentChecker
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> when the argument is null.
        /// </summary>
        /// <param name="argument">The argument to check.</param>
        public static void ThrowIfNull(object argument)
        {
            ThrowIfNull(argument, null);
        }

        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> naming the parameter when the argument is null.
        /// </summary>
        /// <param name="argument">The argument to check.</param>
        /// <param name="name">The name of the parameter, or null.</param>
        public static void ThrowIfNull(object argument, string name)
        {
            if (argument == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException(name));
            }
        }
    }
}
