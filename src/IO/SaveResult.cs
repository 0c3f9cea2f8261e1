namespace RS3.IO
{
    /// <summary>
    /// Names for the (success, message) pair that <see cref="FileIO.save_overwrite"/> returns.
    /// </summary>
    public static class SaveResultExtensions
    {
        extension((bool, string) result)
        {
            /// <summary>
            /// Whether the save succeeded.
            /// </summary>
            public bool success => result.Item1;

            /// <summary>
            /// The message of a failed save ("" on success).
            /// </summary>
            public string error_msg => result.Item2;
        }
    }
}
