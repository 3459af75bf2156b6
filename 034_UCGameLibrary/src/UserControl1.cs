/*
 * Keeps the game library list, its add-game and delete popups, and the media gallery of this
 * control in sync with keyboard focus. ReOrderGameLibraryList rebuilds the bound list with a
 * headline entry first and an "add game" entry last, binds it, and then restores selection and
 * focus once the dispatcher is idle. ListView_GL_SelectionChanged passes the chosen item to
 * UpdateBackground, which cross-fades between two content hosts using two storyboards and the
 * shared _isUsingBgNew flag. The remaining handlers map keys for gamepad-style navigation: Tab
 * cycles the popup buttons, Escape closes or cancels, PageUp/PageDown (Key.Prior/Key.Next) click
 * the focused button, and Enter toggles checkboxes or opens previews. The focus-within handlers
 * show or hide the navigation bar and change its labels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace UC_GameLibrary
{
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Rebuilds GL_Items as the headline entry, then the games in the order given, then the
        /// add-game entry. For example, three games produce five entries. The two extra entries
        /// carry IdentificationCode "game library" and "add game", and ListView_GL_SelectionChanged
        /// and UpdateBackground test for exactly those strings. Any exception in the outer block is
        /// logged as its message only, and the list may be left partly rebuilt.
        /// </summary>
        private void ReOrderGameLibraryList(List<Item> order)
        {
            List<Item> GLitems = new List<Item>();
            try
            {
                // The copy is taken before GL_Items is cleared, so the loop below still has the
                // games even if order is the same list as GL_Items. A null order throws here, and
                // the outer catch logs it.
                GLitems = order.ToList();

                try
                {
                    // Detaching ItemsSource before the rebuild means the list view is not tracking
                    // the collection while it is emptied and refilled. A failure here is only
                    // logged, and the rebuild continues.
                    GL_Items.Clear();
                    listView_GL.ItemsSource = null;
                }
                catch (Exception ex)
                {

                    LoggerToFile.WriteAsync("Set GL itemsource null failed: " + ex.Message + ".");
                }

                // FindResource throws if the string resource is missing. In that case the outer
                // catch logs it, and GL_Items stays cleared with no ItemsSource.
                string gl_headline = this.FindResource("String_main_gl_headline") as string;
                // Headline entry, shown first. ImageType "0" selects the icon rules in
                // UpdateBackground, and IdentificationCode "game library" makes that method use
                // Default_BgImageSource. CreateDate is formatted with the en-US culture, so it
                // does not depend on the machine's culture.
                Item gl_objfirst = new Item()
                {
                    Id = gl_headline.ToUpper(),
                    FileExePath = string.Empty,
                    ImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/ic_ico_gamelibrary.png")),
                    BgImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")),
                    Default_ImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/ic_ico_gamelibrary.png")),
                    Default_BgImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")),
                    CreateDate = DateTime.Now.ToString(new CultureInfo("en-US")),
                    LastExecuteDate = string.Empty,
                    Publisher = "default",
                    // Default is Gameicon:0 / Screenshotvideoimage:1
                    ImageType = "0",
                    IdentificationCode = "game library"
                };

                GL_Items.Add(gl_objfirst);
                foreach (Item item in GLitems)
                {
                    GL_Items.Add(item);
                }

                string gl_addgamebtn_headline = this.FindResource("String_main_gl_AddGame_headline") as string;
                // Trailing entry that opens the add-game flow. Apart from its resources, Id and
                // IdentificationCode, it is built like the headline entry.
                Item gl_objlast = new Item()
                {
                    Id = gl_addgamebtn_headline.ToUpper(),
                    FileExePath = string.Empty,
                    ImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/ic_ico_addgame.png")),
                    BgImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")),
                    Default_ImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/ic_ico_addgame.png")),
                    Default_BgImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")),
                    CreateDate = DateTime.Now.ToString(new CultureInfo("en-US")),
                    LastExecuteDate = string.Empty,
                    Publisher = "default",
                    // Default is Gameicon:0 / Screenshotvideoimage:1
                    ImageType = "0",
                    IdentificationCode = "add game"
                };
                GL_Items.Add(gl_objlast);

                // The list view is bound to Manipulate_GL_Items and not to GL_Items. The selection
                // handler indexes Manipulate_GL_Items by SelectedIndex, so selection indices refer
                // to that list.
                Manipulate_GL_Items = ManipulateMainGameLibraryItemsToLoop(GL_Items);
                listView_GL.ItemsSource = Manipulate_GL_Items;

                if (GL_Items.Count <= 1 && listView_GL != null)
                {
                    listView_GL.SelectedIndex = 0;
                    grid_gl_listView_bigF2.Visibility = Visibility.Hidden;
                    grid_gl_listView_bigF2_second_part.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Changing SelectedIndex raises SelectionChanged, which in turn starts the
                    // background update for the item at lv_gl_default_focus_index.
                    listView_GL.SelectedIndex = lv_gl_default_focus_index;
                }

                // Runs at ContextIdle, after pending layout work. Item containers only exist once
                // the ListView has generated them, and until then ContainerFromIndex returns null.
                Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    InitialSelectedIndexLVItem();

                    if (GL_Items.Count <= 1 && listView_GL != null)
                    {
                        ListViewItem lvopr2 = listView_GL.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                        if (lvopr2 != null)
                        {
                            lvopr2.Focus();
                        }
                    }
                    else
                    {
                        // Gives keyboard focus to the tile at the default index, so arrow keys
                        // start navigating from the item that was just selected.
                        ListViewItem lvopr2 = listView_GL.ItemContainerGenerator.ContainerFromIndex(lv_gl_default_focus_index) as ListViewItem;
                        lvopr2.Focus();
                    }
                }), DispatcherPriority.ContextIdle);

            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync(ex.Message);
            }
        }

        /// <summary>
        /// Keys for the delete confirmation popup. Tab swaps focus between apply and cancel while
        /// the grid is visible, and Tab is always marked handled, so focus cannot tab out. Escape
        /// hides the grid without raising cancel's Click. PageUp (Key.Prior) clicks whichever of
        /// the two buttons has focus, and every other key passes through unchanged.
        /// </summary>
        private void Uc_gl_delete_popup_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            #region "fix tab key switch focus"
            if (e.Key == Key.Tab)
            {
                if (uc_gl_grid_delete.Visibility == Visibility.Visible)
                {
                    if (uc_gl_delete_apply.IsFocused)
                    {
                        uc_gl_delete_cancel.Focus();
                    }
                    else if (uc_gl_delete_cancel.IsFocused)
                    {
                        uc_gl_delete_apply.Focus();
                    }
                }

                e.Handled = true;
                return;
            }

            if (e.Key == Key.Escape)
            {
                // Handled is left false here, so Escape keeps routing after the popup is hidden.
                uc_gl_grid_delete.Visibility = Visibility.Hidden;
                return;
            }

            if (e.Key == Key.Prior)
            {
                if (uc_gl_delete_apply.IsFocused)
                {
                    uc_gl_delete_apply.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    return;
                }
                else if (uc_gl_delete_cancel.IsFocused)
                {
                    uc_gl_delete_cancel.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    return;
                }
            }
            #endregion
        }

        /// <summary>
        /// Keys for the add-game popup buttons. Tab cycles openfolder → apply → cancel. From cancel
        /// it goes to the last list row, or back to openfolder when the list is empty, and any
        /// other focused element goes to openfolder. Up jumps to the last row; with an empty list
        /// it cycles the buttons instead. Escape clicks cancel, and PageDown clicks the focused
        /// button.
        /// </summary>
        private void Uc_gl_btn_addgame_btns_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            #region "fix tab key switch focus"
            if (e.Key == Key.Tab)
            {
                if (uc_gl_grid_addgame.Visibility == Visibility.Visible)
                {
                    if (uc_gl_btn_addgame_openfolder1.IsFocused)
                    {
                        uc_gl_btn_addgame_apply1.Focus();
                    }
                    else if (uc_gl_btn_addgame_apply1.IsFocused)
                    {
                        uc_gl_btn_addgame_cancel1.Focus();
                    }
                    else if (uc_gl_btn_addgame_cancel1.IsFocused)
                    {
                        if (listbox_addgame.Items.Count > 0)
                        {
                            // Focus first leaves the popup grid upward. The last row is then
                            // selected and scrolled into view; for example, with 4 rows
                            // SelectedIndex becomes 3. If that row's container is still not
                            // generated, ContainerFromItem returns null and only the selection
                            // moves.
                            uc_gl_grid_addgame_popup.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));

                            try
                            {
                                listbox_addgame.SelectedIndex = listbox_addgame.Items.Count - 1;
                                listbox_addgame.ScrollIntoView(listbox_addgame.SelectedItem);

                                ListBoxItem lastItem = (ListBoxItem)listbox_addgame.ItemContainerGenerator.ContainerFromItem(listbox_addgame.SelectedItem) as ListBoxItem;
                                if (lastItem != null)
                                {
                                    lastItem.Focus();
                                }

                                e.Handled = true;
                            }
                            catch (Exception ex)
                            {
                                LoggerToFile.WriteAsync("Set listbox_addgame.SelectedIndex = listbox_addgame.Items.Count - 1, exception: " + ex.Message + ".");
                            }
                        }
                        else
                        {
                            uc_gl_btn_addgame_openfolder1.Focus();
                        }
                    }
                    else
                    {
                        uc_gl_btn_addgame_openfolder1.Focus();
                    }
                }

                // Tab is marked handled whether or not the grid is visible, so default tab
                // navigation never runs while this handler is attached.
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Up)
            {
                if (listbox_addgame.Items.Count > 0)
                {
                    // Same steps as the Tab-from-cancel case: move focus up, select and scroll to
                    // the last row, then focus its container if one exists.
                    uc_gl_grid_addgame_popup.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));

                    try
                    {
                        listbox_addgame.SelectedIndex = listbox_addgame.Items.Count - 1;
                        listbox_addgame.ScrollIntoView(listbox_addgame.SelectedItem);

                        ListBoxItem lastItem = (ListBoxItem)listbox_addgame.ItemContainerGenerator.ContainerFromItem(listbox_addgame.SelectedItem) as ListBoxItem;
                        if (lastItem != null)
                        {
                            lastItem.Focus();
                        }

                        e.Handled = true;
                    }
                    catch (Exception ex)
                    {
                        LoggerToFile.WriteAsync("Set listbox_addgame.SelectedIndex = listbox_addgame.Items.Count - 1, exception: " + ex.Message + ".");
                    }
                }
                else
                {
                    if (uc_gl_btn_addgame_openfolder1.IsFocused)
                    {
                        uc_gl_btn_addgame_apply1.Focus();
                    }
                    else if (uc_gl_btn_addgame_apply1.IsFocused)
                    {
                        uc_gl_btn_addgame_cancel1.Focus();
                    }
                    else
                    {
                        uc_gl_btn_addgame_openfolder1.Focus();
                    }

                    // With an empty list, focus moves between buttons but Handled stays false, so
                    // the Up key continues to route after focus has moved.
                    return;
                }

            }

            if (e.Key == Key.Escape)
            {
                uc_gl_btn_addgame_cancel1.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                return;
            }

            // PageDown (Key.Next) clicks only the button that has focus. If none of the three has
            // focus, nothing happens.
            if (e.Key == Key.Next)
            {
                if (uc_gl_btn_addgame_openfolder1.IsFocused)
                {
                    uc_gl_btn_addgame_openfolder1.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    return;
                }
                else if (uc_gl_btn_addgame_apply1.IsFocused)
                {
                    uc_gl_btn_addgame_apply1.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    return;
                }
                else if (uc_gl_btn_addgame_cancel1.IsFocused)
                {
                    uc_gl_btn_addgame_cancel1.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    return;
                }
            }
            #endregion
        }

        /// <summary>
        /// Keys for rows of the add-game list. Tab uses the same button cycle as the button
        /// handler. Down on the last row moves focus out of the list downward. Escape clicks
        /// cancel. PageDown clicks apply from any row. Enter toggles the checkbox of the focused
        /// row.
        /// </summary>
        private void AddGame_ListBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            #region "fix tab key switch focus"
            if (e.Key == Key.Tab)
            {
                if (uc_gl_grid_addgame.Visibility == Visibility.Visible)
                {
                    if (uc_gl_btn_addgame_openfolder1.IsFocused)
                    {
                        uc_gl_btn_addgame_apply1.Focus();
                    }
                    else if (uc_gl_btn_addgame_apply1.IsFocused)
                    {
                        uc_gl_btn_addgame_cancel1.Focus();
                    }
                    else if (uc_gl_btn_addgame_cancel1.IsFocused)
                    {
                        // From cancel, focus moves up out of the popup grid toward the list.
                        uc_gl_grid_addgame_popup.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));

                        if (e.Key == Key.Up && listbox_addgame != null)
                        {
                            try
                            {
                                listbox_addgame.SelectedIndex = listbox_addgame.Items.Count - 1;
                                listbox_addgame.ScrollIntoView(listbox_addgame.SelectedItem);
                                e.Handled = true;
                            }
                            catch (Exception ex)
                            {
                                LoggerToFile.WriteAsync("Set listbox_addgame.SelectedIndex = listbox_addgame.Items.Count - 1, exception: " + ex.Message + ".");
                            }
                        }
                    }
                    else
                    {
                        uc_gl_btn_addgame_openfolder1.Focus();
                    }
                }
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Down)
            {
                try
                {
                    // Only the last row's container is tested. With an empty list, Items[Count -
                    // 1] is out of range, and a missing container gives a null; either exception
                    // is caught and logged.
                    if (((ListBoxItem)listbox_addgame.ItemContainerGenerator.ContainerFromItem(listbox_addgame.Items[listbox_addgame.Items.Count - 1])).IsFocused)
                    {
                        listbox_addgame.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    }
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync(ex.Message ?? "");
                }
            }

            if (e.Key == Key.Escape)
            {
                uc_gl_btn_addgame_cancel1.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                return;
            }

            if (e.Key == Key.Next)
            {
                // Unlike the button handler, PageDown here always clicks apply, whichever row has
                // focus.
                uc_gl_btn_addgame_apply1.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                return;
            }

            if (e.Key == Key.Return)
            {
                // Rows without a realized container are skipped; a failed template lookup throws
                // here, and it is not caught.
                foreach (var lbi in listbox_addgame.Items)
                {
                    ListBoxItem listBoxItem = (ListBoxItem)listbox_addgame.ItemContainerGenerator.ContainerFromItem(lbi);
                    if (listBoxItem == null)
                    {
                        continue;
                    }
                    // The checkbox is part of the row's ControlTemplate, so it is found through
                    // Template.FindName with the container as the templated parent. The toggle
                    // below turns true into false and turns false or null into true.
                    CheckBox childCheckbox = listBoxItem.Template.FindName("uc_gl_addgame_ckbx", listBoxItem) as CheckBox;

                    if (listBoxItem.IsFocused)
                    {
                        if (childCheckbox.IsChecked == true)
                        {
                            childCheckbox.IsChecked = false;
                        }
                        else
                        {
                            childCheckbox.IsChecked = true;
                        }
                        return;
                    }
                }
                // If no realized row has focus, Enter does nothing and is not marked handled.
                return;
            }
            #endregion
        }

        /// <summary>
        /// Swaps the navigation bar in and out as keyboard focus enters or leaves the button
        /// collection grid. When focus leaves, the gp button is shown with a 40-unit right margin
        /// and the bar is hidden. When focus enters, the gp button is collapsed and that margin
        /// moves to the sort button. The bar is then shown with the "select" label, unless the
        /// delete button is visible.
        /// </summary>
        private void Uc_gl_grid_btns_collections_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                uc_gl_btn_navi_gp.Margin = new Thickness(0, 0, 40, 0);
                uc_gl_btn_navi_gp.Visibility = Visibility.Visible;
                uc_gl_btn_navi_gp.Margin = new Thickness(0, 0, 40, 0);
                uc_gl_navibar.Visibility = Visibility.Hidden;
            }
            else if ((bool)e.NewValue == true)
            {
                uc_gl_btn_navi_gp.Visibility = Visibility.Collapsed;
                uc_gl_btn_navi_gp.Margin = new Thickness(0, 0, 0, 0);
                uc_gl_btn_navi_sort.Margin = new Thickness(0, 0, 40, 0);

                if (uc_gl_btn_delete_gl.IsVisible == false)
                {
                    uc_gl_navibar.Visibility = Visibility.Visible;

                    // With no items in uc_gl_itemcontrols, the sort button is hidden, since there
                    // is nothing to sort.
                    if (uc_gl_itemcontrols.Items.Count == 0)
                    {
                        uc_gl_btn_navi_sort.Visibility = Visibility.Hidden;
                    }

                    uc_gl_btn_navi_play.Content = this.TryFindResource("String_uc_gl_btn_ag_select") as string;
                }
            }
        }

        /// <summary>
        /// While focus is inside the item controls, the bar shows the play label. It stays hidden
        /// while the delete button is visible, and it is hidden whenever focus leaves.
        /// </summary>
        private void Uc_gl_itemcontrols_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                uc_gl_navibar.Visibility = Visibility.Hidden;
            }
            else if ((bool)e.NewValue == true)
            {
                if (uc_gl_btn_delete_gl.IsVisible == false)
                {
                    uc_gl_navibar.Visibility = Visibility.Visible;
                    uc_gl_btn_navi_play.Content = this.TryFindResource("String_gl_ic_play") as string;
                }
            }
        }

        private void Listbox_addgame_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false && listbox_addgame != null)
            {
                // Clears the selection when focus leaves the list, so no row stays highlighted.
                // The Tab and Up handlers reselect the last row when focus comes back.
                listbox_addgame.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Updates the background from the newly added item, then sets up the navigation for what
        /// is selected. The two list entries with IdentificationCode "game library" or "add game"
        /// hide the game-profile button and use the "select" label; real games show it with the
        /// "play" label. When nothing is selected, SelectedIndex is -1, indexing
        /// Manipulate_GL_Items throws, and the catch logs it.
        /// </summary>
        private void ListView_GL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    if (e.AddedItems[0] is Item selectedGame)
                    {
                        // Passing a null path selects the per-game rules in UpdateBackground.
                        UpdateBackground(selectedGame, null);
                    }
                }

                if (Manipulate_GL_Items[listView_GL.SelectedIndex].IdentificationCode == "game library" || Manipulate_GL_Items[listView_GL.SelectedIndex].IdentificationCode == "add game")
                {
                    gl_btn_navi_gameprofile.Visibility = Visibility.Hidden;
                    gl_btn_navi_play.Content = this.TryFindResource("String_uc_gl_btn_ag_select") as string;
                    grid_gl_listView_bigF2_second_part_for_manipulate.Visibility = Visibility.Hidden;
                }
                else
                {
                    gl_btn_navi_gameprofile.Visibility = Visibility.Visible;
                    gl_btn_navi_play.Content = this.TryFindResource("String_gl_ic_play") as string;
                    grid_gl_listView_bigF2_second_part_for_manipulate.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("ListView_GL_SelectionChanged exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets a new background and cross-fades to it. With imagePath, the image is loaded from
        /// that path, and this only runs unless UniversalBackgroundRadioButton is explicitly
        /// unchecked. Without a path, it runs only for a non-null game while that button is not
        /// checked. Either way, a null IsChecked lets the method proceed. selectedGame.LGBrush is
        /// read only when IsIcon is true, which happens only on the per-game path, so a
        /// universal-path call with a null game is fine. An ImageType other than "0" or "1" still
        /// starts a fade, but with a null image.
        /// </summary>
        private void UpdateBackground(Item selectedGame, string imagePath = null)
        {
            BitmapImage newBgImageSource = null;
            bool newIsIcon = false;
            bool newIsDefault = false;

            if (imagePath != null)
            {
                if (UniversalBackgroundRadioButton.IsChecked == false)
                {
                    return;
                }

                newBgImageSource = new BitmapImage();
                newBgImageSource.BeginInit();
                newBgImageSource.UriSource = new Uri(imagePath, UriKind.RelativeOrAbsolute);
                // OnLoad reads the whole file during EndInit, so the image does not keep the file
                // open afterwards.
                newBgImageSource.CacheOption = BitmapCacheOption.OnLoad;
                newBgImageSource.EndInit();
                newIsIcon = false;
                newIsDefault = true;
            }
            else
            {
                if (selectedGame != null && UniversalBackgroundRadioButton.IsChecked != true)
                {
                    if (selectedGame.ImageType == "0")
                    {
                        if (selectedGame.IdentificationCode == "game library" || selectedGame.IdentificationCode == "add game")
                        {
                            newBgImageSource = selectedGame.Default_BgImageSource;
                            newIsIcon = false;
                            newIsDefault = true;
                        }
                        else
                        {
                            if (selectedGame.BackgroundSetting)
                            {
                                newBgImageSource = selectedGame.BgImageSource;
                                newIsIcon = false;
                                newIsDefault = true;
                            }
                            else
                            {
                                // A game without its own background shows its icon image instead,
                                // flagged IsIcon, with the game's LGBrush alongside it.
                                newBgImageSource = selectedGame.Default_ImageSource;
                                newIsIcon = true;
                                newIsDefault = false;
                            }
                        }
                    }
                    else if (selectedGame.ImageType == "1")
                    {
                        newBgImageSource = selectedGame.BgImageSource;
                        newIsIcon = false;
                        newIsDefault = true;
                    }
                }
                else
                {
                    return;
                }
            }

            // Create the new DynamicBackgroundInfo instance
            DynamicBackgroundInfo newBackgroundInfo = new DynamicBackgroundInfo
            {
                DynamicBgImageSource = newBgImageSource,
                IsIcon = newIsIcon,
                DynamicBgLGBrush = newIsIcon ? selectedGame.LGBrush : null,
                IsDefault = newIsDefault
            };

            // Get the storyboards from resources
            Storyboard fadeInStoryboard = (Storyboard)this.FindResource("FadeToNewStoryboard");
            Storyboard fadeOutStoryboard = (Storyboard)this.FindResource("FadeToOldStoryboard");

            // Two hosts alternate. When the flag is false, the content goes into BgImageNew and
            // FadeToNewStoryboard runs; otherwise it goes into BgImageOld and FadeToOldStoryboard
            // runs. For example, the first call fills New and sets the flag to true, and the
            // second fills Old and sets it back to false. The other storyboard is stopped first so
            // the two fades don't run at once. Passing true to Begin makes the storyboard
            // controllable, which the later Stop call needs.
            if (_isUsingBgNew == false)
            {
                BgImageNew.Content = newBackgroundInfo;
                fadeOutStoryboard.Stop((FrameworkElement)this);
                fadeInStoryboard.Begin((FrameworkElement)this, true);
            }
            else
            {
                BgImageOld.Content = newBackgroundInfo;
                fadeInStoryboard.Stop(this);
                fadeOutStoryboard.Begin(this, true);
            }

            // Toggle the flag for the next update
            _isUsingBgNew = !_isUsingBgNew;

        }

        /// <summary>
        /// Recovers a displayable path from an image's UriSource. For example, an absolute file URI
        /// for C:\img\a.png returns "C:\img\a.png". The pack URIs built in ReOrderGameLibraryList
        /// are absolute but are not file URIs, so they reach the final return and yield an empty
        /// string.
        /// </summary>
        public string GetPathFromBitmapImage(BitmapImage bitmapImage)
        {
            if (bitmapImage != null && bitmapImage.UriSource != null)
            {
                if (bitmapImage.UriSource.IsAbsoluteUri && bitmapImage.UriSource.IsFile)
                {
                    // The UriSource is an absolute URI and refers to a file on the file system
                    // Return the local file path
                    return bitmapImage.UriSource.LocalPath;
                }
                else if (!bitmapImage.UriSource.IsAbsoluteUri)
                {
                    // The UriSource is a relative URI or a pack URI
                    // Return the URI string, which is the pack URI in this case,
                    // since it shows your resource path.
                    return bitmapImage.UriSource.ToString();
                }
                // If the UriSource is an absolute URI that doesn't refer to a file,
                // or it's null, then return an empty string or handle accordingly
            }

            // Handle the case where bitmapImage or bitmapImage.UriSource is null
            // Return an empty string or handle accordingly
            return string.Empty;
        }

        /// <summary>
        /// Keys for the "no game" panel button. Up moves focus upward out of the panel. Escape,
        /// unless the delete button is visible, hides the library control, shows gl_main, runs
        /// GL_main_Do_When_VisibleChanged(true) and clears DataCenter.bUC_gamelibraryactive.
        /// Neither key is marked handled.
        /// </summary>
        private void uc_gl_nogame_show_btn_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                uc_gl_no_gameadd_show.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));

                return;
            }

            if (e.Key == Key.Escape)
            {
                if (uc_gl_btn_delete_gl.IsVisible == false)
                {
                    uc_gamelibrary.Visibility = Visibility.Hidden;
                    gl_main.Visibility = Visibility.Visible;
                    GL_main_Do_When_VisibleChanged(true);
                    DataCenter.bUC_gamelibraryactive = false;
                }
                return;
            }
        }

        /// <summary>
        /// Unchecks every row of the add-game list before the popup opens, so earlier picks don't
        /// carry over. Unlike the Enter handler, a row without a generated container throws here;
        /// the catch logs it, and the later rows stay as they were.
        /// </summary>
        private void Uc_gl_nogame_show_btn_Click(object sender, RoutedEventArgs e)
        {
            #region "Close listbox multiple choices"
            try
            {
                foreach (var lbi in listbox_addgame.Items)
                {
                    ListBoxItem listBoxItem = (ListBoxItem)listbox_addgame.ItemContainerGenerator.ContainerFromItem(lbi);
                    CheckBox childCheckbox = listBoxItem.Template.FindName("uc_gl_addgame_ckbx", listBoxItem) as CheckBox;

                    if (childCheckbox.IsChecked == true)
                    {
                        childCheckbox.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync(ex.Message);
            }

            #endregion

            // Sends the text "HideHeader", encoded as UTF-8 bytes, to the main UI, and then shows
            // the add-game grid.
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideHeader"));
            uc_gl_grid_addgame.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// While focus is in the no-game panel, the navigation bar replaces the gp button; they
        /// swap back when focus leaves.
        /// </summary>
        private void Uc_gl_no_gameadd_show_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                uc_gl_navibar.Visibility = Visibility.Hidden;
                uc_gl_btn_navi_gp.Visibility = Visibility.Visible;
            }
            else if ((bool)e.NewValue == true)
            {
                uc_gl_navibar.Visibility = Visibility.Visible;
                uc_gl_btn_navi_gp.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Keys for the media gallery list. Up leaves the list when one of the first three items
        /// has focus. Enter either toggles a checkbox (in select mode, while the delete popup
        /// button is visible) or opens a preview. PageDown clicks the delete popup button in select
        /// mode, or otherwise opens the item's media folder. Escape leaves select mode. Left leaves
        /// an empty list.
        /// </summary>
        private void uc_gp_mg_items_previewkeydown(object sender, KeyEventArgs e)
        {
            #region "Move focus up from the first row"
            if (e.Key == Key.Up)
            {
                try
                {
                    // Only indices 0 to 2 are checked. With fewer than three items, a missing
                    // index is reached only when none of the existing items has focus, and that
                    // exception is caught and logged.
                    for (int i = 0; i < 3; i++)
                    {
                        ListBoxItem listBoxItem = (ListBoxItem)uc_gp_mediaGallery_listbox.ItemContainerGenerator.ContainerFromItem(uc_gp_mediaGallery_listbox.Items[i]);

                        if (uc_gp_mediaGallery_btn_delete_popup.IsVisible == false && listBoxItem.IsFocused)
                        {
                            uc_gp_mediaGallery_listbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync(ex.Message ?? "");
                }
            }
            #endregion
            else if (e.Key == Key.Return)
            {
                #region "fun: Checkbox functions"
                if (uc_gp_mediaGallery_btn_delete_popup.Visibility == Visibility.Visible)
                {
                    // The checkbox sits in a DataTemplate chosen by ContentTemplateSelector, so
                    // DataTemplate.FindName needs the ContentPresenter that template was applied
                    // to. This requires a selected item with a generated container; no exception
                    // here is caught.
                    ListBoxItem lvc = (ListBoxItem)uc_gp_mediaGallery_listbox.ItemContainerGenerator.ContainerFromItem(uc_gp_mediaGallery_listbox.Items[uc_gp_mediaGallery_listbox.SelectedIndex]);

                    ContentPresenter cp = this.FindVisualChild<ContentPresenter>(lvc);
                    DataTemplate dt = lvc.ContentTemplateSelector.SelectTemplate(lvc.Content, cp);
                    CheckBox ckbx1 = dt.FindName("uc_gp_mediagallery_chkb", cp) as CheckBox;

                    if (ckbx1.IsChecked == false)
                    {
                        ckbx1.IsChecked = true;
                    }
                    else
                    {
                        ckbx1.IsChecked = false;
                    }

                    return;
                }
                #endregion

                #region "fun: Open select image panel"

                // A path ending in "mp4" opens in the media element, and any other path opens as
                // an image. The preview only opens while its grid is Hidden. Both sources are
                // cleared first, so Uc_gp_mGallery_media_select_PreviewKeyDown can tell from
                // whichever Source is set which folder to open.
                bool isLinked = false;
                string folderpath = ((MediaCollectCapture)uc_gp_mediaGallery_listbox.Items[uc_gp_mediaGallery_listbox.SelectedIndex]).FilePath;
                if (folderpath.EndsWith("mp4"))
                {
                    isLinked = true;
                }

                if (uc_gp_mg_grid_select_media.Visibility == Visibility.Hidden)
                {
                    uc_gp_mg_grid_select_media.Visibility = Visibility.Visible;
                    uc_gp_mGallery_media_select.Source = null;
                    uc_gp_mGallery_img_select.Source = null;
                    if (isLinked)
                    {
                        uc_gp_mGallery_media_select.Visibility = Visibility.Visible;
                        uc_gp_mGallery_media_select.Source = new Uri(folderpath);
                        uc_gp_mGallery_media_select.Focus();
                    }
                    else
                    {
                        uc_gp_mGallery_img_select.Visibility = Visibility.Visible;
                        uc_gp_mGallery_img_select.Source = new BitmapImage(new Uri(folderpath));
                        uc_gp_mGallery_img_select.Focus();
                    }
                    return;
                }

                #endregion
            }
            else if (e.Key == Key.Next)
            {
                #region "fun: Open media files path"
                if (uc_gp_mediaGallery_btn_delete_popup.Visibility == Visibility.Visible)
                {
                    uc_gp_mediaGallery_btn_delete_popup.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    return;
                }

                // Walks the items, counting until it reaches SelectedIndex. A file ending in "png"
                // opens userPicturePath, and anything else, such as "clip.mp4", opens
                // userVideoPath. Explorer gets the path in quotes so spaces survive, and only
                // folders that exist are opened. PageDown is marked handled even when nothing
                // opens.
                int i = 0;
                foreach (var lbi in uc_gp_mediaGallery_listbox.Items)
                {
                    if (i == uc_gp_mediaGallery_listbox.SelectedIndex)
                    {
                        try
                        {
                            string fullpath = "";
                            if (((MediaCollectCapture)lbi).FilePath.EndsWith("png"))
                            {
                                fullpath = userPicturePath;
                            }
                            else
                            {
                                fullpath = userVideoPath;
                            }

                            if (Directory.Exists(fullpath))
                            {
                                Process.Start(new ProcessStartInfo
                                {
                                    Arguments = "\"" + fullpath + "\"",
                                    FileName = "explorer.exe"
                                });
                                LoggerToFile.WriteAsync("Open media files location: " + fullpath + ".");
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerToFile.WriteAsync("Exception: " + ex.Message);
                        }

                        break;
                    }
                    i++;
                }

                e.Handled = true;
                return;
                #endregion
            }
            else if (e.Key == Key.Escape)
            {
                // Escape in select mode hides and unchecks every checkbox, then hides the delete
                // popup button. Outside select mode, Escape does nothing here.
                if (uc_gp_mediaGallery_btn_delete_popup.IsVisible)
                {
                    int i = 0;
                    foreach (var lbi in uc_gp_mediaGallery_listbox.Items)
                    {
                        ListBoxItem listBoxItem = (ListBoxItem)uc_gp_mediaGallery_listbox.ItemContainerGenerator.ContainerFromItem(uc_gp_mediaGallery_listbox.Items[i]);
                        ContentPresenter cp = this.FindVisualChild<ContentPresenter>(listBoxItem);
                        DataTemplate dt = listBoxItem.ContentTemplateSelector.SelectTemplate(listBoxItem.Content, cp);
                        CheckBox ckbx1 = dt.FindName("uc_gp_mediagallery_chkb", cp) as CheckBox;

                        if (ckbx1.IsVisible == true)
                        {
                            ckbx1.Visibility = Visibility.Hidden;
                        }

                        if (ckbx1.IsChecked == true)
                        {
                            ckbx1.IsChecked = false;
                        }

                        i++;
                    }

                    #region "fix navigation ok to play/add in select mode"
                    // Compares the label with the literal "Delete", so it only reverts when the
                    // content is exactly that string.
                    if (uc_gp_mgallery_navi_ogl.Content as string == "Delete")
                    {
                        uc_gp_mgallery_navi_ogl.Content = this.TryFindResource("String_uc_gp_gi_ic_openfilelocate") as string;
                    }
                    #endregion

                    uc_gp_mediaGallery_btn_delete_popup.Visibility = Visibility.Hidden;

                    return;
                }
            }
            else if (e.Key == Key.Left)
            {
                try
                {
                    // Focus leaves to the left only when the list is empty. With items present,
                    // the list's own Left navigation applies.
                    if (uc_gp_mediaGallery_listbox == null || uc_gp_mediaGallery_listbox.Items.Count <= 0)
                    {
                        uc_gp_mediaGallery_listbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                    }
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync(ex.Message ?? "");
                }
            }
        }

        /// <summary>
        /// Shows the delete confirmation grid. If the navigation label currently reads "Delete", it
        /// changes to the done text.
        /// </summary>
        private void Uc_gp_mediaGallery_btn_delete_popup_Click(object sender, RoutedEventArgs e)
        {
            uc_gp_grid_delete.Visibility = Visibility.Visible;

            #region "fix navigation ok to play/add in select mode"
            if (uc_gp_mgallery_navi_ogl.Content as string == "Delete")
            {
                uc_gp_mgallery_navi_ogl.Content = this.TryFindResource("String_uc_gl_btn_done") as string;
            }
            #endregion
        }

        private void uc_gp_mg_items_previewmouseleftbtndown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Keys for the media preview. PageDown opens the video folder when a video source is set,
        /// otherwise the picture folder when an image is set. The video check comes first, and if
        /// neither source is set no folder is chosen and nothing opens. Escape closes the preview
        /// grid without marking the key handled.
        /// </summary>
        private void Uc_gp_mGallery_media_select_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Next)
            {
                #region "fun: Open media files path"

                string fullpath = "";
                if (uc_gp_mGallery_media_select.Source != null)
                {
                    fullpath = userVideoPath;
                }
                else if (uc_gp_mGallery_img_select.Source != null)
                {
                    fullpath = userPicturePath;
                }

                if (Directory.Exists(fullpath))
                {
                    Process.Start(new ProcessStartInfo
                    {
                        Arguments = "\"" + fullpath + "\"",
                        FileName = "explorer.exe"
                    });
                    LoggerToFile.WriteAsync("Open media files location: " + fullpath + ".");
                    return;
                }

                #endregion
            }
            else if (e.Key == Key.Escape)
            {
                if (uc_gp_mg_grid_select_media.Visibility == Visibility.Visible)
                {
                    uc_gp_mg_grid_select_media.Visibility = Visibility.Hidden;
                }

                return;
            }
        }
    }
}
