namespace RFC
{
    /// <summary>
    /// A strength reduction factor for which results are computed.
    /// </summary>
    public class SRFValue
    {
        /// <summary>
        /// Stands for results of an ordinary stage, computed without strength reduction.
        /// </summary>
        public static readonly SRFValue SRFNONE = new SRFValue(1.0);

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
