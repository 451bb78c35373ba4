namespace RENRALIO.ECSystem
{
   /// <summary>
   /// An interface for asserting a priority of an extension. This allows chaining the extensions.
   /// </summary>
   public interface IPriority
   {
      /// <summary>
      /// Orders chained extensions relative to one another.
      /// </summary>
      int Priority { get; }
   }
}
