/*
 * Shows a short on-screen toast confirming a saved screenshot, drawn in a topmost GameOverlay
 * window created with the handle passed to the constructor. The constructor builds a one-entry
 * item list and the window. Run then starts the window, which raises SetupGraphics to create
 * brushes, fonts and the toast image, DrawGraphics on every frame, and DestroyGraphics at
 * teardown. ToastShowAndHide marks the item visible, shows the window for about two seconds and
 * hides it again. Each frame also follows theme changes and rebuilds the layout when the primary
 * screen size moves away from the values MibeTo holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using GameOverlay.Drawing;
using NamedPipeClientLib;

using SRFrm = System.Windows.Forms;

namespace MibeTo
{
    /// <summary>
    /// Owns the overlay window. Dispose releases that window once, guarded by disposedValue.
    /// </summary>
    public class OSDScreenShotToast : IDisposable
    {
        /// <summary>
        /// Static, so the handle from the latest constructor call is shared by every instance; it
        /// is handed to the overlay window constructor.
        /// </summary>
        public static IntPtr thishandle = IntPtr.Zero;

        public readonly GameOverlay.Windows.GraphicsWindow _window;

        /// <summary>
        /// Keyed by name. item_status_on and draw_text point at brushes already in the map rather
        /// than at new ones.
        /// </summary>
        private readonly Dictionary<string, SolidBrush> _brushes;
        /// <summary>
        /// The osd_display_name entry is replaced on each visible frame by GetNewFontDisplayName,
        /// which disposes the entry it replaces.
        /// </summary>
        private readonly Dictionary<string, Font> _fonts;
        private readonly Dictionary<OSDItemImage, Image> _osdItemImages; //背景与所有图片

        /// <summary>
        /// Created empty and closed with no figures added, then drawn each frame with the grid
        /// brush.
        /// </summary>
        private Geometry _gridGeometry;
        /// <summary>
        /// Holds a single action at index 0, which DrawGraphics calls by index to stretch an image
        /// over an item's rectangle.
        /// </summary>
        private List<Action<Graphics, float, float, OSDItemImage, int, int>> _randomFigures;

        private bool disposedValue;
        /// <summary>
        /// Null until the first frame, so the first DrawGraphics always sees a mismatch and
        /// rebuilds brushes and images for the current theme.
        /// </summary>
        private bool? _isDarkTheme;

        [DllImport("User32.dll", EntryPoint = "PostMessage")]
        public static extern int PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        public bool IsOSDVisible => _window._isVisible;

        public List<OSDItem> lstOSDItems = new List<OSDItem>();
        private string[] sStatus = { "", "", "" };

        public OSDScreenShotToast(IntPtr ptrMainForm)
        {
            thishandle = ptrMainForm;
            GetOSDItems();

            _brushes = new Dictionary<string, SolidBrush>();
            _fonts = new Dictionary<string, Font>();
            _osdItemImages = new Dictionary<OSDItemImage, Image>();

            var gfx = new GameOverlay.Drawing.Graphics
            {
                MeasureFPS = true,
                PerPrimitiveAntiAliasing = true,
                TextAntiAliasing = true
            };

            // Both branches use the same size: 16.5% of screen width by 9.75% of screen height,
            // placed 3.6% of the height from the top. With the Game Bar OSD installed the toast is
            // right-aligned; otherwise it starts at the left edge. At 1920x1080 this gives a
            // 316x105 window at y 38, with x 1604 or 0.
            if (MibeTo.IsInstalledGameBarOSD())
            {
                _window = new GameOverlay.Windows.GraphicsWindow(
                        MibeTo.screenWidth - (int)(MibeTo.screenWidth * 0.165f),
                        (int)(MibeTo.screenHeight * 0.036f),
                        (int)(MibeTo.screenWidth * 0.165f),
                        (int)(MibeTo.screenHeight * 0.0975f),
                        thishandle,
                        gfx)
                {
                    FPS = 24,
                    IsTopmost = true,
                    IsVisible = true,
                };
            }
            else
            {
                _window = new GameOverlay.Windows.GraphicsWindow(
                        0,
                        (int)(MibeTo.screenHeight * 0.036f),
                        (int)(MibeTo.screenWidth * 0.165f),
                        (int)(MibeTo.screenHeight * 0.0975f),
                        thishandle,
                        gfx)
                {
                    FPS = 24,
                    IsTopmost = true,
                    IsVisible = true,
                };
            }

            // Attached before Run creates the window, so the handlers are in place for the first
            // SetupGraphics.
            _window.DestroyGraphics += _window_DestroyGraphics;
            _window.DrawGraphics += _window_DrawGraphics;
            _window.SetupGraphics += _window_SetupGraphics;
        }

        /// <summary>
        /// Rebuilds the list from scratch with one hidden toast item sized by the same formula as
        /// the constructor's window, so index 0 is the screenshot toast that ToastShowAndHide
        /// switches on. It is called again after a resolution change to pick up the new screen
        /// size.
        /// </summary>
        public void GetOSDItems()
        {
            try
            {
                lstOSDItems.Clear();

                OSDItem _lstItem;

                _lstItem = new OSDItem();
                _lstItem.OSDX = 0;
                _lstItem.OSDY = 0;
                _lstItem.Width = (int)(MibeTo.screenWidth * 0.165f);
                _lstItem.Height = (int)(MibeTo.screenHeight * 0.0975f);
                _lstItem.itemType = OSDItemType.OSDScreenshotSaveToast;
                _lstItem.osdDisplayName = MibeTo.sScreenShotSaved;
                _lstItem.osdDisplayStatus = "Screen Capture";
                _lstItem.visible = false;
                _lstItem.focus = false;
                _lstItem.backgroundImage = OSDItemImage.OSDScreenshotToast;
                _lstItem.backgroundImagePress = OSDItemImage.Transparent;
                lstOSDItems.Add(_lstItem);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When resources are recreated, only brushes and the image are disposed and rebuilt; the
        /// early return keeps the existing fonts, geometry and draw action. On first setup,
        /// everything is created.
        /// </summary>
        private void _window_SetupGraphics(object sender, GameOverlay.Windows.SetupGraphicsEventArgs e)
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
            {
                return;
            }

            setupFonts(gfx);

            _gridGeometry = gfx.CreateGeometry();
            _gridGeometry.Close();

            _randomFigures = new List<Action<Graphics, float, float, OSDItemImage, int, int>>
            {
                // DrawImage
                new Action<Graphics, float, float, OSDItemImage, int, int>((g, x, y, z, w, h) =>
                {
                    // Stretches the image from (x, y) to (x + w, y + h) at full opacity. The image
                    // key must already be in _osdItemImages, or the lookup throws.
                    g.DrawImage(_osdItemImages[z], x, y, x + w, y + h, 1f, true);
                    return;
                })
            };
        }

        private void setupBrushes(Graphics gfx)
        {
            // Colours are RGB, with a fourth value as alpha where given. background and
            // transparent are fully see-through, so ClearScene leaves only drawn pixels visible.
            _brushes["black"] = gfx.CreateSolidBrush(0, 0, 0);
            _brushes["white"] = gfx.CreateSolidBrush(255, 255, 255);
            _brushes["red"] = gfx.CreateSolidBrush(237, 56, 37);
            _brushes["green"] = gfx.CreateSolidBrush(0, 255, 0);
            _brushes["blue"] = gfx.CreateSolidBrush(0, 0, 255);
            _brushes["background"] = gfx.CreateSolidBrush(0, 0, 0, 0);
            _brushes["grid"] = gfx.CreateSolidBrush(255, 255, 255, 0.2f);
            _brushes["random"] = gfx.CreateSolidBrush(0, 0, 0);
            _brushes["transparent"] = gfx.CreateSolidBrush(0, 0, 0, 0);
            _brushes["slider_red"] = gfx.CreateSolidBrush(237, 56, 37);
            _brushes["fixed_item_background"] = gfx.CreateSolidBrush(51, 51, 51);
            _brushes["power_option_background"] = gfx.CreateSolidBrush(68, 68, 68);
            _brushes["power_option_line"] = gfx.CreateSolidBrush(87, 87, 87);
            _brushes["item_status_on"] = _brushes["slider_red"];
            _brushes["item_status_off"] = gfx.CreateSolidBrush(179, 179, 179);
            // Picks the text colour from the theme at setup time, which is why DrawGraphics reruns
            // this method when the theme flips.
            _brushes["draw_text"] = SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark ? _brushes["white"] : _brushes["black"];
        }

        private void setupFonts(Graphics gfx)
        {
            // A starting font only; the first visible frame replaces it with a fitted one.
            _fonts["osd_display_name"] = gfx.CreateFont(MibeTo.fontName, 15, true);
            _fonts["osd_display_status"] = gfx.CreateFont(MibeTo.fontName, 23, true);
        }

        /// <summary>
        /// Starts at size 30 and measures only the longest line the draw handler will print for the
        /// current UI language. That line is the longest single word, the longer of two two-word
        /// pairs, the longer of a pair and the third word, or the whole string. The existing
        /// osd_display_name font is disposed first, so callers must store the result back into
        /// _fonts.
        /// </summary>
        private Font GetNewFontDisplayName(Graphics gfx, int widthMax, int height)
        {
            var fontsize = 30;
            _fonts["osd_display_name"].Dispose();
            var fontDisplayName = gfx.CreateFont(MibeTo.fontName, fontsize, true);

            string[] arr = MibeTo.sScreenShotSaved.Split(' ');
            string TempStr = "";
            switch (MibeTo.iUILCID)
            {
                case 1031: // HRD
                    // The longest single word, as this language draws its first two words on
                    // separate lines.
                    TempStr = arr.OrderByDescending(s => s.Length).First();
                    break;
                case 3082: // CES Modern Sort, spain
                case 2070:  // PT
                    // Needs at least four words, since arr[3] is read. Words of 3, 5, 4 and 6
                    // letters give pairs of 9 and 11 characters, so the second pair is measured.
                    TempStr = new string[] { arr[0] + " " + arr[1], arr[2] + " " + arr[3] }.OrderByDescending(s => s.Length).First();
                    break;
                case 1036: // FRA
                case 1045: // PL
                case 1049: // RU
                case 1055: // TR
                    TempStr = new string[] { arr[0] + " " + arr[1], arr[2] }.OrderByDescending(s => s.Length).First();
                    break;
                case 1028: // TW
                case 1033: // EN
                case 1040: // IT
                case 1041: // JP
                case 1042: // KR
                case 2052: // CHS
                default:
                    TempStr = MibeTo.sScreenShotSaved;
                    break;
            }

            var size_item_name = gfx.MeasureString(fontDisplayName, TempStr);
            // Height is only checked inside the loop, so a line that fits in width keeps size 30
            // even if it is taller than height.
            if (size_item_name.X > widthMax)
            {
                // Shrinks one point at a time until both width and height fit. Each pass disposes
                // the previous font before creating the next, and there is no lower bound, so text
                // that never fits keeps reducing the size below 1.
                while ((int)size_item_name.X > widthMax || (int)size_item_name.Y > height)
                {
                    fontsize = fontsize - 1;
                    fontDisplayName.Dispose();
                    fontDisplayName = gfx.CreateFont(MibeTo.fontName, fontsize, true);
                    size_item_name = gfx.MeasureString(fontDisplayName, TempStr);
                }
            }
            return fontDisplayName;
        }

        private void setupImages(Graphics gfx)
        {
            // Images are loaded from the images folder next to the executing assembly. The dark or
            // light file is chosen by the current theme and stored under the same key, so the
            // previous image has to be disposed first, as the callers do.
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark)
            {
                _osdItemImages[OSDItemImage.OSDScreenshotToast] = gfx.CreateImage(dir + @"\images\osd_screenshot_saved.png");
            }
            else
            {
                _osdItemImages[OSDItemImage.OSDScreenshotToast] = gfx.CreateImage(dir + @"\images\osd_screenshot_saved_light.png");
            }
        }

        /// <summary>
        /// Releases the brushes, fonts and images created during setup when the window tears down
        /// its graphics.
        /// </summary>
        private void _window_DestroyGraphics(object sender, GameOverlay.Windows.DestroyGraphicsEventArgs e)
        {
            foreach (var pair in _brushes)
                pair.Value.Dispose();

            foreach (var pair in _fonts)
                pair.Value.Dispose();

            foreach (var pair in _osdItemImages)
                pair.Value.Dispose();
        }

        private void _window_DrawGraphics(object sender, GameOverlay.Windows.DrawGraphicsEventArgs e)
        {
            //screen resoultion changed event.
            var gfx = e.Graphics;

            // Clear Scene
            gfx.ClearScene(_brushes["background"]);

            // Draw Somethings
            gfx.DrawGeometry(_gridGeometry, _brushes["grid"]);

            // reset brushes...
            bool isDarkTheme = SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark;
            // Compares against the theme of the last rebuild. Disposing comes first because
            // setupBrushes and setupImages overwrite the same keys with new objects.
            if (_isDarkTheme != isDarkTheme)
            {
                foreach (var pair in _brushes)
                    pair.Value.Dispose();
                foreach (var pair in _osdItemImages)
                    pair.Value.Dispose();
                _isDarkTheme = isDarkTheme;
                setupBrushes(gfx);
                setupImages(gfx);
            }

            // func here...
            MibeTo.GetVariables();
            // Captured after GetVariables so the check below can compare them with the live
            // primary screen bounds.
            int variableScreenWidth = MibeTo.screenWidth;
            int variableScreenHeight = MibeTo.screenHeight;

            for (int iItem = 0; iItem < lstOSDItems.Count; iItem++)
            {
                OSDItem _lstItem = lstOSDItems[iItem];
                if (_lstItem.visible == true && _lstItem.itemType == OSDItemType.OSDScreenshotSaveToast)
                {
                    //custom item image.
                    _randomFigures[0](gfx, _lstItem.OSDX, _lstItem.OSDY, _lstItem.backgroundImage, _lstItem.Width, _lstItem.Height);

                    // Text starts 34% across the item, and 60% of the item width is the limit
                    // given to font fitting: 107 and 189 for a 316-pixel-wide item.
                    int iStartWidth = (int)(_lstItem.Width * 0.34f);
                    int iStartWidth2 = (int)(_lstItem.Width * 0.6f);
                    string[] arr = _lstItem.osdDisplayName.Split(' ');
                    int iHeight_forFont = 0;
                    int iStarY_forFont = 0;
                    int iStarY2_forFont = 0;
                    switch (MibeTo.iUILCID)
                    {
                        case 1031: // HRD
                            //item name.
                            iHeight_forFont = (int)(_lstItem.Height / (3 * 1f));
                            iStarY_forFont = (int)(iHeight_forFont * 0.5f);
                            _fonts["osd_display_name"] = GetNewFontDisplayName(gfx, iStartWidth2, iHeight_forFont);
                            iStarY2_forFont = (int)((iHeight_forFont - (int)_fonts["osd_display_name"].FontSize) * 0.5f);
                            // The first two words each get their own line.
                            gfx.DrawText(_fonts["osd_display_name"], _brushes["draw_text"], iStartWidth, iStarY_forFont + iStarY2_forFont,
                                arr[0]);
                            gfx.DrawText(_fonts["osd_display_name"], _brushes["draw_text"], iStartWidth, iStarY_forFont + iHeight_forFont + iStarY2_forFont,
                                arr[1]);
                            break;
                        case 2070:  // PT
                        case 3082: // CES Modern Sort, spain
                            //item name.
                            iHeight_forFont = (int)(_lstItem.Height / (3 * 1f));
                            iStarY_forFont = (int)(iHeight_forFont * 0.5f);
                            _fonts["osd_display_name"] = GetNewFontDisplayName(gfx, iStartWidth2, iHeight_forFont);
                            iStarY2_forFont = (int)((iHeight_forFont - (int)_fonts["osd_display_name"].FontSize) * 0.5f);
                            // Two words per line, which needs at least four words in the display
                            // name.
                            gfx.DrawText(_fonts["osd_display_name"], _brushes["draw_text"], iStartWidth, iStarY_forFont + iStarY2_forFont,
                                arr[0] + " " + arr[1]);
                            gfx.DrawText(_fonts["osd_display_name"], _brushes["draw_text"], iStartWidth, iStarY_forFont + iHeight_forFont + iStarY2_forFont,
                                arr[2] + " " + arr[3]);
                            break;
                        case 1036: // FRA
                        case 1045: // PL
                        case 1049: // RU
                        case 1055: // TR
                            //item name.
                            iHeight_forFont = (int)(_lstItem.Height / (3 * 1f));
                            iStarY_forFont = (int)(iHeight_forFont * 0.5f);
                            _fonts["osd_display_name"] = GetNewFontDisplayName(gfx, iStartWidth2, iHeight_forFont);
                            iStarY2_forFont = (int)((iHeight_forFont - (int)_fonts["osd_display_name"].FontSize) * 0.5f);
                            // The first two words go on line one and the third word alone on line
                            // two.
                            gfx.DrawText(_fonts["osd_display_name"], _brushes["draw_text"], iStartWidth, iStarY_forFont + iStarY2_forFont,
                                arr[0] + " " + arr[1]);
                            gfx.DrawText(_fonts["osd_display_name"], _brushes["draw_text"], iStartWidth, iStarY_forFont + iHeight_forFont + iStarY2_forFont,
                                arr[2]);
                            break;
                        case 1028: // TW
                        case 1033: // EN
                        case 1040: // IT
                        case 1041: // JP
                        case 1042: // KR
                        case 2052: // CHS
                        default:
                            //item name.
                            _fonts["osd_display_name"] = GetNewFontDisplayName(gfx, iStartWidth2, (int)(_lstItem.Height / (3 * 1f)));
                            gfx.DrawText(_fonts["osd_display_name"], _brushes["draw_text"], iStartWidth, (int)((_lstItem.Height - _fonts["osd_display_name"].FontSize) * 0.5f),
                            _lstItem.osdDisplayName);
                            break;
                    }
                }
                else
                {
                    continue;
                }
            }

            // Get Resoultion again...
            int s_screenWidth, s_screenHeight;
            s_screenWidth = SRFrm.Screen.PrimaryScreen.Bounds.Width;
            s_screenHeight = SRFrm.Screen.PrimaryScreen.Bounds.Height;

            // Any mismatch between the stored size and the primary screen bounds sets the shared
            // flag handled below.
            if ((variableScreenWidth != s_screenWidth) || (variableScreenHeight != s_screenHeight))
            {
                MibeTo.resoultionChanged = true;
            }

            // func here...
            if (MibeTo.resoultionChanged)
            {
                // Cleared before the redraw call at the end, which would otherwise enter this
                // branch again straight away.
                MibeTo.resoultionChanged = false;
                MibeTo.GetVariables();

                // A condition that is never true makes SpinUntil wait the full timeout, here about
                // 10 ms, before the items are rebuilt at the new size.
                SpinWait.SpinUntil(() => false, 10);
                GetOSDItems();

                // The window takes its new size from MibeTo.osdWidth and osdHeight, then this
                // handler calls itself to paint the frame again with the rebuilt items.
                _window.Width = MibeTo.osdWidth;
                _window.Height = MibeTo.osdHeight;
                _window_DrawGraphics(sender, e);
            }
        }

        public void Run()
        {
            // Create starts the overlay, and Join blocks the caller until the window's thread
            // ends.
            _window.Create();
            _window.Join();
        }

        ~OSDScreenShotToast()
        {
            Dispose(false);
        }

        /// <summary>
        /// The object parameter fits a parameterized thread start; it must hold an
        /// OSDMain.ToastMessage, or the cast throws. Nothing happens when OSDMain.showOSDToast
        /// returns false. Otherwise every item is hidden, item 0 is shown only for ScreenCapture,
        /// and the window is shown, held for about two seconds and hidden.
        /// </summary>
        public void ToastShowAndHide(object objToastMessage)
        {
            if (!OSDMain.showOSDToast())
                return;

            for (int iItem = 0; iItem < this.lstOSDItems.Count; iItem++)
            {
                // Read, change and write back, so the update reaches the list whether OSDItem is a
                // value or a reference type.
                OSDItem _lstItem = this.lstOSDItems[iItem];
                _lstItem.visible = false;
                this.lstOSDItems[iItem] = _lstItem;
            }
            if ((OSDMain.ToastMessage)objToastMessage == OSDMain.ToastMessage.ScreenCapture)
            {
                // GetOSDItems puts the screenshot toast at index 0, so this index picks that item.
                OSDItem _lstItem = this.lstOSDItems[0];
                _lstItem.visible = true;
                this.lstOSDItems[0] = _lstItem;
            }
            _window.Show();

            // Waits the whole 2000 ms, since the condition never becomes true. The calling thread
            // is blocked while the toast is up.
            SpinWait.SpinUntil(() => false, 2000);
            _window.Hide();
        }

        /// <summary>
        /// The window is disposed whether this is called from Dispose or from the finalizer, and
        /// disposedValue turns later calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                _window.Dispose();
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
            Dispose(disposing: true);
            // The finalizer is skipped because the window has already been released.
            GC.SuppressFinalize(this);
        }
    }
}
