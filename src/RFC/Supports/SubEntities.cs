using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;

namespace RFC
{
    /// <summary>
    /// The triangulated geometry that a node's sub-entities are made of.
    /// </summary>
    public class SubEntityMesh
    {
        public SubEntityMesh(Mesh input)
        {
            Input = input;
        }

        /// <summary>
        /// The triangulated surface of the geometry.
        /// </summary>
        public Mesh Input { get; private set; }

        /// <summary>
        /// The surface's triangles, in order.
        /// </summary>
        public IList<IndexTriangle> Ts => Input.Triangles;
    }

    /// <summary>
    /// The faces and edges of a geometry node. Each face is a set of the triangles of the node's
    /// surface; the edges are the lines where two faces meet (or where a face ends), numbered in
    /// the order of the face pairs they separate.
    /// </summary>
    public class SubEntityList
    {
        private List<Edge> _edges;

        /// <summary>
        /// The sub-entities of the owner, whose faces are given as face id → triangle indices of the
        /// mesh (the owner's clean entity when no mesh is given); with no faces given, the faces are
        /// the mesh's planar facets. The edges are worked out at once, or on first use when
        /// <paramref name="initializeLater"/> is set.
        /// </summary>
        public SubEntityList(CAD3DNode owner, bool initializeLater, KeyedHashset<int, int> faceTriangles, devDept.Eyeshot.Entities.Mesh mesh = null)
        {
            Owner = owner;
            Mesh = new SubEntityMesh(mesh ?? Geometer.ConvertToMesh((owner as GeometryNode)?.CleanEntity));
            FaceTree = faceTriangles ?? PlanarFacets(Mesh.Input);
            MTtoFace = new MtoN<int, int>();
            foreach (var face in FaceTree)
                foreach (int triangle in face.Value)
                    MTtoFace.Add(triangle, face.Key);
            if (!initializeLater)
                FindEdges();
        }

        /// <summary>
        /// The node the sub-entities belong to.
        /// </summary>
        public CAD3DNode Owner { get; private set; }

        /// <summary>
        /// The triangulated surface the faces are made of.
        /// </summary>
        public SubEntityMesh Mesh { get; private set; }

        /// <summary>
        /// Each face's triangles.
        /// </summary>
        public KeyedHashset<int, int> FaceTree { get; private set; }

        /// <summary>
        /// The face of each mesh triangle; its reverse gives each face's triangles.
        /// </summary>
        public MtoN<int, int> MTtoFace { get; private set; }

        /// <summary>
        /// A piece for every face, in the order of the face ids.
        /// </summary>
        public List<EntityPiece> GetFaceEntityPieces()
        {
            return GetFaceEntityPieces(FaceTree.Keys.ToList());
        }

        /// <summary>
        /// A piece for each of the given faces that exists.
        /// </summary>
        public List<EntityPiece> GetFaceEntityPieces(List<int> faceIds)
        {
            return faceIds.Where(FaceTree.ContainsKey).OrderBy(id => id).Select(id => new EntityPiece(Owner as GeometryNode, EntityLevel.FACE, id)).ToList();
        }

        /// <summary>
        /// A piece for every edge that bounds the face.
        /// </summary>
        public List<EntityPiece> GetEdgesOnFace(EntityPiece face)
        {
            FindEdges();
            var pieces = new List<EntityPiece>();
            for (int i = 0; i < _edges.Count; i++)
            {
                if (_edges[i].FaceA == face.RefID || _edges[i].FaceB == face.RefID)
                    pieces.Add(new EntityPiece(Owner as GeometryNode, EntityLevel.EDGE, i));
            }
            return pieces;
        }

        /// <summary>
        /// The face of each of the given triangles (-1 for a triangle of no face), in the same order.
        /// </summary>
        public IList<int> FacesOfTriangles(List<int> triangleIds)
        {
            var faceOf = new Dictionary<int, int>();
            foreach (var face in FaceTree)
                foreach (int triangle in face.Value)
                    if (!faceOf.ContainsKey(triangle))
                        faceOf[triangle] = face.Key;
            return triangleIds.Select(t => faceOf.TryGetValue(t, out int f) ? f : -1).ToList();
        }

