using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// A result query: geometry at which results are sampled from the finite-element mesh (a line,
    /// a plane, a surface, a support). It keeps the volume and mesh it is intersected with; the
    /// intersection and the sampled values are recomputed from them when needed.
    /// </summary>
    public abstract class QueryNode : DerivedGeometryNode
    {
        protected QueryNode(string uid, string name, Entity entity, OperationNode parent, LabelModel label, CAD3DGraph graph, int resultMaterial,
            bool initializeLater)
            : base(uid, name, entity, entity, parent, graph, false, initializeLater, null, label)
        {
            ResultMaterial = resultMaterial;
        }

        /// <summary>
        /// The result material sampled (a <see cref="Results.Material"/> value).
        /// </summary>
        public int ResultMaterial { get; private set; }

        /// <summary>
        /// The volume the query is clipped to (the model's outer shell), or null before it is set.
        /// </summary>
        public Entity BoundingVolume { get; private set; }

        /// <summary>
        /// The mesh the query samples, or null before it is set.
        /// </summary>
        public IMesher3D FEMesh { get; private set; }

        /// <summary>
        /// Whether the model had a mesh when the query was last intersected.
        /// </summary>
        public bool HasMesh { get; private set; }

        /// <summary>
        /// Whether the values sampled from the results are current.
        /// </summary>
        public bool ValuesValid { get; protected set; }

        /// <summary>
        /// Sets the volume and mesh the query is intersected with; the values sampled before no
        /// longer hold.
        /// </summary>
        public void SetIntersectedGeometry(Entity boundingVolume, IMesher3D feMesh, bool hasMesh)
        {
            BoundingVolume = boundingVolume;
            FEMesh = feMesh;
            HasMesh = hasMesh;
            InvalidateValues();
        }

        /// <summary>
        /// Marks the sampled values out of date, so they are read again from the results.
        /// </summary>
        public void InvalidateValues()
        {
            ValuesValid = false;
        }

        /// <summary>
        /// Intersects the query's geometry with the mesh, finding the elements at its sample
        /// locations.
        /// </summary>
        public virtual void IntersectWithMesh()
        {
            throw new NotImplementedException("Result interpretation");
        }

        /// <summary>
        /// Clips the query's geometry to its bounding volume.
        /// </summary>
        public void IntersectWithBoundingVolume()
        {
            throw new NotImplementedException("Result interpretation");
        }

        /// <summary>
        /// Adds the solid data types the query needs read to show its values.
        /// </summary>
        public virtual void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            throw new NotImplementedException("Result interpretation");
        }
    }

    /// <summary>
    /// A query along a polyline, with a label at each of its vertices.
    /// </summary>
    public abstract class LineQueryBase : QueryNode
    {
        /// <summary>
        /// Makes the query along the path; each vertex gets a label.
        /// </summary>
        protected LineQueryBase(string uid, string name, List<Point3D> path, LabelModel label, CAD3DGraph graph, int resultMaterial, bool isClosed,
            bool initializeLater)
            : this(uid, name, new LinearPath(path), label, graph, resultMaterial, isClosed, initializeLater)
        {
        }

        private LineQueryBase(string uid, string name, LinearPath path, LabelModel label, CAD3DGraph graph, int resultMaterial, bool isClosed,
            bool initializeLater)
            : base(uid, name, path, null, label, graph, resultMaterial, initializeLater)
        {
            Path = path;
            IsClosed = isClosed;
            for (int i = 0; i < path.Vertices.Length; i++)
                Labels.Add(new LineQueryLabelModel(Guid.NewGuid().ToString(), path.Vertices[i], this, i));
        }

        /// <summary>
        /// The polyline the query follows.
        /// </summary>
        public LinearPath Path { get; private set; }

        /// <summary>
        /// Whether the polyline closes on its first vertex.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// The labels shown along the line, one per vertex.
        /// </summary>
        public IList<LabelModel> Labels { get; } = new List<LabelModel>();
    }

    /// <summary>
    /// A label at a vertex of a line query, showing the value there.
    /// </summary>
    public class LineQueryLabelModel : LabelModel
    {
        public LineQueryLabelModel(string id, Point3D target, LineQueryBase node, int index)
        {
            ID = id;
            Target = target;
            Node = node;
            Index = index;
        }

        public string ID { get; private set; }

        /// <summary>
        /// The point labelled.
        /// </summary>
        public Point3D Target { get; private set; }

        /// <summary>
        /// The line query the label belongs to.
        /// </summary>
        public LineQueryBase Node { get; private set; }

        /// <summary>
        /// The index of the labelled vertex in the line.
        /// </summary>
        public int Index { get; private set; }
    }

    /// <summary>
    /// A query along a polyline the user drew, sampled at its vertices or at evenly spaced points;
    /// with the time-query role, a location whose dynamic history the solver records.
    /// </summary>
    public class PolylineQueryNode : LineQueryBase
    {
        /// <summary>
        /// Where the samples are taken.
        /// </summary>
        public enum SampleType
        {
            /// <summary>At the polyline's vertices.</summary>
            Vertices,
            /// <summary>At the given number of points evenly spaced along the polyline.</summary>
            Uniform,
        }

        public PolylineQueryNode(string uid, string name, List<Point3D> vertices, SampleType sampleGenerationLocation, int numSamples, LabelModel label,
            RS3ModelGraph graph, int resultMaterial, bool initializeLater)
            : base(uid, name, vertices, label, graph, resultMaterial, false, initializeLater)
        {
            SampleGenerationLocation = sampleGenerationLocation;
            NumSamples = numSamples;
        }

        public SampleType SampleGenerationLocation { get; private set; }

        /// <summary>
        /// The number of evenly spaced samples.
        /// </summary>
        public int NumSamples { get; private set; }

        /// <summary>
        /// The sample locations found by intersecting the query with the mesh, each with the ids
        /// of the elements at it; none before then.
        /// </summary>
        public IEnumerable<Tuple<Point3D, IEnumerable<int>>> SampleLocations { get; protected set; } = new List<Tuple<Point3D, IEnumerable<int>>>();
    }

    /// <summary>
    /// A line traced through a vector field of the solid results from seed points sampled along a
    /// polyline.
    /// </summary>
    public abstract class FlowLineQueryNode : PolylineQueryNode
    {
        /// <summary>
        /// How the line is integrated through the field.
        /// </summary>
        public enum IntegrationMethod
        {
            Euler,
            RungeKutta4,
        }

        protected FlowLineQueryNode(string uid, string name, List<Point3D> vertices, SampleType sampleGenerationLocation, int numSamples,
            IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, LabelModel label, RS3ModelGraph graph, bool initializeLater)
            : base(uid, name, vertices, sampleGenerationLocation, numSamples, label, graph, (int)Results.Material.SOLIDS, initializeLater)
        {
            Integration = integrationMethod;
            UseCustomStepSize = useCustomStepSize;
            CustomStepSize = customStepSize;
        }

        public IntegrationMethod Integration { get; private set; }

        /// <summary>
        /// Whether the integration step is the custom one rather than one chosen from the mesh.
        /// </summary>
        public bool UseCustomStepSize { get; private set; }

        public double CustomStepSize { get; private set; }
    }

    /// <summary>
    /// Ribbons that follow the principal stress directions from seed points.
    /// </summary>
    public class StressRibbonQueryNode : FlowLineQueryNode
    {
        public StressRibbonQueryNode(string uid, string name, List<Point3D> vertices, SampleType sampleGenerationLocation, int numSamples,
            IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, LabelModel label, RS3ModelGraph graph, bool initializeLater)
            : base(uid, name, vertices, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, label, graph, initializeLater)
        {
        }
    }

    /// <summary>
    /// Flow lines of the groundwater that follow the discharge velocity from seed points.
    /// </summary>
    public class FluidFlowQueryNode : FlowLineQueryNode
    {
        public FluidFlowQueryNode(string uid, string name, List<Point3D> vertices, SampleType sampleGenerationLocation, int numSamples,
            IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, LabelModel label, RS3ModelGraph graph, bool initializeLater)
            : base(uid, name, vertices, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, label, graph, initializeLater)
        {
        }
    }

    /// <summary>
    /// A line query along a polyline on the layers of liners that several surfaces carry.
    /// </summary>
    public class EmbeddedMultisurfaceLineQueryNode : PolylineQueryNode
    {
        public EmbeddedMultisurfaceLineQueryNode(string uid, string name, RS3ModelGraph graph, List<Point3D> vertices, SampleType sampleGenerationLocation,
            int numSamples, int linerLayerIndex, string linerLayerDataID, Results.Material resultMaterial, bool initializeLater)
            : base(uid, name, vertices, sampleGenerationLocation, numSamples, null, graph, (int)resultMaterial, initializeLater)
        {
            LinerLayerIndex = linerLayerIndex;
            LinerLayerDataID = linerLayerDataID;
        }

        /// <summary>
        /// The layer of the liner composition queried.
        /// </summary>
        public int LinerLayerIndex { get; private set; }

        /// <summary>
        /// The ID of the liner property of the layer.
        /// </summary>
        public string LinerLayerDataID { get; private set; }
    }

    /// <summary>
    /// A query on a plane through the model, clipped to the model's volume.
    /// </summary>
    public class PlaneQueryNode : QueryNode
    {
        public PlaneQueryNode(Plane plane, string uid, string name, LabelModel label, RS3ModelGraph graph, int resultMaterial, bool initializeLater)
            : base(uid, name, null, null, label, graph, resultMaterial, initializeLater)
        {
            Plane = plane;
        }

        public Plane Plane { get; private set; }

        /// <summary>
        /// Moves the query to another plane; with invalidate, the values sampled on the old plane are
        /// marked out of date.
        /// </summary>
        public void SetPlane(Plane plane, bool invalidate)
        {
            Plane = plane;
            if (invalidate)
                InvalidateValues();
        }
    }

    /// <summary>
    /// A query on the faces where the material changes: the model's exterior or its excavations.
    /// </summary>
    public abstract class MaterialChangeQueryNode : QueryNode
    {
        protected MaterialChangeQueryNode(string uid, string name, LabelModel label, RS3ModelGraph graph, bool initializeLater)
            : base(uid, name, null, null, label, graph, (int)Results.Material.SOLIDS, initializeLater)
        {
        }
    }

    /// <summary>
    /// A query on the model's exterior faces.
    /// </summary>
    public class ExteriorQueryNode : MaterialChangeQueryNode
    {
        public ExteriorQueryNode(string uid, string name, LabelModel label, RS3ModelGraph graph, bool initializeLater)
            : base(uid, name, label, graph, initializeLater)
        {
        }
    }

    /// <summary>
    /// A query on the faces of the model's excavations.
    /// </summary>
    public class ExcavationQueryNode : MaterialChangeQueryNode
    {
        public ExcavationQueryNode(string uid, string name, LabelModel label, RS3ModelGraph graph, bool initializeLater)
            : base(uid, name, label, graph, initializeLater)
        {
        }
    }

    /// <summary>
    /// A surface at which results are queried, kept apart from the model's geometry.
    /// </summary>
    public class SurfaceQueryNode : GeometryNode
    {
        public SurfaceQueryNode(string uid, string name, Entity surface, CAD3DGraph graph)
            : base(uid, name, surface, surface, graph)
        {
        }
    }

    /// <summary>
    /// A plane through the model on which the solid results are contoured.
    /// </summary>
    public class ContourPlaneNode : GeometryNode
    {
        public ContourPlaneNode(string uid, string name, Plane plane, RS3ModelGraph graph)
            : base(uid, name, null, null, graph)
        {
            Plane = plane;
        }

        public Plane Plane { get; private set; }
    }

    /// <summary>
    /// A volume to which the display of results is limited; it keeps the mesh whose elements it
    /// selects.
    /// </summary>
    public class RegionOfInterestNode : GeometryNode
    {
        public RegionOfInterestNode(string uid, string name, Entity volume, RS3ModelGraph graph)
            : base(uid, name, volume, volume, graph)
        {
        }

        /// <summary>
        /// The mesh whose elements the region selects, or null before it is set.
        /// </summary>
        public IMesher3D FEMesh { get; private set; }

        /// <summary>
        /// Sets the mesh the region selects elements of.
        /// </summary>
        public void SetIntersectedGeometry(IMesher3D feMesh)
        {
            FEMesh = feMesh;
        }
    }
}
