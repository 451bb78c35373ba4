/*
 * Implements the navigation service on the client side by forwarding each call over a WCF duplex
 * channel. Each public override calls CheckChannelState first; its result replaces m_wcfClient,
 * and the call is then passed to the nested NavigationServiceWcfClient. That client calls the
 * contract's Channel and turns a CommunicationException into an EnvironmentalException passed
 * through ThrowingPolicy.Apply. Paged calls return a NavigationResults whose later pages come from
 * a forward-cursor supplier keyed by the server container's ID. The proxy is also the callback
 * object, so ServiceHostHasClosed from the host and the ShutdownHandler hook both lead to
 * CloseChannel, which nulls m_wcfClient until the next CheckChannelState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Diagnostics;

using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Extensibility;



using RENRALIO.Collections;
using RENRALIO.Exceptions;


using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.EC.Presentation.Navigation
{
  /// <summary>
  /// The class implements IECServiceContractCallback and hands itself to the InstanceContext in the
  /// constructor, so it is both the caller of the service and the receiver of the host's callbacks.
  /// </summary>
  [LocalizationBehavior, CallbackBaseAddressBehavior(CallbackPort=0), ECExtension]
  class NavigationServiceProxy : NavigationService, IECServiceContractCallback, IDisposable
  {
    /// <summary>
    /// Event hook that closes the navigation service channel on one application event. It holds no
    /// proxy reference and acts on whatever NavigationServiceFactory.GetService() returns.
    /// </summary>
    [ECExtension]
    class ShutdownHandler : IEventHookHandler
    {
      /// <summary>
      /// Single-entry array returned by ApplicationTypes; it is static, so every caller receives
      /// the same array instance.
      /// </summary>
      private static string[] s_applicationTypes = new string [] { ExtensionDirectoryEvent.APPLICATION };
      #region IEventHookHandler Members
      /// <summary>
      /// Handles the event only when both the application name matches and hookCode is 1. It then
      /// returns true. For any other pair it returns false and does nothing. returnCode is never
      /// written, so the caller's value is passed back unchanged.
      /// </summary>
      public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
      {
        // String == in C# compares values, so an equal string from another source also matches;
        // both conditions must hold, so a matching application with a different hook code is
        // ignored.
        if ((ExtensionDirectoryEvent.APPLICATION == application) && (1 == hookCode))
        {
          // Closes the channel on the factory's current service, not on a proxy instance held by
          // this handler.
          NavigationServiceFactory.GetService().CloseChannel();
          return true;
        }
        return false;
      }
      /// <summary>
      /// Reports the single application type this hook handles, taken from the shared static array.
      /// </summary>
      public string[] ApplicationTypes
      {
        get { return s_applicationTypes; }
      }
      #endregion
    }

    #region instance data
    /// <summary>
    /// The only mutable state of the proxy. It is null after CloseChannel and is reassigned from
    /// the result of CheckChannelState before every forwarded call.
    /// </summary>
    NavigationServiceWcfClient m_wcfClient = null;
    #endregion

    #region ctor
    /// <summary>
    /// Wrapping this in an InstanceContext routes the service's callbacks, such as
    /// ServiceHostHasClosed, to this proxy. The client is built with the callback-only constructor,
    /// so the base class chooses the endpoint.
    /// </summary>
    public NavigationServiceProxy()
    {
      InstanceContext instanceContext = new InstanceContext(this);
      m_wcfClient = new NavigationServiceWcfClient(instanceContext);
    }
    #endregion

    #region NavigationService Implementation

    /// <summary>
    /// Every forwarding method calls CheckChannelState before using m_wcfClient. After CloseChannel
    /// the field is null, so calling the client without this step would throw a
    /// NullReferenceException.
    /// </summary>
    public override NavigationResults GetRootNodes(ECSession session, int pageSize, IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetRootNodes(session, pageSize, extendedParameters);
    }

    /// <summary>
    /// Overload without extended parameters; it maps to the matching three-argument contract call
    /// rather than passing a null parameter set.
    /// </summary>
    public override NavigationResults GetChildren(RepositoryConnection connection, NavNode ecNavNode, int pageSize)
    {
      CheckChannelState();
      return m_wcfClient.GetChildren(connection, ecNavNode, pageSize);
    }

    public override NavigationResults GetChildren(RepositoryConnection connection, NavNode ecNavNode, int pageSize, IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetChildren(connection, ecNavNode, pageSize, extendedParameters);
    }

    /// <summary>
    /// Single-node lookups, moniker and display-path calls return the remote result as is; only the
    /// paged calls above wrap their results.
    /// </summary>
    public override NavNode GetParent(RepositoryConnection connection, NavNode ecNavNode, IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetParent(connection, ecNavNode, extendedParameters);
    }

    public override NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key)
    {
      CheckChannelState();
      return m_wcfClient.GetNodeFromKey(connection, key);
    }

    public override NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key, IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetNodeFromKey(connection, key, extendedParameters);
    }

    /// <summary>
    /// Variant that also sends a parent node along with the key; all four arguments are forwarded
    /// unchanged.
    /// </summary>
    public override NavNode GetNodeFromKey(RepositoryConnection connection, NavNode parent, ECTypedKey key, IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetNodeFromKey(connection, parent, key, extendedParameters);
    }

    public override NavNode GetNodeByMoniker(RepositoryConnection connection, string moniker)
    {
      CheckChannelState();
      return m_wcfClient.GetNodeByMoniker(connection, moniker);
    }

    public override NavNode GetNodeByMoniker(RepositoryConnection connection, string moniker, IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetNodeByMoniker(connection, moniker, extendedParameters);
    }

    public override string GetMonikerByNode(RepositoryConnection connection, NavNode navNode)
    {
      CheckChannelState();
      return m_wcfClient.GetMonikerByNode(connection, navNode);
    }

    public override string GetMonikerByNode(RepositoryConnection connection, NavNode navNode, IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetMonikerByNode(connection, navNode, extendedParameters);
    }

    public override string GetDisplayPath(RepositoryConnection connection, NavNode navNode)
    {
      CheckChannelState();
      return m_wcfClient.GetDisplayPath(connection, navNode);
    }

    public override string GetDisplayPath(RepositoryConnection connection, NavNode navNode, IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetDisplayPath(connection, navNode, extendedParameters);
    }

    /// <summary>
    /// Returns the collection produced by the contract call. Both overloads follow the same
    /// check-then-forward order.
    /// </summary>
    public override ICollection<ICCLan> GetTreePresentationOptionsInfo(RepositoryConnection repositoryConnection)
    {
      CheckChannelState();
      return m_wcfClient.GetTreePresentationOptionsInfo(repositoryConnection);
    }

    public override ICollection<ICCLan> GetTreePresentationOptionsInfo(RepositoryConnection repositoryConnection, IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetTreePresentationOptionsInfo(repositoryConnection, extendedParameters);
    }

    /// <summary>
    /// Answered locally from NavigationServicePolicy.DefaultPolicy without CheckChannelState or a
    /// remote call, so it works even while the channel is closed.
    /// </summary>
    public override NavigationServicePolicy DefaultPolicy
    {
      get
      {
        return NavigationServicePolicy.DefaultPolicy;
      }
    }

    /// <summary>
    /// Plugin queries pass through the same check-then-forward sequence; the session or plugin ID
    /// is sent as given.
    /// </summary>
    public override ICollection<ECPluginIdentifier> GetECPluginIdentifierCollection(ECSession session)
    {
      CheckChannelState();
      return m_wcfClient.GetECPluginIdentifierCollection(session);
    }

    public override bool IsProviderRegistered(string pluginID)
    {
      CheckChannelState();
      return m_wcfClient.IsProviderRegistered(pluginID);
    }

    public override ECPluginIdentifier GetECPluginIdentifier(ECSession session, string pluginID)
    {
      CheckChannelState();
      return m_wcfClient.GetECPluginIdentifier(session, pluginID);
    }

    public override NavigationServicePolicy GetProviderPolicy(string pluginID, IExtendedParameters contextData)
    {
      CheckChannelState();
      return m_wcfClient.GetProviderPolicy(pluginID, contextData);
    }

    /// <summary>
    /// policyAssertions is a params array. A caller that passes no assertions forwards an empty
    /// array, not null, and the call still goes through this overload.
    /// </summary>
    public override NavigationServicePolicy GetProviderPolicy(string pluginID, IExtendedParameters contextData, 
      params string[] policyAssertions)
    {
      CheckChannelState();
      return m_wcfClient.GetProviderPolicy(pluginID, contextData, policyAssertions);
    }

    public override NavigationServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, 
      IExtendedParameters contextData)
    {
      CheckChannelState();
      return m_wcfClient.GetRepositoryPolicy(repositoryIdentifier, contextData);
    }

    public override NavigationServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, 
      IExtendedParameters contextData, params string[] policyAssertions)
    {
      CheckChannelState();
      return m_wcfClient.GetRepositoryPolicy(repositoryIdentifier, contextData, policyAssertions);
    }

    public override NavigationServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, 
      IExtendedParameters contextData)
    {
      CheckChannelState();
      return m_wcfClient.GetRepositoryConnectionPolicy(repositoryConnection, contextData);
    }

    public override NavigationServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters contextData, 
      params string[] policyAssertions)
    {
      CheckChannelState();
      return m_wcfClient.GetRepositoryConnectionPolicy(repositoryConnection, contextData, policyAssertions);
    }

    public override NavigationServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, 
      IExtendedParameters contextData)
    {
      CheckChannelState();
      return m_wcfClient.GetClassPolicy(repositoryConnection, ccLan, contextData);
    }

    public override NavigationServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters contextData, 
      params string[] policyAssertions)
    {
      CheckChannelState();
      return m_wcfClient.GetClassPolicy(repositoryConnection, ccLan, contextData, policyAssertions);
    }

    /// <summary>
    /// Batch form of the class policy query; the result maps each class to its policy, as returned
    /// by the client.
    /// </summary>
    public override IDictionary<ICCLan, NavigationServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, 
      ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetClassesPolicy(repositoryConnection, ccLanes, extendedParameters);
    }

    public override IDictionary<ICCLan, NavigationServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes, 
      IExtendedParameters extendedParameters, params string[] policyAssertions)
    {
      CheckChannelState();
      return m_wcfClient.GetClassesPolicy(repositoryConnection, ccLanes, extendedParameters, policyAssertions);
    }

    public override NavigationServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, 
      IExtendedParameters contextData)
    {
      CheckChannelState();
      return m_wcfClient.GetInstancePolicy(repositoryConnection, typedKey, contextData);
    }

    public override NavigationServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters contextData, 
      params string[] policyAssertions)
    {
      CheckChannelState();
      return m_wcfClient.GetInstancePolicy(repositoryConnection, typedKey, contextData, policyAssertions);
    }

    /// <summary>
    /// Instance policies can be asked for by typed key or by instance object. Each has a single and
    /// a batch overload, with and without assertions.
    /// </summary>
    public override IDictionary<ECTypedKey, NavigationServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, 
      IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetInstancesPolicy(repositoryConnection, typedKeys, extendedParameters);
    }

    public override IDictionary<ECTypedKey, NavigationServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, 
      IExtendedParameters extendedParameters, params string[] policyAssertions)
    {
      CheckChannelState();
      return m_wcfClient.GetInstancesPolicy(repositoryConnection, typedKeys, extendedParameters, policyAssertions);
    }

    public override NavigationServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, 
      ICCLInstance instance, IExtendedParameters contextData)
    {
      CheckChannelState();
      return m_wcfClient.GetInstancePolicy(repositoryConnection, instance, contextData);
    }

    public override NavigationServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, 
      ICCLInstance instance, IExtendedParameters contextData, params string[] policyAssertions)
    {
      CheckChannelState();
      return m_wcfClient.GetInstancePolicy(repositoryConnection, instance, contextData, policyAssertions);
    }

    public override IDictionary<ICCLInstance, NavigationServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, 
      ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters)
    {
      CheckChannelState();
      return m_wcfClient.GetInstancesPolicy(repositoryConnection, instances, extendedParameters);
    }

    public override IDictionary<ICCLInstance, NavigationServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, 
      ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters, params string[] policyAssertions)
    {
      CheckChannelState();
      return m_wcfClient.GetInstancesPolicy(repositoryConnection, instances, extendedParameters, policyAssertions);
    }

    /// <summary>
    /// Returns the classes from the given schemas that the client reports as supporting the listed
    /// assertions.
    /// </summary>
    public override IEnumerable<ICCLan> GetClassesSupportingPolicyAssertions(RepositoryConnection repositoryConnection, 
      ICollection<ICCFWork> schemas, IExtendedParameters extendedParameters, params string[] policyAssertions)
    {
      CheckChannelState();
      return m_wcfClient.GetClassesSupportingPolicyAssertions(repositoryConnection, schemas, extendedParameters, policyAssertions);
    }

    #endregion

    #region IECServiceContractCallback Members

    /// <summary>
    /// Called by the service through the callback contract when its host closes. Closing here means
    /// the next forwarded call starts from a null client in CheckChannelState.
    /// </summary>
    public void ServiceHostHasClosed()
    {
      CloseChannel();
    }

    #endregion

    #region IECServiceContractClient Members
    /// <summary>
    /// Passes the current client, possibly null, together with the concrete client type and this
    /// proxy as the callback object. The returned object is cast back, so a result of another type
    /// throws InvalidCastException.
    /// </summary>
    private void CheckChannelState()
    {
      m_wcfClient = (NavigationServiceWcfClient) ECServiceClient<INavigationServiceContract, NavigationServicePolicy>.CheckChannelState(m_wcfClient, typeof(NavigationServiceWcfClient), this);
    }

    /// <summary>
    /// Safe to call more than once: the null check makes a second call a no-op. Setting the field
    /// to null after closing keeps later calls from reusing the closed client.
    /// </summary>
    public override void CloseChannel()
    {
      if (null != m_wcfClient)
      {
        m_wcfClient.CloseChannel();
        m_wcfClient = null;
      }
    }
    #endregion

    #region IDisposable
    /// <summary>
    /// Runs the disposing path and then removes the object from finalization.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes the WCF client only when called with disposing true and a client exists. Unlike
    /// CloseChannel, it does not clear m_wcfClient.
    /// </summary>
    protected void Dispose(bool disposing)
    {
      if (disposing && (null != m_wcfClient))
      {
        ((IDisposable) m_wcfClient).Dispose();
      }
    }
    #endregion

    /// <summary>
    /// Typed WCF client for INavigationServiceContract. Each method calls Channel inside a try
    /// block and converts communication failures. DebuggerStepThrough makes the debugger step over
    /// these wrappers.
    /// </summary>
    [DebuggerStepThrough]
    private class NavigationServiceWcfClient : ECServiceClient<INavigationServiceContract, NavigationServicePolicy>, INavigationServiceContract
    {
      #region ctor
      /// <summary>
      /// Callback-only constructor, the one the proxy constructor uses. Like the other overloads,
      /// it passes its arguments straight to ECServiceClient.
      /// </summary>
      public NavigationServiceWcfClient(InstanceContext callbackInstance)
        : base(callbackInstance)
      {
      }

      /// <summary>
      /// The remaining constructors select an endpoint by configuration name, address or explicit
      /// binding; none adds logic of its own.
      /// </summary>
      public NavigationServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName)
        : base(callbackInstance, endpointConfigurationName)
      {
      }

      public NavigationServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress)
        : base(callbackInstance, endpointConfigurationName, remoteAddress)
      {
      }

      public NavigationServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress)
        : base(callbackInstance, endpointConfigurationName, remoteAddress)
      {
      }

      public NavigationServiceWcfClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
        : base(callbackInstance, binding, remoteAddress)
      {
      }
      #endregion
      
      #region INavigationServiceContract Members

      /// <summary>
      /// The server returns a disposable PageableContainer. Only its Count and ID are copied into
      /// the NavigationResults. For example, with pageSize 50 and a container whose Count is 120,
      /// the results receive the session, 120, 50 and a supplier holding that container's ID. The
      /// supplier gets the session and a null connection.
      /// </summary>
      public NavigationResults GetRootNodes(ECSession session, int pageSize, IExtendedParameters extendedParameters)
      {
        try
        {
          // The using statement disposes the container after the NavigationResults has been built
          // and before it is returned. Later pages are read through the supplier by ID, not from
          // this container.
          using (PageableContainer<NavNode> result = Channel.GetRootNodes(session, pageSize, extendedParameters))
            return new NavigationResults (session, result.Count, pageSize,
              new ForwardCursorRemoteServiceDataSupplier<NavNode> (session, null, result.ID));
        }
        catch (CommunicationException commEx)
        {
          // FaultException derives from CommunicationException, so service faults are wrapped here
          // as well. A TimeoutException does not derive from it and propagates unchanged. Apply
          // returns the exception that is thrown.
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      /// <summary>
      /// Unlike GetRootNodes, the supplier receives a null session and the connection. The results'
      /// session is read from connection.Session after the remote call returns, so connection must
      /// be non-null.
      /// </summary>
      public NavigationResults GetChildren(RepositoryConnection connection, NavNode ecNavNode, int pageSize)
      {
        try
        {
          using (PageableContainer<NavNode> result = Channel.GetChildren(connection, ecNavNode, pageSize))
            return new NavigationResults (connection.Session, result.Count, pageSize,
              new ForwardCursorRemoteServiceDataSupplier<NavNode> (null, connection, result.ID));
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      /// <summary>
      /// Same as the three-argument form, with extendedParameters also sent to the server; wrapping
      /// and disposal are unchanged.
      /// </summary>
      public NavigationResults GetChildren(RepositoryConnection connection, NavNode ecNavNode, int pageSize, IExtendedParameters extendedParameters)
      {
        try
        {
          using (PageableContainer<NavNode> result = Channel.GetChildren(connection, ecNavNode, pageSize, extendedParameters))
            return new NavigationResults (connection.Session, result.Count, pageSize,
              new ForwardCursorRemoteServiceDataSupplier<NavNode> (null, connection, result.ID));
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      /// <summary>
      /// Non-paged calls return the channel's result directly. They share the same
      /// CommunicationException conversion, so callers see an EnvironmentalException for
      /// communication failures.
      /// </summary>
      public NavNode GetParent(RepositoryConnection connection, NavNode ecNavNode, IExtendedParameters extendedParameters)
      {
        try
        {
          return Channel.GetParent(connection, ecNavNode, extendedParameters);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      public NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key)
      {
        try
        {
          return Channel.GetNodeFromKey(connection, key);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      public NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key, IExtendedParameters extendedParameters)
      {
        try
        {
          return Channel.GetNodeFromKey(connection, key, extendedParameters);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      /// <summary>
      /// Parent-qualified key lookup, forwarded as one call with all four arguments.
      /// </summary>
      public NavNode GetNodeFromKey(RepositoryConnection connection, NavNode parent, ECTypedKey key, IExtendedParameters extendedParameters)
      {
        try
        {
          return Channel.GetNodeFromKey(connection, parent, key, extendedParameters);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      /// <summary>
      /// Moniker lookups send the moniker string as given; any validation happens on the service
      /// side of the call.
      /// </summary>
      public NavNode GetNodeByMoniker(RepositoryConnection connection, string moniker)
      {
        try
        {
          return Channel.GetNodeByMoniker(connection, moniker);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      public NavNode GetNodeByMoniker(RepositoryConnection connection, string moniker, IExtendedParameters extendedParameters)
      {
        try
        {
          return Channel.GetNodeByMoniker(connection, moniker, extendedParameters);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      /// <summary>
      /// Reverse of GetNodeByMoniker: it returns the moniker string the service produces for the
      /// node.
      /// </summary>
      public string GetMonikerByNode(RepositoryConnection connection, NavNode navNode)
      {
        try
        {
          return Channel.GetMonikerByNode(connection, navNode);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      public string GetMonikerByNode(RepositoryConnection connection, NavNode navNode, IExtendedParameters extendedParameters)
      {
        try
        {
          return Channel.GetMonikerByNode(connection, navNode, extendedParameters);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      /// <summary>
      /// Returns the service's display path string for the node; no local formatting is applied.
      /// </summary>
      public string GetDisplayPath(RepositoryConnection connection, NavNode navNode)
      {
        try
        {
          return Channel.GetDisplayPath(connection, navNode);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      public string GetDisplayPath(RepositoryConnection connection, NavNode navNode, IExtendedParameters extendedParameters)
      {
        try
        {
          return Channel.GetDisplayPath(connection, navNode, extendedParameters);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      /// <summary>
      /// Returns the collection from the channel directly, with the same exception conversion as
      /// the other contract methods.
      /// </summary>
      public ICollection<ICCLan> GetTreePresentationOptionsInfo(RepositoryConnection connection)
      {
        try
        {
          return Channel.GetTreePresentationOptionsInfo(connection);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      public ICollection<ICCLan> GetTreePresentationOptionsInfo(RepositoryConnection connection, IExtendedParameters extendedParameters)
      {
        try
        {
          return Channel.GetTreePresentationOptionsInfo(connection, extendedParameters);
        }
        catch (CommunicationException commEx)
        {
          throw ThrowingPolicy.Apply (new EnvironmentalException (commEx.Message, commEx));
        }
      }

      #endregion
    }
  }
}
