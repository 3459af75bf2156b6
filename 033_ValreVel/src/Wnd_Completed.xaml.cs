/*
 * Shows the installation-complete prompt asking the user to restart now or later. The constructor
 * sizes and centres the window on the primary screen, while the skin layout and the text are
 * applied only once Loaded fires. The UI culture's locale ID chooses the message and which of two
 * button pairs is visible: the normal pair, or the wider pair, which usually gets its own style.
 * Restart now starts a system restart and closes the window, Restart later just closes it, and
 * pressing on the grid drags the window.
 */
#pragma warning disable CA1416

using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using static ValreVel.CS.AllFilePath;
using static ValreVel.CS.SkinThemeChange;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace ValreVel;

public partial class Wnd_Completed
{
    /// <summary>
    /// Sizing happens here, before the window is shown, while localisation waits for the Loaded
    /// handler.
    /// </summary>
    public Wnd_Completed()
    {
        InitializeComponent();
        Loaded += Wnd_Completed_Loaded;
        SizeChange();
    }

    private void Wnd_Completed_Loaded(object sender, RoutedEventArgs e)
    {
        // Runs before the text and styles below, so any value it sets on these same button
        // properties is replaced by them.
        ChangeToSelectedLayout(this);

        // The locale ID is compared as a decimal string, e.g. "1041" for Japanese; only these
        // exact IDs match, so other regions of a listed language get the English default.
        switch (CultureInfo.CurrentUICulture.LCID.ToString())
        {
            case "1028":
                btn_ok.Content = "現在重啟";
                btn_later.Content = "稍後重啟";
                tb_completed.Text = "請重新啟動您的系統以完成安裝。";
                // Hidden, unlike Collapsed, keeps the layout space of the other pair reserved, so
                // the two pairs can overlap without shifting the layout.
                btn_ok.Visibility = Visibility.Visible;
                btn_later.Visibility = Visibility.Visible;
                btn_ok_wider.Visibility = Visibility.Hidden;
                btn_later_wider.Visibility = Visibility.Hidden;
                break;
            // German switches to the wider buttons and gives both the same style before setting
            // their text; the normal pair is hidden.
            case "1031":
                // FindResource throws if the key is not found, and the as cast yields null only if
                // the resource found is not a Style.
                var btnStyle1031 = FindResource("ButtonStyle_Wider_Font32") as Style;
                btn_ok_wider.Style = btnStyle1031;
                btn_later_wider.Style = btnStyle1031;
                btn_ok_wider.Content = "Jetzt neu starten";
                btn_later_wider.Content = "Später neu starten";
                tb_completed.Text = "Bitte starten Sie Ihr System zum Abschließen der Installation neu.";
                btn_ok.Visibility = Visibility.Hidden;
                btn_later.Visibility = Visibility.Hidden;
                btn_ok_wider.Visibility = Visibility.Visible;
                btn_later_wider.Visibility = Visibility.Visible;
                break;
            case "1036":
                var btnStyle1036 = FindResource("ButtonStyle_Wider_Font24") as Style;
                btn_ok_wider.Style = btnStyle1036;
                btn_later_wider.Style = btnStyle1036;
                btn_ok_wider.Content = "Redémarrer maintenant";
                btn_later_wider.Content = "Redémarrer plus tard";
                tb_completed.Text = "Veuillez redémarrer votre système pour terminer l'installation.";
                btn_ok.Visibility = Visibility.Hidden;
                btn_later.Visibility = Visibility.Hidden;
                btn_ok_wider.Visibility = Visibility.Visible;
                btn_later_wider.Visibility = Visibility.Visible;
                break;
            case "1040":
                var btnStyle1040 = FindResource("ButtonStyle_Wider_Font32") as Style;
                btn_ok_wider.Style = btnStyle1040;
                btn_later_wider.Style = btnStyle1040;
                btn_ok_wider.Content = "Riavvia subito";
                btn_later_wider.Content = "Riavvia in seguito";
                tb_completed.Text = "Riavviare il sistema per completare l'installazione.";
                btn_ok.Visibility = Visibility.Hidden;
                btn_later.Visibility = Visibility.Hidden;
                btn_ok_wider.Visibility = Visibility.Visible;
                btn_later_wider.Visibility = Visibility.Visible;
                break;
            // Japanese uses the wider buttons but assigns them no style, so they keep whatever
            // style they already have.
            case "1041":
                btn_ok_wider.Content = "今すぐ再起動する";
                btn_later_wider.Content = "後で再起動する";
                tb_completed.Text = "インストールを完了するためにはシステムの再起動が必要です。";
                btn_ok.Visibility = Visibility.Hidden;
                btn_later.Visibility = Visibility.Hidden;
                btn_ok_wider.Visibility = Visibility.Visible;
                btn_later_wider.Visibility = Visibility.Visible;
                break;
            // Korean is handled like Japanese: wider buttons with no style assigned.
            case "1042":
                btn_ok_wider.Content = "지금 다시 시작";
                btn_later_wider.Content = "나중에 다시 시작";
                tb_completed.Text = "설치를 완료하려면 시스템을 다시 시작해 주십시오.";
                btn_ok.Visibility = Visibility.Hidden;
                btn_later.Visibility = Visibility.Hidden;
                btn_ok_wider.Visibility = Visibility.Visible;
                btn_later_wider.Visibility = Visibility.Visible;
                break;
            case "1045":
                var btnStyle1045 = FindResource("ButtonStyle_Wider_Font20") as Style;
                btn_ok_wider.Style = btnStyle1045;
                btn_later_wider.Style = btnStyle1045;
                btn_ok_wider.Content = "Uruchom ponownie teraz";
                btn_later_wider.Content = "Uruchom ponownie później";
                tb_completed.Text = "Uruchom ponownie system, aby ukończyć instalację.";
                btn_ok.Visibility = Visibility.Hidden;
                btn_later.Visibility = Visibility.Hidden;
                btn_ok_wider.Visibility = Visibility.Visible;
                btn_later_wider.Visibility = Visibility.Visible;
                break;
            case "1049":
                var btnStyle1049 = FindResource("ButtonStyle_Wider_Font24") as Style;
                btn_ok_wider.Style = btnStyle1049;
                btn_later_wider.Style = btnStyle1049;
                btn_ok_wider.Content = "Перезапустить сейчас";
                btn_later_wider.Content = "Перезапустить позже";
                tb_completed.Text = "Перезапустите систему для завершения установки.";
                btn_ok.Visibility = Visibility.Hidden;
                btn_later.Visibility = Visibility.Hidden;
                btn_ok_wider.Visibility = Visibility.Visible;
                btn_later_wider.Visibility = Visibility.Visible;
                break;
            case "1055":
                var btnStyle1055 = FindResource("ButtonStyle_Wider_Font22") as Style;
                btn_ok_wider.Style = btnStyle1055;
                btn_later_wider.Style = btnStyle1055;
                btn_ok_wider.Content = "Şimdi Yeniden Başlat";
                btn_later_wider.Content = "Daha Sonra Yeniden Başlat";
                tb_completed.Text = "Lütfen kurulumu tamamlamak için sisteminizi yeniden başlatın.";
                btn_ok.Visibility = Visibility.Hidden;
                btn_later.Visibility = Visibility.Hidden;
                btn_ok_wider.Visibility = Visibility.Visible;
                btn_later_wider.Visibility = Visibility.Visible;
                break;
            // Simplified Chinese fits the normal buttons, just like Traditional Chinese, so the
            // wider pair stays hidden.
            case "2052":
                btn_ok.Content = "现在重启";
                btn_later.Content = "稍后重启";
                tb_completed.Text = "请重新启动您的系统以完成安装。";
                btn_ok.Visibility = Visibility.Visible;
                btn_later.Visibility = Visibility.Visible;
                btn_ok_wider.Visibility = Visibility.Hidden;
                btn_later_wider.Visibility = Visibility.Hidden;
                break;
            case "2070":
                var btnStyle2070 = FindResource("ButtonStyle_Wider_Font30") as Style;
                btn_ok_wider.Style = btnStyle2070;
                btn_later_wider.Style = btnStyle2070;
                btn_ok_wider.Content = "Reiniciar agora";
                btn_later_wider.Content = "Reiniciar mais tarde";
                tb_completed.Text = "Reinicia o sistema para concluir a instalação.";
                btn_ok.Visibility = Visibility.Hidden;
                btn_later.Visibility = Visibility.Hidden;
                btn_ok_wider.Visibility = Visibility.Visible;
                btn_later_wider.Visibility = Visibility.Visible;
                break;
            case "3082":
                var btnStyle3082 = FindResource("ButtonStyle_Wider_Font30") as Style;
                btn_ok_wider.Style = btnStyle3082;
                btn_later_wider.Style = btnStyle3082;
                btn_ok_wider.Content = "Reiniciar ahora";
                btn_later_wider.Content = "Reiniciar más tarde";
                tb_completed.Text = "Reinicie el sistema para completar la instalación.";
                btn_ok.Visibility = Visibility.Hidden;
                btn_later.Visibility = Visibility.Hidden;
                btn_ok_wider.Visibility = Visibility.Visible;
                btn_later_wider.Visibility = Visibility.Visible;
                break;
            // Any unlisted culture, English included, gets English text on the normal buttons.
            default:
                btn_ok.Content = "Restart now";
                btn_later.Content = "Restart later";
                tb_completed.Text = "Please restart your system to complete the installation.";
                btn_ok.Visibility = Visibility.Visible;
                btn_later.Visibility = Visibility.Visible;
                btn_ok_wider.Visibility = Visibility.Hidden;
                btn_later_wider.Visibility = Visibility.Hidden;
                break;
        }
    }

