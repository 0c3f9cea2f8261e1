using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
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
        /// Each element's node indices, by element index: the four corners, ordered so that the
        /// tetrahedron's volume is positive, then for a quadratic (10-node) tetrahedron the mid-side
        /// nodes of the edges 0-1, 1-2, 2-0, 0-3, 1-3 and 2-3.
        /// </summary>
        IReadOnlyList<List<int>> Elements { get; }

        /// <summary>
        /// The node indices of each surface face (the model's boundary and the faces between two
        /// volumes), with the indices of the elements next to it. A face lists its corners, facing out
        /// of its first element, then its mid-side nodes; any list of the same nodes finds it.
        /// </summary>
        IReadOnlyDictionary<List<int>, List<int>> FaceNodeIDs_To_AdjElementIDs { get; }

        /// <summary>
        /// True while no mesh has been made.
        /// </summary>
        bool IsEmpty();

        /// <summary>
        /// The indices of the elements of the volume with the unique ID, or null when the mesh has none.
        /// </summary>
        List<int> GetMeshElements(string uid);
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
        /// The unique ID of the volume each element belongs to, by element index.
        /// </summary>
        protected Dictionary<int, string> _eID_to_uID = new Dictionary<int, string>();

        protected Dictionary<List<int>, List<int>> _faceNodeIDs_To_AdjElementIDs = new Dictionary<List<int>, List<int>>(new FaceNodeIDsComparer());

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

        public List<int> GetMeshElements(string uid)
        {
            List<int> ids = _eID_to_uID.Where(e => e.Value == uid).Select(e => e.Key).OrderBy(e => e).ToList();
            return ids.Count > 0 ? ids : null;
        }

        /// <summary>
        /// Tetrahedralises the volumes, then runs <see cref="PostMesh"/>; false (with the reason in
        /// the log) when meshing fails.
        /// </summary>
        public bool Mesh(ref string log, GeomProcArgs gpa, RFCBackgroundWorker bw)
        {
            _nodes.Clear();
            _elements.Clear();
            _eID_to_uID.Clear();
            _faceNodeIDs_To_AdjElementIDs.Clear();
            List<GeometryNode> volumes = _geometry_nodes?.Where(g => g != null && Geometer.IsVolume(g.CleanEntity)).ToList();
            if (volumes == null || volumes.Count == 0)
            {
                log += "There are no volumes to mesh.\n";
                return false;
            }

            bw?.ReportCooperativeRunningStatus(0.1, "Meshing " + volumes.Count + " volume(s)", null);
            if (!tetrahedralize(volumes.Select(g => Geometer.ConvertToMesh(g.CleanEntity)).ToList(), out List<int> element_volumes, out string error))
            {
                _nodes.Clear();
                _elements.Clear();
                log += error + "\n";
                return false;
            }
            for (int e = 0; e < _elements.Count; e++)
                _eID_to_uID[e] = volumes[element_volumes[e]].UID;
            find_surface_faces();

            bw?.ReportCooperativeRunningStatus(0.9, "Preparing the mesh", null);
            if (!PostMesh(out string errmsg, bw))
            {
                log += errmsg + "\n";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The native mesher's work: fills the nodes and the elements (in the order
        /// <see cref="IMesher3D.Elements"/> describes) with a mesh of the closed volumes, and gives the
        /// index of the volume each element belongs to; false, with the reason, when it cannot.
        /// </summary>
        protected abstract bool tetrahedralize(IReadOnlyList<Mesh> volumes, out List<int> element_volumes, out string error);

        /// <summary>
        /// The corners of each face of a tetrahedron, facing out of it, with the local indices of the
        /// mid-side nodes of the face's edges.
        /// </summary>
        private static readonly int[][] TetFaces = { new[] { 1, 2, 3, 5, 9, 8 }, new[] { 0, 2, 1, 6, 5, 4 }, new[] { 0, 1, 3, 4, 8, 7 }, new[] { 0, 3, 2, 7, 9, 6 } };

        /// <summary>
        /// Finds the faces on the model's boundary (one element) and between two volumes, with their elements.
        /// </summary>
        private void find_surface_faces()
        {
            var faces = new Dictionary<List<int>, List<int>>(new FaceNodeIDsComparer());
            var order = new List<List<int>>();
            for (int e = 0; e < _elements.Count; e++)
            {
                foreach (int[] f in TetFaces)
                {
                    var face = f.Take(_elements[e].Count > 4 ? 6 : 3).Select(i => _elements[e][i]).ToList();
                    if (!faces.TryGetValue(face, out List<int> adjacent))
                    {
                        faces.Add(face, adjacent = new List<int>());
                        order.Add(face);
                    }
                    adjacent.Add(e);
                }
            }
            foreach (List<int> face in order)
            {
                List<int> adjacent = faces[face];
                if (adjacent.Count == 1 || _eID_to_uID[adjacent[0]] != _eID_to_uID[adjacent[1]])
                    _faceNodeIDs_To_AdjElementIDs.Add(face, adjacent);
            }
        }

        /// <summary>
        /// The work done on a new mesh before it is used; the framework's mesh needs none.
        /// </summary>
        protected virtual bool PostMesh(out string errmsg, RFCBackgroundWorker bw = null)
        {
            errmsg = "";
            return true;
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
        /// Reads the mesh from an old project file's binary stream.
        /// </summary>
        public virtual void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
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

    /// <summary>
    /// Compares the node lists of two faces by the nodes they hold, whatever their order.
    /// </summary>
    public class FaceNodeIDsComparer : IEqualityComparer<List<int>>
    {
        public bool Equals(List<int> a, List<int> b)
        {
            return ReferenceEquals(a, b) || a != null && b != null && a.Count == b.Count && a.OrderBy(n => n).SequenceEqual(b.OrderBy(n => n));
        }

        public int GetHashCode(List<int> face)
        {
            int hash = face.Count;
            foreach (int n in face)
                hash += unchecked(n * -1640531535) ^ (n >> 7);
            return hash;
        }
    }
}
