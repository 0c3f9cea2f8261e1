using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC.IO;

namespace RFC
{
    /// <summary>
    /// Something that holds a mesh of volumes.
    /// </summary>
    public interface IMeshable3D
    {
    }

    /// <summary>
    /// A finite-element mesh of volumes: its nodes, its elements and its surface faces.
    /// </summary>
    public interface IMesher3D : IMeshable3D
    {
        /// <summary>
        /// The mesh nodes' positions, by node index.
        /// </summary>
        IReadOnlyList<Point3D> Nodes { get; }

        /// <summary>
        /// Each element's node indices, by element index: the four corners, ordered so that the
        /// tetrahedron's volume is positive, then for a quadratic (10-node) tetrahedron the mid-side
        /// nodes of the edges 0-1, 1-2, 2-0, 0-3, 1-3 and 2-3.
        /// </summary>
        IReadOnlyList<List<int>> Elements { get; }

        /// <summary>
        /// The node indices of each surface face (the model's boundary and the faces between two
        /// volumes), with the indices of the elements next to it. A face lists its corners, facing out
        /// of its first element, then its mid-side nodes; any list of the same nodes finds it.
        /// </summary>
        IReadOnlyDictionary<List<int>, List<int>> FaceNodeIDs_To_AdjElementIDs { get; }

        /// <summary>
        /// The surface faces (see <see cref="FaceNodeIDs_To_AdjElementIDs"/>) next to each edge of
        /// them; an edge lists its end nodes, then its mid-side node, and any list of the same nodes
        /// finds it.
        /// </summary>
        IReadOnlyDictionary<List<int>, List<List<int>>> EdgeNodeIDs_To_AdjFaceNodeIDs { get; }

        /// <summary>
        /// True while no mesh has been made.
        /// </summary>
        bool IsEmpty();

        /// <summary>
        /// The indices of the elements of the volume with the unique ID, or null when the mesh has none.
        /// </summary>
        List<int> GetMeshElements(string uid);

        /// <summary>
        /// The settings the mesh was made with.
        /// </summary>
        MeshSettings Settings { get; }

        /// <summary>
        /// The unique ID of the volume each element belongs to, by element index.
        /// </summary>
        IReadOnlyDictionary<int, string> ElementID_To_GeometryUID { get; }

        /// <summary>
        /// The unique ID of the volume the element belongs to; null for an element of none.
        /// </summary>
        string GetGeometryNodeUID(int eID);

        /// <summary>
        /// Whether the elements have mid-side nodes (10-node tetrahedra).
        /// </summary>
        bool HasMidSideNodes { get; }

        /// <summary>
        /// The corners of an element (4 for a tetrahedron).
        /// </summary>
        int NumCornersPerElement { get; }

        /// <summary>
        /// The corners of an element's face (3 for a tetrahedron).
        /// </summary>
        int NumCornersPerFace { get; }

        /// <summary>
        /// The corner node indices of the element.
        /// </summary>
        IEnumerable<int> GetElementCorners(int eID);

        /// <summary>
        /// The centroid of the element's corners.
        /// </summary>
        Point3D GetElementCentre(int eID);

        /// <summary>
        /// The index of the node at each node position.
        /// </summary>
        IReadOnlyDictionary<Point3D, int> Vertex_To_NodeIdx { get; }

        /// <summary>
        /// The elements that hold the node.
        /// </summary>
        IReadOnlyList<int> GetElementsConnectedToNode(int nID);

        /// <summary>
        /// The elements that hold every node of the face.
        /// </summary>
        IReadOnlyList<int> GetElementsConnectedToFace(IList<int> face_nids);

        /// <summary>
        /// The elements next to the surface faces that hold both ends of the edge.
        /// </summary>
        IReadOnlyList<int> GetElementsOnBoundaryFacesConnectedToEdge(IList<int> edge_nids);

        /// <summary>
        /// The nodes of the elements of the volume; false when the volume has no elements.
        /// </summary>
        bool GetNodesInVolume(GeometryNode volume, out List<int> nodes);

        /// <summary>
        /// The surface faces (see <see cref="FaceNodeIDs_To_AdjElementIDs"/>) that lie on the
        /// geometry's surface; false when the geometry has no surface.
        /// </summary>
        bool GetFacesOn(BoundaryApplicationGeometryNode geometry, out List<List<int>> faces);

        /// <summary>
        /// The surface faces on the geometry, grouped by the plane of the geometry they lie on, with
        /// each group's unit normal (facing out of the first element of the group's first face);
        /// false when the geometry has no surface.
        /// </summary>
        bool GetFacesAndNormalsOn(BoundaryApplicationGeometryNode geometry, out List<List<List<int>>> faces, out List<Vector3D> normals);

