using devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// The material values that can change with distance from a datum.
    /// </summary>
    public enum DatumDependencyIndex
    {
        UPSILON_0,
        UPSILON_PEAK,
        UPSILON_RES,
        SHEAR_STRENGTH,
        TENSILE_STRENGTH,
        PORE_PRESSURE,
        COHESION,
        FRICTION_ANGLE,
        YOUNGS_MODULUS,
        UNLOADING_YOUNGS_MODULUS,
    }

    /// <summary>
    /// The property a datum dependency changes.
    /// </summary>
    public enum PropertyType
    {
        UPSILON_0,
        UPSILON_PEAK,
        UPSILON_RES,
        SHEAR_STRENGTH,
        TENSILE_STRENGTH,
        PORE_PRESSURE_COEFFICIENT,
        COHESION,
        FRICTION_ANGLE,
        YOUNGS_MODULUS,
    }

    /// <summary>
    /// Whether the distance is measured down from a datum level or out from a centre.
    /// </summary>
    public enum DepthRadial
    {
        Depth,
        Radial,
    }

    /// <summary>
    /// The panel in which a datum dependency is edited.
    /// </summary>
    public class RadialDatumPanel
    {
        public enum DatumType
        {
            Depth,
            Radial,
        }
    }

    /// <summary>
    /// A material value that changes linearly with the distance from a datum (a depth below a level
    /// or a radius from a centre), with optional cutoffs for the peak and residual values.
    /// </summary>
    public abstract class DatumDependencyAbstract
    {
        public DatumDependencyIndex index;
        public PropertyType property_type;
        public bool inuse;
        public DepthRadial datum_type;
        public double datum;
        public Point3D Center = new Point3D(0, 0, 0);
        public double peak_change;
        public double residual_change;
        public bool peak_cutoff;
        public double peak_cutoff_value;
        public bool residual_cutoff;
        public double residual_cutoff_value;

        protected DatumDependencyAbstract(DatumDependencyIndex index, PropertyType propertyType)
        {
            this.index = index;
            property_type = propertyType;
        }

        protected DatumDependencyAbstract(DatumDependencyIndex index, PropertyType propertyType, RadialDatumPanel.DatumType type)
            : this(index, propertyType)
        {
            datum_type = type == RadialDatumPanel.DatumType.Radial ? DepthRadial.Radial : DepthRadial.Depth;
        }

        public abstract DatumDependencyAbstract Duplicate();

        /// <summary>
        /// Copies this dependency's settings onto d and returns d.
        /// </summary>
        public DatumDependencyAbstract CopyOverDatumDependency(DatumDependencyAbstract d)
        {
            d.inuse = inuse;
            d.datum_type = datum_type;
            d.datum = datum;
            d.Center = new Point3D(Center.X, Center.Y, Center.Z);
            d.peak_change = peak_change;
            d.residual_change = residual_change;
            d.peak_cutoff = peak_cutoff;
            d.peak_cutoff_value = peak_cutoff_value;
            d.residual_cutoff = residual_cutoff;
            d.residual_cutoff_value = residual_cutoff_value;
            return d;
        }
    }
}
