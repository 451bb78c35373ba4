using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Standards
{
    /// <summary>
    /// The standard custom attribute giving a class its priority among the classes shown beside
    /// it; a higher priority comes first.
    /// </summary>
    public class ClassPriority
    {
        /// <summary>
        /// The property of the attribute holding the priority.
        /// </summary>
        internal const string PRIORITY = "Priority";

        private readonly ICCLInstance m_customAttribute;

        /// <summary>
        /// Wraps the custom attribute instance.
        /// </summary>
        internal ClassPriority(ICCLInstance customAttribute)
        {
            m_customAttribute = customAttribute;
        }

        /// <summary>
        /// The priority of the class; 0 when the attribute leaves it unset.
        /// </summary>
        public int Priority
        {
            get { return StandardClassesHelper.GetInt(m_customAttribute, PRIORITY, 0); }
        }
    }
}
