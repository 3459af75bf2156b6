/*
 * Draws a low-battery toast in a topmost GameOverlay window and decides when to show it. The
 * constructor reads the battery level, builds the single toast item, starts a timer and creates
 * the window, whose setup, draw and destroy events call back into this class. Each timer tick
 * reads the aggregate battery status and percentage and retunes the interval. On the first reading
 * at or below 15% while not charging, it starts a thread that shows and hides the window three
 * times. Each frame rebuilds brushes and images, refits the font, wraps the message into up to
 * three lines, and relays out after a screen size change.
 */
using GameOverlay.Drawing;
using GameOverlay.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace MibeTo
{
    public class OSDToastMessage : IDisposable
    {
        /// <summary>
        /// Latch for the toast. It is set when the toast starts and cleared only by a reading above
        /// the threshold, so the toast runs once per drop to 15% or below, not on every tick.
        /// </summary>
        private bool bLowerThan15 = false;
        /// <summary>
        /// Set by the constructor from the main form's handle and passed to GraphicsWindow as its
        /// parent; being static, it is shared by all instances.
        /// </summary>
        public static IntPtr thishandle = IntPtr.Zero;
        public readonly GraphicsWindow _window;
        private readonly Dictionary<string, SolidBrush> _brushes;
        private readonly Dictionary<string, Font> _fonts;
        /// <summary>
        /// Images keyed by item enum. setupImages overwrites entries, so every path that reloads
        /// them disposes the old ones first.
        /// </summary>
        private readonly Dictionary<OSDItemImage, Image> _osdItemImages;
        private Geometry _gridGeometry;
        /// <summary>
        /// Drawing actions by position; only index 0 exists. It draws the item's image stretched
        /// over x..x+w, y..y+h at full opacity. The list is created in SetupGraphics, so drawing
        /// relies on setup having run.
        /// </summary>
        private List<Action<Graphics, float, float, OSDItemImage, int, int>> _randomFigures;
        private bool bCharging = false;

        public bool IsOSDVisible
        {
            get
            {
                return _window._isVisible;
            }
        }

        [DllImport("User32.dll")]
        public static extern int PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// GetOSDItems clears and refills this list with exactly one item.
        /// </summary>
        public List<OSDItem> lstOSDItems = new List<OSDItem>();
        private System.Timers.Timer updateTimer = new System.Timers.Timer();
        private int iPercentage = 100;
        /// <summary>
        /// Up to three wrapped lines of the low-battery message, filled by
        /// GetNewFontLowBatteryInfo. An empty string marks an unused slot, which drawing skips.
        /// </summary>
        private string[] sStatus = new string[] { "", "", "" };

        public OSDToastMessage(IntPtr ptrMainForm)
        {
            thishandle = ptrMainForm;
            // BatteryLifePercent is a 0–1 fraction, so 0.42 becomes 42. This cast truncates,
            // whereas the timer check rounds.
            iPercentage = (int)(SystemInformation.PowerStatus.BatteryLifePercent * 100);
            MibeTo.WriteLog("OSDToastMessage constructor, Battery Percentage = " + iPercentage + string.Format("% , bLowerThan15={0}", bLowerThan15));
            GetOSDItems();
            // The timer starts before the window exists, and its first check comes one interval
            // (one minute) later.
            startTimer();

            _brushes = new Dictionary<string, SolidBrush>();
            _fonts = new Dictionary<string, Font>();
            _osdItemImages = new Dictionary<OSDItemImage, Image>();

            var gfx = new Graphics()
            {
                MeasureFPS = true,
                PerPrimitiveAntiAliasing = true,
                TextAntiAliasing = true
            };

            // When IsInstalledGameBarOSD is true, the window's right edge touches the screen's
            // right edge (x = screenWidth − width); otherwise it sits at x 0. Its size matches the
            // item from GetOSDItems; e.g. tileWidth 150 gives width 390.
            if (MibeTo.IsInstalledGameBarOSD())
            {
                _window = new GraphicsWindow(MibeTo.screenWidth - (int)(MibeTo.tileWidth * 2.6f), (int)(MibeTo.statusBarHeight * 0.6f), (int)(MibeTo.tileWidth * 2.6f), (int)(MibeTo.tileSliderHeight * 1.5f), thishandle, gfx)
                {
                    FPS = 24,
                    IsTopmost = true,
                    IsVisible = true
                };
            }
            else
            {
                _window = new GraphicsWindow(0, (int)(MibeTo.statusBarHeight * 0.6f), (int)(MibeTo.tileWidth * 2.6f), (int)(MibeTo.tileSliderHeight * 1.5f), thishandle, gfx)
                {
                    FPS = 24,
                    IsTopmost = true,
                    IsVisible = true
                };
            }

            // These handlers only fire once Run calls Create.
            _window.DestroyGraphics += _window_DestroyGraphics;
            _window.DrawGraphics += _window_DrawGraphics;
            _window.SetupGraphics += _window_SetupGraphics;
        }

        /// <summary>
        /// Rebuilds the single toast item from MibeTo's current tile sizes, which is why it is
        /// called again after a resolution change. The text starts 12% (right image) or 20% (left
        /// image) into the width and 25% down. For example, a 400×90 item gives text at x 48 or 80
        /// and y 22.
        /// </summary>
        public void GetOSDItems()
        {
            try
            {
                lstOSDItems.Clear();
                OSDItem item1 = new OSDItem();
                item1.OSDX = 0;
                item1.OSDY = 0;
                int iWidth = (int)(MibeTo.tileWidth * 2.6f);
                int iHeight = (int)(MibeTo.tileSliderHeight * 1.5f);
                item1.Width = iWidth;
                item1.Height = iHeight;
                item1.itemType = OSDItemType.OSDLowBatteryToast;
                item1.osdDisplayName = "";
                item1.osdDisplayStatus = MibeTo.sLowBatteryInfo;
                item1.visible = true; // true for drawing
                item1.focus = false;
                item1.backgroundImage = OSDItemImage.OSDLowBattery;
                item1.backgroundImagePress = OSDItemImage.Transparent;
                if (MibeTo.IsInstalledGameBarOSD())
                {
                    item1.osdDisplayStatusX = item1.OSDX + (int)(item1.Width * 0.12f);
                }
                else
                {
                    item1.osdDisplayStatusX = item1.OSDX + (int)(item1.Width * 0.2f);
                }
                item1.osdDisplayStatusY = item1.OSDY + (int)(item1.Height * 0.25f);
                lstOSDItems.Add(item1);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Runs when the window creates its graphics, and again with RecreateResources set after a
        /// device loss. On the second kind of call only brushes and images are rebuilt; fonts, the
        /// geometry and the draw actions from the first call are kept.
        /// </summary>
        private void _window_SetupGraphics(object sender, SetupGraphicsEventArgs e)
        {
            var gfx = e.Graphics;
            if (e.RecreateResources)
            {
                // Old brushes and images are disposed before setupBrushes and setupImages
                // overwrite the same keys, so the replaced objects are released.
                foreach (var pair in _brushes) pair.Value.Dispose();
                foreach (var pair in _osdItemImages) pair.Value.Dispose();
            }

            setupBrushes(gfx);
            setupImages(gfx);

            if (e.RecreateResources)
                return;

            setupFonts(gfx);

            // The geometry is closed without adding any figures.
            _gridGeometry = gfx.CreateGeometry();
            _gridGeometry.Close();

            _randomFigures = new List<Action<Graphics, float, float, OSDItemImage, int, int>>
            {
                (g, x, y, z, w, h) => g.DrawImage(_osdItemImages[z], x, y, x + w, y + h, 1.0f, true)
            };
        }

        /// <summary>
        /// Called on setup and again at the start of every frame. Assigning by key replaces
        /// entries, so the dictionary keeps a fixed set of keys; a failure is swallowed and leaves
        /// the brushes assigned before it in place.
        /// </summary>
        private void setupBrushes(Graphics gfx)
        {
            try
            {
                _brushes["black"] = gfx.CreateSolidBrush(0, 0, 0, 255);
                _brushes["white"] = gfx.CreateSolidBrush(255, 255, 255, 255);
                _brushes["red"] = gfx.CreateSolidBrush(237, 56, 37, 255);
                _brushes["green"] = gfx.CreateSolidBrush(0, 255, 0, 255);
                _brushes["blue"] = gfx.CreateSolidBrush(0, 0, 255, 255);
                _brushes["background"] = gfx.CreateSolidBrush(0f, 0f, 0f, 0f);
                _brushes["grid"] = gfx.CreateSolidBrush(255f, 255f, 255f, 0.2f);
                _brushes["random"] = gfx.CreateSolidBrush(0, 0, 0, 255);
                _brushes["transparent"] = gfx.CreateSolidBrush(0f, 0f, 0f, 0f);
                _brushes["slider_red"] = gfx.CreateSolidBrush(237, 56, 37, 255); // red
                _brushes["fixed_item_background"] = gfx.CreateSolidBrush(51, 51, 51, 255); // "#333333
                _brushes["power_option_background"] = gfx.CreateSolidBrush(68, 68, 68, 255); // "#444444"
                _brushes["power_option_line"] = gfx.CreateSolidBrush(87, 87, 87, 255); // "#575757"

                // These are aliases, not new brushes: item_status_on is the slider_red object, and
                // draw_text is white under the dark theme and black otherwise, with the theme
                // re-read on each call.
                _brushes["item_status_on"] = _brushes["slider_red"];
                _brushes["item_status_off"] = gfx.CreateSolidBrush(179, 179, 179, 255);  // "#b3b3b3"
                _brushes["draw_text"] = SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark ? _brushes["white"] : _brushes["black"];
            }
            catch { }
        }

        /// <summary>
        /// Creates nothing; the status font is made per frame in _window_DrawGraphics.
        /// </summary>
        private void setupFonts(Graphics gfx)
        {
        }

        /// <summary>
        /// Returns a bold font of MibeTo.fontName sized for the message and fills sStatus as a side
        /// effect. It starts at size 20. If the message measures no wider than widthMax, it goes
        /// whole into sStatus[0]. Otherwise the font shrinks until the text fits, and the text is
        /// then wrapped.
        /// </summary>
        private Font GetNewFontLowBatteryInfo(Graphics gfx, int widthMax, int heightMax)
        {
            int iSize = 20;
            if (MibeTo.iUILCID == 1028 || MibeTo.iUILCID == 2052)
            {
                iSize = 20;
            }

            Font font = gfx.CreateFont(MibeTo.fontName, iSize, true);
            Point pt = gfx.MeasureString(font, MibeTo.sLowBatteryInfo);
            if (pt.X > widthMax)
            {
                // The loop shrinks one point at a time until the text is at most 2.8 widths long
                // and 3.5 line heights stay below heightMax. For widthMax 273 the text must
                // measure at most 764 wide. With heightMax 45, a line height of 14 gives 49 and
                // shrinks again, while 12 gives 42 and stops.
                while ((int)pt.X > (int)(2.8f * widthMax) || ((int)pt.Y * 3.5f) >= heightMax)
                {
                    iSize--;

                    font.Dispose();
                    font = gfx.CreateFont(MibeTo.fontName, iSize, true);
                    pt = gfx.MeasureString(font, MibeTo.sLowBatteryInfo);
                }

                string[] sWords = null;
                // For these two locale IDs every character is a wrap unit; otherwise the text is
                // split at spaces.
                if (MibeTo.iUILCID == 1028 || MibeTo.iUILCID == 2052)
                {
                    sWords = MibeTo.sLowBatteryInfo.ToCharArray().Select(c => c.ToString()).ToArray();
                }
                else
                {
                    sWords = MibeTo.sLowBatteryInfo.Split(' ');
                }

                string sTemp = "";
                string sLastLine = "";
                sStatus[0] = "";
                sStatus[1] = "";
                sStatus[2] = "";

                // Greedy wrap: units are appended with a trailing space while the line measures
                // under widthMax. A unit that overflows sends the previous line to the first empty
                // slot and starts a new line, and the last unit always flushes the current line.
                // With only three slots, any further lines are dropped. E.g. if "A B " fits but "A
                // B C " does not, sStatus[0] is "A B " and sStatus[1] is "C ".
                for (int index = 0; index < sWords.Length; index++)
                {
                    sTemp += sWords[index] + " ";

                    if (gfx.MeasureString(font, sTemp).X < widthMax)
                    {
                        sLastLine = sTemp;

                        if (index == sWords.Length - 1)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                if (sStatus[j] == "")
                                {
                                    sStatus[j] = sLastLine;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            if (sStatus[j] == "")
                            {
                                sStatus[j] = sLastLine;
                                break;
                            }
                        }

                        sTemp = sWords[index] + " ";
                        sLastLine = sTemp;

                        if (index == sWords.Length - 1)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                if (sStatus[j] == "")
                                {
                                    sStatus[j] = sLastLine;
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
                // Single-line case: the whole message is stored in sStatus[0] at size 20.
                sStatus[0] = MibeTo.sLowBatteryInfo;
                return font;
            }

        }

        /// <summary>
        /// Loads the toast background from the images folder beside the executing assembly. When
        /// IsInstalledGameBarOSD is true it uses a right-hand image in a dark or light version,
        /// otherwise one left-hand image. Entries are replaced without being disposed, so callers
        /// dispose them first.
        /// </summary>
        private void setupImages(Graphics gfx)
        {
            string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (MibeTo.IsInstalledGameBarOSD())
            {
                if (SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark)
                {
                    _osdItemImages[OSDItemImage.OSDLowBattery] = gfx.CreateImage(exePath + "\\images\\osd_low_battery_right.png");
                }
                else
                {
                    _osdItemImages[OSDItemImage.OSDLowBattery] = gfx.CreateImage(exePath + "\\images\\osd_low_battery_right_light.png");
                }
            }
            else
            {
                _osdItemImages[OSDItemImage.OSDLowBattery] = gfx.CreateImage(exePath + "\\images\\osd_low_battery.png");
            }
        }

        private void _window_DestroyGraphics(object sender, DestroyGraphicsEventArgs e)
        {
            foreach (var pair in _brushes) pair.Value.Dispose();
            foreach (var pair in _fonts) pair.Value.Dispose();
            foreach (var pair in _osdItemImages) pair.Value.Dispose();
        }

        /// <summary>
        /// Runs every frame at 24 FPS. It clears to the transparent background and rebuilds brushes
        /// and images, so a theme change shows up without a restart. It then refits the font, draws
        /// the item image and up to three text lines, and finally checks whether the screen size
        /// changed.
        /// </summary>
        private void _window_DrawGraphics(object sender, DrawGraphicsEventArgs e)
        {
            var gfx = e.Graphics;

            gfx.ClearScene(_brushes["background"]);
            gfx.DrawGeometry(_gridGeometry, _brushes["grid"], 1.0f);

            // Distinct disposes each brush object once, even though several keys point at the same
            // object.
            foreach (var brush in _brushes.Values.Distinct().ToList()) brush.Dispose();
            foreach (var pair in _osdItemImages) pair.Value.Dispose();

            setupBrushes(gfx);
            setupImages(gfx);

            int iScreenInitialWidth = MibeTo.screenWidth;
            int iScreenInitialHeight = MibeTo.screenHeight;

            for (int i = 0; i < lstOSDItems.Count; i++)
            {
                OSDItem dic = lstOSDItems[i];
                if (dic.itemType == OSDItemType.OSDLowBatteryToast)
                {
                    _randomFigures[0].Invoke(gfx, dic.OSDX, dic.OSDY, dic.backgroundImage, dic.Width, dic.Height);

                    // The text area is 70% of the item width and half its height; e.g. an item of
                    // 390 by 90 gives 273 by 45.
                    int iFontWidth = (int)(lstOSDItems[0].Width * 0.7f);
                    Font oldFont;
                    // The previous frame's font is disposed before the new one is stored, so only
                    // one status font exists at a time.
                    if (_fonts.TryGetValue("osd_display_status", out oldFont))
                    {
                        oldFont.Dispose();
                    }
                    _fonts["osd_display_status"] = GetNewFontLowBatteryInfo(gfx, iFontWidth, (int)(dic.Height * 0.5f));
                    // The line height comes from measuring the whole message with the fitted font.
                    int iLineHeight = (int)gfx.MeasureString(_fonts["osd_display_status"], MibeTo.sLowBatteryInfo).Y;

                    // Line n is drawn at osdDisplayStatusY + lineHeight × (n + 0.5) in the
                    // character-split locales, or × (n + 0.8) otherwise. With y 22 and line height
                    // 12 that gives 28, 40, 52 or 31.6, 43.6, 55.6.
                    for (int iStatus = 0; iStatus < 3; iStatus++)
                    {
                        if (sStatus[iStatus] != "")
                        {
                            if (MibeTo.iUILCID == 1028 || MibeTo.iUILCID == 2052)
                            {
                                gfx.DrawText(_fonts["osd_display_status"], _brushes["draw_text"], dic.osdDisplayStatusX, dic.osdDisplayStatusY + iLineHeight * (iStatus + 0.5f), sStatus[iStatus]);
                            }
                            else
                            {
                                gfx.DrawText(_fonts["osd_display_status"], _brushes["draw_text"], dic.osdDisplayStatusX, dic.osdDisplayStatusY + iLineHeight * (iStatus + 0.8f), sStatus[iStatus]);
                            }
                        }
                    }
                }
            }

            // Compares the current primary screen size with MibeTo's size captured at the start of
            // this frame. A difference, or the flag already set, triggers a relayout.
            int iScreenFinalWidth = Screen.PrimaryScreen.Bounds.Width;
            int iScreenFinalHeight = Screen.PrimaryScreen.Bounds.Height;
            if (iScreenInitialWidth != iScreenFinalWidth || iScreenInitialHeight != iScreenFinalHeight)
            {
                MibeTo.resoultionChanged = true;
            }

            if (MibeTo.resoultionChanged)
            {
                MibeTo.resoultionChanged = false;
                // GetVariables refreshes MibeTo's sizes so that GetOSDItems and the window resize
                // read the new values. The window moves to the right edge only when
                // IsInstalledGameBarOSD is true.
                MibeTo.GetVariables();

                // Prevent OSD_toast.GetOSDItems() get wrong position.(need to delay a while)
                SpinWait.SpinUntil(() => false, 10);

                GetOSDItems();
                _window.Width = MibeTo.osdWidth;
                _window.Height = MibeTo.osdHeight;
                if (MibeTo.IsInstalledGameBarOSD())
                {
                    _window.X = MibeTo.screenWidth - _window.Width;
                }
                // The flag is cleared before this nested redraw, so the nested call relays out
                // again only if its own size check finds a difference.
                _window_DrawGraphics(sender, e);
                return;
            }
        }

        /// <summary>
        /// Create builds the window; Join then waits on it, so Run blocks its caller.
        /// </summary>
        public void Run()
        {
            _window.Create();
            _window.Join();
        }

        ~OSDToastMessage()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns the x offset that centres the string in iWidthMax; e.g. width 273 and text 173
        /// wide give 50. A measuring failure returns 0.
        /// </summary>
        private int GetDisplayStringStartX(Graphics gfx, int iWidthMax, Font font, string sString)
        {
            try
            {
                int iStringWidth = (int)gfx.MeasureString(font, sString).X;
                return (int)((iWidthMax - iStringWidth) / 2.0f);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Same centring along the height; e.g. height 45 and text 13 high give 16.
        /// </summary>
        private int GetDisplayStringStartY(Graphics gfx, int iHeightMax, Font font, string sString)
        {
            try
            {
                int iStringHeight = (int)gfx.MeasureString(font, sString).Y;
                return (int)((iHeightMax - iStringHeight) / 2.0f);
            }
            catch
            {
                return 0;
            }
        }

        private float GetVolumeValue()
        {
            return 45;
        }

        #region Check_Battery_Status

        /// <summary>
        /// Runs one battery check at once on a new thread, then calls startTimer.
        /// </summary>
        private void Initial_WMIEventWatcher()
        {
            new System.Threading.Thread(() =>
            {
                try
                {
                    Timer_LowBatteryStatus_Elapsed(null, null);
                    startTimer();
                }
                catch (Exception)
                { }
            }).Start();
        }

        /// <summary>
        /// Sets a one-minute interval and enables the timer. Each call subscribes
        /// Timer_LowBatteryStatus_Elapsed to Elapsed once more.
        /// </summary>
        private void startTimer()
        {
            updateTimer.Interval = 1 * 60 * 1000;
            MibeTo.WriteLog("Start low battery status timer, interval : " + updateTimer.Interval.ToString() + "ms.");
            updateTimer.Elapsed += Timer_LowBatteryStatus_Elapsed;

            updateTimer.Enabled = true;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread. Dispatcher.CurrentDispatcher
        /// belongs to whichever thread is running, so Invoke runs the check synchronously on that
        /// thread.
        /// </summary>
        private void Timer_LowBatteryStatus_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            MibeTo.WriteLog("Timer_LowBatteryStatus_Elapsed : Low battery status timer elapsed, start checking battery status.");
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                try
                {
                    // When charging, the check returns before the percentage is read, so
                    // bLowerThan15 and the timer interval keep their old values.
                    var res = Windows.Devices.Power.Battery.AggregateBattery.GetReport().Status;

                    MibeTo.FlushMemory();

                    int iThreshold = 15;
                    if (res == Windows.System.Power.BatteryStatus.Charging)
                    {
                        MibeTo.WriteLog("Battery is charging, skip showing low battery toast.");
                        return;
                    }

                    // Adding 0.005 before scaling rounds to the nearest percent: 0.149 gives 15,
                    // and 0.144 gives 14.
                    iPercentage = (int)((SystemInformation.PowerStatus.BatteryLifePercent + 0.005f) * 100);

                    UpdateTimeInterval(iPercentage, iThreshold);

                    if (iPercentage > iThreshold)
                    {
                        bLowerThan15 = false;
                        MibeTo.WriteLog("Battery percentage is " + iPercentage + "%, which is higher than threshold " + iThreshold + "%. Skip showing low battery toast.");
                    }

                    // Readings of 14% then 13% show the toast once; a later 16% clears the latch,
                    // so the next drop to 15% or below shows it again.
                    if ((iPercentage <= iThreshold) && (bLowerThan15 == false))
                    {
                        MibeTo.WriteLog("Battery percentage is " + iPercentage + "%, which is lower than threshold " + iThreshold + "%. Start showing low battery toast.");
                        bLowerThan15 = true;
                        System.Threading.Thread t = new System.Threading.Thread(ToastShowAndHide);
                        t.Start();
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Above 1.3 × threshold (19.5%, so from 20% up) the check runs every ten minutes; at 19%
        /// or below, every minute. Any failure falls back to one minute.
        /// </summary>
        private void UpdateTimeInterval(int iBatteryPercantage, int iThreshold)
        {
            try
            {
                if (iBatteryPercantage > iThreshold * 1.3)
                {
                    updateTimer.Interval = 10 * 60 * 1000;
                }
                else
                {
                    updateTimer.Interval = 1 * 60 * 1000;
                }
            }
            catch
            {
                updateTimer.Interval = 1 * 60 * 1000;
            }
        }

        /// <summary>
        /// Runs on its own thread and returns at once when OSDMain.showOSDToast is false. Otherwise
        /// it shows the window for 5 s and hides it for 2 s, three times, about 21 s in all.
        /// SpinUntil with an always-false predicate just waits out its timeout.
        /// </summary>
        private void ToastShowAndHide()
        {
            if (OSDMain.showOSDToast() == false)
            {
                MibeTo.WriteLog("OSD toast is disabled, skip showing low battery toast.");
                return;
            }

            int iCount = 3;
            MibeTo.WriteLog("Start showing low battery toast, loop count : " + iCount);
            for (int iLoopCount = 0; iLoopCount < iCount; iLoopCount++)
            {
                _window.Show();

                SpinWait.SpinUntil(() => false, 5 * 1000);
                _window.Hide();

                SpinWait.SpinUntil(() => false, 2 * 1000);
            }
        }

        #endregion Check_Battery_Status

        #region IDisposable Support

        private bool disposedValue = false; // 偵測多餘的呼叫

        // 處置 managed 狀態 (managed 物件)。
        protected virtual void Dispose(bool disposing)
        {
            // Both the finalizer and Dispose() reach this point. The flag turns any second call
            // into a no-op, and the window is disposed whatever the value of disposing.
            if (!disposedValue)
            {
                _window.Dispose();
                disposedValue = true;
            }
        }

        // 加入這個程式碼的目的在正確實作可處置的模式。
        public void Dispose()
        {
            // 請勿變更這個程式碼。請將清除程式碼放入上面的 Dispose (bool disposing) 中。
            Dispose(true);
            // Stops the finalizer from later running Dispose(false) on an object already disposed.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
