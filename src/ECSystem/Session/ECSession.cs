using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Session
{
    /// <summary>
    /// A user's session with the ECSystem: its identifier, its cultures and a bag of named objects
    /// that live as long as the session (the open repository connections by their ConnectionID,
    /// for example). Only the identifier and the cultures cross a service boundary; the receiving
    /// side maps the session back to its own live session of the same identifier.
    /// </summary>
    [DataContract]
    public class ECSession
    {
        #region Constructors

        /// <summary>
        /// Creates a session with the cultures of the current thread.
        /// </summary>
        /// <param name="id">The session identifier.</param>
        /// <param name="isClient">Whether the session belongs to a client of remote services.</param>
        internal ECSession(string id, bool isClient)
        {
            m_id = id;
            m_isClient = isClient;
            m_cultureName = CultureInfo.CurrentCulture.Name;
            m_uiCultureName = CultureInfo.CurrentUICulture.Name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the session identifier.
        /// </summary>
        public string ID
        {
            get { return m_id; }
        }

        /// <summary>
        /// Gets whether the session belongs to a client of remote services.
        /// </summary>
        public bool IsClient
        {
            get { return m_isClient; }
        }

        /// <summary>
        /// Gets whether the session can be used: it has an identifier.
        /// </summary>
        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(m_id); }
        }

        /// <summary>
        /// Gets the culture used to format values for the session.
        /// </summary>
        public CultureInfo Culture
        {
            get { return CultureInfo.GetCultureInfo(m_cultureName); }
        }

        /// <summary>
        /// Gets the culture used to look up the texts shown to the session's user.
        /// </summary>
        public CultureInfo UICulture
        {
            get { return CultureInfo.GetCultureInfo(m_uiCultureName); }
        }

        /// <summary>
        /// Gets or sets the object stored under a name; getting a name that is not stored gives
        /// null.
        /// </summary>
        /// <param name="name">The name.</param>
        public object this[string name]
        {
            get
            {
                object value;
                lock (Values)
                {
                    Values.TryGetValue(name, out value);
                }
                return value;
            }
            set
            {
                lock (Values)
                {
                    Values[name] = value;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets whether an object is stored under a name.
        /// </summary>
        /// <param name="name">The name.</param>
        public bool Contains(string name)
        {
            lock (Values)
            {
                return Values.ContainsKey(name);
            }
        }

        /// <summary>
        /// Stores an object under a name that is not in use yet.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The object.</param>
        /// <exception cref="System.ArgumentException">An object is already stored under the name.</exception>
        public void Add(string name, object value)
        {
            lock (Values)
            {
                Values.Add(name, value);
            }
        }

        /// <summary>
        /// Removes the object stored under a name, if any.
        /// </summary>
        /// <param name="name">The name.</param>
        public void Remove(string name)
        {
            lock (Values)
            {
                Values.Remove(name);
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// The bag of named objects, created on first use (a deserialized session starts without
        /// one).
        /// </summary>
        private Dictionary<string, object> Values
        {
            get
            {
                if (m_values == null)
                {
                    System.Threading.Interlocked.CompareExchange(ref m_values, new Dictionary<string, object>(), null);
                }
                return m_values;
            }
        }

        [DataMember]
        private string m_id;

        [DataMember]
        private bool m_isClient;

        [DataMember]
        private string m_cultureName;

        [DataMember]
        private string m_uiCultureName;

        private Dictionary<string, object> m_values;

        #endregion
    }
}
