/*
 * Handles how the game library control returns to its main view when a show hotkey arrives or the
 * host window is hidden, and loads its saved custom background slideshow and sort mode.
 * AssignCustomBGPicture rebuilds the background list from a JSON file and starts the slideshow
 * timer only when universal background mode is on and at least two pictures exist. Otherwise it
 * falls back to individual mode. ReceivedShowKey and MainWindows_IsVisibleChanged share the same
 * teardown: close the first open sub-panel, hide the library or profile view, show gl_main and
 * send "ReturnToMainUI". When the window becomes visible again, the timer resumes and, after
 * initial layout and a few skipped events, ScanningTheGames refreshes the game list on a pool
 * thread. It does so only when no scan is running, the cooldown has passed and the component
 * loader asks for a renew.
 */
using Newtonsoft.Json;
using SharedData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace UC_GameLibrary
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Rebuilds gl_customBG_Items and _customBgPaths from the saved slideshow file and decides
        /// whether universal background mode can stay selected. Every path that cannot produce a
        /// usable picture while universal mode is checked ends with IndividualBackgroundRadioButton
        /// checked. Most such paths also send "SetGLIndividualBGSetting :0" so the component
        /// loader's stored setting matches.
        /// </summary>
        private void AssignCustomBGPicture()
        {
            gl_customBG_Items = CustomBGItem.GetItems();
            string buttonSource = "";

            try
            {
                // The list is emptied before the reload below so that it holds only the entries
                // read from the file this time.
                gl_customBG_Items.Clear();
            }
            catch(Exception ex)
            {

            }
            try
            {
                // The delete-button image given to each picture's border follows the current
                // theme. For any theme other than Dark or Light, buttonSource keeps its initial
                // value.
                var tempTheme = SharedData.API.GetTheme();
                if (tempTheme == SharedData.API.CustomTheme.Dark)
                {
                    buttonSource = "pack://application:,,,/UC_GameLibrary;component/Images/btn_gamebg_delete.png";
                }
                else if (tempTheme == SharedData.API.CustomTheme.Light)
                {
                    buttonSource = "pack://application:,,,/UC_GameLibrary;component/Images/Light/btn_gamebg_delete.png";
                }
            }
            catch(Exception ex)
            {

            }
            if (File.Exists(pathOfDynamicBGLoopPlayFile))
            {
                try
                {
                    // Malformed JSON or a read error throws and lands in the outer catch, which
                    // falls back to individual mode. A file whose content is the JSON literal null
                    // deserializes to null and takes the else branch instead.
                    List<CustomBGItem> savedPaths = JsonConvert.DeserializeObject<List<CustomBGItem>>(File.ReadAllText(pathOfDynamicBGLoopPlayFile, Encoding.UTF8));

                    if(savedPaths != null)
                    {
                        foreach (var path in savedPaths)
                        {
                            // Entries whose picture file no longer exists on disk are dropped, so
                            // the rebuilt list can be shorter than the saved one. Only the image
                            // path is carried into a fresh item.
                            if (File.Exists(path.CustomBGAutoPlayImageSource))
                            {
                                CustomBGItem item = new CustomBGItem
                                {
                                    CustomBGAutoPlayImageSource = path.CustomBGAutoPlayImageSource
                                };
                                gl_customBG_Items.Add(item);
                                AddCustomBorder(path.CustomBGAutoPlayImageSource, buttonSource);
                            }
                        }


                        // ToList takes a separate snapshot, and the slideshow code in this file
                        // indexes that snapshot rather than gl_customBG_Items; it is replaced on
                        // every reload.
                        _customBgPaths = gl_customBG_Items.ToList();

                        if (UniversalBackgroundRadioButton.IsChecked.GetValueOrDefault())
                        {
                            if (gl_customBG_Items.Count > 0)
                            {
                                try
                                {
                                    // The timer is stopped before the current picture is shown and
                                    // restarted only for two or more pictures. A single picture is
                                    // shown once and the timer stays stopped.
                                    // _currentCustomBgIndex is used as it stands, so it must be
                                    // below the new count; an out-of-range index throws here and
                                    // the catch only writes the message.
                                    dt_bg_dynamic_custom_timer.Stop();
                                    if (_customBgPaths.Count > 0)
                                    {
                                        UpdateBackground(null, _customBgPaths[_currentCustomBgIndex].CustomBGAutoPlayImageSource);
                                        if (_customBgPaths.Count > 1) { dt_bg_dynamic_custom_timer.Start(); }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                            }
                            else
                            {
                                // Universal mode with no usable picture is not kept: the control
                                // switches to individual mode and reports "0" to the component
                                // loader.
                                IndividualBackgroundRadioButton.IsChecked = true;
                                DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));
                            }
                        }
                        else
                        {
                            // Universal mode was not selected, so only the radio button is set and
                            // no message goes to the loader.
                            IndividualBackgroundRadioButton.IsChecked = true;
                        }
                    }
                    else
                    {
                        // The file held JSON null, so there is nothing to cycle and individual
                        // mode is set and reported.
                        IndividualBackgroundRadioButton.IsChecked = true;
                        DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));
                    }
                }
                catch (Exception ex)
                {
                    // Read, deserialize and border-building errors all end here with the same
                    // fallback as a missing file.
                    IndividualBackgroundRadioButton.IsChecked = true;
                    DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                // No saved slideshow file exists, so individual mode is selected and reported as
                // "0".
                IndividualBackgroundRadioButton.IsChecked = true;
                DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));
            }

        }

        /// <summary>
        /// Applies a fixed layout on the 8-inch model: the control becomes 1200 high and the listed
        /// panels get absolute margins. On any other model nothing here changes, and the layout
        /// from markup stays in effect.
        /// </summary>
        private void InitialControlHeightForHigherResolutionPanel()
        {
            if (SharedData.API.Is8inchModel())
            {
                this.Height = 1200;

                grid_gl_listView_bigF2.Margin = new Thickness(355, 465, 0, 0);

                // The left margin of -1297 moves listView_GL's left edge 1297 units left of its
                // slot. The two halves below share a top offset of 136, with the right half
                // starting 937 units in.
                listView_GL.Margin = new Thickness(-1297, 465, 0, 0);

                lV_GL_Left.Margin = new Thickness(0, 136, 0, 0);

                lV_GL_Right.Margin = new Thickness(937, 136, 0, 0);


                // The second part of the big list grid gets the same margin as
                // grid_gl_listView_bigF2, so both occupy the same position on this model.
                grid_gl_listView_bigF2_second_part.Margin = new Thickness(355, 465, 0, 0);

                lV_GL_All.Margin = new Thickness(0, 136, 0, 0);


                uc_gl_no_gameadd_show.Margin = new Thickness(30, 345, 0, 0);

                uc_gl_grid_sortby_height_by_model.Margin = new Thickness(0, 248, 0, 0);

                uc_gl_grid_delete_height_by_model.Margin = new Thickness(0, 0, 0, 0);

                uc_gl_grid_addgame_height_by_model.Margin = new Thickness(0, 245, 0, 0);

                uc_gl_gamebackground_height_by_model.Margin = new Thickness(360, 245, 0, 0);
            }
        }

        /// <summary>
        /// Reapplies the stored sort mode by raising Click on the matching sort button. That
        /// button's own click handlers then sort the list exactly as if the user had pressed it.
        /// </summary>
        private void SyncSortModeToGameLibrary()
        {
            // When the value is absent, the default bool.FalseString ("False") comes back. It
            // matches none of the cases and reaches default.
            string sGLSortMode = (string)SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "GLSortMode", bool.FalseString);

            // The raw value is logged before mapping, so an unexpected value can be seen in the
            // log file.
            LoggerToFile.WriteAsync("SyncSortModeToGameLibrary(): " + sGLSortMode);

            switch (sGLSortMode)
            {
                case "0":
                    uc_gl_sortby_rpg.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;
                case "1":
                    uc_gl_sortby_natz.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;
                case "2":
                    uc_gl_sortby_nzta.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;
                case "3":
                    uc_gl_sortby_radd.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;
                case "4":
                    uc_gl_sortby_gp.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;
                // Any value other than "0" to "4", including the "False" default, sorts the same
                // way as "0".
                default:
                    uc_gl_sortby_rpg.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;
            }
        }

        //used to post message to main ui
        public void ReceivedShowKey()
        {
            // bRunShowHotkey is set before any work and cleared at the end, so a call arriving
            // while it is true does nothing. Inside the game library, only the first visible
            // sub-panel in the chain (sort, background, delete mode, add game) is closed, and then
            // the library itself is hidden.
            if(bRunShowHotkey == false)
            {
                bRunShowHotkey = true;
                if (uc_gamelibrary.Visibility== System.Windows.Visibility.Visible)
                {
                    // The sort panel is closed and the main UI is told to show its header again.
                    if (uc_gl_grid_sortby.Visibility == System.Windows.Visibility.Visible)
                    {
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                        uc_gl_grid_sortby.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else if (uc_gamebackground.Visibility == System.Windows.Visibility.Visible)
                    {
                        // A dialog still open from the background panel is marked bResult false
                        // before it is closed.
                        if(_wnd_openDialog != null)
                        {
                            if(_wnd_openDialog.bDialogOpenning)
                            {
                                _wnd_openDialog.bResult = false;
                                _wnd_openDialog.Close();
                            }
                        }
                        // The radio buttons are reset from the loader's stored setting, so
                        // reopening the panel shows the stored choice rather than the last click.
                        // "0" means individual, "1" means universal, and any other reply falls
                        // back to individual.
                        byte[] data_byte_IsIndividual = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetGLIndividualBGSetting"));
                        string sGetGLIndividualBGSetting = Encoding.UTF8.GetString(data_byte_IsIndividual);
                        LoggerToFile.WriteAsync("Sync the sort mode: " + sGetGLIndividualBGSetting);
                        if (sGetGLIndividualBGSetting == "0")
                        {
                            IndividualBackgroundRadioButton.IsChecked = true;
                        }
                        else if (sGetGLIndividualBGSetting == "1")
                        {
                            // Universal mode is kept only when the game list has items. With an
                            // empty list the setting is forced to individual and "0" is written
                            // back to the loader.
                            if(uc_gl_itemcontrols.Items.Count == 0 || uc_gl_itemcontrols.Items == null)
                            {
                                IndividualBackgroundRadioButton.IsChecked = true;
                                DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));
                            }
                            else
                            {
                                UniversalBackgroundRadioButton.IsChecked = true;
                            }
                        }
                        else
                        {
                            IndividualBackgroundRadioButton.IsChecked = true;
                        }
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                        uc_gamebackground.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else if (uc_gl_btn_delete_gl.Visibility == System.Windows.Visibility.Visible)
                    {
                        // Delete mode has two forms: the grid uc_gl_grid_delete and the popup
                        // uc_gl_popup_delete_navibar. Both branches clear every item's checkbox
                        // and restore the toolbar; they differ only in which of the two is hidden.
                        if (uc_gl_grid_delete.Visibility == System.Windows.Visibility.Visible)
                        {
                            // i advances with the enumeration, so Items[i] is the current item.
                            // Its ListBoxItem container is looked up, and the checkbox named
                            // uc_gl_chkbox is found inside the template that the item's selector
                            // chooses for its content.
                            int i = 0;
                            foreach (var item in uc_gl_itemcontrols.Items)
                            {
                                ListBoxItem lvi = (ListBoxItem)uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[i]);
                                ContentPresenter presenter = FindVisualChild<ContentPresenter>(lvi);

                                var CheckBox1 = (System.Windows.Controls.CheckBox)lvi.ContentTemplateSelector.SelectTemplate(lvi.Content, presenter).FindName("uc_gl_chkbox", presenter);

                                // Each checkbox is hidden and unchecked, so the next entry into
                                // delete mode starts with nothing selected.
                                if (CheckBox1.IsVisible)
                                {
                                    CheckBox1.Visibility = System.Windows.Visibility.Hidden;
                                }

                                if (CheckBox1.IsChecked.GetValueOrDefault())
                                {
                                    CheckBox1.IsChecked = false;
                                }
                                i++;
                            }

                            // The four normal toolbar buttons come back and the delete-confirm
                            // button collapses, which takes the toolbar out of delete mode.
                            uc_gl_btn_background.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_delete.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_addgame.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_scan.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_delete_gl.Visibility = System.Windows.Visibility.Collapsed;

                            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                            uc_gl_grid_delete.Visibility = System.Windows.Visibility.Hidden;
                            HiddenIcBtn(false);
                        }
                        else
                        {
                            int i = 0;
                            foreach (var item in uc_gl_itemcontrols.Items)
                            {
                                ListBoxItem lvi = (ListBoxItem)uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[i]);
                                ContentPresenter presenter = FindVisualChild<ContentPresenter>(lvi);

                                var CheckBox1 = (System.Windows.Controls.CheckBox)lvi.ContentTemplateSelector.SelectTemplate(lvi.Content, presenter).FindName("uc_gl_chkbox", presenter);

                                if (CheckBox1.IsVisible)
                                {
                                    CheckBox1.Visibility = System.Windows.Visibility.Hidden;
                                }

                                if (CheckBox1.IsChecked.GetValueOrDefault())
                                {
                                    CheckBox1.IsChecked = false;
                                }
                                i++;
                            }

                            uc_gl_btn_background.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_delete.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_addgame.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_scan.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_delete_gl.Visibility = System.Windows.Visibility.Collapsed;

                            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                            uc_gl_popup_delete_navibar.Visibility = System.Windows.Visibility.Hidden;
                            HiddenIcBtn(false);

                        }
                    }
                    else if (uc_gl_grid_addgame.Visibility == System.Windows.Visibility.Visible)
                    {
                        // For the add-game panel, any warning message is hidden and an open dialog
                        // is cancelled the same way as in the background panel before the panel
                        // closes.
                        if(uc_gl_grid_addgame_warning_message.Visibility== System.Windows.Visibility.Visible)
                        {
                            uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Hidden;
                        }
                        if (_wnd_openDialog != null)
                        {
                            if (_wnd_openDialog.bDialogOpenning)
                            {
                                _wnd_openDialog.bResult = false;
                                _wnd_openDialog.Close();
                            }
                        }
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                        uc_gl_grid_addgame.Visibility = System.Windows.Visibility.Hidden;
                    }



                    // Every game library path ends here: the library hides, its active flag in
                    // DataCenter is cleared, gl_main shows, and the main UI is told to return.
                    uc_gamelibrary.Visibility = System.Windows.Visibility.Hidden;
                    DataCenter.bUC_gamelibraryactive = false;
                    gl_main.Visibility = System.Windows.Visibility.Visible;
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
                }
                else if (uc_gameprofile.Visibility == System.Windows.Visibility.Visible)
                {
                    // bFormPage selects how the profile view closes. 0 only reveals gl_main; 1
                    // also hides the game library and clears its active flag; any other value
                    // leaves gl_main unchanged. "ReturnToMainUI" is sent in every case.
                    if (_wnd_openDialog != null)
                    {
                        if (_wnd_openDialog.bDialogOpenning)
                        {
                            _wnd_openDialog.bResult = false;
                            _wnd_openDialog.Close();
                        }
                    }
                    uc_gameprofile.Visibility = System.Windows.Visibility.Hidden;
                    DataCenter.bUC_gameprofileactive = false;
                    if (bFormPage == 0)
                    {
                        gl_main.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (bFormPage == 1)
                    {
                        uc_gamelibrary.Visibility = System.Windows.Visibility.Hidden;
                        gl_main.Visibility = System.Windows.Visibility.Visible;
                        DataCenter.bUC_gamelibraryactive = false;
                    }
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
                }
                // gl_main has just been made visible, so its visible-change work is run directly
                // here.
                if (gl_main.IsVisible == true)
                {
                    GL_main_Do_When_VisibleChanged(true);
                }
                {
                    // This block runs after every path, including when neither view was visible.
                    // If universal mode is checked, the slideshow is redrawn at
                    // _currentCustomBgIndex, and the timer runs only for two or more pictures.
                    try
                    {
                        var tempRadioButton = UniversalBackgroundRadioButton.IsChecked;
                        if (tempRadioButton.GetValueOrDefault())
                        {
                            dt_bg_dynamic_custom_timer.Stop();
                            if (_customBgPaths.Count > 0)
                            {
                                UpdateBackground(null, _customBgPaths[_currentCustomBgIndex].CustomBGAutoPlayImageSource);
                                if (_customBgPaths.Count > 1) { dt_bg_dynamic_custom_timer.Start(); }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                // Clearing the flag lets the next show-key call run.
                bRunShowHotkey = false;
            }
        }

        // Visibility changed event handler
        private void MainWindows_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
            // When the window is hidden, the same sub-panel teardown as in ReceivedShowKey runs,
            // so the control reopens on gl_main. Unlike that method, this path does not redraw the
            // slideshow; it starts a save of the library and stops the timer instead.
            if ((sender as System.Windows.Window).Visibility == System.Windows.Visibility.Hidden)
            {
                Console.WriteLine("Main windows visibility change to hidden.");
                if (uc_gamelibrary.Visibility == System.Windows.Visibility.Visible)
                {
                    if (uc_gl_grid_sortby.Visibility == System.Windows.Visibility.Visible)
                    {
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                        uc_gl_grid_sortby.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else if (uc_gamebackground.Visibility == System.Windows.Visibility.Visible)
                    {
                        if (_wnd_openDialog != null)
                        {
                            if (_wnd_openDialog.bDialogOpenning)
                            {
                                _wnd_openDialog.bResult = false;
                                _wnd_openDialog.Close();
                            }
                        }
                        // The background radio buttons are reset from the loader's stored setting
                        // with the same "0"/"1" rules as in ReceivedShowKey.
                        byte[] data_byte_IsIndividual = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetGLIndividualBGSetting"));
                        string sGetGLIndividualBGSetting = Encoding.UTF8.GetString(data_byte_IsIndividual);
                        LoggerToFile.WriteAsync("Sync the sort mode: " + sGetGLIndividualBGSetting);
                        if (sGetGLIndividualBGSetting == "0")
                        {
                            IndividualBackgroundRadioButton.IsChecked = true;
                        }
                        else if (sGetGLIndividualBGSetting == "1")
                        {
                            if (uc_gl_itemcontrols.Items.Count == 0 || uc_gl_itemcontrols.Items == null)
                            {
                                IndividualBackgroundRadioButton.IsChecked = true;
                                DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));
                            }
                            else
                            {
                                UniversalBackgroundRadioButton.IsChecked = true;
                            }
                        }
                        else
                        {
                            IndividualBackgroundRadioButton.IsChecked = true;
                        }
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                        uc_gamebackground.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else if (uc_gl_btn_delete_gl.Visibility == System.Windows.Visibility.Visible)
                    {
                        
                        // The delete-mode teardown clears every item's checkbox and restores the
                        // toolbar, as in ReceivedShowKey.
                        if (uc_gl_grid_delete.Visibility == System.Windows.Visibility.Visible)
                        {
                            int i = 0;
                            foreach (var item in uc_gl_itemcontrols.Items)
                            {
                                ListBoxItem lvi = (ListBoxItem)uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[i]);
                                ContentPresenter presenter = FindVisualChild<ContentPresenter>(lvi);

                                var CheckBox1 = (System.Windows.Controls.CheckBox)lvi.ContentTemplateSelector.SelectTemplate(lvi.Content, presenter).FindName("uc_gl_chkbox", presenter);

                                if (CheckBox1.IsVisible)
                                {
                                    CheckBox1.Visibility = System.Windows.Visibility.Hidden;
                                }

                                if (CheckBox1.IsChecked.GetValueOrDefault())
                                {
                                    CheckBox1.IsChecked = false;
                                }
                                i++;
                            }

                            uc_gl_btn_background.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_delete.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_addgame.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_scan.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_delete_gl.Visibility = System.Windows.Visibility.Collapsed;

                            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                            uc_gl_grid_delete.Visibility = System.Windows.Visibility.Hidden;
                            HiddenIcBtn(false);
                        }
                        else
                        {
                            int i = 0;
                            foreach (var item in uc_gl_itemcontrols.Items)
                            {
                                ListBoxItem lvi = (ListBoxItem)uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[i]);
                                ContentPresenter presenter = FindVisualChild<ContentPresenter>(lvi);

                                var CheckBox1 = (System.Windows.Controls.CheckBox)lvi.ContentTemplateSelector.SelectTemplate(lvi.Content, presenter).FindName("uc_gl_chkbox", presenter);

                                if (CheckBox1.IsVisible)
                                {
                                    CheckBox1.Visibility = System.Windows.Visibility.Hidden;
                                }

                                if (CheckBox1.IsChecked.GetValueOrDefault())
                                {
                                    CheckBox1.IsChecked = false;
                                }
                                i++;
                            }

                            uc_gl_btn_background.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_delete.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_addgame.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_scan.Visibility = System.Windows.Visibility.Visible;
                            uc_gl_btn_delete_gl.Visibility = System.Windows.Visibility.Collapsed;

                            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                            uc_gl_popup_delete_navibar.Visibility = System.Windows.Visibility.Hidden;
                            HiddenIcBtn(false);
                            
                        }
                    }
                    else if (uc_gl_grid_addgame.Visibility == System.Windows.Visibility.Visible)
                    {
                        if (uc_gl_grid_addgame_warning_message.Visibility == System.Windows.Visibility.Visible)
                        {
                            uc_gl_grid_addgame_warning_message.Visibility = System.Windows.Visibility.Hidden;
                        }
                        if (_wnd_openDialog != null)
                        {
                            if (_wnd_openDialog.bDialogOpenning)
                            {
                                _wnd_openDialog.bResult = false;
                                _wnd_openDialog.Close();
                            }
                        }
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                        uc_gl_grid_addgame.Visibility = System.Windows.Visibility.Hidden;
                    }
                    


                    // The game library is hidden and gl_main shown, so the next showing starts
                    // from the main view.
                    uc_gamelibrary.Visibility = System.Windows.Visibility.Hidden;
                    DataCenter.bUC_gamelibraryactive = false;
                    gl_main.Visibility = System.Windows.Visibility.Visible;
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
                }
                else if (uc_gameprofile.Visibility == System.Windows.Visibility.Visible)
                {
                    if (_wnd_openDialog != null)
                    {
                        if (_wnd_openDialog.bDialogOpenning)
                        {
                            _wnd_openDialog.bResult = false;
                            _wnd_openDialog.Close();
                        }
                    }
                    uc_gameprofile.Visibility = System.Windows.Visibility.Hidden;
                    DataCenter.bUC_gameprofileactive = false;
                    // bFormPage uses the same mapping as in ReceivedShowKey: 1 also hides the game
                    // library.
                    if (bFormPage == 0)
                    {
                        gl_main.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (bFormPage == 1)
                    {
                        uc_gamelibrary.Visibility = System.Windows.Visibility.Hidden;
                        gl_main.Visibility = System.Windows.Visibility.Visible;
                        DataCenter.bUC_gamelibraryactive = false;
                    }

                    

                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
                }

                try
                {
                    // bSaveGameLibraryFinished gates the save. A thread starts only when the flag
                    // reads false, and the flag is set to true before the start, so repeated hides
                    // start no further save thread until it is false again. SaveMainGameLibrary
                    // runs on its own thread, so this handler does not wait for it.
                    if (bSaveGameLibraryFinished == false)
                    {
                        bSaveGameLibraryFinished = true;
                        Thread thread_SaveMainGameLibrary = new Thread(SaveMainGameLibrary);
                        thread_SaveMainGameLibrary.Start();
                    }
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync(ex.Message + ".");
                }
                try
                {
                    // Stopping the timer keeps the slideshow from changing pictures while the
                    // window is hidden.
                    dt_bg_dynamic_custom_timer.Stop();
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            else if ((sender as System.Windows.Window).Visibility == Visibility.Visible)
            {
                try
                {
                    // When the window is shown, the timer restarts for two or more pictures
                    // without redrawing, so the slideshow resumes from the picture last shown. A
                    // null _customBgPaths, before any load, just leaves the timer stopped.
                    dt_bg_dynamic_custom_timer.Stop();
                    if (_customBgPaths != null && _customBgPaths.Count > 0)
                    {
                        if (_customBgPaths.Count > 1) { dt_bg_dynamic_custom_timer.Start(); }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }


                {
                    // No scan is attempted until the initial layout is finished.
                    if (!_isInitialLayoutDone)
                        return;
                    
                    
                    // 使用非同步掃描，避免 UI 阻塞
                    _ = Task.Run(() =>
                    {
                        {
                            // _initialCounter counts showings, and a scan starts only once the
                            // counter has passed 5. For example, a showing that reads 5 does not
                            // scan and leaves 6; the next showing reads 6 and scans. When an
                            // increment reaches 1000 the counter returns to 0, so the next six
                            // showings skip scanning again.
                            if (_initialCounter > 5)
                            {
                                ScanningTheGames();
                            }
                            _initialCounter++;
                            if (_initialCounter >= 1000)
                            {
                                _initialCounter = 0;
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// This method is entered from the pool thread started by the visible handler. It returns
        /// early while a scan is running, within _scanCooldown of the last successful scan, or when
        /// the loader does not ask for a renew.
        /// </summary>
        private async void ScanningTheGames()
        {
            // 防止重複掃描
            if (_isScanning)
                return;
            
            // 檢查冷卻時間
            if (DateTime.Now - _lastScanTime < _scanCooldown)
                return;
            
            // 檢查是否需要掃描
            byte[] data_byte = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("RenewGameLibrary"));
            string sRenewGameLibrary = Encoding.UTF8.GetString(data_byte);
            
            // The comparison ignores case, so "true", "True" or "TRUE" all proceed; any other
            // reply returns without scanning.
            if (string.Compare("true", sRenewGameLibrary, true) != 0)
                return;
            
            try
            {
                // _isScanning is set before the await, so a second call during the refresh returns
                // at the first check.
                _isScanning = true;
                
                // 非同步執行掃描，避免 UI 凍結
                await Task.Run(() =>
                {
                    // The cooldown start time and the flag change only after RefreshGameList
                    // returns normally, and the loader is sent "SetRenewFlag" after each finished
                    // scan.
                    RefreshGameList();
                    _lastScanTime = DateTime.Now;
                    _isScanning = false;
                    DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetRenewFlag"));
                });
            }
            catch (Exception ex)
            {
                // An exception thrown by RefreshGameList surfaces from the await and lands here.
                // The flag is cleared, but _lastScanTime stays unchanged, so the next showing may
                // retry at once. The waiting indicator is hidden through the Dispatcher because
                // this method runs on a pool thread with no UI context. "SetRenewFlag" is still
                // sent to the loader.
                _isScanning = false;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                }));
                DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetRenewFlag"));
            }
        }
    }
}
