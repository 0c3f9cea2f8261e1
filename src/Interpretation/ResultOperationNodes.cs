using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace RS3
{
    #region Queries on a model geometry

    /// <summary>
    /// Makes a result node (its one child) on a model geometry from one result material; the
    /// geometry stays a leaf of the model.
    /// </summary>
    public abstract class ModelGeometryResultOperationNode : OperationNode, IValidChildNodeOfModelLeaf
    {
        protected ModelGeometryResultOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            Geometry = geometry;
            ResultMaterial = resultMaterial;
        }

        /// <summary>
        /// The geometry the result node is made on.
        /// </summary>
        public GeometryNode Geometry { get; private set; }

        /// <summary>
        /// The result material sampled (a <see cref="Results.Material"/> value).
        /// </summary>
        public int ResultMaterial { get; private set; }

        /// <summary>
        /// Makes the result node of the geometry on a copy of its geometry: its one child, named
        /// after it. False when the geometry has none.
        /// </summary>
        public override bool perform()
        {
            if (Geometry.CleanEntity == null)
                return false;
            clearChildren();
            addChild(createResultNode(Guid.NewGuid().ToString(), Geometry.Name, (Entity)Geometry.CleanEntity.Clone()));
            return true;
        }

        /// <summary>
        /// The result node on the geometry's copy, with this operation as its parent.
        /// </summary>
        protected abstract QueryNode createResultNode(string uid, string name, Entity entity);

        /// <summary>
        /// Adds the displacement's X, Y and Z components.
        /// </summary>
        public static void AddDisplacements(HashSet<ulong> requiredSolidDataTypes)
        {
            foreach (var type in new[] { ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP, ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP, ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP })
                requiredSolidDataTypes.Add((ulong)type);
        }
    }

    /// <summary>
    /// Makes a query on the facets of a model geometry (its one child, a <see cref="ModelFacetQueryNode"/>).
    /// </summary>
    public class ModelFacetQueryOperationNode : ModelGeometryResultOperationNode
    {
        public ModelFacetQueryOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, RS3ModelGraph graph)
            : base(uid, name, geometry, resultMaterial, graph)
        {
        }

        protected override QueryNode createResultNode(string uid, string name, Entity entity)
        {
            return new ModelFacetQueryNode(uid, name, entity, this, null, GeomGraph, false);
        }
    }

    /// <summary>
    /// A query on the facets of a model geometry.
    /// </summary>
    public class ModelFacetQueryNode : QueryNode
    {
        public ModelFacetQueryNode(string uid, string name, Entity facets, ModelFacetQueryOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, facets, parent, label, graph, parent.ResultMaterial, initializeLater)
        {
        }

        /// <summary>
        /// The mesh's surface faces on the geometry's volume (faces of its elements on the model's
        /// boundary or against another volume) become the query's surface, each sampled at its
        /// centre; a geometry that is not a meshed volume is sampled as any query.
        /// </summary>
        public override void IntersectWithMesh()
        {
            GeometryNode geometry = (ParentOperation as ModelGeometryResultOperationNode)?.Geometry;
            if (FEMesh == null || geometry == null || FEMesh.GetMeshElements(geometry.UID) == null)
            {
                base.IntersectWithMesh();
                return;
            }
            if (!locateFaces(adjacent => adjacent.Count(e => FEMesh.GetGeometryNodeUID(e) == geometry.UID) == 1))
                SampleLocations = new List<Tuple<Point3D, IEnumerable<int>>>();
        }
    }

    /// <summary>
    /// A result node at the mesh nodes of a model geometry.
    /// </summary>
    public abstract class ModelGeometryResultNode : QueryNode
    {
        protected ModelGeometryResultNode(string uid, string name, Entity entity, ModelGeometryResultOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, entity, parent, label, graph, parent.ResultMaterial, initializeLater)
        {
        }

        /// <summary>
        /// The mesh nodes of the geometry's volume are sampled, each with the volume's elements
        /// that hold it; a geometry that is not a meshed volume is sampled as any query.
        /// </summary>
        public override void IntersectWithMesh()
        {
            if (!locateNodesOf((ParentOperation as ModelGeometryResultOperationNode)?.Geometry))
                base.IntersectWithMesh();
        }
    }

    /// <summary>
    /// Makes the displacement vectors at the nodes of a model geometry (its one child, a <see cref="DisplacementVectorsNode"/>).
    /// </summary>
    public class DisplacementVectorsOperationNode : ModelGeometryResultOperationNode
    {
        public DisplacementVectorsOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, RS3ModelGraph graph)
            : base(uid, name, geometry, resultMaterial, graph)
        {
        }

        protected override QueryNode createResultNode(string uid, string name, Entity entity)
        {
            return new DisplacementVectorsNode(uid, name, entity, this, null, GeomGraph, false);
        }
    }

    /// <summary>
    /// Displacement vectors at the nodes of a model geometry.
    /// </summary>
    public class DisplacementVectorsNode : ModelGeometryResultNode
    {
        public DisplacementVectorsNode(string uid, string name, Entity entity, DisplacementVectorsOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, entity, parent, label, graph, initializeLater)
        {
        }

        /// <summary>
        /// The vectors are the displacement: its components as well.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            base.getRequiredSolidDataTypes(requiredSolidDataTypes);
            ModelGeometryResultOperationNode.AddDisplacements(requiredSolidDataTypes);
        }
    }

    /// <summary>
    /// Makes the deformed shape of a model geometry (its one child, a <see cref="DeformationNode"/>).
    /// </summary>
    public class DeformationOperationNode : ModelGeometryResultOperationNode
    {
        public DeformationOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, RS3ModelGraph graph)
            : base(uid, name, geometry, resultMaterial, graph)
        {
        }

        protected override QueryNode createResultNode(string uid, string name, Entity entity)
        {
            return new DeformationNode(uid, name, entity, this, null, GeomGraph, false);
        }
    }

    /// <summary>
    /// A model geometry deformed by the computed displacements.
    /// </summary>
    public class DeformationNode : ModelGeometryResultNode
    {
        public DeformationNode(string uid, string name, Entity entity, DeformationOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, entity, parent, label, graph, initializeLater)
        {
        }

        /// <summary>
        /// The nodes move by the displacement: its components as well.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            base.getRequiredSolidDataTypes(requiredSolidDataTypes);
            ModelGeometryResultOperationNode.AddDisplacements(requiredSolidDataTypes);
        }
    }

    /// <summary>
    /// Makes the discharge velocity vectors at the nodes of a model geometry (its one child, a <see cref="DischargeVelocityNode"/>).
    /// </summary>
    public class DischargeVelocityOperationNode : ModelGeometryResultOperationNode
    {
        public DischargeVelocityOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, RS3ModelGraph graph)
            : base(uid, name, geometry, resultMaterial, graph)
        {
        }

        protected override QueryNode createResultNode(string uid, string name, Entity entity)
        {
            return new DischargeVelocityNode(uid, name, entity, this, null, GeomGraph, false);
        }
    }

    /// <summary>
    /// Discharge velocity vectors at the nodes of a model geometry.
    /// </summary>
    public class DischargeVelocityNode : ModelGeometryResultNode
    {
        public DischargeVelocityNode(string uid, string name, Entity entity, DischargeVelocityOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, entity, parent, label, graph, initializeLater)
        {
        }

        /// <summary>
        /// The vectors are the discharge velocity: its components and size as well.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            base.getRequiredSolidDataTypes(requiredSolidDataTypes);
            FluidFlowQueryNode.AddFlux(requiredSolidDataTypes);
        }
    }

    #endregion

    #region Embedded line queries

    /// <summary>
    /// Makes line queries embedded in a liner (its children, <see cref="EmbeddedLineQueryGeometryNode"/>s):
    /// the polyline projected onto the liner.
    /// </summary>
    public class EmbeddedLineQueryOperationNode : OperationNode, IValidChildNodeOfModelLeaf
    {
        public EmbeddedLineQueryOperationNode(string uid, string name, LinerGeometryNode linerGeometry, ResultsLinersMetaData linersResultsMetaData,
            List<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            LinerGeometry = linerGeometry;
            LinersResultsMetaData = linersResultsMetaData;
            Vertices = vertices;
            SampleGenerationLocation = sampleGenerationLocation;
            NumSamples = numSamples;
        }

        public LinerGeometryNode LinerGeometry { get; private set; }

        public ResultsLinersMetaData LinersResultsMetaData { get; private set; }

        /// <summary>
        /// The polyline the user drew.
        /// </summary>
        public List<Point3D> Vertices { get; private set; }

        public PolylineQueryNode.SampleType SampleGenerationLocation { get; private set; }

        public int NumSamples { get; private set; }

        /// <summary>
        /// Projects the polyline onto the liner (each vertex to the nearest point of the liner's
        /// triangles) and makes the line query along it, its one child. False when the liner has
        /// no triangulated surface or the polyline no vertex.
        /// </summary>
        public override bool perform()
        {
            Mesh surface = Geometer.ConvertToMesh(LinerGeometry.CleanEntity, null, true, true);
            if (surface == null || surface.Triangles.Length == 0 || Vertices == null || Vertices.Count == 0)
                return false;
            var projected = Vertices.Select(v => surface.Triangles
                .Select(t => GeodesicPatch.ClosestPointOnTriangle(v, surface.Vertices[t.V1], surface.Vertices[t.V2], surface.Vertices[t.V3]))
                .OrderBy(p => Point3D.DistanceSquared(p, v)).First()).ToList();
            clearChildren();
            addChild(new EmbeddedLineQueryGeometryNode(Guid.NewGuid().ToString(), Name, new LinearPath(projected), this, null, GeomGraph, false));
            return true;
        }
    }

    /// <summary>
    /// A line query embedded in a liner.
    /// </summary>
    public class EmbeddedLineQueryGeometryNode : QueryNode
    {
        public EmbeddedLineQueryGeometryNode(string uid, string name, LinearPath path, EmbeddedLineQueryOperationNode parent, LabelModel label,
            CAD3DGraph graph, bool initializeLater)
            : base(uid, name, path, parent, label, graph, (int)Results.Material.LINERS, initializeLater)
        {
        }
    }

    #endregion

    #region Discharge sections

    /// <summary>
    /// Makes the results query of a discharge section (its child, a
    /// <see cref="DischargeSectionQueryGeometryNode"/>).
    /// </summary>
    public class DischargeSectionQueryOperationNode : OperationNode, IValidChildNodeOfModelLeaf
    {
        public DischargeSectionQueryOperationNode(string uid, string name, DischargeSectionGeometryNode dischargeSection,
            ResultsSolidsMetaData solidsResultsMetaData, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            DischargeSection = dischargeSection;
            SolidsResultsMetaData = solidsResultsMetaData;
        }

        public DischargeSectionGeometryNode DischargeSection { get; private set; }

        public ResultsSolidsMetaData SolidsResultsMetaData { get; private set; }

        /// <summary>
        /// The UID of the query operation of a discharge section, the same each time for the same
        /// section: "DischargeSectionQuery-" and the section's UID.
        /// </summary>
        public static string getDischargeSectionQueryOperationNodeID(DischargeSectionGeometryNode dischargeSection)
        {
            return "DischargeSectionQuery-" + dischargeSection.UID;
        }

        /// <summary>
        /// Makes the query of the section's flow results on a copy of the section's surface, its
        /// one child. False when the section has no surface.
        /// </summary>
        public override bool perform()
        {
            if (DischargeSection.CleanEntity == null)
                return false;
            clearChildren();
            addChild(new DischargeSectionQueryGeometryNode(Guid.NewGuid().ToString(), DischargeSection.Name, (Entity)DischargeSection.CleanEntity.Clone(), this, null,
                GeomGraph, false));
            return true;
        }
    }

    /// <summary>
    /// The results query of a discharge section.
    /// </summary>
    public class DischargeSectionQueryGeometryNode : QueryNode
    {
        public DischargeSectionQueryGeometryNode(string uid, string name, Entity section, DischargeSectionQueryOperationNode parent, LabelModel label,
            CAD3DGraph graph, bool initializeLater)
            : base(uid, name, section, parent, label, graph, (int)Results.Material.SOLIDS, initializeLater)
        {
        }

        /// <summary>
        /// The flow through the section is the discharge velocity: its components and size as well.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            base.getRequiredSolidDataTypes(requiredSolidDataTypes);
            FluidFlowQueryNode.AddFlux(requiredSolidDataTypes);
        }
    }

    #endregion
}
