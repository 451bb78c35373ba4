using RENRALIO.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace RENRALIO.ECSystem.Extensibility
{
    /// <summary>
    /// The <see cref="ExtensionDirectoryLoadedEvent"/> is thrown when the extension directory has finished loading all extension from the configuration.
    /// </summary>
    public class ExtensionDirectoryLoadedEvent : ExtensionDirectoryEvent
    {
        /// <summary>
        /// The event code for this event, 0.
        /// </summary>
        public const int EVENTCODE = 0;

        /// <summary>
        /// A collection of assemblies that have loaded extensions.
        /// </summary>
        private ICollection<Assembly> m_extensionAssemblies;

        /// <summary>
        /// A collection of interfaces against which extensions and sought.
        /// </summary>
        private ICollection<Type> m_extensionInterfaces;

        /// <summary>
        /// A collection of valid directories used to search for assemblies.
        /// </summary>
        private ICollection<string> m_supportingPaths;

        /// <summary>
        /// Gets the event code.
        /// </summary>
        /// <value>The event code.  This value is always zero.</value>
        public override int EventCode
        {
            [DebuggerStepThrough]
            get { return EVENTCODE; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionDirectoryLoadedEvent"/> class.
        /// </summary>
        /// <param name="extensionAssemblies">A collection of assemblies that have extensions.</param>
        /// <param name="extensionInterfaces">A collection of interfaces of the extensions.</param>
        /// <param name="supportingPaths">A collection of supporting directory paths.</param>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="extensionAssemblies"/> is <c>null</c>.  <para/>
        /// If <paramref name="extensionInterfaces"/> is <c>null</c>.  <para/>
        /// If <paramref name="supportingPaths"/> is <c>null</c>.  <para/>
        /// </exception>
        public ExtensionDirectoryLoadedEvent(ICollection<Assembly> extensionAssemblies, ICollection<Type> extensionInterfaces, ICollection<string> supportingPaths)
        {
            // All three collections are required, so the event's getters never return null.
            if (extensionAssemblies == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("extensionAssemblies"));
            }

            if (extensionInterfaces == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("extensionInterfaces"));
            }

            if (supportingPaths == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("supportingPaths"));
            }

            // The collections are stored by reference. Changes the caller makes afterwards are
            // visible through the event's properties.
            m_extensionAssemblies = extensionAssemblies;
            m_extensionInterfaces = extensionInterfaces;
            m_supportingPaths = supportingPaths;
        }

        /// <summary>
        /// Gets the list of extension assemblies.
        /// </summary>
        /// <value>The list of extension assemblies.</value>
        public ICollection<Assembly> ExtensionAssemblies
        {
            [DebuggerStepThrough]
            get { return m_extensionAssemblies; }
        }

        /// <summary>
        /// Gets the list of extension interfaces.
        /// </summary>
        /// <value>The list of extension interfaces.</value>
        public ICollection<Type> ExtensionInterfaces
        {
            [DebuggerStepThrough]
            get { return m_extensionInterfaces; }
        }

        /// <summary>
        /// Gets the list of configured supporting paths.
        /// </summary>
        /// <value>The list of configured supporting paths.</value>
        public ICollection<string> SupportingPaths
        {
            [DebuggerStepThrough]
            get { return m_supportingPaths; }
        }
    }
}
