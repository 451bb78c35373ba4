using System;
using System.Collections.Generic;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// Orders properties by display label in the current culture, ignoring case, then by name.
    /// </summary>
    public class ECPropertyComparer : IComparer<IECProperty>
    {
        /// <summary>
        /// Compares two properties; null comes first.
        /// </summary>
        public int Compare(IECProperty x, IECProperty y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }

            int result = string.Compare(x.DisplayLabel, y.DisplayLabel, StringComparison.CurrentCultureIgnoreCase);
            return result != 0 ? result : string.CompareOrdinal(x.Name, y.Name);
        }
    }
}
