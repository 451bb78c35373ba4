using System;
using System.Globalization;
using System.Collections;
using System.Runtime.Serialization;
using System.Xml;

using RENRALIO.Collections;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.Serialization;

namespace RENRALIO.EC.Persistence.Query
{
    /// <summary>
    /// Contains the sort criteria for sorting query results on.
    /// </summary>
    [DataContract]
    public class OrderByCriterion : IXmlSerializableWithContext, ICloneable
    {
        [DataMember(Name = "Items")]
        private ArrayList m_items;

        [DataMember(Name = "Position")]
        private int m_position = -1;

        /// <summary>
        /// Create an empty OrderByCriterion object.
        /// </summary>
        public OrderByCriterion()
        {
            m_items = new ArrayList();
        }

        /// <summary>
        /// Create an OrderByCriterion with an array of OrderByItems.
        /// </summary>
        /// <param name="items"></param>
        public OrderByCriterion(OrderByItem[] items)
        {
            m_items = new ArrayList(items);
        }

        /// <summary>
        /// Create an OrderByCriterion with a single item.
        /// </summary>
        /// <param name="propertyAccessor"></param>
        /// <param name="ascending"></param>
        public OrderByCriterion(string propertyAccessor, bool ascending)
        {
            m_items = new ArrayList();
            m_items.Add(new OrderByItem(propertyAccessor, ascending));
        }

        #region Properties and methods

        /// <summary>
        /// The number of OrderByItems in the criterion.
        /// </summary>
        public int Count
        {
            get
            {
                return m_items.Count;
            }
        }

        /// <summary>
        /// Append the specified OrderByItem object to the criterion.
        /// </summary>
        /// <param name="propertyAccessor"></param>
        /// <param name="ascending"></param>
        public void Add(string propertyAccessor, bool ascending)
        {
            m_items.Add(new OrderByItem(propertyAccessor, ascending));
        }

        /// <summary>
        /// Append the specified OrderByItem object to the criterion.
        /// </summary>
        /// <param name="item"></param>
        public void Add(OrderByItem item)
        {
            m_items.Add(item);
        }

        /// <summary>
        /// Remove the specified OrderByItem object from the criterion.
        /// </summary>
        /// <param name="item"></param>
        public void Remove(OrderByItem item)
        {
            int ix = IndexOf(item);
            if (ix < 0)
            {
                return;
            }
            m_items.RemoveAt(ix);

            // The cursor sits on or after the removed slot, so it steps back one to keep pointing
            // at the same item; removing the current item leaves the cursor on the item before it,
            // or at -1 when the first item is removed.
            if (m_position >= ix)
            {
                m_position--;
            }
        }

        /// <summary>
        /// Insert the specified OrderByItem object into the criterion.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="propertyAccessor"></param>
        /// <param name="ascending"></param>
        public void Insert(int index, string propertyAccessor, bool ascending)
        {
            Insert(index, new OrderByItem(propertyAccessor, ascending));
        }

        /// <summary>
        /// Insert the specified OrderByItem object into the criterion.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(int index, OrderByItem item)
        {
            // Unlike Remove, an insert does not shift the cursor, so inserting at or before the
            // current position makes Current return a different item.
            m_items.Insert(index, item);
        }

        /// <summary>
        /// Reset the internal iterator used with MoveNext and Current.
        /// </summary>
        public void Reset()
        {
            m_position = -1;
        }

