using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Geometry;
using RS3;

namespace RFC.IO
{
    /// <summary>
    /// Keeps a project's finite-element mesh in the project file's database: the mesh's settings and
    /// graph nodes (table <see cref="MeshTable"/>), its nodes, its elements with their volumes, and its
    /// surface faces, each in a table of its own; what the meshers add after the mesh (jointing,
    /// support, discharge and joint element data) is a binary document held in the mesh row.
    /// </summary>
    public static class MeshIO
    {
        public const string MeshTable = "mesh";
        public const string MeshNodesTable = "mesh_nodes";
        public const string MeshElementsTable = "mesh_elements";
        public const string MeshFacesTable = "mesh_faces";

        /// <summary>
        /// The mesher of a mesh made with CM2 (<see cref="TetMesh2019"/>).
        /// </summary>
        public const string TetMesh2019Label = "TetMesh2019";

        /// <summary>
        /// The mesher of a mesh made with TetGen (<see cref="TetMesh2017"/>).
        /// </summary>
        public const string TetMesh2017Label = "TetMesh2017";

        /// <summary>
        /// The header of the support-data document.
        /// </summary>
        private const string SupportDataHeader = "RS3 mesh support data";

        /// <summary>
        /// The one row of <see cref="MeshTable"/>.
        /// </summary>
        private class MeshEntry
        {
            public string mesher;
            public string operation_uid;
            public string operation_name;
            public string geometry_uid;
            public string geometry_name;
            public int element_type;
            public bool is_hybrid;
            public int node_count;
            public int element_count;
            public int face_count;
            public byte[] support_data;
        }

        private class NodeEntry
        {
            public int id;
            public double x;
            public double y;
            public double z;
        }

        /// <summary>
        /// An element: its volume's unique ID ("" for none), its node count and up to 10 node
        /// indices (-1 past the count).
        /// </summary>
        private class ElementEntry
        {
            public int id;
            public string volume_uid;
            public int node_count;
            public int n0, n1, n2, n3, n4, n5, n6, n7, n8, n9;

            public List<int> Nodes => new[] { n0, n1, n2, n3, n4, n5, n6, n7, n8, n9 }.Take(node_count).ToList();

            public void SetNodes(IList<int> nodes)
            {
                node_count = nodes.Count;
                int[] n = Enumerable.Range(0, 10).Select(i => i < nodes.Count ? nodes[i] : -1).ToArray();
                (n0, n1, n2, n3, n4, n5, n6, n7, n8, n9) = (n[0], n[1], n[2], n[3], n[4], n[5], n[6], n[7], n[8], n[9]);
            }
        }

        /// <summary>
        /// A surface face: its node count and up to 6 node indices, its element count and up to 2
        /// element indices (-1 past the counts).
        /// </summary>
        private class FaceEntry
        {
            public int id;
            public int node_count;
            public int n0, n1, n2, n3, n4, n5;
            public int element_count;
            public int e0, e1;

            public List<int> Nodes => new[] { n0, n1, n2, n3, n4, n5 }.Take(node_count).ToList();

            public List<int> Elements => new[] { e0, e1 }.Take(element_count).ToList();

            public void Set(IList<int> nodes, IList<int> elements)
            {
                node_count = nodes.Count;
                int[] n = Enumerable.Range(0, 6).Select(i => i < nodes.Count ? nodes[i] : -1).ToArray();
                (n0, n1, n2, n3, n4, n5) = (n[0], n[1], n[2], n[3], n[4], n[5]);
                element_count = elements.Count;
                e0 = elements.Count > 0 ? elements[0] : -1;
                e1 = elements.Count > 1 ? elements[1] : -1;
            }
        }

