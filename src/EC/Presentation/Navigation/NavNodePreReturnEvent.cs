using System;
using System.Linq;
using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.EC.Plugin;

namespace RENRALIO.EC.Presentation.Navigation
{
    /// <summary>
    /// A definition for an event that is triggered by a <see cref="NavigationProvider"/>
    /// instance once <see cref="NavNode"/>s are returned as siblings to its
    /// wrapping <see cref="NavNode"/>.
    /// </summary>
    public class NavNodePreReturnEvent : NavigationEvent
    {
        /// <summary>
        /// A definition for the original event code that is associated with 
        /// this <see cref="RENRALIO.ECSystem.Extensibility.ECEvent"/> implementation.  This 
        /// constant field is provided for clients and for those who are 
        /// implementing subclasses.
        /// </summary>
        [CLSCompliant(false)]
        public const int EVENTCODE = 0;
        /// <summary>
        /// Never null once the constructor returns; subscribers read it through Node without a
        /// check.
        /// </summary>
        private NavNode m_navNode;
        /// <summary>
        /// May be null, since the constructor stores it without a check; subscribers must test it
        /// before use.
        /// </summary>
        private IExtendedParameters m_extendedParameters;

        /// <summary>
        /// Gets a value used by the event-broker to uniquely identify the 
        /// type event that is being `raised'.
        /// </summary>
        /// <value>A uniquely-valued (per value <see cref="Application"/>) 
        /// value that is used by the event-broker to identify the type event that is being `raised'.</value>
        public override int EventCode
        {
            // Zero here and one in NavProviderPreGetChildrenEvent; a new event in this family
            // needs a code unused by either, because codes are unique only within the shared
            // application name.
            get { return EVENTCODE; }
        }

        /// <summary>
        /// Gets an object that wraps an ordered collection of <see cref="NavNode"/>s 
        /// that are to be returned by the provider.
        /// </summary>
        /// <value>An object that wraps an ordered collection of <see cref="NavNode"/>s 
        /// that are to be returned by the provider.</value>
        public NavNode Node
        {
            // Subscribers receive the same node the provider passed in, so changes made through it
            // can alter what the provider returns.
            get { return m_navNode; }
        }

        /// <summary>
        /// Gets the additional <see cref="IExtendedParameters"/> implementation
        /// from the <see cref="NavigationProvider"/>.  These parameters are
        /// to be used to customize the selection process.
        /// </summary>
        /// <value>The additional <see cref="IExtendedParameters"/> implementation
        /// from the <see cref="NavigationProvider"/>.</value>
        public IExtendedParameters ExtendedParameters
        {
            get { return m_extendedParameters; }
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="NavNodePreReturnEvent"/>.
        /// </summary>
        /// <param name="node">The wrapping <see cref="NavNode"/> that contains the <see cref="NavBag"/> 
        /// with the ordered collection of  <see cref="NavNode"/>s that are about to be 
        /// returned by the <see cref="NavigationProvider"/>.</param>
        /// <param name="extendedParameters">Additional parameters from the <see cref="NavigationProvider"/>
        /// that will be used to augment the selection process.</param>
        public NavNodePreReturnEvent(NavNode node, IExtendedParameters extendedParameters)
            : base()
        {
            // The exception passes through ThrowingPolicy.Apply before it is thrown, so the policy
            // decides the exception that callers finally see.
            if (node == null) throw ThrowingPolicy.Apply(new ArgumentNullException("node"));

            m_navNode = node;
            // Stored as given, with no copy or null check, so the event shares the provider's
            // parameters object.
            m_extendedParameters = extendedParameters;
        }
    }
}
