using System;
using System.Collections.Generic;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.ServiceModel;
using System.ServiceModel;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.Exceptions;
using RENRALIO.EC.Plugin;
using RENRALIO.EC.Presentation;

namespace RENRALIO.EC.Presentation.Content
{
    /// <summary>
    /// Simple factory to return the configured content service implementation
    /// </summary>
    public class ContentServiceFactory : ECServiceFactory<ContentService, ContentServicePolicy, ContentProvider>
    {
        private ContentServiceFactory()
        {
        }

        static ContentServiceFactory()
        {
            // Runs once per AppDomain before the first use of the factory, so the in-process
            // service is always registered before GetService resolves an implementation.
            RegisterServiceImplementation(typeof(ContentServiceInProcess), true);
            RegisterServiceImplementation(typeof(ContentServiceProxy), false);
        }

        /// <summary>
        /// Returns an instance of the configured service
        /// </summary>
        public static ContentService GetService()
        {
            return ECServiceFactory<ContentService, ContentServicePolicy, ContentProvider>.GetService();
        }

        #region Factory methods that take Parameters
        /// <summary>
        /// Returns an optimized instance of the configured Content Service that is initialized with
        /// just the set of content providers passed in on the list as opposed to using the set found in the registry
        /// </summary>
        public static ContentService GetPrivateService(IList<ContentProvider> providers)
        {
            if (providers == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("providers"));

            // A new, separate instance is built on each call and is not shared through the
            // factory's registration.
            ContentServiceInProcess instance = new ContentServiceInProcess(providers);

            //Reregister the event hooks in case they are disabled
            foreach (ContentProvider provider in providers)
            {
                // Only providers that implement IEventHookHandler are re-registered. The
                // pre-dataset event trigger checked in GetContents relies on these hooks being
                // active.
                if (provider is IEventHookHandler)
                {
                    EventHookManager.RegisterEventHook(provider as IEventHookHandler);
                }
            }

            return instance;
        }
        #endregion
    }
}
