/*
 * Handles the add-game button. It can send GoToDesktopMode, shows a modal open dialog, and then
 * turns the chosen .exe or .lnk file into an AddGameItem. If the chosen name is already in
 * AddGameItems or glItems, the entry is either rejected with the warning panel or, for some
 * AddGameItems matches, updated in place. Icons come from an external component through a registry
 * handshake: two GameLibrary values are cleared, a "GetIconPath :" request is sent, and
 * GetIconResult is polled once a second until it reads 1. Each path that adds or updates an entry
 * then calls SyncDeleteListOfGameLibrary and queues a list refresh on the Dispatcher.
 */
using System;
using System.Windows.Controls;

namespace UC_GameLibrary
{
    public partial class UserControl1 : System.Windows.Controls.UserControl, 
        System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Runs on the thread that raised the click. The one-second sleeps in the icon polling
        /// loops hold that thread, so a full poll keeps the window busy for several seconds.
        /// </summary>
        private void Uc_gl_btn_addgame_openfolder_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uc_gl_namefound is set when the chosen name matches an existing entry. In the add
            // step it decides between appending a new item and updating the matching one in
            // AddGameItems.
            bool Uc_gl_namefound;
            // uc_gl_website marks a match on a non-.exe entry whose publisher or path carries one
            // of the launcher markers checked below. When it is set, the warning panel is shown
            // instead of adding.
            bool uc_gl_website;
            Uc_gl_namefound = false;
            uc_gl_website = false;
            // This stays empty if the registry read throws. An empty value differs from "0", so
            // the desktop/PELRAVEL mode switches below still run.
            string deviceStatusUserSet = "";
            // writeResult only carries the pipe write's return value into the log lines. No branch
            // depends on it.
            bool writeResult;
            try
            {
                // Only the exact text "0" in DeviceStatusUserSet turns the mode commands off. Any
                // other text, for example "1", keeps both the GoToDesktopMode and the
                // GoToPELRAVELMode sends active.
                deviceStatusUserSet = SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor", "DeviceStatusUserSet", "1").ToString();
            }
            catch (System.Exception exc)
            {
                LoggerToFile.WriteAsync("GetRegValue failed:" +
                    exc.Message + ".");
            }

            // DialogOP is written as 1 just before the dialog opens. Both outcomes after
            // ShowDialog write it back to 0 before doing anything else.
            writeResult    = NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\", "DialogOP", "1");
            LoggerToFile.WriteAsync("Set DialogOP 1 before OP: " + writeResult + ".");

            if ("0" != deviceStatusUserSet)
            {
                // GoToDesktopMode is sent before the dialog is shown. Each of the two paths after
                // ShowDialog sends GoToPELRAVELMode, so the mode is restored whether or not the
                // user picks a file.
                byte[] result = SharedData.API.SendDataToAPI("ControlMode", System.Text.Encoding.UTF8.GetBytes("GoToDesktopMode"));
                // The reply bytes are decoded as UTF-8 only for the log. The dialog opens whatever
                // the reply says.
                LoggerToFile.WriteAsync("GoToDesktopMode command returns: " + System.Text.Encoding.UTF8.GetString(result));
            }

            // A fresh dialog is created on each click and kept in _wnd_openDialog. Its bResult and
            // filename are read after it closes.
            _wnd_openDialog = new WndOpenDialog(1);
            // Making the main window the owner keeps the modal dialog in front of it.
            _wnd_openDialog.Owner = System.Windows.Application.Current.MainWindow;
            // ShowDialog blocks here until the dialog closes, so everything below sees its final
            // bResult and filename.
            _wnd_openDialog.ShowDialog();

