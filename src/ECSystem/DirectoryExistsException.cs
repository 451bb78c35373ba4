/*
 * Builds a serializable environmental exception for a directory that already exists. The
 * constructors that take a directory name format the message "Directory {0} already exists." with
 * the invariant culture, so the text does not change with the current locale.
 */
using System;
using System.Globalization;
using RENRALIO.Exceptions;
using System.Runtime.Serialization;

namespace RENRALIO.ECSystem
{
	/// <summary>
	/// Together with the protected deserialization constructor below, this attribute lets the
	/// exception be serialized and rebuilt.
	/// </summary>
	[Serializable()]
   public class DirectoryExistsException : EnvironmentalException
	{
      /// <summary>
      /// No message is passed, so the message comes from the base class.
      /// </summary>
      public DirectoryExistsException()
      {
      }

      /// <summary>
      /// A null directory formats as an empty slot, giving "Directory  already exists.".
      /// </summary>
      public DirectoryExistsException( string directory )
         : base( string.Format( CultureInfo.InvariantCulture, "Directory {0} already exists.", directory ) )
      {
      }

      /// <summary>
      /// Uses the same message as the single-argument form and keeps innerException as the cause.
      /// </summary>
      public DirectoryExistsException( string directory, Exception innerException )
         : base( string.Format( CultureInfo.InvariantCulture, "Directory {0} already exists.", directory ), innerException )
      {
      }

      /// <include file='RENRALIOException.xml' path='//RENRALIOException/RENRALIOPublicExceptions/RENRALIODeserializationConstructor'/>
      protected DirectoryExistsException( SerializationInfo serializationInfo, StreamingContext streamingContext )
         : base( serializationInfo, streamingContext )
      {
      }
	}
}
