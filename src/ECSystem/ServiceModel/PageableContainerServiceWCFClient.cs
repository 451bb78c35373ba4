using System;
using System.Collections;
using System.Data;
using System.ServiceModel;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Client of the pageable container service. One client holds one session, attached to one
    /// container on the service side; the endpoint comes from the client configuration of
    /// <see cref="IPageableContainerServiceContract"/>.
    /// </summary>
    public class PageableContainerServiceWCFClient : ClientBase<IPageableContainerServiceContract>, IPageableContainerServiceContract
    {
        /// <summary>
        /// Creates a client for the configured endpoint.
        /// </summary>
        public PageableContainerServiceWCFClient()
        {
            this.Endpoint.Behaviors.Add(new FaultExceptionClientInspector());
        }

        /// <summary>
        /// Sets the type surrogate on every operation before the channel is built.
        /// </summary>
        /// <returns>The channel.</returns>
        protected override IPageableContainerServiceContract CreateChannel()
        {
            DynamicTypeSurrogate.SetSurrogateOnAllOperations(ChannelFactory.Endpoint.Contract);

            return base.CreateChannel();
        }

        /// <summary>
        /// Attaches to the container with the given ID for the elements of a repository connection.
        /// The operations that return elements run inside a <see cref="RepositoryConnectionContext"/>
        /// of that connection unless the caller has one open already, so the elements received are
        /// bound to it.
        /// </summary>
        /// <param name="session">The session the container belongs to.</param>
        /// <param name="connection">The connection of the elements, or <c>null</c>.</param>
        /// <param name="containerID">The ID of the container.</param>
        public void Attach(ECSession session, RepositoryConnection connection, string containerID)
        {
            m_connection = connection;
            Attach(session, containerID);
        }

        #region IPageableContainerServiceContract Members

        /// <summary>
        /// Attaches to the container with the given ID; this opens the session.
        /// </summary>
        public void Attach(ECSession session, string containerID)
        {
            try
            {
                Channel.Attach(session, containerID);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// The element at the given index.
        /// </summary>
        public object GetElement(int elementIndex)
        {
            try
            {
                using (OpenConnectionContext())
                {
                    return Channel.GetElement(elementIndex);
                }
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// The elements of the current page.
        /// </summary>
        public IEnumerable ElementsInCurrentPage()
        {
            try
            {
                using (OpenConnectionContext())
                {
                    return Channel.ElementsInCurrentPage();
                }
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// The elements of all pages.
        /// </summary>
        public IEnumerable ElementsInAllPages()
        {
            try
            {
                using (OpenConnectionContext())
                {
                    return Channel.ElementsInAllPages();
                }
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Moves the remote container to its first page.
        /// </summary>
        public void FirstPage()
        {
            try
            {
                Channel.FirstPage();
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Moves the remote container to its last page.
        /// </summary>
        public void LastPage()
        {
            try
            {
                Channel.LastPage();
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Moves the remote container to its next page.
        /// </summary>
        public void NextPage()
        {
            try
            {
                Channel.NextPage();
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Moves the remote container to its previous page.
        /// </summary>
        public void PreviousPage()
        {
            try
            {
                Channel.PreviousPage();
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Moves the remote container to the page with the given zero-based index.
        /// </summary>
        public void GotoPage(int index)
        {
            try
            {
                Channel.GotoPage(index);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// The number of elements of the remote container.
        /// </summary>
        public int Count()
        {
            try
            {
                return Channel.Count();
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// The index of the current page of the remote container.
        /// </summary>
        public int CurrentPage()
        {
            try
            {
                return Channel.CurrentPage();
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// The number of pages of the remote container.
        /// </summary>
        public int PageCount()
        {
            try
            {
                return Channel.PageCount();
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// The page size of the remote container.
        /// </summary>
        public int PageSize()
        {
            try
            {
                return Channel.PageSize();
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// All elements of the remote container as a data set.
        /// </summary>
        public DataSet GetAllAsDataSet()
        {
            try
            {
                return Channel.GetAllAsDataSet();
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// The elements of the current page of the remote container as a data set.
        /// </summary>
        public DataSet GetPageAsDataSet()
        {
            try
            {
                return Channel.GetPageAsDataSet();
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the client, which ends the session; a client that cannot close is aborted.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Close();
            }
            catch (CommunicationException)
            {
                Abort();
            }
            catch (TimeoutException)
            {
                Abort();
            }
        }

        #endregion

        /// <summary>
        /// Opens a context for the attached connection, or returns <c>null</c> when there is no
        /// connection or a context is open already.
        /// </summary>
        private RepositoryConnectionContext OpenConnectionContext()
        {
            if (m_connection == null || RepositoryConnectionContext.Connection != null)
            {
                return null;
            }
            return new RepositoryConnectionContext(m_connection);
        }

        /// <summary>
        /// The connection the elements of the attached container belong to.
        /// </summary>
        private RepositoryConnection m_connection;
    }
}
