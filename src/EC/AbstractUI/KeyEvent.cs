using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Class implements a base ECEvent to indicate that a <see cref="IECTarget"/>
    /// object has been triggered or selected
    /// </summary>
    /// <seealso cref="ECEvent" />
    public abstract class KeyEvent : AUIEvent
    {
        #region Constructors

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventHub">The event hub.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="typedKey">The typed key.</param>
        /// <param name="displayItem">The display item.</param>
        protected KeyEvent(
			ECSession session,
			object source,
			object eventHub,
			RepositoryConnection connection,
			ECTypedKey typedKey,
			AUIDisplayItem displayItem)
			: base(
				session,
				source,
				eventHub,
				connection)
		{
			m_typedKey = typedKey;
			m_displayItem = displayItem;
		}

        #endregion Constructors

        #region Properties

		/// <summary>
		/// Gets the typed key.
		/// </summary>
		/// <value>The typed key.</value>
        public ECTypedKey TypedKey
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_typedKey;
			}
		}

		/// <summary>
		/// Gets the display item.
		/// </summary>
		/// <value>The display item.</value>
        public AUIDisplayItem DisplayItem
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_displayItem;
			}
		}
        #endregion Properties

        #region Fields

        private ECTypedKey m_typedKey;
		private AUIDisplayItem m_displayItem;
        #endregion Fields
    }
}
