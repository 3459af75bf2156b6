using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Windows.Management.Deployment;

namespace MibeTo
{
    /// <summary>
    /// The OSD program's main window: a hidden host whose handle the OSD windows post to. It keeps
    /// the screen-derived layout and the UI strings the toasts read, runs the low-battery and
    /// screenshot toasts, and watches the speaker volume.
    /// </summary>
    public partial class MibeTo : Form
    {
        public static int screenWidth = 0;
        public static int screenHeight = 0;
        public static int osdWidth = 0;
        public static int osdHeight = 0;
        public static int tileWidth = 0;
        public static int tileSliderHeight = 0;
        public static int statusBarHeight = 0;
        public static int sliderWidth = 0;
        public static int osdImageLeft = 0;
        public static int osdImageTop = 0;
        public static int osdImageWidth = 0;
        public static int osdImageHeight = 0;
        public static int osdImageDisplayNameTop = 0;
        public static int osdImageDisplayStatusLeft = 0;
        public static int osdImageDisplayStatusTop = 0;
        public static bool resoultionChanged = false;
        public static bool bKeyMoveStopped = false;

        public static int iUILCID = CultureInfo.CurrentUICulture.LCID;
        public static string fontName = "Segoe UI";
        public static string sLowBatteryInfo = "Battery is low. Please plug in the charger.";
        public static string sScreenShotSaved = "Screenshot saved";
        public static string sEndCurrentTask = "End the current task?";
        public static string sCurrentUsing = "Currently using";
        public static string sYes = "Yes";
        public static string sNo = "No";
        public static string sDisableBuiltInController = "An external controller is connected. Disable the built-in controller?";
        public static string sKeepDisable = "Disable";
        public static string sKeepEnabled = "Keep enabled";

        /// <summary>wParam carries an OSDMain.ToastMessage.</summary>
        public const int WM_OSD_TOAST = 0x0400 + 0x100;

        public static OSDToastMessage OSD_toast;
        public static OSDScreenShotToast OSD_screenshot;

        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        public MibeTo()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(0, 0);
            this.Size = new System.Drawing.Size(1, 1);
            this.Text = "NormeLor OSD";
            this.Load += MibeTo_Load;
            this.FormClosed += MibeTo_FormClosed;
        }

        private void MibeTo_Load(object sender, EventArgs e)
        {
            GetVariables();
            OSDMain.thishandle = this.Handle;
            WriteLog(string.Format("Screen {0}x{1}, OSD {2}x{3}, UI LCID {4}", screenWidth, screenHeight, osdWidth, osdHeight, iUILCID));

            // The low-battery toast reads the battery charge; a platform that cannot tell it
            // (Mono's X11 driver) gets no low-battery watch.
            bool bPowerStatus = true;
            try
            {
                float f = SystemInformation.PowerStatus.BatteryLifePercent;
            }
            catch (NotImplementedException)
            {
                bPowerStatus = false;
                WriteLog("Battery charge cannot be read on this platform, low battery toast is off.");
            }
            if (bPowerStatus)
            {
                OSD_toast = new OSDToastMessage(this.Handle);
                OSD_toast._window.IsVisible = false;
                new Thread(OSD_toast.Run) { IsBackground = true }.Start();
            }

            OSD_screenshot = new OSDScreenShotToast(this.Handle);
            OSD_screenshot._window.IsVisible = false;
            new Thread(OSD_screenshot.Run) { IsBackground = true }.Start();

            OSDMain.InitialSpeakerVolumeNotification();
        }

        private void MibeTo_FormClosed(object sender, FormClosedEventArgs e)
        {
            OSD_toast?.Dispose();
            OSD_screenshot?.Dispose();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)OSDMain.WM_VOLUME_CHANGED)
            {
                try
                {
                    WriteLog("Speaker volume : " + (int)Math.Round(OSDMain.deviceSpeaker.AudioEndpointVolume.MasterVolumeLevelScalar * 100) + "%");
                }
                catch (Exception)
                { }
            }
            else if (m.Msg == WM_OSD_TOAST && OSD_screenshot != null)
            {
                // The toast blocks while it is shown, so it runs on its own thread.
                new Thread(OSD_screenshot.ToastShowAndHide) { IsBackground = true }.Start((OSDMain.ToastMessage)m.WParam.ToInt32());
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Reads the primary screen and derives the OSD layout from it: the OSD box is 16.5% by
        /// 9.75% of the screen, a tile is 1/2.6 of its width and a tile slider 1/1.5 of its height.
        /// </summary>
        public static void GetVariables()
        {
            screenWidth = Screen.PrimaryScreen.Bounds.Width;
            screenHeight = Screen.PrimaryScreen.Bounds.Height;
            osdWidth = (int)(screenWidth * 0.165f);
            osdHeight = (int)(screenHeight * 0.0975f);
            tileWidth = (int)(osdWidth / 2.6f);
            tileSliderHeight = (int)(osdHeight / 1.5f);
            statusBarHeight = (int)(screenHeight * 0.06f);
            sliderWidth = (int)(tileWidth * 2.2f);
            osdImageLeft = (int)(tileWidth * 0.1f);
            osdImageTop = (int)(tileWidth * 0.1f);
            osdImageWidth = (int)(tileWidth * 0.3f);
            osdImageHeight = (int)(tileWidth * 0.3f);
            osdImageDisplayNameTop = (int)(tileWidth * 0.55f);
            osdImageDisplayStatusLeft = (int)(tileWidth * 0.1f);
            osdImageDisplayStatusTop = (int)(tileWidth * 0.75f);
        }

        public static void FlushMemory()
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The GameBar OSD counts as installed when the Xbox Game Bar app is 7.224 or later and
        /// the PELRAVELQuickSettings widget is 1.0.1 or later. The toasts then sit at the right edge.
        /// </summary>
        public static bool IsInstalledGameBarOSD()
        {
            try
            {
                var packageManager = new PackageManager();
                var app = packageManager.FindPackagesForUser("").FirstOrDefault(p => p.Id.Name == "Microsoft.XboxGamingOverlay");
                var widget = packageManager.FindPackagesForUser("").FirstOrDefault(p => p.Id.Name.Contains("PELRAVELQuickSettings"));
                if (app == null || widget == null)
                    return false;
                var appVersion = app.Id.Version;
                var widgetVersion = widget.Id.Version;
                return new Version(appVersion.Major, appVersion.Minor) >= new Version(7, 224)
                    && new Version(widgetVersion.Major, widgetVersion.Minor, widgetVersion.Build) >= new Version(1, 0, 1);
            }
            catch
            {
                return false;
            }
        }

        public static void WriteLog(string sLog)
        {
            try
            {
                if (sLog != "")
                {
                    sLog = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff ") + "," + sLog;
                    string sLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MSI", "NormeLor", "OSD");
                    if (!Directory.Exists(sLogPath))
                    {
                        Directory.CreateDirectory(sLogPath);
                    }
                    using (StreamWriter writer = new StreamWriter(Path.Combine(sLogPath, "MCMOSD.txt"), true))
                    {
                        writer.WriteLine(sLog);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
