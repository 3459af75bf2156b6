/*
 * Drives keyboard and gamepad-style navigation for a game profile panel and for a few game library
 * controls, using WPF preview key and focus-within events. Arrow keys usually call MoveFocus on a
 * container and then Focus on one chosen element, so the next element is picked by hand. Escape in
 * most handlers runs the same close sequence: it hides uc_gameprofile, clears
 * DataCenter.bUC_gameprofileactive and shows either gl_main or uc_gamelibrary depending on
 * bFormPage. Focus-within handlers show or hide the navigation bars. Choosing a macro writes its
 * name into the matching GL_Items entry, and the scan button sends "ScanAll" and then starts a
 * reload thread.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using Newtonsoft.Json;
using SharedData;

namespace UC_GameLibrary
{
	public partial class UserControl1
	{
		/// <summary>
		/// Arrow keys move focus only while the delete popup is hidden, so the popup keeps focus
		/// while it is open. Only Down marks the key handled; after Up or Left the key still
		/// continues through normal key handling.
		/// </summary>
		private void Uc_gp_mediaGallery_btns_delete_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Up)
			{
				if (!uc_gp_mediaGallery_btn_delete_popup.IsVisible) uc_gp_mg_grid_btns.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
			}
			else if (e.Key == Key.Down)
			{
				if (!uc_gp_mediaGallery_btn_delete_popup.IsVisible)
				{
					uc_gp_mg_grid_btns.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
					e.Handled = true;
				}
			}
			else if (e.Key == Key.Left)
			{
				if (!uc_gp_mediaGallery_btn_delete_popup.IsVisible) uc_gp_mg_grid_btns.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
			}
		}

		/// <summary>
		/// Shows the media gallery navigation bar while keyboard focus is anywhere inside the
		/// button grid. Hidden keeps the bar's layout space, so the grid does not shift when focus
		/// leaves.
		/// </summary>
		private void Uc_gp_mg_grid_btns_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// get focus
				uc_gp_mgallery_navibar.Visibility = Visibility.Visible;
			}
			else
			{
				uc_gp_mgallery_navibar.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Drives the same navigation bar as the button grid handler, so focus in either the
		/// gallery list or its buttons shows the bar.
		/// </summary>
		private void Uc_gp_mediaGallery_listbox_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// get focus
				uc_gp_mgallery_navibar.Visibility = Visibility.Visible;
			}
			else
			{
				uc_gp_mgallery_navibar.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Handles keys on the profile's tab radio buttons. Return checks the focused tab, PageDown
		/// (Key.Next) on the game info tab clicks the location button, Escape closes the profile,
		/// and Right moves focus into the checked tab's content.
		/// </summary>
		private void Uc_gp_main_radiobtns_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// The Any check comes first so Find never returns null when no radio button has
				// focus.
				if (GPMainRadioBtnsList.Any(x => x.IsFocused)) GPMainRadioBtnsList.Find(x => x.IsFocused).IsChecked = true;
			}
			else if (e.Key == Key.Next)
			{
				if (radiobtn_gameinfo.IsFocused)
				{
					// Next is gameinfo save
					uc_gp_gameinfo_btn_location.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
			}
			else if (e.Key == Key.Escape)
			{
				// Closing sequence: bFormPage 0 restores the main grid and calls
				// GL_main_Do_When_VisibleChanged(true); bFormPage 1 restores the library and sets
				// its active flag. Any other value hides the profile and shows nothing.
				uc_gameprofile.Visibility = Visibility.Hidden;
				DataCenter.bUC_gameprofileactive = false;
				if (bFormPage == 0)
				{
					gl_main.Visibility = Visibility.Visible;
					GL_main_Do_When_VisibleChanged(true);
				}
				else if (bFormPage == 1)
				{
					uc_gamelibrary.Visibility = Visibility.Visible;
					DataCenter.bUC_gamelibraryactive = true;
				}
			}
			else if (e.Key == Key.Right)
			{
				// Pass Focus to grid contents
				uc_gp_main_radiobtns.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
				// Process
				if (radiobtn_mgallery.IsChecked == true)
				{
					// The key is marked handled only when the gallery has items; with an empty
					// gallery the key stays unhandled after the MoveFocus above.
					if (uc_gp_mediaGallery_listbox != null)
					{
						if (uc_gp_mediaGallery_listbox.Items.Count > 0)
						{
							e.Handled = true;
							return;
						}
					}
				}
				else if (radiobtn_marco.IsChecked == true)
				{
					// The macro tab skips the plain MoveFocus result and sends focus straight to
					// the gamepad mode button.
					uc_gp_btn_gamePadMode.Focus();
				}
				else if (radiobtn_gameinfo.IsChecked == true)
				{
					uc_gp_gameinfo_grid_gamecover.Focus();
					e.Handled = true;
					return;
				}
			}
		}

		/// <summary>
		/// Shows the game info save bar when this tab is clicked. The focus-within handler on the
		/// radio group raises this click again when focus comes back.
		/// </summary>
		private void Radiobtn_gameinfo_Click(object sender, RoutedEventArgs e)
		{
			// Turn on save button
			if (uc_gp_gameinfo_navibar.Visibility == Visibility.Hidden)
			{
				uc_gp_gameinfo_navibar.Visibility = Visibility.Visible;
			}
		}

		private void Radiobtn_marco_Click(object sender, RoutedEventArgs e)
		{
		}

		private void Radiobtn_mgallery_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// When focus enters the tab group, raising Click on the checked tab replays that tab's
		/// Click handler, so the game info save bar reappears. When focus leaves the group, the
		/// save bar is hidden.
		/// </summary>
		private void Uc_gp_main_radiobtns_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// Re-raise click on the checked radio button
				if (GPMainRadioBtnsList.Any(x => x.IsChecked == true)) GPMainRadioBtnsList.Find(x => x.IsChecked == true).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
			}
			else
			{
				// Turn off save button
				if (uc_gp_gameinfo_navibar.Visibility == Visibility.Visible)
				{
					uc_gp_gameinfo_navibar.Visibility = Visibility.Hidden;
				}
			}
		}

		/// <summary>
		/// PageDown clicks whichever delete dialog button has focus. Escape always clicks Cancel,
		/// whatever has focus.
		/// </summary>
		private void Uc_gp_delete_grid_btn_action_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Next)
			{
				// Apply Delete or Cancel button event trigger
				if (uc_gp_delete_apply.IsFocused)
				{
					uc_gp_delete_apply.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
				else if (uc_gp_delete_cancel.IsFocused)
				{
					uc_gp_delete_cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
			}
			else if (e.Key == Key.Escape)
			{
				// Hide delete window
				uc_gp_delete_cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
			}
		}

		/// <summary>
		/// Left and Down first call MoveFocus and then set Focus on a fixed target, so the explicit
		/// Focus call decides where focus ends up. Only Left is marked handled.
		/// </summary>
		private void Uc_gp_btn_gamePadMode_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				uc_gameprofile.Visibility = Visibility.Hidden;
				DataCenter.bUC_gameprofileactive = false;
				if (bFormPage == 0)
				{
					gl_main.Visibility = Visibility.Visible;
					GL_main_Do_When_VisibleChanged(true);
				}
				else if (bFormPage == 1)
				{
					uc_gamelibrary.Visibility = Visibility.Visible;
					DataCenter.bUC_gamelibraryactive = true;
				}
			}
			else if (e.Key == Key.Up)
			{
				uc_gp_grid_btn_gamePadMode.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
			}
			else if (e.Key == Key.Left)
			{
				uc_gp_grid_btn_gamePadMode.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
				radiobtn_marco.Focus();
				e.Handled = true;
			}
			else if (e.Key == Key.Down)
			{
				uc_gp_grid_btn_gamePadMode.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
				uc_gp_marco_grid_m1.Focus();
			}
		}

		/// <summary>
		/// The macro navigation bar is visible while focus is inside the gamepad mode grid and
		/// hidden when focus leaves it.
		/// </summary>
		private void Uc_gp_grid_btn_gamePadMode_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				uc_gp_marco_navibar.Visibility = Visibility.Visible;
			}
			else
			{
				uc_gp_marco_navibar.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// The m1 and m2 grid handlers only show the macro bar; nothing here hides it when focus
		/// leaves those grids.
		/// </summary>
		private void Uc_gp_marco_grid_m1_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				uc_gp_marco_navibar.Visibility = Visibility.Visible;
			}
		}

		private void Uc_gp_marco_grid_m2_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				uc_gp_marco_navibar.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Handles keys on the macro checkboxes. A checked checkbox means its list box is in edit
		/// mode, and Return in that list applies the selected macro.
		/// </summary>
		private void CheckBoxsmbtns_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if (checkBoxm1.IsFocused)
				{
					// Turn on checkBoxm1 and focus on listbox (can highlight item)
					checkBoxm1.IsChecked = true;
					itemcontrol_m1.Focus();
					if (itemcontrol_m1 != null)
					{
						// With no selection, Return preselects the last item. For example, 3 items
						// gives SelectedIndex 2. An empty list gets index 0, which selects
						// nothing, so the range check below skips focusing.
						if (itemcontrol_m1.SelectedIndex == -1)
						{
							if (itemcontrol_m1.Items.Count > 0)
							{
								itemcontrol_m1.SelectedIndex = itemcontrol_m1.Items.Count - 1;
							}
							else if (itemcontrol_m1.Items.Count == 0)
							{
								itemcontrol_m1.SelectedIndex = 0;
							}
						}
						if (itemcontrol_m1.SelectedIndex >= 0 && itemcontrol_m1.SelectedIndex < itemcontrol_m1.Items.Count)
						{
							itemcontrol_m1.SelectedItem = itemcontrol_m1.Items[itemcontrol_m1.SelectedIndex];
							// UpdateLayout makes the list generate item containers first. Without
							// it, ContainerFromItem can return null and the item would not take
							// focus.
							itemcontrol_m1.UpdateLayout();
							if (itemcontrol_m1.ItemContainerGenerator.ContainerFromItem(itemcontrol_m1.SelectedItem) is ListBoxItem listBoxItem1)
							{
								listBoxItem1.Focus();
								itemcontrol_m1.ScrollIntoView(itemcontrol_m1.SelectedItem);
							}
						}
					}
				}
				else if (checkBoxm2.IsFocused)
				{
					// Turn on checkBoxm2 and focus on listbox (can highlight item)
					checkBoxm2.IsChecked = true;
					itemcontrol_m2.Focus();
					if (itemcontrol_m2 != null)
					{
						// Same selection rule as m1: for example, 5 items with no selection gives
						// SelectedIndex 4.
						if (itemcontrol_m2.SelectedIndex == -1)
						{
							if (itemcontrol_m2.Items.Count > 0)
							{
								itemcontrol_m2.SelectedIndex = itemcontrol_m2.Items.Count - 1;
							}
							else if (itemcontrol_m2.Items.Count == 0)
							{
								itemcontrol_m2.SelectedIndex = 0;
							}
						}
						if (itemcontrol_m2.SelectedIndex >= 0 && itemcontrol_m2.SelectedIndex < itemcontrol_m2.Items.Count)
						{
							itemcontrol_m2.SelectedItem = itemcontrol_m2.Items[itemcontrol_m2.SelectedIndex];
							itemcontrol_m2.UpdateLayout();
							if (itemcontrol_m2.ItemContainerGenerator.ContainerFromItem(itemcontrol_m2.SelectedItem) is ListBoxItem listBoxItem2)
							{
								listBoxItem2.Focus();
								itemcontrol_m2.ScrollIntoView(itemcontrol_m2.SelectedItem);
							}
						}
					}
				}
			}
			else if (e.Key == Key.Escape)
			{
				// Escape raises Click on any checked macro checkbox before running the shared
				// close sequence.
				if (checkBoxm1.IsChecked == true) checkBoxm1.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				if (checkBoxm2.IsChecked == true) checkBoxm2.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				uc_gameprofile.Visibility = Visibility.Hidden;
				DataCenter.bUC_gameprofileactive = false;
				if (bFormPage == 0)
				{
					gl_main.Visibility = Visibility.Visible;
					GL_main_Do_When_VisibleChanged(true);
				}
				else if (bFormPage == 1)
				{
					uc_gamelibrary.Visibility = Visibility.Visible;
					DataCenter.bUC_gamelibraryactive = true;
				}
			}
			else if (e.Key == Key.Up)
			{
				// Up from m1 returns to the gamepad mode button and is marked handled. Up from m2
				// only calls MoveFocus on its grid.
				if (checkBoxm1.IsFocused)
				{
					// Pass focus to marco grid and go back to mode button
					uc_gp_marco_grid_m1.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
					uc_gp_btn_gamePadMode.Focus();
					e.Handled = true;
				}
				else if (checkBoxm2.IsFocused)
				{
					uc_gp_marco_grid_m2.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
				}
			}
			else if (e.Key == Key.Left)
			{

				// Left leaves edit mode by unchecking the checkbox. From m1 focus goes back to the
				// macro tab radio button; from m2 it goes to checkbox m1.
				if (checkBoxm1.IsFocused)
				{
					// Pass focus to marco grid and go back to marco radio button
					uc_gp_marco_grid_m1.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
					if (checkBoxm1.IsChecked == true) checkBoxm1.IsChecked = false;
					radiobtn_marco.Focus();
				}
				else if (checkBoxm2.IsFocused)
				{
					// Pass focus to marco grid and back to checkbox m1
					uc_gp_marco_grid_m2.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
					if (checkBoxm2.IsChecked == true) checkBoxm2.IsChecked = false;
					checkBoxm1.Focus();
					e.Handled = true;
				}
			}
			else if (e.Key == Key.Right)
			{
				// Right from m1 unchecks it. In both cases focus is then sent to the m2 grid.
				if (checkBoxm1.IsFocused)
				{
					uc_gp_marco_grid_m1.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
					if (checkBoxm1.IsChecked == true) checkBoxm1.IsChecked = false;
				}
				uc_gp_marco_grid_m2.Focus();
			}
			else if (e.Key == Key.Down)
			{
				// Down is swallowed so focus stays on the checkbox row.
				e.Handled = true;
			}
		}

		// When checkBoxm enabled, it means item in listbox can be changed. To change the listbox item press enter.
		private void CheckBoxm1_Click(object sender, RoutedEventArgs e)
		{
		}

		private void CheckBoxm2_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Handles keys in the m1 or m2 macro list. Return applies the selected item to whichever
		/// checkbox is checked, with m1 taking precedence. Escape leaves edit mode and closes the
		/// profile.
		/// </summary>
		private void Itemcontrol_mlistbox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				try
				{
					// Set item to m1 or m2
					if (checkBoxm1.IsChecked == true)
					{
						int counter1 = 0;
						// The loop finds the item at SelectedIndex by counting. For example,
						// SelectedIndex 1 stops on the second item. A SelectedIndex of -1 matches
						// nothing, so the checkbox stays checked and nothing changes.
						foreach (MarcoItem item in itemcontrol_m1.Items)
						{
							if (counter1 == itemcontrol_m1.SelectedIndex)
							{
								checkBoxm1.Content = item.MarcoName;
								// Set local memory Marco1 data
								try
								{
									foreach (Item item1 in GL_Items)
									{
										// Only the first GL_Items entry whose Id matches the shown
										// game name, ignoring case, is updated. If no entry
										// matches, only the checkbox label changes.
										if (item1.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
										{
											item1.Macro1 = item.MarcoName;
											break;
										}
									}
								}
								catch (Exception ex)
								{
									_ = LoggerToFile.WriteAsync("From listView_GL to set macro1 failed: " + ex.Message + ".");
								}
								// These lines run after the inner try, so the checkbox leaves edit
								// mode and takes focus back even if updating GL_Items failed.
								checkBoxm1.IsChecked = false;
								checkBoxm1.Focus();
								break;
							}
							else
							{
								counter1++;
							}
						}
					}
					else if (checkBoxm2.IsChecked == true)
					{
						int counter2 = 0;
						foreach (MarcoItem item in itemcontrol_m2.Items)
						{
							if (counter2 == itemcontrol_m2.SelectedIndex)
							{
								checkBoxm2.Content = item.MarcoName;
								// Set local memory Marco2 data
								try
								{
									foreach (Item item1 in GL_Items)
									{
										if (item1.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
										{
											item1.Macro2 = item.MarcoName;
											break;
										}
									}
								}
								catch (Exception ex)
								{
									_ = LoggerToFile.WriteAsync("From listView_GL to set macro2 failed: " + ex.Message + ".");
								}
								checkBoxm2.IsChecked = false;
								checkBoxm2.Focus();
								break;
							}
							else
							{
								counter2++;
							}
						}
					}
				}
				catch (Exception ex)
				{
					_ = LoggerToFile.WriteAsync(ex.Message ?? "");
				}
			}
			else if (e.Key == Key.Escape)
			{
				// Only one checkbox is unchecked; when m1 is checked, m2 is left unchanged.
				if (checkBoxm1.IsChecked == true)
				{
					checkBoxm1.IsChecked = false;
				}
				else if (checkBoxm2.IsChecked == true)
				{
					checkBoxm2.IsChecked = false;
				}
				uc_gameprofile.Visibility = Visibility.Hidden;
				DataCenter.bUC_gameprofileactive = false;
				if (bFormPage == 0)
				{
					gl_main.Visibility = Visibility.Visible;
					GL_main_Do_When_VisibleChanged(true);
				}
				else if (bFormPage == 1)
				{
					uc_gamelibrary.Visibility = Visibility.Visible;
					DataCenter.bUC_gamelibraryactive = true;
				}
			}
		}

		/// <summary>
		/// When focus leaves the background grid, the save bar stays visible if it moved to the
		/// game info tab button, as the Left key handler for the cover group does.
		/// </summary>
		private void Uc_gp_gameinfo_grid_bgsetting_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// Show save button on navibar
				uc_gp_gameinfo_navibar.Visibility = Visibility.Visible;
			}
			else
			{
				// Hide save button on navibar
				if (!radiobtn_gameinfo.IsFocused) uc_gp_gameinfo_navibar.Visibility = Visibility.Hidden;
			}
		}

		private void Uc_gp_gameinfo_grid_ganecover_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// Show save button on navibar
				uc_gp_gameinfo_navibar.Visibility = Visibility.Visible;
			}
			else
			{
				// Hide save button on navibar
				if (!radiobtn_gameinfo.IsFocused) uc_gp_gameinfo_navibar.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// The open-folder button checks the custom cover radio button and raises its Click, so
		/// whatever that button's Click handler does also runs here.
		/// </summary>
		private void Uc_gp_gi_gamecover_custom_btn_openfolder_Click(object sender, RoutedEventArgs e)
		{
			uc_gp_gi_gamecover_custom_radiobtn.IsChecked = true;
			uc_gp_gi_gamecover_custom_radiobtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
			return;
		}

		private void Uc_gp_gi_bgsetting_custom_btn_openfolder_Click(object sender, RoutedEventArgs e)
		{
			uc_gp_gi_bgsetting_custom_radiobtn.IsChecked = true;
			uc_gp_gi_bgsetting_custom_radiobtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
			return;
		}

		/// <summary>
		/// Handles keys in the game cover radio group. Return checks and clicks the focused option,
		/// PageDown clicks the location button, Left returns to the game info tab, and Right from
		/// the open-folder button jumps to the background group.
		/// </summary>
		private void Uc_gp_gi_gamecover_radiobtns_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if (uc_gp_gi_gamecover_default_radiobtn.IsFocused)
				{
					uc_gp_gi_gamecover_default_radiobtn.IsChecked = true;
					uc_gp_gi_gamecover_default_radiobtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
				else if (uc_gp_gi_gamecover_custom_radiobtn.IsFocused)
				{
					uc_gp_gi_gamecover_custom_radiobtn.IsChecked = true;
					uc_gp_gi_gamecover_custom_radiobtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
			}
			else if (e.Key == Key.Escape)
			{
				uc_gameprofile.Visibility = Visibility.Hidden;
				DataCenter.bUC_gameprofileactive = false;
				if (bFormPage == 0)
				{
					gl_main.Visibility = Visibility.Visible;
					GL_main_Do_When_VisibleChanged(true);
				}
				else if (bFormPage == 1)
				{
					uc_gamelibrary.Visibility = Visibility.Visible;
					DataCenter.bUC_gamelibraryactive = true;
				}
			}
			else if (e.Key == Key.Next)
			{
				uc_gp_gameinfo_btn_location.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
			}
			else if (e.Key == Key.Left)
			{
				if (uc_gp_gi_gamecover_default_radiobtn.IsFocused || uc_gp_gi_gamecover_custom_radiobtn.IsFocused)
				{
					uc_gp_gameinfo_grid_gamecover.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
					radiobtn_gameinfo.Focus();
					// Makes sure the save bar is shown once focus is back on the game info tab.
					if (uc_gp_gameinfo_navibar.Visibility == Visibility.Hidden)
					{
						uc_gp_gameinfo_navibar.Visibility = Visibility.Visible;
					}
				}
			}
			else if (e.Key == Key.Up)
			{
				if (uc_gp_gi_gamecover_default_radiobtn.IsFocused)
				{
					uc_gp_gameinfo_grid_gamecover.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
				}
			}
			else if (e.Key == Key.Right)
			{
				if (uc_gp_gi_gamecover_custom_btn_openfolder.IsFocused)
				{
					// Right is acted on only from the open-folder button; the key is marked
					// handled so default navigation does not move focus away from the background
					// default option.
					uc_gp_gameinfo_grid_gamecover.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
					uc_gp_gi_bgsetting_default_radiobtn.Focus();
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Mirrors the cover group's keys for the background radio group, except that Left returns
		/// to the cover group's default option.
		/// </summary>
		private void Uc_gp_gi_bgsetting_radiobtns_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if (uc_gp_gi_bgsetting_default_radiobtn.IsFocused)
				{
					uc_gp_gi_bgsetting_default_radiobtn.IsChecked = true;
					uc_gp_gi_bgsetting_default_radiobtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
				else if (uc_gp_gi_bgsetting_custom_radiobtn.IsFocused)
				{
					uc_gp_gi_bgsetting_custom_radiobtn.IsChecked = true;
					uc_gp_gi_bgsetting_custom_radiobtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
			}
			else if (e.Key == Key.Escape)
			{
				uc_gameprofile.Visibility = Visibility.Hidden;
				DataCenter.bUC_gameprofileactive = false;
				if (bFormPage == 0)
				{
					gl_main.Visibility = Visibility.Visible;
					GL_main_Do_When_VisibleChanged(true);
				}
				else if (bFormPage == 1)
				{
					uc_gamelibrary.Visibility = Visibility.Visible;
					DataCenter.bUC_gamelibraryactive = true;
				}
			}
			else if (e.Key == Key.Next)
			{
				uc_gp_gameinfo_btn_location.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
			}
			else if (e.Key == Key.Left)
			{
				if (uc_gp_gi_bgsetting_default_radiobtn.IsFocused || uc_gp_gi_bgsetting_custom_radiobtn.IsFocused)
				{
					uc_gp_gameinfo_grid_bgsetting.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
					uc_gp_gi_gamecover_default_radiobtn.Focus();
				}
			}
			else if (e.Key == Key.Up)
			{
				if (uc_gp_gi_bgsetting_default_radiobtn.IsFocused)
				{
					uc_gp_gameinfo_grid_bgsetting.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
				}
			}
		}

		private void Radiobtn_marco_Checked(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Reads the folder path from the location button's Content. If Content is not a string,
		/// the cast throws and the outer catch logs the still-empty path. A null or missing path
		/// fails Directory.Exists, and nothing happens.
		/// </summary>
		private void Uc_gp_gameinfo_btn_location_Click(object sender, RoutedEventArgs e)
		{
			string locationpath = "";
			try
			{
				locationpath = (string)uc_gp_gameinfo_btn_location.Content;
				if (Directory.Exists(locationpath))
				{
					try
					{
						// Generally used to open a folder (URL)
						Process.Start(
							new ProcessStartInfo()
							{
								FileName = locationpath,
								UseShellExecute = true,
								Verb = "open"
							}
						);
						_ = LoggerToFile.WriteAsync("Game profile open game location: " + locationpath);
						API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
						_ = LoggerToFile.WriteAsync("Game profile open game location then send minimize to main UI.");
					}
					catch (Exception ex)
					{
						_ = LoggerToFile.WriteAsync("Game profile open game location failed: " + ex.Message);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				_ = LoggerToFile.WriteAsync("Game profile parse game location failed: " + locationpath);
				Console.WriteLine(ex.Message);
			}
		}

		private void Radiobtn_gameinfo_Checked(object sender, RoutedEventArgs e)
		{
		}

		private void Itemcontrol_m1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		private void Itemcontrol_m2_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		private void Uc_gl_itemcontrols_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		/// <summary>
		/// Any key on the add-game warning button hides the warning message.
		/// </summary>
		private void Uc_gl_grid_addgame_warning_btn_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			uc_gl_grid_addgame_warning_message.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// After the warning is dismissed, focus returns to the add-game cancel button if that
		/// panel is still visible.
		/// </summary>
		private void Uc_gl_grid_addgame_warning_btn_Click(object sender, RoutedEventArgs e)
		{
			uc_gl_grid_addgame_warning_message.Visibility = Visibility.Hidden;
			if (uc_gl_grid_addgame.Visibility == Visibility.Visible)
			{
				uc_gl_btn_addgame_cancel1.Focus();
			}
		}

		/// <summary>
		/// Scanning is ignored while the sort-by or add-game overlay is showing.
		/// </summary>
		private void Uc_gl_btn_scan_Click(object sender, RoutedEventArgs e)
		{
			if (uc_gl_grid_sortby.Visibility == Visibility.Visible) return;
			if (uc_gl_grid_addgame.Visibility == Visibility.Visible) return;
			try
			{
				// Ask the component loader to scan all games
				byte[] response = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("ScanAll"));
				// SendData runs synchronously on the UI thread; its reply is decoded as UTF-8 only
				// for the log.
				_ = LoggerToFile.WriteAsync("Send scan all result: " + Encoding.UTF8.GetString(response));
				// _btnClickScanning keeps a second click from starting another reload thread. This
				// method sets the flag but never clears it.
				if (!_btnClickScanning)
				{
					_btnClickScanning = true;
					Thread thread_scan_process = new Thread(Process_Reload_All);
					thread_scan_process.Start();
				}
			}
			catch (Exception ex)
			{
				_ = LoggerToFile.WriteAsync("Scan failed: " + ex.Message);
				// On any failure no reload thread starts, and the main UI is told to hide its
				// waiting indicator.
				API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
			}
		}
	}
}