        /// <summary>
        /// The edges of the surface faces (end nodes, then the mid-side node) that lie on the
        /// geometry's lines; false when the geometry has no lines.
        /// </summary>
        bool GetEdgesOn(BoundaryApplicationGeometryNode geometry, ref List<List<int>> edges);

        /// <summary>
        /// The surface faces' edges on the geometry, grouped by the geometry's line segment they lie on,
        /// with each group's normal (the mean normal of the surface faces next to its edges); false
        /// when the geometry has no lines. The edges are whole element edges, sliced or not.
        /// </summary>
        bool GetEdgesAndNormalsOn(BoundaryApplicationGeometryNode geometry, ref List<List<List<int>>> edges, ref List<Vector3D> normals, bool slice = false);

        /// <summary>
        /// The nodes on the geometry (its surface, its lines or its points), with each node's normal
        /// (the mean normal of the surface faces at it, or zero); false when the geometry has no
        /// points. Sliced or not, the nodes are the mesh's own.
        /// </summary>
        bool GetNodesAndNormalsOn(BoundaryApplicationGeometryNode geometry, ref List<int> node_ids, ref List<Vector3D> normals, bool slice);
    }

    /// <summary>
    /// A model whose volumes can be meshed.
    /// </summary>
    public interface IMeshableModel
    {
    }

    /// <summary>
    /// A region in which the mesh is made finer.
    /// </summary>
    public interface IMeshRefinement
    {
    }

    /// <summary>
    /// The framework's volume mesher: it meshes the given volumes of a project's graph with the
    /// project's mesh settings and holds the resulting mesh.
    /// </summary>
    public abstract partial class Mesher3D : IMesher3D, ISerialHierarchicalConvertible
    {
        protected Project _project;
        protected IStagedProject _staged_project;
        protected CAD3DGraph _cad_graph;

        /// <summary>
        /// The volumes to mesh.
        /// </summary>
        protected List<GeometryNode> _geometry_nodes;

        protected MeshSettings _settings;

        /// <summary>
        /// How the volumes' geometry is prepared before meshing.
        /// </summary>
        protected MeshPreProcessingOptions preprocessing_options;

        protected List<Point3D> _nodes = new List<Point3D>();

        protected List<List<int>> _elements = new List<List<int>>();

        /// <summary>
        /// The unique ID of the volume each element belongs to, by element index.
        /// </summary>
        protected Dictionary<int, string> _eID_to_uID = new Dictionary<int, string>();

        protected Dictionary<List<int>, List<int>> _faceNodeIDs_To_AdjElementIDs = new Dictionary<List<int>, List<int>>(new FaceNodeIDsComparer());

        /// <summary>
        /// A mesher of the given volumes.
        /// </summary>
        protected Mesher3D(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, List<GeometryNode> geometry_nodes,
            MeshSettings mesh_settings, MeshPreProcessingOptions preprocessing)
            : this(proj, staged_proj, cad_geometry_graph, mesh_settings)
        {
            _geometry_nodes = geometry_nodes;
            preprocessing_options = preprocessing;
        }

        /// <summary>
        /// A mesher without volumes, whose mesh is read from a project file.
        /// </summary>
        protected Mesher3D(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, MeshSettings mesh_settings)
        {
            _project = proj;
            _staged_project = staged_proj;
            _cad_graph = cad_geometry_graph;
            _settings = mesh_settings;
        }

        public IReadOnlyList<Point3D> Nodes => _nodes;

        public IReadOnlyList<List<int>> Elements => _elements;

        public IReadOnlyDictionary<List<int>, List<int>> FaceNodeIDs_To_AdjElementIDs => _faceNodeIDs_To_AdjElementIDs;

        public bool IsEmpty() => _elements.Count == 0;

        public List<int> GetMeshElements(string uid)
        {
            List<int> ids = _eID_to_uID.Where(e => e.Value == uid).Select(e => e.Key).OrderBy(e => e).ToList();
            return ids.Count > 0 ? ids : null;
        }

