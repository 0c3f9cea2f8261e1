using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using RFC;
using TunnelDesigner;

namespace RS3
{
    /// <summary>
    /// The reference point of a tunnel sequence in the model; the tunnel's operation hangs on it.
    /// </summary>
    public class TunnelSequenceNode : GeometryNode
    {
        public TunnelSequenceNode(string uid, string name, Entity origEnt, Entity cleanEnt, RS3ModelGraph graph) : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// The operation that excavates a tunnel design from the model geometry, in its installation stage.
    /// </summary>
    public class TunnelSequenceOperationNode : OperationNode
    {
        private readonly Dictionary<CAD3DNode, GeometryNode> _operationToModel = new Dictionary<CAD3DNode, GeometryNode>();

        /// <summary>
        /// How and when the design is put in the model.
        /// </summary>
        public readonly TunnelApplicationSettings _application_data;

        public TunnelSequenceOperationNode(string uid, string name, TunnelDesignModel design, TunnelSequenceNode sequence, RS3Project project,
            TunnelApplicationSettings applicationData)
            : base(uid, name, project.RS3ModelGraph)
        {
            Design = design;
            Sequence = sequence;
            Project = project;
            _application_data = applicationData;
        }

        /// <summary>
        /// The tunnel design excavated.
        /// </summary>
        public TunnelDesignModel Design { get; private set; }

        /// <summary>
        /// The tunnel's reference point node, which the operation hangs on.
        /// </summary>
        public TunnelSequenceNode Sequence { get; private set; }

        /// <summary>
        /// The project the tunnel is put in.
        /// </summary>
        public RS3Project Project { get; private set; }

        /// <summary>
        /// What the last perform reported (why it failed).
        /// </summary>
        public string Log { get; protected set; } = "";

        /// <summary>
        /// The operations the tunnel put on the model geometry, each with the geometry it acts on.
        /// </summary>
        public IReadOnlyDictionary<CAD3DNode, GeometryNode> getOperationToModel()
        {
            return _operationToModel;
        }

        /// <summary>
        /// Builds the tunnel's geometry along its path and excavates it from the selected geometry.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }

    /// <summary>
    /// The boreholes of an RS3 model.
    /// </summary>
    public class BoreholeContainer : RFC.BoreholeContainer
    {
        public BoreholeContainer(RS3ModelGraph graph) : base(graph)
        {
        }
    }

    public partial class BCPropagation
    {
        /// <summary>
        /// Re-applies the boundary conditions on the geometry a tunnel sequence excavated to the
        /// geometry that replaced it.
        /// </summary>
        public void PropagateBCOperationSingleTunnel(RS3Project project, TunnelSequenceOperationNode tunnelOperation)
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }
}
