using System;
using System.Xml;
using System.Globalization;
using RENRALIO.Serialization;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence.Query
{
	/// <summary>
	/// Helper for reading query XML elements.
	/// </summary>
    internal class XmlHelper
    {

        internal static string LoggingNamespace = typeof(XmlHelper).FullName;
        
        #region Reading

		/// <summary>
		/// Return true if reader is positioned at a given element.
		/// </summary>
        internal static bool IsElement(XmlReader reader, string elementName)
        {
            // Also moves the reader to content, skipping whitespace before the test.
            return reader.IsStartElement(elementName, ECQuery.XmlNamespace_1_0);
        }

		/// <summary>
		/// Return true if reader is positioned at the end of given element.
		/// </summary>
        internal static bool IsEndOfElement(XmlReader reader, string elementName)
        {
            // Matches both local name and the query namespace; a same-named end tag in another
            // namespace is rejected.
            return reader.NodeType == XmlNodeType.EndElement && reader.LocalName == elementName &&
                reader.NamespaceURI == ECQuery.XmlNamespace_1_0;
        }
        
		/// <summary>
		/// Read the end of given element.
		/// </summary>
        internal static void ReadEndElement(XmlReader reader, string elementName)
        {
            // Skips whitespace and comments so the end-tag test sees the real next node.
            reader.MoveToContent();
                  
            if (!IsEndOfElement(reader, elementName))
                throw ThrowingPolicy.Apply(new XmlFormatError(
                        String.Format(CultureInfo.InvariantCulture, "Programmer Error. Expected to be at end of {0} element.", elementName), reader));
            // Runs only after the check above, so the reader's own mismatch error never surfaces
            // for the query namespace.
            reader.ReadEndElement();
        }

		/// <summary>
		/// Move home to have the reader positioned at first child element.
		/// </summary>
        internal static void ReadStartElement(XmlReader reader)
        {
            // Fails on an element with no children, since the next content node is then the end
            // tag rather than a start element.
            reader.ReadStartElement();
            reader.MoveToContent();
            if (!reader.IsStartElement())
                throw ThrowingPolicy.Apply(new XmlFormatError("Expected to find a nested element.", reader));            
        }

		/// <summary>
		/// Move home to have the reader positioned at first child element while checking for empty tag.
		/// </summary>
        internal static bool ReadStartElementAndCheckForEnd(XmlReader reader, string XmlElementName)
        {
            // Consumes the parent start tag first, so the end-tag check below sees the parent's
            // own close when the element has no children.
            reader.ReadStartElement();
            reader.MoveToContent();

            // True means the element was empty and is fully consumed; false leaves the reader on
            // the first child content.
            if (XmlHelper.IsEndOfElement(reader, XmlElementName))
            {
                XmlHelper.ReadEndElement(reader, XmlElementName);
                return true;
            }
            else
                return false;
        }

		/// <summary>
		/// Check that the reader is at an expected element.
		/// </summary>
        internal static void MoveToExpectedElement(XmlReader reader, string expectedElementName)
        {
            // Only checks position; unlike its name, it never advances the reader, so callers must
            // still read the element themselves.
            if (!reader.IsStartElement(expectedElementName, ECQuery.XmlNamespace_1_0))
            {
                throw ThrowingPolicy.Apply(new XmlFormatError(
                    String.Format(CultureInfo.InvariantCulture, "Expected to find element '{0}'. ", expectedElementName), reader));
            }
        }
        #endregion Reading
        

	}
}
