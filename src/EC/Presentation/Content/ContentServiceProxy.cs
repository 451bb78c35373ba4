/*
 * Lets presentation code reach a remote content service through WCF while exposing the local
 * ContentService API. Each overridden query first calls CheckChannelState, which stores a client
 * in m_wcfClient, and then forwards its arguments unchanged to the nested ContentServiceWcfClient.
 * That client makes the channel call and turns CommunicationException into EnvironmentalException.
 * The proxy owns the client field: CloseChannel and the service-closed callback set it to null,
 * Dispose releases it, and a nested shutdown handler closes the factory's service when a given
 * extension event arrives.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation.View;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Presentation.Content
{
	/// <summary>
	/// The proxy is a content service for callers and also the duplex callback target that the
	/// remote host reports to.
	/// </summary>
	[ECExtension]
	[ CallbackBaseAddressBehavior(CallbackPort=0) ]
	[ LocalizationBehavior ]

	internal class ContentServiceProxy : ContentService, IECServiceContractCallback, IDisposable
	{
		/// <summary>
		/// Passing this proxy to InstanceContext makes it the callback object for the channel, so
		/// the service host's ServiceHostHasClosed notification arrives at this instance.
		/// </summary>
		public ContentServiceProxy()
		{
			m_wcfClient = new ContentServiceWcfClient(new InstanceContext(this));
		}

		/// <summary>
		/// Every remote-backed member follows the same two steps, refreshing the client and then
		/// forwarding, so m_wcfClient must not be read before CheckChannelState has run.
		/// </summary>
		public override ContentServicePageableContainer GetRootContents(	ECSession session,
																	ContentGroup contentGroup,
																	int pageSize,
																	IExtendedParameters extendedParameters)
		{
			CheckChannelState();
			return m_wcfClient.GetRootContents(session, contentGroup, pageSize, extendedParameters);
		}

		public override ContentServicePageableContainer GetContents(	RepositoryConnection connection,
																ContentGroup contentGroup,
																IAUISelectionControl selectionControl,
																int pageSize)
		{
			CheckChannelState();
			return m_wcfClient.GetContents(connection, contentGroup, selectionControl, pageSize);
		}			

		/// <summary>
		/// Differs from the overload above only in passing extendedParameters through; both share
		/// the connection-context handling in the nested client.
		/// </summary>
		public override ContentServicePageableContainer GetContents(	RepositoryConnection connection,
																ContentGroup contentGroup,
																IAUISelectionControl selectionControl,
																int pageSize,
																IExtendedParameters extendedParameters)
		{
			CheckChannelState();
			return m_wcfClient.GetContents(connection, contentGroup, selectionControl, pageSize, extendedParameters);
		}

		/// <summary>
		/// Unlike the query members, this neither checks the channel nor uses m_wcfClient here; it
		/// passes all seven arguments unchanged to CommitPersistenceChangeSet.
		/// </summary>
		public override void CommitChanges(	ContentServicePageableContainer container,
											String comments,
											WriteModifiers writeModifiers,
											IList<ECOperation> preCommitSequence,
											IList<ECOperation> postCommitSequence,
											BatchExecutionController<ICCLInstance> batchExecutionController,
											IExtendedParameters extendedParameters)
		{
			CommitPersistenceChangeSet( container, comments, writeModifiers, preCommitSequence, postCommitSequence, batchExecutionController, extendedParameters );
		}

		/// <summary>
		/// Answered locally from the static ContentServicePolicy.DefaultPolicy, so reading it makes
		/// no remote call and does not touch the channel.
		/// </summary>
		public override ContentServicePolicy DefaultPolicy
		{
			get
			{
				return ContentServicePolicy.DefaultPolicy;
			}
		}

		/// <summary>
		/// The plugin lookups below are plain pass-through calls, and their results come straight
		/// from the remote service.
		/// </summary>
		public override ICollection<ECPluginIdentifier> GetECPluginIdentifierCollection(ECSession session)
		{
			CheckChannelState();
			return m_wcfClient.GetECPluginIdentifierCollection(session);
		}

		public override bool IsProviderRegistered(String pluginID)
		{
			CheckChannelState();
			return m_wcfClient.IsProviderRegistered(pluginID);

		}

		public override ECPluginIdentifier GetECPluginIdentifier(ECSession session, String pluginID)
		{
			CheckChannelState();
			return m_wcfClient.GetECPluginIdentifier(session, pluginID);
		}

		/// <summary>
		/// Each policy query has a pair of overloads: one without assertions, and one whose params
		/// array is forwarded as given, including when it is empty.
		/// </summary>
		public override ContentServicePolicy GetProviderPolicy(String pluginID, IExtendedParameters contextData)
		{
			CheckChannelState();
			return m_wcfClient.GetProviderPolicy( pluginID, contextData );
		}

		public override ContentServicePolicy GetProviderPolicy(String pluginID, IExtendedParameters contextData, params String[] policyAssertions)
		{
			CheckChannelState();
			return m_wcfClient.GetProviderPolicy( pluginID, contextData, policyAssertions );
		}

		public override ContentServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters contextData)
		{
			CheckChannelState();
			return m_wcfClient.GetRepositoryPolicy( repositoryIdentifier, contextData );
		}

		public override ContentServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters contextData, params String[] policyAssertions)
		{
			CheckChannelState();
			return m_wcfClient.GetRepositoryPolicy( repositoryIdentifier, contextData, policyAssertions );
		}

		public override ContentServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters contextData)
		{
			CheckChannelState();
			return m_wcfClient.GetRepositoryConnectionPolicy( repositoryConnection, contextData );
		}

		public override ContentServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters contextData, params String[] policyAssertions)
		{
			CheckChannelState();
			return m_wcfClient.GetRepositoryConnectionPolicy( repositoryConnection, contextData, policyAssertions );
		}

		public override ContentServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters contextData)
		{
			CheckChannelState();
			return m_wcfClient.GetClassPolicy( repositoryConnection, ccLan, contextData );
		}

		public override ContentServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters contextData, params String[] policyAssertions)
		{
			CheckChannelState();
			return m_wcfClient.GetClassPolicy( repositoryConnection, ccLan, contextData, policyAssertions );
		}
		
		/// <summary>
		/// Instances can be identified either by ECTypedKey, here, or by ICCLInstance, further
		/// down; the two families forward to different client overloads.
		/// </summary>
		public override ContentServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters contextData)
		{
			CheckChannelState();
			return m_wcfClient.GetInstancePolicy( repositoryConnection, typedKey, contextData );
		}

		/// <summary>
		/// The batch variants return one dictionary keyed by the class or instance passed in,
		/// rather than one policy per call.
		/// </summary>
		public override IDictionary<ICCLan, ContentServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters)
		{
			CheckChannelState();
			return m_wcfClient.GetClassesPolicy( repositoryConnection, ccLanes, extendedParameters );
		}

		public override IDictionary<ICCLan, ContentServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters, params String[] policyAssertions)
		{
			CheckChannelState();
			return m_wcfClient.GetClassesPolicy( repositoryConnection, ccLanes, extendedParameters, policyAssertions );
		}

		public override ContentServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters contextData, params String[] policyAssertions)
		{
			CheckChannelState();
			return m_wcfClient.GetInstancePolicy( repositoryConnection, typedKey, contextData, policyAssertions );
		}

		public override IDictionary<ECTypedKey, ContentServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters)
		{
			CheckChannelState();
			return m_wcfClient.GetInstancesPolicy( repositoryConnection, typedKeys, extendedParameters );
		}

		public override IDictionary<ECTypedKey, ContentServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters, params String[] policyAssertions)
		{
			CheckChannelState();
			return m_wcfClient.GetInstancesPolicy( repositoryConnection, typedKeys, extendedParameters, policyAssertions );
		}

        public override ContentServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters contextData)
		{
			CheckChannelState();
			return m_wcfClient.GetInstancePolicy( repositoryConnection, instance, contextData );
        }

        public override ContentServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters contextData, params String[] policyAssertions)
		{
			CheckChannelState();
			return m_wcfClient.GetInstancePolicy( repositoryConnection, instance, contextData, policyAssertions );
        }

        public override IDictionary<ICCLInstance, ContentServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters)
		{
			CheckChannelState();
			return m_wcfClient.GetInstancesPolicy( repositoryConnection, instances, extendedParameters );
		}

        public override IDictionary<ICCLInstance, ContentServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters, params String[] policyAssertions)
		{
			CheckChannelState();
			return m_wcfClient.GetInstancesPolicy( repositoryConnection, instances, extendedParameters, policyAssertions );
		}

		/// <summary>
		/// Takes schemas and returns the classes the remote service reports as supporting the given
		/// assertions; the params array is forwarded unchanged.
		/// </summary>
		public override IEnumerable<ICCLan> GetClassesSupportingPolicyAssertions(RepositoryConnection repositoryConnection, ICollection<ICCFWork> schemas, IExtendedParameters extendedParameters, params string[] policyAssertions )
		{
			CheckChannelState();
			return m_wcfClient.GetClassesSupportingPolicyAssertions( repositoryConnection, schemas, extendedParameters, policyAssertions );
		}

		/// <summary>
		/// Callback from the service host: closing here drops the stale client, so the next query
		/// goes through CheckChannelState again.
		/// </summary>
		public void ServiceHostHasClosed()	// IECServiceContractCallback Method
		{
			CloseChannel();
		}

		/// <summary>
		/// The shared helper receives the current client, which may be null after CloseChannel,
		/// together with the client type and this proxy as callback, and its result is stored back
		/// into the field.
		/// </summary>
		private void CheckChannelState()
		{
			m_wcfClient = (ContentServiceWcfClient)ECServiceClient<IContentServiceContract, ContentServicePolicy>.CheckChannelState(m_wcfClient, typeof(ContentServiceWcfClient), this);
		}

		/// <summary>
		/// The null check makes repeated calls harmless, and clearing the field leaves the next
		/// query to obtain a client through CheckChannelState.
		/// </summary>
		public override void CloseChannel()
		{
			if ( m_wcfClient != null )
			{
				m_wcfClient.CloseChannel();
				m_wcfClient = null;
			}
		}

		/// <summary>
		/// Discovered as an extension in its own right; it reaches the service through
		/// ContentServiceFactory rather than through any particular proxy instance.
		/// </summary>
		[ECExtension]
		private class ShutdownHandler : IEventHookHandler
		{
			private static String[] s_applicationTypes = new String[] { ExtensionDirectoryEvent.APPLICATION };

			/// <summary>
			/// Returns true only when it handles the event; any other application name or hook code
			/// is declined with false and returns without side effects.
			/// </summary>
			public bool EventCallback(String application, int hookCode, Object args, ref int returnCode)
			{
				// Both conditions must hold: the extension-directory application and hook code 1.
				if ( application == ExtensionDirectoryEvent.APPLICATION && 1 == hookCode )
				{
					ContentServiceFactory.GetService().CloseChannel();
					return true;
				}
				return false;
			}

			/// <summary>
			/// The same static array is returned on every call and lists only the
			/// extension-directory application.
			/// </summary>
			public String[] ApplicationTypes
			{
				get
				{
					return s_applicationTypes;
				}
			}
		}

		/// <summary>
		/// Standard dispose pattern: the work is done in Dispose(bool), and finalization is
		/// suppressed afterwards.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only a managed dispose with a live client does anything, so calling it after
		/// CloseChannel has cleared the field disposes nothing.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if(disposing && m_wcfClient != null)
			{
				((IDisposable)m_wcfClient).Dispose();
			}
		}

		/// <summary>
		/// Typed WCF client over IContentServiceContract; the base class supplies Channel and the
		/// constructors, which only forward their arguments.
		/// </summary>
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		private class ContentServiceWcfClient	:	ECServiceClient<IContentServiceContract, ContentServicePolicy>
												,	IContentServiceContract
		{
			/// <summary>
			/// Used by the proxy constructor and by CheckChannelState, which is given this type;
			/// the other constructors differ only in how the endpoint is chosen.
			/// </summary>
			public ContentServiceWcfClient( InstanceContext callbackInstance )
				:	base( callbackInstance )
			{

			}

			public ContentServiceWcfClient( InstanceContext callbackInstance, string endpointConfigurationName )
				:	base( callbackInstance, endpointConfigurationName )
			{
			}

			public ContentServiceWcfClient( InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress )
				:	base( callbackInstance, endpointConfigurationName, remoteAddress )
			{
			}

			public ContentServiceWcfClient(	InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress )
				:	base( callbackInstance, endpointConfigurationName, remoteAddress )
			{
			}

			public ContentServiceWcfClient( InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress )
				:	base( callbackInstance, binding, remoteAddress )
			{
			}

			/// <summary>
			/// Root contents are scoped by session, so unlike GetContents no repository connection
			/// context is opened around the call.
			/// </summary>
			public ContentServicePageableContainer GetRootContents(	ECSession session,
																ContentGroup contentGroup,
																int pageSize,
																IExtendedParameters extendedParameters)
			{
				try
				{
					ContentServicePageableContainer contents = this.Channel.GetRootContents( session, contentGroup, pageSize, extendedParameters );
					// Runs on every returned container before the caller sees it, so any container
					// that comes out of this client has been attached to the remote service.
					contents.AttachToRemoteService();
					return contents;
				}
				catch ( CommunicationException ce )
				{
					// Only communication failures are converted: the message and inner exception
					// are kept, and the exception that ThrowingPolicy.Apply returns is thrown,
					// while other exceptions pass through unchanged.
					throw ThrowingPolicy.Apply( new EnvironmentalException( ce.Message, ce ) );
				}
			}			
			
			public ContentServicePageableContainer GetContents(	RepositoryConnection connection,
																ContentGroup contentGroup,
																IAUISelectionControl selectionControl,
																int pageSize)
			{
				try
				{
					// The connection context covers both the channel call and the attach step, and
					// it is disposed on return and also when an exception leaves the block.
					using ( new RepositoryConnectionContext( connection ) )
					{
						ContentServicePageableContainer contents = this.Channel.GetContents( connection, contentGroup, selectionControl, pageSize );
						contents.AttachToRemoteService();
						return contents;
					}
				}
				catch ( CommunicationException ce )
				{
					throw ThrowingPolicy.Apply( new EnvironmentalException( ce.Message, ce ) );
				}
			}			
			
			public ContentServicePageableContainer GetContents(	RepositoryConnection connection,
																ContentGroup contentGroup,
																IAUISelectionControl selectionControl,
																int pageSize,
																IExtendedParameters extendedParameters)
			{
				try
				{
					using ( new RepositoryConnectionContext( connection ) )
					{
						ContentServicePageableContainer contents = this.Channel.GetContents( connection, contentGroup, selectionControl, pageSize, extendedParameters );
						contents.AttachToRemoteService();
						return contents;
					}
				}
				catch ( CommunicationException ce )
				{
					throw ThrowingPolicy.Apply( new EnvironmentalException( ce.Message, ce ) );
				}
			}

			/// <summary>
			/// Unlike the query methods, a commit opens no connection context and returns nothing;
			/// only communication failures are converted.
			/// </summary>
			public void CommitChanges(	ContentServicePageableContainer container,
										String comments,
										WriteModifiers writeModifiers,
										IList<ECOperation> preCommitSequence,
										IList<ECOperation> postCommitSequence,
										BatchExecutionController<ICCLInstance> batchExecutionsController,
										IExtendedParameters extendedParameters)
			{
				try
				{
					this.Channel.CommitChanges( container, comments, writeModifiers, preCommitSequence, postCommitSequence, batchExecutionsController, extendedParameters );
				}
				catch ( CommunicationException ce )
				{
					throw ThrowingPolicy.Apply( new EnvironmentalException( ce.Message, ce ) );
				}
			}
		}

		/// <summary>
		/// Holds the active client, or null once the channel has been closed. It is replaced by
		/// each CheckChannelState call and cleared by CloseChannel.
		/// </summary>
		private ContentServiceWcfClient m_wcfClient;
	}
}
