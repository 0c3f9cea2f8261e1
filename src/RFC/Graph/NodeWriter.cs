using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC.IO;

namespace RFC
{
    /// <summary>
    /// Writes a model graph as the geometry-node stream: every node (in an order where parents come
    /// before children) with its kind, UID, name, role, flags, geometry, properties per stage,
    /// operation data and its parent and child links. The geometry (entities) either follows the
    /// nodes in the stream or goes to the table <see cref="GeometryTableName"/> of the project file.
    /// </summary>
    public class NodeWriter
    {
        /// <summary>
        /// The string that opens a geometry-node stream.
        /// </summary>
        public const string Signature = "RFC.GeometryNodes";

        /// <summary>
        /// The version of the stream's layout (RS3_GEOMETRY_NODE_VERSION_LABEL).
        /// </summary>
        public const double Version = 1.004;

        /// <summary>
        /// The table of the project file that holds the entities of the nodes.
        /// </summary>
        public const string GeometryTableName = "geometry_entities";

        /// <summary>
        /// A row of <see cref="GeometryTableName"/>: one entity, by the number the nodes know it by.
        /// </summary>
        public class GeometryTableEntry
        {
            public int id;
            public string kind;
            public byte[] data;
        }

        private readonly CAD3DGraph _graph;
        private readonly IStagedProject _project;
        private readonly List<Entity> _entities = new List<Entity>();
        private readonly Dictionary<Entity, int> _entityIDs = new Dictionary<Entity, int>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// A writer of the graph, whose stages are those of the project.
        /// </summary>
        public NodeWriter(CAD3DGraph graph, IStagedProject project)
        {
            _graph = graph;
            _project = project;
        }

        /// <summary>
        /// Writes the graph to the stream. With <paramref name="geometry_in_database"/> the
        /// entities are kept for <see cref="save_geometries_in_database"/>; otherwise they are
        /// written to the stream after the nodes.
        /// </summary>
        public void SaveGeometryNodes(Stream stream, bool geometry_in_database)
        {
            _entities.Clear();
            _entityIDs.Clear();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(Signature);
                writer.Write(Version);
                writer.Write(geometry_in_database);

                IList<CAD3DNode> nodes = NodesToWrite();
                var graphIndex = new Dictionary<CAD3DNode, int>();
                int index = 0;
                foreach (CAD3DNode n in _graph.Nodes)
                    graphIndex[n] = index++;

                writer.Write(nodes.Count);
                foreach (CAD3DNode node in nodes)
                    writeNode(writer, node, graphIndex.TryGetValue(node, out int i) ? i : -1);

                WriteOptional(writer, _graph.External?.UID);
                Vector3D offset = _graph.GlobalOffset ?? new Vector3D(0, 0, 0);
                writer.Write(offset.X);
                writer.Write(offset.Y);
                writer.Write(offset.Z);
                writeGraphData(writer);

                if (!geometry_in_database)
                {
                    writer.Write(_entities.Count);
                    foreach (Entity e in _entities)
                        WriteEntity(writer, e);
                }
            }
        }

        /// <summary>
        /// Writes the graph to the geometry file at the path (the older project layout, with the
        /// entities in the file).
        /// </summary>
        public void SaveGeometryNodes(string path)
        {
            using (FileStream fs = File.Create(path))
                SaveGeometryNodes(fs, false);
        }

        /// <summary>
        /// Replaces the entity table of the project file with the entities of the last
        /// <see cref="SaveGeometryNodes(Stream, bool)"/>.
        /// </summary>
        public void save_geometries_in_database(Database database)
        {
            database.erase_table(GeometryTableName);
            database.create_table<GeometryTableEntry>(GeometryTableName);
            database.add_table_entries(GeometryTableName, _entities.Select((e, i) => new GeometryTableEntry
            {
                id = i,
                kind = EntityKind(e),
                data = EntityBytes(e),
            }));
        }

