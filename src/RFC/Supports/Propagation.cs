using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;

namespace RFC
{
    /// <summary>
    /// An external volume with the primitives of boundary-condition wizards imprinted on its surface.
    /// It stands in for its seed (through the graph's imprint lookup) when boundary conditions are
    /// mapped; it is not itself used as model geometry.
    /// </summary>
    public class EmbeddedImprintNode : GeometryNode, IUnusableGeometryNode
    {
        /// <summary>
        /// The imprinted surface of the seed, with the seed triangle each of its triangles was cut from.
        /// </summary>
        public EmbeddedImprintNode(string uid, GeometryNode seed, Mesh imprinted, CAD3DGraph graph, IList<int> triangleToSeedTriangle, bool hideFromVisibilityTree)
            : base(uid, seed.Name, imprinted, imprinted, graph)
        {
            Seed = seed;
            Role = seed.Role;
            TriangleToSeedTriangle = triangleToSeedTriangle;
            hide_from_visibility_tree = hideFromVisibilityTree;
        }

        /// <summary>
        /// The geometry that was imprinted.
        /// </summary>
        public GeometryNode Seed { get; private set; }

        /// <summary>
        /// For each triangle of the imprinted surface, the seed triangle it lies on.
        /// </summary>
        public IList<int> TriangleToSeedTriangle { get; private set; }
    }

