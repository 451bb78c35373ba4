namespace RENRALIO.EC.Presentation.Content
{
   /// <summary>
   /// Indicates the status of last commit for associated ContentServicePageableContainer.
   /// </summary>
   public enum ContentUpdateStatus
   {
      /// <summary>
      /// The container has a non-empty and consistent update; the client has an obligation for
      /// treating the update; Update.
      /// </summary>
      Update = 0,
      /// <summary>
      /// No update needed, the container has not changed since the last commit.
      /// </summary>
      NothingToUpdate = 1,
      /// <summary>
      /// The change indicates a significant change; a simple update will not suffice; the server
      /// is ready with a  fresh container; RefreshAll.
      /// </summary>
      RefreshAll = 2
   }
}
