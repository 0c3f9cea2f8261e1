using RFC;

namespace RS3
{
    /// <summary>
    /// The program's finite-element mesh: a mesh of the model's volumes with the generators of its
    /// support and discharge elements.
    /// </summary>
    public interface IMesh3D : IMesher3D
    {
        /// <summary>
        /// The generator of the support elements, or null when it has none.
        /// </summary>
        SupportElementGenerator SupportElements { get; }

        /// <summary>
        /// The generator of the discharge-section elements, or null when it has none.
        /// </summary>
        DischargeElementGenerator DischargeElements { get; }

        /// <summary>
        /// Makes the joint-element generator, once the mesh has a jointer.
        /// </summary>
        void InitializeJointElementGenerator();

        /// <summary>
        /// The work done on the mesh once a compute file of it has been written.
        /// </summary>
        void postComputefile();
    }
}
