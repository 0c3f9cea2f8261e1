using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RS3;

namespace RFC
{
    /// <summary>
    /// Reads an RS3 project's model graph (<see cref="NodeReader"/>): the mesh operation gets the
    /// project's mesh settings, and the graph's finite-element mesh node is set again (its mesh is
    /// read afterwards, from the project file's mesh tables or, in the older layout, from the mesh
    /// file by <see cref="ReadMeshNodes"/>).
    /// </summary>
    public class RS3NodeReader : NodeReader
    {
        private readonly RS3Project _project;
        private string _meshNodeUID;

        /// <summary>
        /// A reader into the project's model graph.
        /// </summary>
        public RS3NodeReader(RS3Project project) : base(project.RS3ModelGraph, project)
        {
            _project = project;
        }

        /// <summary>
        /// The finite-element mesh node read (its mesh still to be loaded), or null when the graph
        /// had no mesh.
        /// </summary>
        public MeshGeometryNode MeshNode => getReadNode(_meshNodeUID) as MeshGeometryNode;

        /// <summary>
        /// Reads the mesh node's UID and the imprint and boundary-condition lookups
        /// (<see cref="RS3NodeWriter"/>); the lookups' pieces are bound to their nodes once the
        /// nodes are made.
        /// </summary>
        protected override void readGraphData(BinaryReader reader)
        {
            _meshNodeUID = ReadOptional(reader);
            _imprinted.Clear();
            int imprints = reader.ReadInt32();
            for (int i = 0; i < imprints; i++)
                _imprinted.Add(Tuple.Create(ReadOptional(reader), ReadOptional(reader)));
            _bcLookup.Clear();
            int bcs = reader.ReadInt32();
            for (int i = 0; i < bcs; i++)
            {
                string key = reader.ReadString();
                int n = reader.ReadInt32();
                List<Tuple<string, EntityLevel, int>> pieces = null;
                if (n >= 0)
                {
                    pieces = new List<Tuple<string, EntityLevel, int>>(n);
                    for (int j = 0; j < n; j++)
                        pieces.Add(Tuple.Create(ReadOptional(reader), (EntityLevel)reader.ReadInt32(), reader.ReadInt32()));
                }
                int m = reader.ReadInt32();
                List<int> indices = null;
                if (m >= 0)
                {
                    indices = new List<int>(m);
                    for (int j = 0; j < m; j++)
                        indices.Add(reader.ReadInt32());
                }
                _bcLookup.Add(Tuple.Create(key, pieces, indices));
            }
            _placements.Clear();
            int placed = reader.ReadInt32();
            for (int i = 0; i < placed; i++)
                _placements[reader.ReadString()] = (reader.ReadDouble(), reader.ReadBoolean());
        }

        /// <summary>
        /// How the bolts and piles of each bolt or pile operation are placed (length, pattern), by
        /// the operation's UID.
        /// </summary>
        private readonly Dictionary<string, (double, bool)> _placements = new Dictionary<string, (double, bool)>();

        private readonly List<Tuple<string, string>> _imprinted = new List<Tuple<string, string>>();
        private readonly List<Tuple<string, List<Tuple<string, EntityLevel, int>>, List<int>>> _bcLookup = new List<Tuple<string, List<Tuple<string, EntityLevel, int>>, List<int>>>();

        /// <summary>
        /// A mesh operation is made with the project's mesh settings; a bolt or pile operation
        /// with how its supports were placed, a beam operation with its (plain) application
        /// properties.
        /// </summary>
        protected override object parameterValue(ParameterInfo p, NodeRecord r)
        {
            if (p.ParameterType == typeof(MeshSettings))
                return _project.MeshSetting;
            if (p.ParameterType == typeof(BoltApplicationProperties) && _placements.TryGetValue(r.UID, out var bolt))
                return new BoltApplicationProperties { Length = bolt.Item1, IsPattern = bolt.Item2 };
            if (p.ParameterType == typeof(PFPApplicationProperties) && _placements.TryGetValue(r.UID, out var pfp))
                return new PFPApplicationProperties { Length = pfp.Item1, IsPattern = pfp.Item2 };
            if (p.ParameterType == typeof(BeamApplicationProperties))
                return new BeamApplicationProperties();
            return base.parameterValue(p, r);
        }

        /// <summary>
        /// The lookups are put back, and the mesh node becomes the graph's finite-element mesh node
        /// again.
        /// </summary>
        protected override void afterRead(IList<CAD3DNode> nodes)
        {
            RS3ModelGraph graph = _project.RS3ModelGraph;
            graph.imprinted_lookup.Clear();
            foreach (var kv in _imprinted)
                graph.imprinted_lookup[kv.Item1] = kv.Item2;
            graph.bc_lookup.Clear();
            foreach (var entry in _bcLookup)
            {
                List<EntityPiece> pieces = entry.Item2?.Select(p => new EntityPiece(getReadNode(p.Item1) as GeometryNode, p.Item2, p.Item3)).ToList();
                graph.bc_lookup[entry.Item1] = Tuple.Create(pieces, entry.Item3);
            }
            if (MeshNode != null)
                _project.RS3ModelGraph.FEMeshNode = MeshNode;
        }

        /// <summary>
        /// Reads the mesh file at the path (the older project layout) into the mesh node read.
        /// A missing file means there is no mesh. False, with the reason in the log, when the file
        /// cannot be read.
        /// </summary>
        public bool ReadMeshNodes(string path, out string log)
        {
            log = "";
            if (!File.Exists(path))
                return true;
            try
            {
                var doc = new SerialHierarchicalDocumentWithMetadata();
                Mesher3D mesher;
                string meshNodeUID;
                using (FileStream fs = File.OpenRead(path))
                {
                    SerialHierarchicalObjectElement shObject = doc.beginLoad(fs, RS3NodeWriter.MeshTag, out meshNodeUID);
                    string kind = shObject.ReadString();
                    mesher = kind == nameof(TetMesh2017)
                        ? new TetMesh2017(_project, _project, _project.GeomGraph, _project.MeshSetting)
                        : new TetMesh2019(_project, _project, _project.GeomGraph, _project.MeshSetting);
                    mesher.fromSerialObject(shObject, doc);
                }
                var meshNode = getReadNode(meshNodeUID) as MeshGeometryNode ?? MeshNode;
                if (meshNode == null)
                {
                    log = "The mesh file's mesh has no mesh node in the geometry.";
                    return false;
                }
                meshNode.Reset(mesher);
                // The mesh node is set again so that the queries follow the mesh now loaded.
                _project.RS3ModelGraph.FEMeshNode = null;
                _project.RS3ModelGraph.FEMeshNode = meshNode;
                return true;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException)
            {
                log = "The mesh could not be read: " + e.Message;
                return false;
            }
        }
    }
}
