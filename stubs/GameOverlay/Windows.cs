// Stand-in for GameOverlay.Windows (the overlay window): a thread that raises Setup/Draw/Destroy at the set FPS; no native window.
using System;
using System.Threading;
using GameOverlay.Drawing;

namespace GameOverlay.Windows
{
    public partial class SetupGraphicsEventArgs : EventArgs
    {
        public Graphics Graphics { get; }
        public bool RecreateResources { get; }

        public SetupGraphicsEventArgs(Graphics graphics, bool recreateResources = false)
        {
            Graphics = graphics;
            RecreateResources = recreateResources;
        }
    }

    public partial class DrawGraphicsEventArgs : EventArgs
    {
        public Graphics Graphics { get; }
        public long FrameTime { get; }

        public DrawGraphicsEventArgs(Graphics graphics, long frameTime)
        {
            Graphics = graphics;
            FrameTime = frameTime;
        }
    }

    public partial class DestroyGraphicsEventArgs : EventArgs
    {
        public Graphics Graphics { get; }

        public DestroyGraphicsEventArgs(Graphics graphics)
        {
            Graphics = graphics;
        }
    }

    public partial class GraphicsWindow : IDisposable
    {
        private Thread _thread;
        private volatile bool _isRunning;

        /// <summary>Read directly by the callers (the vendor's build of GameOverlay exposes it).</summary>
        public volatile bool _isVisible;

        public int X { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int FPS { get; set; } = 60;
        public Graphics Graphics { get; }
        public bool IsInitialized { get; private set; }

        public bool IsTopmost { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public event EventHandler<SetupGraphicsEventArgs> SetupGraphics;
        public event EventHandler<DrawGraphicsEventArgs> DrawGraphics;
        public event EventHandler<DestroyGraphicsEventArgs> DestroyGraphics;

        public GraphicsWindow(int x, int y, int width, int height, IntPtr parentWindow, Graphics device = null)
        {
            X = x;
            Width = width;
            Height = height;
            Graphics = device ?? new Graphics();
        }

        public GraphicsWindow(int x, int y, int width, int height, Graphics device = null)
            : this(x, y, width, height, IntPtr.Zero, device)
        {
        }

        /// <summary>Starts the window's own thread: setup once, then a frame every 1000/FPS ms while visible.</summary>
        public void Create()
        {
            if (IsInitialized)
                throw new InvalidOperationException("Window has already been created.");
            IsInitialized = true;
            _isRunning = true;
            _thread = new Thread(WindowThread) { IsBackground = true };
            _thread.Start();
        }

        private void WindowThread()
        {
            Graphics.Width = Width;
            Graphics.Height = Height;
            SetupGraphics?.Invoke(this, new SetupGraphicsEventArgs(Graphics, false));

            var start = DateTime.Now;
            while (_isRunning)
            {
                long now = (long)(DateTime.Now - start).TotalMilliseconds;
                if (_isVisible)
                {
                    Graphics.Resize(Width, Height);
                    Graphics.BeginScene();
                    DrawGraphics?.Invoke(this, new DrawGraphicsEventArgs(Graphics, now));
                    Graphics.EndScene();
                }
                Thread.Sleep(FPS > 0 ? 1000 / FPS : 1);
            }

            DestroyGraphics?.Invoke(this, new DestroyGraphicsEventArgs(Graphics));
            Graphics.Dispose();
        }

        /// <summary>Blocks until the window's thread ends (Dispose).</summary>
        public void Join()
        {
            _thread?.Join();
        }

        public void Show()
        {
            _isVisible = true;
        }

        public void Hide()
        {
            _isVisible = false;
        }

        public void Dispose()
        {
            _isRunning = false;
            IsInitialized = false;
        }
    }
}
