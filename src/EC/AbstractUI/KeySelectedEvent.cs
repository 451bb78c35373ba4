using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
    /// Class implements an ECEvent to indicate that a <see cref="IECTarget"/>
    /// object has been triggered or selected
	/// </summary>
	public class KeySelectedEvent : KeyEvent
	{
        #region Constructors

        /// <summary>
        /// Creates a new ECEvent to indicate that a
        /// <see cref="IECTarget"/> object has been selected.
        /// </summary>
        /// <param name="session">The session selecting the object.</param>
        /// <param name="source">The object which performed the event.</param>
        /// <param name="eventHub">The object which propagated the event.</param>
        /// <param name="connection">The connection used to dispatch the event</param>
        /// <param name="typedKey">The key selected.</param>
        /// <param name="displayItem">The AUI displayitem selected</param>
		public KeySelectedEvent(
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
				connection,
				typedKey,
				displayItem)
		{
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
        #endregion Properties


        #region Fields

        /// <summary>
        /// This event code for a KeySelectedEvent
        /// </summary>
        [System.CLSCompliant(false)]
		public const int EVENTCODE = 0;
        #endregion Fields
    }
}
