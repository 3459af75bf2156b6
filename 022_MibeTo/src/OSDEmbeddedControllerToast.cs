/*
 * Draws a topmost GameOverlay toast: a background image with a wrapped message and two
 * side-by-side buttons, with focus links moving left and right between them. The constructor sizes
 * the window from the static startX, startY, width and height, builds the item list through
 * GetOSDItems, and attaches the setup, draw and destroy handlers. Run then creates the window and
 * blocks on it. Each frame rebuilds the brushes and images for the current skin theme, rebuilds
 * the layout when the surface size differs from item 0, and re-fits the message font, splitting
 * the text into up to four lines held in sStatus.
 */
using GameOverlay.Drawing;
using GameOverlay.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Point = GameOverlay.Drawing.Point;

namespace MibeTo
{
    public class OSDEmbeddedControllerToast : IDisposable
    {
        /// <summary>
        /// Owned by this toast and disposed at most once through Dispose(bool).
        /// </summary>
        public readonly GraphicsWindow _window;
        /// <summary>
        /// Brushes keyed by name; some entries alias others rather than holding their own instance,
        /// so one brush can sit under several keys.
        /// </summary>
        private readonly Dictionary<string, SolidBrush> _brushes;
        private readonly Dictionary<string, Font> _fonts;
        /// <summary>
        /// Images keyed by OSDItemImage. Only OSDEndTaskToast, ButtonNormal and ButtonPress are
        /// ever loaded, and drawing looks images up by key.
        /// </summary>
        private readonly Dictionary<OSDItemImage, Image> _osdItemImages;

        /// <summary>
        /// Win32 PostMessage queues a message to the given window and returns without waiting for
        /// it to be handled.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "PostMessage")]
        public static extern Int32 PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Static, so every instance shares it and each construction overwrites it.
        /// </summary>
        public static IntPtr thishandle = IntPtr.Zero;
        public List<OSDItem> lstOSDItems = new List<OSDItem>();
        /// <summary>
        /// Static layout shared by all instances. The draw handler writes width and height from the
        /// surface size, and GetOSDItems reads them to place the items.
        /// </summary>
        public static int width = 0;
        public static int height = 0;
        public static int startX = 0;
        public static int startY = 0;
        private Geometry _gridGeometry;
        /// <summary>
        /// Only index 0 is created, and it draws an image scaled into a given box.
        /// </summary>
        private List<Action<Graphics, float, float, OSDItemImage, int, int>> _randomFigures;
        /// <summary>
        /// Up to four wrapped message lines, filled by GetNewFontEmbeddedControllerToastInfo. Empty
        /// entries are skipped when drawing.
        /// </summary>
        private string[] sStatus = new string[] { "", "", "", "" };
        /// <summary>
        /// The handle is stored before the window is built because the GraphicsWindow constructor
        /// takes it from the static field.
        /// </summary>
        public OSDEmbeddedControllerToast(IntPtr ptrMainForm)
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

            _window = new GraphicsWindow(startX, startY, OSDEmbeddedControllerToast.width, OSDEmbeddedControllerToast.height, thishandle, gfx)
            {
                FPS = 24,
                IsTopmost = true,
                IsVisible = true
            };

            // Items are built before the handlers are attached, so the draw handler can index item
            // 0 from the first frame.
            this.GetOSDItems();
            _window.DestroyGraphics += _window_DestroyGraphics;
            _window.DrawGraphics += _window_DrawGraphics;
            _window.SetupGraphics += _window_SetupGraphics;
        }
  
