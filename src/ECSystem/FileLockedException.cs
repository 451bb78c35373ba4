/*
 * Defines a serializable environmental exception for a locked file; its constructors pass the
 * caller's message to the base class as given, with no added text.
 */
using System;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// Represents errors that occur during application execution.
   /// </summary>
   [Serializable()]
   public class FileLockedException : EnvironmentalException
   {
      /// <summary>
      /// No message is passed, so the base class supplies it.
      /// </summary>
      public FileLockedException( )
      {
      }

      /// <summary>
      /// The caller's text becomes the whole message.
      /// </summary>
      public FileLockedException( string message )
         : base( message )
      {
      }

      /// <summary>
      /// The caller's message is kept, and innerException is recorded as the underlying cause.
      /// </summary>
      public FileLockedException( string message, Exception innerException )
         : base( message, innerException )
      {
      }

      /// <include file='RENRALIOException.xml' path='//RENRALIOException/RENRALIOPublicExceptions/RENRALIODeserializationConstructor'/>
      protected FileLockedException( SerializationInfo serializationInfo, StreamingContext streamingContext )
         : base( serializationInfo, streamingContext )
      {
      }
   }
}
