using System.Collections.Generic;

namespace RS3
{
	/// <summary>
	/// IComparer used for sorted set of SRF objects. This comparer uses the index mapping found
	/// as the second argument in the constructor.
	/// </summary>
	public class SRFValueComparer : IComparer<RFC.SRFValue>
	{
		private IReadOnlyDictionary<RFC.SRFValue, int> _srfValueToIndex;

		public SRFValueComparer(IReadOnlyDictionary<RFC.SRFValue, int> srfValueToIndex)
		{
			_srfValueToIndex = srfValueToIndex;
		}

		public int Compare(RFC.SRFValue s0, RFC.SRFValue s1)
		{
			// Both values must be keys in the mapping; a missing one throws KeyNotFoundException
			// during Add or Contains.
			int index0 = _srfValueToIndex[s0];
			int index1 = _srfValueToIndex[s1];
			// Values sharing an index compare as equal, so the set keeps only the first of them.
			return index0 - index1;
		}
	}

	/// <summary>
	/// Class used for sorted sets of SRF objects. Many interface operations depend on an order
	/// of results for certain analyses (e.g. in IShearStrengthFunctionCollection). Since these
	/// results need to be sorted by type, we need a way to very easily compare SRF objects on
	/// which sort order is more important. This class takes as its argument a mapping of SRF
	/// objects to index, and performs all sorting based on the results of this lookup.
	/// </summary>
	public class SortedSRFValueSet : SortedSet<RFC.SRFValue>
	{
		/// <summary>
		/// The set orders by the mapping's indices, not by any property of the values themselves.
		/// </summary>
		public SortedSRFValueSet(IReadOnlyDictionary<RFC.SRFValue, int> srfValueToIndex) : base(new SRFValueComparer(srfValueToIndex))
		{ }
	}
}
