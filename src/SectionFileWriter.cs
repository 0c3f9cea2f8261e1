using System.IO;

namespace RS3
{
    /// <summary>
    /// The text writer of a section file: plain text and lines as given, and keyed items
    /// ("key: value") inside named sections ("name:"), each section's items indented two spaces
    /// more than its name. Booleans are written 1 or 0.
    /// </summary>
    public class SectionFileWriter
    {
        private readonly TextWriter _writer;
        private string _indent = "";

        public SectionFileWriter(TextWriter writer)
        {
            _writer = writer;
        }

        /// <summary>
        /// Writes the text as it is.
        /// </summary>
        public void Write(string text)
        {
            _writer.Write(text);
        }

        /// <summary>
        /// Writes the text and ends the line.
        /// </summary>
        public void WriteLine(string text)
        {
            _writer.WriteLine(text);
        }

        /// <summary>
        /// Writes one keyed item of the current section.
        /// </summary>
        public void Item(string key, string value)
        {
            _writer.WriteLine(_indent + key + ": " + value);
        }

        public void Item(string key, double value)
        {
            Item(key, value.ToString());
        }

        public void Item(string key, int value)
        {
            Item(key, value.ToString());
        }

        public void Item(string key, bool value)
        {
            Item(key, value ? "1" : "0");
        }

        /// <summary>
        /// Opens a named section inside the current one.
        /// </summary>
        public void StartSection(string name)
        {
            _writer.WriteLine(_indent + name + ":");
            _indent += "  ";
        }

        /// <summary>
        /// Closes the current section.
        /// </summary>
        public void EndSection()
        {
            _indent = _indent.Substring(2);
        }
    }
}
