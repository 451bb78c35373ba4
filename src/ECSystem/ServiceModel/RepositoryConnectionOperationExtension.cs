/*
 * Carries a RepositoryConnection on the current WCF OperationContext, so code running inside a
 * service operation can reach it through the static Current property. Setting Current adds the
 * extension to the context's extensions, and reading it finds the extension there again.
 */
using System.ServiceModel;
using System.ServiceModel.Dispatcher;

using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.ECSystem.ServiceModel
{
  class RepositoryConnectionOperationExtension : IExtension<OperationContext>
  {
    /// <summary>
    /// Set only by the constructor; nothing here replaces it later.
    /// </summary>
    private RepositoryConnection m_connection;

    public RepositoryConnectionOperationExtension( RepositoryConnection connection )
    {
      m_connection = connection;
    }

    public RepositoryConnection Connection
    {
      get { return m_connection; }
    }

    #region IExtension<OperationContext> Members

    public void Attach( OperationContext owner )
    {
      
    }

    public void Detach( OperationContext owner )
    {
      
    }

    #endregion

    /// <summary>
    /// Gets or sets the current.
    /// </summary>
    /// <value>The current.</value>
    public static RepositoryConnectionOperationExtension Current
    {
      get
      {
        // Outside an operation, or before any extension was added, this yields null.
        return OperationContext.Current == null ? null : OperationContext.Current.Extensions.Find<RepositoryConnectionOperationExtension>();
      }
      set
      {
        // With no operation in progress the assigned value is dropped silently.
        if (OperationContext.Current != null)
        {
          OperationContext.Current.Extensions.Add(value);
        }
      }
    }
  }
}
