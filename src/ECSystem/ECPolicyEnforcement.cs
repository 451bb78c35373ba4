namespace RENRALIO.ECSystem
{
   /// <summary>
   /// Indicates different varieties of ECPolicy enforcement.
   /// </summary>
   public enum ECPolicyEnforcement
   {
      /// <summary>
      /// No enforcement.
      /// </summary>
      None = 0,
      /// <summary>
      /// Opt-in enforcement.
      /// </summary>
      OptInOnly = 1
   }
}
