using RFC;

namespace RS3.Legacy
{
    /// <summary>
    /// The reader of the geometry and mesh files of projects saved before version 2.012. Their
    /// files are read in the one node layout known here (<see cref="NodeReader"/>); the file's
    /// version is kept for the caller.
    /// </summary>
    public class RS3LegacyNodeReader : RS3NodeReader
    {
        /// <summary>
        /// A reader into the project's model graph, of files of the given version.
        /// </summary>
        public RS3LegacyNodeReader(RS3Project project, double version) : base(project)
        {
            FileVersion = version;
        }

        /// <summary>
        /// The version of the project file read.
        /// </summary>
        public double FileVersion { get; private set; }

        /// <summary>
        /// What the last read reported.
        /// </summary>
        public string Log { get; private set; }

        /// <summary>
        /// Reads the geometry file at the path. With <paramref name="strict"/>, anything that could
        /// not be restored (a property or stage the project no longer has) fails the read;
        /// otherwise only a file that cannot be read does.
        /// </summary>
        public bool ReadGeometryNodes(string path, bool strict)
        {
            bool ok = ReadGeometryNodes(path, out string log);
            Log = log;
            return ok && (!strict || string.IsNullOrEmpty(log));
        }

        /// <summary>
        /// Reads the mesh file at the path into the mesh node read; the report is in <see cref="Log"/>.
        /// </summary>
        public bool ReadMeshNodes(string path)
        {
            bool ok = ReadMeshNodes(path, out string log);
            Log = log;
            return ok;
        }
    }
}
