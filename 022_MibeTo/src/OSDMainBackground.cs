/*
 * Shows a topmost, fully transparent window covering the screen, sized from MibeTo.screenWidth and
 * screenHeight. Its only resource is one clear brush: created on setup, recreated when resources
 * are rebuilt, disposed on destroy, and used to clear every frame. Run creates the window and
 * blocks until its thread ends.
 */
using GameOverlay.Drawing;
using GameOverlay.Windows;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeTo
{
    public class OSDMainBackground : IDisposable
    {
        public readonly GraphicsWindow _window;
        private readonly Dictionary<string, SolidBrush> _brushes;
        #region IDisposable Support
        private bool disposedValue = false;
        /// <summary>
        /// Static, so each construction overwrites it before the window is created with it.
        /// </summary>
        public static IntPtr thishandle = IntPtr.Zero;
        public OSDMainBackground(IntPtr ptrMainForm)
        {
            thishandle = ptrMainForm;
            _brushes = new Dictionary<string, SolidBrush>();
            var gfx = new Graphics()
            {
                MeasureFPS = true,
                PerPrimitiveAntiAliasing = true,
                TextAntiAliasing = true
            };

            _window = new GraphicsWindow(0, 0, MibeTo.screenWidth, MibeTo.screenHeight, thishandle, gfx)
            {
                FPS = 24,
                IsTopmost = true,
                IsVisible = true
            };

            _window.DestroyGraphics += _window_DestroyGraphics;
            _window.DrawGraphics += _window_DrawGraphics;
            _window.SetupGraphics += _window_SetupGraphics;
        }
        private void _window_SetupGraphics(object sender, SetupGraphicsEventArgs e)
        {
            var gfx = e.Graphics;
            // Disposes the old brush before setupBrushes overwrites the entry.
            if (e.RecreateResources)
            {
                foreach (var pair in _brushes) pair.Value.Dispose();
            }

            setupBrushes(gfx);
        }
       
        private void setupBrushes(Graphics gfx)
        {
            // Zero alpha, so clearing the scene leaves nothing visible on screen.
            _brushes["background"] = gfx.CreateSolidBrush(0, 0, 0, 0f);
        }
        private void _window_DestroyGraphics(object sender, DestroyGraphicsEventArgs e)
        {
            foreach (var pair in _brushes) pair.Value.Dispose();
        }
        private void _window_DrawGraphics(object sender, DrawGraphicsEventArgs e)
        {
            var gfx = e.Graphics;
            gfx.ClearScene(_brushes["background"]);           
        }
        public void Run()
        {
            _window.Create();
            _window.Join();
        }

        ~OSDMainBackground()
        {
            this.Dispose(false);
        }
        /// <summary>
        /// Disposes the window at most once. Both the finalizer and Dispose end up here, and the
        /// disposing flag does not change what is freed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                this._window.Dispose();
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // 請勿變更此程式碼。請將清除程式碼置於上方 Dispose(bool disposing) 中。
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
