namespace RENRALIO.EC.AbstractUI
{
    using System.Reflection;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal static class Resources {
        
        private static global::System.Resources.ResourceManager s_localizedStrings
                    = new global::System.Resources.ResourceManager("LocalizedStrings", Assembly.GetExecutingAssembly());

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager LocalizedStrings {
            get {
                return s_localizedStrings;
            }
        }
    }
}
