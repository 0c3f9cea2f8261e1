using System;
using System.IO;

namespace RFC.IO
{
    /// <summary>
    /// File checks used before a project file is written.
    /// </summary>
    public static class FileExtension
    {
        /// <summary>
        /// True if the file exists and carries the read-only attribute, or cannot be opened for writing.
        /// </summary>
        public static bool exists_and_is_readonly(string path)
        {
            if (!File.Exists(path))
                return false;
            if ((File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                return true;
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                    return false;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }
    }

    /// <summary>
    /// The folder where files taken out of a project file are put.
    /// </summary>
    public static class TemporaryPersistence
    {
        /// <summary>
        /// The user's temporary folder (without a trailing separator).
        /// </summary>
        public static string getTemporaryDirectory()
        {
            return Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
        }
    }

    /// <summary>
    /// Thrown when a part of a project cannot be written into the project file.
    /// </summary>
    public class SaveException : Exception
    {
        /// <summary>
        /// An exception with the given message.
        /// </summary>
        public SaveException(string message) : base(message) { }
    }
}
