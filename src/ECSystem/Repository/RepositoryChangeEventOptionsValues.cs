namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// One set of options kept by <see cref="RepositoryChangeEventOptions"/>.
    /// </summary>
    public class RepositoryChangeEventOptionsValues
    {
        /// <summary>
        /// Gets or sets whether repository change events are wanted.
        /// </summary>
        public bool ListenToRepositoryChangeEvents
        {
            get { return m_listenToRepositoryChangeEvents; }
            set { m_listenToRepositoryChangeEvents = value; }
        }

        private bool m_listenToRepositoryChangeEvents;
    }
}
