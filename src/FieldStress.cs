using System;
using RFC;

namespace RS3
{
    /// <summary>
    /// The direction of a principal stress: its trend (degrees clockwise from north, the +Y axis)
    /// and its plunge (degrees down from the horizontal).
    /// </summary>
    public class PrincipalStressOrientation
    {
        public PrincipalStressOrientation(double trend, double plunge)
        {
            Trend = trend;
            Plunge = plunge;
        }

        public double Trend { get; set; }

        public double Plunge { get; set; }
    }

    /// <summary>
    /// A field stress that is the same everywhere: three principal stresses (compression
    /// positive) with the directions of the major and minor ones.
    /// </summary>
    public class ConstantFieldStress
    {
        public double Sigma1 { get; set; }
        public double Sigma2 { get; set; }
        public double Sigma3 { get; set; }

        /// <summary>
        /// The direction of Sigma1; vertical by default.
        /// </summary>
        public PrincipalStressOrientation Sigma1Orientation { get; set; } = new PrincipalStressOrientation(0, 90);

        /// <summary>
        /// The direction of Sigma3; horizontal, along +X, by default.
        /// </summary>
        public PrincipalStressOrientation Sigma3Orientation { get; set; } = new PrincipalStressOrientation(90, 0);
    }

    /// <summary>
    /// A field stress from the weight of the ground: the vertical stress grows with depth below the
    /// ground surface, and the horizontal stresses are ratios of it plus locked-in values.
    /// </summary>
    public class GravityFieldStress
    {
        /// <summary>
        /// Whether the vertical stress is the weight of the materials above each point, up to the
        /// model's actual ground surface; otherwise it is the overburden unit weight times the depth
        /// below <see cref="GroundSurfaceElevation"/>.
        /// </summary>
        public bool UseActualGroundSurface { get; set; } = true;

        public double GroundSurfaceElevation { get; set; }

        public double UnitWeightOfOverburden { get; set; }

        /// <summary>
        /// The ratio of the horizontal stress along <see cref="HorizontalStress1Trend"/> to the vertical stress.
        /// </summary>
        public double StressRatioH1 { get; set; } = 1;

        /// <summary>
        /// The ratio of the other horizontal stress to the vertical stress.
        /// </summary>
        public double StressRatioH2 { get; set; } = 1;

        /// <summary>
        /// Horizontal stresses added whatever the depth (compression positive).
        /// </summary>
        public double LockedInStressH1 { get; set; }

        public double LockedInStressH2 { get; set; }

        /// <summary>
        /// The trend of the first horizontal stress, degrees clockwise from north (+Y).
        /// </summary>
        public double HorizontalStress1Trend { get; set; } = 90;

        /// <summary>
        /// Whether the ratios apply to the effective stress; the solver then gets the vertical
        /// stress, the ratios and the locked-in stresses instead of a tensor.
        /// </summary>
        public bool UseEffectiveStressRatio { get; set; }
    }

    /// <summary>
    /// The initial stress of the ground (the project's, or a material's own).
    /// </summary>
    public class FieldStress : IXMLConvertible
    {
        /// <summary>
        /// Writes the settings (see <see cref="XMLValues"/>).
        /// </summary>
        public XObjectElement toXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            return XMLValues.WriteMembers(this, xSettings, xDoc);
        }

        /// <summary>
        /// Reads the settings <see cref="toXML"/> wrote; a setting the element lacks keeps its value.
        /// </summary>
        public void fromXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xSettings, xDoc, null);
        }

        public enum FieldStressType
        {
            FIELD_STRESS_CONSTANT,
            FIELD_STRESS_GRAVITY,
        }

        /// <summary>
        /// Which of the two stresses is in force; gravity for a new project.
        /// </summary>
        public FieldStressType StressType { get; set; } = FieldStressType.FIELD_STRESS_GRAVITY;

        public ConstantFieldStress ConstantStress { get; } = new ConstantFieldStress();

        public GravityFieldStress GravityStress { get; } = new GravityFieldStress();

        /// <summary>
        /// The settings of the stress in force (a <see cref="ConstantFieldStress"/> or a
        /// <see cref="GravityFieldStress"/>).
        /// </summary>
        public object StressSource => StressType == FieldStressType.FIELD_STRESS_CONSTANT ? (object)ConstantStress : GravityStress;
    }
}
