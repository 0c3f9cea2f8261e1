/*
 * Covers three small types: an SRF value set ordered by a given index map, a stress location's
 * distance check over several boundary intervals, and a DFN tool model ID that compares its part
 * types as sets, ignoring order and duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DFN3DModel;
using RFC;
using Xunit;

namespace RS3.Tests
{
    public class SmallClassesTests
    {
        [Fact]
        public void SRFSetOrdersByTheMappingAndKeepsOneValuePerIndex()
        {
            var low = new SRFValue(1.0);
            var high = new SRFValue(2.0);
            var sameAsLow = new SRFValue(3.0);
            // sameAsLow maps to the same index as low.
            var map = new Dictionary<SRFValue, int> { { high, 0 }, { low, 1 }, { sameAsLow, 1 } };

            var set = new SortedSRFValueSet(map) { low, high, sameAsLow };

            // Sorted by mapped index, high (0) comes before low (1); sameAsLow is left out because
            // index 1 is taken.
            Assert.Equal(new[] { high, low }, set.ToArray());
            // A value missing from the map throws when added.
            Assert.Throws<KeyNotFoundException>(() => set.Add(new SRFValue(4.0)));
        }

        [Fact]
        public void StressLocationTotalSumsEachDistinctIntervalOnce()
        {
            var location = new StressLocation(new devDept.Geometry.Point3D(0, 0, 0), 7);
            location.BoundaryDistance.Add(1, Tuple.Create(0.0, 2.5));
            location.BoundaryDistance.Add(2, Tuple.Create(0.0, 2.5));
            // Key 2 holds the same interval as key 1 plus a second one.
            location.BoundaryDistance.Add(2, Tuple.Create(4.0, 3.0));

            Assert.True(location.CheckDistance(3.5));
            Assert.False(location.CheckDistance(6.0));
        }

        [Fact]
        public void DFNToolModelIDComparesPartsAsSets()
        {
            var a = DFNModel.DFNPartType.Fractures;
            var b = DFNModel.DFNPartType.Traces;
            var id = new DFNToolModelID("set", "dfn", new[] { a, a, b });

            // Order and the repeated part make no difference.
            Assert.True(id.IsEqualTo(new DFNToolModelID("set", "dfn", new[] { b, a })));
            Assert.False(id.IsPartsEqual(new[] { a, DFNModel.DFNPartType.Intersections }));
            // A subset of the parts is not equal.
            Assert.False(id.IsPartsEqual(new[] { a }));
            Assert.False(id.IsEqualTo(new DFNToolModelID("other", "dfn", new[] { a, b })));
            // An empty array and an empty list compare equal, also through the copy constructor.
            Assert.True(new DFNToolModelID("set", "dfn", new DFNModel.DFNPartType[0]).IsEqualTo(new DFNToolModelID(new DFNToolModelID("set", "dfn", new List<DFNModel.DFNPartType>()))));
        }
    }
}
