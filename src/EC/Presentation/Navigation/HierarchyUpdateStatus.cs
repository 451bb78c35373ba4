namespace RENRALIO.EC.Presentation.Navigation
{
   /// <summary>
   /// Indicates the status of last commit for the Presentation CommitChanges.
   /// </summary>
   public enum HierarchyUpdateStatus
   {
      /// <summary>
      /// No update needed, the nav result has not changed since the last commit.
      /// </summary>
      NothingToUpdate = 0,
      /// <summary>
      /// The container has a non-empty and consistent update; the client has an obligation for
      /// treating the update; Update.
      /// </summary>
      Update = 1,
      /// <summary>
      /// The change indicates a significant change; a simple update will not suffice; the server
      /// is ready with a  fresh container; RefreshAll.
      /// </summary>
      RefreshAll = 2
   }
}
