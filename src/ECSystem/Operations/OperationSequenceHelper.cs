using System.Collections.Generic;

namespace RENRALIO.ECSystem.Operations
{
    /// <summary>
    /// Builds operation sequences.
    /// </summary>
    public static class OperationSequenceHelper
    {
        /// <summary>
        /// Creates a sequence of operations, executed in the given order.
        /// </summary>
        /// <param name="operations">The operations.</param>
        /// <returns>A new list holding the operations.</returns>
        public static IList<ECOperation> CreateSequence(params ECOperation[] operations)
        {
            return new List<ECOperation>(operations);
        }
    }
}
