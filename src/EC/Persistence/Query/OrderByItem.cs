using System.Runtime.Serialization;
using System.Globalization;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Serialization;
using RENRALIO.Collections;

namespace RENRALIO.EC.Persistence.Query
{
    /// <summary>
    /// Stores the property being sorted and the direction. 
    /// </summary>
    [DataContract]
    public class OrderByItem
    {
        /// <summary>
        /// Create a new OrderByItem object for the specified relative property accessor, and default sort direction (ascending).
        /// </summary>
        /// <param name="propertyAccessor"></param>
        public OrderByItem(string propertyAccessor)
        {
            PropertyAccessor = propertyAccessor;
            SortAscending = true;
        }

        /// <summary>
        /// Create a new OrderByItem object.
        /// </summary>
        /// <param name="propertyAccessor"></param>
        /// <param name="ascending"></param>
        public OrderByItem(string propertyAccessor, bool ascending)
        {
            PropertyAccessor = propertyAccessor;
            SortAscending = ascending;
        }

        /// <summary>
        /// The property to sort on.
        /// </summary>
        [DataMember]
        public string PropertyAccessor;

        /// <summary>
        /// The direction to sort (true = ascending, false = descending).
        /// </summary>
        [DataMember]
        public bool SortAscending;

        /// <summary>
        /// Not set by either constructor, so it defaults to false; XML reading sets it only when
        /// the attribute is present.
        /// </summary>
        private bool m_sortByDisplayString;
        /// <summary>
        /// Determines whether the sort function should sort on the display strings of the matching values itself, rather than the
        /// the actual value.
        /// </summary>
        [DataMember]
        public bool SortByDisplayString
        {
            get
            {
                return m_sortByDisplayString;
            }
            set
            {
                m_sortByDisplayString = value;
            }
        }

        /// <summary>
        /// Returns a printable version of the item.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The invariant culture keeps the output the same on every machine, for example "Name
            // ASC".
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", PropertyAccessor, (SortAscending) ? "ASC" : "DESC");
        }

        /// <summary>
        /// XML element name for this object.
        /// </summary>
        internal static string XmlElementName = "OrderByItem";
        internal static string XmlAttributeAccessor = "Property";
        internal static string XmlAttributeDirection = "SortAscending";
        internal static string XmlAttributeSortByDisplayString = "SortByDisplayString";

        /// <summary>
        /// Return this item as an ECSql string.
        /// </summary>
        /// <returns></returns>
        public string ToECSqlString()
        {
            // The accessor is wrapped in square brackets so the ECSql clause reads it as one
            // identifier, for example "[Name] DESC".
            return string.Format(CultureInfo.InvariantCulture, "[{0}] {1}", PropertyAccessor, (SortAscending) ? "ASC" : "DESC");
        }
    }
}
