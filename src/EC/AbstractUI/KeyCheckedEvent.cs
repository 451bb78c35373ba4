using RENRALIO.Collections;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.EC.AbstractUI;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
    /// Event indicating that a display item has been checked or unchecked
    /// </summary>
    public class KeyCheckedEvent : KeyEvent
	{
        #region Constructors

		/// <summary>
		/// Creates a new AUICheckEvent that indicates that a <see cref="AUIDisplayItem"/> has been checked or unchecked.
		/// contains information from the state of a <see cref="IECTarget"/>
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="source">The object which performed the event.</param>
		/// <param name="eventHub">The object which propagated the event.</param>
		/// <param name="connection">The connection.</param>
		/// <param name="typedKey">The typed key.</param>
		/// <param name="displayItem">The display item.</param>
		public KeyCheckedEvent(
			ECSession session,
			object source,
			object eventHub,
			RepositoryConnection connection,
			ECTypedKey typedKey, AUIDisplayItem displayItem)
			: base(
				session,
				source,
				eventHub,
				connection,
				typedKey,
				displayItem)
		{
		}

		/// <summary>
		/// Creates a new AUICheckEvent that indicates that a <see cref="AUIDisplayItem"/> has been checked or unchecked.
		/// contains information from the state of a <see cref="IECTarget"/>
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="source">The object which performed the event.</param>
		/// <param name="eventHub">The object which propagated the event.</param>
		/// <param name="connection">The connection.</param>
		/// <param name="typedKey">The typed key.</param>
		/// <param name="displayItem">The display item.</param>
		/// <param name="isChecked">if set to <c>true</c> [is checked].</param>
		public KeyCheckedEvent(
			ECSession session,
			object source,
			object eventHub,
			RepositoryConnection connection,
			ECTypedKey typedKey, AUIDisplayItem displayItem,
			bool? isChecked)
			: this(
				session,
				source,
				eventHub,
				connection,
				typedKey,
				displayItem)
		{
			// With this constructor the caller's value replaces the default of true, including
			// null for an indeterminate state.
			m_checked = isChecked;
		}

		/// <summary>
		/// Creates a new AUICheckEvent that indicates that a <see cref="AUIDisplayItem"/> has been checked or unchecked.
		/// contains information from the state of a <see cref="IECTarget"/>
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="source">The object which performed the event.</param>
		/// <param name="eventHub">The object which propagated the event.</param>
		/// <param name="connection">The connection.</param>
		/// <param name="typedKey">The typed key.</param>
		/// <param name="displayItem">The display item.</param>
		/// <param name="isChecked">if set to <c>true</c> [is checked].</param>
		/// <param name="extendedParameters">The extended parameters.</param>
		public KeyCheckedEvent(
			ECSession session,
			object source,
			object eventHub,
			RepositoryConnection connection,
			ECTypedKey typedKey, AUIDisplayItem displayItem,
			bool? isChecked, IExtendedParameters extendedParameters)
			: this(
				session,
				source,
				eventHub,
				connection,
				typedKey,
				displayItem,
				isChecked)
		{
			// Left null by the two shorter constructors.
			this.ExtendedParameters = extendedParameters;
		}
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the event code.
        /// </summary>
        /// <value>The event code.</value>
        public override int EventCode
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return EVENTCODE;
            }
        }
        /// <summary>
        /// Gets the value of the checked property of the <see cref="AUIDisplayItem"/> involved in this event
        /// </summary>
        public bool? Checked
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return m_checked;
            }
        }
        /// <summary>
        /// The collection of optionally specified extended parameters.
        /// </summary>
        public IExtendedParameters ExtendedParameters { [System.Diagnostics.DebuggerStepThrough] get; private set; }
        #endregion Properties

        #region Fields

        /// <summary>
        /// Event code.
        /// </summary>
        [System.CLSCompliant(false)]
		public const int EVENTCODE = 2;

        /// <summary>
        /// Checked defaults to true when the constructor without isChecked is used.
        /// </summary>
        private bool? m_checked = true;
        #endregion Fields
    }
}
