/*
 * Shows a localized notice that a newer version is available and records whether the user accepted
 * it. The constructor sizes and centres the window, and Loaded applies the skin layout and picks
 * the text from the UI culture's locale ID. OK writes upgrade details to the registry, sets
 * bool_check_result and closes. Exit only closes, leaving the flag false.
 */
#pragma warning disable CA1416

using System.Globalization;
using System.Media;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using ValreVel.CS;
using static ValreVel.CS.AllFilePath;
using static ValreVel.CS.SkinThemeChange;

namespace ValreVel;

public partial class Wnd_Dialog
{
    /// <summary>
    /// True only after OK is clicked; Exit and any other way of closing leave it false, so this
    /// flag tells the outcomes apart once the window has closed.
    /// </summary>
    public bool bool_check_result;

    public Wnd_Dialog()
    {
        InitializeComponent();
        SizeChange();
        Loaded += Wnd_Dialog_Loaded;
    }

    private void Wnd_Dialog_Loaded(object sender, RoutedEventArgs e)
    {
        ChangeToSelectedLayout(this);
        // Uses the same locale-ID dispatch as the completion window, but only the text changes
        // here; there is no second button pair to swap in.
        switch (CultureInfo.CurrentUICulture.LCID.ToString())
        {
            case "1028":
                btn_ok.Content = "確定";
                btn_cancel.Content = "離開";
                tb_text.Text = "PELRAVEL Center M有一個更新版本，請更新以最佳化您的遊戲體驗。";
                break;
            case "1031":
                btn_ok.Content = "OK";
                btn_cancel.Content = "Verlassen";
                tb_text.Text = "Es gibt eine neuere Version von PELRAVEL Center M. Bitte führen Sie zur Optimierung Ihres Gaming-Erlebnisses die Aktualisierung aus.";
                break;
            case "1036":
                btn_ok.Content = "OK";
                btn_cancel.Content = "Quitter";
                tb_text.Text = "Il y a une nouvelle version de PELRAVEL Center M. Veuillez mettre à jour pour optimiser votre expérience de jeu.";
                break;
            case "1040":
                btn_ok.Content = "OK";
                btn_cancel.Content = "Esci";
                tb_text.Text = "È disponibile una versione più recente di PELRAVEL Center M. Aggiornare per ottimizzare l’esperienza di gioco.";
                break;
            // The Japanese text contains an explicit line break and asks a question, so the
            // buttons read yes and no instead of OK and exit.
            case "1041":
                btn_ok.Content = "はい";
                btn_cancel.Content = "いいえ";
                tb_text.Text =
                    "新しいバージョンのMSI Center Mが見つかりました。\nPELRAVEL Clawのパフォーマンス向上と品質向上のため最新のMSI Center Mを適用することをおすすめします。PELRAVEL Center Mを更新しますか？";
                break;
            case "1042":
                btn_ok.Content = "확인";
                btn_cancel.Content = "종료";
                tb_text.Text = "PELRAVEL Center M의 새 버전이 있습니다. 게이밍 경험을 최적화하려면 업데이트해 주십시오.";
                break;
            case "1045":
                btn_ok.Content = "OK";
                btn_cancel.Content = "Wyjdź";
                tb_text.Text = "Dostępna jest nowsza wersja PELRAVEL Center M. Zaktualizuj, aby zoptymalizować jakość grania w gry.";
                break;
            case "2070":
                btn_ok.Content = "OK";
                btn_cancel.Content = "Sair";
                tb_text.Text = "Existe uma versão mais recente do PELRAVEL Center M. Atualiza para otimizar a tua experiência de jogo.";
                break;
            case "1049":
                btn_ok.Content = "OK";
                btn_cancel.Content = "Выход";
                tb_text.Text = "Доступна новая версия PELRAVEL Center M. Обновите версию для оптимизации игровых параметров.";
                break;
            case "1055":
                btn_ok.Content = "Tamam";
                btn_cancel.Content = "Çıkış";
                tb_text.Text = "PELRAVEL Center M ‘ın daha yeni sürümü bulunmaktadır. Lütfen oyun deneyiminizi en iyi halet getirmek için güncelleyin.";
                break;

            case "2052":
                btn_ok.Content = "确定";
                btn_cancel.Content = "离开";
                tb_text.Text = "PELRAVEL Center M 有一个更新版本。 请更新以优化您的游戏体验。";
                break;
            case "3082":
                btn_ok.Content = "Aceptar";
                btn_cancel.Content = "Salir";
                tb_text.Text = "Existe una versión más reciente de PELRAVEL Center M. Actualice para optimizar la experiencia de juego.";
                break;
            default:
                btn_ok.Content = "OK";
                btn_cancel.Content = "Exit";
                tb_text.Text = "There is a newer version of PELRAVEL Center M. Please update to optimize your gaming experience.";
                break;
        }
    }

    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The drag works as in the completion window: DragMove throws unless the left button is
        // down, and that exception is ignored.
        OnMouseLeftButtonDown(e);
        try
        {
            DragMove();
        }
        catch
        {
        }
    }

    private void btn_ok_Click(object sender, RoutedEventArgs e)
    {
        // Registry.SetValue creates the key if needed. If the key at str_reg_NormeLor_Path does
        // not exist, GetValue returns null and ToString throws, so UpgradeOKClick is still written
        // but neither version value is. A key that exists without SDK_Version yields the empty
        // default instead.
        try
        {
            Registry.SetValue(str_PELRAVEL_NB_registry, "UpgradeOKClick", 1, RegistryValueKind.DWord);
            var fromVer = Registry.GetValue(str_reg_NormeLor_Path, "SDK_Version", "").ToString();
            var toVer = UPGRADE_FILE.Version;
            Registry.SetValue(str_PELRAVEL_NB_registry, "UpgradeFromVersion", fromVer, RegistryValueKind.String);
            Registry.SetValue(str_PELRAVEL_NB_registry, "UpgradeToVersion", toVer, RegistryValueKind.String);
        }
        catch
        {
        }

        // Set after the try block, so accepting still counts when every registry write fails.
        bool_check_result = true;
        Close();
    }

    private void btn_cancel_Click(object sender, RoutedEventArgs e)
    {
        // Closes without touching the registry, so bool_check_result keeps its false value.
        Close();
    }

    /// <summary>
    /// The screen ratios cancel as in the completion window: Width becomes half the WPF screen
    /// width and Height becomes wHeight * 520 / 1080. A 1920x1080 screen gives 960x520.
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
        Height = 520d * (xHeight / 1080d) / heightScale;

        // Centres the window vertically and horizontally; with a height of 1080 this gives Top =
        // 540 - 260 = 280.
        Top = wHeight / 2 - Height / 2;
        Left = wWidth / 2 - Width / 2;
    }
}
