using System;
using System.Collections.Generic;
using System.Linq;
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
        /// The sample locations found by intersecting the query with the mesh, each with the
        /// (1-based) IDs of the elements at it; none before then.
        /// </summary>
        public IEnumerable<Tuple<Point3D, IEnumerable<int>>> SampleLocations { get; protected set; } = new List<Tuple<Point3D, IEnumerable<int>>>();

        /// <summary>
        /// Intersects the query's geometry with the mesh, finding the elements at its sample
        /// locations: the query is first clipped to its bounding volume, then each vertex of the
        /// clipped polyline, each triangle centre of the clipped surface or the point itself is a
        /// sample, with the elements that hold it.
        /// </summary>
        public virtual void IntersectWithMesh()
        {
            IntersectWithBoundingVolume();
            IEnumerable<Point3D> points;
            switch (CleanEntity)
            {
                case Mesh surface:
                    points = surface.Triangles.Select(t => (surface.Vertices[t.V1] + surface.Vertices[t.V2] + surface.Vertices[t.V3]) / 3);
                    break;
                case MultiLinearPath paths:
                    points = paths.Paths.SelectMany(p => p.Vertices);
                    break;
                case LinearPath path:
                    points = path.Vertices;
                    break;
                case devDept.Eyeshot.Entities.Point point:
                    points = new[] { point.Position };
                    break;
                default:
                    points = Enumerable.Empty<Point3D>();
                    break;
            }
            SampleLocations = locate(points);
        }

        /// <summary>
        /// Each point with the (1-based) IDs of the mesh elements that hold it (on their boundary
        /// or inside); no elements without a mesh.
        /// </summary>
        protected List<Tuple<Point3D, IEnumerable<int>>> locate(IEnumerable<Point3D> points)
        {
            return points.Select(p => new Tuple<Point3D, IEnumerable<int>>(p, elementsAt(p))).ToList();
        }

        private IEnumerable<int> elementsAt(Point3D p)
        {
            var ids = new List<int>();
            if (FEMesh == null || FEMesh.IsEmpty())
                return ids;
            for (int e = 0; e < FEMesh.Elements.Count; e++)
            {
                if (isInTetrahedron(p, FEMesh.GetElementCorners(e).Select(n => FEMesh.Nodes[n]).ToArray()))
                    ids.Add(e + 1);
            }
            return ids;
        }

        /// <summary>
        /// Whether the point lies in the tetrahedron or on its boundary: no barycentric coordinate
        /// below zero, within a millionth of the tetrahedron's size.
        /// </summary>
        private static bool isInTetrahedron(Point3D p, Point3D[] c)
        {
            double size = Math.Max(Math.Max(Point3D.Distance(c[0], c[1]), Point3D.Distance(c[0], c[2])), Point3D.Distance(c[0], c[3]));
            if (Point3D.Distance(p, c[0]) > 2 * size)
                return false;
            double total = signedVolume(c[0], c[1], c[2], c[3]);
            double tol = -1e-6 * Math.Abs(total);
            for (int i = 0; i < 4; i++)
            {
                Point3D[] q = (Point3D[])c.Clone();
                q[i] = p;
                if (signedVolume(q[0], q[1], q[2], q[3]) * Math.Sign(total) < tol)
                    return false;
            }
            return true;
        }

        private static double signedVolume(Point3D a, Point3D b, Point3D c, Point3D d)
        {
            return Vector3D.Dot(Vector3D.Cross(new Vector3D(a, b), new Vector3D(a, c)), new Vector3D(a, d)) / 6;
        }

        /// <summary>
        /// Samples the mesh nodes of the volume's elements, each with the volume's elements that
        /// hold it; false when the mesh has no elements of the volume.
        /// </summary>
        protected bool locateNodesOf(GeometryNode volume)
        {
            List<int> elements = FEMesh == null || volume == null ? null : FEMesh.GetMeshElements(volume.UID);
            if (elements == null)
                return false;
            var nodeElements = new SortedDictionary<int, List<int>>();
            foreach (int e in elements)
            {
                foreach (int n in FEMesh.Elements[e])
                {
                    if (!nodeElements.TryGetValue(n, out List<int> ids))
                        nodeElements[n] = ids = new List<int>();
                    ids.Add(e + 1);
                }
            }
            SampleLocations = nodeElements.Select(kv => new Tuple<Point3D, IEnumerable<int>>(FEMesh.Nodes[kv.Key], kv.Value)).ToList();
            return true;
        }

        /// <summary>
        /// Samples the mesh's surface faces that pass the test (given each face's adjacent
        /// elements, 0-based) at their corners' centre, each with its adjacent elements; the faces'
        /// corner triangles become the clean entity. False when the mesh has no such face.
        /// </summary>
        protected bool locateFaces(Func<List<int>, bool> isQueried)
        {
            if (FEMesh == null)
                return false;
            var vertices = new List<Point3D>();
            var triangles = new List<IndexTriangle>();
            var samples = new List<Tuple<Point3D, IEnumerable<int>>>();
            foreach (var face in FEMesh.FaceNodeIDs_To_AdjElementIDs)
            {
                if (!isQueried(face.Value))
                    continue;
                Point3D[] corners = face.Key.Take(FEMesh.NumCornersPerFace).Select(n => FEMesh.Nodes[n]).ToArray();
                triangles.Add(new IndexTriangle(vertices.Count, vertices.Count + 1, vertices.Count + 2));
                vertices.AddRange(corners);
                samples.Add(new Tuple<Point3D, IEnumerable<int>>((corners[0] + corners[1] + corners[2]) / 3, face.Value.Select(e => e + 1).ToList()));
            }
            if (samples.Count == 0)
                return false;
            setCleanEntity(new Mesh(vertices, triangles), true, false);
            SampleLocations = samples;
            return true;
        }

        /// <summary>
        /// The geometry that is clipped to the bounding volume: the query's own entity.
        /// </summary>
        protected virtual Entity getUnclippedEntity()
        {
            return Entity;
        }

        /// <summary>
        /// Clips the query's geometry to its bounding volume, as its clean entity: the parts of a
        /// polyline inside the volume (a polyline, or a set of them when it leaves and enters
        /// again), the part of a surface inside it (<see cref="Geometer.SurfaceCropping"/>), a
        /// point only when inside; without a bounding volume the geometry is kept whole. Nothing
        /// left inside leaves no clean entity.
        /// </summary>
        public void IntersectWithBoundingVolume()
        {
            Entity entity = getUnclippedEntity();
            Mesh volume = BoundingVolume == null ? null : Geometer.ConvertToMesh(BoundingVolume, null, true, false);
            Entity clipped = entity;
            if (volume != null && entity != null)
            {
                switch (entity)
                {
                    case Mesh surface:
                        Mesh cropped = null;
                        clipped = Geometer.SurfaceCropping(volume, surface, ref cropped, 0) ? cropped : null;
                        break;
                    case MultiLinearPath paths:
                        List<LinearPath> pieces = paths.Paths.SelectMany(p => clipPolyline(p.Vertices, volume)).ToList();
                        clipped = pieces.Count == 0 ? null : new MultiLinearPath(pieces);
                        break;
                    case LinearPath path:
                        List<LinearPath> parts = clipPolyline(path.Vertices, volume);
                        clipped = parts.Count == 0 ? null : parts.Count == 1 ? parts[0] : new MultiLinearPath(parts);
                        break;
                    case devDept.Eyeshot.Entities.Point point:
                        clipped = Geometer.InsideMesh(point.Position, volume, -1) == GeometricContainment.NotInside ? null : point;
                        break;
                }
            }
            setCleanEntity(clipped, true, false);
        }

        /// <summary>
        /// The runs of the polyline inside the closed volume: each segment is cut where it crosses
        /// the volume's triangles, and the pieces whose middle is inside are kept, joined where
        /// they meet.
        /// </summary>
        private static List<LinearPath> clipPolyline(IList<Point3D> vertices, Mesh volume)
        {
            var runs = new List<List<Point3D>>();
            List<Point3D> run = null;
            for (int i = 0; i + 1 < vertices.Count; i++)
            {
                Point3D a = vertices[i], b = vertices[i + 1];
                double length = Point3D.Distance(a, b);
                if (length == 0)
                    continue;
                var cuts = new List<double> { 0, 1 };
                Vector3 origin = a.to_vector3(), dir = new Vector3(b.X - a.X, b.Y - a.Y, b.Z - a.Z);
                foreach (IndexTriangle t in volume.Triangles)
                {
                    var hit = new Vector3();
                    if (RFCIntersection.ray_triangle(origin, dir, volume.Vertices[t.V1].to_vector3(), volume.Vertices[t.V2].to_vector3(), volume.Vertices[t.V3].to_vector3(), ref hit))
                    {
                        double s = hit.distance(origin) / length;
                        if (s > 0 && s < 1)
                            cuts.Add(s);
                    }
                }
                cuts.Sort();
                for (int k = 0; k + 1 < cuts.Count; k++)
                {
                    double s0 = cuts[k], s1 = cuts[k + 1];
                    if (s1 - s0 < 1e-9)
                        continue;
                    Point3D p0 = pointAt(a, b, s0), p1 = pointAt(a, b, s1);
                    if (Geometer.InsideMesh(pointAt(a, b, (s0 + s1) / 2), volume, -1) == GeometricContainment.NotInside)
                    {
                        run = null;
                        continue;
                    }
                    if (run == null)
                    {
                        run = new List<Point3D> { p0 };
                        runs.Add(run);
                    }
                    run.Add(p1);
                }
            }
            return runs.Select(r => new LinearPath(r)).ToList();
        }

        private static Point3D pointAt(Point3D a, Point3D b, double s)
        {
            return new Point3D(a.X + s * (b.X - a.X), a.Y + s * (b.Y - a.Y), a.Z + s * (b.Z - a.Z));
        }

        /// <summary>
        /// Adds the solid data types the query needs read to show its values: the total
        /// displacement, by which every query is drawn on the deformed model, and the types of the
        /// query its geometry was made from, if any.
        /// </summary>
        public virtual void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            requiredSolidDataTypes.Add((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.DISPLACEMENT_TOTAL);
            foreach (QueryNode source in (ParentOperation?.Parents ?? new List<CAD3DNode>()).OfType<QueryNode>())
                source.getRequiredSolidDataTypes(requiredSolidDataTypes);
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
        /// Samples the polyline (at its vertices, or at the given number of points evenly spaced
        /// along it from its first vertex to its last) and finds the elements at each sample; the
        /// polyline is first clipped to the bounding volume, and samples outside it have no
        /// elements.
        /// </summary>
        public override void IntersectWithMesh()
        {
            IntersectWithBoundingVolume();
            Point3D[] vertices = Path.Vertices;
            if (SampleGenerationLocation == SampleType.Vertices)
            {
                SampleLocations = locate(vertices);
                return;
            }
            if (NumSamples < 2 || vertices.Length < 2)
            {
                // One sample is the first vertex.
                SampleLocations = locate(vertices.Take(Math.Max(0, Math.Min(1, NumSamples))));
                return;
            }
            var lengths = new List<double> { 0 };
            for (int i = 1; i < vertices.Length; i++)
                lengths.Add(lengths[i - 1] + Point3D.Distance(vertices[i - 1], vertices[i]));
            double total = lengths[lengths.Count - 1];
            var samples = new List<Point3D>();
            int segment = 1;
            for (int k = 0; k < NumSamples; k++)
            {
                double at = total * k / (NumSamples - 1);
                while (segment < vertices.Length - 1 && lengths[segment] < at)
                    segment++;
                double span = lengths[segment] - lengths[segment - 1];
                double s = span == 0 ? 0 : Math.Min(1, (at - lengths[segment - 1]) / span);
                Point3D a = vertices[segment - 1], b = vertices[segment];
                samples.Add(new Point3D(a.X + s * (b.X - a.X), a.Y + s * (b.Y - a.Y), a.Z + s * (b.Z - a.Z)));
            }
            SampleLocations = locate(samples);
        }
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

        /// <summary>
        /// The ribbons follow the stress tensor: its six components as well.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            base.getRequiredSolidDataTypes(requiredSolidDataTypes);
            foreach (var type in new[] { ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX, ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY, ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ,
                ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY, ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ, ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ })
                requiredSolidDataTypes.Add((ulong)type);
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

        /// <summary>
        /// The flow lines follow the discharge velocity: its components and size as well.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            base.getRequiredSolidDataTypes(requiredSolidDataTypes);
            AddFlux(requiredSolidDataTypes);
        }

        /// <summary>
        /// Adds the discharge velocity's X, Y and Z components and its size.
        /// </summary>
        public static void AddFlux(HashSet<ulong> requiredSolidDataTypes)
        {
            foreach (var type in new[] { ResultsSolidsMetaData.SOLID_DATA_TYPES.X_FLUX, ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_FLUX, ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_FLUX,
                ResultsSolidsMetaData.SOLID_DATA_TYPES.FLUX_TOTAL })
                requiredSolidDataTypes.Add((ulong)type);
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

        /// <summary>
        /// A square on the plane, centred where the bounding volume's box centre projects onto it
        /// and as wide as twice the box's diagonal, so it covers the volume's section; none
        /// without a bounding volume.
        /// </summary>
        protected override Entity getUnclippedEntity()
        {
            if (BoundingVolume == null)
                return null;
            Point3D min = BoundingVolume.BoxMin, max = BoundingVolume.BoxMax;
            Point3D centre = (min + max) / 2;
            Vector3D normal = Plane.AxisZ;
            double offset = Vector3D.Dot(normal, new Vector3D(Plane.Origin, centre)) / normal.LengthSquared;
            centre = centre - offset * normal;
            double size = Point3D.Distance(min, max);
            Vector3D x = Plane.AxisX * size, y = Plane.AxisY * size;
            var corners = new List<Point3D> { centre - (x + y), centre - (y - x), centre - (-1 * (x + y)), centre - (x - y) };
            return new Mesh(corners, new List<IndexTriangle> { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });
        }

        /// <summary>
        /// Clips the plane to the bounding volume and finds the elements the plane cuts (corners on
        /// both sides of it, or on it); each is sampled where its centre projects onto the plane.
        /// </summary>
        public override void IntersectWithMesh()
        {
            IntersectWithBoundingVolume();
            var samples = new List<Tuple<Point3D, IEnumerable<int>>>();
            if (FEMesh != null)
            {
                Vector3D normal = (Vector3D)Plane.AxisZ.Clone();
                normal.Normalize();
                for (int e = 0; e < FEMesh.Elements.Count; e++)
                {
                    Point3D[] corners = FEMesh.GetElementCorners(e).Select(n => FEMesh.Nodes[n]).ToArray();
                    double[] distances = corners.Select(c => Vector3D.Dot(normal, new Vector3D(Plane.Origin, c))).ToArray();
                    double tol = 1e-9 * corners.Max(c => Point3D.Distance(c, corners[0]));
                    if (distances.Min() > tol || distances.Max() < -tol)
                        continue;
                    Point3D centre = FEMesh.GetElementCentre(e);
                    samples.Add(new Tuple<Point3D, IEnumerable<int>>(centre - Vector3D.Dot(normal, new Vector3D(Plane.Origin, centre)) * normal, new List<int> { e + 1 }));
                }
            }
            SampleLocations = samples;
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

        /// <summary>
        /// Whether the surface face with the adjacent elements (0-based) is one the query shows.
        /// </summary>
        protected abstract bool isQueriedFace(List<int> adjacentElements);

        /// <summary>
        /// The mesh's surface faces that the query shows become its surface, each sampled at its
        /// centre with its adjacent elements.
        /// </summary>
        public override void IntersectWithMesh()
        {
            if (!locateFaces(isQueriedFace))
            {
                setCleanEntity(null, true, false);
                SampleLocations = new List<Tuple<Point3D, IEnumerable<int>>>();
            }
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

        /// <summary>
        /// A face on the model's boundary: one element next to it.
        /// </summary>
        protected override bool isQueriedFace(List<int> adjacentElements)
        {
            return adjacentElements.Count == 1;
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

        /// <summary>
        /// A face between an excavated volume (of the excavation role) and one that is not.
        /// </summary>
        protected override bool isQueriedFace(List<int> adjacentElements)
        {
            if (adjacentElements.Count != 2)
                return false;
            bool[] excavated = adjacentElements.Select(e => (GeomGraph.getNodeFromID(FEMesh.GetGeometryNodeUID(e) ?? "") as GeometryNode)?.Role == CAD3DGraph.EXCAVATION_ROLE).ToArray();
            return excavated[0] != excavated[1];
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
