using System;

namespace RENRALIO.ECSystem
{
    /// <summary>
    /// Marks the class nested in an <see cref="ECPolicy"/> that holds the names of its policy
    /// assertions. Its static string fields named like the policy's assertion properties are
    /// assigned those names when the first policy of the type is constructed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ECPolicyAssertionNamesAttribute : Attribute
    {
    }
}
