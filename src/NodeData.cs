/*
 * Per-node record within one element: the material at each stage index and the list of stress
 * results the builders append. Both collections are created empty and are never replaced.
 */
using System.Collections.Generic;

namespace RS3
{
    public class NodeData
    {
        public NodeData(int element_id, int node_id)
        {
            NodeID = node_id;
            ElementID = element_id;
            Calculations = new List<StressComponents>();
            StageMaterial = new Dictionary<int, MaterialData>();
        }
        public Dictionary<int, MaterialData> StageMaterial
        {
            get;
            private set;
        }
        public int NodeID
        {
            get;
            private set;
        }
        public int ElementID
        {
            get;
            private set;
        }
        public List<StressComponents> Calculations
        {
            get;
            private set;
        }
    }
}
