namespace RFC
{
    /// <summary>
    /// How a model is meshed: the element shape, and whether the mesh mixes element orders.
    /// </summary>
    public partial class MeshSettings
    {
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

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            throw new System.NotImplementedException("Project files");
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            throw new System.NotImplementedException("Project files");
        }

        /// <summary>
        /// Reads the options from an old project file's binary stream.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, System.Collections.Generic.Dictionary<string, object> idToObjectMap)
        {
            throw new System.NotImplementedException("Project files");
        }
    }

    /// <summary>
    /// How the mesh is refined in a refinement region.
    /// </summary>
    public partial class MeshRefinementSettings
    {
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
        /// The mesh's support, joint and discharge data, as a binary stream.
        /// </summary>
        public byte[] raw_support_data { get; set; }
    }
}
