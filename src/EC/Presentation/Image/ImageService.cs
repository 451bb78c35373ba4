using System.Collections.Generic;
using System.Drawing;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem;
using RENRALIO.CCLObj.Schema;
using RENRALIO.ECSystem.Repository;
using RENRALIO.EC.AbstractUI;
using RENRALIO.Collections;

namespace RENRALIO.EC.Presentation.Image
    {
    /// <summary>
    /// Image Service that asks plug-ins to return required images
    /// </summary>
    public abstract class ImageService : ECService<ImageServicePolicy, ImageProvider>
        {
        /// <summary>
        /// Parameters that allows to by-pass cache in the image service.
        /// </summary>
        public const string BYPASS_IMAGE_CACHING = "BypassImageCaching";

        /// <summary>
        /// Constructor that is used to instantiate ImageService object. It needs both the policy
        /// and list of providers on which the actions needs to be performed
        /// </summary>
        public ImageService() : base ()
        {}
        /// <summary>
        /// Constructor that is used to instantiate ImageService object. It needs both the policy
        /// and list of providers on which the actions needs to be performed
        /// </summary>
        public ImageService(IList< ImageProvider > providers) : base(providers)
        {}

        /// <summary>
        /// Gets an overlay image for the specified item.  An image is created by the service to overlay other images,
        /// primarily classification images.  The image is suitable for overlaying other images in an AUIDisplayItem, and
        /// will be placed as such.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="item"></param>
        /// <param name="extendedParameters"></param>
        /// <returns></returns>
        public virtual ECImage GetOverlayImage(RepositoryConnection connection, AUIDisplayItem item, IExtendedParameters extendedParameters)
            {
            //no overlay associated with this type of item
            return null; 
            }

        #region Abstract Methods
        /// <summary>
        /// Gets Image based on name and extension  This method will exercise the policy
        /// </summary>
        /// <param name="imageName"></param>
        /// <returns></returns>
        public abstract ECImage GetImage(RepositoryConnection connection, ImageKey imageKey);

        /// <summary>
        /// Gets Image based on name and extension and return specfied image
        /// </summary>
        /// <param name="imageName"></param>
        /// <returns></returns>
        public abstract ECImage GetImage(RepositoryConnection connection, ImageKey imageKey,
            IExtendedParameters extendedParameters);

        /// <summary>
        /// Gets image key based on class
        /// </summary>
        /// <param name="ccLan"></param>
        /// <returns></returns>
        public abstract ImageKey GetKeyFromClass(RepositoryConnection connection,
            ICCLan ccLan, Size size, IExtendedParameters extendedParameters);
        #endregion
        }
    }
