using System.ComponentModel;

namespace RFC
{
    /// <summary>
    /// Small helpers of long operations: the progress callback they report to and the test for a
    /// cancel.
    /// </summary>
    public static class Misc
    {
        /// <summary>
        /// Reports a step of an operation (a percentage, or -1 for none, and a description) and
        /// answers true when the user has asked to cancel.
        /// </summary>
        public delegate bool UpdateProgressCallBack(int progress, string description);

        /// <summary>
        /// Reports the step through the callback, if any; true when the operation must stop.
        /// </summary>
        public static bool Abort(UpdateProgressCallBack progress_updater, int progress, string description)
        {
            return progress_updater != null && progress_updater(progress, description);
        }
    }
}
