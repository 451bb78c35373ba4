using RENRALIO.Collections;
using RENRALIO.ECSystem.Extensibility;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// The AUILocalizationExtension of this assembly: answers keys from the localized
    /// resource strings of the AbstractUI library, at the default priority.
    /// </summary>
    /// <see cref="RENRALIO.EC.AbstractUI.AUILocalizationManager"/>
    [ECExtension]
    public class AUILibraryLocalizationExtension : AUILocalizationExtension
    {
    // Member Methods
        /// <summary>
        /// Gets the localized string of the key from the AbstractUI library's resource strings.
        /// </summary>
        /// <param name="key">the key of the desired localized string value.</param>
        /// <param name="extendedParameters">a collection of extended parameters.</param>
        /// <returns>the localized string value, or null if the library holds no such key.</returns>
        public override string GetString(string key, IExtendedParameters extendedParameters)
        {
            return Resources.LocalizedStrings.GetString(key);
        }
    }	// End of AUILibraryLocalizationExtension
}	// End of namespace
