using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace RENRALIO.ECSystem.ServiceModel
{
  /// <summary>
  /// This class is an extension to the sevice host.  The purpose is to store the callback 
  /// interfaces for clients that have subscribed to the service.
  /// </summary>
  internal class ClientCallbackStorage : IExtension<ServiceHostBase>
  {
    /// <summary>
    /// Add and Remove take lockObject around changes to this list.
    /// </summary>
    private List<IECServiceContractCallback> m_callbackList = new List<IECServiceContractCallback>();
    private object lockObject = new object();

    private bool m_isShuttingDown = false;

    /// <summary>
    /// Gets or sets a value indicating whether [server is shutting down].
    /// </summary>
    /// <value><c>true</c> if [server is shutting down]; otherwise, <c>false</c>.</value>
    public bool ServerIsShuttingDown
    {
      get { return m_isShuttingDown; }
      set { m_isShuttingDown = value; }
    }

    /// <summary>
    /// Adds the client callback.
    /// </summary>
    /// <param name="callback">The callback.</param>
    public void AddClientCallback( IECServiceContractCallback callback )
    {
      // Registering the same callback object again keeps a single entry.
      if (!m_callbackList.Contains(callback))
      {
        lock (lockObject)
        {
          m_callbackList.Add(callback);
        }
      }
    }

    /// <summary>
    /// Removes the client callback.
    /// </summary>
    /// <param name="callback">The callback.</param>
    /// \cond
    public void RemoveClientCallback(IECServiceContractCallback callback)
    {
      lock (lockObject)
      {
        m_callbackList.Remove(callback);
      }
    }
    /// \endcond

    /// <summary>
    /// Invokes all the callbacks.
    /// </summary>
    public void InvokeCallbacks()
    {
      // Each callback is read as a channel so its state can be checked. Callbacks that are closed
      // or faulted are skipped rather than called.
      Action<IECServiceContractCallback> invokeCallback = (IECServiceContractCallback callback) =>
      {
        if (((ICommunicationObject)callback).State == CommunicationState.Opened)
        {
          // A client that has gone away can still read as opened (Mono does not close the
          // callback channels with their session); the remaining clients are told all the same.
          try
          {
            callback.ServiceHostHasClosed();
          }
          catch (ObjectDisposedException)
          {
          }
          catch (CommunicationException)
          {
          }
        }
      };

      // Entries stay in the list after notification. Only RemoveClientCallback removes them. The
      // callbacks are told from a copy, since clients register and leave while they are told.
      IECServiceContractCallback[] callbacks;
      lock (lockObject)
      {
        callbacks = m_callbackList.ToArray();
      }
      Array.ForEach(callbacks, invokeCallback);
    }

    #region IExtension<ServiceHost> Members

    /// <summary>
    /// When implemented by a class, enables an extension object to find out when it has been
    /// attached to an extensible object.
    /// </summary>
    /// <param name="owner">The extensible object that aggregates this extension.</param>
    public void Attach( ServiceHostBase owner )
    {
    }

    /// <summary>
    /// When implemented by a class, enables an object to find out when it is no longer aggregated.
    /// </summary>
    /// <param name="owner">The extensible object that aggregates this extension.</param>
    /// \cond
    public void Detach( ServiceHostBase owner )
    {
    }
    /// \endcond

    #endregion
  }
}
