/*
 * Rebuilds the game library list from a set of items, then restores selection and focus and
 * toggles the "no game" panel; it also collects the background data around the selected entry for
 * the background animation. SynctheAddOrDeleteGameManualSourceToMainGL either trims or resets
 * GL_Items, appends the given items and a trailing "add game" tile, and binds listView_GL to
 * Manipulate_GL_Items, which comes from ManipulateMainGameLibraryItemsToLoop.
 * ReassignBGForAnimation reads that same Manipulate_GL_Items by list view position, fills
 * gl_dynamicBG_Iitems with the previous, selected and next entries, and sets bStartBGAnimation.
 * Focus changes are queued on the dispatcher so they run after the list has generated its
 * containers.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using SharedData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Brushes = System.Windows.Media.Brushes;
using Array = System.Array;
using TextBox = System.Windows.Controls.TextBox;
using RadioButton = System.Windows.Controls.RadioButton;
using Path = System.IO.Path;
using System.Windows.Interop;

namespace UC_GameLibrary
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    /// 
    public partial class UserControl1: System.Windows.Controls.UserControl
    {
        // *** synchronizes the manually added source to the main Game Library
        private void SynctheAddOrDeleteGameManualSourceToMainGL(ObservableCollection<Item> glItems, string addorremove)
        {
            // A snapshot list is used so the loop below can add to GL_Items even when glItems is
            // that same collection. Enumerating it directly while adding would throw. A null
            // glItems throws at ToList, and the outer catch only logs it, so nothing is rebuilt.
            List<Item> ListItems = new List<Item>();

            try
            {
                ListItems = glItems.ToList();

                string sMainHeadLine;

                // When GL_Items holds exactly one entry, neither trimming nor reset happens, and
                // the items are appended to it as it is. Any addorremove value other than "add"
                // takes the reset branch.
                if (GL_Items.Count != 1 && GL_Items != null)
                {
                    // In "add" mode the existing entries are kept and only the trailing tile is
                    // dropped. The tile is re-added after the new items, so it stays last.
                    if (addorremove == "add")
                    {
                        // *** remove the last item "add game"
                        GL_Items.RemoveAt(GL_Items.Count - 1);
                    }
                    else
                    {
                        try
                        {
                            // Invoke blocks until the UI thread has replaced GL_Items, so the Add
                            // calls below go into the new, empty collection.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                GL_Items = new ObservableCollection<Item>();
                            });

                            // If the resource is missing, "as string" yields null and ToUpper
                            // throws. The catch below then logs it, and GL_Items stays the empty
                            // collection created above.
                            sMainHeadLine = FindResource("String_main_gl_headline") as string;
                            // This header tile becomes the first entry after a reset and is marked
                            // by IdentificationCode "game library". Its CreateDate is formatted
                            // with en-US culture, so the text does not depend on the machine's
                            // locale.
                            Item Item11 = new Item
                            {
                                Id = sMainHeadLine.ToUpper(),
                                FileExePath = string.Empty,
                                ImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/ic_ico_gamelibrary.png")),
                                BgImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")),
                                Default_ImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/ic_ico_gamelibrary.png")),
                                Default_BgImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")),
                                CreateDate = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US")),
                                LastExecuteDate = string.Empty,
                                Publisher = "default",
                                ImageType = "0",
                                IdentificationCode = "game library"
                            };
                            GL_Items.Add(Item11);
                        }
                        catch (Exception Ex)
                        {
                            LoggerToFile.WriteAsync("Clear listview errors: " + Ex.Message);
                        }
                    }
                }

                // Items are appended in glItems order, after the header tile when a reset
                // happened.
                foreach (Item item in ListItems)
                {
                    GL_Items.Add(item);
                }

                string sAddGameHeadLineToUpper = FindResource("String_main_gl_AddGame_headline") as string;
                // The "add game" tile is appended last. That position is what the "add" branch
                // relies on when it removes GL_Items' last entry on a later call.
                Item Item12 = new Item
                {
                    Id = sAddGameHeadLineToUpper.ToUpper(),
                    FileExePath = string.Empty,
                    ImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/ic_ico_addgame.png")),
                    BgImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")),
                    Default_ImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/ic_ico_addgame.png")),
                    Default_BgImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")),
                    CreateDate = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US")),
                    LastExecuteDate = string.Empty,
                    Publisher = "default",
                    ImageType = "0",
                    IdentificationCode = "add game"
                };
                GL_Items.Add(Item12);

                try
                {
                    // ItemsSource must be cleared first, because Items.Clear throws
                    // InvalidOperationException while an ItemsSource is in use. The catch only
                    // logs, and rebinding continues either way.
                    listView_GL.ItemsSource = null;
                    listView_GL.Items.Clear();
                }
                catch (Exception Ex)
                {
                    LoggerToFile.WriteAsync("Clear listview failed: " + Ex.Message);
                }

                // The view is bound to the collection returned for GL_Items, not to GL_Items
                // itself. ReassignBGForAnimation indexes Manipulate_GL_Items by list view
                // position, so the two must stay the same object.
                Manipulate_GL_Items = ManipulateMainGameLibraryItemsToLoop(GL_Items);
                listView_GL.ItemsSource = Manipulate_GL_Items;

                // With at most one entry, index 0 is selected and both large panels are hidden.
                // Otherwise the selection goes to lv_gl_default_focus_index.
                if (GL_Items.Count <= 1 && listView_GL != null)
                {
                    listView_GL.SelectedIndex = 0;
                    grid_gl_listView_bigF2.Visibility = Visibility.Hidden;
                    grid_gl_listView_bigF2_second_part.Visibility = Visibility.Hidden;
                }
                else
                {
                    // *** must set this properties when there is data and shown in the ui
                    listView_GL.SelectedIndex = lv_gl_default_focus_index;
                }

                // Containers exist only after layout, so focus is queued at ContextIdle, when
                // ContainerFromIndex can return them. InvokeAsync is not awaited, so the steps
                // below run before this block.
                Application.Current.Dispatcher.InvokeAsync(() => {

                    InitialSelectedIndexLVItem();

                    if (GL_Items.Count <= 1 && listView_GL != null)
                    {
                        if (listView_GL.ItemContainerGenerator.ContainerFromIndex(0) is ListViewItem firstItem)
                        {
                            firstItem.Focus();
                        }
                    }
                    else
                    {
                        (listView_GL.ItemContainerGenerator.ContainerFromIndex(lv_gl_default_focus_index) as ListViewItem)?.Focus();
                    }

                }, DispatcherPriority.ContextIdle);

                // The flag is set before the thread starts, so later calls never start a second
                // SaveMainGameLibrary. A new Thread is a foreground thread by default.
                try
                {
                    // SaveMainGameLibrary method set to run one time only
                    if (!bSaveGameLibraryFinished)
                    {
                        bSaveGameLibraryFinished = true;
                        Thread threadSaveMainGameLibrary = new Thread(SaveMainGameLibrary);
                        threadSaveMainGameLibrary.Start();
                    }
                }
                catch (Exception Ex)
                {
                    LoggerToFile.WriteAsync(Ex.Message + ".");
                }

                // An empty uc_gl_itemcontrols shows the no-game panel and its button, and hides
                // the background, delete and sort buttons. These changes are queued with
                // BeginInvoke.
                if (uc_gl_itemcontrols != null)
                {
                    if (uc_gl_itemcontrols.Items.Count == 0)
                    {
                        Dispatcher.BeginInvoke(new Action(() => {
                            uc_gl_no_gameadd_show.Visibility = Visibility.Visible;
                            uc_gl_nogame_show_btn.Focus();
                            uc_gl_btn_background.Visibility = Visibility.Hidden;
                            uc_gl_btn_delete.Visibility = Visibility.Hidden;
                            uc_gl_btn_navi_sort.Visibility = Visibility.Hidden;     // hide the Navi Sort button when no games in gameslibrary
                        }));
                    }
                    else 
                    {
                        // Without a selection there is no container to focus, so the first entry
                        // is selected.
                        if (uc_gl_itemcontrols.SelectedIndex == -1)
                        {
                            uc_gl_itemcontrols.SelectedIndex = 0;
                        }

                        try
                        {
                            // ContainerFromIndex returns null if the container is not generated
                            // yet. Focus is then skipped, but the panel is still hidden and the
                            // sort button still shown.
                            if (uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromIndex(uc_gl_itemcontrols.SelectedIndex) is ListBoxItem uc_gl_itemcontrols_item_focus)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    uc_gl_itemcontrols_item_focus.Focus();
                                }));
                            }

                            // *** Judge whether the "nogame things" need to show.
                            uc_gl_no_gameadd_show.Visibility = Visibility.Hidden;
                            uc_gl_btn_navi_sort.Visibility = Visibility.Visible;
                        }
                        catch (Exception Ex)
                        {
                            LoggerToFile.WriteAsync("Uc_gamelibrary_IsVisibleChanged errors: " + Ex.Message + ".");
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // This catch only logs. A failure partway leaves GL_Items and the list view partly
                // rebuilt.
                LoggerToFile.WriteAsync(Ex.Message);
            }
        }

        // *** reassign the DynamicBGItem, to have enough information about what the BG and background should be to start a animation in stage 2 in the animation processing.
        private void ReassignBGForAnimation()
        {
            // Every exception in this method is swallowed without logging. bStartBGAnimation is
            // then left unchanged.
            try
            {
                // The collection returned by GetItems is cleared at once, so it ends up holding
                // only the up to three entries added below.
                gl_dynamicBG_Iitems = DynamicBGItem.GetItems();

                // *** claer the previous n-2 items, preventing going out of memory, because it allocate new memory but not releasing.
                try
                {
                    gl_dynamicBG_Iitems.Clear();
                }
                catch
                {
                }

                // The new collection is replaced immediately by Manipulate_GL_Items, so
                // manipulate_gl_items is that bound collection. List view position idx_invisible
                // indexes it directly.
                ObservableCollection<Item> manipulate_gl_items = new ObservableCollection<Item>();
                manipulate_gl_items = Manipulate_GL_Items;
                int idx_invisible = 0;

                // *** select n-1, n, n+1 items
                foreach (System.Windows.Controls.ListViewItem item in ViewClass.GetListViewItemsFromList(listView_GL))
                {
                    // *** If selected, then select this index, this index - 1, and this index + 1
                    if (item.IsSelected == true)
                    {
                        // This is the previous neighbour. When the selected entry is at position
                        // 0, index -1 throws ArgumentOutOfRangeException. The empty catch skips
                        // it, so the list starts with the selected entry: selection at 0 gives [0,
                        // 1], and selection at 3 gives [2, 3, 4].
                        DynamicBGItem db1 = new DynamicBGItem();

                        try
                        {
                            db1 = new DynamicBGItem
                            {
                                DynamicBgImageSource = manipulate_gl_items[idx_invisible - 1].BgImageSource,
                                DynamicBgLGBrush = manipulate_gl_items[idx_invisible - 1].LGBrush,
                                DynamicBgImageType = manipulate_gl_items[idx_invisible - 1].ImageType,
                                DynamicBgIdentificationCode = manipulate_gl_items[idx_invisible - 1].IdentificationCode,
                                DynamicBackgroundSetting = manipulate_gl_items[idx_invisible - 1].BackgroundSetting
                            };

                            // When BackgroundSetting is true, the BgImageSource already assigned
                            // is kept. Otherwise an entry with ImageType "0" and an empty
                            // IdentificationCode shows Default_ImageSource as its background
                            // instead.
                            try
                            {
                                // *** method to set background from bg - color or image - when the changes been made in the "Manage Background Color & Background Image"
                                if (db1.DynamicBackgroundSetting)
                                {
                                    db1.DynamicBgImageSource = manipulate_gl_items[idx_invisible - 1].BgImageSource;
                                }
                                else
                                {
                                    if (manipulate_gl_items[idx_invisible - 1].ImageType == "0" && manipulate_gl_items[idx_invisible - 1].IdentificationCode == "")
                                    {
                                        db1.DynamicBgImageSource = manipulate_gl_items[idx_invisible - 1].Default_ImageSource;
                                    }
                                }
                            }
                            catch (Exception Ex)
                            {
                                Console.WriteLine(Ex.Message);
                            }
                                

                            gl_dynamicBG_Iitems.Add(db1);
                        }
                        catch
                        {

                        }


                        // The selected entry has no catch of its own. If this index fails, control
                        // jumps to the outer catch, and bStartBGAnimation is not set.
                        db1 = new DynamicBGItem
                        {
                            DynamicBgImageSource = manipulate_gl_items[idx_invisible].BgImageSource,
                            DynamicBgLGBrush = manipulate_gl_items[idx_invisible].LGBrush,
                            DynamicBgImageType = manipulate_gl_items[idx_invisible].ImageType,
                            DynamicBgIdentificationCode = manipulate_gl_items[idx_invisible].IdentificationCode,
                            DynamicBackgroundSetting = manipulate_gl_items[idx_invisible].BackgroundSetting
                        };

                        try
                        {
                            // *** method to set background from bg - color or image - when the changes been made in the "Manage Background Color & Background Image"
                            if (db1.DynamicBackgroundSetting)
                            {
                                db1.DynamicBgImageSource = manipulate_gl_items[idx_invisible].BgImageSource;
                            }
                            else
                            {
                                if (manipulate_gl_items[idx_invisible].ImageType == "0" && manipulate_gl_items[idx_invisible].IdentificationCode == "")
                                {
                                    db1.DynamicBgImageSource = manipulate_gl_items[idx_invisible].Default_ImageSource;
                                }
                            }
                        }
                        catch (Exception Ex)
                        {
                            Console.WriteLine(Ex.Message);
                        }

                        gl_dynamicBG_Iitems.Add(db1);

                        try
                        {
                            // This is the next neighbour. When the selected entry is last, the
                            // index is out of range, the empty catch skips it, and the list ends
                            // with the selected entry.
                            db1 = new DynamicBGItem
                            {
                                DynamicBgImageSource = manipulate_gl_items[idx_invisible + 1].BgImageSource,
                                DynamicBgLGBrush = manipulate_gl_items[idx_invisible + 1].LGBrush,
                                DynamicBgImageType = manipulate_gl_items[idx_invisible + 1].ImageType,
                                DynamicBgIdentificationCode = manipulate_gl_items[idx_invisible + 1].IdentificationCode,
                                DynamicBackgroundSetting = manipulate_gl_items[idx_invisible + 1].BackgroundSetting
                            };

                            try
                            {
                                // *** method to set background from bg - color or image - when the changes been made in the "Manage Background Color & Background Image"
                                if (db1.DynamicBackgroundSetting)
                                {
                                    db1.DynamicBgImageSource = manipulate_gl_items[idx_invisible + 1].BgImageSource;
                                }
                                else
                                {
                                    if (manipulate_gl_items[idx_invisible + 1].ImageType == "0" && manipulate_gl_items[idx_invisible + 1].IdentificationCode == "")
                                    {
                                        db1.DynamicBgImageSource = manipulate_gl_items[idx_invisible + 1].Default_ImageSource;
                                    }
                                }
                            }
                            catch (Exception Ex)
                            {
                                Console.WriteLine(Ex.Message);
                            }

                            gl_dynamicBG_Iitems.Add(db1);
                        }
                        catch
                        {
                        }

                        // *** keep the selected background item
                        dbg_keep = gl_dynamicBG_Iitems[idx_invisible > 0 ? 1 : 0];

                        // dbg_keep, set just above, takes position 1 when there is a previous
                        // neighbour and 0 otherwise. In both cases that is the selected entry.
                        // Only the first selected list view item is processed.
                        break;
                    }

                    // The counter advances only past unselected items, so at the selected item it
                    // equals that item's position.
                    idx_invisible++;
                }

                // With more than two entries, strKeepOldSelectedId is cleared. bStartBGAnimation
                // is then set even when no item was selected, in which case gl_dynamicBG_Iitems
                // stays empty.
                if(Manipulate_GL_Items.Count > 2)
                {
                    strKeepOldSelectedId = "";
                }

                // *** start the animatiojn, to animate the BG
                bStartBGAnimation = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
