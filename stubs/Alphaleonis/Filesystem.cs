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

        /// <summary>
        /// Opens the file for writing (created if missing, not truncated).
        /// </summary>
        public static FileStream OpenWrite(string path) => System.IO.File.OpenWrite(path);

        /// <summary>
        /// Opens the file for reading.
        /// </summary>
        public static FileStream OpenRead(string path) => System.IO.File.OpenRead(path);

        /// <summary>
        /// The file's attributes.
        /// </summary>
        public static FileAttributes GetAttributes(string path) => System.IO.File.GetAttributes(path);
    }

    /// <summary>
    /// Static directory operations, as System.IO.Directory.
    /// </summary>
    public static class Directory
    {
        /// <summary>
        /// The files of the directory that match the pattern.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> EnumerateFiles(string path, string searchPattern) => System.IO.Directory.EnumerateFiles(path, searchPattern);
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

        /// <summary>
        /// The path with its extension replaced.
        /// </summary>
        public static string ChangeExtension(string path, string extension) => System.IO.Path.ChangeExtension(path, extension);

        /// <summary>
        /// The directory part of the path.
        /// </summary>
        public static string GetDirectoryName(string path) => System.IO.Path.GetDirectoryName(path);

        /// <summary>
        /// The file name and extension of the path.
        /// </summary>
        public static string GetFileName(string path) => System.IO.Path.GetFileName(path);

        /// <summary>
        /// The file name of the path without its extension.
        /// </summary>
        public static string GetFileNameWithoutExtension(string path) => System.IO.Path.GetFileNameWithoutExtension(path);

        /// <summary>
        /// Creates an empty temporary file and returns its path.
        /// </summary>
        public static string GetTempFileName() => System.IO.Path.GetTempFileName();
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
