/*
 * Manages what happens when the game library and game profile panels and their popups are shown or
 * hidden, and loads the control's data at start-up. Each IsVisibleChanged handler defers its work
 * through Dispatcher.BeginInvoke, so item containers have been generated before it moves keyboard
 * focus and shows or hides the matching navigation bar. When a popup closes, its handler returns
 * focus to the list underneath. The profile, library and main-list handlers send text commands
 * through API.SendDataToMainUI to hide or show the main UI's title and menu. UC_GameLibrary_Loaded
 * builds the item lists, starts the UWP scan worker, hooks main-window events and restores the
 * stored background mode, and LoadingNecessaryData waits on the registry scan flag before binding
 * listView_GL.
 */
#define UNDEBUG

using Microsoft.CSharp;
using Microsoft.Win32;
using NamedPipeClientLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SharedData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection.Emit;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Timer = System.Timers.Timer;
using Window = System.Windows.Window;

namespace UC_GameLibrary
{
    /// <summary>
    /// Interaction logic for UserControl.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        #region Game Profile
        /// <summary>
        /// When the macro panel appears, both macro lists are reloaded and the current game's saved
        /// Macro1 and Macro2 are selected in them. When it hides, both check boxes are cleared and
        /// the macro navigation bar is hidden.
        /// </summary>
        private void Uc_gp_marco_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.uc_gp_marco.IsVisible)
            {
                // The deferral lets the visibility change finish before the lists are rebound, so
                // ScrollIntoView and the name search below run on filled Items.
                _ = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.MarcoItems = MarcoItem.GetMarcoItems("m1");
                    this.MarcoItems1 = MarcoItem.GetMarcoItems("m2");

                    // The previous source is detached before the new sequence is bound.
                    if (this.itemcontrol_m1.Items != null)
                    {
                        itemcontrol_m1.ItemsSource = null;
                    }
                    // The list is displayed in reverse order, and Count - 1 selects its last row.
                    // With four macros the default selection is index 3, which is the first entry
                    // of the loaded collection. The search below can replace this selection.
                    this.itemcontrol_m1.DataContext = this.MarcoItems.Reverse();
                    this.itemcontrol_m1.ItemsSource = this.MarcoItems.Reverse();
                    this.itemcontrol_m1.SelectedIndex = this.MarcoItems.Count - 1;
                    this.itemcontrol_m1.ScrollIntoView(this.itemcontrol_m1.SelectedItem);

                    if (this.itemcontrol_m2.Items != null)
                    {
                        itemcontrol_m2.ItemsSource = null;
                    }
                    this.itemcontrol_m2.DataContext = this.MarcoItems1.Reverse();
                    this.itemcontrol_m2.ItemsSource = this.MarcoItems1.Reverse();
                    this.itemcontrol_m2.SelectedIndex = this.MarcoItems1.Count - 1;
                    this.itemcontrol_m2.ScrollIntoView(this.itemcontrol_m2.SelectedItem);

                    this.uc_gp_btn_gamePadMode.Focus();

                    this.uc_gp_gameinfo_navibar.Visibility = Visibility.Hidden;

                    try
                    {
                        // Only the first game whose Id matches the profile's name text, ignoring
                        // case, is handled. Both Macro2 outcomes end with a break, so later
                        // matches are never visited.
                        bool bFind_m1 = false;
                        bool bFind_m2 = false;
                        foreach (var item in this.GL_Items)
                        {
                            if (item.Id.Equals(this.uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                            {
                                int index = 0;
                                // index counts rows in displayed order, so a name match on the
                                // third visible row gives SelectedIndex 2.
                                foreach (MarcoItem macroitem in this.itemcontrol_m1.Items)
                                {
                                    if (item.Macro1 == macroitem.MarcoName)
                                    {
                                        this.itemcontrol_m1.SelectedIndex = index;
                                        this.itemcontrol_m1.ScrollIntoView(this.itemcontrol_m1.SelectedItem);

                                        bFind_m1 = true;
                                        break;
                                    }
                                    index++;
                                }

                                // If the saved Macro1 name is no longer in the list, the game item
                                // itself is rewritten to "No Macro". Opening this panel can
                                // therefore change the stored profile data.
                                if (!bFind_m1)
                                {
                                    item.Macro1 = "No Macro";
                                    this.itemcontrol_m1.SelectedItem = "No Macro";
                                    this.itemcontrol_m1.ScrollIntoView(this.itemcontrol_m1.SelectedItem);
                                }

                                int index1 = 0;
                                foreach (MarcoItem macroitem in this.itemcontrol_m2.Items)
                                {
                                    if (item.Macro2 == macroitem.MarcoName)
                                    {
                                        this.itemcontrol_m2.SelectedIndex = index1;
                                        this.itemcontrol_m2.ScrollIntoView(this.itemcontrol_m2.SelectedItem);

                                        bFind_m2 = true;
                                        break;
                                    }
                                    index1++;
                                }

                                if (bFind_m2)
                                {
                                    break;
                                }
                                else
                                {
                                    item.Macro2 = "No Macro";
                                    this.itemcontrol_m2.SelectedItem = "No Macro";
                                    this.itemcontrol_m2.ScrollIntoView(this.itemcontrol_m2.SelectedItem);

                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerToFile.WriteAsync("From listView_GL to set macro combobox failed: " + ex.Message + ".");
                    }
                }), null);
            }
            else
            {
                // Leaving the panel unchecks both macro check boxes, so the next visit starts with
                // them cleared.
                if (this.checkBoxm1.IsChecked == true)
                {
                    this.checkBoxm1.IsChecked = false;
                }
                if (this.checkBoxm2.IsChecked == true)
                {
                    checkBoxm2.IsChecked = false;
                }

                this.uc_gp_marco_navibar.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// When the media gallery appears, the first media entry is selected and focused, or the
        /// delete button if the list is empty. The gallery's navigation bar then replaces the game
        /// info bar.
        /// </summary>
        private void Uc_gp_mgallery_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.uc_gp_mgallery.IsVisible)
            {
                _ = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (this.uc_gp_mediaGallery_listbox.Items.Count > 0 && this.uc_gp_mediaGallery_listbox != null)
                    {
                        this.uc_gp_mediaGallery_listbox.SelectedIndex = 0;
                        // ContainerFromIndex returns null until the item's container has been
                        // generated, so focus is only moved when one exists.
                        ListBoxItem myListBoxItem = (ListBoxItem)(this.uc_gp_mediaGallery_listbox.ItemContainerGenerator.ContainerFromIndex(0));
                        if (myListBoxItem != null)
                        {
                            myListBoxItem.Focus();
                        }
                    }
                    else
                    {
                        this.uc_gp_mediaGallery_btn_delete.Focus();
                    }

                    this.uc_gp_mgallery_navibar.Visibility = Visibility.Visible;
                    this.uc_gp_gameinfo_navibar.Visibility = Visibility.Hidden;
                }), null);
            }
            else
            {
                this.uc_gp_mgallery_navibar.Visibility = Visibility.Hidden;
            }
        }

        private void Uc_gp_mg_grid_select_media_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.uc_gp_mg_grid_select_media.IsVisible)
            {
                // While the select-media grid is open, the gallery bar is hidden. On close the bar
                // returns and focus goes back to the container of the currently selected media
                // item.
                this.uc_gp_mgallery_navibar.Visibility = Visibility.Hidden;
                this.uc_gp_mg_grid_select_media.Focus();
            }
            else
            {
                //與功能列顯示/隱藏不同，故需要特別處理
                this.uc_gp_mgallery_navibar.Visibility = Visibility.Visible;
                ListBoxItem myListBoxItem = (ListBoxItem)(this.uc_gp_mediaGallery_listbox.ItemContainerGenerator.ContainerFromIndex(this.uc_gp_mediaGallery_listbox.SelectedIndex));
                if (myListBoxItem != null)
                {
                    myListBoxItem.Focus();
                }
            }
        }

        /// <summary>
        /// This is the media delete confirmation. On show, focus goes to the apply button. On hide,
        /// focus returns to the first media item, or to the delete button when none remain, and the
        /// gallery leaves delete-selection mode.
        /// </summary>
        private void Uc_gp_grid_delete_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.uc_gp_grid_delete.IsVisible)
            {
                _ = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.uc_gp_delete_apply.Focus();

                    this.uc_gp_mgallery_navibar.Visibility = Visibility.Visible;
                }), null);
            }
            else
            {
                _ = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (this.uc_gp_mediaGallery_listbox.Items.Count > 0 && this.uc_gp_mediaGallery_listbox != null)
                    {
                        this.uc_gp_mediaGallery_listbox.SelectedIndex = 0;
                        ListBoxItem myListBoxItem = (ListBoxItem)(this.uc_gp_mediaGallery_listbox.ItemContainerGenerator.ContainerFromIndex(0));
                        if (myListBoxItem != null)
                        {
                            myListBoxItem.Focus();
                        }
                    }
                    else
                    {
                        this.uc_gp_mediaGallery_btn_delete.Focus();
                    }
                    // The open-location button's label doubles as a mode marker: it reads the
                    // "done" string while the gallery is in delete-selection mode. Closing the
                    // confirmation restores the open-file-location label and hides the delete
                    // popup.
                    var x = (string)TryFindResource("String_uc_gl_btn_done");
                    if ((string)this.uc_gp_mgallery_navi_ogl.Content == x)
                    {
                        this.uc_gp_mgallery_navi_ogl.Content = (string)TryFindResource("String_uc_gp_gi_ic_openfilelocate");
                        this.uc_gp_mediaGallery_btn_delete_popup.Visibility = Visibility.Hidden;
                    }
                }), null);
            }
        }
        #endregion

        #region Game Library

        /// <summary>
        /// This is the library delete confirmation. On show, the apply button gets focus and the
        /// popup's navigation bar is hidden. On hide, focus goes to the first game, or to the
        /// delete button when the library is empty. The bar comes back only while
        /// uc_gl_btn_delete_gl is visible.
        /// </summary>
        private void Uc_gl_grid_delete_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.uc_gl_grid_delete.IsVisible)
            {
                _ = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.uc_gl_delete_apply.Focus();
                    this.uc_gl_popup_delete_navibar.Visibility = Visibility.Hidden;
                }), null);
            }
            else
            {
                _ = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (this.uc_gl_itemcontrols.Items.Count == 0 || this.uc_gl_itemcontrols == null)
                    {
                        this.uc_gl_btn_delete.Focus();
                    }
                    else
                    {
                        this.uc_gl_itemcontrols.SelectedIndex = 0;
                        ListBoxItem myListBoxItem = (ListBoxItem)(this.uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromIndex(0));
                        if (myListBoxItem != null)
                        {
                            myListBoxItem.Focus();
                        }
                    }
                    if (this.uc_gl_btn_delete_gl.IsVisible)
                        this.uc_gl_popup_delete_navibar.Visibility = Visibility.Visible;
                }), null);
            }
        }

        /// <summary>
        /// Opening the add-game panel focuses its first icon, or the open-folder button when there
        /// are no icons. Closing it returns focus to the library.
        /// </summary>
        private void Uc_gl_grid_addgame_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.uc_gl_grid_addgame.IsVisible)
            {
                _ = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (this.listbox_addgame.Items.Count > 0 && this.listbox_addgame != null)
                    {
                        this.listbox_addgame.SelectedIndex = 0;
                        ListBoxItem myListBoxItem = (ListBoxItem)(this.listbox_addgame.ItemContainerGenerator.ContainerFromIndex(0));
                        if (myListBoxItem != null)
                        {
                            // The second BeginInvoke runs at Input priority, which comes after
                            // pending Render and Loaded work. The container has therefore been
                            // laid out before it takes focus.
                            _ = this.Dispatcher.BeginInvoke(new Action(() =>
                              {
                              myListBoxItem.Focus();
                          }), DispatcherPriority.Input);
                        }
                    }
                    else
                    {
                        this.uc_gl_btn_addgame_openfolder1.Focus();
                    }
                }), null);
            }
            else
            {
                _ = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // If no games are left after add-game closes, the library-level buttons are
                    // hidden and focus lands on the add-game button. Otherwise the first game is
                    // focused, and the background and delete buttons are shown again if both were
                    // hidden.
                    if (this.uc_gl_itemcontrols.Items.Count == 0 || this.uc_gl_itemcontrols == null)
                    {
                        HiddenIcBtn();
                        this.uc_gl_btn_background.Visibility = Visibility.Hidden;
                        this.uc_gl_btn_delete.Visibility = Visibility.Hidden;
                        this.uc_gl_btn_addgame.Focus();
                    }
                    else
                    {
                        try
                        {
                            this.uc_gl_itemcontrols.SelectedIndex = 0;
                            ListBoxItem myListBoxItem = (ListBoxItem)(this.uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromIndex(0));
                            if (myListBoxItem != null)
                            {
                                myListBoxItem.Focus();
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerToFile.WriteAsync(ex.Message ?? "");
                        }
                        HiddenIcBtn();
                        if (this.uc_gl_btn_background.Visibility == Visibility.Hidden && this.uc_gl_btn_delete.Visibility == Visibility.Hidden)
                        {
                            this.uc_gl_btn_background.Visibility = Visibility.Visible;
                            this.uc_gl_btn_delete.Visibility = Visibility.Visible;
                        }
                    }
                }), null);
            }
        }

        private void Uc_gl_grid_sortby_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.uc_gl_grid_sortby.IsVisible)
            {
                _ = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Opening the sort menu focuses the checked sort radio button; if several are
                    // checked, Find returns the first. If none is checked, focus is not moved.
                    if (GLSortbyRadioBtnsList.Any(x => x.IsChecked == true))
                    {
                        GLSortbyRadioBtnsList.Find(x => x.IsChecked == true).Focus();
                    }
                    HiddenIcBtn(true);
                }), null);
            }
            else
            {
                _ = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Closing the sort menu returns focus to the selected game. Index 0 is
                    // selected first when nothing is selected.
                    if (this.uc_gl_itemcontrols.Items.Count == 0 || this.uc_gl_itemcontrols == null)
                    {
                        this.uc_gl_btn_background.Focus();
                    }
                    else if (this.uc_gl_itemcontrols.Items.Count >= 1)
                    {
                        if (this.uc_gl_itemcontrols.SelectedIndex == -1)
                        {
                            this.uc_gl_itemcontrols.SelectedIndex = 0;
                        }

                        ListBoxItem myListBoxItem = (ListBoxItem)(this.uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromIndex(this.uc_gl_itemcontrols.SelectedIndex));
                        if (myListBoxItem != null)
                        {
                            myListBoxItem.Focus();
                        }
                    }
                    else
                    {
                        this.uc_gl_btn_background.Focus();
                    }
                    HiddenIcBtn();
                }), null);
            }
        }

        #endregion

        /// <summary>
        /// Showing the profile hides the main UI's title and menu and focuses the checked profile
        /// tab. Hiding it starts a background save of the game library.
        /// </summary>
        private void Uc_gameprofile_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.uc_gameprofile.IsVisible)
            {
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideTitleAndMainMenu"));
                _ = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // If the library grid is hidden, only the item-control buttons are hidden.
                    // Otherwise the profile was opened over the main list, so gl_main is hidden
                    // and its hide routine runs, which resends the hide command and hides
                    // gl_navibar.
                    if (this.uc_gamelibrary.Visibility == Visibility.Hidden)
                    {
                        HiddenIcBtn(true);
                    }
                    else
                    {
                        this.gl_main.Visibility = Visibility.Hidden;
                        GL_main_Do_When_VisibleChanged(false);
                    }

                    if (GPMainRadioBtnsList.Any(x => x.IsChecked == true))
                    {
                        GPMainRadioBtnsList.Find(x => x.IsChecked == true).Focus();
                    }

                    try
                    {
                        // The open-game-location button is shown only when the location text names
                        // an existing folder. Directory.Exists returns false for null or empty
                        // text, so the button is hidden in those cases.
                        if (Directory.Exists((string)this.uc_gp_gameinfo_btn_location.Content))
                        {
                            this.uc_gp_gameinfo_navi_ogl.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.uc_gp_gameinfo_navi_ogl.Visibility = Visibility.Hidden;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerToFile.WriteAsync("Folder Exists errors: " + ex.Message + ".");
                    }
                }), null);
            }
            else
            {
                try
                {
                    // The flag is set before the thread starts. While it stays true, hiding the
                    // profile again does not start a second SaveMainGameLibrary thread.
                    if (!this.bSaveGameLibraryFinished)
                    {
                        this.bSaveGameLibraryFinished = true;
                        System.Threading.Thread thread_SaveGL = new System.Threading.Thread(new System.Threading.ThreadStart(SaveMainGameLibrary));
                        thread_SaveGL.Start();
                    }
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync(ex.Message + ".");
                }

                // The open-location button is made visible again, so the next profile opening
                // starts from a visible button and only the folder check above can hide it.
                if (this.uc_gp_gameinfo_navi_ogl.Visibility == Visibility.Hidden)
                {
                    this.uc_gp_gameinfo_navi_ogl.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Showing the library hides the main UI's title and menu. It then focuses either the
        /// selected game or the empty-library prompt.
        /// </summary>
        private void Uc_gamelibrary_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.uc_gamelibrary.IsVisible)
            {
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideTitleAndMainMenu"));
                LoggerToFile.WriteAsync("Uc_gamelibrary visible HideTitleAndMainMenu");
                if (this.uc_gl_itemcontrols != null)
                {
                    _ = this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (this.uc_gl_itemcontrols.Items.Count == 0)
                        {
                            // The empty-library setup is deferred once more, so it runs after
                            // other work already queued at the same priority.
                            _ = this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // When the add-game panel is already open, the library bar is
                                // hidden. Otherwise the add-game button gets focus, and
                                // uc_gl_nogame_show_btn then takes focus at the end of this block.
                                if (this.uc_gl_grid_addgame.Visibility == Visibility.Visible)
                                {
                                    this.uc_gl_navibar.Visibility = Visibility.Hidden;
                                }
                                else
                                {
                                    this.uc_gl_btn_addgame.Focus();
                                }
                                this.uc_gl_btn_background.Visibility = Visibility.Hidden;
                                this.uc_gl_btn_delete.Visibility = Visibility.Hidden;
                                this.uc_gl_no_gameadd_show.Visibility = Visibility.Visible;
                                this.uc_gl_nogame_show_btn.Focus();

                            }), null);
                        }
                        else
                        {
                            // If nothing is selected, index 0 is chosen before its container is
                            // looked up.
                            if (this.uc_gl_itemcontrols.SelectedIndex == -1)
                            {
                                this.uc_gl_itemcontrols.SelectedIndex = 0;
                            }
                            try
                            {
                                ListBoxItem myListBoxItem = (ListBoxItem)(this.uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromIndex(this.uc_gl_itemcontrols.SelectedIndex));
                                if (myListBoxItem != null)
                                {
                                    _ = this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        myListBoxItem.Focus();
                                        this.uc_gl_btn_background.Visibility = Visibility.Visible;
                                        this.uc_gl_btn_delete.Visibility = Visibility.Visible;

                                    }), null);
                                }
                                this.uc_gl_no_gameadd_show.Visibility = Visibility.Hidden;
                            }
                            catch (Exception ex)
                            {
                                LoggerToFile.WriteAsync("Uc_gamelibrary_IsVisibleChanged errors: " + ex.Message + ".");
                            }
                        }
                    }), null);
                }
                else
                {
                    _ = this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.uc_gl_btn_addgame.Focus();
                    }), null);
                }
            }
        }
        /// <summary>
        /// With true, focus goes to the main list, the title and menu are shown and the custom
        /// background timer is restarted. With false, the main UI is told to hide its title and
        /// menu, and gl_navibar is hidden.
        /// </summary>
        private void GL_main_Do_When_VisibleChanged(bool isVisible)
        {
            if (isVisible)
            {
                #region Do when visible 
                if (this.listView_GL != null && GL_Items != null)
                {
                    // The branches follow GL_Items.Count. With one item or none, index 0 is
                    // selected and focused and both large F2 grids are hidden. With two to four
                    // items, or five or more, the current selection is kept and its container is
                    // focused through two deferrals. The inner deferral runs at Input priority,
                    // after layout.
                    if (GL_Items.Count <= 1)
                    {
                        listView_GL.SelectedIndex = 0;
                        ListViewItem myListViewItem = (ListViewItem)(listView_GL.ItemContainerGenerator.ContainerFromIndex(0));
                        if (myListViewItem != null)
                        {
                            _ = this.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                myListViewItem.Focus();

                                grid_gl_listView_bigF2.Visibility = Visibility.Hidden;
                                grid_gl_listView_bigF2_second_part.Visibility = Visibility.Hidden;
                            }), null);
                        }
                    }
                    else if (GL_Items.Count >= 5)
                    {
                        System.Console.WriteLine($"GL_main_Do_When_VisibleChanged(): {listView_GL.SelectedIndex}..........");
                        if (listView_GL.SelectedIndex != -1)
                        {
                            ListViewItem myListViewItem = (ListViewItem)(listView_GL.ItemContainerGenerator.ContainerFromIndex(listView_GL.SelectedIndex));
                            if (myListViewItem != null)
                            {
                                _ = this.Dispatcher.BeginInvoke(new System.Action(() =>
                                {
                                    _ = this.Dispatcher.BeginInvoke(new System.Action(() =>
                                      {
                                          myListViewItem.Focus();
                                      }), System.Windows.Threading.DispatcherPriority.Input);
                                }), null);
                            }
                        }
                    }
                    else
                    {
                        if (listView_GL.SelectedIndex != -1)
                        {
                            ListViewItem myListViewItem = (ListViewItem)(listView_GL.ItemContainerGenerator.ContainerFromIndex(listView_GL.SelectedIndex));

                            if (myListViewItem != null)
                            {
                                _ = this.Dispatcher.BeginInvoke(new System.Action(() =>
                                {
                                    _ = this.Dispatcher.BeginInvoke(new System.Action(() =>
                                      {
                                          myListViewItem.Focus();
                                      }), System.Windows.Threading.DispatcherPriority.Input);

                                }), null);
                            }
                        }
                    }
                }

                // Returning to the main list restores the main UI's title and menu.
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowTitleAndMainMenu"));
                try
                {
                    if (UniversalBackgroundRadioButton.IsChecked == true)
                    {
                        // The timer is always stopped first. The test below then decides whether
                        // it runs again.
                        dt_bg_dynamic_custom_timer.Stop();

                        // Both tests together mean more than one custom background. With one path
                        // the timer stays stopped; with two or more it is started again from a
                        // stopped state.
                        if (_customBgPaths.Count > 0 && _customBgPaths.Count > 1)
                        {
                            dt_bg_dynamic_custom_timer.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
                #endregion
            }
            else
            {
                #region Do when invisible 
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideTitleAndMainMenu"));
                this.gl_navibar.Visibility = Visibility.Hidden;
                #endregion
            }
        }

        /// <summary>
        /// Runs when the control is loaded. It sets panel heights, selects the starting list item,
        /// builds the item-control list and the add-game list, and starts the UWP scan. It also
        /// connects the pipe client, hooks main-window events, resets the launch flag, and restores
        /// the background mode and button widths.
        /// </summary>
        private void UC_GameLibrary_Loaded(object sender, RoutedEventArgs e)
        {
            InitialControlHeightForHigherResolutionPanel();

            #region Init (1): Init Game Library from input config
            // With one item or fewer, the first index is selected. Otherwise
            // lv_gl_default_focus_index is used, and focus moves only when its container already
            // exists.
            if (GL_Items.Count <= 1 && this.listView_GL != null)
            {
                listView_GL.SelectedIndex = 0;
                ListViewItem myListViewItem = (ListViewItem)(listView_GL.ItemContainerGenerator.ContainerFromIndex(0));
                if (myListViewItem != null)
                {
                    myListViewItem.Focus();
                }

                grid_gl_listView_bigF2.Visibility = Visibility.Hidden;
                grid_gl_listView_bigF2_second_part.Visibility = Visibility.Hidden;
            }
            else
            {
                // The container is looked up before SelectedIndex is set. If no container exists
                // yet for lv_gl_default_focus_index, the index is still selected but focus is not
                // moved.
                ListViewItem myListViewItem = (ListViewItem)(listView_GL.ItemContainerGenerator.ContainerFromIndex(lv_gl_default_focus_index));
                listView_GL.SelectedIndex = lv_gl_default_focus_index;
                if (myListViewItem != null)
                {
                    myListViewItem.Focus();
                }
            }

            InitialSelectedIndexLVItem();

            // The item-control grid is rebuilt only when more than one item exists. With one item
            // or none, glItems and uc_gl_itemcontrols keep their current contents.
            if (GL_Items.Count > 1)
            {
                List<Item> DisplayList = GL_Items.ToList();
                List<Item> glList = GL_Items.ToList();
                try
                {
                    if (GL_Items.Count >= 5)
                    {
                        // With five or more items, Distinct removes duplicates by Item's equality.
                        // The entries whose IdentificationCode is "game library" or "add game" are
                        // then removed.
                        glList = glList.Distinct().ToList();
                        glList.RemoveAll(r => r.IdentificationCode == "game library" || r.IdentificationCode == "add game");
                        glItems = new ObservableCollection<Item>(glList);
                    }
                    else
                    {
                        // With two to four items, the last and first entries are dropped. Removing
                        // the last one first keeps its index valid. For [A, B, C, D] the result is
                        // [B, C]. Any exception here leaves glItems unchanged.
                        DisplayList.RemoveAt(GL_Items.Count - 1);
                        DisplayList.RemoveAt(0);
                        glItems = new ObservableCollection<Item>(DisplayList);
                    }
                }
                catch (Exception exception)
                {
                }

                if (this.uc_gl_itemcontrols.Items != null)
                {
                    try
                    {
                        // Items.Clear throws InvalidOperationException while ItemsSource is set.
                        // The fallback detaches ItemsSource instead, so glItems can be bound
                        // below.
                        this.uc_gl_itemcontrols.Items.Clear();
                    }
                    catch (Exception ex)
                    {
                        LoggerToFile.WriteAsync(ex.Message + ".");
                        this.uc_gl_itemcontrols.ItemsSource = null;
                    }
                }
                this.uc_gl_itemcontrols.DataContext = glItems;
                this.uc_gl_itemcontrols.ItemsSource = glItems;
            }
            #endregion

            #region Init (2): List of addgame icon
            this.listbox_addgame.DataContext = AddGameItems;
            this.listbox_addgame.ItemsSource = AddGameItems;
            #endregion
            #region Try to get UWP installed list
            this.getUWPInstalled_worker.WorkerSupportsCancellation = true;
            // DoWork runs GetInstalledUWPList on a worker thread. Failures set Result to false and
            // are not reported as cancelled.
            this.getUWPInstalled_worker.DoWork += (s, ee) =>
            {
                try
                {
                    GetInstalledUWPList();
                    ee.Result = true;
                    // CancellationPending is read only after GetInstalledUWPList returns. The scan
                    // always runs to completion, and a cancel request only marks the result as
                    // cancelled.
                    if (this.getUWPInstalled_worker.CancellationPending)
                    {
                        ee.Cancel = true;
                    }
                }
                catch (Exception)
                {
                    ee.Result = false;
                    ee.Cancel = false;
                }
            };
            this.getUWPInstalled_worker.RunWorkerCompleted += (s, ee) =>
            {
                bool cancelled = ee.Cancelled;
            };
            try
            {
                this.getUWPInstalled_worker.RunWorkerAsync();
                // CancelAsync is called right after the start, so the flag is already set when
                // DoWork reaches its check. A run that does not throw therefore ends with
                // Cancelled true.
                this.getUWPInstalled_worker.CancelAsync();

            }
            catch (Exception exc)
            {
            }
            #endregion

            #region Pipe client connection and working
            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            #endregion

            #region Register PELRAVEL hook GameLib notification
            // 註冊 MainWindows State Update事件 & ATK HotKey Window Visible State Change事件
            Window mw = Application.Current.MainWindow;
            // No main-window handlers are registered when Application.Current has no main window
            // yet.
            if (mw != null)
            {
                mw.StateChanged += new EventHandler(MainWindows_StateChanged);
                mw.IsVisibleChanged += new DependencyPropertyChangedEventHandler(MainWindows_IsVisibleChanged);
            }

            //先將 GameLaunch 設定為0 : 沒有啟動game
            NativeNamedPipeClient.RegistryRoot root = NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE;
            NativeNamedPipeClient.WriteRegistry(root, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "GameLaunch", "0");
            #endregion

            #region Read last background sort mode
            try
            {
                // The stored background mode is requested from the component loader as UTF-8 text.
                // "0" and any unknown reply select the individual background, and "1" selects the
                // universal one. Exceptions leave both radio buttons as they were.
                byte[] resultBuffer = DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("GetGLIndividualBGSetting"));
                string bGStatus = Encoding.UTF8.GetString(resultBuffer);
                LoggerToFile.WriteAsync($"Sync the sort mode: {bGStatus}");
                if (bGStatus == "0")
                {
                    IndividualBackgroundRadioButton.IsChecked = true;
                }
                else if (bGStatus == "1")
                {
                    // A universal background requires games. With an empty library the timer is
                    // stopped, the individual mode is chosen, and "SetGLIndividualBGSetting :0" is
                    // sent back, so the stored setting matches what is shown.
                    if (uc_gl_itemcontrols.Items.Count == 0)
                    {
                        dt_bg_dynamic_custom_timer.Stop();
                        IndividualBackgroundRadioButton.IsChecked = true;
                        _ = DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));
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
            }
            catch
            {
            }
            #endregion

            #region Reset CustomBG picture status
            try
            {
                // Errors from AssignCustomBGPicture are ignored so the rest of the loading still
                // runs.
                AssignCustomBGPicture();
            }
            catch
            {
            }

            #endregion

            #region Button width adjustment
            double deleteBtnWidth = 0;
            try
            {
                foreach (var button in this.GLButtonList)
                {
                    // Measuring with infinite space gives each button its natural size. Arranging
                    // it at that size makes ActualWidth hold that natural width.
                    button.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    button.Arrange(new Rect(0, 0, button.DesiredSize.Width, button.DesiredSize.Height));
                    var width = button.ActualWidth;
                    button.UpdateLayout();
                    // Buttons narrower than 220 are widened to 220. Wider buttons keep whatever
                    // Width they already have.
                    if (width < 220)
                    {
                        button.Width = 220;
                    }

                    if (button.Name == "uc_gl_btn_delete")
                    {
                        deleteBtnWidth = button.Width;
                    }

                    // uc_gl_btn_delete_gl copies the width recorded for uc_gl_btn_delete, so the
                    // order of GLButtonList matters. If delete_gl came first, it would receive the
                    // initial value of 0.
                    if (button.Name == "uc_gl_btn_delete_gl")
                    {
                        button.Width = deleteBtnWidth;
                    }
                }
            }
            catch
            {
            }


            #endregion
        }

        /// <summary>
        /// 如果沒有掃描過 Game Library，則先執行掃描動作
        /// </summary>
        private void LoadingNecessaryData()
        {
            // Reads the ScanAll registry value under the GameLibrary key, with "-1" as the default
            // when it is absent. It then loads the game library and binds listView_GL.
            try
            {
                bLaunchReloadGamesTimer = false;
                var scanAllResult = API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "ScanAll", "-1");
                // "-1" or "0" means the scan has not finished. bLaunchReloadGamesTimer is set, and
                // this thread polls until ScanAll reads "1" or the retry limit is reached.
                if (((string)scanAllResult) == "-1" || ((string)scanAllResult) == "0")
                {
                    bLaunchReloadGamesTimer = true;
                    try
                    {
                        // FindResource throws when the key is missing, and that case is logged
                        // here.
                        this.FindResource("String_uc_gl_btn_scanning");
                    }
                    catch (Exception ex)
                    {
                        LoggerToFile.WriteAsync("Show scan message failed: " + ex.Message + ".");
                    }
                    int count = 0;
                    while (true)
                    {
                        // From here on, an absent value reads as "0", so only an explicit "1" ends
                        // the wait early.
                        scanAllResult = API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "ScanAll", "0");
                        if (((string)scanAllResult) == "1")
                        {
                            break;
                        }

                        // count goes from 0 to 8 with one second of sleep between reads. That
                        // allows nine registry reads and about eight seconds of blocking on the
                        // calling thread before it gives up.
                        if (count >= 8)
                            break;

                        count++;
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                LoggerToFile.WriteAsync("bLaunchReloadGamesTimer failed: " + ex.Message + ".");
            }

            #region Init (2): Init Game Library from GameLibrary json
            try
            {
                // A failure in InitialMainGameLibrary is logged, and binding continues with
                // whatever GL_Items already holds.
                InitialMainGameLibrary();
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("Doing list sort failed: " + ex.Message + ".");
            }


            // listView_GL displays the list returned by ManipulateMainGameLibraryItemsToLoop
            // rather than GL_Items itself. Its indexes therefore refer to Manipulate_GL_Items.
            Manipulate_GL_Items = ManipulateMainGameLibraryItemsToLoop(GL_Items);
            this.listView_GL.DataContext = Manipulate_GL_Items;
            if (this.listView_GL.Items != null)
            {
                try
                {
                    // This uses the same fallback as the item-control list: if Clear throws
                    // because ItemsSource is in use, the source is detached before rebinding.
                    this.listView_GL.Items.Clear();
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync("Clear listView_GL failed: " + ex.Message + ".");
                    this.listView_GL.ItemsSource = null;
                }
            }
            this.listView_GL.ItemsSource = Manipulate_GL_Items;
            #endregion
        }
    }
}
