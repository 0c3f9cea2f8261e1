using System.Collections.Generic;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// How a model is meshed: the element shape, and whether the mesh mixes element orders.
    /// </summary>
    public partial class MeshSettings : IXMLConvertible
    {
        /// <summary>
        /// Writes the settings (see <see cref="XMLValues"/>).
        /// </summary>
        public XObjectElement toXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            return XMLValues.WriteMembers(this, xSettings, xDoc);
        }

        /// <summary>
        /// Reads the settings <see cref="toXML"/> wrote; a setting the element lacks keeps its value.
        /// </summary>
        public void fromXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xSettings, xDoc, null);
        }

        /// <summary>
        /// The shapes of finite element.
        /// </summary>
        public enum ElementShape
        {
            /// <summary>A 4-noded tetrahedron.</summary>
            Tetrahedron,

            /// <summary>A 10-noded tetrahedron.</summary>
            QuadraticTetrahedron,
        }

        /// <summary>
        /// Settings of a new project: 4-noded tetrahedra, not hybrid.
        /// </summary>
        public MeshSettings()
        {
            ElementType = ElementShape.Tetrahedron;
        }

        /// <summary>
        /// A copy of the settings.
        /// </summary>
        public MeshSettings(MeshSettings other)
        {
            ElementType = other.ElementType;
            IsHybrid = other.IsHybrid;
        }

        public ElementShape ElementType { get; set; }

        /// <summary>
        /// Whether only the higher-order regions get quadratic elements, the rest linear ones.
        /// </summary>
        public bool IsHybrid { get; set; }

        /// <summary>
        /// Whether the elements are tetrahedra (of either order).
        /// </summary>
        public bool IsTetMesh()
        {
            return ElementType == ElementShape.Tetrahedron || ElementType == ElementShape.QuadraticTetrahedron;
        }
    }

    /// <summary>
    /// Options for preparing the volumes' geometry before they are meshed.
    /// </summary>
    public partial class MeshPreProcessingOptions : ISerialHierarchicalConvertible
    {
        public MeshPreProcessingOptions()
        {
        }

        /// <summary>
        /// A copy of the options.
        /// </summary>
        public MeshPreProcessingOptions(MeshPreProcessingOptions other)
        {
        }

        /// <summary>
        /// The number of options written to a project file; the options class has none yet.
        /// </summary>
        private const int OptionCount = 0;

        /// <summary>
        /// Writes the number of options, then the options (none yet).
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(OptionCount);
            return shObject;
        }

        /// <summary>
        /// Reads the options in the layout of <see cref="toSerialObject"/>.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            int count = shObject.ReadInt32();
            if (count != OptionCount)
                throw new System.IO.InvalidDataException("Unknown mesh preprocessing options.");
        }

        /// <summary>
        /// Reads the options from an old project file's binary stream (the layout of
        /// <see cref="toSerialObject"/>).
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, System.Collections.Generic.Dictionary<string, object> idToObjectMap)
        {
            int count = reader.ReadInt32();
            if (count != OptionCount)
                throw new System.IO.InvalidDataException("Unknown mesh preprocessing options.");
        }
    }

    /// <summary>
    /// How the mesh is refined in a refinement region.
    /// </summary>
    public partial class MeshRefinementSettings : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "MeshRefinementParameters";

        /// <summary>
        /// How the element size changes away from the region.
        /// </summary>
        public enum DistributionType
        {
            PERCENT,
        }

        /// <summary>
        /// Which measure of an element's size is compared with the mesh size.
        /// </summary>
        public enum MetricType
        {
            MAXIMUM,
        }

        public MeshRefinementSettings(double meshSize, double meshRatio, DistributionType distributionMethod, double percent, MetricType metricType)
        {
            MeshSize = meshSize;
            MeshRatio = meshRatio;
            DistributionMethod = distributionMethod;
            Percent = percent;
            Metric = metricType;
        }

        /// <summary>
        /// The element size in the region.
        /// </summary>
        public double MeshSize { get; set; }

        /// <summary>
        /// The ratio of element sizes across the region's transition.
        /// </summary>
        public double MeshRatio { get; set; }

        public DistributionType DistributionMethod { get; set; }

        /// <summary>
        /// The transition's extent, in percent.
        /// </summary>
        public double Percent { get; set; }

        public MetricType Metric { get; set; }
    }
}

namespace RFC.IO
{
    /// <summary>
    /// The mesh data queried from a project file's database, for a mesher to load.
    /// </summary>
    public partial class MeshDataStoreForLoading
    {
        /// <summary>
        /// The settings the mesh was made with.
        /// </summary>
        public MeshSettings mesh_settings { get; set; }

        /// <summary>
        /// The node positions, by node index.
        /// </summary>
        public List<Point3D> nodes { get; } = new List<Point3D>();

        /// <summary>
        /// Each element's node indices, by element index.
        /// </summary>
        public List<List<int>> elements { get; } = new List<List<int>>();

        /// <summary>
        /// The unique ID of each element's volume ("" for none), by element index.
        /// </summary>
        public List<string> element_volume_uids { get; } = new List<string>();

        /// <summary>
        /// The node indices of each surface face.
        /// </summary>
        public List<List<int>> faces { get; } = new List<List<int>>();

        /// <summary>
        /// The elements next to each surface face, in the order of <see cref="faces"/>.
        /// </summary>
        public List<List<int>> face_elements { get; } = new List<List<int>>();

        /// <summary>
        /// The mesh's support, joint and discharge data, as a binary stream.
        /// </summary>
        public byte[] raw_support_data { get; set; }
    }
}
