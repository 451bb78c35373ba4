using System;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence.Query;
using Xunit;

namespace RENRALIO.Tests.AbstractUI
{
    /// <summary>
    /// The operator names the query builder shows, read from its embedded LocalizedStrings.
    /// </summary>
    public class QueryOperatorNameTests
    {
        /// <summary>
        /// Every relational and logical operator has a name of its own that reads back as that
        /// operator.
        /// </summary>
        [Fact]
        public void EveryOperatorNameReadsBackAsItsOperator()
        {
            foreach (RelationalOperator op in Enum.GetValues(typeof(RelationalOperator)))
            {
                string name = AUIQueryBuilder.RelationalOperatorToString(op);
                Assert.False(string.IsNullOrEmpty(name));
                Assert.Equal(op, AUIQueryBuilder.StringToRelationalOperator(name));
            }

            foreach (LogicalOperator op in Enum.GetValues(typeof(LogicalOperator)))
            {
                Assert.Equal(op, AUIQueryBuilder.LogicalOperatorFromString(AUIQueryBuilder.LogicalOperatorToString(op)));
            }
        }

        /// <summary>
        /// A text that names no resource string reads as EQ; an operator without a name shows as
        /// "equals".
        /// </summary>
        [Fact]
        public void TextNamingNoOperatorReadsAsEquals()
        {
            Assert.Equal("equals", AUIQueryBuilder.RelationalOperatorToString((RelationalOperator)99));
            Assert.Equal(RelationalOperator.EQ, AUIQueryBuilder.StringToRelationalOperator("no such operator"));
        }
    }
}
