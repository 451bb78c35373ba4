namespace RENRALIO.ECSystem.Repository
{
   /// <summary>
   /// Provides an interface through which the service provider can get progress
   /// updates during certain operations (ContentGroup.Update and ContentGroup.Commit).
   /// In order for the service provider to use the progress information, the object
   /// passed in through the service contract must implement this interface.
   /// </summary>
   public interface IProgressControl
   {
      /// <summary>
      /// Indicates that a lengthy sequence of commands is about to be executed.
      /// </summary>
      /// <param name="showCompletionSteps"> Indicates whether the operation will indicate the
      /// small steps being done. </param>
      /// <remarks> Must be called before any other methods are used. </remarks>
      void StartProgress(bool showCompletionSteps);

      /// <summary>
      /// Indicates that the operation is being stopped.
      /// </summary>
      /// <remarks> Tells the object that it is the last method called and that no more updates are
      /// expected through the IProgressControl methods.</remarks>
      void StopProgress();

      /// <summary>
      /// Informs the recipient as to the completion of the process.
      /// </summary>
      /// <param name="fractionComplete"> Indicates the fractions of the process that are complete; 
      /// may be -1.0 which indicates that the parent's position is to be inherited.</param>
      void SetProgress(double fractionComplete);

      /// <summary>
      /// Sets the label associated with the setting process.
      /// </summary>
      /// <param name="comment"> An associated comment </param>
      void SetLabel(string comment);
   }
}