    private void btn_ok_Click(object sender, RoutedEventArgs e)
    {
        // The -r -t 1 arguments ask shutdown to restart after one second; Process.Start returns
        // without waiting, so the window closes while that delay runs.
        Process.Start("C:\\WINDOWS\\system32\\shutdown.exe", "-r -t 1");

        Close();
    }

    /// <summary>
    /// Closes without scheduling anything; a restart is left to the user.
    /// </summary>
    private void btn_later_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The press first goes to the base handler; DragMove then throws InvalidOperationException
        // when the left button is not down, e.g. on a right click, and that exception is ignored.
        OnMouseLeftButtonDown(e);
        try
        {
            DragMove();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sizes the window from two views of the primary screen: WinForms Screen bounds and WPF
    /// SystemParameters. Their ratio is used as a scale factor, and it cancels out: Width reduces
    /// to wWidth / 2 and Height to wHeight * 368 / 1080. On a 1920x1080 screen where both sources
    /// agree, the window is 960x368.
    /// </summary>
    private void SizeChange()
    {
        var xWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
        var xHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
        var wWidth = SystemParameters.PrimaryScreenWidth;
        var wHeight = SystemParameters.PrimaryScreenHeight;

        var widthScale = xWidth / wWidth;
        var heightScale = xHeight / wHeight;

        Width = 960d * (xWidth / 1920d) / widthScale;
        Height = 368d * (xHeight / 1080d) / heightScale;
        // Centres the window on the primary screen in WPF units; with a height of 1080 this gives
        // Top = 540 - 184 = 356, and with a width of 1920 it gives Left = 480.
        Top = wHeight / 2 - Height / 2;
        Left = wWidth / 2 - Width / 2;
    }
}
