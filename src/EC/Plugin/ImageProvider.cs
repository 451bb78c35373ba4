using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Presentation.Image;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.EC.Presentation.Content;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Plugin
{
    /// <summary>
    /// Provides images from an arbitrary data store to the Products.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Product that rely on image data from the data storage should use the provider
    /// class to get this data.
    /// </para>
    /// </remarks>
    /// <seealso cref="ImageServicePolicy" />
    public abstract class ImageProvider : ECProvider<ImageServicePolicy>
    {
        /// <summary>
        /// Returns an <see cref="ECImage"/> from the provider as specified by the
        /// <paramref name="imageKey"/>.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="imageKey">
        /// <para>
        /// The <see cref="ImageKey"/> passed to the provider from the service
        /// for which an <see cref="ECImage"/> should be returned; this
        /// <see cref="ImageKey"/> is usually obtained by passing the appropriate
        /// node, content and/or tree type information to the <see cref="ImageProvider"/>
        /// using the <see cref="GetKeyFromClass"/> method and adding size
        /// information. For more information on the <see cref="ImageKey"/> see
        /// <see cref="ImageKey"/>.
        /// </para>
        /// </param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// A new <see cref="ECImage"/> created by the provider using the
        /// information in the <paramref name="imageKey"/> primarily and
        /// <see cref="AUIDisplayItem.Id"/> when needed for a specific
        /// <see cref="AUIDisplayItem"/> and add basic image raquirements required
        /// by concrete service implementations e.g. <see cref="ENImage"/>.
        /// </returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitImageProvider"/>
        /// <seealso cref="ECImage"/>
        public abstract ECImage GetImage(RepositoryConnection connection, ImageKey imageKey, IExtendedParameters extendedParameters);

        /// <summary>
        /// Gets the <see cref="ImageKey"/> from the <see cref="ECGroup"/> or when is <see langword="null"/> from the respective 
        /// <see cref="ECClass"/>. The size requirements for the <see cref="ImageKey"/> are determined from the passed in <paramref name="size"/> .
        /// <list type="bullet">
        /// <listheader>
        /// <description>
        /// The <paramref name="size"/> is used for images assigned to <see cref="ECInstance"/>s elements only when the element
        /// is visible in the classification (e.g. the image is in the List or Thumbnal Views).
        /// </description>
        /// </listheader>
        /// </list>
        /// </summary>
        /// <remarks>
        /// <para>
        /// Case 1 - Summary View
        /// <list type="number">
        /// <listheader>
        ///     <description>
        ///     The image key contains the shared image property.
        ///     </description>
        /// </listheader>
        /// <item>
        /// <description>
        /// The actual <see cref="ECElement"/>'s <see cref="Size"/> is taken as the size that is used to return the image for the
        /// corresponding <see cref="ECElement"/>.
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// The <see cref="ECElement"/>'s image size is persisted in the <see cref="ECElement"/>'s <see cref="IImageContainer.Image">Image</see> property.
        /// </description>
        /// </item>
        /// </list>
        /// </para>
        /// <para>
        /// Case 2 - List View or Gallery View
        /// <list type="number">
        /// <listheader>
        /// <description>
        /// <para>
        /// The image key contains the shared image property.
        /// </para>
        /// <para>
        /// The returned <see cref="ImageKey"/> contains the value of <see cref="ImageKey.SharedTypeImageProperty"/> as the name of the persistence
        /// property which holds image property value for the <see cref="ECElement"/> 
        /// whose image is shared between the related <see cref="ECElement"/> instances.
        /// </para>
        /// </description>
        /// </listheader>
        /// <item>
        /// <description>
        /// The actual <paramref name="size"/> parameter is taken as the initial size that is used to return the image for the
        /// corresponding <see cref="AUIDisplayItem"/>.
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <para>
        /// The underlying <paramref name="field"/>'s CCLResourceContainerImage is updated, if the given <paramref name="size"/>
        /// differs from the CCLResourceContainerImage's Size. The Image will then be retried from the data storage corresponding to the
        /// new size in subsequent request.
        /// </para>
        /// <para>
        /// Its the client's responsibility to ensure that all referenced <see cref="ECField"/>s are updated with the new size
        /// before they are viewed. For example, the <see cref="ECView"/> may initially be configured to have size 64x64 for the <see cref="ECField"/>
        /// representing the images. But when the user switches to <see cref="ECView"/> in which size of the <see
        /// cref="ECField"/>s representing the images is set to 96x96, then all referenced <see cref="ECField"/>s should be configured
        /// to have the new size 96x96.
        /// </para>
        /// </description>
        /// </item>
        /// </list>
        /// </para>
        /// <para>
        /// Case 3 - The <see cref="ECElement"/> states, that its image is unique (no nodeImageCount="1" on the node instance).
        /// <list type="number">
        /// <listheader>
        /// <description>
        /// <para>
        /// The image key contains a non-shared image property.
        /// </para>
        /// </description>
        /// </listheader>
        /// <item>
        /// <description>
        /// The actual <see cref="ECElement"/>'s <see cref="Size"/> is taken as the size that is used to return the image for the
        /// corresponding <see cref="ECElement"/>.
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// The <see cref="ECElement"/>'s image size is persisted in the <see cref="ECElement"/>'s <see cref="IImageContainer.Image">Image</see> property.
        /// </description>
        /// </item>
        /// </list>
        /// </para>
        /// <para>
        /// Case 4 -  <see cref="ECElement"/> states that, its image, which is persisted in a non-shared image property, is unique
        /// but it is used in conjunction with the big node image property only in gallery view or list view.
        /// For more Details, Please refer the user manual.
        /// <list type="number">
        /// <listheader>
        /// <description>
        /// <para>
        /// The image key contains the property <see cref="ENUMLabelInfo.Const_ONUseNodeImage"/> as the value of <see
        /// cref="RENRALIO.EC.Presentation.Image.ImageKey.DedicatedTypeImageProperty"/>.
        /// </para>
        /// <para>
        /// The value can only be true for the corresponding non-shared image property (for example
        /// RENRALIO.Property.ECClassImage) whose assigned value is in use with some other nodes.
        /// </para>
        /// </description>
        /// </listheader>
        /// <item>
        /// <description>
        /// The actual <see cref="AUINode"/>'s <see cref="Size"/> is taken as the size that is used to return the image for the
        /// corresponding <see cref="AUINode"/>.
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// The <see cref="AUINode"/>'s image size is persisted in the <see cref="ECElement"/>'s <see cref="IImageContainer.Image">Image</see> property.
        /// </description>
        /// </item>
        /// </list>
        /// </para>
        /// </remarks>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="ccLan">
        /// The <see cref="ICCLan"/> (i.e., the <see cref="ECGroup"/> or <see cref="ECClass"/>)
        /// for which the <see cref="ImageKey"/> should be obtained.
        /// </param>
        /// <param name="size">
        /// <c>Size</c> representing the image size to be supplied. This is useful for 
        /// mockups and virtual images that are not retrieved from the data storages 
        /// i.e., those who are just scaled at runtime by the client.
        /// </param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// An imageKey from the <see cref="ECElement"/> and respective size requirements
        /// or a new <see cref="ImageKey"/> from the <see cref="ECClass"/> and respective size requirements.
        /// </returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitImageProvider"/>
        /// <seealso cref="ImageKey"/>
        public abstract ImageKey GetKeyFromClass(RepositoryConnection connection, ICCLan ccLan, System.Drawing.Size size, IExtendedParameters extendedParameters);

        /// <summary>
        /// Gets an overlay image for a particular <see cref="AUIDisplayItem"/>.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Analyzes the input, specifically for the mandatory
        /// <see cref="IECProviderVisitor"/> instance and inspects the collection of
        /// <see cref="StatusFunctionFlag"/> instances returned by the <see
        /// cref="IECProviderVisitor"/>.  The list may be empty if the specified
        /// <see cref="AUIDisplayItem"/> "doesn't have status [to be changed]" by the
        /// given <see cref="IECProviderVisitor"/> instance(s) or the methods are not
        /// appropriate for that visitor instance.
        /// </para>
        /// <para>
        /// If there is more than one status returned for the current
        /// <see cref="AUIDisplayItem"/>, then generate one overlay for each item in
        /// the list.
        /// </para>
        /// <para>
        /// Note: For more information on the <see cref="IECProviderVisitor"/>, see
        /// the Legion Visitor Pattern.
        /// </para>
        /// </remarks>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="item">
        /// <see cref="AUIDisplayItem"/> to request overlay from.
        /// </param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// An <see cref="ECImage"/> overlay if one returns by the <see
        /// cref="IECProviderVisitor"/> instance, otherwise returns <see
        /// langword="null"/>.
        /// </returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitImageProvider"/>
        /// <seealso cref="ECImage"/>
        /// <seealso cref="StatusFunctionFlag"/>
        /// <seealso href="LegionVisitorPattern.html">Legion Visitor Pattern</seealso>
        public virtual ECImage GetOverlayImage(RepositoryConnection connection, AUIDisplayItem item, IExtendedParameters extendedParameters)
        {
            // By default no overlay is produced; callers must treat null as "no overlay" rather
            // than as an error.
            return null;
        }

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
            // Presentation visitors get the image callback; any other visitor falls through to the
            // base class.
            if (visitor is IECPresentationProviderVisitor)
            {
                (visitor as IECPresentationProviderVisitor).VisitImageProvider(this);
            }
            else
            {
                base.AcceptVisitor(visitor);
            }
        }
    }
}
