namespace RENRALIO.EC.Persistence
{
    using System;

    /// <summary> Write Modifiers are bit-flags that control how an updated container is
    /// sent back to the server</summary>
    ///
    [Flags]
    public enum WriteModifiers
    {
        /// <summary>don't send backing file information with the updated container</summary>
        None = 0x00,

        /// <summary>Send back query-backing information with the updated container</summary>
        IncludeBackingECQueries = 0x01,

        /// <summary>Send back File-backing information with the updated container</summary>
        IncludeBackingFiles = 0x02,

        /// <summary>Send back folder-backing information with the updated container</summary>
        IncludeBackingFolders = 0x04,

        /// <summary>Send back geometry-backing information with the updated container</summary>
        IncludeBackingGeometries = 0x08,

    }
}

namespace RENRALIO.EC.Persistence.Query
{
    /// <summary>
    /// ForwardOnly allows only moving to the next page. RandomAccess also allows going backwards.
    /// </summary>
    public enum PagingMode
    {
        ForwardOnly,
        RandomAccess,
    }
}