        /// <summary>
        /// Tetrahedralises the volumes, then runs <see cref="PostMesh"/>; false (with the reason in
        /// the log) when meshing fails.
        /// </summary>
        public bool Mesh(ref string log, GeomProcArgs gpa, RFCBackgroundWorker bw)
        {
            _nodes.Clear();
            _elements.Clear();
            _eID_to_uID.Clear();
            _faceNodeIDs_To_AdjElementIDs.Clear();
            reset_topology();
            List<GeometryNode> volumes = _geometry_nodes?.Where(g => g != null && Geometer.IsVolume(g.CleanEntity)).ToList();
            if (volumes == null || volumes.Count == 0)
            {
                log += "There are no volumes to mesh.\n";
                return false;
            }

            bw?.ReportCooperativeRunningStatus(0.1, "Meshing " + volumes.Count + " volume(s)", null);
            // The joint surfaces are inner faces the mesh must follow, so that the jointer can
            // split it along them.
            _constraint_surfaces = _cad_graph == null ? new List<Mesh>() : _cad_graph.getLeaves(false).Where(g => g.Role == CAD3DGraph.JOINTSURFACE_ROLE)
                .Select(g => Geometer.ConvertToMesh(g.CleanEntity)).Where(m => m != null).ToList();
            if (!tetrahedralize(volumes.Select(g => Geometer.ConvertToMesh(g.CleanEntity)).ToList(), out List<int> element_volumes, out string error))
            {
                _nodes.Clear();
                _elements.Clear();
                log += error + "\n";
                return false;
            }
            // An imprinted volume is meshed in place of its seed, whose elements they are.
            Dictionary<string, string> seeds = _cad_graph?.GetInverseImprintedGeometryMap() ?? new Dictionary<string, string>();
            for (int e = 0; e < _elements.Count; e++)
                _eID_to_uID[e] = seeds.TryGetValue(volumes[element_volumes[e]].UID, out string seed) ? seed : volumes[element_volumes[e]].UID;
            find_surface_faces();

            bw?.ReportCooperativeRunningStatus(0.9, "Preparing the mesh", null);
            if (!PostMesh(out string errmsg, bw))
            {
                log += errmsg + "\n";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The native mesher's work: fills the nodes and the elements (in the order
        /// <see cref="IMesher3D.Elements"/> describes) with a mesh of the closed volumes, and gives the
        /// index of the volume each element belongs to; false, with the reason, when it cannot.
        /// </summary>
        /// <summary>
        /// The surfaces inside the volumes (joints) whose triangles the mesh's faces must follow.
        /// </summary>
        protected IReadOnlyList<Mesh> _constraint_surfaces = new List<Mesh>();

        protected abstract bool tetrahedralize(IReadOnlyList<Mesh> volumes, out List<int> element_volumes, out string error);

        /// <summary>
        /// The corners of each face of a tetrahedron, facing out of it, with the local indices of the
        /// mid-side nodes of the face's edges.
        /// </summary>
        private static readonly int[][] TetFaces = { new[] { 1, 2, 3, 5, 9, 8 }, new[] { 0, 2, 1, 6, 5, 4 }, new[] { 0, 1, 3, 4, 8, 7 }, new[] { 0, 3, 2, 7, 9, 6 } };

        /// <summary>
        /// Finds the faces on the model's boundary (one element) and between two volumes, with their elements.
        /// </summary>
        private void find_surface_faces()
        {
            var faces = new Dictionary<List<int>, List<int>>(new FaceNodeIDsComparer());
            var order = new List<List<int>>();
            for (int e = 0; e < _elements.Count; e++)
            {
                foreach (int[] f in TetFaces)
                {
                    var face = f.Take(_elements[e].Count > 4 ? 6 : 3).Select(i => _elements[e][i]).ToList();
                    if (!faces.TryGetValue(face, out List<int> adjacent))
                    {
                        faces.Add(face, adjacent = new List<int>());
                        order.Add(face);
                    }
                    adjacent.Add(e);
                }
            }
            foreach (List<int> face in order)
            {
                List<int> adjacent = faces[face];
                if (adjacent.Count == 1 || _eID_to_uID[adjacent[0]] != _eID_to_uID[adjacent[1]])
                    _faceNodeIDs_To_AdjElementIDs.Add(face, adjacent);
            }
        }

        /// <summary>
        /// The work done on a new mesh before it is used; the framework's mesh needs none.
        /// </summary>
        protected virtual bool PostMesh(out string errmsg, RFCBackgroundWorker bw = null)
        {
            errmsg = "";
            return true;
        }

        #region Topology queries

        private List<int>[] _node_to_elements;
        private Dictionary<Point3D, int> _vertex_to_nodeIdx;
        private int _vertex_to_nodeIdx_count;

        /// <summary>
        /// Forgets the lookups built from the mesh, which a new mesh makes stale.
        /// </summary>
        private void reset_topology()
        {
            _node_to_elements = null;
            _vertex_to_nodeIdx = null;
            _edgeNodeIDs_To_AdjFaceNodeIDs = null;
        }

        private Dictionary<List<int>, List<List<int>>> _edgeNodeIDs_To_AdjFaceNodeIDs;
        private int _edgeNodeIDs_face_count;

        public IReadOnlyDictionary<List<int>, List<List<int>>> EdgeNodeIDs_To_AdjFaceNodeIDs
        {
            get
            {
                if (_edgeNodeIDs_To_AdjFaceNodeIDs == null || _edgeNodeIDs_face_count != _faceNodeIDs_To_AdjElementIDs.Count)
                {
                    _edgeNodeIDs_face_count = _faceNodeIDs_To_AdjElementIDs.Count;
                    var map = new Dictionary<List<int>, List<List<int>>>(new FaceNodeIDsComparer());
                    foreach (List<int> face in _faceNodeIDs_To_AdjElementIDs.Keys)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            var edge = new List<int> { face[i], face[(i + 1) % 3] };
                            if (face.Count > 3)
                                edge.Add(face[3 + i]);
                            if (!map.TryGetValue(edge, out List<List<int>> faces))
                                map.Add(edge, faces = new List<List<int>>());
                            faces.Add(face);
                        }
                    }
                    _edgeNodeIDs_To_AdjFaceNodeIDs = map;
                }
                return _edgeNodeIDs_To_AdjFaceNodeIDs;
            }
        }

