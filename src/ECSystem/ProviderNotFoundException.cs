using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// This exception is thrown when an <see cref="IECPluginManager"/> has no <see cref="ECPluginProvider"/> 
   /// configured.
   /// </summary>
   /// <remarks><para>This exception will be thrown when using an <see cref="IECPlugin"/> that relies on support
   /// from an <see cref="IECPluginProvider"/>.  This is an error that should never occur in a production 
   /// environment.
   /// </para></remarks>
   /// <example>
   /// <code>
   /// <![CDATA[
   /// RepositoryNode node = session.RepositoryConnectionService.RequestConnection(connectionId).ContextNode;
   /// IECPlugin plugin = ecSession.LoadPlugin(plugin);
   /// plugin.Open(node);
   /// ]]>
   /// </code>
   /// <para>
   ///   If <c>plugin</c> was an instance of <c>PageableContainer</c> and the <c>ECPluginProvider</c> for
   ///   PageableContainer's were not properly configured an <see cref="ProviderNotFoundException"/> would be
   ///   thrown when <see cref="IECPlugin.Open"/> was invoked.
   /// </para>
   /// </example>
   [Serializable()]
   public class ProviderNotFoundException : EnvironmentalException
   {
      #region CONSTRUCTORS

      /// <summary>
      /// This form carries only a fixed message with no plugin ID; every other constructor here
      /// names the ID in the text.
      /// </summary>
      public ProviderNotFoundException( )
         : base( "Provider could not be found." )
      {
      }

      /// <summary>
      /// The invariant culture keeps the message text identical on every machine; a null pluginID
      /// leaves the quotes empty.
      /// </summary>
      public ProviderNotFoundException( string pluginID )
         : base( String.Format( CultureInfo.InvariantCulture, "Provider for ECPlugin with PluginID of '{0}' not registered.", pluginID ) )
      {
      }

      /// <summary>
      /// Same text as the single-argument form, with the underlying failure kept as the inner
      /// exception.
      /// </summary>
      public ProviderNotFoundException( string pluginID, Exception innerException )
         : base( String.Format( CultureInfo.InvariantCulture, "Provider for ECPlugin with PluginID of '{0}' not registered.", pluginID ), innerException )
      {
      }

      /// <summary>
      /// The caller's message is appended after the fixed text, separated by one space, rather than
      /// replacing it.
      /// </summary>
      public ProviderNotFoundException( string pluginID, string message )
         : base( String.Format( CultureInfo.InvariantCulture, "Provider for ECPlugin with PluginID of '{0}' not registered. {1}", pluginID, message ) )
      {
      }

      /// <summary>
      /// providerId fills the same PluginID slot that pluginID fills in the other forms.
      /// </summary>
      public ProviderNotFoundException( string providerId, string message, Exception innerException )
         : base( String.Format( CultureInfo.InvariantCulture, "Provider for ECPlugin with PluginID of '{0}' not registered. {1}", providerId, message ), innerException )
      {
      }

      /// <include file='RENRALIOException.xml' path='//RENRALIOException/RENRALIOPublicExceptions/RENRALIODeserializationConstructor'/>
      protected ProviderNotFoundException( SerializationInfo serializationInfo, StreamingContext streamingContext )
         : base( serializationInfo, streamingContext )
      {
      }
      #endregion CONSTRUCTORS
   }
}
