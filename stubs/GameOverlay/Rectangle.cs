// Stand-in for GameOverlay.Drawing.Rectangle (edges, as GameOverlay takes them).
namespace GameOverlay.Drawing
{
    public partial struct Rectangle
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        public Rectangle(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
