namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Finds the base material of a generalized anisotropic function (a closure's state, kept
        /// as the strength writer uses it).
        /// </summary>
        private class AnisotropicBaseMaterialFinder
        {
            public GeneralizedAnisotropicStrengthFunction anisotropic_function;

            /// <summary>
            /// Whether the material is the function's base material.
            /// </summary>
            public bool FindByID(MaterialData m)
            {
                return m.ID == anisotropic_function.BaseMaterialID;
            }
        }
    }
}
