// Part of the stand-in repository plug-in: evaluates an ECQuery over the instances a repository holds.
using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;

namespace StandInRepository
{
    /// <summary>
    /// Runs a query on a repository: the instances (or relationships) of the search classes,
    /// derived classes too where a search class is polymorphic, that satisfy the where criteria,
    /// sorted by the order-by items and cut to the maximum number of results. Each result is a
    /// new instance holding the selected values, the selected related instances with the
    /// relationships leading to them, and the descriptors the load modifiers ask for. A query
    /// without search classes searches every instance. The result range offset is left to the
    /// service, the provider's policy not supporting it.
    /// </summary>
    internal class QueryExecutor
    {
        private readonly RepositoryConnection m_connection;
        private readonly RepositoryStore m_store;
        private readonly LoadModifiers m_loadModifiers;

        /// <summary>
        /// Creates the executor for a connection's repository.
        /// </summary>
        internal QueryExecutor(RepositoryConnection connection, RepositoryStore store, LoadModifiers loadModifiers)
        {
            m_connection = connection;
            m_store = store;
            m_loadModifiers = loadModifiers;
        }

        /// <summary>
        /// Runs the query and returns its results.
        /// </summary>
        internal QueryResults Execute(ECQuery query, IReadOnlyQuerySettings querySettings)
        {
            List<ICCLInstance> matches = new List<ICCLInstance>();
            foreach (StoredInstance stored in m_store.Instances)
            {
                AddIfMatching(query, stored.Instance, matches);
            }
            if (query.SearchClasses.Count > 0)
            {
                foreach (StoredRelationship stored in m_store.Relationships)
                {
                    AddIfMatching(query, stored.Relationship, matches);
                }
            }

            if (query.OrderBy != null && query.OrderBy.Count > 0)
            {
                object schemaContext = PersistenceServiceFactory.GetService().GetSchemaContext(m_connection);
                matches = matches.OrderBy(instance => instance, new OrderByCriterionComparer(query.OrderBy, schemaContext, query.IsNaturalSortedQuery, true)).ToList();
            }
            if (query.MaxResults >= 0 && matches.Count > query.MaxResults)
            {
                matches.RemoveRange(query.MaxResults, matches.Count - query.MaxResults);
            }

            List<ICCLInstance> results = new List<ICCLInstance>();
            foreach (ICCLInstance match in matches)
            {
                results.Add(Project(match, query.SelectClause));
            }
            return new QueryResults(m_connection, results.Count, querySettings, new ListBasedRandomCursorDataSupplier<ICCLInstance>(results), query);
        }

        private void AddIfMatching(ECQuery query, ICCLInstance candidate, List<ICCLInstance> matches)
        {
            bool ofSearchClass = query.SearchClasses.Count == 0;
            foreach (SearchClass searchClass in query.SearchClasses)
            {
                ofSearchClass = ofSearchClass || RepositoryStore.IsOfClass(candidate.ClassDefinition, searchClass.Class, searchClass.IsPolymorphic);
            }
            if (ofSearchClass && query.WhereClause.AcceptEvaluator(new InstanceCriterionEvaluator(m_store, candidate)))
            {
                matches.Add(candidate);
            }
        }

        /// <summary>
        /// Copies a stored instance or relationship with the selected values. A relationship gets
        /// its ends as instances holding only their ids; an instance gets its descriptors and the
        /// related instances its select criteria select.
        /// </summary>
        private ICCLInstance Project(ICCLInstance stored, AbstractSelectCriteria select)
        {
            ICCLInstance result = CopySelected(stored, select);

            ICCLRelationshipInstance relationship = result as ICCLRelationshipInstance;
            if (relationship != null)
            {
                StoredRelationship storedRelationship = m_store.FindRelationship(stored.InstanceId);
                relationship.Source = CopySelected(m_store.FindInstance(storedRelationship.SourceId).Instance, null);
                relationship.Target = CopySelected(m_store.FindInstance(storedRelationship.TargetId).Instance, null);
                return result;
            }

            InstanceDescriptors.Set(m_connection, m_store, m_store.FindInstance(stored.InstanceId), result, m_loadModifiers);

            SelectCriteria selectCriteria = select as SelectCriteria;
            if (selectCriteria != null)
            {
                foreach (RelatedInstanceSelectCriteria relatedSelect in selectCriteria.SelectedRelatedInstances)
                {
                    foreach (KeyValuePair<StoredRelationship, StoredInstance> related in m_store.GetRelated(stored.InstanceId, relatedSelect.RelatedClassSpecifier))
                    {
                        ICCLInstance relatedResult = Project(related.Value.Instance, relatedSelect);
                        ICCLRelationshipInstance relationshipResult = (ICCLRelationshipInstance)CopySelected(related.Key.Relationship, relatedSelect.RelationshipInstanceSelectClause);
                        bool fromSource = related.Key.SourceId == stored.InstanceId;
                        relationshipResult.Source = fromSource ? result : relatedResult;
                        relationshipResult.Target = fromSource ? relatedResult : result;
                        result.GetRelationshipInstances().Add(relationshipResult);
                        relatedResult.GetRelationshipInstances().Add(relationshipResult);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a new instance of the stored one's class and id holding the selected values:
        /// all of them, those of the selected properties, or none when there are no criteria.
        /// </summary>
        private static ICCLInstance CopySelected(ICCLInstance stored, AbstractSelectCriteria select)
        {
            if (select != null && select.SelectAllProperties)
            {
                return InstanceValues.Copy(stored);
            }
            ICCLInstance copy = stored.ClassDefinition.CreateInstance();
            copy.InstanceId = stored.InstanceId;
            if (select != null)
            {
                InstanceValues.CopyProperties(stored, copy, select.SelectedProperties.Select(property => property.Name));
            }
            return copy;
        }
    }
}
