// Stand-in (see the csproj): WPF's Color, with the members the gamepad core and API_ControlMode
// call. As in WPF, FromRgb gives an opaque colour and equal colours have equal channels, alpha too.
namespace System.Windows.Media
{
    public struct Color : IEquatable<Color>
    {
        private byte a;

        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return new Color { a = 255, R = r, G = g, B = b };
        }

        public bool Equals(Color color)
        {
            return a == color.a && R == color.R && G == color.G && B == color.B;
        }

        public override bool Equals(object o)
        {
            return o is Color color && Equals(color);
        }

        public override int GetHashCode()
        {
            return (a << 24) | (R << 16) | (G << 8) | B;
        }
    }
}
