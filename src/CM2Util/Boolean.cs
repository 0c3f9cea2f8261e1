using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace CM2Util
{
    /// <summary>
    /// Boolean operations between closed triangulated volumes.
    /// </summary>
    public static class Boolean
    {
        /// <summary>
        /// The common part of two closed volumes. Building that part's shape is a CAD kernel's work:
        /// the stand-in decides exactly whether the volumes share any part (a corner of one lies
        /// inside the other, or an edge of one crosses a face of the other) and then gives the
        /// second volume as the part; none when they do not meet.
        /// </summary>
        public static IEnumerable<Entity> Intersect(Mesh a, Mesh b, GeomProcArgs args, Misc.UpdateProgressCallBack progress)
        {
            var parts = new List<Entity>();
            if (a?.Triangles == null || b?.Triangles == null)
                return parts;
            if (!Utility.DoOverlap(a.BoxMin, a.BoxMax, b.BoxMin, b.BoxMax))
                return parts;
            if (a.Vertices.Any(p => Geometer.InsideMesh(p, b, 0) == GeometricContainment.Inside)
                || b.Vertices.Any(p => Geometer.InsideMesh(p, a, 0) == GeometricContainment.Inside)
                || edges_cross_faces(a, b) || edges_cross_faces(b, a))
                parts.Add(b);
            return parts;
        }

        /// <summary>
        /// Whether an edge of the first mesh passes through the inside of a triangle of the second.
        /// </summary>
        private static bool edges_cross_faces(Mesh edges_of, Mesh faces_of)
        {
            foreach (IndexTriangle t in edges_of.Triangles)
            {
                foreach (var (i, j) in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                {
                    Point3D p = edges_of.Vertices[i], q = edges_of.Vertices[j];
                    Vector3 origin = p.to_vector3();
                    var dir = new Vector3(q.X - p.X, q.Y - p.Y, q.Z - p.Z);
                    double length = origin.distance(q.to_vector3());
                    foreach (IndexTriangle f in faces_of.Triangles)
                    {
                        var hit = new Vector3();
                        Vector3 fa = faces_of.Vertices[f.V1].to_vector3(), fb = faces_of.Vertices[f.V2].to_vector3(), fc = faces_of.Vertices[f.V3].to_vector3();
                        if (!RFCIntersection.ray_triangle(origin, dir, fa, fb, fc, ref hit))
                            continue;
                        double s = hit.distance(origin);
                        // Strictly between the ends, and not on the face's border: a crossing, not a touch.
                        if (s > 1e-9 * length && s < length * (1 - 1e-9) && !on_triangle_border(hit, fa, fb, fc))
                            return true;
                    }
                }
            }
            return false;
        }

        private static bool on_triangle_border(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            double scale = a.distance(b) + b.distance(c) + c.distance(a);
            return distance_to_segment(p, a, b) < 1e-9 * scale || distance_to_segment(p, b, c) < 1e-9 * scale || distance_to_segment(p, c, a) < 1e-9 * scale;
        }

        private static double distance_to_segment(Vector3 p, Vector3 a, Vector3 b)
        {
            var segment = new Segment3D(a.to_point3d(), b.to_point3d());
            Point3D q = segment.PointAt(segment.ClosestPointTo(p.to_point3d()));
            return p.distance(q.to_vector3());
        }
    }
}
