using System.Collections.Generic;

namespace RENRALIO.ECSystem.Extensibility
{
   /// <summary>
   /// A special event listening interface used to handle delayed events for the application types
   /// it declares.
   /// </summary>
   public interface IDelayedEventHookHandler
   {
      /// <summary>
      /// Handles a delayed event for one of the application types listed in
      /// DelayedApplicationTypes. Returns a Boolean result.
      /// </summary>
      bool DelayedEventCallback(string application, int hookCode, object args);
      /// <summary>
      /// The application types whose delayed events this handler accepts.
      /// </summary>
      ICollection<string> DelayedApplicationTypes { get; }
   }
}
