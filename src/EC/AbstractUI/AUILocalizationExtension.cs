using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Represents a public internal extension allowing acquisition of
    /// the localized resource strings of the AbstractUI library through
    /// either the AUILocalizationManager class and internal components of
    /// the library or through the RENRALIO.Localization.LocalizationManager class.
    /// </summary>
    /// <see cref="RENRALIO.EC.AbstractUI.AUILocalizationManager"/>
    public abstract class AUILocalizationExtension
    {
    // Constructors
        /// <summary>
        ///Only derived types instantiate. 
        /// </summary>
        protected
        AUILocalizationExtension()
        {
        }

    // Member Methods
        /// <summary>
        /// Must be implemented by derived types as they filter the provided key
        /// and provide the specified localized string value.
        /// </summary>
        /// <param name="key">the key of the desired localized string value.</param>
        /// <param name="extendedParameters">a collection of extended parameters.</param>
        /// <returns>
        /// a valid localized string value or if the derived type doesn't
        /// contain the required resource return a null value.
        /// </returns>
        public abstract string GetString(string key, IExtendedParameters extendedParameters);
        
        /// <summary>
        /// Gets the priority of the extension. The priority is used by the AUILocalizationManager when there are
        /// more than one implementation of the AUILocalizationExtension type. If several implementations are avaialble
        /// the implementation with the larges priority will be used first, the implementation with the second largest
        /// priority second, etc. A GetString implementation must return a string value other than null if the implementation
        /// is able to identify the key.
        /// </summary>
        public virtual int Priority
        {
        	// Default priority; an override that returns more than 1000 is asked first.
        	get { return 1000; }
        }
    }	// End of AUILocalizationExtension
}	// End of namespace
