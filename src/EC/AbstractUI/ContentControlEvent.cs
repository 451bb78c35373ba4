using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Abstract class implementing ECEvent for the abstract Content Control.
    /// </summary>
    public abstract class ContentControlEvent : AUIEvent
    {
        #region Constructors

        protected ContentControlEvent(
			ECSession session,
			object source,
			object eventHub,
			RepositoryConnection connection)
            : base(
                session,
                source,
                eventHub,
                connection)
        {
        }

        #endregion Constructors

        /// <summary>
        /// Gets the application that is sending/receiving the event
        /// </summary>
        /// <see cref="APPLICATION" />
        public override string Application
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return APPLICATION;
            }
        }
        /// <summary>
        /// Gets the application signature string here being good practices
        /// </summary>
        [System.CLSCompliant(false)]
        public static readonly string APPLICATION = "RENRALIO.EC.AbstractUI.ContentControlEvent";
    }
}
