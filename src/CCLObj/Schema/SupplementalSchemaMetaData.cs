using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// What makes a schema a supplemental schema: the "SupplementalSchemaMetaData" custom
    /// attribute of the standard custom attributes schema, which names the primary schema the
    /// supplemental one adds custom attributes to, and the precedence of the supplemental schema.
    /// An object of this class stands for the presence of that custom attribute.
    /// </summary>
    public class SupplementalSchemaMetaData
    {
        private const string CUSTOM_ATTRIBUTES_SCHEMA_NAME = "RENRALIO_Standard_CustomAttributes";
        private const string CUSTOM_ATTRIBUTE_CLASS_NAME = "SupplementalSchemaMetaData";

        private SupplementalSchemaMetaData()
        {
        }

        /// <summary>
        /// Reads the supplemental schema metadata of the schema; returns false, with null, when
        /// the schema is not a supplemental schema.
        /// </summary>
        public static bool TryGetFromSchema(ICCFWork schema, out SupplementalSchemaMetaData metaData)
        {
            ICCLInstance customAttribute = schema.GetCustomAttributes(CUSTOM_ATTRIBUTES_SCHEMA_NAME, CUSTOM_ATTRIBUTE_CLASS_NAME);
            metaData = customAttribute == null ? null : new SupplementalSchemaMetaData();
            return metaData != null;
        }
    }
}