        /// <summary>
        /// Rebuilds the list in the fixed order the draw handler relies on: index 0 is the
        /// full-window background and indexes 1 and 2 are the buttons. An exception leaves the list
        /// partly filled.
        /// </summary>
        public void GetOSDItems()
        {
            try
            {
                lstOSDItems.Clear();
                // Covers the whole window and is marked not visible. Its size is what the draw
                // handler compares against the surface to detect a resize.
                OSDItem itemMain = new OSDItem();
                itemMain.OSDX = startX;
                itemMain.OSDY = startY;
                itemMain.Width = width;
                itemMain.Height = height;
                itemMain.itemType = OSDItemType.Empty;
                itemMain.osdDisplayName = MibeTo.sDisableBuiltInController;
                itemMain.osdDisplayStatus = "";
                itemMain.visible = false;
                itemMain.focus = false;
                itemMain.backgroundImage = OSDItemImage.OSDEndTaskToast;
                itemMain.backgroundImagePress = OSDItemImage.Transparent;
                lstOSDItems.Add(itemMain);


                OSDItem itemDisable = new OSDItem();
                // With width 800 and height 400, the left button sits at x 100, y 300 and is 260
                // by 66 pixels.
                itemDisable.OSDX = (int)(width* 0.125f);
                itemDisable.OSDY = (int)(height * 0.75f);
                itemDisable.Width = (int)(width * 0.325f);
                itemDisable.Height = (int)(height * 0.165f);
                itemDisable.itemType = OSDItemType.OSDEmbeddedControllerToastDisable;
                itemDisable.osdDisplayName =MibeTo.sKeepDisable;
                itemDisable.osdDisplayStatus = "";
                itemDisable.visible = true;
                itemDisable.focus = false;
                itemDisable.backgroundImage = OSDItemImage.ButtonNormal;
                itemDisable.backgroundImagePress = OSDItemImage.ButtonPress;
                itemDisable.focusLeft = OSDItemType.Empty;
                itemDisable.focusUp = OSDItemType.Empty;
                itemDisable.focusDown = OSDItemType.Empty;
                // Only horizontal links are set: right from this button leads to the other one,
                // and every other direction is Empty.
                itemDisable.focusRight = OSDItemType.OSDEmbeddedControllerToastKeepEnabled;
                lstOSDItems.Add(itemDisable); 
                
                
                OSDItem itemEnable = new OSDItem();
                // Placed after the left button plus a gap of a tenth of the width. With width 800
                // that is 100 + 260 + 80 = 440, so its right edge lands at 700, leaving the same
                // 100-pixel margin as the left side.
                itemEnable.OSDX = itemDisable.OSDX + itemDisable.Width + (int)(width * 0.1f);
                itemEnable.OSDY = itemDisable.OSDY;
                itemEnable.Width = (int)(width * 0.325f);
                itemEnable.Height = (int)(height * 0.165f);
                itemEnable.itemType = OSDItemType.OSDEmbeddedControllerToastKeepEnabled;
                itemEnable.osdDisplayName = MibeTo.sKeepEnabled;
                itemEnable.osdDisplayStatus = "";
                itemEnable.visible = true;
                itemEnable.focus = false;
                itemEnable.backgroundImage = OSDItemImage.ButtonNormal;
                itemEnable.backgroundImagePress = OSDItemImage.ButtonPress;
                itemEnable.focusLeft = OSDItemType.OSDEmbeddedControllerToastDisable;
                itemEnable.focusUp = OSDItemType.Empty;
                itemEnable.focusDown = OSDItemType.Empty;
                itemEnable.focusRight = OSDItemType.Empty;
                lstOSDItems.Add(itemEnable);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// On a resource rebuild only brushes and images are recreated and the method returns
        /// early, so the fonts, geometry and figure list made on the first call are kept.
        /// </summary>
        private void _window_SetupGraphics(object sender, SetupGraphicsEventArgs e)
        {
            var gfx = e.Graphics;
            if (e.RecreateResources)
            {
                foreach (var pair in _brushes) pair.Value.Dispose();
                foreach (var item in _osdItemImages) item.Value.Dispose();
            }

            setupBrushes(gfx);
            setupImages(gfx);
            if (e.RecreateResources)
                return;

            setupFonts(gfx);

            _gridGeometry = gfx.CreateGeometry();
            _gridGeometry.Close();

            _randomFigures = new List<Action<Graphics, float, float, OSDItemImage,int,int>>
            {
                new Action<Graphics, float, float, OSDItemImage,int,int>((g,x,y,z,w,h) => { g.DrawImage(_osdItemImages[z], x, y, x+w, y+h,1,true); })
            };
        }
       
        /// <summary>
        /// Later calls overwrite the entries, so callers dispose the old values before calling
        /// again.
        /// </summary>
        private void setupBrushes(Graphics gfx)
        {
            _brushes["black"] = gfx.CreateSolidBrush(0, 0, 0, 255);
            _brushes["white"] = gfx.CreateSolidBrush(255, 255, 255, 255);
            _brushes["red"] = gfx.CreateSolidBrush(237, 56, 37, 255);
            _brushes["green"] = gfx.CreateSolidBrush(0, 255, 0, 0.4f);
            _brushes["blue"] = gfx.CreateSolidBrush(0, 0, 255, 255);
            _brushes["background"] = gfx.CreateSolidBrush(0, 255, 0, 0.3f);
            _brushes["grid"] = gfx.CreateSolidBrush(255, 255, 255, 0.2f);
            _brushes["random"] = gfx.CreateSolidBrush(0, 0, 0, 255);
            _brushes["transparent"] = gfx.CreateSolidBrush(0, 0, 0, 0);
            _brushes["slider_red"] = gfx.CreateSolidBrush(237, 56, 37, 255);
            _brushes["fixed_item_background"] = gfx.CreateSolidBrush(51, 51, 51, 255);
            _brushes["power_option_background"] = gfx.CreateSolidBrush(68, 68, 68, 255);
            _brushes["power_option_line"] = gfx.CreateSolidBrush(87, 87, 87, 255);
            // Aliases rather than creates, so this entry and slider_red are the same brush.
            _brushes["item_status_on"] = _brushes["slider_red"];
            _brushes["item_status_off"] = gfx.CreateSolidBrush(179, 179, 179, 255);
            // Text colour follows the skin theme, read on every call: white for Dark, black
            // otherwise. This entry is also an alias.
            _brushes["draw_text"] = SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark ?
                _brushes["white"] : _brushes["black"];
        }
        private void setupFonts(Graphics gfx)
        {
            // Both fonts start at size 15. The status font is replaced every frame with a fitted
            // one.
            _fonts["osd_display_name"] = gfx.CreateFont(MibeTo.fontName, 15.0f, true);
            _fonts["osd_display_status"] = gfx.CreateFont(MibeTo.fontName, 15.0f, true);                   
        }
        private void setupImages(Graphics gfx)
        {
            // Image paths are resolved against the folder of the running assembly, not the working
            // directory.
            string sCurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The light-theme images are used only when the Game Bar OSD check passes and the
            // theme is not Dark. Every other case loads the dark set.
            if (MibeTo.IsInstalledGameBarOSD())
            {
                if (SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark)
                {
                    _osdItemImages[OSDItemImage.OSDEndTaskToast] = gfx.CreateImage(sCurrentDirectory + @"\images\embeddedcontrollertoast.png");
                    _osdItemImages[OSDItemImage.ButtonNormal] = gfx.CreateImage(sCurrentDirectory + @"\images\btn_normal.png");
                    _osdItemImages[OSDItemImage.ButtonPress] = gfx.CreateImage(sCurrentDirectory + @"\images\btn_press.png");
                }
                else
                {
                    _osdItemImages[OSDItemImage.OSDEndTaskToast] = gfx.CreateImage(sCurrentDirectory + @"\images\embeddedcontrollertoast_light.png");
                    _osdItemImages[OSDItemImage.ButtonNormal] = gfx.CreateImage(sCurrentDirectory + @"\images\btn_normal_light.png");
                    _osdItemImages[OSDItemImage.ButtonPress] = gfx.CreateImage(sCurrentDirectory + @"\images\btn_press_light.png");
                }
            }
            else
            {
                _osdItemImages[OSDItemImage.OSDEndTaskToast] = gfx.CreateImage(sCurrentDirectory + @"\images\embeddedcontrollertoast.png");
                _osdItemImages[OSDItemImage.ButtonNormal] = gfx.CreateImage(sCurrentDirectory + @"\images\btn_normal.png");
                _osdItemImages[OSDItemImage.ButtonPress] = gfx.CreateImage(sCurrentDirectory + @"\images\btn_press.png");
            }         
        }
        private void _window_DestroyGraphics(object sender, DestroyGraphicsEventArgs e)
        {
            foreach (var pair in _brushes) pair.Value.Dispose();
            foreach (var pair in _fonts) pair.Value.Dispose();
            foreach (var item in _osdItemImages) item.Value.Dispose();
        }
        /// <summary>
        /// Each frame clears to the current background brush, then disposes and recreates every
        /// brush and image. Because setupBrushes and setupImages read the skin theme again, a theme
        /// change shows on the next frame.
        /// </summary>
        private void _window_DrawGraphics(object sender, DrawGraphicsEventArgs e)
        {
            var gfx = e.Graphics;
            gfx.ClearScene(_brushes["background"]);

            foreach (var pair in _brushes) pair.Value.Dispose();
            foreach (var pair in _osdItemImages) pair.Value.Dispose();
            setupBrushes(gfx);
            setupImages(gfx);
            // When the surface size differs from item 0, the static size is updated, the items are
            // rebuilt and the handler re-enters itself. The inner call sees matching sizes and
            // does not recurse. This call then carries on to the loop below with the rebuilt
            // items.
            if (gfx.Height != lstOSDItems[0].Height || gfx.Width != lstOSDItems[0].Width)// video mode switch
            {
                width = gfx.Width;
                height = gfx.Height;
                this.GetOSDItems();//reinialize items
                _window_DrawGraphics(sender, e);
            }
            for (int i = 0; i < lstOSDItems.Count; i++)
            {
                OSDItem item = lstOSDItems[i];
                switch (i)
                {
                    case 0:
                        _randomFigures[0].Invoke(gfx, 0f, 0f, item.backgroundImage,item.Width,item.Height);
                        // The text inset is 8% of the width, and the status font is fitted to 84%
                        // of the width and half the height. Width 800 gives an inset of 64 and a
                        // fit width of 672.
                        int displayNameY = (int)(item.Width * 0.08f);
                        int displayStatusX = (int)(lstOSDItems[0].Width * 0.84f);
                        _fonts["osd_display_status"].Dispose();
                        _fonts["osd_display_status"] = GetNewFontEmbeddedControllerToastInfo(gfx, displayStatusX, (int)(item.Height*0.5f));
                        // Line height comes from measuring the whole message once in the fitted
                        // font.
                        int fontStatusheight = (int)gfx.MeasureString(_fonts["osd_display_status"], MibeTo.sDisableBuiltInController).Y;
                                            

                        for (int fs = 0; fs < sStatus.Length ; fs++)
                        {
                            if (sStatus[fs] != "")
                            {
                                if (MibeTo.iUILCID == 1028 || MibeTo.iUILCID == 2052)// traditional chinese,simplified chinese
                                {
                                    gfx.DrawText(_fonts["osd_display_status"], _brushes["draw_text"], displayNameY, (int)(item.Height / 10f) + fontStatusheight * (fs + 0.5f), sStatus[fs]);
                                }
                                else
                                {
                                    gfx.DrawText(_fonts["osd_display_status"], _brushes["draw_text"], displayNameY, (int)(item.Height / 10f) + fontStatusheight * (fs + 0.8f), sStatus[fs]);
                                }
                            }
                        }
                        break;
                    // Buttons get a 2-pixel red frame when focused. The pressed image shows while
                    // the left mouse button is down.
                    case 1:
                    case 2:
                        if (item.focus)
                        {
                            gfx.DrawRectangle(_brushes["slider_red"], item.OSDX, item.OSDY, item.OSDX + item.Width, item.OSDY + item.Height, 2);
                        }
                        var action = _randomFigures[0];// 0: background
                        if (item.mouseLButtonDown)
                        {
                            action.Invoke(gfx, item.OSDX, item.OSDY, item.backgroundImagePress, item.Width, item.Height);
                        }
                        else
                        {
                            action.Invoke(gfx, item.OSDX, item.OSDY, item.backgroundImage,item.Width,item.Height);
                        }

                        Point size = gfx.MeasureString(_fonts["osd_display_status"], item.osdDisplayName);
                        // Centres the label from its measured size. A 260-wide button at x 100
                        // with a 100-wide label draws the text at x 180.
                        gfx.DrawText(_fonts["osd_display_status"], _brushes["draw_text"], item.OSDX + ((item.Width - size.X) / 2), item.OSDY + ((item.Height - size.Y) / 2), item.osdDisplayName);
                        break;
                }
            }
        }
        /// <summary>
        /// Starts at size 30, or 15 for LCIDs 1028 and 2052, and steps down one size until the
        /// measured text is within both limits. The first measurement uses sEndCurrentTask and the
        /// loop measures sCurrentUsing.
        /// </summary>
        private Font GetNewFontDisplayName(Graphics gfx, int widthMax, int heightMax)
        {
            int iRecomFontSize = 30;
            if (MibeTo.iUILCID == 1028 || MibeTo.iUILCID == 2052)
            {
                iRecomFontSize = 15;
            }
            var font = gfx.CreateFont(MibeTo.fontName, iRecomFontSize, true);
            Point size = gfx.MeasureString(font, MibeTo.sEndCurrentTask);
            while ((int)size.X > widthMax || size.Y > heightMax)
            {
                iRecomFontSize--;
                font = gfx.CreateFont(MibeTo.fontName, iRecomFontSize, true);
                size = gfx.MeasureString(font, MibeTo.sCurrentUsing);
            }
            return font;
        }
        /// <summary>
        /// Starts at 30, or 25 for LCIDs 1028 and 2052, and shrinks only while sMode is wider than
        /// widthMax. Height is not checked.
        /// </summary>
        private Font GetNewFontDisplayMode(Graphics gfx, int widthMax, string sMode)
        {
            int iRecomFontSize = 30;
            if (MibeTo.iUILCID == 1028 || MibeTo.iUILCID == 2052)
            {
                iRecomFontSize = 25;
            }
            var font = gfx.CreateFont(MibeTo.fontName, iRecomFontSize, true);
            Point size = gfx.MeasureString(font, sMode);
            if (size.X > widthMax)
            {
                while ((int)size.X > widthMax)
                {
                    iRecomFontSize--;
                    font = gfx.CreateFont(MibeTo.fontName, iRecomFontSize, true);
                    size = gfx.MeasureString(font, sMode);
                }
            }
            return font;
        }
        /// <summary>
        /// If the message already fits widthMax on one line at size 20, it goes into sStatus[0]
        /// unchanged and the other entries keep their values. Otherwise the font shrinks, disposing
        /// the old font each step, and the text is wrapped into sStatus.
        /// </summary>
        private Font GetNewFontEmbeddedControllerToastInfo(Graphics gfx, int widthMax, int heightMax)
        {
            int iRecomFontSize = 20;
            if (MibeTo.iUILCID == 1028 || MibeTo.iUILCID == 2052)
            {
                iRecomFontSize = 20;
            }
            var font = gfx.CreateFont(MibeTo.fontName, iRecomFontSize, true);
            Point size = gfx.MeasureString(font, MibeTo.sDisableBuiltInController);
            if (size.X > widthMax)
            {
                // Shrinks until the text is at most 2.8 widths long and three and a half lines fit
                // below heightMax. With widthMax 672 and heightMax 200, it stops once the width is
                // at most 1881 and the truncated line height is at most 57.
                while ((int)size.X > (int)(2.8f * widthMax) || (int)size.Y * 3.5f >= heightMax)
                {
                    iRecomFontSize--;
                    font.Dispose();
                    font = gfx.CreateFont(MibeTo.fontName, iRecomFontSize, true);
                    size = gfx.MeasureString(font, MibeTo.sDisableBuiltInController);
                }
                string[] str1 = null;
                // Text for LCIDs 1028 and 2052 is split per character, and other text is split on
                // spaces. In both cases a space follows each token as it is joined.
                if (MibeTo.iUILCID == 1028 || MibeTo.iUILCID == 2052)
                {
                   str1 = MibeTo.sDisableBuiltInController.ToCharArray().Select(c => c.ToString()).ToArray();
                }
                else
                {
                    str1 = MibeTo.sDisableBuiltInController.Split(' ');
                }
                string sTempSplit = "";
                string sTempSplit2 = "";
                sStatus[0] = "";
                sStatus[1] = "";
                sStatus[2] = "";
                sStatus[3] = "";
                // Greedy wrap: tokens are added while the line stays narrower than widthMax. On
                // overflow, the last fitting line goes into the first empty sStatus slot and the
                // overflowing token starts a new line. The final token always flushes its line. A
                // first token too wide on its own stores an empty line, which leaves that slot
                // free, and text beyond four lines finds no slot.
                for (int k = 0; k < str1.Length; k++)
                {
                    sTempSplit = sTempSplit + str1[k] + " ";
                    if (gfx.MeasureString(font, sTempSplit).X < widthMax)                    
                    {
                        sTempSplit2 = sTempSplit;
                        if (k == str1.Length - 1)
                        {
                            for (int i = 0; i < sStatus.Length; i++)
                            {
                                if (sStatus[i] == "")
                                {
                                    sStatus[i] = sTempSplit2;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < sStatus.Length; i++)
                        {
                            if (sStatus[i] == "")
                            {
                                sStatus[i] = sTempSplit2;
                                break;
                            }
                        }
                        sTempSplit = str1[k] + " ";
                        sTempSplit2 = sTempSplit;
                        if (k == str1.Length - 1)
                        {
                            for (int i = 0; i < sStatus.Length; i++)
                            {
                                if (sStatus[i] == "")
                                {
                                    sStatus[i] = sTempSplit2;
                                    break;
                                }
                            }
                        }
                    }
                } 
              
                return font;
            }
            else
            {
                sStatus[0] = MibeTo.sDisableBuiltInController;
                return font;
            }            
        }
     

        /// <summary>
        /// Creates the window and blocks the caller until the window's thread ends.
        /// </summary>
        public void Run()
        {
            _window.Create();
            _window.Join();
        }
        #region IDisposable Support
        /// <summary>
        /// Guards against disposing the window twice.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// The finalizer also disposes the window, since Dispose(bool) ignores its flag.
        /// </summary>
        ~OSDEmbeddedControllerToast()
        {
            this.Dispose(false);
        }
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
            // The finalizer is no longer needed after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
