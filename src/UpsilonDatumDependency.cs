using devDept.Geometry;

using RFC;

namespace RS3
{
    //properties that would be changed with respect to datum

    public class UpsilonDatumDependency : DatumDependencyAbstract
    {

        /// <summary>
        /// The property type is always UPSILON_0 whatever index is passed in.
        /// </summary>
        public UpsilonDatumDependency(DatumDependencyIndex index) : base(index, PropertyType.UPSILON_0) { }

        //a constructor that explicitly specifies the datum type
        public UpsilonDatumDependency(RadialDatumPanel.DatumType type) : base(DatumDependencyIndex.UPSILON_0, PropertyType.UPSILON_0, type) { }


        /// <summary>
        /// The copy keeps the same index, and the base carries over the remaining settings.
        /// </summary>
        public override UpsilonDatumDependency Duplicate()
        {
            var d = new UpsilonDatumDependency(index);
            d = (UpsilonDatumDependency)base.CopyOverDatumDependency(d);
            return d;
        }
    }

}
