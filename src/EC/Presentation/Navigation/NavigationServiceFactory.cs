using System;
using System.Collections.Generic;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Presentation.Navigation
{

	/// <summary>
	/// NavigationService service factory. This class provides a number of ways to get and/or create NavigationService instances
	/// </summary>
	/// <seealso cref="NavigationService"/>
	public class NavigationServiceFactory : ECServiceFactory<NavigationService, NavigationServicePolicy, NavigationProvider>
	{

		/// <summary>
        /// Private constructor prevents instantiation
		/// </summary>
        private NavigationServiceFactory()
        {
        }

        /// <summary>
		/// Static initializer registers the service implementation
		/// </summary>
        static NavigationServiceFactory()
        {
            // Registered once, when the factory type is first used; the true argument comes from
            // the base factory.
            RegisterServiceImplementation(typeof(NavigationServiceInProcess), true);
            RegisterServiceImplementation(typeof(NavigationServiceProxy), false);
		}

		/// <summary>
		/// Returns an instance of the service
		/// </summary>
		/// <returns>an instance of your service.</returns>
		/// <seealso cref="GetPrivateService"/>
		public static new NavigationService GetService() 
        {
			return ECServiceFactory<NavigationService, NavigationServicePolicy, NavigationProvider>.GetService();
		}
		
		/// <summary>
		/// Returns a privately configured instance of the service based on the supplied parameters
		/// </summary>
        /// <param name="providers">the collection of navigation providers</param>
		/// <returns>an instance of your service.</returns>
		/// <seealso cref="GetService"/>
        public static NavigationService GetPrivateService(IList<NavigationProvider> providers)
        {
            // A null list is rejected here, while an empty list yields a service with no
            // providers.
            if (providers == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("providers"));
            }

            // create a new instance and add the event hook handlers to the manager
            NavigationServiceInProcess result = new NavigationServiceInProcess(providers);
            // Providers that also handle event hooks are registered globally, so they receive
            // events such as NavProviderPreGetChildrenEvent from every service instance, not only
            // from the one created here.
            foreach (NavigationProvider provider in providers)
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
