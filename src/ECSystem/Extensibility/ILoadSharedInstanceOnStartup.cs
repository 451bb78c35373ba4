using RENRALIO.ECSystem.Session;

namespace RENRALIO.ECSystem.Extensibility
{
   /// <summary>
   /// An optional import by a class that supports <see cref="SharedInstanceAttribute"/> indicating to
   /// the service to force the instantiation of the type and consequently the execution of OnLoaded(),
   /// right after the invocation of <see cref="ECServicesContext.Initialize"/> (i.e., to be done before
   /// the listening is open).
   /// </summary>
   public interface ILoadSharedInstanceOnStartup
   {
      /// <summary>
      /// Called after the plug-in context is constructed but before some critical loading parts.
      /// This is a good time to register with extension points that expect this to happen when the
      /// model server operated in stand-alone mode.
      /// </summary>
      void OnLoaded();
   }
}
