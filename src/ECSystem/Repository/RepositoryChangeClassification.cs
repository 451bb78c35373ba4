namespace RENRALIO.ECSystem.Repository
{
   /// <summary>
   /// Indicates change criteria.
   /// </summary>
   public enum RepositoryChangeClassification
   {
      /// <summary>
      /// Explicit action; the operation was applied to the repository.
      /// </summary>
      Do = 0,
      /// <summary>
      /// Implicit action: the dependent operation(s), notably instances of the relationship
      /// being deleted during deletion of a participating object are to be included for
      /// analysis.
      /// </summary>
      Dependency = 1
   }
}
