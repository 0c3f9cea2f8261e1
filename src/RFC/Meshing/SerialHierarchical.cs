using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RFC
{
    /// <summary>
    /// An object that writes itself to, and reads itself from, a project file's binary stream.
    /// </summary>
    public interface ISerialHierarchicalConvertible
    {
        SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc);

        void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc);
    }

    /// <summary>
    /// A position in a project file's binary stream: values are written and read back in the same order.
    /// The values are laid out as <see cref="BinaryWriter"/> writes them (little-endian numbers,
    /// length-prefixed UTF-8 strings), so a <see cref="BinaryReader"/> reads them too.
    /// </summary>
    public partial class SerialHierarchicalObjectElement
    {
        private readonly BinaryWriter _writer;
        private readonly BinaryReader _reader;

        /// <summary>
        /// An element that writes to the stream (left open).
        /// </summary>
        internal SerialHierarchicalObjectElement(Stream stream, bool write)
        {
            if (write)
                _writer = new BinaryWriter(stream, Encoding.UTF8, true);
            else
                _reader = new BinaryReader(stream, Encoding.UTF8, true);
        }

        public void Write(string value)
        {
            _writer.Write(value);
        }

        public void Write(bool value)
        {
            _writer.Write(value);
        }

        public void Write(int value)
        {
            _writer.Write(value);
        }

        public void Write(double value)
        {
            _writer.Write(value);
        }

        public string ReadString()
        {
            return _reader.ReadString();
        }

        public bool ReadBoolean()
        {
            return _reader.ReadBoolean();
        }

        public int ReadInt32()
        {
            return _reader.ReadInt32();
        }

        public double ReadDouble()
        {
            return _reader.ReadDouble();
        }
    }

    /// <summary>
    /// A project file's binary document, with the version of each part it holds.
    /// The document is: the signature <see cref="Signature"/>, the header, the number of version
    /// labels, each label with its number, then the tag of the object and the object's own data
    /// (all in <see cref="BinaryWriter"/> form).
    /// </summary>
    public partial class SerialHierarchicalDocumentWithMetadata
    {
        /// <summary>
        /// The string that opens every document.
        /// </summary>
        public const string Signature = "RFC.SerialHierarchicalDocument";

        private readonly Dictionary<string, double> _versions = new Dictionary<string, double>();

        /// <summary>
        /// The tag of the object the document holds (set by beginSave or beginLoad).
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Records the version of a part the document holds; written by beginSave.
        /// </summary>
        public void addVersionMetadata(string label, double number)
        {
            _versions[label] = number;
        }

        /// <summary>
        /// Writes the document's header, its versions and the tag to the stream, and gives the
        /// element the object then writes its data to.
        /// </summary>
        public SerialHierarchicalObjectElement beginSave(Stream stream, string tag, string header)
        {
            Tag = tag;
            var shObject = new SerialHierarchicalObjectElement(stream, true);
            shObject.Write(Signature);
            shObject.Write(header ?? "");
            shObject.Write(_versions.Count);
            foreach (var version in _versions)
            {
                shObject.Write(version.Key);
                shObject.Write(version.Value);
            }
            shObject.Write(tag);
            return shObject;
        }

        /// <summary>
        /// Opens the document in the stream at the object with the given tag; the header is the
        /// document's own.
        /// </summary>
        public SerialHierarchicalObjectElement beginLoad(Stream stream, string tag, out string header)
        {
            var shObject = new SerialHierarchicalObjectElement(stream, false);
            if (shObject.ReadString() != Signature)
                throw new InvalidDataException("The stream holds no binary document.");
            header = shObject.ReadString();
            _versions.Clear();
            int count = shObject.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string label = shObject.ReadString();
                _versions[label] = shObject.ReadDouble();
            }
            Tag = shObject.ReadString();
            if (Tag != tag)
                throw new InvalidDataException($"The binary document holds \"{Tag}\", not \"{tag}\".");
            return shObject;
        }

        /// <summary>
        /// The version the document records under the label, or NaN when it records none.
        /// </summary>
        public double getVersionMetadata(string label)
        {
            return _versions.TryGetValue(label, out double number) ? number : double.NaN;
        }
    }
}
