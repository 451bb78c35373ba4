#region Using Directives

using System.Collections.Generic;
using System.Runtime.Serialization;

using RENRALIO.EC.Persistence.Query;

#endregion Using Directives

namespace RENRALIO.EC.Presentation.Navigation
{
    //============================================================

    /// <summary>
    /// Models a nav node that contains a collection of search queries.
    /// </summary>
    [DataContract()]
    public class SearchNavNode : NavNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchNavNode"/> class.
        /// </summary>
        /// <param name="typeSystem"></param>
        /// <param name="id"></param>
        public SearchNavNode(string typeSystem, string id) : base(typeSystem, string.Empty, id) { }

        /// <summary>
        /// Gets the search queries.
        /// </summary>
        [DataMember()]
        public IList<ECQuery> Queries
        {
            get
            {
                // DataContractSerializer runs no constructors or field initializers, so a
                // deserialized node whose payload held no queries still has a null field. Creating
                // the list here means Queries never returns null.
                if (m_queries == null)
                {
                    m_queries = new List<ECQuery>();
                }
                // The same list is returned on every call, and callers add or remove queries on it
                // directly.
                return m_queries;
            }
        }

        /// <summary>
        /// Gets or sets the id of the source navigation node.
        /// </summary>
        [DataMember()]
        public string SourceId
        {
            get { return m_sourceId; }
            set { m_sourceId = value; }
        }
        
        #region Instance Data

        /// <summary>
        /// The list of search queries.
        /// </summary>
        private List<ECQuery> m_queries;

        /// <summary>
        /// The id of the source nav node.
        /// </summary>
        private string m_sourceId;

        #endregion Instance Data
    }
}
