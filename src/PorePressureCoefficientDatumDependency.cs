using devDept.Geometry;

using RFC;

namespace RS3
{
    //properties that would be changed with respect to datum

    public class PorePressureCoefficientDatumDependency : DatumDependencyAbstract
    {

        /// <summary>
        /// Only this constructor is used by Duplicate, so the copy starts from the same index and
        /// the base copy then fills in the remaining datum settings.
        /// </summary>
        public PorePressureCoefficientDatumDependency(DatumDependencyIndex index) : base(index, PropertyType.PORE_PRESSURE_COEFFICIENT) { }

        //a constructor that explicitly specifies the datum type
        public PorePressureCoefficientDatumDependency(RadialDatumPanel.DatumType type) : base(DatumDependencyIndex.PORE_PRESSURE, PropertyType.PORE_PRESSURE_COEFFICIENT, type) { }


        /// <summary>
        /// Returns a new instance of the same type with the base settings copied onto it.
        /// </summary>
        public override PorePressureCoefficientDatumDependency Duplicate()
        {
            var d = new PorePressureCoefficientDatumDependency(index);
            d = (PorePressureCoefficientDatumDependency)base.CopyOverDatumDependency(d);
            return d;
        }
    }

}
