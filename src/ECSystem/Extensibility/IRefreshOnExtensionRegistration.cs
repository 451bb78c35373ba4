namespace RENRALIO.ECSystem.Extensibility
{
   /// <summary>
   /// An optional import by a class that supports <see cref="SharedInstanceAttribute"/> indicating that
   /// the method OnExtensionRegistered() should be called after the ECServicesContext.Initialize has
   /// been invoked.
   /// </summary>
   public interface IRefreshOnExtensionRegistration
   {
      /// <summary>
      /// Called after an extension has been registered.
      /// </summary>
      void OnExtensionRegistered();
   }
}
