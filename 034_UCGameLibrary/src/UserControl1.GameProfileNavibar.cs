/*
 * Handlers for the game profile page and the game library page of the user control. The media
 * gallery delete runs in two steps. The delete button puts the listbox into checkbox mode, and the
 * apply handler later reads those checkboxes, removes the checked entries from MediaCollectList,
 * rebinds the listbox and deletes their files from disk. Back handlers hide the profile and
 * restore either the main grid or the library, depending on bFormPage, and update the DataCenter
 * active flags. Select handlers activate whichever control has keyboard focus, and on the macro
 * page they run a two-press picker that writes the chosen macro name into the matching GL_Items
 * entry. The library key handler routes arrow, Return, Page Up/Down and Escape keys while its
 * overlay grids are closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UC_GameLibrary
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Apply step of the media gallery delete. It reads each row's templated checkbox, removes
        /// the checked entries from a snapshot of MediaCollectList, rebinds the listbox to the
        /// result and finally deletes the removed entries' files. Example: three rows with only the
        /// second checked gives listIntTemp [1] and strtemplist holding entry 1's path, and the
        /// rebound list keeps entries 0 and 2.
        /// </summary>
        private void Uc_gp_delete_apply_Click(object sender, RoutedEventArgs e)
        {
            //generate a temporary MediaCollectList to copy
            List<MediaCollectCapture> TempMediaCollectList = new List<MediaCollectCapture>();
            // Positions of the checked rows in the listbox, compared later with each entry's
            // MediaIndex to decide what to remove.
            List<int> listIntTemp = new List<int>();
            // strtemplist is a field that is replaced on every apply; it collects the file paths
            // that are deleted from disk after the list is rebound.
            strtemplist = new List<string>();
            int i = 0;
            // Renumbers MediaIndex to each entry's current position so it lines up with the row
            // counter j below; without this, indexes left from an earlier delete would point at
            // the wrong entries.
            foreach (MediaCollectCapture item in this.MediaCollectList)
            {
                item.MediaIndex = i;
                i++;
            }

            // Works on a copy so the listbox can stay bound to the original list until the rebind
            // further down.
            TempMediaCollectList = MediaCollectList.ToList();
            int j = 0;
            // Row j is taken to be TempMediaCollectList[j], so this relies on the listbox showing
            // MediaCollectList in the same order.
            foreach (var item in uc_gp_mediaGallery_listbox.Items)
            {
                // The checkbox and image live inside the item's data template, so the template is
                // resolved through the selector and its named parts are looked up within the row's
                // ContentPresenter.
                ListBoxItem lbi = (ListBoxItem)uc_gp_mediaGallery_listbox.ItemContainerGenerator.ContainerFromItem(item);
                var matched = FindVisualChild<ContentPresenter>(lbi);
                var dt = lbi.ContentTemplateSelector.SelectTemplate(lbi.Content, matched);
                var chkb = (CheckBox)dt.FindName("uc_gp_mediagallery_chkb", matched);
                var img = (Image)dt.FindName("uc_gp_mediaGallery_img", matched);
                // Every row's checkbox is hidden here, so selection mode ends even when nothing
                // turns out to be checked.
                if (chkb.IsVisible) { chkb.Visibility = Visibility.Hidden; }
                if (chkb.IsChecked == true)
                {
                    listIntTemp.Add(j);
                    strtemplist.Add(TempMediaCollectList[j].FilePath);
                }
                j++;
            }

            //if no selected
            if (listIntTemp.Count == 0) { this.uc_gp_delete_cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); return; }

            //if found selected
            TempMediaCollectList.RemoveAll(r => listIntTemp.Any(a => a == r.MediaIndex));

            // ItemsSource and DataContext are detached before Items.Clear, because
            // ItemsControl.Items.Clear throws InvalidOperationException while ItemsSource is set;
            // any exception from the clear is only printed to the console.
            if (uc_gp_mediaGallery_listbox != null)
            {
                this.uc_gp_mediaGallery_listbox.ItemsSource = null;
                uc_gp_mediaGallery_listbox.DataContext = null;
                try
                {
                    this.uc_gp_mediaGallery_listbox.Items.Clear();
                }
                catch (Exception a)
                {
                    Console.WriteLine(a.Message);
                }
                // Emptying the old list does not touch the snapshot, which is a separate list
                // built by ToList.
                MediaCollectList.Clear();
            }

            //update MediaCollectList
            MediaCollectList = TempMediaCollectList.ToList();
            // The listbox is rebound to a fresh copy of the snapshot, so clearing the snapshot
            // right after does not empty what is shown.
            uc_gp_mediaGallery_listbox.DataContext = this.MediaCollectList;
            uc_gp_mediaGallery_listbox.ItemsSource = MediaCollectList;

            try
            {
                TempMediaCollectList.Clear();
            }
            catch (Exception ee)
            {
                TempMediaCollectList = null;
                Console.WriteLine(ee.Message);
            }
            // Refresh regenerates the view over the new source before the confirmation grid is
            // hidden.
            uc_gp_mediaGallery_listbox.Items.Refresh();
            // Closes the delete confirmation grid now that the list has been updated.
            uc_gp_grid_delete.Visibility = Visibility.Hidden;

            //clean temp file
            foreach (var item in strtemplist)
            {
                // Files are removed only after no list entry refers to them any more, and paths
                // that no longer exist are skipped. Exceptions from File.Delete, such as a file in
                // use, are not caught here and leave the handler.
                if (File.Exists(item))
                {
                    File.Delete(item);
                }
            }
        }
        /// <summary>
        /// A mouse press here is forwarded as a click on the location button; raising ClickEvent
        /// directly runs that button's Click handlers without it being pressed or focused.
        /// </summary>
        private void Uc_gp_gameinfo_ogl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.uc_gp_gameinfo_btn_location.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        private void Uc_gp_gameinfo_ogl_PreviewTouchDown(object sender, TouchEventArgs e)
        {
        }
        /// <summary>
        /// Back from game info hides the profile and clears its active flag, then shows the page
        /// the profile was opened from. A bFormPage of 0 shows the main grid and runs its
        /// visibility routine, 1 shows the library and sets its flag, and any other value leaves
        /// neither page shown.
        /// </summary>
        private void Uc_gp_gameinfo_back_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            uc_gameprofile.Visibility = Visibility.Hidden;
            DataCenter.bUC_gameprofileactive = false;
            if (bFormPage == 0)
            {
                this.gl_main.Visibility = Visibility.Visible;
                this.GL_main_Do_When_VisibleChanged(true);
            }
            else if (bFormPage == 1)
            {
                this.uc_gamelibrary.Visibility = Visibility.Visible;
                DataCenter.bUC_gamelibraryactive = true;
            }
        }
        private void Uc_gp_gameinfo_back_PreviewTouchDown(object sender, TouchEventArgs e)
        {
        }
        /// <summary>
        /// Select on the game info page acts on the first focused control in the listed order, and
        /// nothing happens if none of the six has focus. Radio buttons are checked before their
        /// ClickEvent is raised, so their Click handlers already see the new state.
        /// </summary>
        private void Uc_gp_gameinfo_selet_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

            if (uc_gp_gi_gamecover_default_radiobtn.IsFocused)
            {
                uc_gp_gi_gamecover_default_radiobtn.IsChecked = true;
                this.uc_gp_gi_gamecover_default_radiobtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (uc_gp_gi_gamecover_custom_radiobtn.IsFocused)
            {
                uc_gp_gi_gamecover_custom_radiobtn.IsChecked = true;
                this.uc_gp_gi_gamecover_custom_radiobtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (uc_gp_gi_bgsetting_default_radiobtn.IsFocused)
            {
                uc_gp_gi_bgsetting_default_radiobtn.IsChecked = true;
                this.uc_gp_gi_bgsetting_default_radiobtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (uc_gp_gi_bgsetting_custom_radiobtn.IsFocused)
            {
                uc_gp_gi_bgsetting_custom_radiobtn.IsChecked = true;
                this.uc_gp_gi_bgsetting_custom_radiobtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (uc_gp_gi_gamecover_custom_btn_openfolder.IsFocused)
            {
                this.uc_gp_gi_gamecover_custom_btn_openfolder.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (uc_gp_gi_bgsetting_custom_btn_openfolder.IsFocused)
            {
                this.uc_gp_gi_bgsetting_custom_btn_openfolder.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        private void Uc_gp_gameinfo_select_PreviewTouchDown(object sender, TouchEventArgs e)
        {
        }
        /// <summary>
        /// Back from the macro page does the same as back from game info: hides the profile, clears
        /// its flag and restores the page chosen by bFormPage.
        /// </summary>
        private void Uc_gp_marco_back_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            uc_gameprofile.Visibility = Visibility.Hidden;
            DataCenter.bUC_gameprofileactive = false;
            if (bFormPage == 0)
            {
                this.gl_main.Visibility = Visibility.Visible;
                this.GL_main_Do_When_VisibleChanged(true);
            }
            else if (bFormPage == 1)
            {
                this.uc_gamelibrary.Visibility = Visibility.Visible;
                DataCenter.bUC_gamelibraryactive = true;
            }
        }
        /// <summary>
        /// Touch variant of the macro page back handler, with the same page choice by bFormPage.
        /// </summary>
        private void Uc_gp_marco_back_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            uc_gameprofile.Visibility = Visibility.Hidden;
            DataCenter.bUC_gameprofileactive = false;
            if (bFormPage == 0)
            {
                this.gl_main.Visibility = Visibility.Visible;
                this.GL_main_Do_When_VisibleChanged(true);
            }
            else if (bFormPage == 1)
            {
                this.uc_gamelibrary.Visibility = Visibility.Visible;
                DataCenter.bUC_gamelibraryactive = true;
            }
        }
        /// <summary>
        /// Select on the macro page is a two-press picker per slot. The first press on a focused
        /// checkbox checks it, marking its list as open, and moves focus into the list. A later
        /// press while focus is elsewhere and the checkbox is still checked copies the selected
        /// macro name to the checkbox and the game's entry, then unchecks it. The IsFocused
        /// branches must come before the IsChecked ones so that the first press opens the list and
        /// does not apply.
        /// </summary>
        private void Uc_gp_marco_selet_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

            // A focused game pad mode button is clicked, which sends the switch command to the
            // main UI.
            if (uc_gp_btn_gamePadMode.IsFocused)
            {
                this.uc_gp_btn_gamePadMode.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (checkBoxm1.IsFocused)
            {
                checkBoxm1.IsChecked = true;
                itemcontrol_m1.Focus();
                if (itemcontrol_m1 != null)
                {
                    // With no selection the last macro is preselected; for example, four items
                    // give SelectedIndex 3.
                    if (itemcontrol_m1.SelectedIndex == -1)
                    {
                        if (itemcontrol_m1.Items.Count > 0)
                        {
                            itemcontrol_m1.SelectedIndex = itemcontrol_m1.Items.Count - 1;
                        }
                        else if (itemcontrol_m1.Items.Count == 0)
                        {
                            // An empty list returns before Items is indexed, so only focus and the
                            // check mark change.
                            itemcontrol_m1.SelectedIndex = 0;
                            return;
                        }
                    }
                    // ScrollIntoView followed by UpdateLayout makes the selected row's container
                    // exist under virtualization, so ContainerFromItem on the next line has a row
                    // to focus.
                    itemcontrol_m1.SelectedItem = itemcontrol_m1.Items[itemcontrol_m1.SelectedIndex];
                    itemcontrol_m1.ScrollIntoView(itemcontrol_m1.SelectedItem);
                    itemcontrol_m1.UpdateLayout();
                    ((ListBoxItem)itemcontrol_m1.ItemContainerGenerator.ContainerFromItem(itemcontrol_m1.SelectedItem)).Focus();
                }
            }
            else if (checkBoxm2.IsFocused)
            {
                checkBoxm2.IsChecked = true;
                itemcontrol_m2.Focus();
                if (itemcontrol_m2 != null)
                {
                    // Same preselection as the first slot: no selection picks the last macro, and
                    // an empty list returns before indexing.
                    if (itemcontrol_m2.SelectedIndex == -1)
                    {
                        if (itemcontrol_m2.Items.Count > 0)
                        {
                            itemcontrol_m2.SelectedIndex = itemcontrol_m2.Items.Count - 1;
                        }
                        else if (itemcontrol_m2.Items.Count == 0)
                        {
                            itemcontrol_m2.SelectedIndex = 0;
                            return;
                        }
                    }
                    // The second slot repeats the scroll and layout steps so its selected row can
                    // take focus.
                    itemcontrol_m2.SelectedItem = itemcontrol_m2.Items[itemcontrol_m2.SelectedIndex];
                    itemcontrol_m2.ScrollIntoView(itemcontrol_m2.SelectedItem);
                    itemcontrol_m2.UpdateLayout();
                    ((ListBoxItem)itemcontrol_m2.ItemContainerGenerator.ContainerFromItem(itemcontrol_m2.SelectedItem)).Focus();
                }
            }
            else if (checkBoxm1.IsChecked == true)
            {
                // Finds the item at SelectedIndex by counting; an index of -1 matches nothing, so
                // the checkbox stays checked and nothing is written.
                int i = 0;
                foreach (MarcoItem marcoItem in itemcontrol_m1.Items)
                {
                    if (i == itemcontrol_m1.SelectedIndex)
                    {
                        checkBoxm1.Content = marcoItem.MarcoName;
                        try
                        {
                            // The game is matched by Id against the profile's name text, ignoring
                            // case, and only the first match is updated; with no match the
                            // checkbox still shows the new name.
                            foreach (var item in GL_Items)
                            {
                                if (item.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                                {
                                    item.Macro1 = marcoItem.MarcoName;
                                    break;
                                }
                            }
                        }
                        catch (Exception a)
                        {
                            // A failure is only logged, and the checkbox is still unchecked and
                            // refocused after it.
                            LoggerToFile.WriteAsync("From listView_GL to set macro1 failed: " + a.Message + ".");
                        }
                        // Unchecking closes the picker, so the next press goes back through the
                        // IsFocused branches.
                        checkBoxm1.IsChecked = false;
                        checkBoxm1.Focus();
                        break;
                    }
                    i++;
                }
            }
            else if (checkBoxm2.IsChecked == true)
            {
                // Same lookup for the second slot, writing Macro2 on the first game whose Id
                // matches the name text.
                int i = 0;
                foreach (MarcoItem marcoItem in itemcontrol_m2.Items)
                {
                    if (i == itemcontrol_m2.SelectedIndex)
                    {
                        checkBoxm2.Content = marcoItem.MarcoName;
                        try
                        {
                            foreach (var item in GL_Items)
                            {
                                if (item.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                                {
                                    item.Macro2 = marcoItem.MarcoName;
                                    break;
                                }
                            }
                        }
                        catch (Exception a)
                        {
                            LoggerToFile.WriteAsync("From listView_GL to set macro2 failed: " + a.Message + ".");
                        }
                        // Closing the second slot's picker and refocusing its checkbox returns it
                        // to the first-press state.
                        checkBoxm2.IsChecked = false;
                        checkBoxm2.Focus();
                        break;
                    }
                    i++;
                }
            }
        }
        /// <summary>
        /// Touch counterpart of the macro select handler, with identical branch order and effects.
        /// </summary>
        private void Uc_gp_marco_select_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (uc_gp_btn_gamePadMode.IsFocused)
            {
                this.uc_gp_btn_gamePadMode.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (checkBoxm1.IsFocused)
            {
                checkBoxm1.IsChecked = true;
                itemcontrol_m1.Focus();
                if (itemcontrol_m1 != null)
                {
                    if (itemcontrol_m1.SelectedIndex == -1)
                    {
                        if (itemcontrol_m1.Items.Count > 0)
                        {
                            itemcontrol_m1.SelectedIndex = itemcontrol_m1.Items.Count - 1;
                        }
                        else if (itemcontrol_m1.Items.Count == 0)
                        {
                            itemcontrol_m1.SelectedIndex = 0;
                            return;
                        }
                    }
                    itemcontrol_m1.SelectedItem = itemcontrol_m1.Items[itemcontrol_m1.SelectedIndex];
                    itemcontrol_m1.ScrollIntoView(itemcontrol_m1.SelectedItem);
                    itemcontrol_m1.UpdateLayout();
                    ((ListBoxItem)itemcontrol_m1.ItemContainerGenerator.ContainerFromItem(itemcontrol_m1.SelectedItem)).Focus();
                }
            }
            else if (checkBoxm2.IsFocused)
            {
                checkBoxm2.IsChecked = true;
                itemcontrol_m2.Focus();
                if (itemcontrol_m2 != null)
                {
                    if (itemcontrol_m2.SelectedIndex == -1)
                    {
                        if (itemcontrol_m2.Items.Count > 0)
                        {
                            itemcontrol_m2.SelectedIndex = itemcontrol_m2.Items.Count - 1;
                        }
                        else if (itemcontrol_m2.Items.Count == 0)
                        {
                            itemcontrol_m2.SelectedIndex = 0;
                            return;
                        }
                    }
                    itemcontrol_m2.SelectedItem = itemcontrol_m2.Items[itemcontrol_m2.SelectedIndex];
                    itemcontrol_m2.ScrollIntoView(itemcontrol_m2.SelectedItem);
                    itemcontrol_m2.UpdateLayout();
                    ((ListBoxItem)itemcontrol_m2.ItemContainerGenerator.ContainerFromItem(itemcontrol_m2.SelectedItem)).Focus();
                }
            }
            else if (checkBoxm1.IsChecked == true)
            {
                int i = 0;
                foreach (MarcoItem marcoItem in itemcontrol_m1.Items)
                {
                    if (i == itemcontrol_m1.SelectedIndex)
                    {
                        checkBoxm1.Content = marcoItem.MarcoName;
                        try
                        {
                            foreach (var item in GL_Items)
                            {
                                if (item.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                                {
                                    item.Macro1 = marcoItem.MarcoName;
                                    break;
                                }
                            }
                        }
                        catch (Exception a)
                        {
                            LoggerToFile.WriteAsync("From listView_GL to set macro1 failed: " + a.Message + ".");
                        }
                        checkBoxm1.IsChecked = false;
                        checkBoxm1.Focus();
                        break;
                    }
                    i++;
                }
            }
            else if (checkBoxm2.IsChecked == true)
            {
                int i = 0;
                foreach (MarcoItem marcoItem in itemcontrol_m2.Items)
                {
                    if (i == itemcontrol_m2.SelectedIndex)
                    {
                        checkBoxm2.Content = marcoItem.MarcoName;
                        try
                        {
                            foreach (var item in GL_Items)
                            {
                                if (item.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                                {
                                    item.Macro2 = marcoItem.MarcoName;
                                    break;
                                }
                            }
                        }
                        catch (Exception a)
                        {
                            LoggerToFile.WriteAsync("From listView_GL to set macro2 failed: " + a.Message + ".");
                        }
                        checkBoxm2.IsChecked = false;
                        checkBoxm2.Focus();
                        break;
                    }
                    i++;
                }
            }
        }
        private void Uc_gp_mgallery_ofl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Uc_gp_mgallery_ofl_PreviewTouchDown(object sender, TouchEventArgs e)
        {
        }
        private void Uc_gp_mgallery_back_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void Uc_gp_mgallery_back_PreviewTouchDown(object sender, TouchEventArgs e)
        {
        }
        private void Uc_gp_mgallery_selet_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void Uc_gp_mgallery_select_PreviewTouchDown(object sender, TouchEventArgs e)
        {
        }
        /// <summary>
        /// Sends the command as UTF-8 bytes to the main UI through SharedData.API and logs the
        /// decoded reply; Encoding.GetString throws ArgumentNullException if the reply is null.
        /// </summary>
        private void Uc_gp_btn_gamePadMode_Click(object sender, RoutedEventArgs e)
        {
            byte[] byteReceived = SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("SwitchToControlModeMacroPage"));
            LoggerToFile.WriteAsync("SwitchToControlModeMacroPage command returns: " + Encoding.UTF8.GetString(byteReceived));
        }
        /// <summary>
        /// Enters media gallery delete mode: relabels the navigation hint, shows each row's
        /// checkbox, focuses the selected row and opens the delete popup. This must run before the
        /// apply handler, which reads these checkboxes and hides them again.
        /// </summary>
        private void Uc_gp_mediaGallery_btn_delete_Click(object sender, RoutedEventArgs e)
        {

            // Without rows there is nothing to select, so delete mode is not entered.
            if (uc_gp_mediaGallery_listbox == null || uc_gp_mediaGallery_listbox.Items.Count == 0) { return; }

            if (uc_gp_mediaGallery_listbox != null)
            {
                this.uc_gp_mgallery_navi_ogl.Content = (string)TryFindResource("String_uc_gp_gi_ic_delete");
            }
            //show checkbox
            int j = 0;
            foreach (var item in uc_gp_mediaGallery_listbox.Items)
            {
                // Each row's container is fetched by its position j so the template lookup below
                // finds that row's checkbox.
                ListBoxItem lbi = (ListBoxItem)uc_gp_mediaGallery_listbox.ItemContainerGenerator.ContainerFromItem(uc_gp_mediaGallery_listbox.Items[j]);
                var matched = FindVisualChild<ContentPresenter>(lbi);
                var dt = lbi.ContentTemplateSelector.SelectTemplate(lbi.Content, matched);

                var chkb = (CheckBox)dt.FindName("uc_gp_mediagallery_chkb", matched);
                if (chkb.IsVisible == false) { chkb.Visibility = Visibility.Visible; }
                // Only the row at SelectedIndex takes focus; with no selection (-1) no row is
                // focused.
                if (j == this.uc_gp_mediaGallery_listbox.SelectedIndex)
                {
                    lbi.Focus();
                }
                j++;
            }

            this.uc_gp_mediaGallery_btn_delete_popup.Visibility = Visibility.Visible;
        }
        private void Uc_gp_mgallery_select_navi_back_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void Uc_gp_mgallery_select_navi_back_PreviewTouchDown(object sender, TouchEventArgs e)
        {
        }
        private void Uc_gp_mgallery_ofl_navi_back_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void Uc_gp_mgallery_ofl_navi_back_PreviewTouchDown(object sender, TouchEventArgs e)
        {
        }
        /// <summary>
        /// Key handler for the library button row. While the sort, add game or delete grid is
        /// shown, every key is swallowed. Delete mode, marked by uc_gl_btn_delete_gl being visible,
        /// changes what Return, Page Up, Escape and Page Down do.
        /// </summary>
        private void uc_gl_btns_collection(object sender, KeyEventArgs e)
        {
            //block message while opening pages
            if (this.uc_gl_grid_sortby.Visibility == Visibility.Visible)
            {
                return;
            }
            else if (this.uc_gl_grid_addgame.Visibility == Visibility.Visible)
            {
                return;
            }
            else if (this.uc_gl_grid_delete.Visibility == Visibility.Visible)
            {
                return;
            }
            else if (e.Key == Key.Up)
            {
                // Up moves focus from the button grid using WPF directional navigation.
                uc_gl_grid_btns_collections.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
            }
            else if (e.Key == Key.Down)
            {
                // Down moves focus out of the button row and then into the game list, selecting
                // the first game if none is selected.
                uc_gl_grid_btns_collections.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                if (this.uc_gl_itemcontrols != null && this.uc_gl_itemcontrols.Items.Count > 0)
                {
                    if (this.uc_gl_itemcontrols.SelectedIndex == -1)
                    {
                        this.uc_gl_itemcontrols.SelectedIndex = 0;

                    }
                    try
                    {
                        ListBoxItem lbi = uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromIndex(this.uc_gl_itemcontrols.SelectedIndex) as ListBoxItem;
                        if (lbi != null)
                        {
                            // Focus is deferred through Dispatcher.BeginInvoke so it runs after
                            // the current key event and the MoveFocus above have finished.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                lbi.Focus();
                            }));

                        }
                    }
                    catch (Exception a)
                    {
                        LoggerToFile.WriteAsync(a.Message + ".");
                    }
                }
            }
            else if (e.Key == Key.Return)
            {
                // Return clicks the focused library button, but only outside delete mode; Find
                // returns the first focused button in GLButtonList.
                if (this.uc_gl_btn_delete_gl.IsVisible == false)
                {
                    if (GLButtonList.Any(x => x.IsFocused))
                    {
                        GLButtonList.Find(x => x.IsFocused).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                }
            }
            else if (e.Key == Key.Prior)
            {
                // Page Up is ignored in delete mode and with an empty library. Otherwise it opens
                // sorting by calling the sort handler directly with null arguments.
                if (this.uc_gl_btn_delete_gl.IsVisible == true)
                {
                    return;
                }
                if (this.uc_gl_itemcontrols != null && this.uc_gl_itemcontrols.Items.Count > 0)
                {
                    this.Uc_gl_btn_sortby_Click(null, null);
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape in delete mode acts only while the delete_gl button has focus. It hides
                // and unchecks every row checkbox, restores the toolbar buttons, focuses the
                // delete button, asks the main UI to show its header, hides the delete navibar and
                // calls HiddenIcBtn(false).
                if (this.uc_gl_btn_delete_gl.IsVisible == true)
                {
                    if (uc_gl_btn_delete_gl.IsFocused == true)
                    {
                        int i = 0;
                        foreach (var item in uc_gl_itemcontrols.Items)
                        {
                            ListBoxItem lbi = (ListBoxItem)uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[i]);
                            var matched = FindVisualChild<ContentPresenter>(lbi);
                            var dt = lbi.ContentTemplateSelector.SelectTemplate(lbi.Content, matched);
                            var chkb = (CheckBox)dt.FindName("uc_gl_chkbox", matched);
                            if (chkb.IsVisible == true) { chkb.Visibility = Visibility.Hidden; }
                            if (chkb.IsChecked == true)
                            {
                                chkb.IsChecked = false;
                            }
                            i++;
                        }

                        //showup item
                        this.uc_gl_btn_background.Visibility = Visibility.Visible;
                        this.uc_gl_btn_delete.Visibility = Visibility.Visible;
                        this.uc_gl_btn_addgame.Visibility = Visibility.Visible;
                        this.uc_gl_btn_scan.Visibility = Visibility.Visible;
                        this.uc_gl_btn_delete.Focus();

                        this.uc_gl_btn_delete_gl.Visibility = Visibility.Collapsed;
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                        uc_gl_popup_delete_navibar.Visibility = Visibility.Hidden;
                        HiddenIcBtn(false);
                    }
                }
                else
                {
                    // Outside delete mode, Escape leaves the library for the main grid and clears
                    // the library's active flag.
                    this.uc_gamelibrary.Visibility = Visibility.Hidden;
                    this.gl_main.Visibility = Visibility.Visible;
                    this.GL_main_Do_When_VisibleChanged(true);
                    DataCenter.bUC_gamelibraryactive = false;
                }
            }
            else if (e.Key == Key.Next)
            {
                // Page Down in delete mode, with delete_gl focused, opens the delete confirmation
                // only when at least one row is checked; the scan stops at the first checked row.
                if (this.uc_gl_btn_delete_gl.IsVisible == true)
                {
                    if (uc_gl_btn_delete_gl.IsFocused == true)
                    {
                        bool BTestSelectFound = false;
                        int i = 0;
                        foreach (var item in uc_gl_itemcontrols.Items)
                        {
                            ListBoxItem lbi = (ListBoxItem)uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[i]);
                            var matched = FindVisualChild<ContentPresenter>(lbi);
                            var dt = lbi.ContentTemplateSelector.SelectTemplate(lbi.Content, matched);
                            var chkb = (CheckBox)dt.FindName("uc_gl_chkbox", matched);
                            if (chkb.IsChecked == true)
                            {
                                BTestSelectFound = true;
                                break;
                            }
                            i++;
                        }
                        // With no row checked the confirmation grid stays closed.
                        if (BTestSelectFound == false) { return; }
                        //delete popup
                        this.uc_gl_grid_delete.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (this.uc_gl_itemcontrols != null)
                    {
                        var itemcount = this.uc_gl_itemcontrols.Items.Count;
                    }

                }
            }
        }
    }
}