        /// <summary>
        /// Writes the graph's mesh into the archive's database, replacing the mesh kept there.
        /// Without a mesh the mesh tables are removed.
        /// </summary>
        public static void save_mesh_in_database(Archiver archive, RS3ModelGraph graph, RFCBackgroundWorker bw)
        {
            remove_mesh_related_tables(archive);
            MeshGeometryNode mesh_node = graph.FEMeshNode;
            var mesh = mesh_node?.Msh as Mesher3D;
            if (mesh == null)
                return;
            Database database = archive.database;

            bw?.ReportCooperativeRunningStatus(0.1, "Writing mesh nodes", null);
            database.create_table<NodeEntry>(MeshNodesTable);
            database.add_table_entries(MeshNodesTable, mesh.Nodes.Select((p, i) => new NodeEntry { id = i, x = p.X, y = p.Y, z = p.Z }));

            bw?.ReportCooperativeRunningStatus(0.4, "Writing mesh elements", null);
            database.create_table<ElementEntry>(MeshElementsTable);
            database.add_table_entries(MeshElementsTable, mesh.Elements.Select((nodes, e) =>
            {
                var entry = new ElementEntry { id = e, volume_uid = mesh.GetGeometryNodeUID(e) ?? "" };
                entry.SetNodes(nodes);
                return entry;
            }));

            bw?.ReportCooperativeRunningStatus(0.7, "Writing mesh faces", null);
            database.create_table<FaceEntry>(MeshFacesTable);
            database.add_table_entries(MeshFacesTable, mesh.FaceNodeIDs_To_AdjElementIDs.Select((face, f) =>
            {
                var entry = new FaceEntry { id = f };
                entry.Set(face.Key, face.Value);
                return entry;
            }));

            bw?.ReportCooperativeRunningStatus(0.9, "Writing mesh support data", null);
            var operation = mesh_node.Parents.OfType<MeshOperationNode>().FirstOrDefault();
            var entry = new MeshEntry
            {
                mesher = mesh is TetMesh2017 ? TetMesh2017Label : TetMesh2019Label,
                operation_uid = operation?.UID ?? "",
                operation_name = operation?.Name ?? "",
                geometry_uid = mesh_node.UID,
                geometry_name = mesh_node.Name ?? "",
                element_type = (int)(mesh.Settings?.ElementType ?? MeshSettings.ElementShape.Tetrahedron),
                is_hybrid = mesh.Settings?.IsHybrid ?? false,
                node_count = mesh.Nodes.Count,
                element_count = mesh.Elements.Count,
                face_count = mesh.FaceNodeIDs_To_AdjElementIDs.Count,
                support_data = support_data(mesh),
            };
            database.create_table<MeshEntry>(MeshTable);
            database.add_table_entry(MeshTable, entry);
        }

