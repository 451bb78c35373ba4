namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>Defines how a conflict between local and remote changes to a resource is handled</summary>
    public enum ResourceConflictHandling
    {
        /// <summary>Report the conflict as an error</summary>
        GenerateError,

        /// <summary>Replace the local changes</summary>
        OverwriteLocalChanges,

        /// <summary>Keep the local changes</summary>
        KeepLocalChanges
    }
}