        /// <summary>
        /// Moves the pointer to the next OrderByItem in the criterion.
        /// </summary>
        /// <returns>Indication of whether the next item exists.</returns>
        public bool MoveNext()
        {
            // The cursor stops on the last item rather than moving past it, so repeated calls at
            // the end keep returning false and Current stays valid.
            if (m_position < (m_items.Count - 1))
            {
                m_position++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the current OrderByItem.
        /// </summary>
        public OrderByItem Current
        {
            get
            {
                // Before the first MoveNext, or after Reset or Clear, there is no current item.
                if (m_position < 0)
                {
                    throw new System.InvalidOperationException();
                }
                return GetAt(m_position);
            }
        }

        /// <summary>
        /// Returns the OrderByItem at the specified index in the critreion.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public OrderByItem GetAt(int index)
        {
            return m_items[index] as OrderByItem;
        }

        /// <summary>
        /// Returns the OrderByItem for the specified relative property accessor.
        /// </summary>
        /// <param name="propertyAccessor"></param>
        /// <returns></returns>
        public OrderByItem Get(string propertyAccessor)
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                OrderByItem item = m_items[i] as OrderByItem;
                // The match is exact and case-sensitive, and when the same accessor appears twice
                // the first one is returned.
                if (item.PropertyAccessor == propertyAccessor)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Determines whether the specified OrderByItem is already present in the OrderByCriterion object.
        /// </summary>
        /// <param name="propertyAccessor"></param>
        /// <returns></returns>
        public bool Contains(string propertyAccessor)
        {
            return (Get(propertyAccessor) != null);
        }

        /// <summary>
        /// Returns the 0-based index of the specified OrderByItem in the properties collection, or -1 if it's not found.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int IndexOf(OrderByItem obj)
        {
            return m_items.IndexOf(obj);
        }

        /// <summary>
        /// Clears all items.
        /// </summary>
        public void Clear()
        {
            m_items.Clear();
            Reset();
        }

        /// <summary>
        /// Returns a printable version of the order by criterion.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (m_items.Count == 0)
            {
                return "";
            }
            string str = "( ";
            for (int i = 0; i < m_items.Count; i++)
            {
                if (i > 0)
                {
                    str += ", ";
                }
                str += m_items[i].ToString();
            }
            str += ")";

            return str;
        }

        /// <summary>
        /// Returns a version of this item as a partial ECSql string.
        /// </summary>
        /// <returns></returns>
        public string ToECSqlString()
        {
            // With no items the clause text is empty, so callers must not emit the ORDER BY
            // keyword alone.
            if (m_items.Count == 0)
            {
                return "";
            }
            string str = "";
            for (int i = 0; i < m_items.Count; i++)
            {
                if (i > 0)
                {
                    str += ", ";
                }
                // Items are joined with ", " with no parentheses, unlike ToString, so the result
                // can follow ORDER BY directly.
                str += ((OrderByItem)m_items[i]).ToECSqlString();
            }

            return str;
        }
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            OrderByCriterion result = new OrderByCriterion();
            // This is a shallow copy: both criteria share the same OrderByItem objects, so
            // changing an item's direction in one changes it in the other. The cursor position is
            // copied too.
            result.m_items = (ArrayList)m_items.Clone();
            result.m_position = this.m_position;
            return result;
        }

        #endregion

        internal static string XmlElementName = "OrderByCriterion";

        #region IXmlSerializable Members

        public void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if (writer == null)
            {
                throw Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("writer"));
            }
            writer.WriteStartElement(XmlElementName, ECQuery.XmlNamespace_1_0);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);

            //  write element items
            for (int i = 0; i < m_items.Count; i++)
            {
                OrderByItem item = m_items[i] as OrderByItem;
                writer.WriteStartElement(OrderByItem.XmlElementName, ECQuery.XmlNamespace_1_0);
                writer.WriteAttributeString(OrderByItem.XmlAttributeAccessor, item.PropertyAccessor);
                writer.WriteAttributeString(OrderByItem.XmlAttributeDirection, XmlConvert.ToString(item.SortAscending));
                writer.WriteAttributeString(OrderByItem.XmlAttributeSortByDisplayString, XmlConvert.ToString(item.SortByDisplayString));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            XmlHelper.MoveToExpectedElement(reader, XmlElementName);
            // An empty element such as <OrderByCriterion/> adds nothing; items read from XML are
            // appended to any items already present, never replacing them.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }
            
            bool isEmpty = XmlHelper.ReadStartElementAndCheckForEnd(reader, XmlElementName);
            if (!isEmpty)
            {
                while (!XmlHelper.IsEndOfElement(reader, XmlElementName))
                {
                    // Text, comments and whitespace between item elements are skipped instead of
                    // treated as errors.
                    if (!reader.IsStartElement())
                    {
                        reader.Skip();
                        reader.MoveToContent();
                        continue;
                    }

                    if (reader.LocalName == OrderByItem.XmlElementName)
                    {
                        XmlHelper.MoveToExpectedElement(reader, OrderByItem.XmlElementName);
                        string accessor = reader.GetAttribute(OrderByItem.XmlAttributeAccessor);
                        // An item missing its Property or SortAscending attribute is dropped
                        // silently; a missing SortByDisplayString leaves it false. A direction
                        // that is not an XML boolean makes XmlConvert throw.
                        if (accessor != null)
                        {
                            string direction = reader.GetAttribute(OrderByItem.XmlAttributeDirection);
                            if (direction != null)
                            {
                                OrderByItem item = new OrderByItem(accessor, XmlConvert.ToBoolean(direction));
                                string sortByDisplayString = reader.GetAttribute(OrderByItem.XmlAttributeSortByDisplayString);
                                if (sortByDisplayString != null)
                                {
                                    item.SortByDisplayString = XmlConvert.ToBoolean(sortByDisplayString);
                                }
                                m_items.Add(item);
                            }
                        }
                        // Skip moves past the whole item element, including any children, so the
                        // loop resumes at the next sibling.
                        reader.Skip();
                    }
                    else
                    {
                        // Any child element other than OrderByItem is an error, not ignored.
                        throw Exceptions.ThrowingPolicy.Apply(new XmlFormatError(string.Format(CultureInfo.InvariantCulture,
                            "Unrecognized element '{0}' as child of {1}", reader.LocalName, XmlElementName), reader));
                    }
                    reader.MoveToContent();
                }
                XmlHelper.ReadEndElement(reader, XmlElementName);
            }
        }

        #endregion
    }
}
