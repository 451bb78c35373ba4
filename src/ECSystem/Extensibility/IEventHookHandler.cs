using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.ECSystem.Extensibility
{
   /// <summary>
   /// Provides an interface for generic event hooking via EventHook.FireEvent. Each providing plugin
   /// will have its own interface as well as a common event calling interface.
   /// </summary>
   public interface IEventHookHandler
   {
      /// <summary>
      /// Handles an event fired for an application type in ApplicationTypes. Unlike the delayed
      /// callback, it also reports a code back to the caller through returnCode, passed by
      /// reference, in addition to its Boolean result.
      /// </summary>
      bool EventCallback(string application, int hookCode, object args, ref int returnCode);
      /// <summary>
      /// The application types whose events this handler receives.
      /// </summary>
      string[] ApplicationTypes { get; }
   }

}