            // Only a bResult of true counts as a chosen file. Any other outcome goes to the final
            // else branch, which only resets DialogOP and the mode.
            if (_wnd_openDialog.bResult == true)
            {
                // DialogOP goes back to 0 before any file checks. Every later early return
                // (duplicate warning or failed icon) therefore leaves it cleared.
                writeResult = NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\", "DialogOP", "0");
                LoggerToFile.WriteAsync("Set DialogOP 1 before OP: " + writeResult + ".");

                if ("0" != deviceStatusUserSet)
                {
                    // PELRAVEL mode is restored right after the dialog, before the duplicate
                    // checks and the icon polling.
                    byte[] result = SharedData.API.SendDataToAPI("ControlMode", System.Text.Encoding.UTF8.GetBytes("GoToPELRAVELMode"));
                    LoggerToFile.WriteAsync("GoToPELRAVELMode command returns: " + System.Text.Encoding.UTF8.GetString(result));
                }

                string uc_gl_filename = _wnd_openDialog.filename;
                // For example, "C:\Games\Foo\Foo.exe" gives name "Foo" and nameex "Foo.exe".
                // test_data_0 keeps the full path and becomes FileExecutionPath of the .exe item.
                string uc_gl_addgame_name = System.IO.Path.GetFileNameWithoutExtension(uc_gl_filename);
                string uc_gl_addgame_nameex = System.IO.Path.GetFileName(uc_gl_filename);
                string test_data_0 = uc_gl_filename;

                // Created on demand so the duplicate loop below can run when nothing has been
                // added yet.
                if (AddGameItems == null)
                    AddGameItems = new System.Collections.ObjectModel.ObservableCollection<AddGameItem>();
                // Both loops share this try, so an exception in the first one, such as a null
                // Publisher or FileExecutionPath, also skips the glItems loop.
                try
                {
                    // First pass: entries already added through this control, matched by Name.
                    foreach (var uc_gl_addgameitem in AddGameItems)
                    {
                        // Plain string equality, so the match is exact and case-sensitive: "Foo"
                        // does not match "foo".
                        if (uc_gl_addgame_name == uc_gl_addgameitem.Name)
                        {
                            Uc_gl_namefound = true;
                            // An existing .exe entry with the same name is not rejected. The loop
                            // stops with Uc_gl_namefound true, and the add step below updates that
                            // entry's paths in place.
                            if (uc_gl_addgameitem.FileExecutionPath.EndsWith(".exe"))
                            {
                                //modify exist add game item
                                break;
                            }
                            else
                            {
                                // Non-.exe entries are checked for launcher markers in this order.
                                // The first hit sets uc_gl_website and ends the loop, which leads
                                // to the warning further down. All checks are case-sensitive
                                // Contains calls, so a path holding "STEAM" matches none of them.
                                if (uc_gl_addgameitem.Publisher.Contains("XBox"))
                                {
                                    uc_gl_website = true;
                                    break;
                                }
                                if (uc_gl_addgameitem.FileExecutionPath.Contains("Steam") || uc_gl_addgameitem.FileExecutionPath.Contains("steam"))
                                {
                                    uc_gl_website = true;
                                    break;
                                }
                                if (uc_gl_addgameitem.FileExecutionPath.Contains("Ubisoft") || uc_gl_addgameitem.FileExecutionPath.Contains("uplay"))
                                {
                                    uc_gl_website = true;
                                    break;
                                }
                                if (uc_gl_addgameitem.FileExecutionPath.Contains("Epic") || uc_gl_addgameitem.FileExecutionPath.Contains("Epic Games"))
                                {
                                    uc_gl_website = true;
                                    break;
                                }
                                if (uc_gl_addgameitem.FileExecutionPath.Contains("GOG Galaxy") || uc_gl_addgameitem.FileExecutionPath.Contains("GOG"))
                                {
                                    uc_gl_website = true;
                                    break;
                                }
                                // This check matches on an argument or a web address inside the
                                // stored path, since FileExecutionPath of a shortcut item holds
                                // the target followed by its arguments.
                                if (uc_gl_addgameitem.FileExecutionPath.Contains("--instance Pie64") || uc_gl_addgameitem.FileExecutionPath.Contains("https://now.gg/play"))
                                {
                                    uc_gl_website = true;
                                    break;
                                }
                                // A non-.exe entry with no marker is treated like the .exe case:
                                // no warning, and the add step updates it in place.
                                Uc_gl_namefound = true;
                                break;
                            }


                        }
                    }
                    // Second pass: items in glItems, matched on Id against the same file name.
                    foreach (var uc_gl_gamelibraryitem in glItems)
                    {
                        // A matching Id always ends at the warning and return below.
                        // Uc_gl_namefound is set first and nothing in this block clears it, so the
                        // path checks here do not change the outcome.
                        if (uc_gl_addgame_name == uc_gl_gamelibraryitem.Id)
                        {
                            Uc_gl_namefound = true;
                            if (!uc_gl_gamelibraryitem.FileExePath.EndsWith(".exe"))
                            {
                                if (uc_gl_gamelibraryitem.Publisher.Contains("XBox"))
                                {
                                    uc_gl_website = true;
                                }
                                else if (uc_gl_gamelibraryitem.FileExePath.Contains("Steam") || uc_gl_gamelibraryitem.FileExePath.Contains("steam"))
                                {
                                    uc_gl_website = true;
                                }
                                else if (uc_gl_gamelibraryitem.FileExePath.Contains("Ubisoft") || uc_gl_gamelibraryitem.FileExePath.Contains("uplay"))
                                {
                                    uc_gl_website = true;
                                }
                                else if (uc_gl_gamelibraryitem.FileExePath.Contains("Epic") || uc_gl_gamelibraryitem.FileExePath.Contains("Epic Games"))
                                {
                                    uc_gl_website = true;
                                }
                                else if (uc_gl_gamelibraryitem.FileExePath.Contains("GOG Galaxy") || uc_gl_gamelibraryitem.FileExePath.Contains("GOG"))
                                {
                                    uc_gl_website = true;
                                }
                                else if (uc_gl_gamelibraryitem.FileExePath.Contains("--instance Pie64") || uc_gl_gamelibraryitem.FileExePath.Contains("https://now.gg/play"))
                                {
                                    uc_gl_website = true;
                                }
                                else
                                {
                                    Uc_gl_namefound = true;
                                }
                            }
                            if (Uc_gl_namefound != true)
                            {
                                break;
                            }
                            // The duplicate warning uses the String_uc_gl_addgame_warning_des
                            // resource, while the failure paths later use
                            // String_uc_gl_addgame_warning_des_failed. Focus moves to the panel's
                            // button so it can be dismissed.
                            uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des");
                            uc_gl_grid_addgame_warning_btn.Focus();
                            return;
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    // A logged failure does not stop the add. Control falls through to the
                    // uc_gl_website check with both flags as they stood when the exception was
                    // thrown.
                    LoggerToFile.WriteAsync("AddGameItems failed: " + exc.Message);
                }

                // Reached only when neither loop returned. It is set only by an AddGameItems match
                // that carries a launcher marker.
                if (uc_gl_website == true)
                {
                    //show error message
                    uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                    uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des");
                    uc_gl_grid_addgame_warning_btn.Focus();
                    return;
                }


                // A direct .exe path, matched in any case. If the name ends in neither .exe nor
                // .lnk, nothing is added.
                if (uc_gl_filename.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) == true)
                {
                    //GetIconPath
                    string iconPath = System.Boolean.FalseString;
                    // Both handshake values are cleared before the request. A "1" left over from
                    // an earlier request therefore cannot be read as the answer to this one.
                    writeResult = NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "GetIconResult", "0");
                    LoggerToFile.WriteAsync("Set GetIconResult 0 before action: " + writeResult + ".");

                    writeResult = NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "IconPath", "");
                    LoggerToFile.WriteAsync("Set IconPath blank before action: " + writeResult + ".");

                    // The request text is "GetIconPath :" followed by the full path. The reply in
                    // response_0 is not read; the answer comes back through the registry instead.
                    byte[] response_0 = DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("GetIconPath :" + uc_gl_filename));
                    // A read happens after each one-second sleep, and the loop stops once
                    // repeatcount_0 reaches 5. That gives at most 6 reads, about 6 seconds, before
                    // giving up with iconPath still "False".
                    int repeatcount_0 = 0;
                    while (true)
                    {
                        System.Threading.Thread.Sleep(1000);
                        var getIconResult = (string)SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "GetIconResult", "0");
                        // Only the exact text "1" counts as done, and IconPath is read only then.
                        if (getIconResult == "1")
                        {
                            // IconPath is read with "False" as the fallback argument, the same
                            // text that iconPath starts with.
                            iconPath = (string)SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "IconPath", System.Boolean.FalseString);
                            break;
                        }
                        if (repeatcount_0 == 5)
                        {
                            break;
                        }
                        repeatcount_0++;
                    }

                    // A missing icon file makes FileInfo.Length throw. That is logged, the warning
                    // is shown, and the handler returns.
                    try
                    {
                        // After a timeout iconPath is "False", which FileInfo treats as a relative
                        // path. When no such file exists, Length throws and the catch shows the
                        // failed warning.
                        System.IO.FileInfo fi = new System.IO.FileInfo(iconPath);
                        long fileLength = fi.Length;
                        // Files of 22000 bytes or less are swapped for a sibling named after the
                        // game plus "XL.png". For example, "C:\Icons\Foo.png" with name "Foo"
                        // becomes "C:\Icons\FooXL.png". Replace swaps every occurrence of the file
                        // name text, and the new file's existence is not checked here.
                        if (fileLength <= 22000)
                        {
                            var uc_gl_gameIconPath = uc_gl_addgame_name + "XL.png";
                            string fileNameGetIconByEXE = System.IO.Path.GetFileName(iconPath);
                            iconPath = iconPath.Replace(fileNameGetIconByEXE, uc_gl_gameIconPath);
                        }
                    }
                    catch (System.Exception exc)
                    {
                        LoggerToFile.WriteAsync("Add Game get file length failed: " + exc.Message + ", iconpath = " + iconPath);
                        uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                        uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des_failed");
                        uc_gl_grid_addgame_warning_btn.Focus();
                        return;
                    }


                    // The image is built from iconPath as a Uri, so iconPath must be an absolute
                    // path or URI at this point. The name fields and FileExecutionPath all come
                    // from the dialog's file name.
                    AddGameItem additem = new AddGameItem { Name = uc_gl_addgame_name, NameWithExtension = uc_gl_addgame_nameex, FileExecutionPath = test_data_0, GameIconImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconPath)) }; ;
                    try
                    {
                        // The work path is the folder that holds the chosen .exe. If
                        // GetDirectoryName throws, the message goes to the console and
                        // FileWorkPath stays unset.
                        var test_path = System.IO.Path.GetDirectoryName(uc_gl_filename);

                        additem.FileWorkPath = test_path;
                    }
                    catch (System.Exception exc)
                    {
                        System.Console.WriteLine(exc.Message);
                    }

                    try
                    {
                        string test_iconpath = "";
                        if (iconPath.Contains("file:///"))
                        {
                            test_iconpath = iconPath.Replace("file:///", "");
                        }
                        else
                        {
                            test_iconpath = iconPath;
                        }

                        additem.LGBrush = CalculateIconColorInsideClass(test_iconpath);
                    }
                    catch (System.Exception)
                    {
                    }
                    if (AddGameItems == null)
                        AddGameItems = new System.Collections.ObjectModel.ObservableCollection<AddGameItem>();
                    // foundIndex stays -1 when the item is appended. The queued refresh uses it to
                    // decide whether to select the updated entry or the last row.
                    int foundIndex = -1;

                    // A name match from either loop means update rather than append. The index is
                    // searched again by Name because the loops did not keep it.
                    if (Uc_gl_namefound != true)
                    {
                        AddGameItems.Add(additem);
                    }
                    else
                    {
                        for (int i = 0; i < AddGameItems.Count; i++)
                        {
                            try
                            {
                                if (AddGameItems[i].Name == uc_gl_addgame_name)
                                {
                                    foundIndex = i;
                                    break;
                                }
                            }
                            catch (System.Exception exc)
                            {
                                // An exception while reading an entry stops the search with
                                // foundIndex still -1, which leads to the "update failed" log.
                                LoggerToFile.WriteAsync(string.Format("Found index exception: {0}.", exc));
                                break;
                            }
                        }
                        if (foundIndex != -1)
                        {
                            // Only FileExecutionPath and FileWorkPath of the existing entry are
                            // replaced. Its name, icon and brush stay as they were, and the new
                            // item's icon and brush go unused.
                            AddGameItems[foundIndex].FileExecutionPath = additem.FileExecutionPath;
                            AddGameItems[foundIndex].FileWorkPath = additem.FileWorkPath;
                            LoggerToFile.WriteAsync(string.Format("Found at index: {0}, update successed.", foundIndex));
                        }
                        else
                        {
                            LoggerToFile.WriteAsync("Not found a index, update failed.");
                        }
                    }

                    // Called with the new item in both the add and the update case.
                    SyncDeleteListOfGameLibrary(additem);

                    // The refresh is queued on the Dispatcher and runs after this handler returns,
                    // using the foundIndex captured here.
                    Dispatcher.BeginInvoke(new System.Action(delegate
                    {
                        if (listbox_addgame != null)
                        {
                            // ItemsSource is assigned again each time, which also covers the case
                            // where AddGameItems was only just created.
                            listbox_addgame.ItemsSource = AddGameItems;
                            if (foundIndex != -1)
                            {
                                try
                                {
                                    listbox_addgame.SelectedIndex = foundIndex;
                                    listbox_addgame.ScrollIntoView(listbox_addgame.SelectedItem);
                                }
                                catch
                                {
                                }

                                // UpdateLayout forces the item containers to be generated, so
                                // ContainerFromIndex below can return the selected row. Without it
                                // the container can be null, and the failure lands in the catch
                                // and is logged.
                                listbox_addgame.UpdateLayout();
                                try
                                {
                                    ListBoxItem uc_listbox0 = (ListBoxItem)listbox_addgame.ItemContainerGenerator.ContainerFromIndex(listbox_addgame.SelectedIndex);
                                    // The checkbox is found by name inside the item template. It
                                    // is ticked and the row focused only when it is unchecked, so
                                    // a row that is already ticked is left as it is.
                                    CheckBox uc_ckbx_check = (uc_listbox0.Template.FindName("uc_gl_addgame_ckbx", uc_listbox0) as CheckBox);

                                    if (uc_ckbx_check.IsChecked == false)
                                    {
                                        uc_ckbx_check.IsChecked = true;
                                        uc_listbox0.Focus();
                                    }
                                }
                                catch (System.Exception exc)
                                {
                                    LoggerToFile.WriteAsync("FindName uc_gl_addgame_ckbx failed: " + exc.Message + ".");
                                }
                            }
                            else
                            {
                                // An appended item is the last one, so selecting Count - 1 selects
                                // it. The checkbox is not touched in this case.
                                listbox_addgame.SelectedIndex = listbox_addgame.Items.Count - 1;
                                listbox_addgame.ScrollIntoView(listbox_addgame.SelectedItem);
                                listbox_addgame.UpdateLayout();
                            }                            
                        }

                    }), System.Array.Empty<object>());
                    return;
                }
                else if (uc_gl_filename.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) == true)
                {
                    try
                    {
                        // Any exception from parsing or from later steps not caught by an inner
                        // handler ends in the failed warning at the outer catch.
                        LnkFileParser.LnkInfo lnk = LnkFileParser.ParseLnkFile(uc_gl_filename);

                        string test_lnk_target_folder = "";
                        string test_lnk_target_exe = "";

                        // Arguments are appended after a space: TargetPath "C:\G\run.exe" with
                        // Arguments "-x" gives "C:\G\run.exe -x", which becomes FileExecutionPath.
                        if (System.String.IsNullOrEmpty(lnk.Arguments) || System.String.IsNullOrWhiteSpace(lnk.Arguments))
                        {
                            test_lnk_target_exe = lnk.TargetPath;
                        }
                        else
                        {
                            test_lnk_target_exe = lnk.TargetPath + " " + lnk.Arguments;
                        }
                        try
                        {
                            // The work folder comes from TargetPath alone, not from the combined
                            // string with arguments.
                            test_lnk_target_folder = System.IO.Path.GetDirectoryName(lnk.TargetPath);
                        }
                        catch (System.Exception exc)
                        {
                            System.Console.WriteLine(exc.Message);
                        }

                        // The item name is the shortcut's own file name without its extension, the
                        // same value as uc_gl_addgame_name used in the duplicate checks.
                        string test_lnk_filename = System.IO.Path.GetFileNameWithoutExtension(uc_gl_filename);

                        string lnk_icon_location = lnk.IconLocation;

                        // With no icon location, the combined target string becomes the icon
                        // source only if it ends in .exe. Once arguments are appended, that holds
                        // only when the last argument ends in .exe; otherwise lnk_icon_location
                        // stays empty or blank.
                        if (System.String.IsNullOrEmpty(lnk_icon_location) || System.String.IsNullOrWhiteSpace(lnk_icon_location))
                        {
                            if (test_lnk_target_exe.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                            {
                                lnk_icon_location = test_lnk_target_exe;
                            }
                        }

                        // A null or blank target, or a null icon location, ends in the failed
                        // warning. An empty icon location still passes this check and goes on to
                        // the not-icon branch.
                        if (System.String.IsNullOrEmpty(test_lnk_target_exe) || System.String.IsNullOrWhiteSpace(test_lnk_target_exe) || test_lnk_filename == null || lnk_icon_location == null)
                        {
                            // show error message
                            uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des_failed");
                            uc_gl_grid_addgame_warning_btn.Focus();
                            return;
                        }
                        else
                        {
                            //if ico png jpg
                            if (lnk_icon_location.Contains(",") || lnk_icon_location.EndsWith("ico") || lnk_icon_location.EndsWith("png") || lnk_icon_location.EndsWith("jpg"))
                            {
                                // Splitting on "," keeps the file part in array0[0]:
                                // "C:\G\game.exe,0" gives "C:\G\game.exe". Without a comma,
                                // array0[0] is the whole string.
                                string[] array0 = lnk_icon_location.Split(new string[] { "," }, StringSplitOptions.None);
                                AddGameItem additem = new AddGameItem { Name = test_lnk_filename, NameWithExtension = System.IO.Path.GetFileName(uc_gl_filename), FileExecutionPath = test_lnk_target_exe };

                                try
                                {
                                    // FileWorkPath is set only when the target folder exists.
                                    // Otherwise it stays unset, and an update then copies that
                                    // unset value onto the existing entry.
                                    if (System.IO.Directory.Exists(test_lnk_target_folder))
                                    { additem.FileWorkPath = test_lnk_target_folder; }
                                }
                                catch (System.Exception exc)
                                {
                                    System.Console.WriteLine(exc.Message);
                                }



                                try
                                {
                                    // If a file other than an .exe exists, or the name merely
                                    // ends in "ico", the image is loaded directly. Otherwise the
                                    // icon is extracted from the target .exe, and failing that,
                                    // the warning is shown.
                                    if ((System.IO.File.Exists(array0[0]) && !array0[0].EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) || array0[0].EndsWith("ico"))
                                    {
                                        additem.GameIconImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(array0[0]));
                                        if (additem.GameIconImage == null)
                                        {
                                            LoggerToFile.WriteAsync("Failed to get Ico.");
                                            // show error message
                                            uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                                            uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des_failed");
                                            uc_gl_grid_addgame_warning_btn.Focus();
                                            return;
                                        }

                                        try
                                        {
                                            string test_iconpath = "";
                                            if (array0[0].Contains("file:///"))
                                            {
                                                test_iconpath = array0[0].Replace("file:///", "");
                                            }
                                            else
                                            {
                                                test_iconpath = array0[0];
                                            }

                                            additem.LGBrush = CalculateIconColorInsideClass(test_iconpath);
                                            // A null brush abandons the add with the failed
                                            // warning. An exception from
                                            // CalculateIconColorInsideClass, however, is swallowed
                                            // and the item is still added without a brush.
                                            if (additem.LGBrush == null)
                                            {
                                                LoggerToFile.WriteAsync("Failed to get LGBrush.");
                                                // show error message
                                                uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                                                uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des_failed");
                                                uc_gl_grid_addgame_warning_btn.Focus();
                                                return;
                                            }

                                        }
                                        catch (System.Exception)
                                        {
                                        }

                                    }
                                    else if (test_lnk_target_exe.EndsWith("exe"))
                                    {
                                        //GetIconPath
                                        string iconPath = System.Boolean.FalseString;
                                        // When the icon location names an .exe or a file that does
                                        // not exist, the icon is taken from the shortcut target
                                        // instead. That target must end in "exe" (case-sensitive),
                                        // and these two handshake writes are not logged.
                                        NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "GetIconResult", "0");
                                        NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "IconPath", "");
                                        byte[] response_0 = DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("GetIconPath :" + test_lnk_target_exe));
                                        // At most 9 reads here, one per second, since the loop
                                        // stops at repeatcount_0 == 8.
                                        int repeatcount_0 = 0;
                                        while (true)
                                        {
                                            System.Threading.Thread.Sleep(1000);
                                            var getIconResult = (string)SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "GetIconResult", "0");
                                            if (getIconResult == "1")
                                            {
                                                iconPath = (string)SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "IconPath", System.Boolean.FalseString);
                                                break;
                                            }
                                            if (repeatcount_0 == 8)
                                            {
                                                break;
                                            }
                                            repeatcount_0++;
                                        }
                                        // After a timeout iconPath is still "False", and new Uri
                                        // rejects that relative text with an exception. The catch
                                        // below turns it into the failed warning.
                                        additem.GameIconImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconPath));

                                        try
                                        {
                                            string test_iconpath = "";
                                            if (iconPath.Contains("file:///"))
                                            {
                                                test_iconpath = iconPath.Replace("file:///", "");
                                            }
                                            else
                                            {
                                                test_iconpath = iconPath;
                                            }

                                            additem.LGBrush = CalculateIconColorInsideClass(test_iconpath);
                                        }
                                        catch (System.Exception)
                                        {
                                        }
                                    }
                                    else
                                    {
                                        LoggerToFile.WriteAsync("Failed to get Ico.");
                                        // show error message
                                        uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                                        uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des_failed");
                                        uc_gl_grid_addgame_warning_btn.Focus();
                                        return;
                                    }
                                }
                                catch (System.Exception exc)
                                {
                                    // Despite the log text, this catch also receives failures from
                                    // the Uri and BitmapImage creation and from the icon polling
                                    // above.
                                    LoggerToFile.WriteAsync("System.IO.File.Exists failed: " + exc.Message + ".");
                                    // show error message
                                    uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                                    uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des_failed");
                                    uc_gl_grid_addgame_warning_btn.Focus();
                                    return;
                                }

                                if (AddGameItems == null)
                                    AddGameItems = new System.Collections.ObjectModel.ObservableCollection<AddGameItem>();
                                int foundIndex = -1;

                                if (Uc_gl_namefound != true)
                                {
                                    AddGameItems.Add(additem);
                                }
                                else
                                {
                                    // Compares against uc_gl_addgame_name, which equals
                                    // test_lnk_filename because both strip the extension from the
                                    // same chosen file name.
                                    for (int i = 0; i < AddGameItems.Count; i++)
                                    {
                                        if (AddGameItems[i].Name == uc_gl_addgame_name)
                                        {
                                            foundIndex = i;
                                            break;
                                        }
                                    }
                                    if (foundIndex != -1)
                                    {
                                        AddGameItems[foundIndex].FileExecutionPath = additem.FileExecutionPath;
                                        AddGameItems[foundIndex].FileWorkPath = additem.FileWorkPath;
                                        LoggerToFile.WriteAsync(string.Format("Found at index: {0}, update successed.", foundIndex));
                                    }
                                    else
                                    {
                                        LoggerToFile.WriteAsync("Not found a index, update failed.");
                                    }
                                }
                                SyncDeleteListOfGameLibrary(additem);

                                // Unlike the .exe refresh, the row is not focused here, and the
                                // checkbox is ticked for both an updated row and an appended one.
                                Dispatcher.BeginInvoke(new System.Action(delegate
                                {
                                    if (listbox_addgame != null)
                                    {
                                        listbox_addgame.ItemsSource = AddGameItems;
                                        if (foundIndex != -1)
                                        {
                                            try
                                            {
                                                listbox_addgame.SelectedIndex = foundIndex;
                                            }
                                            catch
                                            {
                                                // If setting foundIndex throws, the last row is
                                                // selected instead.
                                                listbox_addgame.SelectedIndex = listbox_addgame.Items.Count - 1;
                                            }
                                        }
                                        else
                                        {
                                            listbox_addgame.SelectedIndex = listbox_addgame.Items.Count - 1;
                                        }
                                        listbox_addgame.ScrollIntoView(listbox_addgame.SelectedItem);

                                        listbox_addgame.UpdateLayout();
                                        try
                                        {
                                            ListBoxItem uc_listbox0 = (ListBoxItem)listbox_addgame.ItemContainerGenerator.ContainerFromIndex(listbox_addgame.SelectedIndex);
                                            CheckBox uc_ckbx_check = (uc_listbox0.Template.FindName("uc_gl_addgame_ckbx", uc_listbox0) as CheckBox);

                                            if (uc_ckbx_check.IsChecked == false)
                                            {
                                                uc_ckbx_check.IsChecked = true;
                                            }
                                        }
                                        catch (System.Exception exc)
                                        {
                                            LoggerToFile.WriteAsync("FindName uc_gl_addgame_ckbx failed: " + exc.Message + ".");
                                        }
                                    }

                                }), System.Array.Empty<object>());
                            }
                            /*not icon*/
                            else
                            {
                                // The not-icon branch handles icon locations such as a bare .exe
                                // path, possibly quoted or followed by other text. The icon is
                                // then extracted from that .exe.
                                AddGameItem additem = new AddGameItem { Name = test_lnk_filename, NameWithExtension = System.IO.Path.GetFileName(uc_gl_filename), FileExecutionPath = test_lnk_target_exe };

                                try
                                {
                                    if (System.IO.Directory.Exists(test_lnk_target_folder))
                                    { additem.FileWorkPath = test_lnk_target_folder; }
                                }
                                catch (System.Exception exc)
                                {
                                    System.Console.WriteLine(exc.Message);
                                }

                                // Splitting on ".exe" (case-sensitive) drops everything after the
                                // first ".exe". For example, a quoted C:\G\game.exe splits into a
                                // leading quote plus C:\G\game; the next steps put ".exe" back and
                                // trim the quote, giving C:\G\game.exe.
                                string[] array0 = lnk_icon_location.Split(new string[] { ".exe" }, StringSplitOptions.None);
                                if (array0.Length >= 1)
                                {
                                    string iconPath = "";
                                    try
                                    {
                                        // A location with ".EXE" in upper case is not split, so
                                        // array0[0] is the whole string. It is kept as it is when
                                        // it ends in .exe in any case.
                                        if (array0[0].EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                                        { iconPath = array0[0]; }
                                        else
                                        { iconPath = array0[0] + ".exe"; }

                                        // Trim removes double quotes at both ends only; quotes
                                        // elsewhere in the path stay.
                                        iconPath = iconPath.Trim(new char[] { '"' });

                                        // The rebuilt path must exist as a file; otherwise the
                                        // failed warning is shown.
                                        if (System.IO.File.Exists(iconPath))
                                        {
                                            //GetIconPath
                                            string getIconPathOk = System.Boolean.FalseString;
                                            // The registry result is cleared first, then this
                                            // polls for up to 9 checks.
                                            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "GetIconResult", "0");
                                            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "IconPath", "");
                                            // Here the request names the .exe taken from the icon
                                            // location, not the shortcut target.
                                            byte[] response = DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("GetIconPath :" + iconPath));
                                            int repeatcount = 0;
                                            while (true)
                                            {
                                                System.Threading.Thread.Sleep(1000);
                                                var str0 = (string)SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "GetIconResult", "0");
                                                if (str0 == "1")
                                                {
                                                    getIconPathOk = (string)SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "IconPath", System.Boolean.FalseString);
                                                    break;
                                                }
                                                if (repeatcount == 8)
                                                {
                                                    break;
                                                }
                                                repeatcount++;
                                            }
                                            // A timed-out poll leaves "False" here, and new Uri
                                            // throws. The catch below handles that as a failed
                                            // add.
                                            additem.GameIconImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(getIconPathOk));
                                            try
                                            {
                                                string test_iconpath = "";
                                                if (getIconPathOk.Contains("file:///"))
                                                {
                                                    test_iconpath = getIconPathOk.Replace("file:///", "");
                                                }
                                                else
                                                {
                                                    test_iconpath = getIconPathOk;
                                                }

                                                additem.LGBrush = CalculateIconColorInsideClass(test_iconpath);
                                            }
                                            catch (System.Exception)
                                            {
                                            }

                                        }
                                        else
                                        {
                                            //show error message
                                            uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                                            uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des_failed");
                                            uc_gl_grid_addgame_warning_btn.Focus();
                                            return;
                                        }
                                    }
                                    catch (System.Exception exc)
                                    {
                                        // Any failure while rebuilding the path, polling or
                                        // building the image is logged and ends in the failed
                                        // warning.
                                        LoggerToFile.WriteAsync(exc.Message + ".");
                                        //show error message
                                        uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                                        uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des_failed");
                                        uc_gl_grid_addgame_warning_btn.Focus();
                                        return;
                                    }
                                }
                                else if (test_lnk_target_exe.EndsWith("exe"))
                                {
                                    //GetIconPath
                                    string getIconPathOk = System.Boolean.FalseString;
                                    byte[] response = DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("GetIconPath :" + test_lnk_target_exe));
                                    int repeatcount = 0;
                                    while (true)
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                        var str0 = (string)SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "GetIconResult", "0");
                                        if (str0 == "1")
                                        {
                                            getIconPathOk = (string)SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "IconPath", System.Boolean.FalseString);
                                            break;
                                        }
                                        if (repeatcount == 8)
                                        {
                                            break;
                                        }
                                        repeatcount++;
                                    }
                                    additem.GameIconImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(getIconPathOk));
                                    try
                                    {
                                        string test_iconpath = "";
                                        if (getIconPathOk.Contains("file:///"))
                                        {
                                            test_iconpath = getIconPathOk.Replace("file:///", "");
                                        }
                                        else
                                        {
                                            test_iconpath = getIconPathOk;
                                        }

                                        additem.LGBrush = CalculateIconColorInsideClass(test_iconpath);
                                    }
                                    catch (System.Exception)
                                    {
                                    }

                                }
                                else
                                {
                                    LoggerToFile.WriteAsync("Failed to get Ico.");
                                    // show error message
                                    uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                                    uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des_failed");
                                    uc_gl_grid_addgame_warning_btn.Focus();
                                    return;
                                }

                                if (AddGameItems == null)
                                    AddGameItems = new System.Collections.ObjectModel.ObservableCollection<AddGameItem>();

                                if (Uc_gl_namefound != true)
                                {
                                    AddGameItems.Add(additem);
                                }
                                else
                                {
                                    // foundIndex is local to this block, so the queued refresh
                                    // below does not see it.
                                    int foundIndex = -1;
                                    for (int i = 0; i < AddGameItems.Count; i++)
                                    {
                                        if (AddGameItems[i].Name == uc_gl_addgame_name)
                                        {
                                            foundIndex = i;
                                            break;
                                        }
                                    }
                                    if (foundIndex != -1)
                                    {
                                        AddGameItems[foundIndex].FileExecutionPath = additem.FileExecutionPath;
                                        AddGameItems[foundIndex].FileWorkPath = additem.FileWorkPath;
                                        LoggerToFile.WriteAsync(string.Format("Found at index: {0}, update successed.", foundIndex));
                                    }
                                    else
                                    {
                                        LoggerToFile.WriteAsync("Not found a index, update failed.");
                                    }
                                }

                                SyncDeleteListOfGameLibrary(additem);

                                // This refresh always selects the last row. After an in-place
                                // update, the selection therefore lands on the last entry rather
                                // than the updated one.
                                Dispatcher.BeginInvoke(new System.Action(delegate
                                {
                                    if (listbox_addgame != null)
                                    {
                                        listbox_addgame.ItemsSource = AddGameItems;
                                        listbox_addgame.SelectedIndex = listbox_addgame.Items.Count - 1;
                                        listbox_addgame.ScrollIntoView(listbox_addgame.SelectedItem);
                                        listbox_addgame.UpdateLayout();

                                        try
                                        {
                                            ListBoxItem uc_listbox0 = (ListBoxItem)listbox_addgame.ItemContainerGenerator.ContainerFromIndex(listbox_addgame.SelectedIndex);
                                            CheckBox uc_ckbx_check = (uc_listbox0.Template.FindName("uc_gl_addgame_ckbx", uc_listbox0) as CheckBox);

                                            if (uc_ckbx_check.IsChecked == false)
                                            {
                                                uc_ckbx_check.IsChecked = true;
                                            }
                                        }
                                        catch (System.Exception exc)
                                        {
                                            LoggerToFile.WriteAsync("FindName uc_gl_addgame_ckbx failed: " + exc.Message + ".");
                                        }
                                    }

                                }), System.Array.Empty<object>());
                            }

                        }
                    }
                    catch (System.Exception exc)
                    {
                        // Catches shortcut parsing failures and any step in the .lnk branch that
                        // no inner handler caught, then shows the failed warning.
                        LoggerToFile.WriteAsync("Add *.lnk failed: " + exc.Message + ".");
                        //show error message
                        uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Visible;
                        uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des_failed");
                        uc_gl_grid_addgame_warning_btn.Focus();
                        return;
                    }
                }
            }
            else
            {
                // The dialog was cancelled: DialogOP is cleared and PELRAVEL mode is restored, with
                // the same condition as before. The log text says "0" here, as written.
                writeResult = NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\", "DialogOP", "0");
                LoggerToFile.WriteAsync("Set DialogOP 0 before OP: " + writeResult + ".");
                if ("0" != deviceStatusUserSet)
                {
                    byte[] result = SharedData.API.SendDataToAPI("ControlMode", System.Text.Encoding.UTF8.GetBytes("GoToPELRAVELMode"));
                    LoggerToFile.WriteAsync("GoToPELRAVELMode command returns: " + System.Text.Encoding.UTF8.GetString(result));
                }
            }
        }
    }
}
