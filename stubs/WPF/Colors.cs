// Stand-in for WPF's System.Windows.Media colours (PresentationCore), which the model uses to colour
// default properties. A colour is plain ARGB data.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color Orange => Color.FromArgb(255, 255, 165, 0);
        public static Color LightSkyBlue => Color.FromArgb(255, 135, 206, 250);
        public static Color DarkBlue => Color.FromArgb(255, 0, 0, 139);
        public static Color DarkRed => Color.FromArgb(255, 139, 0, 0);
        public static Color Red => Color.FromArgb(255, 255, 0, 0);
        public static Color LightGray => Color.FromArgb(255, 211, 211, 211);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
    }
}
