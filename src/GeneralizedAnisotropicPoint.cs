using System.ComponentModel;
using RFC;

namespace RS3
{
    /// <summary>
    /// How the planes of a generalized anisotropic function are given: by dip and dip direction, by a
    /// surface, or by geometry.
    /// </summary>
    public enum eAnisotropyDefinition
    {
        DIP_DIPDIR,
        SURFACE,
        GEOMETRIC,
    }

    /// <summary>
    /// One row of a generalized anisotropic strength function: the plane's dip and dip direction and
    /// the angular ranges A and B (degrees) around it in which the joint material applies.
    /// </summary>
    public class GeneralizedAnisotropicPoint : IXMLConvertible
    {
        [DisplayName("Dip")]
        public double Dip { get; set; }

        [DisplayName("Dip Direction")]
        public double DipDir { get; set; }

        [DisplayName("A1")]
        public double A1 { get; set; }

        [DisplayName("B1")]
        public double B1 { get; set; }

        [DisplayName("A2")]
        public double A2 { get; set; }

        [DisplayName("B2")]
        public double B2 { get; set; }

        /// <summary>
        /// The UID of the model surface that gives the plane, when the function's planes are given
        /// by surfaces.
        /// </summary>
        public string SurfaceID { get; set; }

        /// <summary>
        /// The ID of the material that applies within the point's ranges (the joint material).
        /// </summary>
        public string MaterialID { get; set; }

        public double GetDip()
        {
            return Dip;
        }

        public double GetDipDirection()
        {
            return DipDir;
        }

        public XObjectElement toXML(XObjectElement xPoint, XDocumentWithMetadata xDoc)
        {
            xPoint.Item("Dip", Dip);
            xPoint.Item("DipDir", DipDir);
            xPoint.Item("A1", A1);
            xPoint.Item("B1", B1);
            xPoint.Item("A2", A2);
            xPoint.Item("B2", B2);
            xPoint.Item("SurfaceID", SurfaceID ?? "");
            xPoint.Item("MaterialID", MaterialID ?? "");
            return xPoint;
        }

        public void fromXML(XObjectElement xPoint, XDocumentWithMetadata xDoc)
        {
            Dip = xPoint.Item("Dip", Dip);
            DipDir = xPoint.Item("DipDir", DipDir);
            A1 = xPoint.Item("A1", A1);
            B1 = xPoint.Item("B1", B1);
            A2 = xPoint.Item("A2", A2);
            B2 = xPoint.Item("B2", B2);
            SurfaceID = xPoint.Item("SurfaceID", SurfaceID ?? "");
            MaterialID = xPoint.Item("MaterialID", MaterialID ?? "");
        }

        /// <summary>
        /// All of a point's values are angles, which no unit system changes.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            Dip = Units.SpecialConversions(Dip, oldUnit, newUnit, Unit.UnitType.angle);
            DipDir = Units.SpecialConversions(DipDir, oldUnit, newUnit, Unit.UnitType.angle);
            A1 = Units.SpecialConversions(A1, oldUnit, newUnit, Unit.UnitType.angle);
            B1 = Units.SpecialConversions(B1, oldUnit, newUnit, Unit.UnitType.angle);
            A2 = Units.SpecialConversions(A2, oldUnit, newUnit, Unit.UnitType.angle);
            B2 = Units.SpecialConversions(B2, oldUnit, newUnit, Unit.UnitType.angle);
        }
    }
}
