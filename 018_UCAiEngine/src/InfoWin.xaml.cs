/*
 * Shows a window that lists applications, each assigned to one of four modes, and lets the user
 * add, reassign or open them. The entries are stored as subkeys under an AI Engine UserData
 * registry key, and each subkey's Mode value ("1" to "4") decides which panel shows it. loadItem
 * rebuilds the panels from the registry, and AddItemToContent places one button per entry.
 * Button_Click adds an application picked in a file dialog, asking for confirmation through a
 * MessWin when the name already exists, while Btn_Click opens a MessWin for an existing entry. The
 * shown code reads the registry through Microsoft.Win32.Registry and writes to it through the
 * named-pipe client.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Microsoft.Win32;
using UC_Dynamic;

namespace UC_AiEngine
{
    /// <summary>
    /// InfoWin.xaml 的互動邏輯
    /// </summary>
    public partial class InfoWin : Window
    {
        /// <summary>
        /// Registry key whose DeviceStatusUserSet value canChangeMode reads. It is public and
        /// static, so every instance shares it.
        /// </summary>
        public static string ControlString = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor";
        /// <summary>
        /// The dialog most recently opened by Button_Click or Btn_Click. ChangeUI_Layout restyles
        /// it and InfoWin_IsVisibleChanged closes it through this field.
        /// </summary>
        MessWin mw;
        /// <summary>
        /// Not read; the UserData paths below are written out in full instead.
        /// </summary>
        string RegPath_UserData = @"Component\AI Engine\UserData\";
        /// <summary>
        /// Full HKLM path of the same UserData key that loadItem opens by relative path. loadItem
        /// appends a subkey name to it to read that entry's Mode.
        /// </summary>
        string pathGame = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine\UserData";
        /// <summary>
        /// Stays false until the constructor has restored the check box and the list. Until then
        /// UxOsdCB_Checked and UxOsdCB_Unchecked return without writing.
        /// </summary>
        bool ini;
        public InfoWin()
        {
            InitializeComponent();
            C_Localization.ChangeToSelectedLanguage(DataCenter.CurrentUICultureName, this);
            // mw is still null at this point, so only this window is recolored.
            ChangeUI_Layout((int)SharedData.API.GetTheme());
            string regPath_AiEngine = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine";
            string smartAutoOSD = "1";
            try
            {
                // A missing value reads as "1" through the default argument, and a registry error
                // keeps the preset "1". The box therefore starts checked unless a different value
                // is stored.
                smartAutoOSD = Microsoft.Win32.Registry.GetValue(regPath_AiEngine, "SmartAuoOSD", "1").ToString();
            }
            catch { }
            if (smartAutoOSD == "1")
            {
                uxOsdCB.IsChecked = true;
            }
            else
            {
                uxOsdCB.IsChecked = false;
            }
            loadItem();
            this.PreviewKeyDown += InfoWin_PreviewKeyDown;
            // Setting ini only after IsChecked has been assigned means that restoring the stored
            // state raises no registry write.
            ini = true;
            this.IsVisibleChanged += InfoWin_IsVisibleChanged;

            // Boards that pass this product check get a four-column mode grid with uxMettingSP1
            // and uxEnterBtn shown and uxEntertainmentBtn hidden. All other boards get three
            // columns with the reverse.
            if (DataCenter.BaseBoardProduct.Contains("1T41"))
            {
                uxModeUG.Columns = 4;
                uxEntertainmentBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                uxModeUG.Columns = 3;
                uxMettingSP1.Visibility = Visibility.Collapsed;
                uxEnterBtn.Visibility = Visibility.Collapsed;

            }
        }
        /// <summary>
        /// Recolors this window for the theme index. When a dialog has already been created, the
        /// same index is passed on to it.
        /// </summary>
        public void ChangeUI_Layout(int LayoutIndex)
        {
            C_Localization.ChangeUI_Color(LayoutIndex, this);

            if (mw != null)
            {
                mw.ChangeUI_Layout(LayoutIndex);
            }
        }
        /// <summary>
        /// Hiding this window is treated as closing it. A visible child dialog is closed first,
        /// then this window, and any exception raised while closing is swallowed.
        /// </summary>
        private void InfoWin_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (!this.IsVisible)
                {
                    if (mw != null &&
                        mw.IsVisible)
                    {
                        mw.Close();
                    }
                    this.Close();
                }
            }
            catch { }
        }
        /// <summary>
        /// Clears all four panels before refilling them, so calling it again after a registry
        /// change shows the new state without duplicate buttons.
        /// </summary>
        private void loadItem()
        {

            uxGamingSP.Children.Clear();
            uxWorkSP.Children.Clear();
            uxMettingSP.Children.Clear();
            uxEnterGameSP.Children.Clear();
            string rootPath = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine\UserData";
            try
            {
                var resultFileName = new string[] { "" };

                using (Microsoft.Win32.RegistryKey UnistallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(rootPath))
                {
                    if (UnistallKey != null)
                    {
                        // GetSubKeyNames returns one name per application entry, and the name is
                        // also the text shown on its button.
                        resultFileName = UnistallKey.GetSubKeyNames();
                        UnistallKey.Close();
                    }
                }
                // Open the desired key.
                using (Microsoft.Win32.RegistryKey UnistallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(rootPath))
                {
                    if (UnistallKey != null)
                    {
                        resultFileName = UnistallKey.GetSubKeyNames();
                        UnistallKey.Close();
                    }
                }

                foreach (var fileName in resultFileName)
                {
                    // If an entry has no Mode value, the exception from ToString ends the loop in
                    // the catch below, so entries after it are not added.
                    string Mode = Microsoft.Win32.Registry.GetValue(pathGame + "\\" + fileName, "Mode", null).ToString();

                    // A Mode value outside "1" to "4" gives a button that AddItemToContent places
                    // in no panel.
                    AddItemToContent(fileName, Mode);
                }
            }
            catch { }


        }
        /// <summary>
        /// Any focused item or mode button shows the selection bar and is stored in uxEnterSP.Tag,
        /// where UxEnterSP_MouseLeftButtonDown and UxSV_GotFocus later find it.
        /// </summary>
        private void RadioButton_GotFocus(object sender, RoutedEventArgs e)
        {
            uxSelctSP.Visibility = Visibility.Visible;
            uxEnterSP.Tag = sender;

        }
        private void RadioButton_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only the bar is hidden. The Tag keeps the last focused control, so UxSV_GotFocus can
            // return focus to it.
            uxSelctSP.Visibility = Visibility.Collapsed;
        }
        private void RadioButton_KeyDown(object sender, KeyEventArgs e)
        {
            // The cast means this handler works only when it is attached to CheckBox controls.
            // Return toggles the box.
            var obj = (CheckBox)sender;
            if (e.Key == Key.Return)
            {
                obj.IsChecked = !obj.IsChecked;
            }
        }
        public void setFocus()
        {
            // Focus is queued at Input priority, so it runs after pending higher-priority
            // dispatcher work such as loading and rendering.
            this.Dispatcher.BeginInvoke(
            new Action(delegate ()
            {
                uxOsdCB.Focus();
            }),
            System.Windows.Threading.DispatcherPriority.Input, null);
        }

        private void InfoWin_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window only while it is visible.
            if (this.IsVisible)
            {
                if (e.Key == Key.Escape)
                {
                    this.Close();
                }
            }
        }
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Loads a .lnk file through the Windows Script Host COM object. It returns the target path
        /// only if that file exists, an empty string if it does not, and null if reading the
        /// shortcut throws. In Button_Click both of the last two cases lead to an empty name, and
        /// the handler then returns.
        /// </summary>
        static string GetShortcutTarget(string shortcutPath)
        {
            try
            {
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);
                if (System.IO.File.Exists(shortcut.TargetPath))
                {
                    return shortcut.TargetPath;
                }
                else return "";
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading shortcut: {ex.Message}");
                return null;
            }
        }
        private bool canChangeMode()
        {
            bool ree = false;
            // Only the exact string "0" blocks mode switching. A missing value reads as the empty
            // default, so it allows switching.
            if (Microsoft.Win32.Registry.GetValue(ControlString, "DeviceStatusUserSet", "").ToString() == "0")
            {
                ree = false;
            }
            else
            {
                ree = true;
            }
            return ree;
        }
        /// <summary>
        /// Adds or reassigns an application for the mode stored in the sender's Tag. While the file
        /// dialog is open, DialogOP is "1" and, when canChangeMode allows, the device is sent to
        /// desktop mode. Both changes are undone right after the dialog closes, whether or not a
        /// file was chosen.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                                    @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\", "DialogOP", "1");
                if (canChangeMode())
                {
                    SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToDesktopMode"));
                }
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Multiselect = false;
                dialog.DereferenceLinks = true;
                dialog.Filter = "Executable files (*.exe)|*.exe|Shortcut files (*.lnk)|*.lnk";
                var r0 = dialog.ShowDialog();
                if (canChangeMode())
                {
                    SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GotoPELRAVELMode"));
                }
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                                    @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\", "DialogOP", "0");
                // ShowDialog returns a nullable bool, so comparing with true treats both cancel
                // (false) and null as no selection.
                if (true == r0)
                {
                    string filenameResult;
                    string cut_fileName = "";
                    filenameResult = dialog.SafeFileName;
                    // For example, "Game.exe" and "Game.EXE" both become "Game". Only these two
                    // spellings of the extension are recognized, so "Game.Exe" leaves cut_fileName
                    // empty.
                    if (filenameResult.Contains(".exe"))
                    {
                        cut_fileName = filenameResult.Replace(".exe", "");
                    }
                    else if (filenameResult.Contains(".EXE"))
                    {
                        cut_fileName = filenameResult.Replace(".EXE", "");
                    }
                    if (filenameResult.Contains(".lnk"))
                    {
                        // For a shortcut, the name comes from the target file. A link to
                        // C:\Apps\Tool.exe gives "Tool", and a link whose target is missing gives
                        // an empty name.
                        cut_fileName = System.IO.Path.GetFileNameWithoutExtension(GetShortcutTarget(dialog.FileName));
                    }
                    else if (filenameResult.Contains(".LNK"))
                    {
                        cut_fileName = System.IO.Path.GetFileNameWithoutExtension(GetShortcutTarget(dialog.FileName));
                    }
                    // An empty or null name ends the handler with nothing written and no item
                    // added.
                    if (string.IsNullOrWhiteSpace(cut_fileName))
                        return;
                    bool selectDupli = false;
                    string rootPath = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine\UserData";
                    try
                    {
                        var resultFileName = new string[] { "" };

                        using (Microsoft.Win32.RegistryKey UnistallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(rootPath))
                        {
                            if (UnistallKey != null)
                            {
                                resultFileName = UnistallKey.GetSubKeyNames();
                                UnistallKey.Close();
                            }
                        }

                        System.Console.WriteLine("The sub key names under {0} are:",
                            rootPath);
                        // String == is an ordinal, case-sensitive comparison, so "game" does not
                        // match an existing "Game" subkey.
                        foreach (var fileName in resultFileName)
                        {
                            if (fileName == cut_fileName)
                            {
                                selectDupli = true;
                                break;
                            }
                        }
                    }
                    catch { }
                    // The mode code comes from the clicked mode button's Tag. These are the same
                    // codes that AddItemToContent and getMode_Name switch on.
                    string Mode = (sender as Button).Tag.ToString();
                    string s1 = "";
                    if (selectDupli)
                    {
                        try
                        {
                            s1 = (string)this.TryFindResource("StringYouProfile");

                        }
                        catch { }
                        // In the profile message resource, AAAAAA is replaced by the application
                        // name, CCCCCC by the newly chosen mode and BBBBBB by the mode the entry
                        // has now.
                        s1 = s1.Replace("AAAAAA", cut_fileName);
                        s1 = s1.Replace("CCCCCC", getMode_Name(Mode));

                        var oldmode_index = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine\UserData" + "\\" + cut_fileName, "Mode", null).ToString();
                        s1 = s1.Replace("BBBBBB", getMode_Name(oldmode_index));

                        mw = new MessWin();
                        // The dialog's lower control grid is given the same size as this window's.
                        mw.uxDownControlGrid.Width = uxDownControlGrid.ActualWidth;
                        mw.uxDownControlGrid.Height = uxDownControlGrid.ActualHeight;
                        mw.setMode(false, "", s1);
                        mw.ShowDialog();

                        // Only after the user confirms is Mode overwritten and ChangeStatus set to
                        // "1". The list is then reloaded, which moves the button to the panel for
                        // its new mode.
                        if (mw.IsUser_OK)
                        {
                            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                                @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine\UserData" + "\\" + cut_fileName, "Mode", Mode);
                            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                                @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine", "ChangeStatus", "1");

                            loadItem();
                        }
                    }
                    else
                    {
                        // A new entry is shown at once without a reload, and then its Mode and the
                        // ChangeStatus flag are written.
                        AddItemToContent(cut_fileName, Mode);
                        NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                            @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine\UserData" + "\\" + cut_fileName, "Mode", Mode);
                        NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                            @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine", "ChangeStatus", "1");
                    }
                }
            }
            catch
            { }

        }
        /// <summary>
        /// Maps a mode code to its localized name. Codes outside "1" to "4" return an empty string.
        /// Code "4" uses a different resource key depending on the same board product check used in
        /// the constructor.
        /// </summary>
        private string getMode_Name(string index)
        {
            string ree = "";
            switch (index)
            {
                case "1":
                    ree = (string)this.TryFindResource("ObjectGaming");
                    break;
                case "2":
                    ree = (string)this.TryFindResource("ObjectWork");
                    break;
                case "3":
                    ree = (string)this.TryFindResource("ObjectMetting");
                    break;
                case "4":
                    if (DataCenter.BaseBoardProduct.Contains("1T41"))
                    {
                        ree = (string)this.TryFindResource("ObjectLightGaming");
                    }
                    else
                    {
                        ree = (string)this.TryFindResource("Object1");
                    }
                    break;
            }
            return ree;
        }

        /// <summary>
        /// Creates a styled button for one entry and puts it in the panel for its mode: "1" gaming,
        /// "2" work, "3" meeting, "4" uxEnterGameSP. These buttons get no Name, which is how
        /// UxEnterSP_MouseLeftButtonDown tells them apart from the named mode buttons.
        /// </summary>
        private void AddItemToContent(string FileName, string Mode)
        {
            Button newItem = new Button();

            Style s1 = this.FindResource("ButtonStyleUser") as Style;
            newItem.Style = s1;
            // The width is 424 on boards that pass the product check and 576 on all others. The
            // height is fixed at 100.
            if (DataCenter.BaseBoardProduct.Contains("1T41"))
            {
                newItem.Width = 424;
            }
            else
            {
                newItem.Width = 576;
            }
            newItem.Height = 100;
            newItem.Content = FileName;
            newItem.Click += Btn_Click;
            newItem.GotFocus += RadioButton_GotFocus;
            newItem.LostFocus += RadioButton_LostFocus;
            switch (Mode)
            {
                case "1":
                    {
                        uxGamingSP.Children.Add(newItem);
                    }
                    break;
                case "2":
                    {
                        uxWorkSP.Children.Add(newItem);
                    }
                    break;
                case "3":
                    {
                        uxMettingSP.Children.Add(newItem);
                    }
                    break;
                case "4":
                    {
                        uxEnterGameSP.Children.Add(newItem);
                    }
                    break;
            }
        }
        /// <summary>
        /// Opens the dialog in its edit mode for an existing entry, passing the entry name taken
        /// from the button's content. A confirmed change rebuilds the list, which removes the
        /// focused button, so focus is moved to uxGamBtn. The same focus move also runs after any
        /// exception.
        /// </summary>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = sender as Button;

                mw = new MessWin();
                mw.uxDownControlGrid.Width = uxDownControlGrid.ActualWidth;
                mw.uxDownControlGrid.Height = uxDownControlGrid.ActualHeight;
                mw.setMode(true, button.Content.ToString(), "");
                mw.ShowDialog();
                if (mw.IsUser_OK)
                {
                    loadItem();
                    this.Dispatcher.BeginInvoke(
                                new Action(delegate ()
                                {
                                    uxGamBtn.Focus();
                                }),
                                System.Windows.Threading.DispatcherPriority.Input, null);
                }
            }
            catch
            {
                this.Dispatcher.BeginInvoke(
                                new Action(delegate ()
                                {
                                    uxGamBtn.Focus();
                                }),
                                System.Windows.Threading.DispatcherPriority.Input, null);
            }
        }
        /// <summary>
        /// Acts on the control last stored by RadioButton_GotFocus. An unnamed button is an entry
        /// and goes to Btn_Click. A listed mode button goes to Button_Click, which reads its mode
        /// from that button's Tag. Any other name does nothing.
        /// </summary>
        private void UxEnterSP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (uxEnterSP.Tag != null)
            {
                if (uxEnterSP.Tag is Button)
                {
                    var btn = uxEnterSP.Tag as Button;
                    if (btn.Name == "")
                    {
                        Btn_Click(uxEnterSP.Tag, null);

                    }
                    else
                    {
                        switch (btn.Name)
                        {
                            case "uxGamBtn":
                                Button_Click(uxEnterSP.Tag, null);
                                break;
                            case "uxWorkBtn":
                                Button_Click(uxEnterSP.Tag, null);
                                break;
                            case "uxMettingBtn":
                                Button_Click(uxEnterSP.Tag, null);
                                break;
                            case "uxEntertainmentBtn":
                                Button_Click(uxEnterSP.Tag, null);
                                break;
                            case "uxEnterBtn":
                                Button_Click(uxEnterSP.Tag, null);
                                break;
                        }
                    }
                }

                if (uxEnterSP.Tag is CheckBox)
                {
                    var chk = uxEnterSP.Tag as CheckBox;
                    // A stored check box is toggled and focused again, so the selection bar stays
                    // on it.
                    chk.IsChecked = !chk.IsChecked;
                    chk.Focus();
                }
            }
        }
        /// <summary>
        /// Both handlers write the box's current state rather than one fixed value. Whichever event
        /// fires, SmartAuoOSD ends up "1" when the box is checked and "0" otherwise.
        /// </summary>
        private void UxOsdCB_Checked(object sender, RoutedEventArgs e)
        {
            if (!ini)
                return;
            if (uxOsdCB.IsChecked == true)
            {
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                                    @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine", "SmartAuoOSD", "1");
            }
            else
            {
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                     @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine", "SmartAuoOSD", "0");
            }
        }
        private void UxOsdCB_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same guard and same writes as UxOsdCB_Checked, so unchecking stores "0".
            if (!ini)
                return;
            if (uxOsdCB.IsChecked == true)
            {
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                                    @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine", "SmartAuoOSD", "1");
            }
            else
            {
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                     @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine", "SmartAuoOSD", "0");
            }
        }

        /// <summary>
        /// Marks the event handled and passes focus back to the control stored in uxEnterSP.Tag, if
        /// there is one. The scroll viewer itself therefore does not keep focus when the remembered
        /// control can take it.
        /// </summary>
        private void UxSV_GotFocus(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (uxEnterSP.Tag != null)
            {
                (uxEnterSP.Tag as IInputElement).Focus();
            }
        }
    }
}
