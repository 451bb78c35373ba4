using System;
using System.Drawing;
using System.Resources;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Collections;

namespace RENRALIO.EC.Presentation.Image
{
    /// <summary>
    /// Default ImageService Provider
    /// </summary>
    public class DefaultImageProvider : ImageProvider
    {
        internal const string PLUGIN_ID = "DefaultImageProvider";
        internal const string PLUGIN_DISPLAY_NAME = "Default Image Provider";

        /// <summary>
        /// Lazily created without locking; concurrent first calls may build more than one instance,
        /// the last assignment wins.
        /// </summary>
        internal static DefaultImageProvider s_defaultImageProviderInstance;
        /// <summary>
        /// Returns an instance of DefaultImageProvider
        /// </summary>
        /// <returns></returns>
        public static DefaultImageProvider GetInstance()
        {
            if (null == s_defaultImageProviderInstance)
            {
                s_defaultImageProviderInstance = new DefaultImageProvider();
            }

            return s_defaultImageProviderInstance;
        }

        #region ImageService Overrides        
        /// <summary>
        /// Gets image based on key
        /// </summary>
        /// <param name="imageKey"></param>
        /// <param name="extendedParameters"></param>
        /// <returns></returns>
        public override ECImage GetImage(RepositoryConnection connection, ImageKey imageKey, IExtendedParameters extendedParameters)
        {
            // Each known type maps to one embedded resource name, also used as the suggested file
            // name.
            string embeddedResName = string.Empty;

            // Get Image name based on imageKey
            switch (imageKey.Type)
            {
                case "CCFWorkImage":
                    embeddedResName = "DefaultSchemaImage";
                    break;

                case "CCLanImage":
                    embeddedResName = "DefaultClassImage";
                    break;

                case "CCLRelationshipClassImage":
                    // The resource name is spelled as stored in the resource file; it must match
                    // exactly or lookup returns null.
                    embeddedResName = "DefaultRelatinoshipClassImage";
                    break;

                case "CCLInstanceImage":
                    embeddedResName = "DefaultInstanceImage";
                    break;

                case "ECPropertyImage":
                    embeddedResName = "DefaultPropertyImage";
                    break;

                case "ECRepositoryImage":
                    embeddedResName = "DefaultRepositoryImage";
                    break;

                case "SearchResultsImage":
                    embeddedResName = "SearchResultsImage";
                    break;

                default:
                    // Unrecognised types give null so other providers can answer.
                    return null;
            }

            ECImage imageToReturn = null;
            Bitmap bitmap = GetEmbeddedImage(embeddedResName, imageKey.Size);
            if (null != bitmap)
            {
                imageToReturn = new ECImage();
                imageToReturn.Image = bitmap;
                // IsDefault marks a built-in fallback picture rather than one found for the
                // specific item.
                imageToReturn.IsDefault = true;
                imageToReturn.SuggestedFileName = embeddedResName;
            }

            return imageToReturn;
        }

        public override ImageKey GetKeyFromClass(RepositoryConnection connection, ICCLan ccLan, Size size, IExtendedParameters extendedParameters)
        {
            // Always the class image type with an empty ID, at the size asked for; the empty ID makes
            // ToString return null for this key.
            return new ImageKey("CCLanImage", string.Empty, size);
        }

        public override ECPluginIdentifier GetECPluginIdentifier(ECSession session)
        {
            // Provider identity reported to the plugin system, with version numbers 3 and 0.
            return new ECPluginIdentifier(PLUGIN_ID, PLUGIN_DISPLAY_NAME, 3, 0);
        }

        private static Bitmap GetEmbeddedImage(string imageName, Size size)
        {
            // Uses the cached ResourceManager of DefaultImagesResource.
            ResourceManager rm = DefaultImagesResource.ResourceManager;
            Bitmap bitmap = rm.GetObject(imageName) as Bitmap;
            // Returns a copy scaled to the requested size; the resource bitmap itself is not
            // handed out.
            if (null != bitmap) { return new Bitmap(bitmap, size); }

            return bitmap;
        }
        #endregion

    }

    /// <summary>
    /// DefaultImagesResource to hold default images
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DefaultImagesResource
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DefaultImagesResource()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // Created lazily and kept; the reference check means a race only builds a
                    // spare manager.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RENRALIO.EC.Presentation.ecimage.DefaultImagesResource", typeof(DefaultImagesResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                // Null means lookups use the thread's current UI culture.
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap DefaultClassImage
        {
            get
            {
                object obj = ResourceManager.GetObject("DefaultClassImage", resourceCulture);
                // The cast throws if the resource exists but is not a Bitmap; a missing resource
                // yields null.
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap DefaultInstanceImage
        {
            get
            {
                object obj = ResourceManager.GetObject("DefaultInstanceImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap DefaultPropertyImage
        {
            get
            {
                object obj = ResourceManager.GetObject("DefaultPropertyImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap DefaultRelatinoshipClassImage
        {
            get
            {
                object obj = ResourceManager.GetObject("DefaultRelatinoshipClassImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap DefaultRepositoryImage
        {
            get
            {
                object obj = ResourceManager.GetObject("DefaultRepositoryImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap DefaultSchemaImage
        {
            get
            {
                object obj = ResourceManager.GetObject("DefaultSchemaImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
