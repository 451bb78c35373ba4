namespace RENRALIO.EC.Persistence.Query
{
    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;

    /// <summary>
    /// Names the class a nested part of a query applies to while the query is written to XML; a
    /// related criterion or related select clause sets it in the serialization parameters before
    /// it writes its nested parts and puts the outer class back afterwards.
    /// </summary>
    public class QuerySerializationClassContext : NamedValueAccessor<QuerySerializationClassContext, ICCLan>
    {
    }
}
