/*
 * Shows a topmost overlay panel that asks whether to end the current task, with Yes and No
 * buttons, drawn through the GameOverlay library. The constructor builds three OSDItem entries
 * from the static size fields and hooks the window's setup, draw and destroy events; Run then
 * creates the window and blocks on its thread. Setup creates brushes, images and fonts. Each draw
 * frame rebuilds brushes and images for the current skin theme and rebuilds the layout when the
 * surface size changes. It then paints the panel, its title and the two buttons, reading focus and
 * press state from lstOSDItems.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GameOverlay.Drawing;
using GameOverlay.Windows;
using System.Reflection;

namespace MibeTo
{
    public class OSDEndTaskToast : IDisposable
    {

        [DllImport("User32.dll")]
        public static extern Int32 PostMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Static, and overwritten by every instance that is constructed, so the handle from the
        /// last one built is the one kept.
        /// </summary>
        public static IntPtr thishandle = IntPtr.Zero;

        /// <summary>
        /// Panel size and origin shared by all instances. They must be set before construction,
        /// because the window bounds and the layout in GetOSDItems both come from them; with the
        /// zero defaults, the window and every item start at zero size.
        /// </summary>
        public static int width = 0;
        public static int height = 0;
        public static int startX = 0;
        public static int startY = 0;

        public readonly GraphicsWindow _window;

        private readonly Dictionary<string, SolidBrush> _brushes;
        private readonly Dictionary<string, Font> _fonts;
        /// <summary>
        /// Images keyed by role. Which file backs each role depends on the skin theme and on
        /// whether the Game Bar OSD is installed; see setupImages.
        /// </summary>
        private readonly Dictionary<OSDItemImage, Image> _osdItemImages;
        private Geometry _gridGeometry;
        /// <summary>
        /// Holds one drawing action, which stretches the image for an OSDItemImage key over the
        /// rectangle from (x, y) to (x + w, y + h). Index 0 is called for the panel and for both
        /// buttons.
        /// </summary>
        private List<Action<Graphics, float, float, OSDItemImage, int, int>> _randomFigures;
        /// <summary>
        /// The drawing code depends on this order: index 0 is the full panel, 1 is Yes and 2 is No.
        /// </summary>
        public List<OSDItem> lstOSDItems = new List<OSDItem>();

        public int int_LastActive = 0;

        public OSDEndTaskToast(IntPtr ptrMainForm)
        {
            thishandle = ptrMainForm;

            _brushes = new Dictionary<string, SolidBrush>();
            _fonts = new Dictionary<string, Font>();
            _osdItemImages = new Dictionary<OSDItemImage, Image>();

            var gfx = new Graphics()
            {
                MeasureFPS = true,
                PerPrimitiveAntiAliasing = true,
                TextAntiAliasing = true
            };

            // The window bounds are taken from the static fields at this moment. Later changes to
            // them reach only the layout, which the draw handler rebuilds when the surface size
            // differs.
            _window = new GraphicsWindow(startX, startY, width, height, thishandle, gfx)
            {
                FPS = 24,
                IsTopmost = true,
                IsVisible = true
            };


            // The layout is built before the handlers are attached, so the first draw frame
            // already finds lstOSDItems[0].
            GetOSDItems();

            _window.DestroyGraphics += _window_DestroyGraphics;
            _window.DrawGraphics += _window_DrawGraphics;
            _window.SetupGraphics += _window_SetupGraphics;

        }

        /// <summary>
        /// Rebuilds the three items from the current static size. One OSDItem variable is reused
        /// for all three, which works because OSDItem is a struct and List.Add stores a copy. An
        /// exception leaves the list holding only the entries added before it.
        /// </summary>
        public void GetOSDItems()
        {
            try
            {

                lstOSDItems.Clear();

                OSDItem _OSDItem = new OSDItem();

                _OSDItem.OSDX = startX;
                _OSDItem.OSDY = startY;
                _OSDItem.Width = width;
                _OSDItem.Height = height;
                _OSDItem.itemType = OSDItemType.Empty;
                _OSDItem.osdDisplayName = MibeTo.sEndCurrentTask;
                _OSDItem.osdDisplayStatus = "";
                _OSDItem.visible = false;
                _OSDItem.focus = false;
                _OSDItem.backgroundImage = OSDItemImage.OSDEndTaskToast;
                _OSDItem.backgroundImagePress = OSDItemImage.Transparent;
                lstOSDItems.Add(_OSDItem);        

                // Yes sits 43.5% across and 81% down and is 23% by 12% of the panel; for a 1000 by
                // 400 panel that gives x 435, y 324, 230 wide and 48 high.
                _OSDItem.OSDX = (int)(width * 0.435f);
                _OSDItem.OSDY = (int)(height * 0.81f);
                _OSDItem.Width = (int)(width * 0.23f);
                _OSDItem.Height = (int)(height * 0.12f);
                _OSDItem.itemType = OSDItemType.OSDEndTaskToastYes;
                _OSDItem.osdDisplayName = MibeTo.sYes;
                _OSDItem.osdDisplayStatus = "";
                _OSDItem.visible = true;
                _OSDItem.focus = false;
                _OSDItem.backgroundImage = OSDItemImage.ButtonNormal;
                _OSDItem.backgroundImagePress = OSDItemImage.ButtonPress;
                // Focus links: Yes points right to No, and the other directions hold Empty.
                _OSDItem.focusLeft = OSDItemType.Empty;
                _OSDItem.focusUp = OSDItemType.Empty;
                _OSDItem.focusDown = OSDItemType.Empty;
                _OSDItem.focusRight = OSDItemType.OSDEndTaskToastNo;
                lstOSDItems.Add(_OSDItem);        

                // No is placed to the right of Yes, using the Yes values still held in the
                // variable plus a 2% gap: 435 + 230 + 20 = 685 for a 1000-wide panel.
                _OSDItem.OSDX = _OSDItem.OSDX + _OSDItem.Width + (int)(width * 0.02f);
                _OSDItem.OSDY = _OSDItem.OSDY;
                _OSDItem.Width = (int)(width * 0.23f);
                _OSDItem.Height = (int)(height * 0.12f);
                _OSDItem.itemType = OSDItemType.OSDEndTaskToastNo;
                _OSDItem.osdDisplayName = MibeTo.sNo;
                _OSDItem.osdDisplayStatus = "";
                _OSDItem.visible = true;
                _OSDItem.focus = false;
                _OSDItem.backgroundImage = OSDItemImage.ButtonNormal;
                _OSDItem.backgroundImagePress = OSDItemImage.ButtonPress;
                _OSDItem.focusLeft = OSDItemType.OSDEndTaskToastYes;
                _OSDItem.focusUp = OSDItemType.Empty;
                _OSDItem.focusDown = OSDItemType.Empty;
                _OSDItem.focusRight = OSDItemType.Empty;
                lstOSDItems.Add(_OSDItem);

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// When RecreateResources is set, only brushes and images are disposed and recreated before
        /// the early return. Fonts, the geometry and the drawing action are created only when
        /// RecreateResources is false.
        /// </summary>
        private void _window_SetupGraphics(object sender, SetupGraphicsEventArgs e)
        {
            var gfx = e.Graphics;
            if (e.RecreateResources)
            {
                foreach (var pair in _brushes)
                    pair.Value.Dispose();
                foreach (var pair in _osdItemImages)
                    pair.Value.Dispose();
            }
            setupBrushes(gfx);
            setupImages(gfx);
            if (e.RecreateResources)
                return;
            setupFonts(gfx);

            _gridGeometry = gfx.CreateGeometry();
            _gridGeometry.Close();

            _randomFigures = new List<Action<Graphics, float, float, OSDItemImage, int, int>>()
            {
                (g, x, y, z, w, h) => g.DrawImage(_osdItemImages[z], x, y, x + w, y + h)
            };

        }

        /// <summary>
        /// Fills the brush table by name and replaces existing entries without disposing them, so
        /// the setup and draw handlers dispose the old set before calling this.
        /// </summary>
        private void setupBrushes(Graphics gfx)
        {
            _brushes["black"] = gfx.CreateSolidBrush(0, 0, 0);
            _brushes["white"] = gfx.CreateSolidBrush(255, 255, 255);
            _brushes["red"] = gfx.CreateSolidBrush(237, 56, 37);
            _brushes["green"] = gfx.CreateSolidBrush(0, 255, 0, 0.4f);
            _brushes["blue"] = gfx.CreateSolidBrush(0, 0, 255);
            _brushes["background"] = gfx.CreateSolidBrush(0, 255, 0, 0.3f);
            _brushes["grid"] = gfx.CreateSolidBrush(255, 255, 255, 0.2f);
            _brushes["random"] = gfx.CreateSolidBrush(0, 0, 0);
            _brushes["transparent"] = gfx.CreateSolidBrush(0, 0, 0, 0);

            _brushes["slider_red"] = gfx.CreateSolidBrush(237, 56, 37);
            _brushes["fixed_item_background"] = gfx.CreateSolidBrush(51, 51, 51);
            _brushes["power_option_background"] = gfx.CreateSolidBrush(68, 68, 68);
            _brushes["power_option_line"] = gfx.CreateSolidBrush(87, 87, 87);
            _brushes["item_status_on"] = _brushes["slider_red"];
            _brushes["item_status_off"] = gfx.CreateSolidBrush(179, 179, 179);
            // draw_text is the white brush for the Dark skin theme and the black one otherwise;
            // the theme is checked each time this runs.
            _brushes["draw_text"] = SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark ? _brushes["white"] : _brushes["black"];
        }

        private void setupFonts(Graphics gfx)
        {
            _fonts["osd_display_name"] = gfx.CreateFont(MibeTo.fontName, 15, true);
            _fonts["osd_display_status"] = gfx.CreateFont(MibeTo.fontName, 15, true);
        }

        /// <summary>
        /// Image paths are the executing assembly's directory plus images\. Light variants load
        /// only when the Game Bar OSD is installed and the theme is not Dark; every other case
        /// loads the dark files.
        /// </summary>
        private void setupImages(Graphics gfx)
        {
            string strExeFilePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            if (MibeTo.IsInstalledGameBarOSD())
            {
                if (SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark)
                {
                    _osdItemImages[OSDItemImage.OSDEndTaskToast] = gfx.CreateImage(strExeFilePath + "\\images\\endtasktoast.png");
                    _osdItemImages[OSDItemImage.ButtonNormal] = gfx.CreateImage(strExeFilePath + "\\images\\btn_normal.png");
                    _osdItemImages[OSDItemImage.ButtonPress] = gfx.CreateImage(strExeFilePath + "\\images\\btn_press.png");
                }
                else
                {
                    _osdItemImages[OSDItemImage.OSDEndTaskToast] = gfx.CreateImage(strExeFilePath + "\\images\\endtasktoast_light.png");
                    _osdItemImages[OSDItemImage.ButtonNormal] = gfx.CreateImage(strExeFilePath + "\\images\\btn_normal_light.png");
                    _osdItemImages[OSDItemImage.ButtonPress] = gfx.CreateImage(strExeFilePath + "\\images\\btn_press_light.png");
                }
            }
            else
            {
                _osdItemImages[OSDItemImage.OSDEndTaskToast] = gfx.CreateImage(strExeFilePath + "\\images\\endtasktoast.png");
                _osdItemImages[OSDItemImage.ButtonNormal] = gfx.CreateImage(strExeFilePath + "\\images\\btn_normal.png");
                _osdItemImages[OSDItemImage.ButtonPress] = gfx.CreateImage(strExeFilePath + "\\images\\btn_press.png");
            }
        }

        /// <summary>
        /// Releases every brush, font and image when the window tears down its graphics.
        /// </summary>
        private void _window_DestroyGraphics(object sender, DestroyGraphicsEventArgs e)
        {
            foreach (var pair in _brushes)
                pair.Value.Dispose();
            foreach (var pair in _fonts)
                pair.Value.Dispose();
            foreach (var pair in _osdItemImages)
                pair.Value.Dispose();
        }

        /// <summary>
        /// Every frame disposes and recreates all brushes and images, so a skin theme change shows
        /// on the next frame.
        /// </summary>
        private void _window_DrawGraphics(object sender, DrawGraphicsEventArgs e)
        {
            var gfx = e.Graphics;
            // The scene is cleared with the translucent green background brush before the old
            // brushes are disposed.
            gfx.ClearScene(_brushes["background"]);
            foreach (var pair in _brushes)
                pair.Value.Dispose();
            foreach (var pair in _osdItemImages)
                pair.Value.Dispose();
            setupBrushes(gfx);
            setupImages(gfx);
            // Item 0 carries the full panel size. When it differs from the surface, the layout is
            // rebuilt from the static size, and the frame is drawn again when the rebuilt size matches.
            if (gfx.Height != lstOSDItems[0].Height || gfx.Width != lstOSDItems[0].Width)
            {
                // The layout is rebuilt from the static size. If the rebuilt size now matches the
                // surface, the frame is drawn again from the top; otherwise drawing continues with
                // the rebuilt layout.
                GetOSDItems();
                if (gfx.Height == lstOSDItems[0].Height && gfx.Width == lstOSDItems[0].Width)
                {
                    _window_DrawGraphics(sender, e);
                    return;
                }
            }

            // Drawing goes by list position. Index 0 paints the panel image at the window origin
            // plus its title, and indexes 1 and 2 paint buttons at their own coordinates.
            for (int i = 0; i < lstOSDItems.Count; i++)
            {
                OSDItem osdItem = lstOSDItems[i];

                if (i == 0)
                {
                    _randomFigures[0](gfx, 0, 0, osdItem.backgroundImage, osdItem.Width, osdItem.Height);

		    // Title box: it starts 8% in and may span 84% of the panel width and 8% of the static
		    // height; for 1000 by 400 that is left 80, at most 840 wide and 32 high. The old font
		    // is disposed only after its replacement has been created.
		    int int_DisplayNameLeft = (int)(osdItem.Width * 0.08f);
                    int int_DisplayNameMaxWidth = (int)(osdItem.Width * 0.84f);
                    int int_DisplayNameMaxHeight = (int)(height * 0.08f);            
                    Font oldDisplayNameFont = _fonts["osd_display_name"];
                    _fonts["osd_display_name"] = GetNewFontDisplayName(gfx, int_DisplayNameMaxWidth, int_DisplayNameMaxHeight);                
                    oldDisplayNameFont.Dispose();
                    // Both branches, the Chinese LCIDs and all others, draw the title with its top
                    // at panel height / 2.3, which is 173 for a 400-high panel.
                    if (MibeTo.iUILCID == 0x0804 || MibeTo.iUILCID == 0x0404)
                        gfx.DrawText(_fonts["osd_display_name"], _brushes["draw_text"], int_DisplayNameLeft, (int)(osdItem.Height / 2.3), osdItem.osdDisplayName);
                    else                
                        gfx.DrawText(_fonts["osd_display_name"], _brushes["draw_text"], int_DisplayNameLeft, (int)(osdItem.Height / 2.3), osdItem.osdDisplayName);

                }
                else if (i == 1 || i == 2)
                {
                    // A focused button gets a 2-pixel red outline on its bounds, drawn before the
                    // button image.
                    if (osdItem.focus)
                        gfx.DrawRectangle(_brushes["slider_red"], osdItem.OSDX, osdItem.OSDY, osdItem.OSDX + osdItem.Width, osdItem.OSDY + osdItem.Height, 2);
                    var drawItem = _randomFigures[0];
                    // The pressed image is used while mouseLButtonDown is set on the item.
                    if (osdItem.mouseLButtonDown)
                        drawItem(gfx, osdItem.OSDX, osdItem.OSDY, osdItem.backgroundImagePress, osdItem.Width, osdItem.Height);
                    else
                        drawItem(gfx, osdItem.OSDX, osdItem.OSDY, osdItem.backgroundImage, osdItem.Width, osdItem.Height);

                    // Button labels use the title font that was just sized and are centred by
                    // measuring the text: x = OSDX + (Width − text width) / 2, and likewise for y.
                    var textMeasure = gfx.MeasureString(_fonts["osd_display_name"], osdItem.osdDisplayName);
                    gfx.DrawText(_fonts["osd_display_name"], _brushes["draw_text"],
                        osdItem.OSDX + (osdItem.Width - textMeasure.X) / 2, osdItem.OSDY + (osdItem.Height - textMeasure.Y) / 2, osdItem.osdDisplayName);
                }
            }


        }

        /// <summary>
        /// Finds the title font by trying sizes downward from 30, or 15 for the two Chinese LCIDs,
        /// one point at a time. Each font that is too large is disposed, until
        /// MibeTo.sEndCurrentTask fits both limits. The measured width is truncated to int before
        /// the comparison; the height is not.
        /// </summary>
        private Font GetNewFontDisplayName(Graphics gfx, int widthMax, int heightMax)
        {
            int iStartFontSize = 30;
            if (MibeTo.iUILCID == 0x0804 || MibeTo.iUILCID == 0x0404)
                iStartFontSize = 15;
            Font newFont = gfx.CreateFont(MibeTo.fontName, iStartFontSize, true);

            Point sizeMeasure = gfx.MeasureString(newFont, MibeTo.sEndCurrentTask);
            while ((int)sizeMeasure.X > widthMax || sizeMeasure.Y > heightMax)
            {
                iStartFontSize--;
                newFont.Dispose();
                newFont = gfx.CreateFont(MibeTo.fontName, iStartFontSize, true);
                sizeMeasure = gfx.MeasureString(newFont, MibeTo.sEndCurrentTask);
            }

            return newFont;
        }

        /// <summary>
        /// Searches font sizes the same way but checks width only, starts at 30 or 25, and measures
        /// a string the caller supplies.
        /// </summary>
        private Font GetNewFontDisplayMode(Graphics gfx, int widthMax, string sMode)
        {
            int iStartFontSize = 30;
            if (MibeTo.iUILCID == 0x0804 || MibeTo.iUILCID == 0x0404)
                iStartFontSize = 25;
            Font newFont = gfx.CreateFont(MibeTo.fontName, iStartFontSize, true);

            Point sizeMeasure = gfx.MeasureString(newFont, sMode);
            if (sizeMeasure.X > widthMax)
            {
                while ((int)sizeMeasure.X > widthMax)
                {
                    iStartFontSize--;
                    newFont = gfx.CreateFont(MibeTo.fontName, iStartFontSize, true);
                    sizeMeasure = gfx.MeasureString(newFont, sMode);
                }
            }

            return newFont;
        }

        /// <summary>
        /// Creates the window, then blocks the caller until the window's thread ends.
        /// </summary>
        public void Run()
        {
            _window.Create();
            _window.Join();
        }

        #region IDisposable Support
        private bool disposedValue = false; // 偵測多餘的呼叫

        ~OSDEndTaskToast()
        {
            Dispose(false);
        }

        // 加入這個程式碼的目的在正確實作可處置的模式。
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes any second call do nothing. The window is released on both the
            // explicit path and the finalizer path.
            if (!disposedValue)
            {
                _window.Dispose();
                disposedValue = true;
            }
        }

        // 加入這個程式碼的目的在正確實作可處置的模式。
        public void Dispose()
        {
            // 請勿變更這個程式碼。請將清除程式碼放入上方的 Dispose(bool disposing) 中。
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
