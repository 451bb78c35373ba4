using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using RENRALIO.EC;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.Exceptions;

using RENRALIO.Logging;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;

using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Logging;
using RENRALIO.ECSystem.ServiceModel;
using System.ServiceModel;
using RENRALIO.ECSystem.Session;


namespace RENRALIO.EC.Presentation.View
{
	/// <summary>
	/// In-process view service.
	/// </summary>
	/// <remarks>
	/// The in-process view service, available at the Server, provides all
	/// the functionality enabled by <see cref="ViewService"/>. Please see that
	/// class for more details.
	/// </remarks>
	[ECExtension]
	[ServiceBehavior( InstanceContextMode = InstanceContextMode.Single,
		ConcurrencyMode = ConcurrencyMode.Multiple )]
	[ErrorHandlerBehavior]
	[ChannelInitializerBehavior]
	[LocalizationBehavior]
	public class ViewServiceInProcess : ViewService, IViewServiceContract
	{
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public ViewServiceInProcess()
		{
		}

		/// <summary>
		/// Initializes a new instance based on a list of providers.
		/// </summary>
		/// <param name="providers">A list of <see cref="ViewProvider"/>
		/// objects.</param>
		public ViewServiceInProcess(IList<ViewProvider> providers)
			: base(providers)
		{
		}

        /// <summary>
        /// Gets the default policy.
        /// </summary>
        public sealed override ViewServicePolicy DefaultPolicy
        {
            // Returns the shared read-only policy, so callers must not try to change it.
            get { return ViewServicePolicy.DefaultPolicy; }
        }

		/// <summary>
		/// Returns a custom view instance.
		/// </summary>
		/// <param name="session">The session to use.</param>
		/// <returns>The view.</returns>
		public sealed override ECView GetRootView(ECSession session,
            string[] requiredFields,
            string preferredDisplayType,
            IExtendedParameters extendedParameters)
		{
			if (null == session)
				throw ThrowingPolicy.Apply(
					new ArgumentNullException("session"));

            ECView view = new ECView();

            ECViewHelper.BuildNavNodeView(session, view, extendedParameters);

            return view;
		}

		/// <summary>
		/// Gets Providers and forwards to them.
		/// </summary>
        public sealed override ECView GetView(
            RepositoryConnection connection,
            IAUISelectionControl selectionControl,
            string[] requiredFields,
            string preferredDisplayType,
            IExtendedParameters extendedParameters
            )
		{
            // The view is created before validation. Every provider adds to this same instance in
            // turn.
            ECView view = new ECView();

			if (null == connection)
				throw ThrowingPolicy.Apply(
					new ArgumentNullException("connection"));

			// If the selection is the repository root,
			// then forget it as well.

            NavNode selectedNode = AUISelectionControlAdapter
                .GetFirstSelectedDisplayItem(selectionControl)
                as NavNode;

            // Selecting the repository root counts as no selection, so providers receive null for
            // selectionControl.
            if (RepositoryRootNavNodeFactory.IsDefaultRootNode(selectedNode))
            {
				selectionControl = null;
			}
			
            foreach (string providerName in
                FilterProviderCollection( ProviderTypes.View, extendedParameters))
			{
				ViewProvider provider = GetProviderInstance( providerName );
				if( null != provider )
				{
					// check the provider provides the preferred display type if needed
		            if ((string.IsNullOrEmpty(preferredDisplayType)) || 
                        ("PreferredDisplayType_Any" == preferredDisplayType) ||
                        GetProviderPolicy(providerName, extendedParameters)
                            .SupportsPreferredDisplayType.Supported)
		            {

                        provider.GetView(
                            connection,
                            view,
                            selectionControl,
                            requiredFields,
                            preferredDisplayType,
                            extendedParameters);
		            }
				}
				else
				{
					// A provider that cannot be instantiated is skipped, so the view is built from
					// the remaining providers.
					s_logger.warning( "Failed to find requested ViewProvider '{0}'," 
						, providerName );
				}
			}

            return view;
		}

		/// <summary>
		/// The logger name says ViewService so its output groups with the base service.
		/// </summary>
		private static ILogger s_logger = LoggerManager
			.CreateLogger("RENRALIO.EC.Presentation.View.ViewService");
	}
}
