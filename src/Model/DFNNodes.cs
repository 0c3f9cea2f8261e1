using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using devDept.Eyeshot.Entities;
using RFC;

namespace RS3
{
    /// <summary>
    /// One fracture set of a DFN: its fractures as one mesh, and the colour they are drawn in.
    /// </summary>
    public class DFNSetNode : GeometryNode
    {
        public DFNSetNode(string uid, string name, RS3Project project, Mesh fractures, Color colour)
            : base(uid, name, fractures, fractures, project?.RS3ModelGraph)
        {
            Project = project;
            Colour = colour;
        }

        /// <summary>
        /// The project the set belongs to.
        /// </summary>
        public RS3Project Project { get; private set; }

        /// <summary>
        /// The colour the fractures are drawn in.
        /// </summary>
        public Color Colour { get; private set; }
    }

    /// <summary>
    /// A volume that bounds where a DFN's fractures are generated.
    /// </summary>
    public class DFNControlVolumeNode : GeometryNode
    {
        public DFNControlVolumeNode(string uid, string name, Entity cleanEnt, RS3ModelGraph graph)
            : base(uid, name, cleanEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// Applies DFN fracture sets to the model: its parents are the set nodes, its children the
    /// fracture geometry clipped to the model's volumes.
    /// </summary>
    public class DFNOperationNode : OperationNode
    {
        public DFNOperationNode(string uid, string name, List<DFNSetNode> setNodes, RS3Project project, DFNApplicationSettings settings,
            IReadOnlyList<DFNData> data)
            : base(uid, name, project?.RS3ModelGraph)
        {
            SetNodes = setNodes;
            Project = project;
            Settings = settings;
            Data = data;
        }

        /// <summary>
        /// The fracture set nodes the operation applies.
        /// </summary>
        public List<DFNSetNode> SetNodes { get; private set; }

        /// <summary>
        /// The project the DFN is applied in.
        /// </summary>
        public RS3Project Project { get; private set; }

        /// <summary>
        /// Where the DFN is placed and which volumes it is clipped to.
        /// </summary>
        public DFNApplicationSettings Settings { get; private set; }

        /// <summary>
        /// The fracture sets' data, one per set node.
        /// </summary>
        public IReadOnlyList<DFNData> Data { get; private set; }

        /// <summary>
        /// Places the fractures, clips them to the model's volumes and makes the fracture geometry:
        /// one child per fracture that keeps some of its surface; false when none does.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            foreach (DFNData data in DFNUtil.PreProcessDFN(Project, Settings, Data))
            {
                string uid = Guid.NewGuid().ToString();
                string name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, data.Name);
                addChild(new DFNGeometryNode(uid, name, data.DFNAppliedEntity, data.DFNAppliedEntity, this, GeomGraph, false, false, null, null));
            }
            return Children.Any();
        }
    }
}
