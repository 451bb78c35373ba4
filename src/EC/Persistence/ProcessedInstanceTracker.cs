using System;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Utility class for tracking whether a given CCLInstance already has
    /// been processed during a given operation.
    /// </summary>
    public class ProcessedInstanceTracker
    {
        private ObjectIDGenerator m_processedInstances = new ObjectIDGenerator();

        /// <summary>
        /// Mark as processed
        /// </summary>
        public void MarkProcessed(ICCLInstance instance)
        {
            if (instance == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));

            bool firstTimeCall;
            // GetId assigns an ID on first sight; the ID and the first-time flag are not needed
            // here, only the registration.
            m_processedInstances.GetId(instance, out firstTimeCall);
        }

        /// <summary>
        /// Check if processed
        /// </summary>
        public bool IsProcessed(ICCLInstance instance)
        {
            if (instance == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));

            bool firstTimeCall;
            // ObjectIDGenerator tracks references, not equality, so two equal but distinct
            // instances count separately; it also keeps each instance alive while the tracker
            // lives.
            m_processedInstances.HasId(instance, out firstTimeCall);
            if (firstTimeCall)
                return false;

            return true;
        }
    }

}
