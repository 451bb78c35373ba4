// Stand-in for the maker's RENRALIO.ExtensionDiscovery library: SearchManager (own code, written from its callers).
using System.Collections.Generic;

namespace RENRALIO.ExtensionDiscovery
{
    /// <summary>
    /// Finds the extension assemblies registered with the machine's extension discovery.
    /// </summary>
    public static class SearchManager
    {
        /// <summary>
        /// Gets the paths of the extension assemblies registered for the category and
        /// compatibility. No extension discovery registry exists on this platform, so no
        /// extension is ever registered and the list is always empty; extensions are listed in
        /// the configuration instead.
        /// </summary>
        /// <param name="category">The extension category.</param>
        /// <param name="compatibility">The compatibility version the extensions must declare.</param>
        /// <param name="searchPath">Where else to look; the callers pass null.</param>
        /// <param name="existingOnly">Whether only paths of existing files are returned.</param>
        /// <returns>The paths of the registered extension assemblies.</returns>
        public static IList<string> FindExtensions(string category, string compatibility, string searchPath, bool existingOnly)
        {
            return new List<string>();
        }
    }
}
