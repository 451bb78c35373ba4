using System;

namespace RENRALIO.ECSystem
{
    /// <summary>
    /// Marks a property of an <see cref="ECPolicy"/> as one of its policy assertions. The name of
    /// the property is the name of the assertion.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ECPolicyAssertionAttribute : Attribute
    {
    }
}
