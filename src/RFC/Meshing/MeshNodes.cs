using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// A region of the model, drawn by the user, in which the mesh is made finer; it is no
    /// volume of the model.
    /// </summary>
    public partial class MeshRefinementNode : GeometryNode, IMeshRefinement, IUnusableGeometryNode
    {
        public MeshRefinementNode(string uid, string name, Entity cleanEnt, MeshRefinementSettings settings, CAD3DGraph graph)
            : base(uid, name, cleanEnt, cleanEnt, graph)
        {
            Settings = settings;
        }

        public MeshRefinementSettings Settings { get; set; }

        /// <summary>
        /// Whether the current mesh was made with this refinement.
        /// </summary>
        public bool IsUsed { get; set; }
    }

    /// <summary>
    /// The quality of each element of a mesh, under the mesh's quality operation.
    /// </summary>
    public partial class MeshQualityGeometryNode : DerivedGeometryNode
    {
        /// <summary>
        /// Computes the quality of the elements of the mesh the operation is applied to.
        /// </summary>
        public MeshQualityGeometryNode(string name, OperationNode parent, CAD3DGraph graph)
            : base(Guid.NewGuid().ToString(), name, null, null, parent, graph, false, false, null, null)
        {
            SetOnlyApplicableRole();
            RS3.MeshGeometryNode meshNode = parent?.Parents.OfType<RS3.MeshGeometryNode>().FirstOrDefault();
            if (meshNode?.Msh == null)
                throw new InvalidOperationException("There is no mesh to measure.");
            measure(meshNode);
        }

        /// <summary>
        /// The node as a project file gives it, read before its mesh: the elements are measured
        /// as soon as the mesh node under the operation has its mesh.
        /// </summary>
        internal MeshQualityGeometryNode(string uid, string name, OperationNode parent, CAD3DGraph graph)
            : base(uid, name, null, null, parent, graph, false, false, null, null)
        {
            RS3.MeshGeometryNode meshNode = parent?.Parents.OfType<RS3.MeshGeometryNode>().FirstOrDefault();
            if (meshNode?.Msh != null)
            {
                measure(meshNode);
            }
            else if (meshNode != null)
            {
                System.ComponentModel.PropertyChangedEventHandler handler = null;
                handler = (sender, args) =>
                {
                    if (args.PropertyName == "CleanEntity" && meshNode.Msh != null)
                    {
                        meshNode.PropertyChanged -= handler;
                        measure(meshNode);
                    }
                };
                meshNode.PropertyChanged += handler;
            }
        }

        private void measure(RS3.MeshGeometryNode meshNode)
        {
            Msh = meshNode.Msh;
            setCleanEntity(meshNode.Skin, false, false);
            Metric = new MeshQualityMetric(Name, Msh.Elements.Select(e => MeshQualityMetric.RadiusRatio(Msh.Nodes[e[0]], Msh.Nodes[e[1]], Msh.Nodes[e[2]], Msh.Nodes[e[3]])).ToList());
        }

        /// <summary>
        /// The mesh whose elements are measured.
        /// </summary>
        public IMesher3D Msh { get; private set; }

        /// <summary>
        /// The quality of each element.
        /// </summary>
        public MeshQualityMetric Metric { get; private set; }
    }

    /// <summary>
    /// A measure of the quality of a mesh's elements: one value an element, from 1 for a regular
    /// tetrahedron down to 0 for a flat one.
    /// </summary>
    public partial class MeshQualityMetric
    {
        public MeshQualityMetric(string name, IReadOnlyList<double> values)
        {
            Name = name;
            Values = values;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The measure of each element, by element index.
        /// </summary>
        public IReadOnlyList<double> Values { get; private set; }

        /// <summary>
        /// The radius ratio of a tetrahedron: three times the radius of its inscribed sphere over the
        /// radius of its circumscribed sphere.
        /// </summary>
        public static double RadiusRatio(Point3D a, Point3D b, Point3D c, Point3D d)
        {
            var u = new Vector3D(b.X - a.X, b.Y - a.Y, b.Z - a.Z);
            var v = new Vector3D(c.X - a.X, c.Y - a.Y, c.Z - a.Z);
            var w = new Vector3D(d.X - a.X, d.Y - a.Y, d.Z - a.Z);
            Vector3D vw = Vector3D.Cross(v, w), wu = Vector3D.Cross(w, u), uv = Vector3D.Cross(u, v);
            double six_volume = u.X * vw.X + u.Y * vw.Y + u.Z * vw.Z;
            if (six_volume == 0)
                return 0;
            var opposite = Vector3D.Cross(new Vector3D(v.X - u.X, v.Y - u.Y, v.Z - u.Z), new Vector3D(w.X - u.X, w.Y - u.Y, w.Z - u.Z));
            double twice_area = vw.Length + wu.Length + uv.Length + opposite.Length;
            double inradius = Math.Abs(six_volume) / twice_area;
            double uu = u.X * u.X + u.Y * u.Y + u.Z * u.Z, vv = v.X * v.X + v.Y * v.Y + v.Z * v.Z, ww = w.X * w.X + w.Y * w.Y + w.Z * w.Z;
            double circumradius = new Vector3D(uu * vw.X + vv * wu.X + ww * uv.X, uu * vw.Y + vv * wu.Y + ww * uv.Y, uu * vw.Z + vv * wu.Z + ww * uv.Z).Length
                / Math.Abs(2 * six_volume);
            return 3 * inradius / circumradius;
        }
    }

    /// <summary>
    /// The names of the mesh-quality nodes.
    /// </summary>
    public static class MeshQualityNames
    {
        public static string MeshQuality => "Mesh Quality";
    }

    /// <summary>
    /// A mesh's skin as drawn: its surface triangles, with their edges shown.
    /// </summary>
    public partial class EdgyMesh : Mesh
    {
        public EdgyMesh(Mesh mesh) : base(mesh.Vertices, mesh.Triangles)
        {
        }

        /// <summary>
        /// Gives the edges the display theme's colour. Nothing is drawn here, so there is no
        /// colour to change.
        /// </summary>
        public void UpdateEdgeColor()
        {
        }
    }

    /// <summary>
    /// The user's action of meshing the model.
    /// </summary>
    public partial class CreateMeshAction
    {
        /// <summary>
        /// The geometry-operation arguments a mesh is made with when the caller gives none.
        /// </summary>
        public static GeomProcArgs GetDefaultMeshProcArgs()
        {
            return new GeomProcArgs();
        }
    }
}
