/*
 * Checks that queries built with QueryHelper and the criteria classes still compare equal, and
 * give the same rows, after being written to XML and read back in the connection's schema context.
 * Each test opens its own TestRepository copy and disposes it at the end of its using block. It
 * gets the repository schema through RepositoryQueries.Schema and builds a query. Most tests then
 * pass the query through RoundTrip and run the read copy with RepositoryQueries.Run or Ids. The
 * other tests cover related-instance selection, logical children, the ECSql text of a related
 * criterion, and the names QueryHelper refuses.
 */
using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;
using Xunit;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// Queries built with QueryHelper and the criteria classes, written to XML and read back
    /// in the schema context of the connection (as a host reads a query it stored or received),
    /// are the same query and give the same results.
    /// </summary>
    public class QueryModelTests
    {
        [Fact]
        public void AQueryBuiltWithQueryHelperGivesTheSameResultsAfterItsXmlRoundTrip()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCFWork schema = RepositoryQueries.Schema(connection);
                ECQuery query = QueryHelper.CreateQuery(schema, true, false, "Equipment");
                QueryHelper.SelectProperties(query, "Tag", "Rating");
                // Both expressions are joined with AND: Rating must be at least 3, and Description
                // must end in "pump" under the LIKE pattern.
                QueryHelper.WherePropertyExpressions(query, "Rating", RelationalOperator.GTEQ, 3, LogicalOperator.AND, "Description", RelationalOperator.LIKE, "%pump");
                // Adds a condition through DocumentDescribesEquipment, read backward, that a
                // related Document has FileName alpha-spec.txt.
                QueryHelper.WhereRelatedPropertyExpressions(query, schema, "DocumentDescribesEquipment", RelatedInstanceDirection.Backward, "Document",
                    "FileName", RelationalOperator.EQ, "alpha-spec.txt");
                query.OrderBy = new OrderByCriterion("Tag", false);

                ECQuery read = RoundTrip(connection, query);

                // ECQuery equality compares the read copy with the built query, so any part
                // dropped by the XML write or read fails here.
                Assert.Equal(query, read);
                // Single also proves that exactly one instance passes all three conditions.
                ICCLInstance found = RepositoryQueries.Run(connection, read).Single();
                Assert.Equal("e-p101", found.InstanceId);
                Assert.Equal("P-101", RepositoryQueries.Value(found, "Tag"));
                // Description was left out of the selected properties (only Tag and Rating), so
                // the loaded instance has no value for it.
                Assert.Null(found.GetPropertyValue("Description"));
                // The original query and the read copy must return the same ids in the same order,
                // which checks that the descending Tag ordering also survived.
                Assert.Equal(RepositoryQueries.Ids(connection, query), RepositoryQueries.Ids(connection, read));
            }
        }

        [Fact]
        public void EachKindOfCriterionSurvivesTheRoundTrip()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCFWork schema = RepositoryQueries.Schema(connection);

                ECQuery byId = RepositoryQueries.Query(connection, "Equipment");
                // Two ids in one expression; both must be written and read back.
                QueryHelper.WherePropertyExpressions(byId, new CCLInstanceIdExpression(new[] { "e-p102", "e-e301" }));

                ECQuery byKey = RepositoryQueries.Query(connection, "Pump");
                // An ECKey names the schema, the class and the instance id.
                QueryHelper.WherePropertyExpressions(byKey, new ECKeyExpression(new[] { new ECKey(RepositoryQueries.SchemaName, "Pump", "e-p102") }));

                ECQuery byFilter = RepositoryQueries.Query(connection, "Document");
                byFilter.WhereClause.Add(new FilterExpression(RelationalOperator.CONTAINS, schema["Document"]["Description"], "project"));
                // Case sensitivity is a query flag, not part of the filter, so it must survive the
                // round trip separately.
                byFilter.IsCaseSensitive = true;

                ECQuery relatedToInstance = RepositoryQueries.Query(connection, "Folder");
                QueryHelper.WhereRelatedToSpecificInstances(relatedToInstance, (ICCLRelationshipClass)schema["DocumentInFolder"], RelatedInstanceDirection.Backward, schema["Document"], "d-readme");

                ECQuery nested = RepositoryQueries.Query(connection, "Document");
                // The accessor string makes two hops, from the document to its folder and then to
                // that folder's parent folder, and it tests the parent's Name.
                QueryHelper.WhereRelatedAccessorPropertyExpressions(nested, schema, "DocumentInFolder:0:Folder.FolderInFolder:0:Folder", "Name", RelationalOperator.EQ, "Projects");

                // A property list given after select-all is written beside the select-all flag.
                ECQuery selectedAfterAll = RepositoryQueries.Query(connection, "Equipment");
                selectedAfterAll.SelectClause.SelectedProperties = new List<IECProperty> { schema["Equipment"]["Tag"] };

                // A query that starts from a moniker expression is checked together with the built
                // queries.
                foreach (ECQuery query in new[] { byId, byKey, new ECQuery(new MonikerExpression("StandInRepository:e-v201")), byFilter, relatedToInstance, nested, selectedAfterAll })
                {
                    Assert.Equal(query, RoundTrip(connection, query));
                }
            }
        }

        [Fact]
        public void RelatedInstancesAreSelectedThroughTheirAccessor()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ECQuery query = RepositoryQueries.Query(connection, "Document");
                // Selects only the Name of the Folder reached through the DocumentInFolder
                // accessor.
                QueryHelper.SelectRelatedProperties(query, "DocumentInFolder:0:Folder", "Name");
                QueryHelper.WherePropertyExpressions(query, "FileName", RelationalOperator.EQ, "alpha-spec.txt");

                ECQuery read = RoundTrip(connection, query);

                ICCLInstance document = RepositoryQueries.Run(connection, read).Single();
                // The related folder comes back through the document's relationship instances, not
                // as a separate row.
                ICCLInstance folder = document.GetRelationshipInstances().GetRelatedInstances().Single();
                Assert.Equal("f-alpha", folder.InstanceId);
                Assert.Equal("Alpha", RepositoryQueries.Value(folder, "Name"));
                // Created was not selected, so the related folder carries no value for it.
                Assert.Null(folder.GetPropertyValue("Created"));
                // After the read, the selected related class must resolve to the Folder class
                // again.
                Assert.Equal("Folder", read.SelectClause.SelectedRelatedInstances.Single().RelatedClassSpecifier.RelatedClass.Name);
            }
        }

        [Fact]
        public void LogicalChildrenToAnyDepthEndAtACircularRelationship()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ECQuery query = RepositoryQueries.Query(connection, "Folder");

                // Called with a depth of -1, which this test treats as any depth.
                QueryHelper.SelectLogicalChildInstances(query, connection, true, -1);

                // One entry is made per logical-child relationship, in this order; FolderInFolder
                // relates Folder to Folder itself.
                Assert.Equal(new[] { "FolderInFolder", "DocumentInFolder" },
                    query.SelectClause.SelectedRelatedInstances.Select(r => r.RelatedClassSpecifier.RelationshipClass.Name));
                // Four instances come back, so the run finishes even though FolderInFolder relates
                // Folder to Folder.
                Assert.Equal(4, RepositoryQueries.Run(connection, query).Count);
            }
        }

        [Fact]
        public void ARelatedCriterionWritesItsRelationshipFilterToECSqlBesideItsRelatedFilter()
        {
            using (TestRepository repository = new TestRepository())
            {
                ICCFWork schema = RepositoryQueries.Schema(repository.Connection);
                QueryRelatedClassSpecifier inFolder = new QueryRelatedClassSpecifier((ICCLRelationshipClass)schema["DocumentInFolder"], RelatedInstanceDirection.Forward, schema["Folder"]);
                WhereCriteria folders = new WhereCriteria(new PropertyExpression(RelationalOperator.EQ, schema["Folder"]["Name"], "Alpha"));
                WhereCriteria links = new WhereCriteria(new CCLInstanceIdExpression(new[] { "r-1" }));
                Dictionary<string, string> aliases = new Dictionary<string, string>();

                // The expected text is the related filter written against Folder, then "AND ",
                // then the relationship filter written against the relationship class. Both sides
                // use the same aliases dictionary.
                Assert.Equal(folders.ToECSql(schema["Folder"], aliases) + "AND " + links.ToECSql(inFolder.RelationshipClass, aliases),
                    new RelatedCriterion(inFolder, folders, links).ToECSql(schema["Document"], aliases));
            }
        }

        [Fact]
        public void QueryHelperRefusesNamesTheSearchClassesDoNotHave()
        {
            using (TestRepository repository = new TestRepository())
            {
                ICCFWork schema = RepositoryQueries.Schema(repository.Connection);
                // A query with two search classes, Pump and Folder; names given to QueryHelper are
                // checked against these classes.
                ECQuery pumpsAndFolders = QueryHelper.CreateQuery(schema, "Pump", "Folder");

                // A name that no search class has is refused as a missing property.
                Assert.Throws<CCLObjException.PropertyNotFound>(() => QueryHelper.SelectProperties(pumpsAndFolders, "NoSuchProperty"));
                // A property of the first class only is not common to all the search classes.
                Assert.Throws<ProgrammerException>(() => QueryHelper.WherePropertyExpressions(pumpsAndFolders, "FlowRate", RelationalOperator.GT, 1));
                // Refused in the same way when the expression is an instance-id expression instead
                // of a named property.
                Assert.Throws<ProgrammerException>(() => QueryHelper.WherePropertyExpressions(pumpsAndFolders, new CCLInstanceIdExpression(new[] { "e-p101" })));
                // An EQ expression given without a value is refused too.
                Assert.Throws<ProgrammerException>(() => QueryHelper.WherePropertyExpressions(pumpsAndFolders, "Name", RelationalOperator.EQ));
            }
        }

        /// <summary>
        /// Writes the query to XML and reads it back in the schema context of the connection.
        /// </summary>
        private static ECQuery RoundTrip(RepositoryConnection connection, ECQuery query)
        {
            // Through does not return an ECQuery type, so its result is cast back to ECQuery
            // before the caller compares it.
            return (ECQuery)XmlRoundTrip.Through(query, XmlRoundTrip.InSchemaContext<QueryDeserializationSchemaContext>(connection));
        }
    }
}