    /// <summary>
    /// A piece of geometry split from a model brought from RS2 (the 2D program).
    /// </summary>
    public class RS2SplittedNode : SplittedGeometryNode
    {
        public RS2SplittedNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, CAD3DGraph graph,
            bool requiresSubEntities, bool initializeLater, PropertyData appliedProperty, LabelModel label)
            : base(uid, name, origEnt, cleanEnt, parent, graph, requiresSubEntities, initializeLater, appliedProperty, label)
        {
        }
    }

    /// <summary>
    /// Imprints tool surfaces on a target surface: the target's triangles are split along the tools'
    /// intersections with it.
    /// </summary>
    public class BulkImprint
    {
        /// <summary>
        /// Splitting triangles along the tools is the CAD kernel's work: as a plain stand-in the
        /// imprinted surface keeps the target's triangles (a copy), each lying on itself, so the
        /// pieces the tools mark are the target's whole triangles.
        /// </summary>
        public BulkImprint(Mesh target, List<Mesh> tools)
        {
            output_mesh = (Mesh)target.Clone();
            output_mapping = Enumerable.Range(0, target.Triangles.Length).ToList();
        }

        /// <summary>
        /// The imprinted surface.
        /// </summary>
        public Mesh output_mesh { get; private set; }

        /// <summary>
        /// For each triangle of the imprinted surface, the target triangle it lies on.
        /// </summary>
        public IList<int> output_mapping { get; private set; }
    }

    /// <summary>
    /// Maps the pieces a boundary condition was applied to on original geometry onto the geometry
    /// that replaced it (an imprinted surface).
    /// </summary>
    public class MeshMapping
    {
        /// <summary>
        /// The faces of the imprinted geometry that cover the given faces of the original: those all
        /// of whose triangles were cut from the original's triangles of those faces. The mode and
        /// the search direction (of a wizard's load) do not change which faces cover them.
        /// </summary>
        public List<EntityPiece> MapFaces(GeometryNode original, List<EntityPiece> faces, EmbeddedImprintNode imprinted, bool bcMode, Vector3D searchDirection)
        {
            var mapped = new List<EntityPiece>();
            if (original?.Sub == null || imprinted?.Sub == null)
                return mapped;
            var wanted = new HashSet<int>(faces.Where(f => f.Node == original).Select(f => f.RefID));
            foreach (var face in imprinted.Sub.FaceTree.OrderBy(f => f.Key))
            {
                List<int> seeds = face.Value.Select(t => imprinted.TriangleToSeedTriangle[t]).ToList();
                if (seeds.Count == 0 || !original.Sub.FacesOfTriangles(seeds).All(wanted.Contains))
                    continue;
                mapped.Add(new EntityPiece(imprinted, EntityLevel.FACE, face.Key));
            }
            return mapped;
        }

        /// <summary>
        /// The edges of the mapped geometry that lie on the lines (every point of the edge on one
        /// of the lines' segments).
        /// </summary>
        public List<EntityPiece> MapEdge(GeometryNode original, MultiLinearPath lines, GeometryNode mapped)
        {
            var pieces = new List<EntityPiece>();
            if (lines == null || mapped?.Sub == null)
                return pieces;
            double tol = Geometer.getTolerance(mapped.Sub.Mesh.Input);
            var segments = lines.Paths.SelectMany(p => p.Vertices.Zip(p.Vertices.Skip(1), (a, b) => (a, b))).ToList();
            Entity edge;
            for (int i = 0; (edge = mapped.Sub.GetEntity(EntityLevel.EDGE, i)) != null; i++)
            {
                if (edge.Vertices.All(p => segments.Any(sg => DistanceToSegment(p, sg.a, sg.b) <= tol)))
                    pieces.Add(new EntityPiece(mapped, EntityLevel.EDGE, i));
            }
            return pieces;
        }

        /// <summary>
        /// The vertices of the mapped geometry at the points.
        /// </summary>
        public List<EntityPiece> MapVertex(GeometryNode original, FastPointCloud points, GeometryNode mapped)
        {
            var pieces = new List<EntityPiece>();
            if (points == null || mapped?.Sub == null)
                return pieces;
            Point3D[] vertices = mapped.Sub.Mesh.Input.Vertices;
            double tol = Geometer.getTolerance(mapped.Sub.Mesh.Input);
            foreach (Point3D p in points.Vertices)
            {
                int v = Array.FindIndex(vertices, q => q.DistanceTo(p) <= tol);
                if (v >= 0)
                    pieces.Add(new EntityPiece(mapped, EntityLevel.VERTEX, v));
            }
            return pieces;
        }

        private static double DistanceToSegment(Point3D p, Point3D a, Point3D b)
        {
            double abx = b.X - a.X, aby = b.Y - a.Y, abz = b.Z - a.Z;
            double len2 = abx * abx + aby * aby + abz * abz;
            double t = len2 > 0 ? Math.Max(0, Math.Min(1, ((p.X - a.X) * abx + (p.Y - a.Y) * aby + (p.Z - a.Z) * abz) / len2)) : 0;
            return p.DistanceTo(new Point3D(a.X + t * abx, a.Y + t * aby, a.Z + t * abz));
        }
    }

    /// <summary>
    /// The boundary faces of a set of geometry nodes, shared between them where they touch, found by
    /// the nodes' UIDs.
    /// </summary>
    public class GeometryBoundaryMap
    {
        private GeometryBoundaryMap(IReadOnlyDictionary<string, GeometryNode> uid2ign)
        {
            UID2IGN = uid2ign;
        }

        /// <summary>
        /// Each node of the map by its UID.
        /// </summary>
        public IReadOnlyDictionary<string, GeometryNode> UID2IGN { get; private set; }

        /// <summary>
        /// The map of the nodes' boundaries, or null when it cannot be built: for no nodes, or for a
        /// node without faces (no sub-entities).
        /// </summary>
        public static GeometryBoundaryMap Create(HashSet<GeometryNode> nodes)
        {
            if (nodes == null || nodes.Count == 0 || nodes.Any(n => n?.Sub == null))
                return null;
            return new GeometryBoundaryMap(nodes.ToDictionary(n => n.UID, n => n));
        }
    }

    /// <summary>
    /// A geometry operation that records, for each face of its results, the face of its inputs it
    /// came from (face ids as (node UID, face index) pairs).
    /// </summary>
    public abstract class FidMappedOperationNode : OperationNode
    {
        protected FidMappedOperationNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph)
        {
        }

        /// <summary>
        /// For each face of the results, (result UID, face index), the faces of the inputs it came
        /// from, (input UID, face index); filled by perform.
        /// </summary>
        public KeyedHashset<(string, int), (string, int)> FaceOrigins { get; } = new KeyedHashset<(string, int), (string, int)>();
    }

    /// <summary>
    /// Follows face ids through chains of <see cref="FidMappedOperationNode"/>s.
    /// </summary>
    public static class FidMappedOperationNodeExtension
    {
        /// <summary>
        /// Joins the operations' face maps into one; false when they cannot be joined.
        /// </summary>
        public static bool ConcatFid2Uidx(this IEnumerable<FidMappedOperationNode> nodes, ref KeyedHashset<(string, int), (string, int)> fid2uidx)
        {
            // Each input face with the result faces that came from it; an operation that recorded
            // nothing (not performed) breaks the chain.
            fid2uidx = fid2uidx ?? new KeyedHashset<(string, int), (string, int)>();
            foreach (FidMappedOperationNode node in nodes)
            {
                if (node.FaceOrigins.Count == 0)
                    return false;
                foreach (var result in node.FaceOrigins)
                    foreach ((string, int) origin in result.Value)
                        fid2uidx.Add(origin, result.Key);
            }
            return true;
        }

        /// <summary>
        /// Maps the faces of the start node through the face map to the faces of the end nodes (those
        /// the test accepts); false when the chain does not resolve.
        /// </summary>
        public static bool MapFidsToEndNode(GeometryNode start, Dictionary<string, GeometryNode> uid2IGN, KeyedHashset<(string, int), (string, int)> fid2uidx,
            Func<CAD3DNode, bool> isEndNode, ref KeyedHashset<(string, int), (string, int)> uidx2uidPair)
        {
            // Each face of the start follows the map from face to face until it reaches faces of
            // end nodes (found among the map's nodes, else in the graph); a face that leads nowhere
            // maps to nothing.
            uidx2uidPair = uidx2uidPair ?? new KeyedHashset<(string, int), (string, int)>();
            bool resolved = false;
            foreach (EntityPiece face in start.Sub?.GetFaceEntityPieces() ?? new List<EntityPiece>())
            {
                var from = (start.UID, face.RefID);
                var seen = new HashSet<(string, int)> { from };
                var pending = new Queue<(string, int)>();
                pending.Enqueue(from);
                while (pending.Count > 0)
                {
                    if (!fid2uidx.TryGetValue(pending.Dequeue(), out HashSet<(string, int)> next))
                        continue;
                    foreach ((string, int) to in next.Where(seen.Add))
                    {
                        CAD3DNode node = uid2IGN.TryGetValue(to.Item1, out GeometryNode g) ? g : start.GeomGraph?.getNodeFromID(to.Item1);
                        if (node != null && isEndNode(node))
                        {
                            uidx2uidPair.Add(from, to);
                            resolved = true;
                        }
                        else
                            pending.Enqueue(to);
                    }
                }
            }
            return resolved;
        }
    }

    /// <summary>
    /// Helpers for sets.
    /// </summary>
    public static class SetExtensions
    {
        /// <summary>
        /// Adds every item to the set.
        /// </summary>
        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            set.UnionWith(items);
        }
    }

    /// <summary>
    /// Geometric helpers of the framework.
    /// </summary>
    public static partial class Aux
    {
        /// <summary>
        /// The point of the smaller coordinates of the two, axis by axis.
        /// </summary>
        public static Point3D GetMinComponents(Point3D a, Point3D b)
        {
            return new Point3D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        }

        /// <summary>
        /// The point of the larger coordinates of the two, axis by axis.
        /// </summary>
        public static Point3D GetMaxComponents(Point3D a, Point3D b)
        {
            return new Point3D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        }

        /// <summary>
        /// The transformation that places a profile drawn in the XY plane on a path: the profile's
        /// reference point goes to the point on the path, the path's tangent becomes the profile's
        /// normal (Z), the profile's Y axis points as far up as it can and its X axis lies
        /// horizontal (mirrored for a left-handed path).
        /// </summary>
        public static Transformation From2DTo3D(Point3D reference, Point3D onPath, Vector3D tangent, bool leftHand)
        {
            var z = new Vector3D(tangent.X, tangent.Y, tangent.Z);
            z.Normalize();
            Vector3D x = Vector3D.Cross(new Vector3D(0, 0, 1), z);
            if (x.Length < 1e-12)
                x = new Vector3D(1, 0, 0);
            x.Normalize();
            Vector3D y = Vector3D.Cross(z, x);
            y.Normalize();
            if (leftHand)
                x = new Vector3D(-x.X, -x.Y, -x.Z);
            var m = new double[4, 4]
            {
                { x.X, y.X, z.X, 0 },
                { x.Y, y.Y, z.Y, 0 },
                { x.Z, y.Z, z.Z, 0 },
                { 0, 0, 0, 1 },
            };
            for (int r = 0; r < 3; r++)
            {
                double origin = r == 0 ? onPath.X : r == 1 ? onPath.Y : onPath.Z;
                m[r, 3] = origin - (m[r, 0] * reference.X + m[r, 1] * reference.Y + m[r, 2] * reference.Z);
            }
            return new Transformation(m);
        }
    }
}
