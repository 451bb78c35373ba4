using System;
using System.Collections.Generic;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// RepositoryConnectionService service factory. This class provides a number of ways to get and/or create RepositoryConnectionService instances
    /// </summary>
    /// <seealso cref="RepositoryConnectionService"/>
    public class RepositoryConnectionServiceFactory : ECServiceFactory<RepositoryConnectionService, RepositoryConnectionServicePolicy, RepositoryConnectionProvider>
    {
        /// <summary>
        /// Private constructor prevents instantiation
        /// </summary>
        private RepositoryConnectionServiceFactory()
        {
        }

        /// <summary>
        /// Static initializer registers the service implementation
        /// </summary>
        static RepositoryConnectionServiceFactory()
        {
            RegisterServiceImplementation(typeof(RepositoryConnectionServiceInProcess), true);
            RegisterServiceImplementation(typeof(RepositoryConnectionServiceProxy), false);
        }

        /// <summary>
        /// Returns an instance of the service
        /// </summary>
        /// <returns>the shared instance of the service.</returns>
        /// <seealso cref="GetPrivateService"/>
        public static new RepositoryConnectionService GetService()
        {
            return ECServiceFactory<RepositoryConnectionService, RepositoryConnectionServicePolicy, RepositoryConnectionProvider>.GetService();
        }

        /// <summary>
        /// Returns a privately configured instance of the service based on the supplied parameters
        /// </summary>
        /// <param name="providers">the collection of repository connection providers</param>
        /// <returns>a new instance of the service.</returns>
        /// <seealso cref="GetService"/>
        public static RepositoryConnectionService GetPrivateService(IList<RepositoryConnectionProvider> providers)
        {
            if (providers == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("providers"));
            }

            RepositoryConnectionServiceInProcess result = new RepositoryConnectionServiceInProcess(providers);
            // Providers that also handle event hooks are registered globally, like those of the
            // other services.
            foreach (RepositoryConnectionProvider provider in providers)
            {
                IEventHookHandler eventHookHandler = provider as IEventHookHandler;

                if (eventHookHandler != null)
                {
                    EventHookManager.RegisterEventHook(eventHookHandler);
                }
            }

            return result;
        }
    }
}
