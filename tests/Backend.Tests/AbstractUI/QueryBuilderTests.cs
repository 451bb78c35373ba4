using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Tests.Persistence;
using Xunit;

namespace RENRALIO.Tests.AbstractUI
{
    /// <summary>
    /// The query builder on a connection to a copy of the sample repository, with the custom
    /// criteria the stand-in plug-in shares through ecom.config. The builder sets the wait
    /// cursor: run under xvfb-run.
    /// </summary>
    public class QueryBuilderTests
    {
        private const string Header = "SearchFor <b>ALL</b> of the following ";

        public QueryBuilderTests()
        {
            ExtensionDirectory.Initialize();
        }

        /// <summary>
        /// Polymorphic Equipment with "Rating GT 1 AND (Tag STARTS-WITH P OR Tag EQ E-301)", sorted
        /// by Tag descending: the summary reads as the resources say, the query returns the two
        /// pumps (derived classes, so only through polymorphism; E-301 fails the rating, so only
        /// with the group), and the query saved as XML and given to a new builder reads and runs
        /// the same.
        /// </summary>
        [Fact]
        public void BuildsSummarizesRunsAndRoundTripsAQuery()
        {
            using (TestRepository repository = new TestRepository())
            {
                ICCLan equipment = RepositoryQueries.Schema(repository.Connection)["Equipment"];
                AUIQueryBuilder builder = new AUIQueryBuilder(repository.Connection);
                builder.Classes = new[] { equipment };
                builder.IsPolymorphic = true;
                builder.Add(Criterion(new PropertyExpression(RelationalOperator.GT, equipment["Rating"], 1)));
                builder.Add(Criterion(new PropertyExpression(RelationalOperator.STARTSWITH, equipment["Tag"], "P")));
                builder.DefaultLogicalOperator = LogicalOperator.OR;
                builder.Add(Criterion(new PropertyExpression(RelationalOperator.EQ, equipment["Tag"], "E-301")));
                builder.Group(2, 1);
                builder.SortOrder = new OrderByCriterion("Tag", false);

                string summary = Header + "\"Equipment\"\nRating GT 1 AND\n(\nTag STARTS-WITH \"P\" OR\nTag EQ \"E-301\" \n)";
                Assert.Equal(summary, builder.GetNaturalLanguage());
                Assert.Equal(new[] { "P-102", "P-101" }, Tags(repository.Connection, builder.Query));

                AUIQueryBuilder reopened = new AUIQueryBuilder(repository.Connection, ThroughXml(repository.Connection, builder.Query));
                Assert.Equal(summary, reopened.GetNaturalLanguage());
                Assert.True(reopened.IsPolymorphic);
                Assert.Equal(new[] { "P-102", "P-101" }, Tags(repository.Connection, reopened.Query));
            }
        }

        /// <summary>
        /// A plain query, made without the builder, of the documents describing equipment (of any
        /// class) tagged P-101: the builder finds the custom criteria for the related criterion and
        /// its nested expression by name, shows them and runs the query.
        /// </summary>
        [Fact]
        public void TakesAPlainQueryWithARelatedCriterion()
        {
            using (TestRepository repository = new TestRepository())
            {
                ICCFWork schema = RepositoryQueries.Schema(repository.Connection);
                ICCLan equipment = schema["Equipment"];
                ECQuery query = QueryHelper.CreateQuery(schema, "Document");
                query.WhereClause.Add(new RelatedCriterion(
                    new QueryRelatedClassSpecifier((ICCLRelationshipClass)schema["DocumentDescribesEquipment"], true, RelatedInstanceDirection.Forward, equipment, true),
                    new WhereCriteria(new PropertyExpression(RelationalOperator.EQ, equipment["Tag"], "P-101"))));

                AUIQueryBuilder builder = new AUIQueryBuilder(repository.Connection, query);

                Assert.Equal(Header + "\"Document\"\nDocumentDescribesEquipment Equipment ( Tag EQ \"P-101\" ) ", builder.GetNaturalLanguage());
                using (QueryResults results = PersistenceServiceFactory.GetService().ExecuteQuery(repository.Connection, builder.Query))
                {
                    Assert.Equal(new[] { "d-alpha-spec" }, results.Select(instance => instance.InstanceId).ToArray());
                }
            }
        }

