using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using RS3;

namespace RFC
{
    /// <summary>
    /// The water pressure on the two faces of one joint element: for each node pair (the node of
    /// face 1, the node of face 0, the pressure), the element's normal and the stage factors it is
    /// written with.
    /// </summary>
    public class JointTraction
    {
        public JointTraction(int elementID, IEnumerable<Tuple<int, int, double>> nidJidMu, Vector3D normal)
        {
            ElementID = elementID;
            NIDJIDMu = nidJidMu.ToList();
            Normal = normal;
        }

        /// <summary>
        /// The joint element's ID in the compute file.
        /// </summary>
        public int ElementID { get; private set; }

        /// <summary>
        /// For each node pair: the node of face 1, the node of face 0 and the pressure.
        /// </summary>
        public IEnumerable<Tuple<int, int, double>> NIDJIDMu { get; private set; }

        /// <summary>
        /// The element's normal.
        /// </summary>
        public Vector3D Normal { get; private set; }

        /// <summary>
        /// The factor that takes the traction off when its element is removed: minus the factor
        /// applied until then.
        /// </summary>
        public double AppliedFactorAtRemoval { get; set; }

        /// <summary>
        /// The change of the traction's factor at the stage being written.
        /// </summary>
        public double DeltaStageFactor { get; set; }
    }

    /// <summary>
    /// Follows, over one compute-file write, the joint elements (of joint surfaces and of liner
    /// interfaces) written with their interface properties, and gives the water tractions on
    /// their faces to add and to take off at each stage.
    /// </summary>
    public class JointTractionProcessor
    {
        /// <summary>
        /// The joint elements in the compute file with their interface properties, by element ID.
        /// </summary>
        private readonly Dictionary<int, Tuple<object, InterfaceData>> _elements = new Dictionary<int, Tuple<object, InterfaceData>>();

        /// <summary>
        /// The tractions in the compute file with the factor applied so far, by element ID.
        /// </summary>
        private readonly Dictionary<int, Tuple<JointTraction, double>> _applied = new Dictionary<int, Tuple<JointTraction, double>>();

        private readonly List<JointTraction> _removed = new List<JointTraction>();

        private JointTractionProcessor()
        {
        }

        /// <summary>
        /// A processor for a write of the project's compute file.
        /// </summary>
        public static JointTractionProcessor Create(RS3Project project)
        {
            return new JointTractionProcessor { _project = project };
        }

        private RS3Project _project;

        /// <summary>
        /// Follows a joint element written to the compute file.
        /// </summary>
        public void Add(JointElement je, InterfaceData data)
        {
            _elements[je.eID] = new Tuple<object, InterfaceData>(je, data);
        }

        /// <summary>
        /// Follows a liner interface element written to the compute file.
        /// </summary>
        public void Add(LinerInterfaceElement lie, InterfaceData data)
        {
            _elements[lie.eID] = new Tuple<object, InterfaceData>(lie, data);
        }

        /// <summary>
        /// A joint element whose nodes changed, with its interface property.
        /// </summary>
        public void Update(JointElement je, InterfaceData data)
        {
            _elements[je.eID] = new Tuple<object, InterfaceData>(je, data);
        }

        /// <summary>
        /// Stops following the element; its traction, if it has one, is to be taken off.
        /// </summary>
        public void Remove(int eID)
        {
            _elements.Remove(eID);
            if (_applied.TryGetValue(eID, out var applied))
            {
                _applied.Remove(eID);
                applied.Item1.AppliedFactorAtRemoval = -applied.Item2;
                _removed.Add(applied.Item1);
            }
        }

        /// <summary>
        /// The tractions to take off since the last call.
        /// </summary>
        public IEnumerable<JointTraction> Remove()
        {
            var removed = _removed.ToList();
            _removed.Clear();
            return removed;
        }

        /// <summary>
        /// The tractions to add at the stage, with the change of their factors; none when no joint
        /// element is followed.
        /// </summary>
        public IEnumerable<JointTraction> TractionsToAdd(Stage s)
        {
            var added = new List<JointTraction>();
            if (!_elements.Any())
                return added;
            IMesh3D mesh = _project.GetFEMesh;
            foreach (var kv in _elements.OrderBy(kv => kv.Key))
            {
                List<int> unjointed, face1, face0;
                if (kv.Value.Item1 is JointElement je)
                {
                    unjointed = je.Unjointed;
                    face1 = je.nIDs.ToList();
                    face0 = je.jIDs.ToList();
                }
                else if (kv.Value.Item1 is LinerInterfaceElement lie && lie.nIDs.Count == 2 * lie.nIDs_unjointed.Count)
                {
                    unjointed = lie.nIDs_unjointed;
                    face1 = lie.nIDs.Take(unjointed.Count).ToList();
                    face0 = lie.nIDs.Skip(unjointed.Count).ToList();
                }
                else
                    continue;
                List<double> mu = pore_pressures(mesh, unjointed, s);
                Point3D a = mesh.Nodes[unjointed[0]], b = mesh.Nodes[unjointed[1]], c = mesh.Nodes[unjointed[2]];
                var normal = Vector3D.Cross(new Vector3D(a, b), new Vector3D(a, c));
                normal.Normalize();
                var total = new JointTraction(kv.Key, mu.Select((m, i) => Tuple.Create(face1[i], face0[i], m)), normal) { DeltaStageFactor = 1 };
                // An applied traction changes by the change of its pressures.
                List<double> change = _applied.TryGetValue(kv.Key, out var applied) ? mu.Select((m, i) => m - applied.Item1.NIDJIDMu.ElementAt(i).Item3).ToList() : mu;
                if (change.All(m => Math.Abs(m) < 1e-12))
                    continue;
                added.Add(applied == null ? total : new JointTraction(kv.Key, change.Select((m, i) => Tuple.Create(face1[i], face0[i], m)), normal) { DeltaStageFactor = 1 });
                _applied[kv.Key] = Tuple.Create(total, 1.0);
            }
            return added;
        }

