using devDept.Geometry;

using RFC;

namespace RS3
{
    //properties that would be changed with respect to datum

    public class ShearStrengthDatumDependency : DatumDependencyAbstract
    {
        /// <summary>
        /// Duplicate builds through this constructor with the existing index, and the base then
        /// copies the datum settings.
        /// </summary>
        public ShearStrengthDatumDependency(DatumDependencyIndex index) : base(index, PropertyType.SHEAR_STRENGTH){}

        //a constructor that explicitly specifies the datum type
        public ShearStrengthDatumDependency(RadialDatumPanel.DatumType type) : base(DatumDependencyIndex.SHEAR_STRENGTH, PropertyType.SHEAR_STRENGTH, type) {}
        

        /// <summary>
        /// The cast back to this type relies on the base copy returning the same instance it was
        /// given.
        /// </summary>
        public override ShearStrengthDatumDependency Duplicate()
        {
            var d = new ShearStrengthDatumDependency(index);
            d = (ShearStrengthDatumDependency )base.CopyOverDatumDependency(d);
            return d;
        }
    }

}
