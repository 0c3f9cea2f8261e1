using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// The skin (boundary triangles) of a volume and the settings of its partitioning.
    /// </summary>
    public class VolumeSkin
    {
        /// <summary>
        /// How volume skins are partitioned into pieces.
        /// </summary>
        public class PartitionSettings
        {
            /// <summary>
            /// The quality of the partition: coarser is faster.
            /// </summary>
            public enum Quality
            {
                Fast,
                Good,
                Best,
            }
        }
    }

    /// <summary>
    /// A tetrahedron given by its four corners.
    /// </summary>
    public class tetrahedron
    {
        private readonly Point3D[] _corners;

        public tetrahedron(Point3D p0, Point3D p1, Point3D p2, Point3D p3)
        {
            _corners = new[] { p0, p1, p2, p3 };
        }

        /// <summary>
        /// The tetrahedron's boundary: a closed mesh of its four faces, facing out.
        /// </summary>
        public object getMesh()
        {
            Point3D a = _corners[0], b = _corners[1], c = _corners[2], d = _corners[3];
            double volume6 = (b.X - a.X) * ((c.Y - a.Y) * (d.Z - a.Z) - (c.Z - a.Z) * (d.Y - a.Y))
                - (b.Y - a.Y) * ((c.X - a.X) * (d.Z - a.Z) - (c.Z - a.Z) * (d.X - a.X))
                + (b.Z - a.Z) * ((c.X - a.X) * (d.Y - a.Y) - (c.Y - a.Y) * (d.X - a.X));
            // With a positive volume the faces below turn outwards; otherwise two corners swap.
            int[][] faces = volume6 >= 0
                ? new[] { new[] { 1, 2, 3 }, new[] { 0, 2, 1 }, new[] { 0, 1, 3 }, new[] { 0, 3, 2 } }
                : new[] { new[] { 1, 3, 2 }, new[] { 0, 1, 2 }, new[] { 0, 3, 1 }, new[] { 0, 2, 3 } };
            var triangles = new List<IndexTriangle>();
            foreach (int[] f in faces)
                triangles.Add(new IndexTriangle(f[0], f[1], f[2]));
            return new Mesh(new List<Point3D>(_corners), triangles);
        }
    }
}
