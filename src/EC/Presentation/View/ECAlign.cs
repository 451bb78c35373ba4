namespace RENRALIO.EC.Presentation.View
{
   /// <summary>
   /// Indicates the alignment to be used for a field relative to the others.
   /// </summary>
   public enum ECAlign
   {
      /// <summary>
      /// Left aligned.
      /// </summary>
      Left = 0,
      /// <summary>
      /// Right aligned.
      /// </summary>
      Right = 1,
      /// <summary>
      /// Centered aligned.
      /// </summary>
      Center = 2
   }
}