        public MeshSettings Settings => _settings;

        public IReadOnlyDictionary<int, string> ElementID_To_GeometryUID => _eID_to_uID;

        public string GetGeometryNodeUID(int eID)
        {
            return _eID_to_uID.TryGetValue(eID, out string uid) ? uid : null;
        }

        public bool HasMidSideNodes => _elements.Count > 0 ? _elements[0].Count > 4 : _settings?.ElementType == MeshSettings.ElementShape.QuadraticTetrahedron;

        public int NumCornersPerElement => 4;

        public int NumCornersPerFace => 3;

        public IEnumerable<int> GetElementCorners(int eID)
        {
            return _elements[eID].Take(NumCornersPerElement);
        }

        public Point3D GetElementCentre(int eID)
        {
            double x = 0, y = 0, z = 0;
            foreach (int n in GetElementCorners(eID))
            {
                x += _nodes[n].X;
                y += _nodes[n].Y;
                z += _nodes[n].Z;
            }
            return new Point3D(x / NumCornersPerElement, y / NumCornersPerElement, z / NumCornersPerElement);
        }

        public IReadOnlyDictionary<Point3D, int> Vertex_To_NodeIdx
        {
            get
            {
                if (_vertex_to_nodeIdx == null || _vertex_to_nodeIdx_count != _nodes.Count)
                {
                    _vertex_to_nodeIdx_count = _nodes.Count;
                    var map = new Dictionary<Point3D, int>();
                    for (int n = 0; n < _nodes.Count; n++)
                        map.TryAdd(_nodes[n], n);
                    _vertex_to_nodeIdx = map;
                }
                return _vertex_to_nodeIdx;
            }
        }

        /// <summary>
        /// The elements of each node, built on first use.
        /// </summary>
        private List<int>[] node_to_elements()
        {
            if (_node_to_elements == null || _node_to_elements.Length != _nodes.Count)
            {
                var map = new List<int>[_nodes.Count];
                for (int n = 0; n < map.Length; n++)
                    map[n] = new List<int>();
                for (int e = 0; e < _elements.Count; e++)
                    foreach (int n in _elements[e])
                        map[n].Add(e);
                _node_to_elements = map;
            }
            return _node_to_elements;
        }

        public IReadOnlyList<int> GetElementsConnectedToNode(int nID)
        {
            var map = node_to_elements();
            return nID >= 0 && nID < map.Length ? map[nID] : new List<int>();
        }

        public IReadOnlyList<int> GetElementsConnectedToFace(IList<int> face_nids)
        {
            if (face_nids == null || face_nids.Count == 0)
                return new List<int>();
            IEnumerable<int> elements = GetElementsConnectedToNode(face_nids[0]);
            foreach (int n in face_nids.Skip(1))
                elements = elements.Intersect(GetElementsConnectedToNode(n));
            return elements.ToList();
        }

        public IReadOnlyList<int> GetElementsOnBoundaryFacesConnectedToEdge(IList<int> edge_nids)
        {
            var elements = new List<int>();
            if (edge_nids == null || edge_nids.Count < 2)
                return elements;
            foreach (var face in _faceNodeIDs_To_AdjElementIDs)
            {
                if (face.Key.Contains(edge_nids[0]) && face.Key.Contains(edge_nids[1]))
                    elements.AddRange(face.Value.Where(e => !elements.Contains(e)));
            }
            return elements;
        }

