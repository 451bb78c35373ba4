using System;
using System.Collections.Generic;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem.Configuration;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem
{
    /// <summary>
    /// Base of the service factories. A factory registers the implementations of its service in
    /// its static constructor; <see cref="GetService"/> hands out the shared instance of the one
    /// the configuration names, or of the one registered as default.
    /// </summary>
    /// <typeparam name="TService">The service type.</typeparam>
    /// <typeparam name="TPolicy">The policy type of the service.</typeparam>
    /// <typeparam name="TProvider">The provider type of the service.</typeparam>
    public class ECServiceFactory<TService, TPolicy, TProvider>
        where TService : ECService<TPolicy, TProvider>
        where TPolicy : ECPolicy, new()
        where TProvider : ECProvider<TPolicy>
    {
        #region Members

        /// <summary>
        /// The registered implementations of the service.
        /// </summary>
        private static List<Type> s_implementations = new List<Type>();

        /// <summary>
        /// The implementation registered as default.
        /// </summary>
        private static Type s_defaultImplementation;

        /// <summary>
        /// The shared instance of the implementation handed out, once created.
        /// </summary>
        private static TService s_service;

        private static object s_lock = new object();

        #endregion

        /// <summary>
        /// Allows derived factories only.
        /// </summary>
        protected ECServiceFactory()
        {
        }

        /// <summary>
        /// Registers an implementation of the service.
        /// </summary>
        /// <param name="implementation">A concrete type derived from <typeparamref name="TService"/>.</param>
        /// <param name="isDefault">Whether <see cref="GetService"/> hands out this implementation.</param>
        protected static void RegisterServiceImplementation(Type implementation, bool isDefault)
        {
            if (implementation == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("implementation"));
            }

            lock (s_lock)
            {
                if (!s_implementations.Contains(implementation))
                {
                    s_implementations.Add(implementation);
                }
                if (isDefault)
                {
                    s_defaultImplementation = implementation;
                    s_service = null;
                }
            }
        }

        /// <summary>
        /// Returns the shared instance of the implementation of the service that the app setting
        /// named after the service type (e.g. "PersistenceService") names by its class name (e.g.
        /// "PersistenceServiceProxy"), or of the default implementation when the setting names no
        /// registered one. The instance is the one the <see cref="ExtensionDirectory"/> shares for
        /// that type, so it is told about extensions registered later.
        /// </summary>
        /// <returns>The service.</returns>
        /// <exception cref="ProgrammerException">No default implementation is registered, or the
        /// implementation could not be created.</exception>
        public static TService GetService()
        {
            lock (s_lock)
            {
                if (s_service != null)
                {
                    return s_service;
                }

                string configuredName = ConfigurationRoot.GetAppSetting(typeof(TService).Name);
                Type serviceImplementation = s_implementations.Find(delegate(Type implementation) { return implementation.Name == configuredName; }) ?? s_defaultImplementation;
                if (serviceImplementation == null)
                {
                    throw ThrowingPolicy.Apply(new ProgrammerException("No default implementation of the service '{0}' is registered.", typeof(TService).Name));
                }

                foreach (object implementation in ExtensionDirectory.GetSharedImplementationsOf(serviceImplementation))
                {
                    if (implementation.GetType() == serviceImplementation)
                    {
                        s_service = (TService)implementation;
                        return s_service;
                    }
                }

                throw ThrowingPolicy.Apply(new ProgrammerException("The implementation '{0}' of the service '{1}' could not be created; the extension directory traced the cause.", serviceImplementation.FullName, typeof(TService).Name));
            }
        }
    }
}
