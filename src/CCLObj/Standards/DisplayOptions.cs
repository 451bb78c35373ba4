using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Standards
{
    /// <summary>
    /// The standard custom attribute telling whether a class or relationship class is shown to
    /// users.
    /// </summary>
    public class DisplayOptions
    {
        /// <summary>
        /// The property of the attribute telling whether the class is hidden.
        /// </summary>
        internal const string HIDDEN = "Hidden";

        /// <summary>
        /// The property of the attribute telling whether instances related through the class are
        /// hidden.
        /// </summary>
        internal const string HIDERELATED = "HideRelated";

        private readonly ICCLInstance m_customAttribute;

        /// <summary>
        /// Wraps the custom attribute instance.
        /// </summary>
        internal DisplayOptions(ICCLInstance customAttribute)
        {
            m_customAttribute = customAttribute;
        }

        /// <summary>
        /// Whether the class is hidden from users; false when the attribute leaves it unset.
        /// </summary>
        public bool Hidden
        {
            get { return StandardClassesHelper.GetBool(m_customAttribute, HIDDEN, false); }
        }

        /// <summary>
        /// Whether instances of the class are hidden where they appear as related instances;
        /// false when the attribute leaves it unset.
        /// </summary>
        public bool HideRelated
        {
            get { return StandardClassesHelper.GetBool(m_customAttribute, HIDERELATED, false); }
        }
    }
}
