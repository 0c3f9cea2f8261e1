using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// Displays A, B, C and D inputs for distribution that depends on Horizontal depth, whether measured in x or y
    /// </summary>
    public class HorizontalDepthDatumDependency
    {
        /// <summary>
        /// All four inputs start at zero, so a new distribution has no change until values are
        /// entered.
        /// </summary>
        public double DatumChange_PointA { get; set; } = 0;
        public double DatumChange_PointB { get; set; } = 0;
        public double DatumChange_PointC { get; set; } = 0;
        public double DatumChange_PointD { get; set; } = 0;
    }
}
