using devDept.Eyeshot.Entities;

namespace RFC
{
    /// <summary>
    /// How a DFN (discrete fracture network) is applied to the model: where it is placed and which
    /// volumes it is clipped to. Its contents belong to the part "DFN".
    /// </summary>
    public partial class DFNApplicationSettings
    {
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
