using System;
using System.Collections.Generic;
using System.Drawing;
using System.ServiceModel;

using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Configuration;
using RENRALIO.ECSystem.Logging;

using RENRALIO.Logging;
using RENRALIO.Collections;
using RENRALIO.Exceptions;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Plugin;

namespace RENRALIO.EC.Presentation.Image
{
    //-----------------------------------------------------------------------------
    // ImageServiceInProcess - defines the implementation for our Image Service 
    // which will run within the EC Session AppDomain
    // 
    //-----------------------------------------------------------------------------
    [ECExtension]
    [ServiceBehavior ( InstanceContextMode = InstanceContextMode.Single,
                       ConcurrencyMode     = ConcurrencyMode.Multiple)]
    [ErrorHandlerBehavior]
    [ChannelInitializerBehavior]
    [LocalizationBehavior]
    public class ImageServiceInProcess : ImageService, IImageServiceContract
    {
        //
        // Constant definitions
        //
        private const string IMAGEKEY_MONIKER = "ImageService://DefaultClassImage";

        //
        // Class variables
        //
        private static           ILogger    s_logger      = LoggerManager.CreateLogger("RENRALIO.EC.Presentation.Image.ImageServiceInProcess");

        private static           ImageKey   IMAGEKEYSMALLICON = new ImageKey(IMAGEKEY_MONIKER, new Size(16, 16));
        private static           ImageKey   IMAGEKEYLARGEICON = new ImageKey(IMAGEKEY_MONIKER, new Size(32, 32));

        private static           ECImage    ECIMAGESMALLICON = new ECImage(IMAGEKEYSMALLICON, Resources.SmallClassImage);
        private static           ECImage    ECIMAGELARGEICON = new ECImage(IMAGEKEYLARGEICON, Resources.LargeClassImage);

        //
        // Class methods
        //

        //
        // CLASS CONSTRUCTOR
        //
        //=======================================================
        // ImageServiceInProcess() - default constructor
        //=======================================================
        /// <summary>
        /// Constructor for creating system configured in-process instance of ImageService.
        /// </summary>
        public ImageServiceInProcess()
        {
        }

        //
        // CLASS CONSTRUCTOR
        //
        //=======================================================
        // ImageServiceInProcess()
        //=======================================================
        /// <summary>Constructor for creating private in-process instance of ImageService.</summary>
        /// <param name="providers">Collection of service providers.</param>
        public ImageServiceInProcess(IList<ImageProvider> providers)
            : base(providers)
        {
        }

        //
        // Interface IImageServiceContract
        //
        //=======================================================
        // DefaultPolicy() - 
        //=======================================================
        /// <summary><para>Returns the default policies for this service</para></summary>
        public override sealed ImageServicePolicy DefaultPolicy
        {
            get
            {
                return ImageServicePolicy.DefaultPolicy;
            }
        }

        //====================================================================
        // GetImage - first overload 
        //====================================================================
        /// <summary><para>
        /// Retrieves an image for a given image key.
        /// If an image was found, an ECImage is returned. Otherwise returns null.
        /// </para></summary>
        /// <remarks><para>
        /// GetImage handles all image keys, regardless 
        /// of whether it is for an overlay or for a class.
        /// </para></remarks>
        /// <param name="connection">Connection to repository.</param>
        /// <param name="imageKey">Image key.</param>
        /// <returns>Instance of ECImage().</returns>
        public override sealed ECImage GetImage(RepositoryConnection connection, ImageKey imageKey)
        {
            return GetImage(connection, imageKey, null);
        }

