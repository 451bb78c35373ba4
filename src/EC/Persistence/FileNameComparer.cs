using System;
using System.Collections.Generic;
using System.Globalization;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Orders the names of backup files, <c>~name.ext~N</c>, by their counter N, the number after
    /// the last '~', so that the highest counter comes last. Names with the same counter, or
    /// without a number there, are ordered by their text, ignoring case.
    /// </summary>
    public class FileNameComparer : IComparer<string>
    {
        /// <summary>
        /// Compares two file names.
        /// </summary>
        /// <param name="x">The first name.</param>
        /// <param name="y">The second name.</param>
        /// <returns>Less than zero when <paramref name="x"/> comes first, zero when they are
        /// equal, more than zero when <paramref name="y"/> comes first.</returns>
        public int Compare(string x, string y)
        {
            long xCounter;
            long yCounter;
            if (TryGetCounter(x, out xCounter) && TryGetCounter(y, out yCounter) && xCounter != yCounter)
            {
                return xCounter.CompareTo(yCounter);
            }

            return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the number after the last '~' of a name.
        /// </summary>
        private static bool TryGetCounter(string name, out long counter)
        {
            int tilde = name.LastIndexOf('~');
            return long.TryParse(name.Substring(tilde + 1), NumberStyles.None, CultureInfo.InvariantCulture, out counter);
        }
    }
}
