using System.Text;
using System.Drawing;
using System.Resources;


/// <summary>
/// Resources the classes
/// </summary>
namespace RENRALIO.EC.Presentation
{
    internal class Resources
    {
        // Initialize resources
        private static System.Resources.ResourceManager s_localizedStrings = new ResourceManager("RENRALIO.EC.Presentation.ecimage.DefaultImagesResource",
            typeof(Resources).Assembly);

        private static System.Resources.ResourceManager s_objects = new ResourceManager("RENRALIO.EC.Presentation.ecimage.DefaultImagesResource",
            typeof(Resources).Assembly);

        /// <summary>
        /// Accessor helper functions for getting the localized strings.
        /// </summary>
        public static ResourceManager LocalizedStrings
        {
            get { return s_localizedStrings; }
        }

        /// <summary>
        /// Helper functions for getting the localized objects.
        /// </summary>
        public static ResourceManager Objects
        {
            get { return s_objects; }
        }

        /// <summary>
        /// GetSmallClassImage
        /// </summary>
        /// <returns>Image</returns>
        public static System.Drawing.Image SmallClassImage
        {
            get
            {
                System.Reflection.Assembly thisExe;
                thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                // The result is not used by the return below.
                string[] strings = thisExe.GetManifestResourceNames();
                // The strings and the images share one resource, embedded under the base name
                // both managers ask for.
                string tester = LocalizedStrings.GetString("test");
                // The cast to Bitmap throws if the resource holds another type, and a missing name
                // gives null.
                return (Bitmap)RENRALIO.EC.Presentation.Resources.Objects.GetObject("DefaultClassSmall");
            }
        }

        /// <summary>
        /// GetLargeClassImage
        /// </summary>
        /// <returns>Image</returns>
        public static System.Drawing.Image LargeClassImage
        {
            get { return (Bitmap)RENRALIO.EC.Presentation.Resources.Objects.GetObject("DefaultClassLarge"); }
        }
    }
}
