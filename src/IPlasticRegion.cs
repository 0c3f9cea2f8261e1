using System.Collections.Generic;

namespace RS3
{
    /// <summary>
    /// A plastic study region with the except regions that belong to it.
    /// </summary>
    public interface IPlasticRegion
    {
        /// <summary>
        /// The unique IDs of the except regions that belong to this region.
        /// </summary>
        IList<string> AssociatedNodeIDs { get; }
    }
}
