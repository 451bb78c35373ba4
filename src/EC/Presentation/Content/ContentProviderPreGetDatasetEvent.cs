using System;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.EC.Plugin;
using RENRALIO.Exceptions;



namespace RENRALIO.EC.Presentation.Content
{
    /// <summary>
    /// Events that are raised within the RENRALIO.EC.Presentation.Content.ContentEvent
    /// application.
    /// </summary>
    /// <remarks>
    /// Event instances of this type are raised on the EC Notification Service
    /// singleton on behalf of instances executing within this application.  
    /// Occurrences of these events in the event service are identified by their
    /// unique constructed name of RENRALIO.EC.Presentation.Content.ContentEvent.
    /// Note that since this is the main event wrapper class, if this class is specified as an exact name in the 
    /// <see cref="RENRALIO.EC.Notification.EventSpecification"/>, events of all types in the application will be matched.
    /// </remarks>
    public abstract class ContentEvent : ECEvent
    {
        #region Public overrides

        /// <summary>
        /// A unique identifier for this application.
        /// </summary>
        public override string Application { get { return APPLICATION; } }

        #endregion

        #region Constructors
        /// <summary>
        /// Protected constructor
        /// </summary>
        protected ContentEvent()
            : base()
        {

        }
        #endregion

        #region Class constants

        /// <summary>
        /// A unique identifier for this application.
        /// </summary>
        [CLSCompliant(false)]
        public static readonly string APPLICATION = "RENRALIO.EC.Presentation.Content.ContentEvent";

        #endregion

    }

    /// <summary>
    /// An event that notifies user actions before getting Dataset.
    /// </summary>
    public class ContentProviderPreGetDatasetEvent : ContentEvent
    {
        #region Overrides

        /// <summary>
        /// The numeric code associated with a particular event.
        /// </summary>
        public override int EventCode { get { return EVENTCODE; } }

        /// <summary>
        /// The event code for the ContentProviderPreGetDatasetEvent.
        /// </summary>
        [CLSCompliant(false)]
        public const int EVENTCODE = 0;

        #endregion

        #region Public properties

        /// <summary>
        /// The content provider associated with the event.
        /// </summary>
        public ContentProvider Provider { get { return m_provider; } }
       
        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="provider">the content provider for the event.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if any parameter is <c>null</c>.
        /// </exception>
        public ContentProviderPreGetDatasetEvent(ContentProvider provider)
            : base()
        {
            // A provider is required because listeners read it from the event and the property has
            // no null handling.
            if (provider == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("provider"));
            }
            m_provider = provider;
        }
        #endregion

        #region Data members

        /// <summary>
        /// Set once in the constructor and exposed read-only, so the provider cannot change for the
        /// life of the event.
        /// </summary>
        ContentProvider m_provider;

        #endregion
    }
}
