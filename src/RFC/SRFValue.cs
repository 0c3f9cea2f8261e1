namespace RFC
{
    /// <summary>
    /// A strength reduction factor for which results are computed.
    /// </summary>
    public class SRFValue
    {
        public SRFValue(double value)
        {
            Value = value;
        }

        /// <summary>
        /// The factor by which the strengths are divided.
        /// </summary>
        public double Value { get; private set; }
    }
}