        public bool GetNodesInVolume(GeometryNode volume, out List<int> nodes)
        {
            nodes = null;
            List<int> elements = volume == null ? null : GetMeshElements(volume.UID);
            if (elements == null)
                return false;
            nodes = elements.SelectMany(e => _elements[e]).Distinct().OrderBy(n => n).ToList();
            return true;
        }

        public bool GetFacesOn(BoundaryApplicationGeometryNode geometry, out List<List<int>> faces)
        {
            faces = null;
            if (!GetFacesAndNormalsOn(geometry, out List<List<List<int>>> groups, out List<Vector3D> normals))
                return false;
            faces = groups.SelectMany(g => g).ToList();
            return true;
        }

        public bool GetFacesAndNormalsOn(BoundaryApplicationGeometryNode geometry, out List<List<List<int>>> faces, out List<Vector3D> normals)
        {
            faces = new List<List<List<int>>>();
            normals = new List<Vector3D>();
            List<Point3D[]> triangles = geometry_triangles(boundary_entity(geometry));
            if (triangles.Count == 0)
                return false;
            double tol = tolerance();

            // The planes of the geometry: triangles in one plane make one group.
            var plane_of_triangle = new int[triangles.Count];
            var planes = new List<(Vector3D normal, double offset)>();
            for (int t = 0; t < triangles.Count; t++)
            {
                Vector3D n = triangle_normal(triangles[t][0], triangles[t][1], triangles[t][2]);
                double offset = n.X * triangles[t][0].X + n.Y * triangles[t][0].Y + n.Z * triangles[t][0].Z;
                int found = planes.FindIndex(p => Math.Abs(Math.Abs(p.normal.X * n.X + p.normal.Y * n.Y + p.normal.Z * n.Z) - 1) < 1e-9
                    && Math.Abs(p.offset - (p.normal.X * n.X + p.normal.Y * n.Y + p.normal.Z * n.Z) * offset) < tol);
                if (found < 0)
                {
                    found = planes.Count;
                    planes.Add((n, offset));
                }
                plane_of_triangle[t] = found;
            }

            var groups = new Dictionary<int, List<List<int>>>();
            var order = new List<int>();
            foreach (List<int> face in _faceNodeIDs_To_AdjElementIDs.Keys)
            {
                Point3D a = _nodes[face[0]], b = _nodes[face[1]], c = _nodes[face[2]];
                var centre = new Point3D((a.X + b.X + c.X) / 3, (a.Y + b.Y + c.Y) / 3, (a.Z + b.Z + c.Z) / 3);
                int t = triangles.FindIndex(tri => point_on_triangle(centre, tri, tol));
                if (t < 0 || !face.Take(3).All(n => triangles.Any(tri => point_on_triangle(_nodes[n], tri, tol))))
                    continue;
                int plane = plane_of_triangle[t];
                if (!groups.TryGetValue(plane, out List<List<int>> group))
                {
                    groups.Add(plane, group = new List<List<int>>());
                    order.Add(plane);
                }
                group.Add(face);
            }
            foreach (int plane in order)
            {
                List<int> first = groups[plane][0];
                faces.Add(groups[plane]);
                normals.Add(triangle_normal(_nodes[first[0]], _nodes[first[1]], _nodes[first[2]]));
            }
            return true;
        }

        public bool GetEdgesOn(BoundaryApplicationGeometryNode geometry, ref List<List<int>> edges)
        {
            List<List<List<int>>> groups = null;
            List<Vector3D> normals = null;
            if (!GetEdgesAndNormalsOn(geometry, ref groups, ref normals))
                return false;
            edges = groups.SelectMany(g => g).ToList();
            return true;
        }

        public bool GetEdgesAndNormalsOn(BoundaryApplicationGeometryNode geometry, ref List<List<List<int>>> edges, ref List<Vector3D> normals, bool slice = false)
        {
            List<Point3D[]> segments = geometry_segments(boundary_entity(geometry));
            if (segments.Count == 0)
                return false;
            double tol = tolerance();
            edges = new List<List<List<int>>>();
            normals = new List<Vector3D>();

            // The edges of the surface faces: the lines of the model's geometry lie on its surfaces.
            var all_edges = EdgeNodeIDs_To_AdjFaceNodeIDs.Keys.ToList();
            foreach (Point3D[] segment in segments)
            {
                var group = all_edges.Where(e => point_on_segment(_nodes[e[0]], segment[0], segment[1], tol) && point_on_segment(_nodes[e[1]], segment[0], segment[1], tol)).ToList();
                if (group.Count == 0)
                    continue;
                edges.Add(group);
                normals.Add(mean_normal(group.SelectMany(e => EdgeNodeIDs_To_AdjFaceNodeIDs[e]).Distinct()));
            }
            return true;
        }

