/*
 * Exposes one shared ResourceManager for the LocalizedStrings resources of the executing assembly,
 * created once when the type is initialized.
 */
using System.Resources;

namespace RENRALIO.EC.Persistence {
    internal class Resources {
        static ResourceManager s_localizedStrings = new ResourceManager("LocalizedStrings", System.Reflection.Assembly.GetExecutingAssembly());
        public static ResourceManager LocalizedStrings {
            get {
                return s_localizedStrings;
            }
        }
    }
}
