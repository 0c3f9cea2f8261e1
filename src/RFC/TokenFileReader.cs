using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RFC
{
    /// <summary>
    /// Reads a binary results file made of named sections (tokens): it finds a section by its name
    /// and leaves <see cref="Reader"/> at the start of the section's data. Each section is a 32-bit
    /// name length, the name in ASCII, a 64-bit data length and the data (all little-endian).
    /// </summary>
    public class TokenFileReader
    {
        private FileStream _stream;
        private BinaryReader _reader;
        private readonly Dictionary<string, (long start, long length)> _sections = new Dictionary<string, (long, long)>();
        private long _sectionEnd;

        /// <summary>
        /// Opens the file and lists its sections; false when it cannot be opened.
        /// </summary>
        public bool Open(string path)
        {
            try
            {
                _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            _reader = new BinaryReader(_stream);
            _sections.Clear();
            while (_stream.Position + 4 <= _stream.Length)
            {
                int nameLength = _reader.ReadInt32();
                string name = Encoding.ASCII.GetString(_reader.ReadBytes(nameLength));
                long length = _reader.ReadInt64();
                _sections[name] = (_stream.Position, length);
                _stream.Seek(length, SeekOrigin.Current);
            }
            _stream.Position = 0;
            _sectionEnd = 0;
            return true;
        }

        /// <summary>
        /// Moves to the data of the section with exactly this name, wherever the reader is; false
        /// when there is none (the reader is then at the end of a section).
        /// </summary>
        public bool SeekToToken(string token)
        {
            if (_sections.TryGetValue(token, out var section))
            {
                _stream.Position = section.start;
                _sectionEnd = section.start + section.length;
                return true;
            }
            _sectionEnd = _stream.Position;
            return false;
        }

        /// <summary>
        /// Whether the reader has reached the end of the current section.
        /// </summary>
        public bool IsEndOfSection()
        {
            return _stream.Position >= _sectionEnd;
        }

        /// <summary>
        /// Reads the data of the current section (little-endian numbers).
        /// </summary>
        public BinaryReader Reader
        {
            get { return _reader; }
        }

        /// <summary>
        /// Closes the file.
        /// </summary>
        public void Close()
        {
            _reader?.Dispose();
            _stream?.Dispose();
            _reader = null;
            _stream = null;
        }
    }
}
