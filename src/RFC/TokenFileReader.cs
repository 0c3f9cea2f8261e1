using System;
using System.IO;

namespace RFC
{
    /// <summary>
    /// Reads a binary results file made of named sections (tokens): it finds a section by its name
    /// and leaves <see cref="Reader"/> at the start of the section's data.
    /// </summary>
    public class TokenFileReader
    {
        /// <summary>
        /// Opens the file; false when it cannot be opened.
        /// </summary>
        public bool Open(string path)
        {
            throw new NotImplementedException("Results");
        }

        /// <summary>
        /// Moves to the data of the section with exactly this name; false when there is none.
        /// </summary>
        public bool SeekToToken(string token)
        {
            throw new NotImplementedException("Results");
        }

        /// <summary>
        /// Reads the data of the current section (little-endian numbers).
        /// </summary>
        public BinaryReader Reader
        {
            get { throw new NotImplementedException("Results"); }
        }

        /// <summary>
        /// Closes the file.
        /// </summary>
        public void Close()
        {
            throw new NotImplementedException("Results");
        }
    }
}
