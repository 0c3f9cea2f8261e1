using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// Builds initial stresses at sampling locations of the mesh (element centres or element
    /// nodes). For each location it casts a vertical ray up through the meshed volumes and keeps,
    /// for each volume, the stretches of the column that lie in it; each element gets its material
    /// at every stage. The gravity stress of a location is then the weight of the column above it.
    /// Stresses are in the solver's sign (compression negative).
    /// </summary>
    public class StressBuilder
    {
        protected RS3Project _project;

        /// <summary>
        /// The meshed volumes, indexed by the leaf IDs of <see cref="StressLocation.BoundaryDistance"/>.
        /// </summary>
        protected IList<GeometryNode> _leaves = new List<GeometryNode>();

        /// <summary>
        /// The height of the column above a location that reaches the top of the model from its bottom.
        /// </summary>
        protected double _box_size_z;

        /// <summary>
        /// The triangles of each meshed volume, by leaf ID, with their boxes.
        /// </summary>
        private List<LeafSurface> _leaf_surfaces = new List<LeafSurface>();

        /// <summary>
        /// Each location by its ID, and the node data of each location.
        /// </summary>
        private Dictionary<int, StressLocation> _locations_by_id = new Dictionary<int, StressLocation>();
        private Dictionary<int, NodeData> _data_by_location_id = new Dictionary<int, NodeData>();

        /// <summary>
        /// The stage whose materials fill the columns, while <see cref="CalculateStress"/> runs; -1
        /// otherwise.
        /// </summary>
        private int _stage_index = -1;

        public StressBuilder(RS3Project project)
        {
            _project = project;
        }

        /// <summary>
        /// The sampling locations, by element index (-1: all of them).
        /// </summary>
        public IndexedCollection<StressLocation> Locations { get; protected set; }

        /// <summary>
        /// The node data of every location, by element index (-1: all of them, in element order).
        /// </summary>
        public IndexedCollection<NodeData> AllData { get; protected set; }

        /// <summary>
        /// The node data of all locations, in element order.
        /// </summary>
        public List<NodeData> GetData()
        {
            return AllData?.Get(IndexedCollection<NodeData>.ALL);
        }

        /// <summary>
        /// Makes the locations (the centres of the elements, or their nodes) of the given elements
        /// (all when null), finds their columns and the elements' materials at each stage. Does
        /// nothing when the project has no mesh.
        /// </summary>
        public void Configure(bool centre_only = true, List<int> element_ids = null)
        {
            Locations = null;
            AllData = null;
            _locations_by_id.Clear();
            _data_by_location_id.Clear();
            IMesh3D mesh = _project?.GetFEMesh;
            if (mesh == null || mesh.IsEmpty())
                return;

            configure_leaves(mesh);
            Locations = ConfigureNodes(mesh, centre_only, element_ids);

            var leaf_of_uid = new Dictionary<string, GeometryNode>();
            foreach (GeometryNode leaf in _leaves)
                leaf_of_uid[leaf.UID] = leaf;

            AllData = new IndexedCollection<NodeData>();
            foreach (int e in Locations.Keys.ToList())
            {
                string uid = mesh.GetGeometryNodeUID(e);
                GeometryNode leaf = uid != null && leaf_of_uid.TryGetValue(uid, out GeometryNode g) ? g : null;
                foreach (StressLocation location in Locations.Get(e))
                {
                    if (!_locations_by_id.ContainsKey(location.ID))
                    {
                        _locations_by_id.Add(location.ID, location);
                        find_column(location);
                    }
                    var nd = new NodeData(e, centre_only ? -1 : location.ID);
                    for (int k = 0; k < _project.Stages.Count; k++)
                    {
                        if (leaf != null && getMaterial(leaf, _project.Stages[k], out MaterialData mat))
                            nd.StageMaterial[k] = mat;
                    }
                    if (!_data_by_location_id.ContainsKey(location.ID))
                        _data_by_location_id.Add(location.ID, nd);
                    AllData.Add(e, nd);
                }
            }
        }

        /// <summary>
        /// The locations of the given elements (all when null), by element index: each element's
        /// centre (with the element's index as ID), or each of its nodes (with the node's index as
        /// ID; a node shared by elements is one location).
        /// </summary>
        public static IndexedCollection<StressLocation> ConfigureNodes(IMesh3D mesh, bool centre_only, List<int> element_ids)
        {
            var locations = new IndexedCollection<StressLocation>();
            if (mesh == null)
                return locations;
            IEnumerable<int> elements = element_ids ?? Enumerable.Range(0, mesh.Elements.Count);
            var node_locations = new Dictionary<int, StressLocation>();
            foreach (int e in elements.Where(e => e >= 0 && e < mesh.Elements.Count))
            {
                if (centre_only)
                {
                    locations.Add(e, new StressLocation(mesh.GetElementCentre(e), e));
                    continue;
                }
                foreach (int n in mesh.Elements[e])
                {
                    if (!node_locations.TryGetValue(n, out StressLocation location))
                    {
                        Point3D p = mesh.Nodes[n];
                        node_locations.Add(n, location = new StressLocation(new Point3D(p.X, p.Y, p.Z), n));
                    }
                    locations.Add(e, location);
                }
            }
            return locations;
        }

        /// <summary>
        /// The box of the vertical column from the point up by the height.
        /// </summary>
        public static Rocscience.RTree.Rectangle getRect(Point3D p, double size_z)
        {
            if (p == null)
                return null;
            return new Rocscience.RTree.Rectangle(p.X, p.Y, p.X, p.Y, p.Z, p.Z + size_z);
        }

        /// <summary>
        /// The stresses at the given locations (by location ID: node indices after a
        /// <c>Configure(false, …)</c>), each for the given stage index and material; locations that
        /// were not configured, and materials that give no stress, are left out.
        /// </summary>
        public Dictionary<int, StressComponents> CalculateStress(List<Tuple<int, int, MaterialData>> locations_stages_materials, bool explicit_ground_surface_control)
        {
            var stresses = new Dictionary<int, StressComponents>();
            if (locations_stages_materials == null)
                return stresses;
            try
            {
                foreach (var (id, stage_index, material) in locations_stages_materials)
                {
                    if (!_locations_by_id.TryGetValue(id, out StressLocation location))
                        continue;
                    _data_by_location_id.TryGetValue(id, out NodeData nd);
                    _stage_index = stage_index;
                    StressComponents stress = calculate(location, nd, material, explicit_ground_surface_control);
                    if (stress == null)
                        continue;
                    stress.StageID = stage_index;
                    stress.NodeID = id;
                    stresses[id] = stress;
                }
            }
            finally
            {
                _stage_index = -1;
            }
            return stresses;
        }

        /// <summary>
        /// The stress at the location for the material: the gravity stress of its column.
        /// </summary>
        protected virtual StressComponents calculate(StressLocation location, NodeData node_data, MaterialData material, bool explicit_ground_surface_control)
        {
            return gravity_stress(location, node_data, material, explicit_ground_surface_control);
        }

        /// <summary>
        /// The material of the volume at the stage; false when it has none (excavated).
        /// </summary>
        protected virtual bool getMaterial(GeometryNode gn, Stage stg, out MaterialData mat)
        {
            mat = gn?.AppliedProperties[stg] as MaterialData;
            return mat != null;
        }

        /// <summary>
        /// The gravity field stress at the location, for an element of the material: the vertical
        /// stress is the weight of the column above it (the unit weights of the volumes' materials
        /// at the stage times the lengths of column in them) or, when the field stress gives a ground
        /// surface elevation and the control is not explicit, the overburden unit weight times the
        /// depth below that elevation; plus the ponded water load. The horizontal stresses are the
        /// field stress's ratios of it plus its locked-in stresses, along its horizontal directions.
        /// The material's own field stress is used when it has a gravity one.
        /// </summary>
        protected StressComponents gravity_stress(StressLocation location, NodeData node_data, MaterialData material, bool explicit_ground_surface_control, double ponded_water_load = 0)
        {
            if (location?.Centre == null || material == null || _project == null)
                return null;
            FieldStress field = material.UseCustomFieldStress && material.CustomFieldStress?.StressType == FieldStress.FieldStressType.FIELD_STRESS_GRAVITY
                ? material.CustomFieldStress : _project.FldStress;
            GravityFieldStress gravity = field.GravityStress;

            double vertical;
            if (!explicit_ground_surface_control && !gravity.UseActualGroundSurface)
                vertical = Math.Max(0, gravity.GroundSurfaceElevation - location.Centre.Z) * gravity.UnitWeightOfOverburden;
            else
                vertical = column_weight(location, stage_of(node_data, material));
            vertical += ponded_water_load;

            double h1 = gravity.StressRatioH1 * vertical + gravity.LockedInStressH1;
            double h2 = gravity.StressRatioH2 * vertical + gravity.LockedInStressH2;
            double trend = gravity.HorizontalStress1Trend * Math.PI / 180;
            double[] d1 = { Math.Sin(trend), Math.Cos(trend), 0 };
            double[] d2 = { Math.Cos(trend), -Math.Sin(trend), 0 };
            double[] d3 = { 0, 0, 1 };

            var stress = new StressComponents();
            get_stress_tensor(-h1, -h2, -vertical, d1, d2, d3,
                out stress.sigxx, out stress.sigyy, out stress.sigzz, out stress.sigxy, out stress.sigxz, out stress.sigyz);
            stress.kh1 = gravity.StressRatioH1;
            stress.kh2 = gravity.StressRatioH2;
            stress.lockedIn1 = gravity.LockedInStressH1;
            stress.lockedIn2 = gravity.LockedInStressH2;
            stress.H1Vector = new Point3D(d1[0], d1[1], d1[2]);
            return stress;
        }

        /// <summary>
        /// The unit vector of a principal stress direction (X east, Y north, Z up).
        /// </summary>
        protected double[] get_sigma_from_direction(PrincipalStressOrientation orientation)
        {
            double trend = orientation.Trend * Math.PI / 180;
            double plunge = orientation.Plunge * Math.PI / 180;
            return new[] { Math.Cos(plunge) * Math.Sin(trend), Math.Cos(plunge) * Math.Cos(trend), -Math.Sin(plunge) };
        }

        /// <summary>
        /// The Cartesian stress tensor of three principal stresses along three orthonormal
        /// directions: the sum of s_i d_i d_i^T.
        /// </summary>
        protected void get_stress_tensor(double s1, double s2, double s3, double[] d1, double[] d2, double[] d3,
            out double sxx, out double syy, out double szz, out double sxy, out double sxz, out double syz)
        {
            // Adding 0.0 turns a negative zero into zero.
            double c(int i, int j) => s1 * d1[i] * d1[j] + s2 * d2[i] * d2[j] + s3 * d3[i] * d3[j] + 0.0;
            sxx = c(0, 0);
            syy = c(1, 1);
            szz = c(2, 2);
            sxy = c(0, 1);
            sxz = c(0, 2);
            syz = c(1, 2);
        }

        #region Columns

        /// <summary>
        /// A meshed volume's triangles and box.
        /// </summary>
        private class LeafSurface
        {
            public List<Point3D[]> Triangles = new List<Point3D[]>();
            public double MinX, MinY, MinZ, MaxX, MaxY, MaxZ;
        }

        /// <summary>
        /// The meshed volumes (in the order of their first elements) with their triangles, and the
        /// height of the model.
        /// </summary>
        private void configure_leaves(IMesh3D mesh)
        {
            _leaves = mesh.ElementID_To_GeometryUID.OrderBy(e => e.Key).Select(e => e.Value).Distinct()
                .Select(uid => _project.RS3ModelGraph.getNodeFromID(uid) as GeometryNode)
                .Where(g => g != null).ToList();
            _leaf_surfaces = new List<LeafSurface>();
            double min_z = mesh.Nodes.Min(p => p.Z), max_z = mesh.Nodes.Max(p => p.Z);
            foreach (GeometryNode leaf in _leaves)
            {
                var surface = new LeafSurface();
                Mesh m = Geometer.ConvertToMesh(leaf.CleanEntity);
                if (m != null && m.Triangles.Length > 0)
                {
                    foreach (IndexTriangle t in m.Triangles)
                        surface.Triangles.Add(new[] { m.Vertices[t.V1], m.Vertices[t.V2], m.Vertices[t.V3] });
                    surface.MinX = m.Vertices.Min(v => v.X); surface.MaxX = m.Vertices.Max(v => v.X);
                    surface.MinY = m.Vertices.Min(v => v.Y); surface.MaxY = m.Vertices.Max(v => v.Y);
                    surface.MinZ = m.Vertices.Min(v => v.Z); surface.MaxZ = m.Vertices.Max(v => v.Z);
                    min_z = Math.Min(min_z, surface.MinZ);
                    max_z = Math.Max(max_z, surface.MaxZ);
                }
                _leaf_surfaces.Add(surface);
            }
            _box_size_z = Math.Max(1.0, 1.01 * (max_z - min_z));
        }

        /// <summary>
        /// Casts the vertical line through the location against each volume and keeps, as distances
        /// from the location, the stretches above it that lie inside the volume: along the line the
        /// crossings of a closed surface alternate between entering and leaving it.
        /// </summary>
        private void find_column(StressLocation location)
        {
            Point3D p = location.Centre;
            double tol = 1e-9 * Math.Max(1.0, _box_size_z);
            for (int leaf = 0; leaf < _leaf_surfaces.Count; leaf++)
            {
                LeafSurface s = _leaf_surfaces[leaf];
                if (s.Triangles.Count == 0 || s.MaxZ < p.Z || p.X < s.MinX - tol || p.X > s.MaxX + tol || p.Y < s.MinY - tol || p.Y > s.MaxY + tol)
                    continue;
                var crossings = new List<double>();
                foreach (Point3D[] t in s.Triangles)
                {
                    if (vertical_line_crosses(p.X, p.Y, t, out double z))
                        crossings.Add(z);
                }
                crossings.Sort();
                var distinct = new List<double>();
                foreach (double z in crossings)
                {
                    if (distinct.Count == 0 || z - distinct[distinct.Count - 1] > tol)
                        distinct.Add(z);
                }
                for (int i = 0; i + 1 < distinct.Count; i += 2)
                {
                    double low = Math.Max(distinct[i], p.Z), high = distinct[i + 1];
                    if (high - low > tol)
                        location.BoundaryDistance.Add(leaf, new Tuple<double, double>(low - p.Z, high - p.Z));
                }
            }
        }

        /// <summary>
        /// Whether the vertical line through (x, y) crosses the triangle (edges included), and the
        /// height where it does; a vertical triangle is never crossed.
        /// </summary>
        private static bool vertical_line_crosses(double x, double y, Point3D[] t, out double z)
        {
            z = 0;
            Point3D a = t[0], b = t[1], c = t[2];
            double det = (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y);
            double scale = Math.Abs(b.X - a.X) + Math.Abs(b.Y - a.Y) + Math.Abs(c.X - a.X) + Math.Abs(c.Y - a.Y);
            if (Math.Abs(det) <= 1e-12 * scale * scale)
                return false;
            double u = ((x - a.X) * (c.Y - a.Y) - (c.X - a.X) * (y - a.Y)) / det;
            double v = ((b.X - a.X) * (y - a.Y) - (x - a.X) * (b.Y - a.Y)) / det;
            const double eps = 1e-12;
            if (u < -eps || v < -eps || u + v > 1 + eps)
                return false;
            z = a.Z + u * (b.Z - a.Z) + v * (c.Z - a.Z);
            return true;
        }

        /// <summary>
        /// The weight of the column above the location at the stage: each stretch once, with the
        /// heaviest unit weight of the volumes it lies in (none for volumes without material).
        /// </summary>
        private double column_weight(StressLocation location, int stage_index)
        {
            if (stage_index < 0 || stage_index >= _project.Stages.Count)
                return 0;
            Stage stage = _project.Stages[stage_index];
            double weight = 0;
            foreach (IGrouping<Tuple<double, double>, int> stretch in location.BoundaryDistance.Reverse)
            {
                double gamma = 0;
                foreach (int leaf in stretch)
                {
                    if (leaf < _leaves.Count && getMaterial(_leaves[leaf], stage, out MaterialData mat))
                        gamma = Math.Max(gamma, mat.InitialConditions.UnitWeight);
                }
                weight += gamma * Math.Abs(stretch.Key.Item2 - stretch.Key.Item1);
            }
            return weight;
        }

        /// <summary>
        /// The stage index whose materials fill the column: the one <see cref="CalculateStress"/>
        /// is working on; otherwise the first stage after the last one already calculated for the
        /// node data at which the element has the material (the field stress builder calculates the
        /// stages of an element in order).
        /// </summary>
        private int stage_of(NodeData node_data, MaterialData material)
        {
            if (_stage_index >= 0)
                return _stage_index;
            if (node_data == null)
                return 0;
            int last = node_data.Calculations.Count > 0 ? node_data.Calculations.Max(c => c.StageID) : -1;
            for (int k = last + 1; k < _project.Stages.Count; k++)
            {
                if (node_data.StageMaterial.TryGetValue(k, out MaterialData m) && m == material)
                    return k;
            }
            foreach (var kv in node_data.StageMaterial.OrderBy(kv => kv.Key))
            {
                if (kv.Value == material)
                    return kv.Key;
            }
            return 0;
        }

        #endregion
    }
}
