// Stand-in for the maker's RENRALIO.General library: NaturalStringComparer (own code, written from its callers).
using System.Collections.Generic;

namespace RENRALIO.General
{
    /// <summary>
    /// Compares strings in natural order: runs of digits compare by their numeric value, so
    /// "file2" comes before "file10"; other characters compare ignoring case, then by ordinal
    /// value.
    /// </summary>
    public class NaturalStringComparer : IComparer<string>
    {
        /// <summary>
        /// Compares two strings in natural order.
        /// </summary>
        /// <param name="x">The first string, or null.</param>
        /// <param name="y">The second string, or null.</param>
        /// <returns>Less than zero when x comes first, zero when equal, more than zero when y comes first.</returns>
        public int Compare(string x, string y)
        {
            return NaturalCompare(x, y);
        }

        /// <summary>
        /// Compares two strings in natural order. Null comes before any string.
        /// </summary>
        /// <param name="x">The first string, or null.</param>
        /// <param name="y">The second string, or null.</param>
        /// <returns>Less than zero when x comes first, zero when equal, more than zero when y comes first.</returns>
        public static int NaturalCompare(string x, string y)
        {
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }

            int i = 0;
            int j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int startX = i;
                    int startY = j;
                    while (i < x.Length && char.IsDigit(x[i]))
                    {
                        i++;
                    }
                    while (j < y.Length && char.IsDigit(y[j]))
                    {
                        j++;
                    }
                    int result = CompareDigits(x.Substring(startX, i - startX), y.Substring(startY, j - startY));
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    int result = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (result != 0)
                    {
                        return result;
                    }
                    i++;
                    j++;
                }
            }

            if (i < x.Length || j < y.Length)
            {
                return i < x.Length ? 1 : -1;
            }
            return string.CompareOrdinal(x, y);
        }

        /// <summary>
        /// Compares two runs of digits by value, whatever their length; with equal values the
        /// run with fewer leading zeros comes first.
        /// </summary>
        private static int CompareDigits(string x, string y)
        {
            string trimmedX = x.TrimStart('0');
            string trimmedY = y.TrimStart('0');
            if (trimmedX.Length != trimmedY.Length)
            {
                return trimmedX.Length < trimmedY.Length ? -1 : 1;
            }
            int result = string.CompareOrdinal(trimmedX, trimmedY);
            if (result != 0)
            {
                return result;
            }
            return x.Length.CompareTo(y.Length);
        }
    }
}
