using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace RENRALIO.ECSystem.ServiceModel
{
  /// <summary>
  /// Duplex proxy. The single-argument constructor takes the endpoint for this contract from
  /// configuration, and server calls arrive on the supplied callback instance.
  /// </summary>
  class EventsServiceProxy : DuplexClientBase<IEventsServiceContract>, IEventsServiceContract
  {
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="EventsServiceProxy"/> class.
    /// </summary>
    /// <param name="callbackInstance">The callback instance.</param>
    public EventsServiceProxy(InstanceContext callbackInstance)
      : base(callbackInstance)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EventsServiceProxy"/> class.
    /// </summary>
    /// <param name="callbackInstance">The callback instance.</param>
    /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
    public EventsServiceProxy(InstanceContext callbackInstance, string endpointConfigurationName) 
      : base(callbackInstance, endpointConfigurationName)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EventsServiceProxy"/> class.
    /// </summary>
    /// <param name="callbackInstance">The callback instance.</param>
    /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
    /// <param name="remoteAddress">The remote address.</param>
    public EventsServiceProxy(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress)
      : base(callbackInstance, endpointConfigurationName, remoteAddress)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EventsServiceProxy"/> class.
    /// </summary>
    /// <param name="callbackInstance">The callback instance.</param>
    /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
    /// <param name="remoteAddress">The remote address.</param>
    public EventsServiceProxy(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress)
      : base(callbackInstance, endpointConfigurationName, remoteAddress)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EventsServiceProxy"/> class.
    /// </summary>
    /// <param name="callbackInstance">The callback instance.</param>
    /// <param name="binding">The binding.</param>
    /// <param name="remoteAddress">The remote address.</param>
    public EventsServiceProxy(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
      : base(callbackInstance, binding, remoteAddress)
    {
    }
    #endregion

    #region IEventsServiceContract Members

    public void Subscribe()
    {
      // The Channel property opens the channel on first use. After CloseChannel, calls through it
      // fail.
      Channel.Subscribe();
    }

    public void Unsubscribe()
    {
      Channel.Unsubscribe();
    }

    #endregion

    /// <summary>
    /// Closes the channel.
    /// </summary>
    internal void CloseChannel()
    {
      // A faulted channel cannot be closed gracefully, because Close throws, so it is aborted
      // directly.
      if (State != CommunicationState.Faulted)
      {
        try
        {
          Close();
        }
        catch (CommunicationException)
        {
          // Close can fail partway through shutdown. Abort still releases the channel without
          // waiting for the other side.
          Abort();
        }
        catch (TimeoutException)
        {
          Abort();
        }
      }
      else
      {
        Abort();
      }
    }
  }
}
