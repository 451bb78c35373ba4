using System;
using System.Linq;
using RENRALIO.EC.Plugin;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Presentation.Navigation
{
    /// <summary>
    /// A definition for an event that is triggered by a <see cref="NavigationProvider"/>
    /// instance before it begins the selection process of <see cref="NavNode"/> siblings.
    /// </summary>
    public class NavProviderPreGetChildrenEvent : NavigationEvent
    {
        /// <summary>
        /// A definition for the original event code that is associated with 
        /// this <see cref="RENRALIO.ECSystem.Extensibility.ECEvent"/> implementation.  This 
        /// constant field is provided for clients and for those who are 
        /// implementing subclasses.
        /// </summary>
        [CLSCompliant(false)]
        public const int EVENTCODE = 1;
        /// <summary>
        /// Set once in the constructor and never reassigned, so it always refers to the provider
        /// that raised the event.
        /// </summary>
        private NavigationProvider m_provider;

        /// <summary>
        /// Gets a value used by the event-broker to uniquely identify the 
        /// type event that is being `raised'.
        /// </summary>
        /// <value>A uniquely-valued (per value <see cref="Application"/>) 
        /// value that is used by the event-broker to identify the type event that is being `raised'.</value>
        public override int EventCode
        {
            // One here and zero in NavNodePreReturnEvent; the pair lets the broker tell the two
            // events apart under the one shared application name.
            get { return EVENTCODE; }
        }

        /// <summary>
        /// Gets an instance of the <see cref="NavigationProvider"/> that represents the provider,
        /// where this event was raised from.
        /// </summary>
        /// <value>Invokers obtain an instance of the calling <see cref="NavigationProvider"/>.</value>
        public NavigationProvider Provider
        {
            get { return m_provider; }
        }


        /// <summary>
        /// Initializes a new instance of a <see cref="NavProviderPreGetChildrenEvent"/>.
        /// </summary>
        /// <param name="provider">The <see cref="NavigationProvider"/> that initiated the 
        /// selection process to obtain <see cref="NavNode"/> siblings.</param>
        public NavProviderPreGetChildrenEvent(NavigationProvider provider)
            : base()
        {
            // A null provider is rejected at once, so Provider never returns null to subscribers;
            // the policy decides the exception actually thrown.
            if (provider == null) throw ThrowingPolicy.Apply(new ArgumentNullException("provider"));
            m_provider = provider;
        }
    }
}
