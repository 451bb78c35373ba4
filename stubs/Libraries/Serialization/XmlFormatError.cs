// Stand-in for the maker's RENRALIO.Serialization library: XmlFormatError (own code, written from its callers).
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;
using RENRALIO.Exceptions;

namespace RENRALIO.Serialization
{
    /// <summary>
    /// XML that does not have the expected form. The message tells where the reader was.
    /// </summary>
    [Serializable]
    public class XmlFormatError : EnvironmentalException
    {
        /// <summary>
        /// Initializes a new instance with the message and the position of the reader.
        /// </summary>
        /// <param name="message">What was wrong.</param>
        /// <param name="reader">The reader at the place of the fault.</param>
        public XmlFormatError(string message, XmlReader reader)
            : base(WithPosition(message, reader))
        {
        }

        /// <summary>
        /// Initializes a new instance for XML that a .NET serializer failed to read.
        /// </summary>
        internal XmlFormatError(string message, XmlReader reader, Exception innerException)
            : base(WithPosition(message, reader), innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        /// <param name="info">The serialized data.</param>
        /// <param name="context">The serialization context.</param>
        protected XmlFormatError(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        private static string WithPosition(string message, XmlReader reader)
        {
            IXmlLineInfo lineInfo = reader as IXmlLineInfo;
            if (lineInfo != null && lineInfo.HasLineInfo())
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} (line {1}, position {2})", message, lineInfo.LineNumber, lineInfo.LinePosition);
            }
            return message;
        }
    }
}
