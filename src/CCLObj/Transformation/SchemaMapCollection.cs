namespace RENRALIO.CCLObj.Transformation
{
    /// <summary>
    /// The maps from items of earlier schema versions to the items that replace them, handed with
    /// a schema update to the persistence provider that applies them to the stored data.
    /// </summary>
    public class SchemaMapCollection
    {
    }
}
