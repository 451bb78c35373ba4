using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// TreeNodeDeleteEvent occurs whenever there is a delete node in the tree.
    /// </summary>

    public class TreeNodeDeleteEvent : TreeEvent
    {
        /// <summary>
        /// Defines the event code for this event.
        /// </summary>
        [System.CLSCompliant(false)]
        public const int EVENTCODE = 2;

        /// <summary>
        /// May be null; the constructor stores whatever it is given.
        /// </summary>
        private object m_deletedNode;

        /// <summary>
        /// Creates a new instance of the TreeNodeDeleteEvent class.
        /// </summary>
        /// <param name="deletedNode">the deleted tree node.</param>
        /// <param name="connection">a reference to the RepositoryConnection object.</param>
        public TreeNodeDeleteEvent(
            object deletedNode, 
            RepositoryConnection connection)
            : base(connection)
        {
            // Stored as is; no check is made on the node.
            m_deletedNode = deletedNode;
        }

		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			get{ return EVENTCODE; }
		}

		/// <summary>
		/// Returns the deleted node.
		/// </summary>
		public object DeletedNode
		{
			get{ return m_deletedNode; }
		}
    }	// End of TreeNodeDeleteEvent class
}	// End of namespace
