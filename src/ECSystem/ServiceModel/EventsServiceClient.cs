using System;
using System.ServiceModel;

using RENRALIO.ECSystem.Extensibility;

namespace RENRALIO.ECSystem.ServiceModel
{
  [CallbackBaseAddressBehaviorAttribute(CallbackPort = 0)]
  class EventsServiceClient : IEventsServiceContract, IEventHookTriggerCallback, IDisposable
  {
    /// <summary>
    /// Static, so every instance shares one proxy. Its callback context is the instance that
    /// created it.
    /// </summary>
    private static EventsServiceProxy m_proxy;

    [ECExtension]
    private class ShutdownHandler : IEventHookHandler
    {
      public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
      {
        // Only hook code 1 from the extension directory application is handled. It closes the
        // shared channel and reports the hook as consumed by returning true.
        if (application == ExtensionDirectoryEvent.APPLICATION && 1 == hookCode)
        {
          if (m_proxy != null)
          {
            m_proxy.CloseChannel();
          }

          return true;
        }

        return false;
      }

      #region IEventHookHandler Members

      public string[] ApplicationTypes
      {
        get { return s_applicationTypes; }
      }

      static private string[] s_applicationTypes = new string[] { ExtensionDirectoryEvent.APPLICATION };

      #endregion
    }

    public EventsServiceClient()
    {
      // Create the proxy
      if (m_proxy == null)
      {
        // Only the first instance builds the proxy. Server callbacks therefore reach that first
        // instance, and later instances reuse its channel.
        m_proxy = new EventsServiceProxy(new InstanceContext(this));
      }

    }

    public void Subscribe()
    {

      if (m_proxy == null)
      {
        m_proxy = new EventsServiceProxy(new InstanceContext(this));
      }
      m_proxy.Subscribe();
    }

    public void Unsubscribe()
    {

      // A disposed proxy closed its session, which ended the subscription on the server.
      if (m_proxy == null)
      {
        return;
      }
      m_proxy.Unsubscribe();
    }

    /// <summary>
    /// Triggers the event.
    /// </summary>
    /// <param name="appType">Type of the app.</param>
    /// <param name="eventCode">The event code.</param>
    /// <param name="args">The arguments.</param>
    public void EventHookTrigger(string appType, int eventCode, object args)
    {

      // Relays each event pushed by the server into the local hook manager.
      EventHookManager.TriggerEvent(appType, eventCode, args, false);
    }

    #region IDisposable Members

    /// <summary>
    /// Releases the proxy.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes the specified disposing.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> [disposing].</param>
    protected virtual void Dispose(bool disposing)
    {
      // Do cleanup here
      if (disposing && m_proxy != null)
      {
        m_proxy.CloseChannel();
        m_proxy = null;
      }
    }

    #endregion
  }
}
