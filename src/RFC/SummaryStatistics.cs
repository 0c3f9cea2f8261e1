namespace RFC
{
    /// <summary>
    /// Statistics of one result data type over a stage: its range, mean, standard deviation, the
    /// number of values and the values themselves.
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

        /// <summary>
        /// The mean of the values.
        /// </summary>
        public double mean;

        /// <summary>
        /// The standard deviation of the values.
        /// </summary>
        public double stdv;

        /// <summary>
        /// The number of values.
        /// </summary>
        public long num_data;

        /// <summary>
        /// The values the statistics were taken from.
        /// </summary>
        public double[] data;

        /// <summary>
        /// Statistics of no values: min MaxValue, max MinValue, everything else 0.
        /// </summary>
        public static SummaryStatistics getEmptyStats()
        {
            SummaryStatistics stats = new SummaryStatistics();
            stats.Reset();
            return stats;
        }

        /// <summary>
        /// Forgets the values: min MaxValue, max MinValue, everything else 0.
        /// </summary>
        public void Reset()
        {
            min = double.MaxValue;
            max = double.MinValue;
            mean = 0;
            stdv = 0;
            num_data = 0;
            data = null;
        }
    }
}
