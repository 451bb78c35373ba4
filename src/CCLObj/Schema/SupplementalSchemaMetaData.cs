using System;
using System.Globalization;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// What makes a schema a supplemental schema: the "SupplementalSchemaMetaData" custom
    /// attribute of the standard custom attributes schema, which names the primary schema the
    /// supplemental one adds custom attributes to, and the precedence of the supplemental schema.
    /// </summary>
    public class SupplementalSchemaMetaData
    {
        private const string CUSTOM_ATTRIBUTES_SCHEMA_NAME = "RENRALIO_Standard_CustomAttributes";
        private const string CUSTOM_ATTRIBUTE_CLASS_NAME = "SupplementalSchemaMetaData";

        private readonly string m_primarySchemaName;
        private readonly int m_primarySchemaMajorVersion;
        private readonly int m_primarySchemaMinorVersion;
        private readonly int m_precedence;

        private SupplementalSchemaMetaData(ICCLInstance customAttribute)
        {
            m_primarySchemaName = GetString(customAttribute, "PrimarySchemaName");
            m_primarySchemaMajorVersion = GetInt(customAttribute, "PrimarySchemaMajorVersion");
            m_primarySchemaMinorVersion = GetInt(customAttribute, "PrimarySchemaMinorVersion");
            m_precedence = GetInt(customAttribute, "Precedence");
        }

        /// <summary>
        /// The name of the primary schema.
        /// </summary>
        public string PrimarySchemaName
        {
            get { return m_primarySchemaName; }
        }

        /// <summary>
        /// The major version of the primary schema.
        /// </summary>
        public int PrimarySchemaMajorVersion
        {
            get { return m_primarySchemaMajorVersion; }
        }

        /// <summary>
        /// The minor version of the primary schema.
        /// </summary>
        public int PrimarySchemaMinorVersion
        {
            get { return m_primarySchemaMinorVersion; }
        }

        /// <summary>
        /// Decides between supplemental schemas that give the same custom attribute: the higher
        /// precedence wins.
        /// </summary>
        public int Precedence
        {
            get { return m_precedence; }
        }

        /// <summary>
        /// Reads the supplemental schema metadata of the schema; returns false, with null, when
        /// the schema is not a supplemental schema.
        /// </summary>
        public static bool TryGetFromSchema(ICCFWork schema, out SupplementalSchemaMetaData metaData)
        {
            ICCLInstance customAttribute = schema.GetCustomAttributes(CUSTOM_ATTRIBUTES_SCHEMA_NAME, CUSTOM_ATTRIBUTE_CLASS_NAME);
            metaData = customAttribute == null ? null : new SupplementalSchemaMetaData(customAttribute);
            return metaData != null;
        }

        private static string GetString(ICCLInstance customAttribute, string propertyName)
        {
            if (customAttribute.ClassDefinition[propertyName] == null)
            {
                return null;
            }
            IECPropertyValue value = customAttribute[propertyName];
            return value == null || value.IsNull ? null : value.StringValue;
        }

        private static int GetInt(ICCLInstance customAttribute, string propertyName)
        {
            string text = GetString(customAttribute, propertyName);
            return text == null ? 0 : Convert.ToInt32(text, CultureInfo.InvariantCulture);
        }
    }
}
