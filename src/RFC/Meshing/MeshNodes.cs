using System;
using devDept.Eyeshot.Entities;

namespace RFC
{
    /// <summary>
    /// A region of the model, drawn by the user, in which the mesh is made finer.
    /// </summary>
    public partial class MeshRefinementNode : GeometryNode, IMeshRefinement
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
            throw new NotImplementedException("Meshing");
        }
    }

    /// <summary>
    /// A measure of the quality of a mesh's elements.
    /// </summary>
    public partial class MeshQualityMetric
    {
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
