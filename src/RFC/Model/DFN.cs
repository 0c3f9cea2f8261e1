using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DFN3DModel;

namespace RFC
{
    /// <summary>
    /// How a DFN (discrete fracture network) is applied to the model: where it is placed and which
    /// volumes it is clipped to.
    /// </summary>
    public partial class DFNApplicationSettings
    {
        /// <summary>
        /// The material volumes the fractures are clipped to: node ID to name.
        /// </summary>
        public IDictionary<string, string> MaterialVolumesID2Name { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The control volumes, each with the material volumes the fractures inside it are clipped to.
        /// </summary>
        public IList<DFNControlVolumeSettings> ControlVolumes { get; } = new List<DFNControlVolumeSettings>();

        /// <summary>
        /// The fracture set applied.
        /// </summary>
        public DFNSetModel DFN { get; set; }

        /// <summary>
        /// Where the corner of the set's box (its minimum) is placed in the model.
        /// </summary>
        public Point3D LocationSmCoords { get; set; } = new Point3D(0, 0, 0);
    }

    /// <summary>
    /// A control volume of a DFN application and the material volumes clipped within it.
    /// </summary>
    public class DFNControlVolumeSettings
    {
        /// <summary>
        /// The ID of the control volume's node.
        /// </summary>
        public string ControlVolumeNodeID { get; set; }

        /// <summary>
        /// The IDs of the material volumes' nodes.
        /// </summary>
        public IList<string> MaterialNodeIDs { get; } = new List<string>();
    }

    /// <summary>
    /// Fracture geometry that a DFN operation made.
    /// </summary>
    public class DFNGeometryNode : DerivedGeometryNode
    {
        public DFNGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, CAD3DGraph graph,
            bool requiresSubEntities, bool initializeLater, PropertyData appliedProperty, LabelModel label)
            : base(uid, name, origEnt, cleanEnt, parent, graph, requiresSubEntities, initializeLater, appliedProperty, label)
        {
        }
    }
}