        /// <summary>
        /// "A OR B AND C OR D": grouping B and C keeps the operators around and inside the group;
        /// a range reaching out of the group cannot be grouped; ungrouping restores the flat
        /// criteria; removing every criterion of a group removes the group.
        /// </summary>
        [Fact]
        public void GroupingKeepsTheOperatorsAndEmptyGroupsGo()
        {
            using (TestRepository repository = new TestRepository())
            {
                AUIQueryBuilder builder = FourTagCriteria(repository.Connection);
                Assert.Equal("Tag EQ \"A\" OR\nTag EQ \"B\" AND\nTag EQ \"C\" OR\nTag EQ \"D\" ", Criteria(builder));

                builder.Group(2, 1);
                Assert.Equal("Tag EQ \"A\" OR\n(\nTag EQ \"B\" AND\nTag EQ \"C\" \n)OR\nTag EQ \"D\" ", Criteria(builder));
                WhereCriteria where = builder.Query.WhereClause;
                Assert.Equal(3, where.Count);
                Assert.Equal(2, ((WhereCriteria)where[1]).Count);

                // Summary slots: 1 A, 2 the group, 3 B, 4 C, 5 the group's end, 6 D.
                Assert.True(builder.CanGroup(1, 5));
                Assert.False(builder.CanGroup(3, 6));
                Assert.Throws<System.Exception>(() => builder.Group(3, 3));

                builder.Ungroup(2);
                Assert.Equal("Tag EQ \"A\" OR\nTag EQ \"B\" AND\nTag EQ \"C\" OR\nTag EQ \"D\" ", Criteria(builder));

                builder.Group(2, 1);
                builder.Remove(new[] { 3, 4 });
                Assert.Equal("Tag EQ \"A\" OR\nTag EQ \"D\" ", Criteria(builder));
                Assert.Equal(2, builder.Query.WhereClause.Count);
            }
        }

        /// <summary>
        /// "A OR B AND C OR D": C dropped on B goes before B; B then dropped on D from the group of
        /// C and B goes before D, out of the group, which keeps C.
        /// </summary>
        [Fact]
        public void MovingACriterionPutsItWhereItIsDropped()
        {
            using (TestRepository repository = new TestRepository())
            {
                AUIQueryBuilder builder = FourTagCriteria(repository.Connection);

                Assert.Equal(2, builder.Move(3, 2));
                Assert.Equal("Tag EQ \"A\" OR\nTag EQ \"C\" OR\nTag EQ \"B\" AND\nTag EQ \"D\" ", Criteria(builder));

                // Summary slots: 1 A, 2 the group, 3 C, 4 B, 5 the group's end, 6 D.
                builder.Group(2, 1);
                builder.Move(4, 6);
                Assert.Equal("Tag EQ \"A\" OR\n(\nTag EQ \"C\" \n)AND\nTag EQ \"B\" OR\nTag EQ \"D\" ", Criteria(builder));
                Assert.Equal(1, ((WhereCriteria)builder.Query.WhereClause[1]).Count);
            }
        }

        /// <summary>
        /// A builder for Equipment with "Tag EQ A OR Tag EQ B AND Tag EQ C OR Tag EQ D".
        /// </summary>
        private static AUIQueryBuilder FourTagCriteria(RepositoryConnection connection)
        {
            ICCLan equipment = RepositoryQueries.Schema(connection)["Equipment"];
            AUIQueryBuilder builder = new AUIQueryBuilder(connection);
            builder.Classes = new[] { equipment };
            foreach (string tag in new[] { "A", "B", "C", "D" })
            {
                builder.Add(Criterion(new PropertyExpression(RelationalOperator.EQ, equipment["Tag"], tag)));
            }
            builder.SetLogicalOperator(1, LogicalOperator.OR);
            builder.SetLogicalOperator(3, LogicalOperator.OR);
            return builder;
        }

        /// <summary>
        /// The custom criterion for a criterion, found the way a host finds it: by name among the
        /// implementations the extension directory knows.
        /// </summary>
        private static ICustomCriterion Criterion(WhereCriterion whereCriterion)
        {
            ICustomCriterion criterion = ExtensionDirectory.GetPrivateImplementationsOf<ICustomCriterion>()
                .Single(c => c.Name == "RENRALIO.EC.Controls.PropertyPanelCriterion");
            criterion.WhereCriterion = whereCriterion;
            return criterion;
        }

        /// <summary>
        /// The summary's lines of criteria, without the line of the search classes.
        /// </summary>
        private static string Criteria(AUIQueryBuilder builder)
        {
            string summary = builder.GetNaturalLanguage();
            return summary.Substring(summary.IndexOf('\n') + 1);
        }

        private static string[] Tags(RepositoryConnection connection, ECQuery query)
        {
            using (QueryResults results = PersistenceServiceFactory.GetService().ExecuteQuery(connection, query))
            {
                return results.Select(instance => instance.GetPropertyValue("Tag").StringValue).ToArray();
            }
        }

        /// <summary>
        /// Writes the query as XML and reads it back with the connection's schemas.
        /// </summary>
        private static ECQuery ThroughXml(RepositoryConnection connection, ECQuery query)
        {
            return (ECQuery)XmlRoundTrip.Through(query, XmlRoundTrip.InSchemaContext<QueryDeserializationSchemaContext>(connection));
        }
    }
}