        /// <summary>
        /// The water pressure at each of the face's nodes at the stage, from the phreatic condition
        /// of the volume of the face's first element: none without water; the depth below the
        /// water surface times the pore fluid's unit weight for a water surface; the user's pore
        /// pressure, or Ru times the vertical stress of the volume's own weight; the PWP point
        /// sets' pressure of the node at the stage; and the depth below the mesh faces of a PWP
        /// interpolation surface times the pore fluid's unit weight (the surface's own pressure
        /// being the solver's, it is taken as none).
        /// </summary>
        private List<double> pore_pressures(IMesh3D mesh, List<int> face, Stage s)
        {
            IReadOnlyList<int> elements = mesh.GetElementsConnectedToFace(face.Take(3).ToList());
            var volume = elements.Count == 0 ? null : _project.GeomGraph.getNodeFromID(mesh.GetGeometryNodeUID(elements[0])) as GeometryNode;
            PhreaticCondition pc = volume == null ? null : _project.GetPhreaticCondition(volume, s);
            if (pc == null || pc.Type == PhreaticCondition.WaterType.DISABLED)
                return face.Select(n => 0.0).ToList();
            switch (pc.Type)
            {
                case PhreaticCondition.WaterType.USER_DEFINED_VALUE:
                    if (pc.UserDefinedType == PhreaticCondition.ParameterType.PORE_PRESSURE)
                        return face.Select(n => pc.UserDefinedValue).ToList();
                    return ru_pore_pressures(mesh, face, volume, s, pc.UserDefinedValue);
                case PhreaticCondition.WaterType.PWP_POINT_SET:
                    if (_pwp_point_sets == null)
                    {
                        _pwp_point_sets = new PWPPointSetBuilder(_project);
                        _pwp_point_sets.RunComputation();
                    }
                    List<double> pp = _pwp_point_sets.pp_by_stage.TryGetValue(s, out var at_stage) ? at_stage : new List<double>();
                    return face.Select(n => n < pp.Count ? pp[n] : 0.0).ToList();
                case PhreaticCondition.WaterType.PWP_INTERPOLATION_SURFACE:
                    var surface = _project.GeomGraph.getNodeFromID(pc.UID) as BoundaryApplicationGeometryNode;
                    if (surface == null || !mesh.GetFacesOn(surface, out List<List<int>> surface_faces) || surface_faces.Count == 0)
                        return face.Select(n => 0.0).ToList();
                    var faces_mesh = new devDept.Eyeshot.Entities.Mesh(surface_faces.SelectMany(f => f.Take(3)).Select(n => mesh.Nodes[n]).ToList(),
                        surface_faces.Select((f, i) => new IndexTriangle(3 * i, 3 * i + 1, 3 * i + 2)).ToList());
                    return face.Select(n => RS3LoadConditions.GetPorePressureFromWaterSurface(_project, mesh.Nodes[n], surface, faces_mesh)).ToList();
            }
            var water = _project.GeomGraph.getNodeFromID(pc.UID) as GeometryNode;
            devDept.Eyeshot.Entities.Mesh water_mesh = water == null ? null : Geometer.ConvertToMesh(water.CleanEntity);
            return face.Select(n => RS3LoadConditions.GetPorePressureFromWaterSurface(_project, mesh.Nodes[n], water, water_mesh)).ToList();
        }

        private PWPPointSetBuilder _pwp_point_sets;

        /// <summary>
        /// The stresses of each volume's own weight, by the volume's unique ID.
        /// </summary>
        private readonly Dictionary<string, StressBuilderForRU> _ru_stresses = new Dictionary<string, StressBuilderForRU>();

        /// <summary>
        /// Ru times the vertical stress that the volume's own weight gives each node at the stage
        /// (none when the volume's material does not load the body force).
        /// </summary>
        private List<double> ru_pore_pressures(IMesh3D mesh, List<int> face, GeometryNode volume, Stage s, double ru)
        {
            var mat = volume.AppliedProperties[s] as MaterialData;
            if (mat == null || !(mat.InitialConditions.InitialElementLoading == InitialElementLoading.BODY_FORCE_ONLY ||
                mat.InitialConditions.InitialElementLoading == InitialElementLoading.BOTH_FIELD_AND_BODY))
                return face.Select(n => 0.0).ToList();
            if (!_ru_stresses.TryGetValue(volume.UID, out StressBuilderForRU builder))
            {
                builder = new StressBuilderForRU(_project);
                builder.Configure(false, mesh.GetMeshElements(volume.UID).ToList());
                _ru_stresses.Add(volume.UID, builder);
            }
            int index = _project.getIndex(s);
            var stresses = builder.CalculateStress(face.Select(n => Tuple.Create(n, index, mat)).ToList(), true);
            return face.Select(n => stresses.TryGetValue(n, out var stress) ? -stress.sigzz * ru : 0.0).ToList();
        }
    }

    /// <summary>
    /// An error while writing the joint tractions of the compute file.
    /// </summary>
    public class JointTractionWriterException : ComputeFileWritingException
    {
        public JointTractionWriterException() : base("Error writing the joint tractions")
        {
        }
    }

    /// <summary>
    /// An error while writing the bolts of the compute file.
    /// </summary>
    public class BoltWriterException : ComputeFileWritingException
    {
        public BoltWriterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
