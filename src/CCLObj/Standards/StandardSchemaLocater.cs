using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.UI;

namespace RENRALIO.CCLObj.Standards
{
    /// <summary>
    /// Locates the schemas built in code: the standard schema of <see cref="StandardClassesHelper"/>
    /// and the editor schema of <see cref="ECPropertyPane"/>, for any context. Its priority is the
    /// lowest one that is asked, so a repository's own schema of the same name is found first.
    /// </summary>
    internal sealed class StandardSchemaLocater : ICCFWorkLocater
    {
        /// <summary>
        /// The priority of the locater for every context.
        /// </summary>
        public int GetPriority(object context)
        {
            return 0;
        }

        /// <summary>
        /// Returns the built-in schema of the given name whose version satisfies the match type,
        /// or null.
        /// </summary>
        public ICCFWork LocateSchema(string schemaName, int versionMajor, int versionMinor, SchemaMatchType matchType, ICCFWork parentSchema, object context)
        {
            foreach (ICCFWork schema in new ICCFWork[] { StandardClassesHelper.Schema, ECPropertyPane.Schema })
            {
                if (CCLObj.IsMatch(schema, schemaName, versionMajor, versionMinor, matchType))
                {
                    return schema;
                }
            }
            return null;
        }
    }
}
