using System;
using System.Collections.Generic;
using System.ServiceModel;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Session;
using System.Collections;

namespace RENRALIO.ECSystem
{
   #region PUBLIC CLASSES

   /// <summary>
   /// This class implements a forward-only cursor into the underlying service data model for 
   /// the PageableContainer concrete type.  It is not a thread-safe type and objects of this
   /// type should not be used by multiple threads.
   /// </summary>
   /// <typeparam name="T">The data model type that individual elements are extracted as.</typeparam>
   public class ForwardCursorRemoteServiceDataSupplier<T> : IPageableContainerDataSupplier<T>
   {
      /// <summary>
      /// Constructs a <see cref="ForwardCursorRemoteServiceDataSupplier{T}"/> .
      /// </summary>
      /// <param name="session">The <see cref="ECSession"/> used to attach to the remote service.</param>
      /// <param name="connection">
      /// The <see cref="RepositoryConnection"/> to the location of the table where the PageableContainer
      /// resides.
      /// </param>
      /// <param name="containerId">The ID of the PageableContainer contents to retrieve.</param>
      public ForwardCursorRemoteServiceDataSupplier( ECSession session, RepositoryConnection connection, string containerId )
      {
         m_wcfClient = new PageableContainerServiceWCFClient();
         m_connection = connection;

         // An explicit session takes priority; otherwise the connection's own session is used. One
         // of the two must be non-null.
         if (session != null)
         {
            m_wcfClient.Attach(session, connection, containerId);
         }
         else if (connection != null)
         {
            m_wcfClient.Attach(connection.Session, connection, containerId);

         }
         else
         {
            throw ThrowingPolicy.Apply(new ProgrammerException("Can not attach PageableContainer to a remote service because it is not associated with an ECSession or RepositoryConnection"));
         }
      }

      #region IPageableContainerDataSupplier Members

      /// <include file='ForwardCursorVisitor.xml' path='/PageableContainer/TemplateType[@type="Items"]/*'/>
      public IEnumerable<T> Items
      {
         get
         {
            // don't want to bother clearing the flags on the wcf client since 
            // we are throwing it out anyways.

            if ( m_disposed == true )
            {
               // The getter is an iterator, so this check runs at the first MoveNext, not when
               // Items is read.
               throw new ObjectDisposedException( "ForwardCursorRemoteServiceDataSupplier" );
            }

            // The page count is read once and fixed as the loop bound for this enumeration.
            int pages = m_wcfClient.PageCount();
            RepositoryConnectionContext connectionContext = null;
            
            try
            {
               for ( int i = 0; i < pages; ++i )
               {
                  if ( null != m_connection )
                  {
                     // A context is opened only around the page fetch and disposed before any item
                     // is yielded, so none is held while the caller works on the items.
                     connectionContext = new RepositoryConnectionContext( m_connection );
                  }

                  IEnumerable items = m_wcfClient.ElementsInCurrentPage();

                  if ( connectionContext != null )
                  {
                     connectionContext.Dispose();
                  }

                  // The foreach casts each element to T; an element of another type throws
                  // InvalidCastException here.
                  foreach ( T item in items )
                  {
                     yield return item;
                  }

                  // This runs only after the whole page has been yielded; if the caller stops
                  // early, the client stays on its current page.
                  m_wcfClient.NextPage();
               }
            }
            finally
            {
               // Runs when the enumerator is disposed, including after an early break or an
               // exception in the loop.
               if ( connectionContext != null )
               {
                  connectionContext.Dispose();
               }
            }
         }
      }

      #endregion

      #region IDisposable Members

      /// <include file='ForwardCursorVisitor.xml' path='/PageableContainer/IDisposable/[@type="Dispose"]/*'/>
      public void Dispose()
      {
         Dispose( true );
         GC.SuppressFinalize( this );
      }

      #endregion

      #region PROTECTED METHODS

      /// <summary>
      /// Called when <see cref="Dispose()"/> is invoked.
      /// </summary>
      /// <param name="disposing"><c>true</c> if the dispose operation is intentional and not a result of 
      /// the object being finalized.  When <paramref name="disposing"/> is <c>false</c> only unmanaged
      /// resources should be cleaned up.</param>
      protected virtual void Dispose( bool disposing )
      {
         if ( disposing && m_wcfClient != null )
         {
            // its too time consuming to figure out what states the service/client thinks
            // it should be in because of an enumeration not being completed so this is the
            // quickest way to force the channel shut..

            // We are this far into the process of disposal and it's never going to be used again - so supress any exception that
            // might get thrown...
            try
            {
               // Close can throw when the channel is faulted or mid-enumeration; Abort then tears
               // it down without a graceful close.
               m_wcfClient.Close();
            }
            catch
            {
               m_wcfClient.Abort();
            }

            // Cleared so that a repeat Dispose skips the close.
            m_wcfClient = null;
         }
         // Set on every Dispose path, so Items refuses to enumerate afterwards.
         m_disposed = true;
      }
      #endregion PROTECTED METHODS

      #region ATTRIBUTES

      /// <summary>
      /// Disposal state of the connection.
      /// </summary>
      private bool m_disposed;

      /// <summary>
      /// <see cref="RepositoryConnection"/> wrapping <see cref="m_wcfClient"/>.
      /// </summary>
      private RepositoryConnection m_connection;

      /// <summary>
      /// The WCF client managing the communication channel.
      /// </summary>
      private PageableContainerServiceWCFClient m_wcfClient;
      #endregion ATTRIBUTES
   }

   #endregion PUBLIC CLASSES
}
