namespace RFC
{
    /// <summary>
    /// The components of a vector result, numbered as the solids' X, Y and Z displacement types.
    /// </summary>
    public enum RESULT_VECTOR_DIMS
    {
        X = 0,
        Y = 1,
        Z = 2,
    }
}
