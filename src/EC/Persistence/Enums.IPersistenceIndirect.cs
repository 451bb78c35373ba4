namespace RENRALIO.EC.Persistence
{
    /// <summary>Describes the state of the ILockdescriptor</summary>
    public enum LockState
    {
        /// <summary>
        /// Ordered from weakest to strongest lock.
        /// </summary>
        NoLock,
        SharedLock,
        ExclusiveLock
    }

    /// <summary>Describes the state of the IChangeTrackedDescriptor</summary>
    public enum SelectableState
    {
        /// <summary>All properties in the instance are selectable</summary>
        AllSelectable,
        
        /// <summary>No properties in the instance are selectable</summary>
        NoneSelectable,

        /// <summary>Properties may be selectable or not, determined on a per-property basis</summary>
        PerProperty
    }

    /// <summary>Describes the state of the IChangeTrackedDescriptor</summary>
    public enum UpdatableState
    {
        /// <summary>All properties or relationships in the instance are updatable</summary>
        Updatable,

        /// <summary>All properties or relationships in the instance are read-only</summary>
        ReadOnly,

        /// <summary>Properties or relationships may be updatable or not, determined on a per-property basis</summary>
        PerProperty
    }
}