        public bool GetNodesAndNormalsOn(BoundaryApplicationGeometryNode geometry, ref List<int> node_ids, ref List<Vector3D> normals, bool slice)
        {
            Entity entity = boundary_entity(geometry);
            Point3D[] points = entity?.Vertices;
            if (points == null || points.Length == 0)
                return false;
            double tol = tolerance();
            List<Point3D[]> triangles = geometry_triangles(entity);
            List<Point3D[]> segments = triangles.Count == 0 ? geometry_segments(entity) : new List<Point3D[]>();
            node_ids = new List<int>();
            normals = new List<Vector3D>();
            for (int n = 0; n < _nodes.Count; n++)
            {
                Point3D p = _nodes[n];
                bool on = triangles.Count > 0 ? triangles.Any(t => point_on_triangle(p, t, tol))
                    : segments.Count > 0 ? segments.Any(s => point_on_segment(p, s[0], s[1], tol))
                    : points.Any(q => distance(p, q) <= tol);
                if (!on)
                    continue;
                node_ids.Add(n);
                normals.Add(mean_face_normal(new[] { n }));
            }
            return true;
        }

        /// <summary>
        /// The geometry a boundary sits on: the pieces of imprinted geometry the graph maps it onto
        /// (<see cref="CAD3DGraph.GetMappedSubenties"/>), joined into one entity, or its own
        /// geometry when it is not mapped.
        /// </summary>
        private Entity boundary_entity(BoundaryApplicationGeometryNode geometry)
        {
            if (geometry == null)
                return null;
            var pieces = new List<EntityPiece>();
            var indices = new List<int>();
            _cad_graph?.GetMappedSubenties(geometry, ref pieces, ref indices);
            if (indices == null || indices.Count == 0)
                return geometry.CleanEntity;
            return PropertyApplicatorNode.JoinPieceEntities(geometry.AppliedOn, indices.Select(i => pieces[i].Entity));
        }

        /// <summary>
        /// The distance under which two points of the model count as one: a millionth of the size
        /// of the mesh.
        /// </summary>
        internal double tolerance()
        {
            if (_nodes.Count == 0)
                return 1e-9;
            double dx = _nodes.Max(p => p.X) - _nodes.Min(p => p.X);
            double dy = _nodes.Max(p => p.Y) - _nodes.Min(p => p.Y);
            double dz = _nodes.Max(p => p.Z) - _nodes.Min(p => p.Z);
            return Math.Max(1e-9, 1e-6 * Math.Sqrt(dx * dx + dy * dy + dz * dz));
        }

        /// <summary>
        /// The mean of the unit normals of the surface faces that hold any of the nodes; zero when
        /// none does.
        /// </summary>
        private Vector3D mean_face_normal(IEnumerable<int> nodes)
        {
            var set = new HashSet<int>(nodes);
            return mean_normal(_faceNodeIDs_To_AdjElementIDs.Keys.Where(face => face.Take(3).Any(set.Contains)));
        }

        /// <summary>
        /// The mean of the faces' unit normals; zero for no faces.
        /// </summary>
        private Vector3D mean_normal(IEnumerable<List<int>> faces)
        {
            double x = 0, y = 0, z = 0;
            foreach (List<int> face in faces)
            {
                Vector3D n = triangle_normal(_nodes[face[0]], _nodes[face[1]], _nodes[face[2]]);
                x += n.X; y += n.Y; z += n.Z;
            }
            var mean = new Vector3D(x, y, z);
            if (mean.Length > 0)
                mean.Normalize();
            return mean;
        }

        /// <summary>
        /// The triangles of a surface entity: a mesh's triangles, or a fan over a planar outline.
        /// </summary>
        private static List<Point3D[]> geometry_triangles(Entity entity)
        {
            var triangles = new List<Point3D[]>();
            if (entity is Mesh mesh)
            {
                foreach (IndexTriangle t in mesh.Triangles)
                    triangles.Add(new[] { mesh.Vertices[t.V1], mesh.Vertices[t.V2], mesh.Vertices[t.V3] });
            }
            else if ((entity is Region || entity is Surface) && entity.Vertices.Length >= 3)
            {
                Point3D[] outline = entity.Vertices;
                for (int i = 1; i + 1 < outline.Length; i++)
                    triangles.Add(new[] { outline[0], outline[i], outline[i + 1] });
            }
            return triangles;
        }

