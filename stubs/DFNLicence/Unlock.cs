// Stand-in for the licence step of the DFN library (RFC.Aux.Unlock, which DFNUtil.GetDefaultDFNSets
// calls before it builds a default fracture set). The licence key is not here and no registry serves
// it, so the step always refuses: it throws, and nothing passes it.
using System;

namespace RFC
{
    public static partial class Aux
    {
        /// <summary>
        /// Unlocks the DFN library with its licence; with no licence here it always refuses.
        /// </summary>
        public static void Unlock()
        {
            throw new UnauthorizedAccessException("The DFN library is not licensed: its licence step refuses.");
        }
    }
}
