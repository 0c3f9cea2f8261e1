using System;
using System.IO;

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
    /// </summary>
    public partial class SerialHierarchicalObjectElement
    {
        public void Write(string value)
        {
            throw new NotImplementedException("Project files");
        }

        public void Write(bool value)
        {
            throw new NotImplementedException("Project files");
        }

        public void Write(int value)
        {
            throw new NotImplementedException("Project files");
        }

        public void Write(double value)
        {
            throw new NotImplementedException("Project files");
        }

        public string ReadString()
        {
            throw new NotImplementedException("Project files");
        }

        public bool ReadBoolean()
        {
            throw new NotImplementedException("Project files");
        }

        public int ReadInt32()
        {
            throw new NotImplementedException("Project files");
        }

        public double ReadDouble()
        {
            throw new NotImplementedException("Project files");
        }
    }

    /// <summary>
    /// A project file's binary document, with the version of each part it holds.
    /// </summary>
    public partial class SerialHierarchicalDocumentWithMetadata
    {
        /// <summary>
        /// Opens the document in the stream at the object with the given tag; the header is the
        /// document's own.
        /// </summary>
        public SerialHierarchicalObjectElement beginLoad(Stream stream, string tag, out string header)
        {
            throw new NotImplementedException("Project files");
        }

        /// <summary>
        /// The version the document records under the label, or NaN when it records none.
        /// </summary>
        public double getVersionMetadata(string label)
        {
            throw new NotImplementedException("Project files");
        }
    }
}
