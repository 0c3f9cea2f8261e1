using System.Collections.Generic;
using System.IO;
using RS3;

namespace RFC
{
    /// <summary>
    /// Writes an RS3 project's model graph (<see cref="NodeWriter"/>), with the graph's finite-element
    /// mesh node; in the older project layout it also writes the mesh file.
    /// </summary>
    public class RS3NodeWriter : NodeWriter
    {
        /// <summary>
        /// The tag of the mesh document in a mesh file.
        /// </summary>
        public const string MeshTag = "RS3Mesh";

        /// <summary>
        /// The version label of the mesher's layout in a mesh file.
        /// </summary>
        public const string MesherVersionLabel = "MESHER3D_FILE_VERSION";

        private readonly RS3Project _project;

        /// <summary>
        /// A writer of the project's model graph.
        /// </summary>
        public RS3NodeWriter(RS3Project project) : base(project.RS3ModelGraph, project)
        {
            _project = project;
        }

        /// <summary>
        /// Writes the UID of the graph's finite-element mesh node (none when there is no mesh), the
        /// imprint lookup (geometry UID to the UID of its imprint) and the boundary-condition lookup
        /// (each boundary geometry's pieces and indices on the imprinted geometry), then how the
        /// bolts and piles of each bolt or pile operation are placed (its UID, length and whether
        /// it is a pattern).
        /// </summary>
        protected override void writeGraphData(BinaryWriter writer)
        {
            RS3ModelGraph graph = _project.RS3ModelGraph;
            WriteOptional(writer, graph.FEMeshNode?.UID);
            writer.Write(graph.imprinted_lookup.Count);
            foreach (var kv in graph.imprinted_lookup)
            {
                WriteOptional(writer, kv.Key);
                WriteOptional(writer, kv.Value);
            }
            writer.Write(graph.bc_lookup.Count);
            foreach (var kv in graph.bc_lookup)
            {
                writer.Write(kv.Key);
                writer.Write(kv.Value?.Item1?.Count ?? -1);
                foreach (EntityPiece piece in kv.Value?.Item1 ?? new List<EntityPiece>())
                {
                    WriteOptional(writer, piece.ViewIndependentNode?.UID);
                    writer.Write((int)piece.EntityLevel);
                    writer.Write(piece.RefID);
                }
                writer.Write(kv.Value?.Item2?.Count ?? -1);
                foreach (int index in kv.Value?.Item2 ?? new List<int>())
                    writer.Write(index);
            }
            var placed = new List<(string, double, bool)>();
            foreach (CAD3DNode node in graph.Nodes)
            {
                if (node is BoltOperationNode bolt && bolt.BoltAppProps != null)
                    placed.Add((bolt.UID, bolt.BoltAppProps.Length, bolt.BoltAppProps.IsPattern));
                else if (node is PFPOperationNode pfp && pfp.PFPAppProps != null)
                    placed.Add((pfp.UID, pfp.PFPAppProps.Length, pfp.PFPAppProps.IsPattern));
            }
            writer.Write(placed.Count);
            foreach (var (uid, length, isPattern) in placed)
            {
                writer.Write(uid);
                writer.Write(length);
                writer.Write(isPattern);
            }
        }

        /// <summary>
        /// Writes the finite-element mesh to the mesh file at the path (the older project layout):
        /// a binary document whose header is the mesh node's UID, holding the mesher's kind and
        /// its data.
        /// </summary>
        public void SaveMeshNodes(string path)
        {
            MeshGeometryNode meshNode = _project.RS3ModelGraph.FEMeshNode;
            var mesher = meshNode?.Msh as Mesher3D;
            if (mesher == null)
                return;
            var doc = new SerialHierarchicalDocumentWithMetadata();
            doc.addVersionMetadata(MesherVersionLabel, mesher is TetMesh2017 ? 2.013 : 3.009);
            doc.addVersionMetadata("STAGED_SOLID_JOINTER_FILE_VERSION_LABEL", 1.001);
            using (FileStream fs = File.Create(path))
            {
                SerialHierarchicalObjectElement shObject = doc.beginSave(fs, MeshTag, meshNode.UID);
                shObject.Write(mesher is TetMesh2017 ? nameof(TetMesh2017) : nameof(TetMesh2019));
                mesher.toSerialObject(shObject, doc);
            }
        }
    }
}
