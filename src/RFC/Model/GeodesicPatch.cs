using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;

namespace RFC
{
    /// <summary>
    /// A triangulated surface with its faces (face number to triangle numbers), on which a polyline
    /// is projected along geodesic paths (a surface query line).
    /// </summary>
    public class GeodesicPatch
    {
        public GeodesicPatch(Mesh mesh, KeyedHashset<int, int> faceTree)
        {
            Mesh = mesh;
            FaceTree = faceTree;
        }

        /// <summary>
        /// The surface's triangles.
        /// </summary>
        public Mesh Mesh { get; private set; }

        /// <summary>
        /// The surface's faces: each face number with its triangle numbers (null when the surface
        /// is not divided into faces).
        /// </summary>
        public KeyedHashset<int, int> FaceTree { get; private set; }

        /// <summary>
        /// Whether triangles of no area are dropped before the paths are traced.
        /// </summary>
        public bool RemoveDegenerateTriangles { get; set; }

        /// <summary>
        /// Whether vertices no triangle uses are dropped before the paths are traced.
        /// </summary>
        public bool RemoveUnusedVertices { get; set; }

        /// <summary>
        /// Projects the polyline onto the surface along geodesic paths: the path's triangles, its
        /// marked vertices, and the projected polyline (null when the projection fails). Each
        /// segment is followed in steps of half the surface's mean edge length, each step's point
        /// taken to the nearest point of the surface, so the path keeps to the surface between
        /// the projected vertices. The marked vertices link each polyline vertex (by index) to its
        /// point in the projected polyline; the path's triangles are those its points lie on.
        /// </summary>
        public void GeodesicPath(LinearPath polyline, out Mesh lineData, out KeyedHashset<int, int> markedVertices, out LinearPath projected)
        {
            lineData = null;
            markedVertices = new KeyedHashset<int, int>();
            projected = null;
            if (Mesh?.Triangles == null || polyline?.Vertices == null || polyline.Vertices.Length == 0)
                return;
            Point3D[] vertices = Mesh.Vertices;
            List<IndexTriangle> triangles = Mesh.Triangles.Where(t => !RemoveDegenerateTriangles ||
                Vector3D.Cross(new Vector3D(vertices[t.V1], vertices[t.V2]), new Vector3D(vertices[t.V1], vertices[t.V3])).Length > 0).ToList();
            if (triangles.Count == 0)
                return;
            double step = triangles.Average(t => Point3D.Distance(vertices[t.V1], vertices[t.V2]) + Point3D.Distance(vertices[t.V2], vertices[t.V3])
                + Point3D.Distance(vertices[t.V3], vertices[t.V1])) / 6;
            var path = new List<Point3D>();
            var onTriangles = new List<int>();
            void Add(Point3D p)
            {
                int best = -1;
                Point3D nearest = null;
                for (int i = 0; i < triangles.Count; i++)
                {
                    Point3D q = ClosestPointOnTriangle(p, vertices[triangles[i].V1], vertices[triangles[i].V2], vertices[triangles[i].V3]);
                    if (nearest == null || Point3D.DistanceSquared(q, p) < Point3D.DistanceSquared(nearest, p))
                    {
                        nearest = q;
                        best = i;
                    }
                }
                if (path.Count == 0 || path[path.Count - 1] != nearest)
                    path.Add(nearest);
                if (!onTriangles.Contains(best))
                    onTriangles.Add(best);
            }
            Point3D[] input = polyline.Vertices;
            for (int i = 0; i < input.Length; i++)
            {
                if (i > 0)
                {
                    int steps = step > 0 ? (int)Math.Ceiling(Point3D.Distance(input[i - 1], input[i]) / step) : 1;
                    for (int k = 1; k < steps; k++)
                    {
                        double s = (double)k / steps;
                        Add(new Point3D(input[i - 1].X + s * (input[i].X - input[i - 1].X), input[i - 1].Y + s * (input[i].Y - input[i - 1].Y),
                            input[i - 1].Z + s * (input[i].Z - input[i - 1].Z)));
                    }
                }
                Add(input[i]);
                markedVertices.Add(i, path.Count - 1);
            }
            var used = new Dictionary<int, int>();
            var lineVertices = new List<Point3D>();
            var lineTriangles = new List<IndexTriangle>();
            int Index(int v)
            {
                if (!used.TryGetValue(v, out int n))
                {
                    used[v] = n = lineVertices.Count;
                    lineVertices.Add(vertices[v]);
                }
                return n;
            }
            foreach (int t in onTriangles)
                lineTriangles.Add(new IndexTriangle(Index(triangles[t].V1), Index(triangles[t].V2), Index(triangles[t].V3)));
            lineData = new Mesh(lineVertices, lineTriangles);
            projected = new LinearPath(path);
        }

        /// <summary>
        /// The point of the triangle a, b, c nearest p.
        /// </summary>
        public static Point3D ClosestPointOnTriangle(Point3D p, Point3D a, Point3D b, Point3D c)
        {
            var ab = new Vector3D(a, b);
            var ac = new Vector3D(a, c);
            var ap = new Vector3D(a, p);
            double d1 = Vector3D.Dot(ab, ap), d2 = Vector3D.Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0)
                return a;
            var bp = new Vector3D(b, p);
            double d3 = Vector3D.Dot(ab, bp), d4 = Vector3D.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3)
                return b;
            double vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0)
                return a - (-d1 / (d1 - d3)) * ab;
            var cp = new Vector3D(c, p);
            double d5 = Vector3D.Dot(ab, cp), d6 = Vector3D.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6)
                return c;
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0)
                return a - (-d2 / (d2 - d6)) * ac;
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0)
                return b - (-(d4 - d3) / ((d4 - d3) + (d5 - d6))) * new Vector3D(b, c);
            double denom = 1 / (va + vb + vc);
            return a - (-1 * (ab * (vb * denom) + ac * (vc * denom)));
        }
    }
}
