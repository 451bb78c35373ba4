namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// Named value holding the schema context (any object <see cref="CCLObj.LocateSchema"/>
    /// accepts) with which schemas and classes named in serialized data are located.
    /// </summary>
    public class SchemaContextAccessor : RENRALIO.Collections.NamedValueAccessor<SchemaContextAccessor, object>
    {
    }
}
