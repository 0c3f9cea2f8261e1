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
            return new JointTractionProcessor();
        }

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
            if (!_elements.Any())
                return new List<JointTraction>();
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