        //====================================================================
        // GetImage - second overload
        //====================================================================
        /// <summary><para>
        /// Retrieves an image for a given image key.
        /// If an image was found, an ECImage is returned. Otherwise returns null.
        /// A set of ImageProvider class objects are searched to find one that is
        /// capable of resolving the image key into an actual image.
        /// </para></summary>
        /// <remarks><para>
        /// GetImage handles all image keys, regardless 
        /// of whether it is for an overlay or for a class
        /// </para></remarks>
        /// <param name="connection">Connection to repository.</param>
        /// <param name="imageKey">Image key.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>Instance of ECImage().</returns>
        public override sealed ECImage GetImage(
            RepositoryConnection connection,
            ImageKey imageKey,
            IExtendedParameters extendedParameters
          )
        {
            // A null key is only logged here, not rejected: the custom providers below are still
            // asked with the null key, and only the default provider and the built-in icons are
            // skipped for it.
            if (imageKey == null)
            {
                s_logger.warning("ImageService.GetImage - Input image key is null.");
            }
            else
            {
                s_logger.debug("ImageService.GetImage Moniker = {0}", 
                    string.IsNullOrEmpty(imageKey.Moniker) ? "null" : imageKey.Moniker);
            }

            // Providers are asked in the order FilterProviderCollection yields them, and the first
            // non-null image wins, so that order decides which provider overrides the others.
            foreach (string providerId
                in FilterProviderCollection(ProviderTypes.Image, extendedParameters))
            {
                ImageProvider provider = GetProviderInstance(providerId);
                // An id that yields no provider instance is skipped, so the lookup goes on with
                // the next id.
                if (provider != null)
                {
                    // A provider that throws is logged and passed over, so one broken provider
                    // cannot stop the others or the default fallback from being tried.
                    try
                    {
                        ECImage ecImage = provider.GetImage(connection, imageKey, extendedParameters);

                        if (ecImage != null)
                        {
                            s_logger.debug("Got custom image from provider with Id '{0}'", providerId);

                            return ecImage;
                        }
                    }
                    catch (Exception ex)
                    {
                        s_logger.warning("ImageService.GetImage() caught exception = {0}", ex.Message);
                        s_logger.warning("    ex.StackTrace    = {0}", ex.StackTrace);
                    }
                }
            }

            // Try the default image provider.
            if (imageKey != null)
            {
                // The default provider is asked only after every custom provider has returned null
                // or thrown; unlike the custom providers it is not wrapped in a try block, so an
                // exception here reaches the caller.
                ECImage defaultImage = 
                    DefaultImageProvider.GetInstance()
                    .GetImage(connection, imageKey, extendedParameters);

                if (defaultImage != null)
                {
                    s_logger.debug("Got image from default image provider.");

                    return defaultImage;
                }

                // See if this is the default for the class.
                if (imageKey.Moniker == IMAGEKEY_MONIKER)
                {
                    s_logger.debug("Got default class image.");

                    // For example, a key of width 20 gets the 16x16 icon and a key of width 24
                    // gets the 32x32 icon.
                    if (!IsLargeImage(imageKey.Size))
                    {
                        return ECIMAGESMALLICON;
                    }
                    else
                    {
                        return ECIMAGELARGEICON;
                    }
                }
            }

            // Reached for a null key, or for a key that no provider resolved and that does not
            // carry the default class moniker.
            s_logger.warning("GetImage was passed an invalid key '{0}',",
                (imageKey == null) ? "null" :
                (string.IsNullOrEmpty(imageKey.ToString()) ? "null" : imageKey.ToString()));

            return null;
        } // GetImage

        //====================================================================
        // GetKeyFromClass - first overload
        //====================================================================
        /// <summary><para>
        /// Given a schema class object, retrieves the image
        /// key. If an image key was found, an ImageKey is returned.
        /// Otherwise returns the default key for the class.
        /// A set of ImageProvider class objects is searched to find one that is
        /// capable of resolving the image key into an actual image.
        /// </para></summary>
        /// <param name="connection">Connection to repository.</param>
        /// <param name="ccLan">Schema class object.</param>
        /// <param name="size">Size.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>Instance of ImageKey().</returns>
        public override sealed ImageKey GetKeyFromClass(
            RepositoryConnection connection,
            ICCLan ccLan,
            Size size,
            IExtendedParameters extendedParameters
          )
        {
            // Unlike GetImage, an exception from a provider is not caught here, so it stops the
            // search and reaches the caller.
            foreach (string providerId
                in FilterProviderCollection(ProviderTypes.Image, extendedParameters))
            {
                ImageProvider provider = GetProviderInstance(providerId);
                if (provider != null)
                {
                    ImageKey imageKey = provider.GetKeyFromClass(connection, ccLan, size, extendedParameters);
                    if (imageKey != null)
                    {
                        return imageKey;
                    }
                }
            }

            // Try default image provider.
            ImageKey defaultImageKey =
                DefaultImageProvider.GetInstance().GetKeyFromClass(
                    connection, ccLan, size, extendedParameters);

            if (defaultImageKey != null)
            {
                return defaultImageKey;
            }

            // No ImageProviders returned a valid value, 
            // so return a default key for the class.
            if (!IsLargeImage(size))
            {
                return IMAGEKEYSMALLICON;
            }
            else
            {
                return IMAGEKEYLARGEICON;
            }
        } // GetKeyFromClass - first overload

        //====================================================================
        // GetKeyFromClass - secondary overload 
        //====================================================================
        /// <summary><para>
        /// Given a schema class object, retrieves the image
        /// key. If an image key was found, an ImageKey is returned.
        /// Otherwise returns the default key for the class.
        /// A set of ImageProvider class objects is searched to find one that is
        /// capable of resolving the image key into an actual image.
        /// </para></summary>
        /// <param name="connection">Connection to repository.</param>
        /// <param name="schemaName">Schema name.</param>
        /// <param name="className">Class name.</param>
        /// <param name="size">Size.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>Instance of ImageKey().</returns>
        public  ImageKey GetKeyFromClass(
            RepositoryConnection connection,
            string schemaName,
            string className,
            Size size,
            IExtendedParameters extendedParameters
           )
        {
            // The class is located by an exact schema name match within the repository's schema
            // context, and the class name is then looked up inside the matching schema.
            object schemaContext =
                PersistenceServiceFactory.GetService().GetSchemaContext(connection);

            ICCLan ccLan =
                RENRALIO.CCLObj.CCLObj.LocateSchema(schemaName, SchemaMatchType.ExactMatch, null, schemaContext)[className];

            // Whatever the lookup gave is passed on unchanged, so the providers may receive the
            // ccLan it produced, and the built-in key is still the result if none of them answers.
            return GetKeyFromClass(connection, ccLan, size, extendedParameters);
        } // GetKeyFromClass(schemaName,className) - publicly exposed