        /// <summary>
        /// The nodes written: those of the graph in its order, then any node linked to them that is
        /// not in the graph, sorted so that parents come before children.
        /// </summary>
        private IList<CAD3DNode> NodesToWrite()
        {
            var all = new List<CAD3DNode>(_graph.Nodes);
            var seen = new HashSet<CAD3DNode>(all);
            for (int i = 0; i < all.Count; i++)
            {
                foreach (CAD3DNode linked in all[i].Parents.Concat(all[i].Children).Where(n => n != null))
                {
                    if (seen.Add(linked))
                        all.Add(linked);
                }
            }
            return CAD3DGraph.topoSort(all, false, true, out IList<CAD3DNode> sorted) ? sorted : all;
        }

        /// <summary>
        /// Writes one node's record.
        /// </summary>
        protected virtual void writeNode(BinaryWriter writer, CAD3DNode node, int graphIndex)
        {
            writer.Write(node.GetType().FullName);
            writer.Write(node.UID ?? "");
            WriteOptional(writer, node.Name);
            WriteOptional(writer, node.Role);
            WriteOptional(writer, node.NodeType);
            WriteOptional(writer, node.FileLabel);
            writer.Write(graphIndex);
            writer.Write(node.IsExternal);
            writer.Write(node.IsExternalPiece);

            writer.Write(node.Parents.Count);
            foreach (CAD3DNode parent in node.Parents)
                WriteOptional(writer, parent?.UID);
            writer.Write(node.Children.Count);
            foreach (CAD3DNode child in node.Children)
                WriteOptional(writer, child?.UID);

            var g = node as GeometryNode;
            writer.Write(g != null);
            if (g != null)
            {
                writer.Write(entityID(g.Entity));
                writer.Write(entityID(g.CleanEntity));
                writer.Write(g.CleanEntity != null && g.CleanEntity.EntityData == g);
                writer.Write(g.hide_from_visibility_tree);
                writer.Write(g.IsVisibleOverride);
                var own = g.AppliedProperties.StageValues.ToList();
                writer.Write(own.Count);
                foreach (var kv in own)
                {
                    writeStage(writer, kv.Key);
                    writeProperty(writer, kv.Value);
                }
                writer.Write(g is BoundaryApplicationGeometryNode ba && ba.IsFlipped);
                var plastic = g as PlasticRegionNode;
                writer.Write(plastic != null);
                if (plastic != null)
                {
                    writer.Write(plastic.IsExcept);
                    writer.Write(plastic.AssociatedNodeIDs.Count);
                    foreach (string id in plastic.AssociatedNodeIDs)
                        writer.Write(id ?? "");
                }
                var refinement = g as MeshRefinementNode;
                writer.Write(refinement != null);
                if (refinement != null)
                {
                    writer.Write(refinement.IsUsed);
                    writeProperty(writer, refinement.Settings);
                }
                writer.Write(g.Sub != null);
                if (g.Sub != null)
                {
                    writer.Write(entityID(g.Sub.Mesh?.Input));
                    writer.Write(g.Sub.FaceTree.Count);
                    foreach (var face in g.Sub.FaceTree)
                    {
                        writer.Write(face.Key);
                        writer.Write(face.Value.Count);
                        foreach (int triangle in face.Value)
                            writer.Write(triangle);
                    }
                }
                var imprint = g as EmbeddedImprintNode;
                writer.Write(imprint != null);
                if (imprint != null)
                {
                    WriteOptional(writer, imprint.Seed?.UID);
                    writer.Write(imprint.TriangleToSeedTriangle?.Count ?? -1);
                    foreach (int t in imprint.TriangleToSeedTriangle ?? new int[0])
                        writer.Write(t);
                }
            }

            var op = node as OperationNode;
            writer.Write(op != null);
            if (op != null)
            {
                BoundaryApplicationDuration duration = op.Duration;
                writer.Write(duration != null);
                if (duration != null)
                {
                    writeStage(writer, duration.InstallationStage);
                    writeStage(writer, duration.RemovalStage);
                }
                var applicator = op as PropertyApplicatorNode;
                writer.Write(applicator != null);
                if (applicator != null)
                {
                    writeProperty(writer, applicator.AppliedProperty);
                    writer.Write(applicator.SubEntityPieces.Count);
                    foreach (EntityPiece piece in applicator.SubEntityPieces)
                    {
                        WriteOptional(writer, piece.ViewIndependentNode?.UID);
                        writer.Write((int)piece.EntityLevel);
                        writer.Write(piece.RefID);
                    }
                }
            }
        }

