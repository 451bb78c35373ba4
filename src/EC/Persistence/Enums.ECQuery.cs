namespace RENRALIO.EC.Persistence
{
    using System;
    using RENRALIO.EC.Persistence.Query;

    /// <summary>Bit-flags that control which additional information a query loads into its results</summary>
    [Flags]
    public enum LoadModifiers
    {
        /// <summary>
        /// Flags combine with bitwise OR. For example, IncludeLockDescriptor | IncludeECBusinessKey
        /// is 0x0028. Each new flag needs an unused bit.
        /// </summary>
        None = 0,
        /// <summary>Include query-backing information in the query result</summary>
        IncludeECQueryBackedDescriptor = 0x0001,

        /// <summary>Include File-backing information in the query result</summary>
        IncludeFileBackedDescriptor = 0x0002,

        /// <summary>Include Folder-backing information in the query result</summary>
        IncludeFolderBackedDescriptor = 0x0004,

        /// <summary>Include check-out information in the query result</summary>
        IncludeLockDescriptor = 0x0008,

        /// <summary>Include current tracked changes information in the query result</summary>
        IncludeChangeTrackedDescriptor = 0x0010,

        /// <summary>Include standard business keys in the query result</summary>
        IncludeECBusinessKey = 0x0020,

        /// <summary>Include location moniker in the query result</summary>
        IncludeLocationMoniker = 0x0040,

        /// <summary>Include permanent moniker in the query result</summary>
        IncludePermanentMoniker = 0x0080,

        /// <summary>Don't execute optional property SelectClause properties in the query result</summary>
        SuppressOptionalECProperties = 0x100,

        /// <summary>Load Geometry from the EBIM for any instances having geometry.  A persistence provider's 
        ///          release note should specify whether its geometry source is generated/derived from EBIM data.</summary>
        LoadGeometryFromEBIM = 0x200,

        /// <summary>Include file information for backing streams</summary>
        IncludeStreamDescriptor = 0x400

    }
}
