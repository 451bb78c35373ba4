using System.Reflection;
using System.Resources;

namespace RENRALIO.ECSystem
{
    /// <summary>
    /// The localized strings of the ECSystem code.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Created once when the class is first used.
        /// </summary>
        private static ResourceManager s_localizedStrings = new ResourceManager("LocalizedStrings", Assembly.GetExecutingAssembly());

        internal static ResourceManager LocalizedStrings
        {
            get { return s_localizedStrings; }
        }
    }
}
