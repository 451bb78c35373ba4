using System.Collections.ObjectModel;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// A list of instances, with whether they carry 2D and 3D data.
    /// </summary>
    public class CCLInstanceList : Collection<ICCLInstance>
    {
        private bool m_has2DData;
        private bool m_has3DData;

        /// <summary>
        /// Gets or sets whether the instances carry 2D data.
        /// </summary>
        public bool Has2DData
        {
            get { return m_has2DData; }
            set { m_has2DData = value; }
        }

        /// <summary>
        /// Gets or sets whether the instances carry 3D data.
        /// </summary>
        public bool Has3DData
        {
            get { return m_has3DData; }
            set { m_has3DData = value; }
        }
    }
}
