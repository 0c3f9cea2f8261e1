/*
 * Datum dependency for tensile strength. Both constructors pass PropertyType.TENSILE_STRENGTH to
 * DatumDependencyAbstract: one takes any index, and the other fixes
 * DatumDependencyIndex.TENSILE_STRENGTH and an explicit datum type. Duplicate builds a copy from
 * the index alone, then lets the base class copy the remaining settings.
 */
using devDept.Geometry;

using RFC;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Reactive.Linq;
using System.Windows;

namespace RS3
{
    //properties that would be changed with respect to datum

    public class TensileStrengthDatumDependency : DatumDependencyAbstract
    {
        public TensileStrengthDatumDependency(DatumDependencyIndex index) : base(index, PropertyType.TENSILE_STRENGTH){}

        //a constructor that explicitly specifies the datum type
        public TensileStrengthDatumDependency(RadialDatumPanel.DatumType type) : base(DatumDependencyIndex.TENSILE_STRENGTH, PropertyType.TENSILE_STRENGTH, type) {}
        

        public override TensileStrengthDatumDependency Duplicate()
        {
            var d = new TensileStrengthDatumDependency(index);
            d = (TensileStrengthDatumDependency )base.CopyOverDatumDependency(d);
            return d;
        }
    }

}
