using devDept.Geometry;

using RFC;

namespace RS3
{
    //properties that would be changed with respect to datum

    public class UpsilonResDatumDependency : DatumDependencyAbstract
    {

        /// <summary>
        /// The second constructor always uses the UPSILON_RES index, while this one takes whatever
        /// index is passed in.
        /// </summary>
        public UpsilonResDatumDependency(DatumDependencyIndex index) : base(index, PropertyType.UPSILON_RES) { }

        //a constructor that explicitly specifies the datum type
        public UpsilonResDatumDependency(RadialDatumPanel.DatumType type) : base(DatumDependencyIndex.UPSILON_RES, PropertyType.UPSILON_RES, type) { }


        /// <summary>
        /// The new object is built with the current index so the copy keeps its slot in the
        /// material's dependency list.
        /// </summary>
        public override UpsilonResDatumDependency Duplicate()
        {
            var d = new UpsilonResDatumDependency(index);
            d = (UpsilonResDatumDependency)base.CopyOverDatumDependency(d);
            return d;
        }
    }

}
