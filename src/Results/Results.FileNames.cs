namespace RS3
{
    public static partial class Results
    {
        /// <summary>
        /// The older names of the result file kinds, used by the solids metadata's file names. Each
        /// value is the same index into RESULTS_FILE_PREFIXES as the <see cref="FileTypes"/> member of
        /// the same kind.
        /// </summary>
        public enum FILE_NAME_ENUM
        {
            STRENGTH_REDUCTION = FileTypes.SRF_ALL,
            INTERSTAGE_SOLIDS = FileTypes.SOLIDS_ALL,
            INTERSTAGE_GROUNDWATER = FileTypes.GW_ALL,
            SOLIDS = FileTypes.SOLIDS,
            GROUNDWATER = FileTypes.GW,
            INTERFACES = FileTypes.INTERFACE,
        }
    }
}
