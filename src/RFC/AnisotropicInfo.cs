using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// The failure of one anisotropic (joint or weakness-plane) strength at a Gauss point: which
    /// strength type and domain failed, the normal of the failed plane and the kind of failure.
    /// </summary>
    public class AnisotropicInfo
    {
        public AnisotropicInfo(ulong typeIndex, ulong domainIndex, Vector3D planeNormal, int failureType)
        {
            TypeIndex = typeIndex;
            DomainIndex = domainIndex;
            PlaneNormal = planeNormal;
            FailureType = failureType;
        }

        /// <summary>
        /// The index of the anisotropic strength type (for the legacy joint bits, the joint set 0-2).
        /// </summary>
        public ulong TypeIndex { get; private set; }

        /// <summary>
        /// The index of the domain of the strength type.
        /// </summary>
        public ulong DomainIndex { get; private set; }

        /// <summary>
        /// The normal of the plane that failed.
        /// </summary>
        public Vector3D PlaneNormal { get; private set; }

        /// <summary>
        /// The kind of failure: 1 shear, 2 tension.
        /// </summary>
        public int FailureType { get; private set; }
    }
}
