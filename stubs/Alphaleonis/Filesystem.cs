// Stand-in for AlphaFS (Alphaleonis.Win32.Filesystem and Alphaleonis.Win32.Security), a Windows-only
// file API with long-path support. Its file and path calls forward to System.IO, so paths use this
// system's directory separator.
using System.IO;

namespace Alphaleonis.Win32.Filesystem
{
    /// <summary>
    /// Static file operations, as System.IO.File.
    /// </summary>
    public static class File
    {
        /// <summary>
        /// Whether the file exists.
        /// </summary>
        public static bool Exists(string path) => System.IO.File.Exists(path);

        public static void Delete(string path) => System.IO.File.Delete(path);

        public static FileStream Create(string path) => System.IO.File.Create(path);

        /// <summary>
        /// Opens the file with the given mode and access, sharing it with no one.
        /// </summary>
        public static FileStream Open(string path, FileMode mode, FileAccess access) => System.IO.File.Open(path, mode, access);
    }

    /// <summary>
    /// Path constants, as System.IO.Path.
    /// </summary>
    public static class Path
    {
        /// <summary>
        /// The character that separates directories in a path on this system.
        /// </summary>
        public static readonly char DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
    }
}

namespace Alphaleonis.Win32.Security
{
    /// <summary>
    /// AlphaFS's security namespace (privileges and access control) is imported by the results code
    /// but none of it is used; this type only makes the namespace exist.
    /// </summary>
    public static class Privilege
    {
    }
}
