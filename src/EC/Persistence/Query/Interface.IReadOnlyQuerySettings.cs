namespace RENRALIO.EC.Persistence.Query
{
    using RENRALIO.Collections;

    /// <summary>A class of query settings that ensures that the data will not be updated</summary>
    /// <remarks>Implemented by ECQuerySettings</remarks>
    public interface IReadOnlyQuerySettings
    {
        /// <summary>Gets the number of instances per page if the container is going to be paged.  Zero means 
        /// infinity and/or no paging.  IECPageableInstanceContainer has a CacheSize property that specifies
        /// the number of pages cached by ECCachedDataView or other page caching implementations.  </summary>
        int PageSize { get; }

        /// <summary>Gets an enum specifying whether forward page and backward page operations
        /// are supported by the container.</summary>
        PagingMode PagingMode { get; }

        /// <summary>for ECCachedDataView, this value controls LRU (Least-recently-used) caching</summary>
        int CachedPageCount { get; }

        /// <summary>
        /// Has no doc comment of its own. The name suggests it controls whether a result count is
        /// requested.
        /// </summary>
        bool NoCount { get; }

        /// <summary>The loadModifiers on the ECInstanceDataSource have a significant meaning in some application-
        /// layers.  For WCF applications, it is passed to the server, where query execution code can interpret
        /// it.  These instructions might include things like loading optional ECProperties into the result or
        /// getting all the drill-down parents within a query, etc.
        /// <note>The built-in implementations store this value in
        /// the InstanceDataSource.LoadModifiers property.</note></summary>
        LoadModifiers LoadModifiers { get; }

        /// <summary>ExtendedParameters currently don't have a system used by the built-in
        /// implementations of querying code and logic.  Implementations should store this value properly,
        /// so that it can be expanded in the future and serialized.</summary>
        IExtendedParameters ExtendedParameters { get; }
    }

}
