namespace RFC
{
    /// <summary>
    /// Statistics of one result data type over a stage: its range.
    /// </summary>
    public class SummaryStatistics
    {
        /// <summary>
        /// The smallest value.
        /// </summary>
        public double min;

        /// <summary>
        /// The largest value.
        /// </summary>
        public double max;
    }
}
