/*
 * Shows one of two icons depending on whether a Game Bar OSD is installed, then sizes and centers
 * the window on the primary screen. Once the window has loaded, it applies the selected skin
 * layout and picks a localized status label from the UI culture's LCID. It then starts a
 * background worker that steps the progress bar forward once per second, and dragging on the grid
 * moves the window.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace ValreVel;

/// <summary>
/// Wnd_Progress.xaml 的互動邏輯
/// </summary>
public partial class Wnd_Progress : Window
{
    private BackgroundWorker worker;

    public Wnd_Progress()
    {
        InitializeComponent();

        if (GamebarOSDLib.IsInstalledGameBarOSD() == true)
        {
            imgIcon1.Visibility = Visibility.Hidden;
            imgIcon2.Visibility = Visibility.Visible;
        }
        else
        {
            imgIcon1.Visibility = Visibility.Visible;
            imgIcon2.Visibility = Visibility.Hidden;
        }

        this.Loaded += Wnd_Progress_Loaded;

        SizeChange();
    }

    private void Wnd_Progress_Loaded(object sender, RoutedEventArgs e)
    {
        CS.SkinThemeChange.ChangeToSelectedLayout(this);

        var ci = CultureInfo.CurrentUICulture;
        switch (ci.LCID.ToString())
        {
            case "1028":
                tb_text.Text = "安裝中";
                break;

            case "1031":
                tb_text.Text = "Installation";
                break;

            case "1036":
                tb_text.Text = "Installation en cours";
                break;

            case "1040":
                tb_text.Text = "Installazione";
                break;

            case "1041":
                tb_text.Text = "インストール中";
                break;

            case "1042":
                tb_text.Text = "설치 중";
                break;

            case "1045":
                tb_text.Text = "Instalowanie";
                break;

            case "2070":
                tb_text.Text = "A instalar";
                break;

            case "1049":
                tb_text.Text = "Установка";
                break;

            case "1055":
                tb_text.Text = "Yükleniyor";
                break;

            case "2052":
                tb_text.Text = "安装中";
                break;

            case "3082":
                tb_text.Text = "Instalando";
                break;

            default:
                tb_text.Text = "Installing";
                break;
        }

        // Only this worker is set up here; its DoWork runs on a pool thread while progress comes
        // back through ProgressChanged.
        using (worker = new BackgroundWorker())
        {
            // ReportProgress throws InvalidOperationException unless this flag is true, so it must
            // be set before the worker runs.
            worker.WorkerReportsProgress = true;
            worker.DoWork += Worker_DoWork;
            worker.ProgressChanged += Worker_ProgressChanged;

            worker.RunWorkerAsync();
        }
    }

    void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        // The worker only reports values 0 to 99, so the bar never reaches 100.
        if (proBar.Value <= 100)
        {
            proBar.Value = e.ProgressPercentage;
        }
    }

    private void Worker_DoWork(object sender, DoWorkEventArgs e)
    {
        // Reports 0 through 99 with a one-second sleep after each, so a full run takes about 100
        // seconds.
        for (int i = 0; i < 100; i++)
        {
            (sender as BackgroundWorker).ReportProgress(i);
            System.Threading.Thread.Sleep(1000);
        }
    }

    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        try
        {
            // DragMove throws InvalidOperationException when the left button is not pressed, and
            // the empty catch discards that.
            DragMove();
        }
        catch { }
    }

    private void SizeChange()
    {
        double systemScreenWidthSize = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
        double systemScreenHeightSize = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
        var dpiScreenWidthSize = SystemParameters.PrimaryScreenWidth;
        var dpiScreenHeightSize = SystemParameters.PrimaryScreenHeight;
        // These are ratios of physical pixels to device-independent units; for example, 1920 px at
        // 125% scaling gives 1920 / 1536 = 1.25.
        var widthDPI = systemScreenWidthSize / dpiScreenWidthSize;
        var heightDPI = systemScreenHeightSize / dpiScreenHeightSize;
        // Scales a 960 width designed for a 1920 screen, then converts it to device-independent
        // units; for example, 2560 px at 150% gives 960 × 1.333 / 1.5 ≈ 853.
        this.Width = 960 * (systemScreenWidthSize / 1920) / widthDPI;
        this.Height = 368 * (systemScreenHeightSize / 1080) / heightDPI;
        // Centers the window using screen sizes in device-independent units, the same units as
        // Width and Height.
        this.Top = ((SystemParameters.PrimaryScreenHeight) / 2) - (this.Height / 2);
        this.Left = ((SystemParameters.PrimaryScreenWidth) / 2) - (this.Width / 2);
    }
}
