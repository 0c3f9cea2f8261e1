using System;
using devDept.Geometry;
using RS3;

namespace RFC
{
    /// <summary>
    /// Whether a tensor's stresses are effective or total stresses.
    /// </summary>
    public enum eAverageTensorStressType
    {
        TENSOR_EFFECTIVE,
        TENSOR_TOTAL,
    }

    /// <summary>
    /// Whether a tensor holds a stage's own values or the change from a reference stage.
    /// </summary>
    public enum eAverageTensorStageType
    {
        TENSOR_STAGE,
        TENSOR_REFERENCE,
    }

    /// <summary>
    /// What a strength factor is taken against: the stress type, the stage type, the material and
    /// the reference stage's material and tensor (null for none).
    /// </summary>
    public class AverageTensorLookupData
    {
        public AverageTensorLookupData(eAverageTensorStressType stressType, eAverageTensorStageType stageType, MaterialData material, MaterialData referenceMaterial, AverageTensor referenceTensor)
        {
            StressType = stressType;
            StageType = stageType;
            Material = material;
            ReferenceMaterial = referenceMaterial;
            ReferenceTensor = referenceTensor;
        }

        public eAverageTensorStressType StressType { get; private set; }
        public eAverageTensorStageType StageType { get; private set; }
        public MaterialData Material { get; private set; }
        public MaterialData ReferenceMaterial { get; private set; }
        public AverageTensor ReferenceTensor { get; private set; }
    }

    /// <summary>
    /// The average of stress and strain samples at a point (compression positive, effective
    /// stresses), with the strength factor of a material's peak strength against it.
    /// </summary>
    public class AverageTensor
    {
        // xx, yy, zz, yz, xz, xy
        private readonly double[] _stress = new double[6];
        private readonly double[] _strain = new double[6];
        private double _weight;
        private double _porePressure;

        /// <summary>
        /// The point the tensor belongs to.
        /// </summary>
        public Point3D Location { get; private set; }

        /// <summary>
        /// Forgets the samples.
        /// </summary>
        public void reset()
        {
            Array.Clear(_stress, 0, 6);
            Array.Clear(_strain, 0, 6);
            _weight = 0;
            _porePressure = 0;
        }

        /// <summary>
        /// Forgets the reference values (there are none to keep here).
        /// </summary>
        public void reset_reference()
        {
        }

        public void set_location(Point3D p)
        {
            Location = p;
        }

        /// <summary>
        /// Adds a stress sample, counted n times.
        /// </summary>
        public void add_stresses(double xx, double yy, double zz, double yz, double xz, double xy, MaterialData material, double yieldRatio, long n)
        {
            double[] s = { xx, yy, zz, yz, xz, xy };
            for (int i = 0; i < 6; i++)
                _stress[i] += s[i] * n;
            _weight += n;
        }

        /// <summary>
        /// Adds a strain sample.
        /// </summary>
        public void add_strains(double xx, double yy, double zz, double yz, double xz, double xy, MaterialData material)
        {
            double[] e = { xx, yy, zz, yz, xz, xy };
            for (int i = 0; i < 6; i++)
                _strain[i] += e[i];
        }

        public void set_pore_pressure(double p)
        {
            _porePressure = p;
        }

        /// <summary>
        /// Divides the summed stresses by the number of samples.
        /// </summary>
        public void average()
        {
            if (_weight > 0)
            {
                for (int i = 0; i < 6; i++)
                    _stress[i] /= _weight;
                _weight = 1;
            }
        }

        /// <summary>
        /// The principal stresses, largest first.
        /// </summary>
        public double[] principal_stresses()
        {
            double a = _stress[0], b = _stress[1], c = _stress[2], d = _stress[3], e = _stress[4], f = _stress[5];
            double p1 = f * f + e * e + d * d;
            if (p1 == 0)
            {
                double[] diag = { a, b, c };
                Array.Sort(diag);
                Array.Reverse(diag);
                return diag;
            }
            double q = (a + b + c) / 3;
            double p2 = (a - q) * (a - q) + (b - q) * (b - q) + (c - q) * (c - q) + 2 * p1;
            double p = Math.Sqrt(p2 / 6);
            // B = (A - qI) / p; r = det(B) / 2
            double ba = (a - q) / p, bb = (b - q) / p, bc = (c - q) / p, bd = d / p, be = e / p, bf = f / p;
            double r = (ba * (bb * bc - bd * bd) - bf * (bf * bc - bd * be) + be * (bf * bd - bb * be)) / 2;
            double phi = r <= -1 ? Math.PI / 3 : r >= 1 ? 0 : Math.Acos(r) / 3;
            double s1 = q + 2 * p * Math.Cos(phi);
            double s3 = q + 2 * p * Math.Cos(phi + 2 * Math.PI / 3);
            return new[] { s1, 3 * q - s1 - s3, s3 };
        }

        /// <summary>
        /// The material's peak strength over the stress, (sigma1f - sigma3) / (sigma1 - sigma3)
        /// at the tensor's minor principal stress, for Mohr-Coulomb, Hoek-Brown and generalized
        /// Hoek-Brown materials; 0 where the minor stress is beyond the tensile strength; MaxValue
        /// without a material, for another strength model, or with no deviatoric stress.
        /// </summary>
        public double get_strength_factor(AverageTensorLookupData lookup, RS3Project project, Stage current, Stage reference)
        {
            MaterialData material = lookup.Material;
            if (material == null)
                return double.MaxValue;
            double[] sig = principal_stresses();
            double s1 = sig[0], s3 = sig[2];
            double strength1;
            double tensile;
            if (material.Strength is MohrCoulombStrength mc)
            {
                double phi = mc.FrictionAngleAtStage(current) * Math.PI / 180;
                double nphi = (1 + Math.Sin(phi)) / (1 - Math.Sin(phi));
                tensile = mc.TensileStrengthAtStage(current);
                strength1 = s3 * nphi + 2 * mc.CohesionAtStage(current) * Math.Sqrt(nphi);
            }
            else if (material.Strength is HoekBrownStrength hb)
            {
                double sci = hb.IntactCompressiveStrengthAtStage(current);
                double mb = hb.MbParameterAtStage(current);
                double s = hb.SParameterAtStage(current);
                tensile = s * sci / mb;
                strength1 = s3 + sci * Math.Sqrt(Math.Max(0, mb * s3 / sci + s));
            }
            else if (material.Strength is GeneralizedHoekBrownStrength ghb)
            {
                double sci = ghb.IntactCompressiveStrengthAtStage(current);
                double mb = ghb.MbParameterAtStage(current);
                double s = ghb.SParameterAtStage(current);
                tensile = s * sci / mb;
                strength1 = s3 + sci * Math.Pow(Math.Max(0, mb * s3 / sci + s), ghb.AParameterAtStage(current));
            }
            else
            {
                // No other strength model gives a peak strength at a minor stress: as without a
                // material.
                return double.MaxValue;
            }
            if (s3 <= -tensile)
                return 0;
            if (s1 - s3 <= 0)
                return double.MaxValue;
            return (strength1 - s3) / (s1 - s3);
        }
    }
}
