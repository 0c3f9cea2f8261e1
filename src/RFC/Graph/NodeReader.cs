/*
 * Rebuilds a graph's nodes from a binary stream in fixed passes. First it reads the header, one
 * record per node, the external volume's UID, the global offset, any graph data and the entities,
 * which come from the stream or the project database. Entity numbers are then resolved, and each
 * node is made by reflection over its constructors. Every made node goes into `_records` by UID,
 * which `getReadNode` uses for parent and child lookups. After that come the saved links, the
 * graph order, the external volume and its flags, and finally `afterRead`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC.IO;

namespace RFC
{
    /// <summary>
    /// Reads the geometry-node stream that <see cref="NodeWriter"/> writes and puts the nodes back
    /// into the graph: each node of its kind, with its UID, name, role, flags, geometry, properties
    /// per stage, operation data and its parent and child links, in the graph's order. The graph's
    /// external volume and global offset are set again.
    /// </summary>
    public class NodeReader
    {
        /// <summary>
        /// What a reader found besides the nodes, for the caller of an open.
        /// </summary>
        public class SupplementaryData
        {
            /// <summary>
            /// The version of the geometry-node stream read.
            /// </summary>
            public double Version { get; set; }

            /// <summary>
            /// The number of nodes read.
            /// </summary>
            public int NodeCount { get; set; }
        }

        /// <summary>
        /// One node's record as read, before and while the node is made.
        /// </summary>
        protected class NodeRecord
        {
            /// <summary>
            /// Full type name, looked up in the assembly of `CAD3DNode` by `createNode`.
            /// </summary>
            public string TypeName;
            public string UID;
            public string Name;
            public string Role;
            public string NodeType;
            public string FileLabel;
            /// <summary>
            /// The node's place in the graph's node list. Only records with an index of 0 or more
            /// are added, lowest first; a node with a negative index exists only through its links.
            /// </summary>
            public int GraphIndex;
            public bool IsExternal;
            public bool IsExternalPiece;
            /// <summary>
            /// Parent UIDs, each read as an optional string.
            /// </summary>
            public List<string> Parents = new List<string>();
            /// <summary>
            /// Child UIDs; a null entry is kept as a null child, the placeholder that `addChild`
            /// allows.
            /// </summary>
            public List<string> Children = new List<string>();

            public bool IsGeometry;
            public Entity Entity;
            public Entity CleanEntity;
            /// <summary>
            /// When set and a clean entity was read, `restoreCommonData` points that entity's
            /// `EntityData` back at the node.
            /// </summary>
            public bool EntityDataIsNode;
            public bool Hidden;
            public bool VisibleOverride;
            /// <summary>
            /// Only pairs whose stage was found in the project are kept; the property itself may be
            /// null.
            /// </summary>
            public List<Tuple<Stage, PropertyData>> AppliedProperties = new List<Tuple<Stage, PropertyData>>();
            public bool IsFlipped;
            public bool IsPlastic;
            public bool IsExcept;
            public List<string> AssociatedNodeIDs = new List<string>();
            public bool IsRefinement;
            public bool IsUsed;
            public PropertyData RefinementSettings;
            public bool HasSub;
            /// <summary>
            /// -1 (or any negative number) means no sub-mesh; `resolveEntity` gives null for it.
            /// </summary>
            public int SubMeshID = -1;
            public Mesh SubMesh;
            /// <summary>
            /// Face number to a set of numbers, read only when `HasSub` is set.
            /// </summary>
            public EntityOperators.Map.KeyedHashset<int, int> FaceTree;
            public bool IsImprint;
            public string Seed;
            /// <summary>
            /// Stays null when the stream held a negative count, and is an empty list for a count
            /// of zero.
            /// </summary>
            public List<int> TriangleToSeedTriangle;

            public bool IsOperation;
            public BoundaryApplicationDuration Duration;
            public bool IsApplicator;
            public PropertyData AppliedProperty;
            /// <summary>
            /// Each piece is the UID of a geometry node, its level and a number; it becomes an
            /// `EntityPiece` once nodes exist.
            /// </summary>
            public List<Tuple<string, EntityLevel, int>> Pieces = new List<Tuple<string, EntityLevel, int>>();

            /// <summary>
            /// The node made from the record.
            /// </summary>
            public CAD3DNode Node;

            // Entity numbers, resolved once the entities are read.
            public int EntityID = -1;
            /// <summary>
            /// Both numbers stay -1 for a record with no geometry, which resolves to a null entity.
            /// </summary>
            public int CleanEntityID = -1;
        }

        private readonly CAD3DGraph _graph;
        private readonly IStagedProject _project;
        /// <summary>
        /// Kept only so that `getSupplementaryData` can hand it to the caller.
        /// </summary>
        private double _version;
        private int _nodeCount;
        /// <summary>
        /// Filled by UID during the creation pass; a later record with the same UID replaces the
        /// earlier one.
        /// </summary>
        private readonly Dictionary<string, NodeRecord> _records = new Dictionary<string, NodeRecord>();

        /// <summary>
        /// A reader into the graph, whose stages are those of the project.
        /// </summary>
        public NodeReader(CAD3DGraph graph, IStagedProject project)
        {
            _graph = graph;
            _project = project;
        }

        /// <summary>
        /// The project file's database, from which the entities are read when the stream says they
        /// were saved there.
        /// </summary>
        public Database geometry_database { get; set; }

        /// <summary>
        /// The graph read into.
        /// </summary>
        protected CAD3DGraph Graph => _graph;

        /// <summary>
        /// Reads the geometry file at the path (the older project layout, with the entities in the
        /// file). False, with the reason in the log, when it cannot be read.
        /// </summary>
        public bool ReadGeometryNodes(string path, out string log)
        {
            // A missing file is reported in the log instead of letting `File.OpenRead` throw.
            if (!File.Exists(path))
            {
                log = "The geometry file " + path + " does not exist.";
                return false;
            }
            // The inner `BinaryReader` leaves the stream open, so the file is closed here when
            // reading ends.
            using (FileStream fs = File.OpenRead(path))
            {
#pragma warning disable CS0612 // Type or member is obsolete
                // The stream overload is marked obsolete, so the warning is turned off around this
                // one call.
                return ReadGeometryNodes(fs, out log);
#pragma warning restore CS0612
            }
        }

        /// <summary>
        /// Reads the geometry-node stream and puts the nodes into the graph. False, with the reason
        /// in the log, when the stream cannot be read; the log also lists references that could not
        /// be restored (a property or stage the project no longer has).
        /// </summary>
        [Obsolete]
        public bool ReadGeometryNodes(Stream stream, out string log)
        {
            var messages = new List<string>();
            try
            {
                // `read` returns false with its own messages for a stream it understands but
                // cannot use; damaged data instead throws, and is caught below.
                bool ok = read(stream, messages);
                log = string.Join(Environment.NewLine, messages);
                return ok;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is FormatException || e is TargetInvocationException
                || e is InvalidCastException || e is ArgumentException)
            {
                // A constructor that fails under `createNode`'s `Invoke` arrives wrapped in
                // `TargetInvocationException`, so its inner message is the useful one. Exception
                // types not listed here are not caught and reach the caller.
                messages.Add("The geometry could not be read: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException.Message : e.Message));
                log = string.Join(Environment.NewLine, messages);
                return false;
            }
        }

        /// <summary>
        /// Gives the caller what was found besides the nodes.
        /// </summary>
        public void getSupplementaryData(SupplementaryData data)
        {
            data.Version = _version;
            data.NodeCount = _nodeCount;
        }

        /// <summary>
        /// The node read with the UID, or null.
        /// </summary>
        public CAD3DNode getReadNode(string uid)
        {
            // The null check matters because `Dictionary.TryGetValue` throws on a null key; links
            // saved as null must simply give no node.
            return uid != null && _records.TryGetValue(uid, out NodeRecord r) ? r.Node : null;
        }

        private bool read(Stream stream, List<string> messages)
        {
            // Cleared so that a second read on the same reader cannot resolve UIDs to nodes of the
            // first.
            _records.Clear();
            // `leaveOpen` is true, so disposing this reader does not close the caller's stream.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // A stream whose first string is not the writer's signature is refused before
                // anything else is read.
                if (reader.ReadString() != NodeWriter.Signature)
                {
                    messages.Add("The geometry stream has no node data.");
                    return false;
                }
                // The version is stored for the caller; it does not change how the rest is parsed
                // here.
                _version = reader.ReadDouble();
                // Tells whether the entities follow in this stream or sit in the project
                // database's geometry table.
                bool geometry_in_database = reader.ReadBoolean();

                // A negative count makes the `List` constructor throw
                // `ArgumentOutOfRangeException`, which the catch above takes as an
                // `ArgumentException`.
                int count = reader.ReadInt32();
                var records = new List<NodeRecord>(count);
                for (int i = 0; i < count; i++)
                    records.Add(readRecord(reader, messages));
                // Set only after every record has been read.
                _nodeCount = count;

                // UID of the external volume, or null when none was saved.
                string external = ReadOptional(reader);
                // The offset's x, y and z are read in that order, since C# evaluates the arguments
                // left to right.
                _graph.GlobalOffset = new Vector3D(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
                // This must come before the entity section: a subclass that reads more or less
                // than its writer wrote shifts every entity read after it.
                readGraphData(reader);

                var entities = new Dictionary<int, Entity>();
                if (geometry_in_database)
                {
                    if (geometry_database == null)
                    {
                        messages.Add("The geometry is kept in the project file's database, which was not given.");
                        return false;
                    }
                    // Database rows are keyed by their own id, which is the number the records
                    // refer to.
                    foreach (var row in geometry_database.get_table_entries<NodeWriter.GeometryTableEntry>(NodeWriter.GeometryTableName))
                        entities[row.id] = EntityFromBytes(row.data);
                }
                else
                {
                    // In-stream entities are numbered by their position, 0 to count - 1.
                    int entityCount = reader.ReadInt32();
                    for (int i = 0; i < entityCount; i++)
                        entities[i] = ReadEntity(reader);
                }

                // A missing entity only adds a message and leaves a null, so the read goes on.
                foreach (NodeRecord r in records)
                {
                    r.Entity = resolveEntity(entities, r.EntityID, r, messages);
                    r.CleanEntity = resolveEntity(entities, r.CleanEntityID, r, messages);
                    r.SubMesh = resolveEntity(entities, r.SubMeshID, r, messages) as Mesh;
                }

                // Nodes are made in stream order, and each goes into `_records` just after it is
                // made. A constructor's parent lookups through `parameterValue` therefore find
                // only nodes that come earlier in the stream.
                foreach (NodeRecord r in records)
                {
                    r.Node = createNode(r);
                    if (r.Node == null)
                    {
                        // One kind that cannot be made stops the whole read with false.
                        messages.Add("The node " + r.Name + " of kind " + r.TypeName + " could not be made.");
                        return false;
                    }
                    restoreCommonData(r);
                    _records[r.UID] = r;
                }

                // Links are restored only once every node exists, so children saved later in the
                // stream resolve too. This also replaces whatever links the constructors made.
                foreach (NodeRecord r in records)
                    restoreLinks(r, messages);

                // Example: indexes 2, 0 and -1 add the index-0 node, then the index-2 node; the -1
                // node is left out of the list.
                foreach (NodeRecord r in records.Where(r => r.GraphIndex >= 0).OrderBy(r => r.GraphIndex))
                {
                    // The name is registered (and made unique if needed) before the node joins the
                    // graph.
                    _graph.NodeNames.AddOrMakeUniqueName(r.UID, r.Name);
                    _graph.addNode(r.Node);
                }

                // The external volume is set only when its UID names a read geometry node that is
                // now in the graph.
                if (external != null && getReadNode(external) is GeometryNode ext && _graph.Nodes.Contains(ext))
                    _graph.setExternal(ext);
                // Setting the external volume marks its pieces; the flags are put back as saved.
                foreach (NodeRecord r in records)
                {
                    // Runs for every record, so the saved flags win over anything `setExternal`
                    // changed.
                    CAD3DGraph.SetIsExternal(r.Node, r.IsExternal);
                    CAD3DGraph.SetIsExternalPiece(r.Node, r.IsExternalPiece);
                }

                // Subclasses see the nodes in stream order, after links, graph order and external
                // flags are in place.
                afterRead(records.Select(r => r.Node).ToList());
            }
            return true;
        }

        private static Entity resolveEntity(Dictionary<int, Entity> entities, int id, NodeRecord r, List<string> messages)
        {
            // A negative number means the record has no such entity, which is not reported as
            // missing.
            if (id < 0)
                return null;
            if (entities.TryGetValue(id, out Entity e))
                return e;
            messages.Add("The geometry of " + r.Name + " is missing.");
            return null;
        }

        /// <summary>
        /// The fields are read in exactly the order `NodeWriter` writes them; each optional section
        /// is present only when the flag before it is true.
        /// </summary>
        private NodeRecord readRecord(BinaryReader reader, List<string> messages)
        {
            var r = new NodeRecord
            {
                TypeName = reader.ReadString(),
                UID = reader.ReadString(),
                Name = ReadOptional(reader),
                Role = ReadOptional(reader),
                NodeType = ReadOptional(reader),
                FileLabel = ReadOptional(reader),
                GraphIndex = reader.ReadInt32(),
                IsExternal = reader.ReadBoolean(),
                IsExternalPiece = reader.ReadBoolean(),
            };
            // Each link list is a count followed by that many optional strings.
            int parents = reader.ReadInt32();
            for (int i = 0; i < parents; i++)
                r.Parents.Add(ReadOptional(reader));
            int children = reader.ReadInt32();
            for (int i = 0; i < children; i++)
                r.Children.Add(ReadOptional(reader));

            r.IsGeometry = reader.ReadBoolean();
            if (r.IsGeometry)
            {
                r.EntityID = reader.ReadInt32();
                r.CleanEntityID = reader.ReadInt32();
                r.EntityDataIsNode = reader.ReadBoolean();
                r.Hidden = reader.ReadBoolean();
                r.VisibleOverride = reader.ReadBoolean();
                // Count of stages that have their own property.
                int own = reader.ReadInt32();
                for (int i = 0; i < own; i++)
                {
                    Stage s = readStage(reader);
                    PropertyData p = readProperty(reader, messages);
                    // The property is read even when its stage is gone, which keeps the stream
                    // aligned; only the pair is dropped.
                    if (s == null)
                        messages.Add("A property of " + r.Name + " was applied at a stage the project no longer has.");
                    else
                        r.AppliedProperties.Add(Tuple.Create(s, p));
                }
                r.IsFlipped = reader.ReadBoolean();
                r.IsPlastic = reader.ReadBoolean();
                // The except flag and associated UIDs are in the stream only for plastic regions.
                if (r.IsPlastic)
                {
                    r.IsExcept = reader.ReadBoolean();
                    int n = reader.ReadInt32();
                    for (int i = 0; i < n; i++)
                        r.AssociatedNodeIDs.Add(reader.ReadString());
                }
                r.IsRefinement = reader.ReadBoolean();
                if (r.IsRefinement)
                {
                    r.IsUsed = reader.ReadBoolean();
                    r.RefinementSettings = readProperty(reader, messages);
                }
                r.HasSub = reader.ReadBoolean();
                if (r.HasSub)
                {
                    r.SubMeshID = reader.ReadInt32();
                    // Each face is written as its number, a count, then that many numbers.
                    r.FaceTree = new EntityOperators.Map.KeyedHashset<int, int>();
                    int faces = reader.ReadInt32();
                    for (int i = 0; i < faces; i++)
                    {
                        int face = reader.ReadInt32();
                        int n = reader.ReadInt32();
                        // A face number that appears twice replaces the set read for it before.
                        r.FaceTree[face] = new HashSet<int>();
                        for (int j = 0; j < n; j++)
                            r.FaceTree[face].Add(reader.ReadInt32());
                    }
                }
                r.IsImprint = reader.ReadBoolean();
                if (r.IsImprint)
                {
                    r.Seed = ReadOptional(reader);
                    int n = reader.ReadInt32();
                    // A negative count marks "no map" and leaves the list null.
                    if (n >= 0)
                    {
                        r.TriangleToSeedTriangle = new List<int>(n);
                        for (int i = 0; i < n; i++)
                            r.TriangleToSeedTriangle.Add(reader.ReadInt32());
                    }
                }
            }

            r.IsOperation = reader.ReadBoolean();
            if (r.IsOperation)
            {
                // A flag says whether a duration follows; its two stages are read in constructor
                // argument order, since C# evaluates arguments left to right.
                if (reader.ReadBoolean())
                    r.Duration = new BoundaryApplicationDuration(readStage(reader), readStage(reader));
                r.IsApplicator = reader.ReadBoolean();
                if (r.IsApplicator)
                {
                    r.AppliedProperty = readProperty(reader, messages);
                    int n = reader.ReadInt32();
                    for (int i = 0; i < n; i++)
                        r.Pieces.Add(Tuple.Create(ReadOptional(reader), (EntityLevel)reader.ReadInt32(), reader.ReadInt32()));
                }
            }
            return r;
        }

        /// <summary>
        /// Reads what the graph itself holds beyond its nodes (nothing here; a program's graph adds
        /// its own).
        /// </summary>
        protected virtual void readGraphData(BinaryReader reader)
        {
        }

        /// <summary>
        /// Called once every node is in the graph.
        /// </summary>
        protected virtual void afterRead(IList<CAD3DNode> nodes)
        {
        }

        /// <summary>
        /// Reads a stage written by <see cref="NodeWriter"/>: the project's stage with its UID, else
        /// the one at its place.
        /// </summary>
        protected Stage readStage(BinaryReader reader)
        {
            // A stage is saved as its text followed by its index in the project.
            string text = reader.ReadString();
            int index = reader.ReadInt32();
            // The text is tried first and the index only as a fallback. Example: with 3 stages,
            // index 2 gives the third stage, while index 5 gives null.
            Stage s = XMLValues.StageFromText(text, _project);
            if (s == null && index >= 0 && index < _project.Stages.Count)
                s = _project.Stages[index];
            return s;
        }

        /// <summary>
        /// Reads a property reference written by <see cref="NodeWriter"/>.
        /// </summary>
        protected PropertyData readProperty(BinaryReader reader, List<string> messages)
        {
            // Kind 0 means no property, kind 2 a default property rebuilt from its ID and a color,
            // and any other kind a project property found by ID.
            byte kind = reader.ReadByte();
            if (kind == 0)
                return null;
            string id = reader.ReadString();
            if (kind == 2)
            {
                // The bytes are read as alpha, red, green and blue, matching the order of
                // `FromArgb`'s parameters.
                byte a = reader.ReadByte(), r = reader.ReadByte(), g = reader.ReadByte(), b = reader.ReadByte();
                return _graph.GetDefaultProperty(id, System.Windows.Media.Color.FromArgb(a, r, g, b));
            }
            PropertyData p = findProperty(id);
            if (p == null)
                messages.Add("The property " + id + " is not in the project.");
            return p;
        }

        /// <summary>
        /// The property of the project with the ID, or null.
        /// </summary>
        protected virtual PropertyData findProperty(string id)
        {
            return XMLValues.PropertyFromID(id, _project);
        }

        #region Nodes

        /// <summary>
        /// Makes the node of the record's kind through its constructor, given the record's values
        /// (<see cref="parameterValue"/>); null for a kind that is not known.
        /// </summary>
        protected virtual CAD3DNode createNode(NodeRecord r)
        {
            // Only types in the node assembly are found; a name that is missing, abstract or not a
            // node gives null, and `read` then stops.
            Type type = typeof(CAD3DNode).Assembly.GetType(r.TypeName);
            if (type == null || type.IsAbstract || !typeof(CAD3DNode).IsAssignableFrom(type))
                return null;
            // A constructor that takes the UID is preferred (a kind may have one for reading).
            ConstructorInfo ctor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(c => c.IsPublic || c.IsAssembly)
                .OrderByDescending(c => c.GetParameters().Any(p => p.Name == "uid"))
                .ThenByDescending(c => c.IsPublic)
                .ThenByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null)
                return null;
            // Every parameter is filled from the record by name and type through `parameterValue`.
            object[] args = ctor.GetParameters().Select(p => parameterValue(p, r)).ToArray();
            // An exception in the constructor comes out as `TargetInvocationException`.
            return (CAD3DNode)ctor.Invoke(args);
        }

        /// <summary>
        /// The value a constructor parameter of a node kind gets from the record: the UID and
        /// name, the geometry, the graph, the parent operation and geometry, the applied property,
        /// duration and pieces of an operation. Settings of a kind that the record does not hold
        /// get the type's default.
        /// </summary>
        protected virtual object parameterValue(ParameterInfo p, NodeRecord r)
        {
            Type t = p.ParameterType;
            // Only parents already made, that is earlier in the stream, resolve here; the others
            // are dropped.
            var parents = r.Parents.Select(getReadNode).Where(n => n != null).ToList();
            if (t == typeof(string))
                return p.Name == "uid" ? r.UID : p.Name == "name" ? r.Name : null;
            if (typeof(Entity).IsAssignableFrom(t))
            {
                // `origEnt` gets the original entity; any other entity parameter gets the clean
                // one, else the original. An entity of the wrong type gives null.
                Entity e = p.Name == "origEnt" ? r.Entity : r.CleanEntity ?? r.Entity;
                return t.IsInstanceOfType(e) ? e : null;
            }
            if (typeof(CAD3DGraph).IsAssignableFrom(t))
                return t.IsInstanceOfType(_graph) ? _graph : null;
            // Tested after the graph, so a parameter that would accept either type gets the graph.
            if (t.IsInstanceOfType(_project))
                return _project;
            // The first already-made parent of the parameter's type, or null.
            if (typeof(OperationNode).IsAssignableFrom(t))
                return parents.FirstOrDefault(t.IsInstanceOfType);
            if (typeof(GeometryNode).IsAssignableFrom(t))
            {
                // A `seed` parameter gets the node named by the record's seed UID, when one was
                // saved.
                if (p.Name == "seed" && r.Seed != null)
                    return getReadNode(r.Seed);
                return parents.FirstOrDefault(t.IsInstanceOfType);
            }
            // An array of a geometry type gets every already-made parent of that element type, in
            // saved parent order.
            if (t.IsArray && typeof(GeometryNode).IsAssignableFrom(t.GetElementType()))
            {
                var items = parents.Where(t.GetElementType().IsInstanceOfType).ToList();
                Array array = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(items[i], i);
                return array;
            }
            // This matches any type a `List<GeometryNode>` can be assigned to, such as
            // `IEnumerable<GeometryNode>`.
            if (t.IsAssignableFrom(typeof(List<GeometryNode>)))
                return parents.OfType<GeometryNode>().ToList();
            // A piece whose UID is not yet read gets a null geometry node.
            if (t.IsAssignableFrom(typeof(List<EntityPiece>)))
                return r.Pieces.Select(piece => new EntityPiece(getReadNode(piece.Item1) as GeometryNode, piece.Item2, piece.Item3)).ToList();
            if (typeof(PropertyData).IsAssignableFrom(t))
            {
                // An applicator gets its applied property and a refinement its settings; a type
                // mismatch gives null.
                PropertyData prop = r.IsApplicator ? r.AppliedProperty : r.IsRefinement ? r.RefinementSettings : null;
                return t.IsInstanceOfType(prop) ? prop : null;
            }
            if (t == typeof(BoundaryApplicationDuration))
                return r.Duration == null ? null : new BoundaryApplicationDuration(r.Duration);
            // A `Stage` parameter named `removalStage` gets the removal stage; any other gets the
            // installation stage.
            if (t == typeof(Stage))
                return p.Name == "removalStage" ? r.Duration?.RemovalStage : r.Duration?.InstallationStage;
            // Always given as faces with an empty number list.
            if (t == typeof(Tuple<Entity, EntityLevel, List<int>>))
                return Tuple.Create(r.CleanEntity ?? r.Entity, EntityLevel.FACE, new List<int>());
            if (t == typeof(BoreholeContainer))
                return _graph.borehole_container;
            if (t.IsAssignableFrom(typeof(List<Point3D>)))
                return EntityPoints(r.CleanEntity ?? r.Entity);
            // Given only when a triangle map was saved; otherwise the default below applies.
            if (t.IsAssignableFrom(typeof(List<int>)) && r.TriangleToSeedTriangle != null)
                return r.TriangleToSeedTriangle;
            if (t == typeof(bool) && p.Name == "hideFromVisibilityTree")
                return r.Hidden;
            // Value types get their default (0, false) and reference types null;
            // `restoreCommonData` then puts the record's data back.
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        /// <summary>
        /// Gives the made node the record's own data, whatever its constructor did.
        /// </summary>
        protected virtual void restoreCommonData(NodeRecord r)
        {
            CAD3DNode node = r.Node;
            // The record's values overwrite whatever the constructor set.
            node.UID = r.UID;
            node.Name = r.Name;
            node.Role = r.Role;
            node.NodeType = r.NodeType;
            node.FileLabel = r.FileLabel;

            if (node is GeometryNode g)
            {
                // The first call sets both entities to the original one; the second sets only the
                // clean one. The result is exactly the two saved entities, nulls included, and no
                // change event is raised.
                g.setCleanEntity(r.Entity, false, false);
                g.setCleanEntity(r.CleanEntity, true, false);
                if (r.EntityDataIsNode && r.CleanEntity != null)
                    r.CleanEntity.EntityData = g;
                g.hide_from_visibility_tree = r.Hidden;
                g.IsVisibleOverride = r.VisibleOverride;
                // Only stages with their own saved property are filled; the other stages then take
                // the latest earlier value through `StageDictionary.Missing`.
                g.AppliedProperties.Clear();
                foreach (var sp in r.AppliedProperties)
                    g.AppliedProperties[sp.Item1] = sp.Item2;
                // The sub-entity list is rebuilt from the saved face map and sub-mesh, or removed
                // when none was saved.
                g.Sub = r.HasSub ? new SubEntityList(g, true, r.FaceTree, r.SubMesh) : null;
                if (g is BoundaryApplicationGeometryNode ba)
                    ba.IsFlipped = r.IsFlipped;
                if (g is PlasticRegionNode plastic)
                {
                    plastic.IsExcept = r.IsExcept;
                    plastic.AssociatedNodeIDs.Clear();
                    foreach (string id in r.AssociatedNodeIDs)
                        plastic.AssociatedNodeIDs.Add(id);
                }
                if (g is MeshRefinementNode refinement)
                {
                    refinement.IsUsed = r.IsUsed;
                    refinement.Settings = r.RefinementSettings as MeshRefinementSettings;
                }
            }

            // Operation data is applied only when the record says it was saved.
            if (node is OperationNode op && r.IsOperation)
            {
                op.Duration = r.Duration == null ? null : new BoundaryApplicationDuration(r.Duration);
                if (op is PropertyApplicatorNode applicator)
                {
                    applicator.AppliedProperty = r.AppliedProperty;
                    // Cleared first, so pieces added by a constructor are not duplicated.
                    applicator.SubEntityPieces.Clear();
                    foreach (var piece in r.Pieces)
                        applicator.SubEntityPieces.Add(new EntityPiece(getReadNode(piece.Item1) as GeometryNode, piece.Item2, piece.Item3));
                }
            }
        }

        /// <summary>
        /// Gives the node exactly the saved parents and children, in their order.
        /// </summary>
        private void restoreLinks(NodeRecord r, List<string> messages)
        {
            // The lists are filled directly, not through `addChild` or `addParent`, so neither
            // side is added twice. Each node's own record gives it both its parents and its
            // children, in saved order.
            r.Node.Parents.Clear();
            foreach (string uid in r.Parents)
            {
                CAD3DNode parent = getReadNode(uid);
                if (parent == null)
                    messages.Add("A parent of " + r.Name + " is missing.");
                else
                    r.Node.Parents.Add(parent);
            }
            r.Node.Children.Clear();
            foreach (string uid in r.Children)
            {
                // A saved null child is kept as a placeholder; only a UID that resolves to nothing
                // is reported.
                CAD3DNode child = uid == null ? null : getReadNode(uid);
                if (uid != null && child == null)
                    messages.Add("A child of " + r.Name + " is missing.");
                else
                    r.Node.Children.Add(child);
            }
        }

        #endregion

        #region Entities

        /// <summary>
        /// The points of an entity (a path's vertices); an empty list for none.
        /// </summary>
        public static List<Point3D> EntityPoints(Entity entity)
        {
            // Other kinds of entity, and null, give an empty list.
            switch (entity)
            {
                case Mesh mesh:
                    return mesh.Vertices.ToList();
                case LinearPath path:
                    return path.Vertices.ToList();
                case Point point:
                    return new List<Point3D> { point.Position };
                case PointListEntity list:
                    return list.Vertices.ToList();
                default:
                    return new List<Point3D>();
            }
        }

        /// <summary>
        /// Reads a string written by <see cref="NodeWriter.WriteOptional"/>.
        /// </summary>
        public static string ReadOptional(BinaryReader reader)
        {
            // A false flag stands for a null string.
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        /// <summary>
        /// An entity from its record's bytes.
        /// </summary>
        public static Entity EntityFromBytes(byte[] data)
        {
            // The memory stream is read-only, and both it and the reader are disposed when the
            // entity has been read.
            using (var ms = new MemoryStream(data, false))
            using (var reader = new BinaryReader(ms, Encoding.UTF8))
                return ReadEntity(reader);
        }

        /// <summary>
        /// Reads an entity written by <see cref="NodeWriter.WriteEntity"/>.
        /// </summary>
        public static Entity ReadEntity(BinaryReader reader)
        {
            // Each entity starts with its kind name; the data that follows depends on that kind.
            string kind = reader.ReadString();
            switch (kind)
            {
                case nameof(Mesh):
                case nameof(EdgyMesh):
                    {
                        List<Point3D> vertices = ReadPoints(reader);
                        int n = reader.ReadInt32();
                        var triangles = new List<IndexTriangle>(n);
                        for (int i = 0; i < n; i++)
                            triangles.Add(new IndexTriangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()));
                        var mesh = new Mesh(vertices, triangles);
                        // Mesh and `EdgyMesh` share one layout; the latter is built around the
                        // read mesh.
                        return kind == nameof(EdgyMesh) ? new EdgyMesh(mesh) : mesh;
                    }
                case nameof(Solid):
                    // A solid holds a whole entity record of its own, read recursively and cast to
                    // a mesh.
                    return new Solid((Mesh)ReadEntity(reader));
                case nameof(LinearPath):
                    return new LinearPath(ReadPoints(reader));
                case nameof(Point):
                    // Only the first point is used; an empty list throws
                    // `ArgumentOutOfRangeException`, which the catch above takes as an
                    // `ArgumentException`.
                    return new Point(ReadPoints(reader)[0]);
                case nameof(MultiLinearPath):
                    {
                        int n = reader.ReadInt32();
                        var paths = new List<LinearPath>(n);
                        for (int i = 0; i < n; i++)
                            paths.Add(new LinearPath(ReadPoints(reader)));
                        return new MultiLinearPath(paths);
                    }
                case nameof(Curve):
                    return new Curve(ReadPoints(reader));
                case nameof(Region):
                    return new Region(ReadPoints(reader));
                case nameof(Surface):
                    {
                        List<Point3D> corners = ReadPoints(reader);
                        // A surface is saved as its four corners, passed in saved order.
                        return new Surface(corners[0], corners[1], corners[2], corners[3]);
                    }
                case nameof(Brep):
                    return new Brep(ReadPoints(reader));
                case nameof(FastPointCloud):
                    return new FastPointCloud(ReadPoints(reader));
                default:
                    // Thrown as `InvalidDataException`, which `ReadGeometryNodes` turns into a log
                    // message and false.
                    throw new InvalidDataException("The geometry of kind " + kind + " cannot be read.");
            }
        }

        private static List<Point3D> ReadPoints(BinaryReader reader)
        {
            // Points are a count followed by x, y and z doubles for each point.
            int n = reader.ReadInt32();
            var points = new List<Point3D>(n);
            for (int i = 0; i < n; i++)
                points.Add(new Point3D(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble()));
            return points;
        }

        #endregion
    }
}
