namespace RS3
{
    /// <summary>
    /// Cohesion that changes with the distance from a datum.
    /// </summary>
    public class CohesionDatumDependency : DatumDependencyAbstract
    {
        public CohesionDatumDependency(DatumDependencyIndex index) : base(index, PropertyType.COHESION)
        {
        }

        public override CohesionDatumDependency Duplicate()
        {
            return (CohesionDatumDependency)CopyOverDatumDependency(new CohesionDatumDependency(index));
        }
    }

    /// <summary>
    /// Friction angle that changes with the distance from a datum.
    /// </summary>
    public class FrictionAngleDatumDependency : DatumDependencyAbstract
    {
        public FrictionAngleDatumDependency(DatumDependencyIndex index) : base(index, PropertyType.FRICTION_ANGLE)
        {
        }

        public override FrictionAngleDatumDependency Duplicate()
        {
            return (FrictionAngleDatumDependency)CopyOverDatumDependency(new FrictionAngleDatumDependency(index));
        }
    }

    /// <summary>
    /// Young's modulus (loading or unloading) that changes with the distance from a datum.
    /// </summary>
    public class YoungsModulusDatumDependency : DatumDependencyAbstract
    {
        public YoungsModulusDatumDependency(DatumDependencyIndex index) : base(index, PropertyType.YOUNGS_MODULUS)
        {
        }

        public override YoungsModulusDatumDependency Duplicate()
        {
            return (YoungsModulusDatumDependency)CopyOverDatumDependency(new YoungsModulusDatumDependency(index));
        }
    }
}
