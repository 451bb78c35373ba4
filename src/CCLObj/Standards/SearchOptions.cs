using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Standards
{
    /// <summary>
    /// The standard custom attribute telling how a class is searched.
    /// </summary>
    public class SearchOptions
    {
        /// <summary>
        /// The property of the attribute telling whether searches include derived classes.
        /// </summary>
        internal const string SEARCHPOLYMORPHICALLY = "SearchPolymorphically";

        private readonly ICCLInstance m_customAttribute;

        /// <summary>
        /// Wraps the custom attribute instance.
        /// </summary>
        internal SearchOptions(ICCLInstance customAttribute)
        {
            m_customAttribute = customAttribute;
        }

        /// <summary>
        /// Whether a search for the class also finds instances of the classes derived from it;
        /// false when the attribute leaves it unset.
        /// </summary>
        public bool SearchPolymorphically
        {
            get { return StandardClassesHelper.GetBool(m_customAttribute, SEARCHPOLYMORPHICALLY, false); }
        }
    }
}