        /// <summary>
        /// The line segments of a line entity (a polyline, each polyline of a multi-polyline, or a
        /// curve through its points).
        /// </summary>
        private static List<Point3D[]> geometry_segments(Entity entity)
        {
            var segments = new List<Point3D[]>();
            IEnumerable<Point3D[]> lines = entity is MultiLinearPath multi ? multi.Paths.Select(p => p.Vertices)
                : entity is LinearPath || entity is Curve ? new[] { entity.Vertices } : new Point3D[0][];
            foreach (Point3D[] points in lines)
            {
                for (int i = 0; i + 1 < points.Length; i++)
                    segments.Add(new[] { points[i], points[i + 1] });
            }
            return segments;
        }

        private static double distance(Point3D a, Point3D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// The unit normal of the triangle a, b, c (right-handed); zero for a degenerate one.
        /// </summary>
        private static Vector3D triangle_normal(Point3D a, Point3D b, Point3D c)
        {
            var n = Vector3D.Cross(new Vector3D(b.X - a.X, b.Y - a.Y, b.Z - a.Z), new Vector3D(c.X - a.X, c.Y - a.Y, c.Z - a.Z));
            if (n.Length > 0)
                n.Normalize();
            return n;
        }

        /// <summary>
        /// Whether the point lies on the segment, within the tolerance.
        /// </summary>
        private static bool point_on_segment(Point3D p, Point3D a, Point3D b, double tol)
        {
            double abx = b.X - a.X, aby = b.Y - a.Y, abz = b.Z - a.Z;
            double len2 = abx * abx + aby * aby + abz * abz;
            double t = len2 > 0 ? ((p.X - a.X) * abx + (p.Y - a.Y) * aby + (p.Z - a.Z) * abz) / len2 : 0;
            t = Math.Max(0, Math.Min(1, t));
            return distance(p, new Point3D(a.X + t * abx, a.Y + t * aby, a.Z + t * abz)) <= tol;
        }

        /// <summary>
        /// Whether the point lies on the triangle: within the tolerance of its plane, and inside
        /// it or within the tolerance of its edges.
        /// </summary>
        internal static bool point_on_triangle(Point3D p, Point3D[] tri, double tol)
        {
            Point3D a = tri[0], b = tri[1], c = tri[2];
            Vector3D n = triangle_normal(a, b, c);
            if (n.Length == 0)
                return point_on_segment(p, a, b, tol) || point_on_segment(p, b, c, tol) || point_on_segment(p, c, a, tol);
            double d = (p.X - a.X) * n.X + (p.Y - a.Y) * n.Y + (p.Z - a.Z) * n.Z;
            if (Math.Abs(d) > tol)
                return false;
            var q = new Point3D(p.X - d * n.X, p.Y - d * n.Y, p.Z - d * n.Z);
            bool inside = true;
            foreach (var (u, v) in new[] { (a, b), (b, c), (c, a) })
            {
                Vector3D side = Vector3D.Cross(new Vector3D(v.X - u.X, v.Y - u.Y, v.Z - u.Z), new Vector3D(q.X - u.X, q.Y - u.Y, q.Z - u.Z));
                if (side.X * n.X + side.Y * n.Y + side.Z * n.Z < 0)
                    inside = false;
            }
            return inside || point_on_segment(q, a, b, tol) || point_on_segment(q, b, c, tol) || point_on_segment(q, c, a, tol);
        }

        #endregion

        /// <summary>
        /// The tag of the binary document that holds only a mesh's support, joint and discharge
        /// data: the mesh itself is then kept in the project file's tables (see MeshIO), and
        /// <see cref="toSerialObject"/> writes only what the meshers add after it.
        /// </summary>
        public const string SupportDataTag = "mesh_support";

        /// <summary>
        /// The project whose stages the mesh's staged data refers to.
        /// </summary>
        internal IStagedProject StagedProject => _staged_project;

        /// <summary>
        /// Writes the mesh to a project file's binary stream: the settings (element type, hybrid),
        /// the nodes (x, y, z), each element (node count, node indices, volume unique ID or "") and
        /// each surface face (node count, node indices, element count, element indices). In a
        /// support-data document (<see cref="SupportDataTag"/>) nothing is written.
        /// </summary>
        public virtual SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shDoc?.Tag == SupportDataTag)
                return shObject;

            shObject.Write((int)(_settings?.ElementType ?? MeshSettings.ElementShape.Tetrahedron));
            shObject.Write(_settings?.IsHybrid ?? false);

            shObject.Write(_nodes.Count);
            foreach (Point3D p in _nodes)
            {
                shObject.Write(p.X);
                shObject.Write(p.Y);
                shObject.Write(p.Z);
            }

