using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Options of a repository connection that say which instance change events are raised and
    /// what they carry. They are kept in the connection's extended data, so everyone working on
    /// the connection sees the same options; all are off until a listener turns them on.
    /// </summary>
    public class InstanceChangeEventOptions : NamedValueAccessor<InstanceChangeEventOptions, InstanceChangeEventOptions>
    {
        private bool m_listenToInstanceChangeEvents;
        private bool m_listenToInstanceChangePreviewEvents;
        private bool m_listenToInstanceChangingEvents;
        private bool m_listenToResourceChangeEvents;
        private bool m_includeInstanceInEvents;

        /// <summary>
        /// Private so that instances come from GetInstanceChangeEventOptions, which ties each to
        /// its connection.
        /// </summary>
        private InstanceChangeEventOptions()
        {
        }

        /// <summary>
        /// Whether instance and relationship changed events are recorded and raised.
        /// </summary>
        public bool ListenToInstanceChangeEvents
        {
            get { return m_listenToInstanceChangeEvents; }
            set { m_listenToInstanceChangeEvents = value; }
        }

        /// <summary>
        /// Whether preview events are raised before a change is made.
        /// </summary>
        public bool ListenToInstanceChangePreviewEvents
        {
            get { return m_listenToInstanceChangePreviewEvents; }
            set { m_listenToInstanceChangePreviewEvents = value; }
        }

        /// <summary>
        /// Whether changing events are raised while a change is made.
        /// </summary>
        public bool ListenToInstanceChangingEvents
        {
            get { return m_listenToInstanceChangingEvents; }
            set { m_listenToInstanceChangingEvents = value; }
        }

        /// <summary>
        /// Whether a listener follows the changes of the resources (backing files) separately.
        /// When false, the resource of a deleted instance is reported deleted with it.
        /// </summary>
        public bool ListenToResourceChangeEvents
        {
            get { return m_listenToResourceChangeEvents; }
            set { m_listenToResourceChangeEvents = value; }
        }

        /// <summary>
        /// Whether change records carry the changed instance itself rather than only its class and id.
        /// </summary>
        public bool IncludeInstanceInEvents
        {
            get { return m_includeInstanceInEvents; }
            set { m_includeInstanceInEvents = value; }
        }

        /// <summary>
        /// Gets the options stored in the extended data of the connection, creating and storing
        /// them on first use.
        /// </summary>
        public static InstanceChangeEventOptions GetInstanceChangeEventOptions(RepositoryConnection connection)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new System.ArgumentNullException("connection"));
            }

            InstanceChangeEventOptions options;
            if (!TryGetFrom(connection.ExtendedData, out options))
            {
                options = new InstanceChangeEventOptions();
                SetIn(connection.ExtendedDataValueSetter, options);
            }

            return options;
        }
    }
}
