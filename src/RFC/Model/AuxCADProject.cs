using System.Collections.Generic;

namespace RFC
{
    /// <summary>
    /// Project-level lookups of the CAD model.
    /// </summary>
    public static class AuxCADProject
    {
        /// <summary>
        /// The properties a DFN set's fractures can be given: the default property of the joint
        /// role, the role DFN set nodes take.
        /// </summary>
        public static IEnumerable<DisplayPropertyData> GetDFNProperties(RS3.RS3Project proj)
        {
            return new[] { (DisplayPropertyData)proj.GeomGraph.GetDefaultProperty(CAD3DGraph.JOINTSURFACE_ROLE) };
        }
    }

    /// <summary>
    /// Conversions between the colour types of the display and of the data.
    /// </summary>
    public static class ColourManagement
    {
        /// <summary>
        /// The display colour as a data colour (same alpha, red, green and blue).
        /// </summary>
        public static System.Drawing.Color ConvertColour(System.Windows.Media.Color colour)
        {
            return System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }
    }
}