            shObject.Write(_elements.Count);
            for (int e = 0; e < _elements.Count; e++)
            {
                shObject.Write(_elements[e].Count);
                foreach (int n in _elements[e])
                    shObject.Write(n);
                shObject.Write(GetGeometryNodeUID(e) ?? "");
            }

            shObject.Write(_faceNodeIDs_To_AdjElementIDs.Count);
            foreach (var face in _faceNodeIDs_To_AdjElementIDs)
            {
                shObject.Write(face.Key.Count);
                foreach (int n in face.Key)
                    shObject.Write(n);
                shObject.Write(face.Value.Count);
                foreach (int e in face.Value)
                    shObject.Write(e);
            }
            return shObject;
        }

        /// <summary>
        /// Reads the mesh from a project file's binary stream (the layout of
        /// <see cref="toSerialObject"/>); a support-data document holds no mesh.
        /// </summary>
        public virtual void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shDoc?.Tag == SupportDataTag)
                return;
            read_mesh(shObject.ReadInt32, shObject.ReadBoolean, shObject.ReadDouble, shObject.ReadString);
        }

        /// <summary>
        /// Reads the mesh from an old project file's binary stream, whose mesh has the layout of
        /// <see cref="toSerialObject"/>.
        /// </summary>
        public virtual void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            read_mesh(reader.ReadInt32, reader.ReadBoolean, reader.ReadDouble, reader.ReadString);
        }

        /// <summary>
        /// Reads the mesh in the layout of <see cref="toSerialObject"/>, replacing the mesh held.
        /// </summary>
        private void read_mesh(Func<int> readInt, Func<bool> readBool, Func<double> readDouble, Func<string> readString)
        {
            _settings = new MeshSettings(_settings ?? new MeshSettings())
            {
                ElementType = (MeshSettings.ElementShape)readInt(),
                IsHybrid = readBool(),
            };

            _nodes.Clear();
            _elements.Clear();
            _eID_to_uID.Clear();
            _faceNodeIDs_To_AdjElementIDs.Clear();
            reset_topology();

            int count = readInt();
            for (int n = 0; n < count; n++)
            {
                double x = readDouble(), y = readDouble(), z = readDouble();
                _nodes.Add(new Point3D(x, y, z));
            }

            count = readInt();
            for (int e = 0; e < count; e++)
            {
                int size = readInt();
                var element = new List<int>(size);
                for (int i = 0; i < size; i++)
                    element.Add(readInt());
                _elements.Add(element);
                string uid = readString();
                if (uid != "")
                    _eID_to_uID[e] = uid;
            }

            count = readInt();
            for (int f = 0; f < count; f++)
            {
                int size = readInt();
                var face = new List<int>(size);
                for (int i = 0; i < size; i++)
                    face.Add(readInt());
                size = readInt();
                var adjacent = new List<int>(size);
                for (int i = 0; i < size; i++)
                    adjacent.Add(readInt());
                _faceNodeIDs_To_AdjElementIDs[face] = adjacent;
            }
        }

        /// <summary>
        /// Reads the mesh from the data queried from a project file's database: its settings, nodes,
        /// elements with their volumes' unique IDs, and surface faces. The support data is the
        /// meshers' own.
        /// </summary>
        public virtual void from_query_settings(MeshDataStoreForLoading settings)
        {
            if (settings.mesh_settings != null)
                _settings = new MeshSettings(settings.mesh_settings);

            _nodes.Clear();
            _elements.Clear();
            _eID_to_uID.Clear();
            _faceNodeIDs_To_AdjElementIDs.Clear();
            reset_topology();

            _nodes.AddRange(settings.nodes);
            for (int e = 0; e < settings.elements.Count; e++)
            {
                _elements.Add(settings.elements[e].ToList());
                if (!string.IsNullOrEmpty(settings.element_volume_uids[e]))
                    _eID_to_uID[e] = settings.element_volume_uids[e];
            }
            for (int f = 0; f < settings.faces.Count; f++)
                _faceNodeIDs_To_AdjElementIDs[settings.faces[f].ToList()] = settings.face_elements[f].ToList();
        }
    }

    /// <summary>
    /// Compares the node lists of two faces by the nodes they hold, whatever their order.
    /// </summary>
    public class FaceNodeIDsComparer : IEqualityComparer<List<int>>
    {
        public bool Equals(List<int> a, List<int> b)
        {
            return ReferenceEquals(a, b) || a != null && b != null && a.Count == b.Count && a.OrderBy(n => n).SequenceEqual(b.OrderBy(n => n));
        }

        public int GetHashCode(List<int> face)
        {
            int hash = face.Count;
            foreach (int n in face)
                hash += unchecked(n * -1640531535) ^ (n >> 7);
            return hash;
        }
    }
}
