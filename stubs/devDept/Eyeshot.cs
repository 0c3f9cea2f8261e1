// Stand-in for devDept.Eyeshot, the entities of the Eyeshot CAD library (Windows-only, not served by
// any registry). Entities keep plain geometry data; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot
{
}

namespace devDept.Eyeshot.Translators
{
}

namespace devDept.Eyeshot.Entities
{
    /// <summary>A drawable CAD entity.</summary>
    public abstract class Entity : ICloneable
    {
        public abstract object Clone();
    }

    /// <summary>A triangulated surface: vertices and the triangles that index them.</summary>
    public class Mesh : Entity
    {
        public Point3D[] Vertices { get; set; }
        public IndexTriangle[] Triangles { get; set; }

        public Mesh(IList<Point3D> vertices, IList<IndexTriangle> triangles)
        {
            Vertices = vertices.ToArray();
            Triangles = triangles.ToArray();
        }

        public override object Clone()
        {
            return new Mesh(Vertices.Select(v => (Point3D)v.Clone()).ToList(),
                Triangles.Select(t => new IndexTriangle(t.V1, t.V2, t.V3)).ToList());
        }
    }
}
