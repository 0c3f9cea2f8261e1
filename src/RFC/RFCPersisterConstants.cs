namespace RFC
{
    /// <summary>
    /// Persistence constants shared by the framework's projects; the program's own set derives from it.
    /// </summary>
    public class RFCPersisterConstants
    {
        /// <summary>
        /// The major and minor version of the CAD geometry library whose entity format the geometry
        /// tables hold, recorded in each project file's versions table.
        /// </summary>
        public const double eyeshot_version_major_and_minor = 12.0;
    }
}