        /// <summary>
        /// Writes what the graph itself holds beyond its nodes, its external volume and its
        /// global offset (nothing here; a program's graph adds its own).
        /// </summary>
        protected virtual void writeGraphData(BinaryWriter writer)
        {
        }

        /// <summary>
        /// Writes a stage: its UID (or the sentinel's name) and its place in the project (-1 for
        /// none).
        /// </summary>
        protected void writeStage(BinaryWriter writer, Stage stage)
        {
            writer.Write(XMLValues.StageToText(stage));
            writer.Write(stage == null ? -1 : _project.Stages.IndexOf(stage));
        }

        /// <summary>
        /// Writes a property by reference: 0 for none, 1 with the ID of a property of the
        /// project's library (or of any other property), 2 with the name and colour of a display
        /// property of the graph.
        /// </summary>
        protected void writeProperty(BinaryWriter writer, PropertyData property)
        {
            if (property == null)
            {
                writer.Write((byte)0);
            }
            else if (property is DisplayPropertyData display)
            {
                writer.Write((byte)2);
                writer.Write(display.ID ?? "");
                writer.Write(display.Colour.A);
                writer.Write(display.Colour.R);
                writer.Write(display.Colour.G);
                writer.Write(display.Colour.B);
            }
            else
            {
                writer.Write((byte)1);
                writer.Write(property.ID ?? "");
            }
        }

        /// <summary>
        /// The number of the entity among those written (each entity once); -1 for none.
        /// </summary>
        protected int entityID(Entity entity)
        {
            if (entity == null)
                return -1;
            if (!_entityIDs.TryGetValue(entity, out int id))
            {
                id = _entities.Count;
                _entities.Add(entity);
                _entityIDs[entity] = id;
            }
            return id;
        }

        #region Entities

        /// <summary>
        /// Writes a string that may be null.
        /// </summary>
        public static void WriteOptional(BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null)
                writer.Write(value);
        }

        /// <summary>
        /// The name an entity's kind is written under.
        /// </summary>
        public static string EntityKind(Entity entity) => entity.GetType().Name;

        /// <summary>
        /// An entity's record as bytes.
        /// </summary>
        public static byte[] EntityBytes(Entity entity)
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms, Encoding.UTF8, true))
                    WriteEntity(writer, entity);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Writes an entity: its kind, then its points (and triangles or polylines where it has
        /// them).
        /// </summary>
        public static void WriteEntity(BinaryWriter writer, Entity entity)
        {
            writer.Write(EntityKind(entity));
            switch (entity)
            {
                case Mesh mesh:
                    WritePoints(writer, mesh.Vertices);
                    writer.Write(mesh.Triangles.Length);
                    foreach (IndexTriangle t in mesh.Triangles)
                    {
                        writer.Write(t.V1);
                        writer.Write(t.V2);
                        writer.Write(t.V3);
                    }
                    break;
                case Solid solid:
                    WriteEntity(writer, solid.Boundary);
                    break;
                case LinearPath path:
                    WritePoints(writer, path.Vertices);
                    break;
                case Point point:
                    WritePoints(writer, new[] { point.Position });
                    break;
                case MultiLinearPath multi:
                    writer.Write(multi.Paths.Count);
                    foreach (LinearPath p in multi.Paths)
                        WritePoints(writer, p.Vertices);
                    break;
                case PointListEntity list:
                    WritePoints(writer, list.Vertices);
                    break;
                default:
                    throw new SaveException("The geometry of kind " + entity.GetType().FullName + " cannot be written.");
            }
        }

        private static void WritePoints(BinaryWriter writer, IList<Point3D> points)
        {
            writer.Write(points.Count);
            foreach (Point3D p in points)
            {
                writer.Write(p.X);
                writer.Write(p.Y);
                writer.Write(p.Z);
            }
        }

        #endregion
    }
}
