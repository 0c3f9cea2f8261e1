namespace RFC
{
    /// <summary>
    /// Persistence constants shared by the framework's projects; the program's own set derives from it.
    /// </summary>
    public class RFCPersisterConstants
    {
    }
}
