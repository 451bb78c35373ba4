namespace RENRALIO.ECSystem
{
   /// <summary>
   /// Indicates which pages of a pageable container are cached.
   /// </summary>
   public enum PageCachingMode
   {
      /// <summary>
      /// All pages are cached.
      /// </summary>
      AllPages = 0,
      /// <summary>
      /// Only the current page is cached.
      /// </summary>
      CurrentPageOnly = 1,
      /// <summary>
      /// The recently visited pages are cached.
      /// </summary>
      RecentPages = 2
   }
}
