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
        /// Adds the water surface that the boreholes' water levels give (the logs in the order of
        /// the container's boreholes), interpolated over the bounding volume's plan, as a child of
        /// the borehole application with the graph's borehole water settings applied. It takes the
        /// settings' ID as its UID (so the materials whose phreatic condition names it find it)
        /// while no other node has it.
        /// </summary>
        public void addWaterFromBorehole(ObservableCollection<BoreholeData> boreholes, BoreholeContainer container, BoreholeApplicationNode application)
        {
            var values = container.getBoreholeNodes().Zip(boreholes, (hole, data) => (hole, data)).Where(h => h.data != null)
                .Select(h => (h.hole, h.data.water_level)).ToList();
            if (application == null || container.BoundingVolume == null || values.Count == 0)
                return;
            string id = borehole_water_settings?.ID;
            string uid = !string.IsNullOrEmpty(id) && getNodeFromID(id) == null ? id : Guid.NewGuid().ToString();
            var water = new RS3.WaterSurfaceGeometryNode(uid, NodeNames.AddOrMakeUniqueName(uid, borehole_water_settings?.Name ?? "Borehole water"),
                BoreholeContainer.InterpolatedSurface(container.BoundingVolume, values), this);
            water.Role = WATERSURFACE_ROLE;
            if (borehole_water_settings != null)
                water.ApplyPropertyForAllStages(borehole_water_settings);
            application.addChild(water);
            addNode(water);
        }
    }
}
