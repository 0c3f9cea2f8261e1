using System;
using System.Collections.Generic;
using devDept.Geometry;
using RFC.IO;

namespace RFC
{
    /// <summary>
    /// A finite-element mesh of volumes: its nodes, its elements and its surface faces.
    /// </summary>
    public interface IMesher3D
    {
        /// <summary>
        /// The mesh nodes' positions, by node index.
        /// </summary>
        IReadOnlyList<Point3D> Nodes { get; }

        /// <summary>
        /// Each element's node indices (4 for a linear tetrahedron, 10 for a quadratic one), by element index.
        /// </summary>
        IReadOnlyList<List<int>> Elements { get; }

        /// <summary>
        /// The node indices of each surface face, with the indices of the elements next to it.
        /// </summary>
        IReadOnlyDictionary<List<int>, List<int>> FaceNodeIDs_To_AdjElementIDs { get; }

        /// <summary>
        /// True while no mesh has been made.
        /// </summary>
        bool IsEmpty();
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
        /// Each element's unique ID, by element index.
        /// </summary>
        protected Dictionary<int, string> _eID_to_uID = new Dictionary<int, string>();

        protected Dictionary<List<int>, List<int>> _faceNodeIDs_To_AdjElementIDs = new Dictionary<List<int>, List<int>>();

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

        /// <summary>
        /// Tetrahedralises the volumes, then runs <see cref="PostMesh"/>; false (with the reason in
        /// the log) when meshing fails.
        /// </summary>
        public bool Mesh(ref string log, GeomProcArgs gpa, RFCBackgroundWorker bw)
        {
            throw new NotImplementedException("Meshing");
        }

        /// <summary>
        /// The work done on a new mesh before it is used.
        /// </summary>
        protected virtual bool PostMesh(out string errmsg, RFCBackgroundWorker bw = null)
        {
            throw new NotImplementedException("Meshing");
        }

        /// <summary>
        /// Writes the mesh to a project file's binary stream.
        /// </summary>
        public virtual SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            throw new NotImplementedException("Project files");
        }

        /// <summary>
        /// Reads the mesh from a project file's binary stream.
        /// </summary>
        public virtual void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            throw new NotImplementedException("Project files");
        }

        /// <summary>
        /// Reads the mesh from the data queried from a project file's database.
        /// </summary>
        public virtual void from_query_settings(MeshDataStoreForLoading settings)
        {
            throw new NotImplementedException("Project files");
        }
    }
}

namespace RFC.Meshers
{
    /// <summary>
    /// The mesher of conforming volumes (CM2), with optional refinement regions.
    /// </summary>
    public partial class CM2IGLMesher : Mesher3D
    {
        /// <summary>
        /// The regions where the mesh is made finer; null for none.
        /// </summary>
        protected List<IMeshRefinement> _mesh_refinement;

        public CM2IGLMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, List<GeometryNode> geometry_nodes,
            MeshSettings mesh_settings, MeshPreProcessingOptions preprocessing, List<IMeshRefinement> mesh_refinement = null)
            : base(proj, staged_proj, cad_geometry_graph, geometry_nodes, mesh_settings, preprocessing)
        {
            _mesh_refinement = mesh_refinement;
        }

        public CM2IGLMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, MeshSettings mesh_settings)
            : base(proj, staged_proj, cad_geometry_graph, mesh_settings)
        {
        }
    }
}
