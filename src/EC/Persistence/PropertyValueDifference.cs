namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// The change of one property value of an instance: the value's access string and its text
    /// before and after the change (null where the value did not exist).
    /// </summary>
    public class PropertyValueDifference
    {
        private string m_accessString;
        private string m_before;
        private string m_after;

        /// <summary>
        /// Creates an empty difference; the caller fills in the access string and the values.
        /// </summary>
        public PropertyValueDifference()
        {
        }

        /// <summary>
        /// The access string of the changed property value.
        /// </summary>
        public string AccessString
        {
            get { return m_accessString; }
            set { m_accessString = value; }
        }

        /// <summary>
        /// The value as a string before the change, or null if it did not exist.
        /// </summary>
        public string Before
        {
            get { return m_before; }
            set { m_before = value; }
        }

        /// <summary>
        /// The value as a string after the change, or null if it was removed.
        /// </summary>
        public string After
        {
            get { return m_after; }
            set { m_after = value; }
        }
    }
}
