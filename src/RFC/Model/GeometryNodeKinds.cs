using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace RFC
{
    /// <summary>
    /// A piece of geometry that a split operation made.
    /// </summary>
    public class SplittedGeometryNode : DerivedGeometryNode
    {
        public SplittedGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, CAD3DGraph graph,
            bool requiresSubEntities, bool initializeLater, PropertyData appliedProperty, LabelModel label)
            : base(uid, name, origEnt, cleanEnt, parent, graph, requiresSubEntities, initializeLater, appliedProperty, label)
        {
        }
    }

    /// <summary>
    /// Geometry set aside by a discard operation: kept in the graph but out of the model.
    /// </summary>
    public class DiscardedGeometryNode : DerivedGeometryNode
    {
        public DiscardedGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, CAD3DGraph graph,
            bool requiresSubEntities, bool initializeLater, PropertyData appliedProperty, LabelModel label)
            : base(uid, name, origEnt, cleanEnt, parent, graph, requiresSubEntities, initializeLater, appliedProperty, label)
        {
        }
    }

    /// <summary>
    /// A set of field points (points in the model at which results are read).
    /// </summary>
    public class FieldPointNode : GeometryNode
    {
        public FieldPointNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// An annotation (text, dimension or arrow) shown in the model.
    /// </summary>
    public class AnnotationNode : GeometryNode
    {
        public AnnotationNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// A digital terrain model: a ground surface made from survey points.
    /// </summary>
    public class DigitalTerrainModelNode : GeometryNode
    {
        public DigitalTerrainModelNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// The cut of the model by a section plane.
    /// </summary>
    public class SectionCutNode : GeometryNode
    {
        public SectionCutNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// A section (a plane or a polyline drawn down) through the model.
    /// </summary>
    public class SectionNode : GeometryNode
    {
        public SectionNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// A piece of the external volume given already divided (imported as one of the pieces).
    /// </summary>
    public class PredividedExternalPieceNode : GeometryNode
    {
        public PredividedExternalPieceNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
            InitializeLater = initializeLater;
            IsExternalPiece = true;
            // The piece's faces and edges can be picked, like those of the external volume.
            if (CleanEntity is Mesh)
                Sub = new SubEntityList(this, initializeLater, null);
        }

        /// <summary>
        /// Whether the geometry's sub-entities are made later (after loading) rather than now.
        /// </summary>
        public bool InitializeLater { get; private set; }
    }

    /// <summary>
    /// A slip surface imported from the results of a Slide3 analysis.
    /// </summary>
    public class Slide3DResultNode : GeometryNode
    {
        public Slide3DResultNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// Tunnel geometry that a tunnel operation made (an excavation).
    /// </summary>
    public class TunnelGeometryNode : DerivedGeometryNode
    {
        public TunnelGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, CAD3DGraph graph,
            bool requiresSubEntities, bool initializeLater, PropertyData appliedProperty, LabelModel label)
            : base(uid, name, origEnt, cleanEnt, parent, graph, requiresSubEntities, initializeLater, appliedProperty, label)
        {
        }
    }

    /// <summary>
    /// A region of the model whose elements are (or are not) allowed to yield.
    /// </summary>
    public abstract class PlasticRegionNode : GeometryNode, RS3.IPlasticRegion
    {
        protected PlasticRegionNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }

        /// <summary>
        /// The unique IDs of the except regions that belong to this region.
        /// </summary>
        public IList<string> AssociatedNodeIDs { get; } = new List<string>();

        /// <summary>
        /// Whether the region is an exception to the dominant plastic regions rather than one of them.
        /// </summary>
        public bool IsExcept { get; set; }
    }

    /// <summary>
    /// A region whose elements may yield (plastic analysis inside it).
    /// </summary>
    public class PlasticIncludeRegionNode : PlasticRegionNode
    {
        public PlasticIncludeRegionNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// A region whose elements stay elastic.
    /// </summary>
    public class PlasticExcludeRegionNode : PlasticRegionNode
    {
        public PlasticExcludeRegionNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// A region meshed with higher-order (quadratic) elements.
    /// </summary>
    public class HigherOrderElementsRegionNode : GeometryNode
    {
        public HigherOrderElementsRegionNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// The coordinate frame of a cluster of points, shown as axes.
    /// </summary>
    public class ClusterCoordinatesNode : GeometryNode, ICoordinateFrameSource
    {
        public ClusterCoordinatesNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// A coordinate frame the user defined, shown as axes.
    /// </summary>
    public class UserFrameNode : GeometryNode, ICoordinateFrameSource
    {
        public UserFrameNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }
}
