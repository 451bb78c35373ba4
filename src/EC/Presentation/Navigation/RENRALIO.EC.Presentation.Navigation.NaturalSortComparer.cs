using System.Collections.Generic;
using RENRALIO.General;

namespace RENRALIO.EC.Presentation.Navigation
{
    /// <summary>
    /// Defines the logic for the natural sort comparer
    /// </summary>
    public class NaturalSortComparer : IComparer<NavNode>
    {
        private bool m_subSortByInstanceId;

        /// <summary>
        /// Initializes a new instance of the <see cref="NaturalSortComparer"/> class.
        /// </summary>
        public NaturalSortComparer()
            : this(false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NaturalSortComparer"/> class.
        /// </summary>
        /// <param name="subSortByInstanceId">if set to <c>true</c> [sub sort by instance id].</param>
        public NaturalSortComparer(bool subSortByInstanceId)
        {
            m_subSortByInstanceId = subSortByInstanceId;
        }

        #region Methods
        /// <summary>
        /// Compares the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public int Compare(NavNode x, NavNode y)
        {
            int compareResult = 0;
            // If either node is null the result is 0, so nulls sort as equal to everything and the
            // ordering is not total when nulls are present.
            if (x != null && y != null)
            {
                compareResult = NaturalStringComparer.NaturalCompare(x.Label, y.Label);
                // The instance id only breaks ties between equal labels and is compared ordinally;
                // nodes without an instance stay equal.
                if (m_subSortByInstanceId && compareResult == 0)
                {
                    if (x.ICCLInstance != null && y.ICCLInstance != null)
                    {
                        compareResult = System.String.Compare(x.ICCLInstance.InstanceId, y.ICCLInstance.InstanceId, System.StringComparison.Ordinal);
                    }
                }
            }
            return compareResult;
        }
        #endregion
    }
}