        //====================================================================
        // GetOverlayImage
        //====================================================================
        /// <summary><para>
        /// Retrieves an overlay image for an AUIDisplayItem.
        /// If an overlay image was found, an ECImage is returned.
        /// Otherwise returns null.
        /// A set of ImageProvider class objects are searched to find one 
        /// that is capable of resolving the AUIDisplayItem into an actual image.
        /// </para></summary>
        /// <param name="connection">Connection to repository.</param>
        /// <param name="item">AUIDisplayItem.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>Instance of ECImage.</returns>
        public override sealed ECImage GetOverlayImage(
            RepositoryConnection connection,
            AUIDisplayItem item,
            IExtendedParameters extendedParameters
          )
        {
            // This stays null when no provider answers, and in that case the default provider's
            // result, which may itself be null, is returned.
            ECImage ecImage = null;

            foreach (string providerId
                in FilterProviderCollection(ProviderTypes.Image, extendedParameters))
            {
                ImageProvider provider = GetProviderInstance(providerId);
                if (provider != null)
                {
                    ecImage = provider.GetOverlayImage(connection, item, extendedParameters);
                    if (ecImage != null)
                    {
                        break;
                    }
                }
            }

            if (ecImage != null)
                return ecImage;

            // Try default image provider.
            return DefaultImageProvider.GetInstance()
                .GetOverlayImage(connection, item, extendedParameters);
        } // GetOverlayImage

        //====================================================================
        // IsLargeImage - private method
        //====================================================================
        /// <summary>
        /// Non public method to help determine whether to use a large image image or small image 
        /// </summary>
        /// <param name="size">Size.</param>
        /// <returns>Instance of Boolean.</returns>
        private static bool IsLargeImage(Size size)
        {
            // Only the width is checked, so a 30x16 size counts as large and a 16x30 size counts
            // as small.
            return (size.Width >= 24);
        }
    } // class ImageServiceInProcess : ImageService, IImageServiceContract

    //-----------------------------------------------------------------------------
    // ImageServiceFactory  
    //-----------------------------------------------------------------------------
    public class ImageServiceFactory : ECServiceFactory<ImageService, ImageServicePolicy, ImageProvider>
    {
        //====================================================================
        // ImageServiceFactory - default constructor
        //====================================================================
        /// <summary>
        /// constructor 
        /// </summary>
        private ImageServiceFactory()
        {
        }

        //====================================================================
        // ImageServiceFactory - static constructor
        //====================================================================
        /// <summary>
        /// Static Constructor used to register the implementation with the Service Factory.
        /// </summary>
        static ImageServiceFactory()
        {
            // The second argument is passed as true; this static constructor runs before the first
            // use of ImageServiceFactory, so the implementation is registered before any service
            // is requested through it.
            RegisterServiceImplementation(typeof(ImageServiceInProcess), true);
            RegisterServiceImplementation(typeof(ImageServiceProxy), false);
        }

        // Convenience Factory methods

        //====================================================================
        // GetService - primary method
        //====================================================================
        /// <summary>
        /// Returns the Image Service 
        /// </summary>
        /// <returns> An instance of the Image Service </returns>
        public static ImageService GetService()
        {
            // Returns the service kept by the factory base class; unlike GetPrivateService, it
            // does not build a new instance from a given provider list.
            return ECServiceFactory<ImageService, ImageServicePolicy, ImageProvider>.GetService();
        }

        //====================================================================
        // GetPrivateService - primary method 
        //====================================================================
        /// <summary><para>method to get an image service upon provided of a set of image providers</para>
        ///         <para>for private use (not shared)</para>
        /// </summary>
        /// <param name="providers"> Image providers the private image service should be based on.</param>
        /// <returns>The private service</returns>
        public static ImageService GetPrivateService(IList<ImageProvider> providers)
        {
            // Null is rejected here, before the constructor, so the base class never gets a null
            // provider list.
            if (providers == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("providers"));
            }

            // This instance is built directly rather than taken from the factory, so callers that
            // hold it do not share it with callers of GetService.
            ImageService service = new ImageServiceInProcess(providers);

            // Providers that also handle event hooks are registered with EventHookManager;
            // providers without that interface are used for image lookups only.
            foreach (ImageProvider provider in providers)
            {
                IEventHookHandler hook = provider as IEventHookHandler;
                if (hook != null)
                {
                    // Registration happens once for each call, so passing the same provider to
                    // GetPrivateService twice registers its hook twice.
                    EventHookManager.RegisterEventHook(hook);
                }
            }

            return service;
        }
    } // ImageServiceFactory
} // RENRALIO.EC.Presentation.Image
