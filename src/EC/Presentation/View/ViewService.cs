using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using RENRALIO.EC;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation.Navigation;

using RENRALIO.Collections;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;

using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.Presentation.View
{
    /// <summary>
    /// provides the base class for services that manages <see cref="ECView"/>
    /// instances.
    /// </summary>
    public abstract class ViewService : ECService<ViewServicePolicy, ViewProvider>
	{
        /// <summary>
        /// Gets the root <see cref="ECView"/> instance.
        /// </summary>
        /// <param name="session">The session to use.</param>
        /// <param name="requiredFields">Fields guaranteed to be used in the view.
        /// Providers may add additional fields that are needed and extend the view.
        /// </param>
        /// <param name="preferredDisplayType">The preferred display type to use.</param>
        /// <param name="extendedParameters">Additional parameters for the call.</param>
        /// <returns>The view.</returns>
        public abstract ECView GetRootView(
            ECSession session,
            string[] requiredFields,
            string preferredDisplayType,
            IExtendedParameters extendedParameters);

        /// <summary>
        /// gets an <see cref="ECView"/> instance.
        /// </summary>
        /// <param name="connection">The connection to use.</param>
        /// <param name="selectionControl">The selection control for the
        /// current selection.</param>
        /// <param name="requiredFields">Fields guaranteed to be used in the view.
        /// Providers may add additional fields that are needed and extend the view.
        /// </param>
        /// <param name="preferredDisplayType">The preferred display type to use.</param>
        /// <param name="extendedParameters">Additional parameters for the call.</param>
        /// <returns>The view.</returns>
        public abstract ECView GetView(
            RepositoryConnection connection,
            IAUISelectionControl selectionControl,
            string[] requiredFields,
            string preferredDisplayType,
            IExtendedParameters extendedParameters
            );
        
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public ViewService()
        {
        }

        /// <summary>
        /// Initializes a new instance based on a list of providers.
        /// </summary>
        /// <param name="providers">A list of <see cref="ViewProvider"/>
        /// objects.</param>
        public ViewService(IList<ViewProvider> providers)
            : base(providers)
        {
        }
    }
}
