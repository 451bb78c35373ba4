namespace RENRALIO.EC.Persistence.Query
{
    using RENRALIO.CCLObj;
    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;
    using RENRALIO.Exceptions;

    /// <summary>
    /// The schema context in which the schemas named in query XML are located while a query is read
    /// back. The reader stores in the deserialization parameters, under this type's name, either
    /// a schema context (for example the one of a repository connection) or the list of schemas
    /// the query was built from; <see cref="ResolveSchemaContext"/> turns it into a context that
    /// <see cref="CCLObj.LocateSchema"/> accepts.
    /// </summary>
    public class QueryDeserializationSchemaContext : SchemaLocaterContext, ICCFWorkLocater
    {
        private object m_schemaContext;

        /// <summary>
        /// Creates a context that locates schemas through the given stored context.
        /// </summary>
        private QueryDeserializationSchemaContext(object storedContext)
            : base()
        {
            m_schemaContext = storedContext;
            Locaters.Add(this);
        }

        /// <summary>
        /// Returns the context for the schema context or schema list stored in the parameters under
        /// this type's name, or else for the general schema context of the parameters; null if
        /// the parameters hold neither.
        /// </summary>
        /// <param name="parameters">The deserialization parameters; may be null.</param>
        public static QueryDeserializationSchemaContext ResolveSchemaContext(IExtendedParameters parameters)
        {
            object storedContext;
            if (!NamedValueAccessor<QueryDeserializationSchemaContext, object>.TryGetFrom(parameters, out storedContext))
            {
                // Without a context of its own the query is read in the schema context given to
                // every deserialization, the repository connection of the current context.
                NamedValueAccessor<SchemaContextAccessor, object>.TryGetFrom(parameters, out storedContext);
            }

            if (storedContext == null)
            {
                return null;
            }

            return new QueryDeserializationSchemaContext(storedContext);
        }

        /// <summary>
        /// Returns the class that query XML names by the full name of its schema and its own name,
        /// locating the schema, at the major and minor version of that name, in the schema context.
        /// Throws <see cref="CCLObjException.SchemaNotFound"/> or
        /// <see cref="CCLObjException.ClassNotFound"/> when either is missing.
        /// </summary>
        /// <param name="schemaFullName">The full name of the schema.</param>
        /// <param name="className">The name of the class in that schema.</param>
        /// <param name="schemaContext">The context returned by <see cref="ResolveSchemaContext"/>; may be null.</param>
        internal static ICCLan LocateClass(string schemaFullName, string className, QueryDeserializationSchemaContext schemaContext)
        {
            ICCFWork schema = CCLObj.LocateSchema(schemaFullName, SchemaMatchType.MajorAndMinor, null, schemaContext);
            if (schema == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.SchemaNotFound(schemaFullName));
            }

            ICCLan ccLan = schema[className];
            if (ccLan == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ClassNotFound(className));
            }

            return ccLan;
        }

        /// <summary>
        /// Claims only the lookups made with this context, whose own locater it is.
        /// </summary>
        public int GetPriority(object context)
        {
            return ReferenceEquals(context, this) ? 0 : -1;
        }

        /// <summary>
        /// Locates the schema in the stored schema context or among the stored schemas.
        /// </summary>
        public ICCFWork LocateSchema(string schemaName, int versionMajor, int versionMinor, SchemaMatchType matchType, ICCFWork parentSchema, object context)
        {
            return CCLObj.LocateSchema(CCLObj.FormatFullCCLName(schemaName, versionMajor, versionMinor), matchType, parentSchema, m_schemaContext);
        }
    }
}
