using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using static ValreVel.CS.AllFilePath;

namespace ValreVel;

/// <summary>
/// The upgrade run: the package is named by the first argument. Wnd_Dialog asks whether to
/// upgrade, Wnd_Progress shows while the package's installer runs, and Wnd_Completed offers the
/// restart. The window itself stays hidden.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        Loaded += MainWindow_Loaded;
    }

    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        Hide();
        string[] args = Environment.GetCommandLineArgs();
        if (args.Length < 2 || !File.Exists(args[1]))
        {
            WriteLog("No upgrade package given, nothing to do.");
            Close();
            return;
        }

        UPGRADE_FILE.Path = args[1];
        UPGRADE_FILE.Version = FileVersionInfo.GetVersionInfo(UPGRADE_FILE.Path).ProductVersion ?? "";
        WriteLog($"Upgrade package {UPGRADE_FILE.Path}, version {UPGRADE_FILE.Version}, CRC32 {Crc32.ComputeFile(UPGRADE_FILE.Path):X8}");

        var dialog = new Wnd_Dialog();
        dialog.ShowDialog();
        if (!dialog.bool_check_result)
        {
            WriteLog("Upgrade declined.");
            Close();
            return;
        }

        var progress = new Wnd_Progress();
        progress.Show();
        int exitCode = await Task.Run(() =>
        {
            using var installer = Process.Start(UPGRADE_FILE.Path);
            installer.WaitForExit();
            return installer.ExitCode;
        });
        WriteLog("Installer exit code " + exitCode);
        progress.Close();

        new Wnd_Completed().ShowDialog();
        Close();
    }

    /// <summary>Appends a time-stamped line to ValreVel.log beside the program; a failed write is dropped.</summary>
    public static void WriteLog(string log)
    {
        try
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValreVel.log");
            File.AppendAllText(path, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff ") + log + Environment.NewLine);
        }
        catch
        {
        }
    }
}
