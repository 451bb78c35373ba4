// Stand-in for the maker's RENRALIO.FilterExpressions library: StringFilter (own code, written from its callers).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RENRALIO.FilterExpressions
{
    /// <summary>
    /// Helpers for string filters, the LIKE patterns a user types with the operators '&amp;',
    /// '|' and '-' and parentheses.
    /// </summary>
    public static class StringFilter
    {
        /// <summary>
        /// A range expression: a bracketed character set such as [a-z] or [!0-9] whose opening
        /// bracket is not escaped with '\'.
        /// </summary>
        private static readonly Regex s_rangeExpression = new Regex(@"(?<!\\)\[[^\[\]]*\]", RegexOptions.CultureInvariant);

        private const string PLACEHOLDER = "\u0001RANGE\u0001";

        /// <summary>
        /// Gets the text that stands in for each range expression in the string that
        /// <see cref="ExtractRangeExpressions"/> returns. It holds no operator, parenthesis or
        /// escape character.
        /// </summary>
        public static string PlaceHolderString
        {
            get { return PLACEHOLDER; }
        }

        /// <summary>
        /// Replaces each range expression of the filter with <see cref="PlaceHolderString"/>, so
        /// that the '-' of a range and any operator or parenthesis inside the brackets are not
        /// read as filter syntax.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="ranges">The range expressions taken out, in order of appearance.</param>
        /// <returns>The filter with each range expression replaced by the placeholder.</returns>
        public static string ExtractRangeExpressions(string filter, out List<Match> ranges)
        {
            ranges = new List<Match>();
            foreach (Match match in s_rangeExpression.Matches(filter))
            {
                ranges.Add(match);
            }
            return s_rangeExpression.Replace(filter, PLACEHOLDER);
        }
    }
}
