namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// Records which supplemental schemas were applied to a supplemented schema.
    /// </summary>
    public class SupplementalInformation
    {
        private readonly string[] m_supplementalCCLNames;

        /// <summary>
        /// Creates the record for the full names of the supplemental schemas applied.
        /// </summary>
        public SupplementalInformation(string[] supplementalCCLNames)
        {
            m_supplementalCCLNames = supplementalCCLNames;
        }

        /// <summary>
        /// The full names of the supplemental schemas applied.
        /// </summary>
        public string[] SupplementalCCLNames
        {
            get { return m_supplementalCCLNames; }
        }
    }
}
