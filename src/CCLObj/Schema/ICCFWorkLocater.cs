namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// Finds schemas for <see cref="CCLObj.LocateSchema"/>. Locaters are registered with
    /// <see cref="CCLObj.AddSchemaLocater"/> or carried by a <see cref="SchemaLocaterContext"/>.
    /// </summary>
    public interface ICCFWorkLocater
    {
        /// <summary>
        /// Returns how early the locater is asked for a lookup in the context: higher first; a
        /// negative priority means it is not asked.
        /// </summary>
        int GetPriority(object context);

        /// <summary>
        /// Returns the schema of the name whose version satisfies the match type, or null.
        /// </summary>
        /// <param name="schemaName">The name of the schema, without version.</param>
        /// <param name="versionMajor">The major version asked for.</param>
        /// <param name="versionMinor">The minor version asked for.</param>
        /// <param name="matchType">How the version must match.</param>
        /// <param name="parentSchema">The schema that refers to the one located, or null.</param>
        /// <param name="context">The context of the lookup, or null.</param>
        ICCFWork LocateSchema(string schemaName, int versionMajor, int versionMinor, SchemaMatchType matchType, ICCFWork parentSchema, object context);
    }
}
