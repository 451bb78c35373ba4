using System;
using System.Reflection;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Standards
{
    /// <summary>
    /// Reads a standard custom attribute of schema metadata through its wrapper class
    /// <typeparamref name="T"/>. The attribute is the one whose class, in the standard schema, has
    /// the name of the wrapper class; the wrapper is built around it with its constructor that
    /// takes the attribute instance.
    /// </summary>
    /// <typeparam name="TContainer">The kind of metadata the attribute is read from.</typeparam>
    /// <typeparam name="T">The wrapper class of the attribute.</typeparam>
    public static class EncapsulatedECCustomAttribute<TContainer, T>
        where TContainer : IExtensibleMetadata
        where T : class
    {
        private static readonly ConstructorInfo s_constructor = typeof(T).GetConstructor(
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
            null, new Type[] { typeof(ICCLInstance) }, null);

        /// <summary>
        /// Returns the wrapped custom attribute of the container, or null when the container has
        /// no such custom attribute.
        /// </summary>
        /// <param name="container">A schema, class, relationship class or property.</param>
        public static T Get(TContainer container)
        {
            IECCustomAttributeContainer attributeContainer = container as IECCustomAttributeContainer;
            if (attributeContainer == null)
            {
                return null;
            }

            ICCLInstance customAttribute = attributeContainer.GetCustomAttributes(StandardClassesHelper.SCHEMA_NAME, typeof(T).Name);
            if (customAttribute == null)
            {
                return null;
            }

            if (s_constructor == null)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException(
                    "{0} has no constructor taking the custom attribute instance.", typeof(T).FullName));
            }
            return (T)s_constructor.Invoke(new object[] { customAttribute });
        }
    }
}
