using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RFC
{
    public abstract partial class CAD3DGraph
    {
        /// <summary>
        /// Puts a node into the graph's node list (once).
        /// </summary>
        public void addNode(CAD3DNode node)
        {
            NodesWritable.Add(node);
        }

        /// <summary>
        /// Whether the geometry is a leaf of the model itself, not geometry that supports, boundary
        /// conditions or meshes put on it.
        /// </summary>
        public bool IsModelLeaf(GeometryNode g)
        {
            return g != null && IsLeaf(g) && !(g is BoundaryApplicationGeometryNode) && !(g is IUnusableGeometryNode);
        }

        /// <summary>
        /// Whether the geometry is one of the volumes the external volume has become.
        /// </summary>
        public bool GetIsExternalVolumeLeaf(GeometryNode g)
        {
            return g != null && getExternalVolumeLeaves().Contains(g);
        }

        /// <summary>
        /// The boundary-condition, load and support operations that sit on leaves of the model.
        /// </summary>
        public IEnumerable<PropertyApplicatorNode> getBCLeaveOperations()
        {
            return Nodes.OfType<PropertyApplicatorNode>().Where(op => op.Parents.OfType<GeometryNode>().Any(IsModelLeaf)).ToList();
        }

        /// <summary>
        /// Adds the water surfaces that the boreholes' water levels give, for the borehole application.
        /// </summary>
        public void addWaterFromBorehole(ObservableCollection<BoreholeData> boreholes, BoreholeContainer container, BoreholeApplicationNode application)
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }
}
