using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Logging;
using RENRALIO.ECSystem.Extensibility;

using RENRALIO.Logging;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

using RENRALIO.EC.Plugin;

namespace RENRALIO.EC.Presentation.View
{
	/// <summary>
	/// Provides objects that support <see cref="ViewService"/>
	/// operations.
	/// </summary>
	/// <remarks>
	/// The <c>ViewServiceFactory</c> is provided as a static factory class
	/// because the that in-process and Web Service versions of <see cref="ECSystem"/>
	/// require different communication and binding protocols.
	/// </remarks>
	public class ViewServiceFactory : ECServiceFactory<
		ViewService, ViewServicePolicy, ViewProvider>
	{	
		private ViewServiceFactory()
		{
		}

		// register standard implementation
		static ViewServiceFactory()
		{
			// Registers the in-process implementation when the factory is first used. GetService
			// depends on this having run.
			RegisterServiceImplementation(typeof(ViewServiceInProcess), true);
			RegisterServiceImplementation(typeof(ViewServiceProxy), false);
		}

        /// <summary>
        /// Gets an available implementation of <see cref="ViewService"/>.
        /// </summary>
        /// <returns>The implementation instance.</returns>
        public static ViewService GetService()
        {
            return ECServiceFactory<ViewService, ViewServicePolicy, ViewProvider>.GetService();
        }

        /// <summary>
        /// Gets a private service and event handling definitions based on available providers
        /// </summary>
        /// <remarks>
        /// <p>
        /// Creates a private instance of view service, based on the providers
        /// in the list.
        /// </p>
        /// <p>
        /// Additionally, registers all event hooks for providers specified in the list. 
        /// The registration order is the order of providers in the collection.
        /// </p>
        /// </remarks>
        /// <returns>A view service instance.</returns>
        public static ViewService GetPrivateService(IList<ViewProvider> providers)
        {
            if (null == providers)
                throw ThrowingPolicy.Apply(
                    new ArgumentNullException("providers"));

            // The service is created before any hooks are registered. A provider that is not an
            // IEventHookHandler still serves views but gets no hooks.
            ViewService service = new ViewServiceInProcess(providers);

            foreach (ViewProvider provider in providers)
            {
                IEventHookHandler handler = provider as IEventHookHandler;

                if (null != handler)
                {
                    EventHookManager.RegisterEventHook(handler);
                }
            }

            return service;
        }
	}
}
