using devDept.Geometry;

using RFC;

namespace RS3
{
    //properties that would be changed with respect to datum

    public class UpsilonPeakDatumDependency : DatumDependencyAbstract
    {

        /// <summary>
        /// The second constructor always uses the UPSILON_PEAK index, while this one takes whatever
        /// index is passed in.
        /// </summary>
        public UpsilonPeakDatumDependency(DatumDependencyIndex index) : base(index, PropertyType.UPSILON_PEAK) { }

        //a constructor that explicitly specifies the datum type
        public UpsilonPeakDatumDependency(RadialDatumPanel.DatumType type) : base(DatumDependencyIndex.UPSILON_PEAK, PropertyType.UPSILON_PEAK, type) { }


        /// <summary>
        /// The new object is built with the current index so the copy keeps its slot in the
        /// material's dependency list.
        /// </summary>
        public override UpsilonPeakDatumDependency Duplicate()
        {
            var d = new UpsilonPeakDatumDependency(index);
            d = (UpsilonPeakDatumDependency)base.CopyOverDatumDependency(d);
            return d;
        }
    }

}
