using System.Collections.Generic;

namespace RS3
{
    /// <summary>
    /// Thrown when the user cancels the saving of a compute file.
    /// </summary>
    public class ComputeFileWritingCancelledException : ComputeFileWritingException
    {
        public ComputeFileWritingCancelledException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The compute file's element lines written from an element index.
    /// </summary>
    public static class ComputeFileWriterElementExtension
    {
        /// <summary>
        /// The "change element nodes" line of the element: its number and its nodes' numbers, both
        /// 1-based as everywhere in the compute file.
        /// </summary>
        public static string ChangeElement(this int eidx, IList<int> nids)
        {
            return ComputeFileWriterExtension.ChangeElement(eidx, nids, 1);
        }
    }
}
