using System;

namespace RENRALIO.ECSystem.Repository
{
   /// <summary>
   /// Indicates the state of connection with the repository.
   /// </summary>
   [Flags]
   public enum ConnectionState
   {
      /// <summary>
      /// Indicates that the repository is non-accessible.
      /// </summary>
      NonAccessible = 0x00,
      /// <summary>
      /// Indicates that the repository is closed.
      /// </summary>
      Closed = 0x01,
      /// <summary>
      /// Indicates that the repository is open.
      /// </summary>
      Open = 0x20 + 0x80
   }
}
