// Stand-in for GameOverlay.Drawing (Direct2D renderer): resources are plain values, text is measured with System.Drawing.
using System;

namespace GameOverlay.Drawing
{
    public partial struct Point
    {
        public float X;
        public float Y;

        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public partial struct Color
    {
        public float R;
        public float G;
        public float B;
        public float A;

        /// <summary>Components 0..1 as Direct2D takes them; an int overload takes 0..255.</summary>
        public Color(float r, float g, float b, float a = 1.0f)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(int r, int g, int b, int a = 255)
            : this(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f)
        {
        }
    }

    public partial class SolidBrush : IDisposable
    {
        public Color Color { get; set; }

        public SolidBrush(Color color)
        {
            Color = color;
        }

        public void Dispose()
        {
        }
    }

    public partial class Font : IDisposable
    {
        public string FontFamilyName { get; }
        public float FontSize { get; }
        public bool Bold { get; }

        public Font(string fontFamilyName, float size, bool bold = false, bool italic = false, bool wordWrapping = false)
        {
            FontFamilyName = fontFamilyName;
            FontSize = size;
            Bold = bold;
        }

        public void Dispose()
        {
        }
    }

    public partial class Image : IDisposable
    {
        public string Path { get; }
        public float Width { get; }
        public float Height { get; }

        public Image(string path)
        {
            Path = path;
            // The renderer reads the picture's size; a missing picture stays 0x0 (nothing drawn).
            try
            {
                if (System.IO.File.Exists(path))
                {
                    using (var bmp = System.Drawing.Image.FromFile(path))
                    {
                        Width = bmp.Width;
                        Height = bmp.Height;
                    }
                }
            }
            catch
            {
            }
        }

        public void Dispose()
        {
        }
    }

    public partial class Geometry : IDisposable
    {
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public partial class Graphics : IDisposable
    {
        private static readonly System.Drawing.Bitmap _measureSurface = new System.Drawing.Bitmap(1, 1);
        private readonly object _measureLock = new object();
        private int _frames;
        private DateTime _fpsStart = DateTime.Now;

        public bool MeasureFPS { get; set; }
        public bool PerPrimitiveAntiAliasing { get; set; }
        public bool TextAntiAliasing { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>Frames drawn during the last full second (when MeasureFPS is on).</summary>
        public int FPS { get; private set; }

        public void Resize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
            if (!MeasureFPS)
                return;
            _frames++;
            if ((DateTime.Now - _fpsStart).TotalSeconds >= 1.0)
            {
                FPS = _frames;
                _frames = 0;
                _fpsStart = DateTime.Now;
            }
        }

        public void ClearScene(SolidBrush brush)
        {
        }

        public SolidBrush CreateSolidBrush(float r, float g, float b, float a = 1.0f)
        {
            return new SolidBrush(new Color(r, g, b, a));
        }

        public SolidBrush CreateSolidBrush(int r, int g, int b, int a = 255)
        {
            return new SolidBrush(new Color(r, g, b, a));
        }

        public Font CreateFont(string fontFamilyName, float size, bool bold = false, bool italic = false, bool wordWrapping = false)
        {
            return new Font(fontFamilyName, size, bold, italic, wordWrapping);
        }

        public Image CreateImage(string path)
        {
            return new Image(path);
        }

        public Geometry CreateGeometry()
        {
            return new Geometry();
        }

        /// <summary>Width and height of the text's layout box, as DirectWrite gives it (pixels).</summary>
        public Point MeasureString(Font font, string text)
        {
            return MeasureString(font, font.FontSize, text);
        }

        public Point MeasureString(Font font, float fontSize, string text)
        {
            if (string.IsNullOrEmpty(text))
                return new Point(0, 0);
            lock (_measureLock)
            {
                using (var sysFont = new System.Drawing.Font(font.FontFamilyName ?? "Arial", fontSize,
                    font.Bold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel))
                using (var g = System.Drawing.Graphics.FromImage(_measureSurface))
                {
                    var size = g.MeasureString(text, sysFont, int.MaxValue, System.Drawing.StringFormat.GenericTypographic);
                    return new Point(size.Width, size.Height);
                }
            }
        }

        public void DrawText(Font font, SolidBrush brush, float x, float y, string text)
        {
        }

        public void DrawTextWithBackground(Font font, SolidBrush brush, SolidBrush background, float x, float y, string text)
        {
        }

        public void DrawImage(Image image, float left, float top, float right, float bottom, float opacity = 1.0f, bool linearScale = true)
        {
        }

        public void DrawGeometry(Geometry geometry, SolidBrush brush, float stroke = 1.0f)
        {
        }

        public void DrawRectangle(SolidBrush brush, float left, float top, float right, float bottom, float stroke)
        {
        }

        public void FillRectangle(SolidBrush brush, float left, float top, float right, float bottom)
        {
        }

        public void FillRoundedRectangle(SolidBrush brush, float left, float top, float right, float bottom, float radius)
        {
        }

        public void Dispose()
        {
        }
    }
}
