using System.Collections.Generic;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A locater that finds schemas in a list (for example the schemas being read from XML), and
    /// otherwise asks <see cref="CCLObj.LocateSchema"/> with the context it wraps.
    /// </summary>
    internal sealed class SchemaListLocater : ICCFWorkLocater
    {
        private readonly IList<ICCFWork> m_schemas;
        private readonly object m_innerContext;

        /// <summary>
        /// Creates the locater over the list, which may still grow, and the wrapped context.
        /// </summary>
        internal SchemaListLocater(IList<ICCFWork> schemas, object innerContext)
        {
            m_schemas = schemas;
            m_innerContext = innerContext;
        }

        /// <summary>
        /// Returns the context with this locater that a schema locater context carries, for reading
        /// the schemas of the list with references among them and to the wrapped context.
        /// </summary>
        internal static SchemaLocaterContext CreateContext(IList<ICCFWork> schemas, object innerContext)
        {
            SchemaLocaterContext context = new SchemaLocaterContext();
            context.Locaters.Add(new SchemaListLocater(schemas, innerContext));
            return context;
        }

        /// <summary>
        /// The locater is only used through a context, so it has no priority of its own.
        /// </summary>
        public int GetPriority(object context)
        {
            return -1;
        }

        /// <summary>
        /// Returns the schema of the list that matches, or else the schema located with the wrapped
        /// context.
        /// </summary>
        public ICCFWork LocateSchema(string schemaName, int versionMajor, int versionMinor, SchemaMatchType matchType, ICCFWork parentSchema, object context)
        {
            foreach (ICCFWork schema in m_schemas)
            {
                if (CCLObj.IsMatch(schema, schemaName, versionMajor, versionMinor, matchType))
                {
                    return schema;
                }
            }
            return CCLObj.LocateSchema(CCLObj.FormatFullCCLName(schemaName, versionMajor, versionMinor), matchType, parentSchema, m_innerContext);
        }
    }
}
