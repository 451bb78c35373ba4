using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Standards
{
    /// <summary>
    /// The standard custom attribute giving the image monikers of a schema, class or property.
    /// Each property of the attribute is named after a state, or a combination of sorted states
    /// joined by "_", and holds the moniker of the image for that state; "Default" holds the
    /// moniker used when no state matches.
    /// </summary>
    public class CustomImageSpecification
    {
        /// <summary>The property holding the moniker used when no state matches.</summary>
        internal const string STATE_DEFAULT = "Default";

        /// <summary>The property holding the moniker of the expanded state.</summary>
        internal const string STATE_EXPANDED = "Expanded";

        /// <summary>The property holding the moniker of the collapsed state.</summary>
        internal const string STATE_COLLAPSED = "Collapsed";

        private readonly ICCLInstance m_customAttribute;

        /// <summary>
        /// Wraps the custom attribute instance.
        /// </summary>
        internal CustomImageSpecification(ICCLInstance customAttribute)
        {
            m_customAttribute = customAttribute;
        }

        /// <summary>
        /// Returns the image moniker given for the state, or null when the attribute gives none.
        /// </summary>
        /// <param name="state">A state or a combination of sorted states joined by "_", or "Default".</param>
        public string GetImageMonikerForState(string state)
        {
            if (m_customAttribute.ClassDefinition[state] == null)
            {
                return null;
            }
            return StandardClassesHelper.GetString(m_customAttribute, state);
        }
    }
}
