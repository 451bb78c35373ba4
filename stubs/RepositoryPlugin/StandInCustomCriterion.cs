// Part of the stand-in repository plug-in: what the query builder's custom criteria share.
using System;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence.Query;

namespace StandInRepository
{
    /// <summary>
    /// A custom criterion the query builder attaches to a criterion of a query: it holds the
    /// searched class and the criterion, which the builder binds and the serialized form of the
    /// criterion does not hold, and adds the criterion to the criteria of the query as it is.
    /// Derived criteria give the name the builder asks for and the text of the criterion.
    /// </summary>
    [Serializable]
    public abstract class StandInCustomCriterion : ICustomCriterion
    {
        [NonSerialized]
        private ICCLan m_class;

        [NonSerialized]
        private WhereCriterion m_whereCriterion;

        /// <summary>
        /// Gets the name the query builder asks for.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets or sets the searched class.
        /// </summary>
        public ICCLan Class
        {
            get { return m_class; }
            set { m_class = value; }
        }

        /// <summary>
        /// Gets or sets the criterion.
        /// </summary>
        public WhereCriterion WhereCriterion
        {
            get { return m_whereCriterion; }
            set { m_whereCriterion = value; }
        }

        /// <summary>
        /// Gets the text of the criterion.
        /// </summary>
        public abstract string NaturalLanguage { get; }

        /// <summary>
        /// Adds the criterion to the criteria of the query.
        /// </summary>
        public void OnUpdateQuery(WhereCriteria whereCriteria, WhereCriterion whereCriterion)
        {
            whereCriteria.Add(whereCriterion);
        }
    }
}
