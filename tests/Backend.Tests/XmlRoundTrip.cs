using System.IO;
using System.Text;
using System.Xml;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Serialization;

namespace RENRALIO.Tests
{
    /// <summary>
    /// Writes objects as XML with <see cref="DynamicXmlSerializer"/> and reads them back, as a host
    /// does with an object it stores or receives.
    /// </summary>
    public static class XmlRoundTrip
    {
        /// <summary>Writes the object as XML.</summary>
        public static string Write(object obj)
        {
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml))
            {
                DynamicXmlSerializer.Serialize(writer, obj);
            }
            return xml.ToString();
        }

        /// <summary>Reads the object of the XML with the extended parameters (none when null).</summary>
        public static object Read(string xml, IExtendedParameters parameters = null)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                return DynamicXmlSerializer.Deserialize(reader, parameters);
            }
        }

        /// <summary>Writes the object as XML and reads it back with the extended parameters (none when null).</summary>
        public static object Through(object obj, IExtendedParameters parameters = null)
        {
            return Read(Write(obj), parameters);
        }

        /// <summary>
        /// Extended parameters holding the schema context of the connection under the key of
        /// <typeparamref name="TContextKey"/>, for reading objects that refer to its schemas.
        /// </summary>
        public static IExtendedParameters InSchemaContext<TContextKey>(RepositoryConnection connection)
        {
            IExtendedParameters parameters = ExtendedParameters.Create();
            NamedValueAccessor<TContextKey, object>.SetIn(parameters, PersistenceServiceFactory.GetService().GetSchemaContext(connection));
            return parameters;
        }
    }
}
