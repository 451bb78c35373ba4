/*
 * Builds PersistenceService instances through the generic ECServiceFactory base. The static
 * constructor registers an in-process and a proxy implementation with the base, each with a
 * different flag. GetService hands back whatever instance the base provides, while
 * GetPrivateService builds a separate in-process service over a caller-supplied provider list and
 * registers hook-capable providers.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
    #region PersistenceServiceFactory class
    
    /// <summary>
    /// Factory for providing a default implementation of IPersistenceService.
    /// </summary>
    public class PersistenceServiceFactory : RENRALIO.ECSystem.ECServiceFactory<PersistenceService, PersistenceServicePolicy, PersistenceProvider>
    {
        #region Create methods

        // Private constructor
        private PersistenceServiceFactory()
        {
        }

        // Static constructor
        static PersistenceServiceFactory()
        {
            // Register default service implementation
            RegisterServiceImplementation( typeof( PersistenceServiceInProcess ), true );
            RegisterServiceImplementation( typeof( PersistenceServiceProxy ), false );
        }

        /// <summary>
        /// Return default service instance.
        /// </summary>
        public static PersistenceService GetService()
        {
            // The base class is named explicitly because this static method has the same name as
            // the one it calls.
            return RENRALIO.ECSystem.ECServiceFactory<PersistenceService, PersistenceServicePolicy, PersistenceProvider>.GetService();
        }

        /// <summary>
        /// Return private service instance.
        /// </summary>
        public static PersistenceService GetPrivateService( IList<PersistenceProvider> providers )
        {
            // The throwing policy wraps the exception, and its result is thrown here. An empty
            // list is accepted and produces a service with no providers.
            if( providers == null ) throw ThrowingPolicy.Apply( new ArgumentNullException( "providers" ) );
            PersistenceServiceInProcess service = new PersistenceServiceInProcess( providers );
            foreach( PersistenceProvider provider in providers )
            {
                // Providers that do not implement IEventHookHandler, and null entries, give a null
                // hook here and are not registered.
                IEventHookHandler hook = provider as IEventHookHandler;
                if( hook != null ) EventHookManager.RegisterEventHook( hook );
            }
            // Each call creates a new in-process service rather than returning the shared
            // instance.
            return service;
        }

        #endregion
    }

    #endregion
}