        /// <summary>
        /// The geometry of a sub-entity: a face's triangles as a mesh, an edge as a polyline, a vertex (of the
        /// triangulated surface) as a point;
        /// null for an id that does not exist.
        /// </summary>
        public Entity GetEntity(EntityLevel level, int refID)
        {
            Mesh input = Mesh.Input;
            if (level == EntityLevel.FACE && FaceTree.TryGetValue(refID, out HashSet<int> triangles))
            {
                var index = new Dictionary<int, int>();
                var vertices = new List<Point3D>();
                var faceTriangles = new List<IndexTriangle>();
                int Map(int v)
                {
                    if (!index.TryGetValue(v, out int i))
                    {
                        index[v] = i = vertices.Count;
                        vertices.Add(input.Vertices[v]);
                    }
                    return i;
                }
                foreach (int t in triangles.OrderBy(t => t))
                {
                    IndexTriangle tr = input.Triangles[t];
                    faceTriangles.Add(new IndexTriangle(Map(tr.V1), Map(tr.V2), Map(tr.V3)));
                }
                return new Mesh(vertices, faceTriangles);
            }
            if (level == EntityLevel.EDGE)
            {
                FindEdges();
                if (refID >= 0 && refID < _edges.Count)
                    return new LinearPath(_edges[refID].Path.Select(v => input.Vertices[v]).ToList());
            }
            if (level == EntityLevel.VERTEX && input != null && refID >= 0 && refID < input.Vertices.Length)
                return new Point(input.Vertices[refID]);
            return null;
        }

        /// <summary>
        /// The planar facets of a triangulated surface: the triangles joined across shared sides to
        /// neighbours in the same plane, numbered in the order of their first triangles.
        /// </summary>
        private static KeyedHashset<int, int> PlanarFacets(Mesh mesh)
        {
            var facets = new KeyedHashset<int, int>();
            if (mesh == null)
                return facets;
            int n = mesh.Triangles.Length;
            var normals = new Vector3D[n];
            var offsets = new double[n];
            var bySide = new Dictionary<(int, int), List<int>>();
            for (int t = 0; t < n; t++)
            {
                IndexTriangle tr = mesh.Triangles[t];
                Point3D a = mesh.Vertices[tr.V1], b = mesh.Vertices[tr.V2], c = mesh.Vertices[tr.V3];
                Vector3D normal = Vector3D.Cross(new Vector3D(b.X - a.X, b.Y - a.Y, b.Z - a.Z), new Vector3D(c.X - a.X, c.Y - a.Y, c.Z - a.Z));
                if (normal.Length > 0)
                    normal.Normalize();
                normals[t] = normal;
                offsets[t] = normal.X * a.X + normal.Y * a.Y + normal.Z * a.Z;
                foreach (var (u, v) in new[] { (tr.V1, tr.V2), (tr.V2, tr.V3), (tr.V3, tr.V1) })
                {
                    var key = u < v ? (u, v) : (v, u);
                    if (!bySide.TryGetValue(key, out List<int> list))
                        bySide[key] = list = new List<int>();
                    list.Add(t);
                }
            }
            double tol = Geometer.getTolerance(mesh);
            bool SamePlane(int s, int t) => normals[s].X * normals[t].X + normals[s].Y * normals[t].Y + normals[s].Z * normals[t].Z > 1 - 1e-9
                && Math.Abs(offsets[s] - offsets[t]) <= tol;
            var facetOf = Enumerable.Repeat(-1, n).ToArray();
            for (int t = 0; t < n; t++)
            {
                if (facetOf[t] >= 0)
                    continue;
                int id = facets.Count;
                var members = new HashSet<int> { t };
                facetOf[t] = id;
                var stack = new Stack<int>(members);
                while (stack.Count > 0)
                {
                    IndexTriangle tr = mesh.Triangles[stack.Pop()];
                    foreach (var (u, v) in new[] { (tr.V1, tr.V2), (tr.V2, tr.V3), (tr.V3, tr.V1) })
                    {
                        foreach (int other in bySide[u < v ? (u, v) : (v, u)])
                        {
                            if (facetOf[other] < 0 && SamePlane(t, other))
                            {
                                facetOf[other] = id;
                                members.Add(other);
                                stack.Push(other);
                            }
                        }
                    }
                }
                facets[id] = members;
            }
            return facets;
        }

