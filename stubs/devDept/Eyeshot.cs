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

        /// <summary>The corners of the entity's axis-aligned bounding box.</summary>
        public abstract Point3D BoxMin { get; }
        public abstract Point3D BoxMax { get; }

        /// <summary>Data the program attaches to the entity (the node it belongs to).</summary>
        public object EntityData { get; set; }

        /// <summary>
        /// Brings the bounding box up to date. Here the box is computed from the vertices whenever it
        /// is read, so it is always up to date.
        /// </summary>
        public void UpdateBoundingBox()
        {
        }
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

        /// <summary>How the mesh is shaded.</summary>
        public enum natureType
        {
            Smooth,
        }

        /// <summary>A mesh with room for the given numbers of vertices and triangles.</summary>
        public Mesh(int vertexCount, int triangleCount, natureType nature)
        {
            Vertices = new Point3D[vertexCount];
            Triangles = new IndexTriangle[triangleCount];
        }

        /// <summary>Moves the mesh by the vector.</summary>
        public void Translate(Vector3D v)
        {
            foreach (Point3D p in Vertices.Distinct(ReferenceEqualityComparer.Instance).Cast<Point3D>())
            {
                p.X += v.X; p.Y += v.Y; p.Z += v.Z;
            }
        }

        /// <summary>Whether the mesh has triangles and every triangle indexes one of its vertices.</summary>
        public bool IsValid()
        {
            return Vertices != null && Triangles != null && Triangles.Length > 0 && Vertices.All(v => v != null)
                && Triangles.All(t => t != null && t.ToArray().All(i => i >= 0 && i < Vertices.Length));
        }

        public override Point3D BoxMin => new Point3D(Vertices.Min(v => v.X), Vertices.Min(v => v.Y), Vertices.Min(v => v.Z));

        public override Point3D BoxMax => new Point3D(Vertices.Max(v => v.X), Vertices.Max(v => v.Y), Vertices.Max(v => v.Z));

        public override object Clone()
        {
            return new Mesh(Vertices.Select(v => (Point3D)v.Clone()).ToList(),
                Triangles.Select(t => new IndexTriangle(t.V1, t.V2, t.V3)).ToList());
        }
    }

    /// <summary>A closed solid, held as its boundary triangles.</summary>
    public class Solid : Entity
    {
        public Solid(Mesh boundary)
        {
            Boundary = boundary;
        }

        public Mesh Boundary { get; private set; }

        public override Point3D BoxMin => Boundary.BoxMin;

        public override Point3D BoxMax => Boundary.BoxMax;

        public override object Clone() => new Solid((Mesh)Boundary.Clone());

        /// <summary>The solid's boundary as a triangle mesh.</summary>
        public Mesh ConvertToMesh(bool weld) => Boundary;

        /// <summary>Whether the point lies inside the solid.</summary>
        public bool IsPointInside(Point3D p) => Boundary.IsPointInside(p);
    }

    /// <summary>A polyline through its vertices.</summary>
    public class LinearPath : Entity
    {
        public LinearPath(IList<Point3D> vertices)
        {
            Vertices = vertices.ToArray();
        }

        public Point3D[] Vertices { get; set; }

        public override Point3D BoxMin => new Point3D(Vertices.Min(v => v.X), Vertices.Min(v => v.Y), Vertices.Min(v => v.Z));

        public override Point3D BoxMax => new Point3D(Vertices.Max(v => v.X), Vertices.Max(v => v.Y), Vertices.Max(v => v.Z));

        public override object Clone() => new LinearPath(Vertices.Select(v => (Point3D)v.Clone()).ToList());
    }

    /// <summary>A single point.</summary>
    public class Point : Entity
    {
        public Point(Point3D position)
        {
            Position = position;
        }

        public Point3D Position { get; set; }

        public override Point3D BoxMin => Position;

        public override Point3D BoxMax => Position;

        public override object Clone() => new Point((Point3D)Position.Clone());
    }
}
