using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Presentation.View;
using RENRALIO.ECSystem;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.Plugin
{
    /// <summary>
    /// Provides ECView layouts to the framework via a producer-consumer design
    /// pattern.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Groups and Individual Group-element pairs store specific information about
    /// the view model. The individual group-element pairs can have overridden
    /// properties so that the actual property can be inherited or over-ridden by
    /// updating the boolean for that property so that it may be overridden by
    /// the entry designated at the group to element pair level.
    /// <example>
    /// This is an example of how the input is structured XML.
    /// <para>
    /// <code language="XML">
    /// <![CDATA[
    /// <?xml version="1.0" encoding="utf-8" ?>
    /// <View name="Commercial" type="RENRALIO.Type.Default.View" description="default commercial preferred 
    /// 		view" label="Commercial View" id="{721e7f7a-e9e1-482a-b07c-9f8dd5fe578e:v:1}">
    /// 	<DisplayOptions wrapText="true" autoRowHeight="true" showGridLines="true"/>
    /// 	<ViewGroup memberType="RENRALIO.Type.Default.Image" label="Image" dataType="ECImage"/>
    /// 	<ViewGroup memberType="RENRALIO.Type.Default.Category" label="Category Code">
    /// 		<ViewElement memberProperty="RENRALIO.Property.EC.Category.CatalogCode" required="true">
    /// 			<PresentationOptions editable="true" ></PresentationOptions>
    /// 		</ViewElement>
    /// 	</ViewGroup>
    /// </View>
    /// ]]>
    /// </code>
    /// </para>
    /// </example>
    /// The sole required data from this input is the name of the layout to
    /// present, if there are not data that is required for the
    /// presentation of the data that should only be returned if it is
    /// presented. The name should be the <see cref="ECView.ClassName"/>.
    /// If conversely the name of the layout is present but not a
    /// valid/supported layout the method will always return the valid
    /// <see cref="ECView"/> that it does know about. There is no reason for
    /// the method to throw an exception. There may be an error log but
    /// should always return something to aid with troubleshooting
    /// (or if the repository is uninitialized).
    /// </para>
    /// </remarks>
    /// <seealso cref="ViewServicePolicy" />
    /// <seealso cref="ECView"/>
    public abstract class ViewProvider : ECProvider<ViewServicePolicy>
    {
        /// <summary>
        /// Populates the attributes in <paramref name="ecView"/> per the
        /// <paramref name="requiredFields"/> through 
        /// <see cref="ECView.SetBaseViewAttributes"/>.  
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="ecView">An <see cref="ECView"/> of interest.</param>
        /// <param name="selectionControl">
        /// Contains information about what <see cref="AUIDisplayItem"/>s, 
        /// i.e., <see cref="AUINode"/>s or <see cref="AUIMultiField"/>s, are 
        /// currently selected. This can be used to enable/disable particular commands. 
        /// </param>
        /// <param name="requiredFields">
        /// Array of ObjectPropertyNames referring to <see cref="ECProperty"/>s 
        /// (local names for OR-model and fully qualified names for everything else).
        /// This may be <see langword="null"/>, in that case the method should 
        /// just return all the fields in the specified <see cref="ECGroup"/>. 
        /// </param>
        /// <param name="preferredDisplayType">
        /// Alternative display type to use for <see cref="AUIView"/> 
        /// instead of the type specified in the view's graphManifest. May be
        /// <see langword="null"/>, in that case use the type specified in the
        /// manifest.
        /// </param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <seealso cref="ECView.SetBaseViewAttributes"/>
        /// <seealso cref="IECPresentationProviderVisitor.VisitViewProvider"/>
        /// <seealso cref="ECProperty"/>
        /// <seealso cref="ECView"/>
        /// <seealso cref="ECGroup"/>
        /// <seealso cref="ViewServicePolicy"/>
        public abstract void GetView(RepositoryConnection connection, ECView ecView, IAUISelectionControl selectionControl,
            string[] requiredFields, string preferredDisplayType, IExtendedParameters extendedParameters);

        /// <summary>
        /// Extension point for the visitor pattern.
        /// </summary>
        /// <param name="visitor">The <see cref="IECProviderVisitor"/> we are
        /// accepting.</param>
        public override void AcceptVisitor(IECProviderVisitor visitor)
        {
            // A null visitor is rejected before the type test, because the test alone would send
            // null to the base implementation.
            ArgumentChecker.ThrowIfNull(visitor, "visitor");
            // Presentation visitors get the view callback; any other visitor falls through to the
            // base class.
            if (visitor is IECPresentationProviderVisitor)
            {
                (visitor as IECPresentationProviderVisitor).VisitViewProvider(this);
            }
            else
            {
                base.AcceptVisitor(visitor);
            }
        }
    }
}