        /// <summary>
        /// Finds the edges once: the triangle sides whose two triangles lie on different faces (or
        /// that have one triangle), grouped by the faces on either side and chained into lines.
        /// </summary>
        private void FindEdges()
        {
            if (_edges != null)
                return;
            _edges = new List<Edge>();
            if (Mesh.Input == null)
                return;
            var faceOf = new Dictionary<int, int>();
            foreach (var face in FaceTree)
                foreach (int triangle in face.Value)
                    faceOf[triangle] = face.Key;

            var sides = new Dictionary<(int, int), List<int>>();
            for (int t = 0; t < Mesh.Input.Triangles.Length; t++)
            {
                if (!faceOf.ContainsKey(t))
                    continue;
                IndexTriangle tr = Mesh.Input.Triangles[t];
                foreach (var (a, b) in new[] { (tr.V1, tr.V2), (tr.V2, tr.V3), (tr.V3, tr.V1) })
                {
                    var key = a < b ? (a, b) : (b, a);
                    if (!sides.TryGetValue(key, out List<int> list))
                        sides[key] = list = new List<int>();
                    list.Add(faceOf[t]);
                }
            }

            var groups = new SortedDictionary<(int, int), List<(int, int)>>();
            foreach (var side in sides)
            {
                var faces = side.Value.Distinct().OrderBy(f => f).ToList();
                if (side.Value.Count == 2 && faces.Count == 1)
                    continue;
                var pair = faces.Count == 1 ? (-1, faces[0]) : (faces[0], faces[1]);
                if (!groups.TryGetValue(pair, out var segments))
                    groups[pair] = segments = new List<(int, int)>();
                segments.Add(side.Key);
            }
            foreach (var group in groups)
                foreach (List<int> path in Chain(group.Value))
                    _edges.Add(new Edge { FaceA = group.Key.Item1, FaceB = group.Key.Item2, Path = path });
        }

        /// <summary>
        /// Joins segments into lines, starting at line ends where there are any.
        /// </summary>
        private static List<List<int>> Chain(List<(int, int)> segments)
        {
            var at = new Dictionary<int, List<int>>();
            for (int i = 0; i < segments.Count; i++)
            {
                foreach (int v in new[] { segments[i].Item1, segments[i].Item2 })
                {
                    if (!at.TryGetValue(v, out List<int> list))
                        at[v] = list = new List<int>();
                    list.Add(i);
                }
            }
            var used = new bool[segments.Count];
            var paths = new List<List<int>>();
            var starts = at.Where(kv => kv.Value.Count % 2 == 1).Select(kv => kv.Key).Concat(at.Keys).ToList();
            foreach (int start in starts)
            {
                while (at[start].Any(s => !used[s]))
                {
                    var path = new List<int> { start };
                    int current = start;
                    int next;
                    while ((next = at[current].FirstOrDefault(s => !used[s], -1)) >= 0)
                    {
                        used[next] = true;
                        current = segments[next].Item1 == current ? segments[next].Item2 : segments[next].Item1;
                        path.Add(current);
                    }
                    paths.Add(path);
                }
            }
            return paths;
        }

        private class Edge
        {
            public int FaceA, FaceB;
            public List<int> Path;
        }
    }
}
