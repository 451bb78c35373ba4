namespace RENRALIO.EC.Persistence
{
    using System;

    /// <summary>Describes how the ChangeSetElement changed</summary>
    public enum ChangeSetElementState
    {
        /// <summary> ChangeSetElement existed in both the ChangeSnapshot and ChangeSetCurrent </summary>
        Existing,
        /// <summary> ChangeSetElement existed in the ChangeSetCurrent but not in the ChangeSetSnapshot </summary>
        New,
        /// <summary> ChangeSetElement existed in the ChangeSetSnapshot but not in the ChangeSetCurrent </summary>
        Deleted,
        /// <summary> ChangeSetElement was modified between the ChangeSetSnapshot and ChangeSetCurrent </summary>
        Modified
    }

    /// <summary>Describes the change-type of a ChangeSetElement or for membership in ChangeSet.CurrentChanges</summary>
    public enum ChangeTrackedState
    {
        /// <summary> The ChangeSetElement was created </summary>
        Created,
        /// <summary> The ChangeSetElement was modified</summary>
        Modified,
        /// <summary> The ChangeSetElement was deleted</summary>
        Deleted,
        /// <summary> The ChangeSetElement was unchanged</summary>
        Unchanged
    }

    /// <summary>controls the enumeration behavior of ChangeSet.CurrentChanges and ChangeSetElement.CurrentChanges Enumerators</summary>
    [Flags]
    public enum ChangeSetEnumeratorFlags
    {
        /// <summary> No flags specified </summary>
        None = 0,
        /// <summary> Don't that contain changes that relate to new elements</summary>
        ExcludeNewElements = 0x01,
        /// <summary> Don't that contain changes that relate to modified elements</summary>
        ExcludeModifiedElements = 0x02,
        /// <summary> Don't that contain changes that relate to existing elements</summary>
        ExcludeExistingElements = 0x04,
        /// <summary> Don't that contain changes that relate to non-deleted elements</summary>
        ExcludeNonDeletedElements = ExcludeExistingElements | ExcludeModifiedElements | ExcludeNewElements,
        /// <summary> Don't contain changes that relate to deleted elements</summary>
        ExcludeDeletedElements = 0x08
    }

    /// <summary>Determines how to classify a change or action within the change-set API</summary>
    /// <remarks>Ex. Refreshing may classify a modified element as 'Dependent' in the ChangeSetSnapshot.CurrentChanges</remarks>
    public enum ChangeClassification
    {
        /// <summary> Primary do </summary>
        Do,
        /// <summary> Primary Undo</summary>
        Undo,
        /// <summary> Primary Redo</summary>
        Redo,
        /// <summary> Secondary Change (necessary for integrity)</summary>
        Dependency
    }
}