        /// <summary>
        /// The meshers' data after the mesh, as a binary document (tag
        /// <see cref="Mesher3D.SupportDataTag"/>) with the mesher's and the jointer's file versions.
        /// </summary>
        private static byte[] support_data(Mesher3D mesh)
        {
            var shDoc = new SerialHierarchicalDocumentWithMetadata();
            shDoc.addVersionMetadata("MESHER3D_FILE_VERSION", mesh is TetMesh2017 ? 2.013 : 3.009);
            shDoc.addVersionMetadata("STAGED_SOLID_JOINTER_FILE_VERSION_LABEL", 1.001);
            using (var stream = new MemoryStream())
            {
                SerialHierarchicalObjectElement shObject = shDoc.beginSave(stream, Mesher3D.SupportDataTag, SupportDataHeader);
                mesh.toSerialObject(shObject, shDoc);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the mesh kept in the archive's database into the project: the mesher
        /// (<see cref="TetMesh2017"/> for a TetGen mesh or a mesher version below 3, else
        /// <see cref="TetMesh2019"/>) is given to the mesh geometry node that the reader restored (or
        /// to new mesh nodes when the graph has none), which becomes the graph's FE mesh. A file
        /// without a mesh leaves the project without one; the error is empty unless reading failed.
        /// </summary>
        public static void load_mesh_in_database(Archiver archive, RS3Project project, RS3NodeReader reader, out string error, RFCBackgroundWorker bw, double mesherVersion)
        {
            error = "";
            Database database = archive.database;
            MeshEntry entry = database.get_table_entries<MeshEntry>(MeshTable).FirstOrDefault();
            if (entry == null)
                return;
            try
            {
                bw?.ReportCooperativeRunningStatus(0.1, "Reading mesh", null);
                var settings = new MeshSettings
                {
                    ElementType = (MeshSettings.ElementShape)entry.element_type,
                    IsHybrid = entry.is_hybrid,
                };
                var store = new MeshDataStoreForLoading { mesh_settings = settings, raw_support_data = entry.support_data };
                foreach (NodeEntry node in database.get_table_entries<NodeEntry>(MeshNodesTable))
                    store.nodes.Add(new Point3D(node.x, node.y, node.z));
                foreach (ElementEntry element in database.get_table_entries<ElementEntry>(MeshElementsTable))
                {
                    store.elements.Add(element.Nodes);
                    store.element_volume_uids.Add(element.volume_uid ?? "");
                }
                foreach (FaceEntry face in database.get_table_entries<FaceEntry>(MeshFacesTable))
                {
                    store.faces.Add(face.Nodes);
                    store.face_elements.Add(face.Elements);
                }
                if (store.nodes.Count != entry.node_count || store.elements.Count != entry.element_count || store.faces.Count != entry.face_count)
                {
                    error = "The mesh in the file is incomplete.";
                    return;
                }

                Mesher3D mesh;
                if (entry.mesher == TetMesh2017Label || (entry.mesher != TetMesh2019Label && mesherVersion < 3))
                    mesh = new TetMesh2017(project, project, project.GeomGraph, settings);
                else
                    mesh = new TetMesh2019(project, project, project.GeomGraph, settings);
                mesh.from_query_settings(store);

                bw?.ReportCooperativeRunningStatus(0.9, "Linking mesh", null);
                link_mesh(project, reader, entry, mesh, settings);
            }
            catch (Exception e)
            {
                error = "The mesh could not be read: " + e.Message;
            }
        }

        /// <summary>
        /// Gives the mesh to the mesh geometry node of the saved unique ID (or the one the reader
        /// read), creating the mesh
        /// operation (over the mesh's volumes) and geometry nodes when the graph has none, and
        /// makes it the graph's FE mesh.
        /// </summary>
        private static void link_mesh(RS3Project project, RS3NodeReader reader, MeshEntry entry, Mesher3D mesh, MeshSettings settings)
        {
            RS3ModelGraph graph = project.RS3ModelGraph;
            var mesh_node = graph.getNodeFromID(entry.geometry_uid) as MeshGeometryNode ?? reader?.MeshNode;
            if (mesh_node == null)
            {
                var operation = graph.getNodeFromID(entry.operation_uid) as MeshOperationNode;
                if (operation == null)
                {
                    List<GeometryNode> volumes = mesh.ElementID_To_GeometryUID.Values.Distinct()
                        .Select(uid => graph.getNodeFromID(uid) as GeometryNode).Where(g => g != null).ToList();
                    operation = new MeshOperationNode(string.IsNullOrEmpty(entry.operation_uid) ? Guid.NewGuid().ToString() : entry.operation_uid,
                        string.IsNullOrEmpty(entry.operation_name) ? "<mesh>" : entry.operation_name, volumes, settings, project);
                    foreach (GeometryNode volume in volumes)
                    {
                        volume.addChild(operation);
                        operation.addParent(volume);
                    }
                    graph.addNode(operation);
                }
                mesh_node = new MeshGeometryNode(entry.geometry_uid, entry.geometry_name, mesh, operation, project);
                operation.clearChildren();
                operation.addChild(mesh_node);
                graph.addNode(mesh_node);
            }
            else
            {
                mesh_node.Reset(mesh);
            }
            // Setting the node again re-targets the graph's queries onto the mesh just read.
            if (graph.FEMeshNode == mesh_node)
                graph.FEMeshNode = null;
            graph.FEMeshNode = mesh_node;
        }

        /// <summary>
        /// Removes the mesh tables from the archive's database.
        /// </summary>
        public static void remove_mesh_related_tables(Archiver archive)
        {
            Database database = archive.database;
            database.erase_table(MeshTable);
            database.erase_table(MeshNodesTable);
            database.erase_table(MeshElementsTable);
            database.erase_table(MeshFacesTable);
        }
    }
}
