using System;
using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// A growing set of numbers and their statistics. A value is added with
    /// <c>set.data_point += value</c>: the getter gives 0, so the setter receives the value.
    /// </summary>
    public class NumericalDataSet
    {
        private List<double> _data = new List<double>();

        /// <summary>
        /// Starts an empty set with room for the given number of values.
        /// </summary>
        public void initialize_data(int capacity)
        {
            _data = new List<double>(Math.Max(0, capacity));
        }

        /// <summary>
        /// Reads as 0; setting it adds the value to the set.
        /// </summary>
        public double data_point
        {
            get { return 0; }
            set { _data.Add(value); }
        }

        /// <summary>
        /// The number of values.
        /// </summary>
        public long num_data { get { return _data.Count; } }

        /// <summary>
        /// The smallest value; MaxValue for an empty set.
        /// </summary>
        public double min { get { return _data.Count > 0 ? _data.Min() : double.MaxValue; } }

        /// <summary>
        /// The largest value; MinValue for an empty set.
        /// </summary>
        public double max { get { return _data.Count > 0 ? _data.Max() : double.MinValue; } }

        /// <summary>
        /// The mean; 0 for an empty set.
        /// </summary>
        public double mean { get { return _data.Count > 0 ? _data.Average() : 0; } }

        /// <summary>
        /// The (population) standard deviation; 0 for an empty set.
        /// </summary>
        public double std_dev
        {
            get
            {
                if (_data.Count == 0)
                    return 0;
                double m = mean;
                return Math.Sqrt(_data.Sum(v => (v - m) * (v - m)) / _data.Count);
            }
        }

        /// <summary>
        /// Copies the values into a new array.
        /// </summary>
        public void copy_data_to(ref double[] target)
        {
            target = _data.ToArray();
        }
    }
}
