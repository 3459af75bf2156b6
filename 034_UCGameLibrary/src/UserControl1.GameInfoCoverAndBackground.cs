/*
 * Handlers that let the user switch a game's cover between its default image and a chosen file,
 * reset its background to the default, and cycle custom backgrounds on a timer. Each handler finds
 * the game named in uc_gp_game_name by a case-insensitive Id match, first in glItems, then in
 * GL_Items, then in the carousel collection Manipulate_GL_Items, and updates the matches. It then
 * rebinds or edits the carousel shown in listView_GL, repositions its items through left margins
 * on the dispatcher, and rebinds uc_gl_itemcontrols. ManipulateMainGameLibraryItemsToLoop builds
 * the carousel window with wrap-around neighbours and sets lv_gl_default_focus_index. The
 * custom-cover handler opens a modal file dialog, writes registry flags and sends mode commands
 * through SharedData.API before it, and undoes them after it whichever way the dialog closes.
 */
using NamedPipeClientLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace UC_GameLibrary
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        //bFormPage 1 : Game Library
        //2 : Add Game
        //3 : Update Game

        #region 自定義背景 自動播放

        private void Dt_bg_dynamic_custom_timer_Tick(object sender, EventArgs e)
        {
            // Runs on each tick of the custom-background timer. Cycling needs two or more custom
            // backgrounds, so a null list or a single image leaves the current background as it
            // is.
            if (_customBgPaths != null && _customBgPaths.Count > 1)
            {
                // The index wraps around: with three paths and the index at 2, the next tick gives
                // (2 + 1) % 3 = 0, back to the first image.
                _currentCustomBgIndex = (_currentCustomBgIndex + 1) % _customBgPaths.Count;
                // A null item together with an explicit image source makes UpdateBackground show
                // this custom image rather than one taken from a game item.
                UpdateBackground(null, _customBgPaths[_currentCustomBgIndex].CustomBGAutoPlayImageSource);
            }
        }

        #endregion 自定義背景 自動播放

        #region 呼叫 Listbox 匯入方法

        /// <summary>
        /// Manipulate Main GameLibrary Items;
        /// </summary>
        /// <param name="gL_Items">GameLibraryItems</param>
        private ObservableCollection<Item> ManipulateMainGameLibraryItemsToLoop(ObservableCollection<Item> gL_Items)
        {
            // Builds the collection that listView_GL shows and sets lv_gl_default_focus_index to
            // the slot that starts focused. The branch depends on the count of the GL_Items field,
            // while the slicing uses the passed list; both calls in this file pass GL_Items.
            manipulateItem = new List<Item>();
            manipulateItem = gL_Items.ToList();

            List<Item> new_manipulateItem = new List<Item>();

            //Manipulate Data To Loop
            if (GL_Items.Count >= 5)
            {
                // With five or more items the result has seven entries: the last item, the first
                // five, and the item after the fifth, with slot 2 focused. For example, items A to
                // H give H, A, B, C, D, E, F.
                lv_gl_default_focus_index = 2;
                new_manipulateItem = manipulateItem.GetRange(0, 5);
                Item item = new Item();
                new_manipulateItem.Add(item);//GameLibrary item
                item = new Item();
                new_manipulateItem.Insert(0, item);//GameLibrary item
                // The leading placeholder is overwritten with the list's final item, so the
                // carousel wraps and the entry to the left of the first game is the last one.
                new_manipulateItem[0] = manipulateItem[manipulateItem.Count - 1];
                //Get Index

                int index = GL_Items.ToList().FindIndex((Item r) => r.Id == new_manipulateItem[new_manipulateItem.Count - 2].Id);

                // index is the position in GL_Items of the fifth shown item. When that entry has
                // IdentificationCode "add game", the trailing neighbour wraps to GL_Items[0];
                // otherwise it is the next entry in GL_Items.
                if (GL_Items[index].IdentificationCode == "add game") //Add a last item
                {
                    new_manipulateItem[new_manipulateItem.Count - 1] = GL_Items[0];
                }
                else
                {
                    new_manipulateItem[new_manipulateItem.Count - 1] = GL_Items[index + 1];
                }

                Manipulate_GL_Items = new ObservableCollection<Item>(new_manipulateItem);
            }
            else
            {
                // Below five items no wrap-around neighbours are added. The result holds every
                // item of the passed list in the same order, with slot 1 focused.
                lv_gl_default_focus_index = 1;
                new_manipulateItem = manipulateItem.GetRange(0, manipulateItem.Count);
                Manipulate_GL_Items = new ObservableCollection<Item>(new_manipulateItem);
            }
            // The field Manipulate_GL_Items is assigned as well, so a caller that stores the
            // return value in it ends up with the same new instance.
            return Manipulate_GL_Items;
        }

        #endregion 呼叫 Listbox 匯入方法

        private void Listbox_addgame_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        #region Radio Button Click

        #region ListBox Item after selected, Double Click Event

        private void Uc_gl_itemcontrols_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion ListBox Item after selected, Double Click Event

        #region 選擇「預設值」按鈕

        /// <summary>
        /// Handler for the default cover radio button. It resets the cover of the game named in
        /// uc_gp_game_name to its default image in all three collections, updates the preview on
        /// the game page, then refreshes listView_GL and uc_gl_itemcontrols. _index and
        /// _index_manipulate record where the game sits in GL_Items and in the carousel.
        /// _index_manipulate stays -1 when the carousel does not hold the game, and that skips the
        /// slot replacement further down.
        /// </summary>
        private void Uc_gp_gi_gamecover_default_radiobtn_Click(object sender, RoutedEventArgs e)
        {
            int _index = 0;

            int index = 0;
            int _index_manipulate = -1;

            // aa holds the gradient brush computed from the default image. It is computed once,
            // from the glItems entry, and then assigned to the matching entries in the other two
            // collections.
            LinearGradientBrush aa = null;
            #region 更新圖片預設背景

            try
            {
                //Game Library Items
                int abd = 0;
                // The lookups are nested: GL_Items is searched only after the game is found in
                // glItems, and the carousel only after it is found in GL_Items. A game missing
                // from an outer collection leaves the inner ones untouched.
                foreach (Item item in glItems)
                {
                    if (item.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                    {
                        item.GameCover = false;
                        // abd counts alongside the foreach, so glItems[abd] is the same element as
                        // item.
                        item.ImageSource = glItems[abd].Default_ImageSource;
                        try
                        {
                            // The brush colour comes from the default image file. The UriSource
                            // AbsolutePath is percent-decoded (for example %20 becomes a space) to
                            // give a file path for CalculateIconColor. A failure is only written
                            // to the console, and the item keeps its previous brush.
                            aa = CalculateIconColor(Uri.UnescapeDataString(glItems[abd].Default_ImageSource.UriSource.AbsolutePath));
                            item.LGBrush = aa;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                        //GL_Items
                        int a = 0;
                        foreach (Item abssd in GL_Items)
                        {
                            if (abssd.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                            {
                                abssd.GameCover = false;
                                abssd.ImageSource = GL_Items[a].Default_ImageSource;
                                try
                                {
                                    abssd.LGBrush = aa;
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                                // _index is the game's position in GL_Items. On pages other than
                                // the library it selects the entry that goes back into the
                                // carousel slot.
                                _index = a;
                                //Manipulate_GL_Items Items
                                int r = 0;
                                foreach (Item r1 in Manipulate_GL_Items)
                                {
                                    if (r1.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                                    {
                                        r1.GameCover = false;
                                        r1.ImageSource = GL_Items[a].Default_ImageSource;
                                        try
                                        {
                                            r1.LGBrush = aa;
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(ex.Message);
                                        }
                                        // Records the carousel slot so that the branch for other
                                        // pages can replace it with the GL_Items entry.
                                        _index_manipulate = r;
                                        // Each search stops at its first match, so with duplicate
                                        // Ids only the first entry in each collection changes.
                                        break;
                                    }
                                    r++;
                                }

                                // Game page preview: for an entry whose ImageType is not "1", the
                                // full cover image is hidden and the default image is shown as an
                                // icon over the item's gradient brush. For ImageType "1", the
                                // default image fills the cover image control.
                                if (GL_Items[a].ImageType != "1")
                                {
                                    uc_gp_gi_gameCover_img.Visibility = Visibility.Hidden;
                                    uc_gp_gi_gameCover_icon_img.Source = GL_Items[a].Default_ImageSource;
                                    uc_gp_gi_gameCover_icon_img_bg.Background = GL_Items[a].LGBrush;
                                }
                                else
                                {
                                    uc_gp_gi_gameCover_img.Visibility = Visibility.Visible;
                                    uc_gp_gi_gameCover_img.Source = GL_Items[a].Default_ImageSource;
                                }
                                break;
                            }
                            a++;
                        }
                        break;
                    }
                    abd++;
                }

                #region LisvView Refresh:大圖顯示Backing + LIstView Animation

                #region 清除現行暫存 + 執行新動畫

                // item1 is a blank Item that only fills a carousel slot for a moment while the
                // slot is removed and reinserted.
                Item item1 = new Item();

                // The selection is saved because clearing or rebinding the list resets
                // SelectedIndex. It is restored after each rebuild below.
                int index_selected = listView_GL.SelectedIndex;//記錄目前選項。
                // A carousel of five or more entries is kept and updated in place. A smaller one
                // is rebuilt from GL_Items by ManipulateMainGameLibraryItemsToLoop and laid out
                // again.
                if (Manipulate_GL_Items.Count >= 5)
                {
                    // bFormPage 1 is the library page, as the class comment lists. There the
                    // carousel is cleared and refilled with the same objects, so bound views
                    // generate new containers and show the changed cover, brush and flags.
                    if (bFormPage == 1)//Form Main Page
                    {
                        Console.WriteLine(string.Format("Default() 1: {0}..........", listView_GL.SelectedIndex));
                        var tempList = Manipulate_GL_Items.ToList();
                        Manipulate_GL_Items.Clear();
                        foreach (var item in tempList)
                        {
                            Manipulate_GL_Items.Add(item);
                        }
                        // Items.Refresh runs synchronously through the application dispatcher.
                        // InitialSelectedIndexLVItem is queued at ContextIdle, so it runs after
                        // the refreshed containers have been laid out.
                        Application.Current.Dispatcher.Invoke(() => //需Ｃ跨執行緒存取
                        {
                            this.listView_GL.Items.Refresh();
                        });

                        listView_GL.SelectedIndex = index_selected;
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            InitialSelectedIndexLVItem();
                        }, DispatcherPriority.ContextIdle);
                        Console.WriteLine(string.Format("Default() 2: {0}..........", listView_GL.SelectedIndex));
                    }
                    else
                    {
                        // On the other pages only the game's own slot changes. It is removed, a
                        // blank Item is inserted and then overwritten with the GL_Items entry,
                        // which raises remove, add and replace notifications for that one
                        // position.
                        if (_index_manipulate >= 0)
                        {
                            Manipulate_GL_Items.RemoveAt(_index_manipulate);
                            Manipulate_GL_Items.Insert(_index_manipulate, item1);
                            Manipulate_GL_Items[_index_manipulate] = GL_Items[_index];//更新資料
                        }

                        // The container for the saved selection is fetched now, before the queued
                        // animation runs.
                        ListViewItem myListViewItem = (ListViewItem)(listView_GL.ItemContainerGenerator.ContainerFromIndex(index_selected));
                        #region 取消上次動畫

                        // A zero-duration ThicknessAnimation, queued at Loaded priority, moves the
                        // selected item's left margin to 1661.5 at once. Starting it on
                        // MarginProperty replaces any animation still running there. 1661.5 is
                        // also the margin the layout below gives a selected item in slots 0 to 3.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            myListViewItem.ApplyTemplate(); // this is important when you have a template that contains storyboard which is used in the animation below
                            double dd = 1661.5;
                            ThicknessAnimation animation = new ThicknessAnimation();
                            animation.To = new Thickness(dd, 0, 0, 0);
                            animation.Duration = TimeSpan.Zero;
                            myListViewItem.BeginAnimation(ListViewItem.MarginProperty, animation);
                        }, DispatcherPriority.Loaded);

                        #endregion 取消上次動畫

                        listView_GL.SelectedIndex = index_selected;
                    }
                }
                else
                {
                    //正常初始資料沒有７個，應該是５個
                    Manipulate_GL_Items = ManipulateMainGameLibraryItemsToLoop(GL_Items);
                    // Clearing ItemsSource before assigning the rebuilt collection makes
                    // listView_GL drop all its containers and generate new ones.
                    listView_GL.ItemsSource = null;
                    listView_GL.ItemsSource = Manipulate_GL_Items;
                    listView_GL.SelectedIndex = index_selected;
                    #region 執行最新動畫

                    // Queued at ContextIdle so that the new containers exist and are laid out
                    // before their margins are set and their templates are searched.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        // This local glItems hides the field and refers to the carousel, so
                        // glItems[index] is the item shown at position index in listView_GL.
                        ObservableCollection<Item> glItems = Manipulate_GL_Items;

                        // The starting margin depends on the saved selection so that the selected
                        // item lands at 1661.5. Selected 2: item 0 at 826, item 1 at 826 + 413 =
                        // 1239, item 2 at 1239 + 422.5 = 1661.5. Selected 0: item 0 takes the
                        // first branch and sits at 1661.5 itself. Any selection above 3 starts
                        // from 1239.
                        double dd_ = 1239;
                        if (index_selected == 0)
                        {
                            dd_ = 1661.5;
                        }
                        else if (index_selected == 3)
                        {
                            dd_ = 413;
                        }
                        else if (index_selected == 2)
                        {
                            dd_ = 826;
                        }

                        index = 0;
                        // Margins add up from item to item. The first item gets the starting
                        // value, the selected one adds 422.5, the one after it adds 593.5, and
                        // each other item adds 413. With selection 1 and four items, the margins
                        // are 1239, 1661.5, 2255 and 2668.
                        foreach (ListViewItem myListViewItem in ViewClass.GetListViewItemsFromList(listView_GL))
                        {
                            //在此程式碼中，左側第一項是最上層，到最右項為最底層
                            if (index == 0)
                            {
                                myListViewItem.Margin = new Thickness(dd_, 0, 0, 0);
                            }
                            else if (index == listView_GL.SelectedIndex)
                            {
                                dd_ += 422.5;
                                myListViewItem.Margin = new Thickness(dd_, 0, 0, 0);
                            }
                            else if (index == (listView_GL.SelectedIndex + 1))
                            {
                                dd_ += 593.5;
                                myListViewItem.Margin = new Thickness(dd_, 0, 0, 0);
                            }
                            else
                            {
                                dd_ += 413;
                                myListViewItem.Margin = new Thickness(dd_, 0, 0, 0);
                            }

                            #region Refresh ConentPresentor item

                            // The template is chosen again through the item's
                            // ContentTemplateSelector, so that named elements can be found with
                            // FindName inside this container's ContentPresenter.
                            ContentPresenter contentpresent = FindVisualChild<ContentPresenter>(myListViewItem);
                            DataTemplate dt = myListViewItem.ContentTemplateSelector.SelectTemplate(myListViewItem.Content, contentpresent) as DataTemplate;

                            #region 獲取 Glite 與 cgp Refresh

                            /// 在 Listbox Item插入方式
                            if (index == listView_GL.SelectedIndex)
                            {
                                // Only the selected item is resized. Which names are looked up
                                // depends on the item's kind, and each branch reads only the
                                // elements it sizes.
                                try
                                {
                                    // Library and "add game" entries look up _ClipPathImageGL and
                                    // the _GlLvItem text. Entries with ImageType "1" or a custom
                                    // GameCover look up _ClipPathImage and
                                    // _ClipPathImage_ForTransparent. All other entries look up the
                                    // bd_bg_color border and _ClipPathImage_Grid.
                                    if (glItems[index].IdentificationCode == "game library" || glItems[index].IdentificationCode == "add game")
                                    {
                                        Grid myGliteGrid = (Grid)dt.FindName("lV_GL_ListViewItem", contentpresent);
                                        Image myClipPathImage = (Image)dt.FindName("_ClipPathImageGL", contentpresent);

                                        TextBlock myGlTextBlock = (TextBlock)dt.FindName("_GlLvItem", contentpresent);

                                        #region 處理尺寸

                                        //Glite 小圖處理 560 * 261
                                        myGliteGrid.Width = 560 * (2400 / 1440);
                                        myGliteGrid.Height = 261 * (2400 / 1440);
                                        myClipPathImage.Height = 150 * (2400 / 1440);
                                        myClipPathImage.Width = 150 * (2400 / 1440);

                                        //字體大小
                                        myGlTextBlock.FontSize = 30 * (2400 / 1440);
                                        myGlTextBlock.Margin = new Thickness(0, 0, 0, 48 * (2400 / 1440));

                                        #endregion 處理尺寸
                                    }
                                    else if (glItems[index].ImageType == "1" || glItems[index].GameCover)
                                    {
                                        Grid myGliteGrid = (Grid)dt.FindName("lV_GL_ListViewItem", contentpresent);
                                        Image myClipPathImage = (Image)dt.FindName("_ClipPathImage", contentpresent);
                                        TextBlock myidtextBlock = (TextBlock)dt.FindName("_GlLvItem", contentpresent);
                                        //Glite_cgpBack_Transparent
                                        Image myBackImage = (Image)dt.FindName("_ClipPathImage_ForTransparent", contentpresent);

                                        #region 處理尺寸

                                        //Glite 小圖處理 560 * 261
                                        myGliteGrid.Width = 560 * (2400 / 1440);
                                        myGliteGrid.Height = 261 * (2400 / 1440);
                                        myClipPathImage.Height = 150 * (2400 / 1440);
                                        myClipPathImage.Width = 150 * (2400 / 1440);

                                        //Border
                                        myBackImage.Width = 560 * (2400 / 1440);
                                        myBackImage.Height = 261 * (2400 / 1440);

                                        #endregion 處理尺寸
                                    }
                                    else
                                    {
                                        Grid myGliteGrid = (Grid)dt.FindName("lV_GL_ListViewItem", contentpresent);
                                        Border borderDefaultColor = (Border)dt.FindName("bd_bg_color", contentpresent);
                                        Grid _ClipPathImage_Grid = (Grid)dt.FindName("_ClipPathImage_Grid", contentpresent);
                                        TextBlock myidtextBlock = (TextBlock)dt.FindName("_GlLvItem", contentpresent);

                                        #region 處理尺寸

                                        //Glite 小圖處理 560 * 261
                                        myGliteGrid.Width = 560 * (2400 / 1440);
                                        myGliteGrid.Height = 261 * (2400 / 1440);
                                        borderDefaultColor.Width = 560 * (2400 / 1440);
                                        borderDefaultColor.Height = 261 * (2400 / 1440);
                                        _ClipPathImage_Grid.Width = 150 * (2400 / 1440);
                                        _ClipPathImage_Grid.Height = 150 * (2400 / 1440);

                                        #endregion 處理尺寸
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A name the chosen template lacks yields null, and setting
                                    // its size then throws. The exception goes to the console and
                                    // the loop carries on with the next item.
                                    Console.WriteLine(ex.Message);
                                }
                            }

                            #endregion 獲取 Glite 與 cgp Refresh

                            #endregion Refresh ConentPresentor item

                            index++;
                        }

                        //最訂部讀取
                        if (GL_Items.Count > 1 || listView_GL == null)
                        {
                            ObservableCollection<Item> selectedGlItems = Manipulate_GL_Items;

                            // The header shows the selected carousel entry's Id in upper case. For
                            // library and "add game" entries the
                            // grid_gl_listView_bigF2_second_part_for_manipulate panel is also made
                            // fully transparent.
                            if (selectedGlItems[listView_GL.SelectedIndex].IdentificationCode == "game library" || selectedGlItems[listView_GL.SelectedIndex].IdentificationCode == "add game")
                            {
                                grid_gl_listView_bigF2_second_part_for_manipulate.Opacity = 0;
                            }
                            gl_listview_big_game_txtF2_second_part.Text = selectedGlItems[listView_GL.SelectedIndex].Id.ToUpper();
                        }
                    }, DispatcherPriority.ContextIdle);

                    #endregion 執行最新動畫
                }
                #endregion 清除現行暫存 + 執行新動畫
                #region ItemControl Refresh

                if (uc_gl_itemcontrols != null)
                {
                    uc_gl_itemcontrols.ItemsSource = null;
                }

                // uc_gl_itemcontrols is rebound to glItems after its source was cleared, so every
                // item is generated again with the edited values. The template selector is fetched
                // again from resources.
                uc_gl_itemcontrols.ItemsSource = glItems;
                uc_gl_itemcontrols.ItemTemplateSelector = FindResource("ucgl_DataTemplateSelector") as DataTemplateSelector;
                foreach (var item in uc_gl_itemcontrols.Items)
                {
                    ListBoxItem myListBoxItem1 = (ListBoxItem)(uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(item));

                    ContentPresenter contentPresenter = FindVisualChild<ContentPresenter>(myListBoxItem1);
                    DataTemplate dataTemplate = uc_gl_itemcontrols.ItemTemplateSelector.SelectTemplate(item, myListBoxItem1);
                }
                // UpdateLayout forces a synchronous layout pass, so the regenerated items are
                // measured before the handler returns.
                uc_gl_itemcontrols.UpdateLayout();

                #endregion ItemControl Refresh

                #endregion LisvView Refresh:大圖顯示Backing + LIstView Animation
            }
            catch (Exception ex)
            {
                // Any exception from the lookups or refreshes above ends the handler and goes to
                // the log file through LoggerToFile.
                LoggerToFile.WriteAsync("glItems[uc_gl_itemcontrols.SelectedIndex] failed: " + ex.Message + ".");
            }

            #endregion 更新圖片預設背景
        }

        #endregion 選擇「預設值」按鈕

        #region 選擇「自訂」按鈕

        /// <summary>
        /// Handler for the custom cover radio button. Before the modal file dialog opens, DialogOP
        /// is written as "1" and, unless DeviceStatusUserSet reads "0", a GoToDesktopMode command
        /// is sent. Both are undone on accept and on cancel. An accepted file becomes the game's
        /// cover in all three collections, followed by the same carousel refresh as in the default
        /// handler.
        /// </summary>
        private void Uc_gp_gi_gamecover_custom_radiobtn_Click(object sender, RoutedEventArgs e)
        {
            string GotoDesktopMode_Str = "";
            bool bResult = false;
            #region GoToDesktopMode

            try
            {
                // If the read throws, GotoDesktopMode_Str stays empty, which is not "0", so the
                // mode switch below still happens.
                GotoDesktopMode_Str = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", "1").ToString();
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("GetRegValue failed:" + ex.Message + ".");
            }
            // DialogOP is written through the named pipe client under the LocalMachine root.
            // bResult only records whether the write reported success and is logged; the flow
            // continues either way.
            bResult = NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\", "DialogOP", "1");
            LoggerToFile.WriteAsync(string.Format("Set DialogOP 1 before OP: {0}.", bResult));
            if ("0" != GotoDesktopMode_Str)
            {
                // The command and its reply travel as UTF-8 bytes over the "ControlMode" channel
                // of SharedData.API. The decoded reply is only logged.
                byte[] b3 = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToDesktopMode"));
                String str1 = Encoding.UTF8.GetString(b3);
                LoggerToFile.WriteAsync("GoToDesktopMode command returns: " + str1);
            }

            #endregion GoToDesktopMode
            // ShowDialog blocks until the dialog closes, and setting the main window as owner
            // keeps the dialog above it.
            _wnd_openDialog = new WndOpenDialog(2);
            _wnd_openDialog.Owner = Application.Current.MainWindow;
            _wnd_openDialog.ShowDialog();

            // bResult on the dialog is nullable; GetValueOrDefault treats null like false, so both
            // count as cancel.
            if (_wnd_openDialog.bResult.GetValueOrDefault())
            {
                // On accept, DialogOP is reset to "0" and the mode command is reversed before any
                // item is touched, the same as on the cancel path below.
                bResult = NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\", "DialogOP", "0");
                LoggerToFile.WriteAsync(string.Format("Set DialogOP 1 before OP: {0}.", bResult));
                #region RetunPELRAVELMode

                if ("0" != GotoDesktopMode_Str)
                {
                    byte[] b3 = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToPELRAVELMode"));
                    String str1 = Encoding.UTF8.GetString(b3);
                    LoggerToFile.WriteAsync("GoToPELRAVELMode command returns: " + str1);
                }

                #endregion RetunPELRAVELMode

                string imagePath = _wnd_openDialog.filename;
                // The chosen file is loaded with LoadAnimationFrame. That one image source object
                // is then assigned to the game in all three collections.
                var imageSource = LoadAnimationFrame(imagePath, true);

                #region 圖片來源處理

                try
                {
                    // abd ends as the game's index in GL_Items and index_manip as its carousel
                    // slot, or -1 if the carousel lacks it. Both are used for the slot swap on
                    // pages other than the library.
                    int abd = 0;

                    int b = 0;
                    int index_manip = -1;

                    int l = 0;
                    //Game Library Items
                    foreach (Item item in glItems)
                    {
                        if (item.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                        {
                            // Only GameCover and ImageSource change here; unlike the default
                            // handler, no gradient brush is computed.
                            item.GameCover = true;
                            item.ImageSource = imageSource;
                            int a = 0;
                            foreach (Item gameItem in GL_Items)
                            {
                                if (gameItem.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                                {
                                    GL_Items[a].GameCover = true;
                                    GL_Items[a].ImageSource = imageSource;
                                    abd = a;
                                    //Manipulate_GL_Items
                                    foreach (Item item3 in Manipulate_GL_Items)
                                    {
                                        if (item3.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                                        {
                                            item3.GameCover = true;
                                            item3.ImageSource = imageSource;
                                            // b keeps counting across the match, so index_manip is
                                            // the game's slot in the carousel. It stays -1 if the
                                            // game is not there.
                                            index_manip = b;
                                            break;
                                        }
                                        b++;
                                    }

                                    break;
                                }
                                a++;
                            }

                            #region 右上角儲存路徑     

                            try
                            {
                                // Path.GetFileName keeps only the file name, so a path ending in
                                // \covers\game.png shows game.png. If the call throws, the text is
                                // cleared.
                                uc_gp_gi_gamecover_custom_txt.Text = Path.GetFileName(imagePath);
                            }
                            catch (Exception bda)
                            {
                                uc_gp_gi_gamecover_custom_txt.Text = "";
                                Console.WriteLine(bda.Message);
                            }

                            #endregion       

                            // The game page preview shows the full cover image for a custom cover,
                            // whatever the entry's ImageType.
                            uc_gp_gi_gameCover_img.Visibility = Visibility.Visible;
                            uc_gp_gi_gameCover_img.Source = imageSource;
                            break;
                        }
                        l++;
                    }

                    #region LisvView Refresh:大圖顯示Backing + LIstView Animation        

                    #region 清除現行暫存 + 執行新動畫

                    Item item1 = new Item();

                    int index_selected = listView_GL.SelectedIndex;//記錄目前選項。
                    // The carousel refresh follows the default handler. Five or more entries are
                    // updated in place: refilled on the library page, one slot swapped elsewhere.
                    // Fewer entries are rebuilt and laid out again.
                    if (Manipulate_GL_Items.Count >= 5)
                    {
                        if (bFormPage == 1)//Form Main Page
                        {
                            Console.WriteLine(string.Format("Custom() 1: {0}..........", listView_GL.SelectedIndex));
                            var tempList = Manipulate_GL_Items.ToList();
                            Manipulate_GL_Items.Clear();
                            foreach (var item in tempList)
                            {
                                Manipulate_GL_Items.Add(item);
                            }
                            Application.Current.Dispatcher.Invoke(() => //需Ｃ跨執行緒存取
                            {
                                this.listView_GL.Items.Refresh();
                            });

                            listView_GL.SelectedIndex = index_selected;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                InitialSelectedIndexLVItem();
                            }, DispatcherPriority.ContextIdle);

                            Console.WriteLine(string.Format("Custom() 2: {0}..........", listView_GL.SelectedIndex));
                        }
                        else
                        {
                            // The swap puts the GL_Items entry, which now carries the custom
                            // image, back into the game's carousel slot.
                            if (index_manip >= 0)
                            {
                                Manipulate_GL_Items.RemoveAt(index_manip);
                                Manipulate_GL_Items.Insert(index_manip, item1);
                                Manipulate_GL_Items[index_manip] = GL_Items[abd];//更新資料
                            }

                            ListViewItem myListViewItem = (ListViewItem)(listView_GL.ItemContainerGenerator.ContainerFromIndex(index_selected));
                            #region 取消上次動畫

                            // The same zero-duration margin animation as in the default handler
                            // puts the selected item at 1661.5.
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                myListViewItem.ApplyTemplate(); // this is important when you have a template that contains storyboard which is used in the animation below
                                double dd = 1661.5;
                                ThicknessAnimation animation = new ThicknessAnimation();
                                animation.To = new Thickness(dd, 0, 0, 0);
                                animation.Duration = TimeSpan.Zero;
                                myListViewItem.BeginAnimation(ListViewItem.MarginProperty, animation);
                            }, DispatcherPriority.Loaded);

                            #endregion 取消上次動畫

                            listView_GL.SelectedIndex = index_selected;
                        }
                    }
                    else
                    {
                        //正常初始資料沒有７個，應該是５個
                        Manipulate_GL_Items = ManipulateMainGameLibraryItemsToLoop(GL_Items);
                        // The list is unbound and rebound so that containers are generated for the
                        // rebuilt carousel before the layout pass below.
                        listView_GL.ItemsSource = null;
                        listView_GL.ItemsSource = Manipulate_GL_Items;
                        listView_GL.SelectedIndex = index_selected;
                        #region 執行最新動畫

                        // The same cumulative margin layout as in the default handler: for
                        // selections 0 to 3 the selected item lands at a left margin of 1661.5.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            ObservableCollection<Item> glItems = Manipulate_GL_Items;

                            double dd_ = 1239;
                            if (index_selected == 0)
                            {
                                dd_ = 1661.5;
                            }
                            else if (index_selected == 3)
                            {
                                dd_ = 413;
                            }
                            else if (index_selected == 2)
                            {
                                dd_ = 826;
                            }

                            int index = 0;
                            foreach (ListViewItem myListViewItem in ViewClass.GetListViewItemsFromList(listView_GL))
                            {
                                //在此程式碼中，左側第一項是最上層，到最右項為最底層
                                if (index == 0)
                                {
                                    myListViewItem.Margin = new Thickness(dd_, 0, 0, 0);
                                }
                                else if (index == listView_GL.SelectedIndex)
                                {
                                    dd_ += 422.5;
                                    myListViewItem.Margin = new Thickness(dd_, 0, 0, 0);
                                }
                                else if (index == (listView_GL.SelectedIndex + 1))
                                {
                                    dd_ += 593.5;
                                    myListViewItem.Margin = new Thickness(dd_, 0, 0, 0);
                                }
                                else
                                {
                                    dd_ += 413;
                                    myListViewItem.Margin = new Thickness(dd_, 0, 0, 0);
                                }

                                #region Refresh ConentPresentor item

                                ContentPresenter contentpresent = FindVisualChild<ContentPresenter>(myListViewItem);
                                DataTemplate dt = myListViewItem.ContentTemplateSelector.SelectTemplate(myListViewItem.Content, contentpresent) as DataTemplate;

                                #region 獲取 Glite 與 cgp Refresh

                                /// 在 Listbox Item插入方式
                                if (index == listView_GL.SelectedIndex)
                                {
                                    // Only the selected item is resized, using the element names
                                    // that its kind of entry looks up.
                                    try
                                    {
                                        if (glItems[index].IdentificationCode == "game library" || glItems[index].IdentificationCode == "add game")
                                        {
                                            Grid myGliteGrid = (Grid)dt.FindName("lV_GL_ListViewItem", contentpresent);
                                            Image myClipPathImage = (Image)dt.FindName("_ClipPathImageGL", contentpresent);

                                            TextBlock myGlTextBlock = (TextBlock)dt.FindName("_GlLvItem", contentpresent);

                                            #region 處理尺寸

                                            //Glite 小圖處理 560 * 261
                                            myGliteGrid.Width = 560 * (2400 / 1440);
                                            myGliteGrid.Height = 261 * (2400 / 1440);
                                            myClipPathImage.Height = 150 * (2400 / 1440);
                                            myClipPathImage.Width = 150 * (2400 / 1440);

                                            //字體大小
                                            myGlTextBlock.FontSize = 30 * (2400 / 1440);
                                            myGlTextBlock.Margin = new Thickness(0, 0, 0, 48 * (2400 / 1440));

                                            #endregion 處理尺寸
                                        }
                                        else if (glItems[index].ImageType == "1" || glItems[index].GameCover)
                                        {
                                            Grid myGliteGrid = (Grid)dt.FindName("lV_GL_ListViewItem", contentpresent);
                                            Image myClipPathImage = (Image)dt.FindName("_ClipPathImage", contentpresent);

                                            TextBlock myidtextBlock = (TextBlock)dt.FindName("_GlLvItem", contentpresent);
                                            //大圖與背景設定
                                            Image myBackImage = (Image)dt.FindName("_ClipPathImage_ForTransparent", contentpresent);

                                            #region 處理尺寸

                                            //Glite 小圖處理 560 * 261
                                            myGliteGrid.Width = 560 * (2400 / 1440);
                                            myGliteGrid.Height = 261 * (2400 / 1440);
                                            myClipPathImage.Height = 150 * (2400 / 1440);
                                            myClipPathImage.Width = 150 * (2400 / 1440);

                                            //Border
                                            myBackImage.Width = 560 * (2400 / 1440);
                                            myBackImage.Height = 261 * (2400 / 1440);

                                            #endregion 處理尺寸
                                        }
                                        else
                                        {
                                            Grid myGliteGrid = (Grid)dt.FindName("lV_GL_ListViewItem", contentpresent);
                                            Border borderDefaultColor = (Border)dt.FindName("bd_bg_color", contentpresent);
                                            Grid _ClipPathImage_Grid = (Grid)dt.FindName("_ClipPathImage_Grid", contentpresent);
                                            TextBlock myidtextBlock = (TextBlock)dt.FindName("_GlLvItem", contentpresent);

                                            #region 處理尺寸

                                            //Glite 小圖處理 560 * 261
                                            myGliteGrid.Width = 560 * (2400 / 1440);
                                            myGliteGrid.Height = 261 * (2400 / 1440);
                                            borderDefaultColor.Width = 560 * (2400 / 1440);
                                            borderDefaultColor.Height = 261 * (2400 / 1440);
                                            _ClipPathImage_Grid.Width = 150 * (2400 / 1440);
                                            _ClipPathImage_Grid.Height = 150 * (2400 / 1440);

                                            #endregion 處理尺寸
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A missing named element makes the size assignment throw.
                                        // The exception is written to the console and the loop
                                        // continues.
                                        Console.WriteLine(ex.Message);
                                    }
                                }

                                #endregion 獲取 Glite 與 cgp Refresh

                                #endregion Refresh ConentPresentor item

                                index++;
                            }

                            //最訂部讀取
                            if (GL_Items.Count > 1 || listView_GL == null)
                            {
                                ObservableCollection<Item> selectedGlItems = Manipulate_GL_Items;

                                // The upper-cased Id of the selected carousel entry becomes the
                                // header text, and the panel is hidden for library and "add game"
                                // entries.
                                if (selectedGlItems[listView_GL.SelectedIndex].IdentificationCode == "game library" || selectedGlItems[listView_GL.SelectedIndex].IdentificationCode == "add game")
                                {
                                    grid_gl_listView_bigF2_second_part_for_manipulate.Opacity = 0;
                                }
                                gl_listview_big_game_txtF2_second_part.Text = selectedGlItems[listView_GL.SelectedIndex].Id.ToUpper();
                            }
                        }, DispatcherPriority.ContextIdle);

                        #endregion 執行最新動畫
                    }
                    #endregion 清除現行暫存 + 執行新動畫
                    #region ItemControl Refresh

                    if (uc_gl_itemcontrols != null)
                    {
                        uc_gl_itemcontrols.ItemsSource = null;
                    }

                    // uc_gl_itemcontrols is rebound to glItems so it shows the new cover, and
                    // UpdateLayout below measures the regenerated items at once.
                    uc_gl_itemcontrols.ItemsSource = glItems;
                    uc_gl_itemcontrols.ItemTemplateSelector = FindResource("ucgl_DataTemplateSelector") as DataTemplateSelector;
                    foreach (var item in uc_gl_itemcontrols.Items)
                    {
                        ListBoxItem myListBoxItem1 = (ListBoxItem)(uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(item));


                        ContentPresenter contentPresenter = FindVisualChild<ContentPresenter>(myListBoxItem1);
                        DataTemplate dataTemplate = uc_gl_itemcontrols.ItemTemplateSelector.SelectTemplate(item, myListBoxItem1);
                    }
                    uc_gl_itemcontrols.UpdateLayout();

                    #endregion ItemControl Refresh

                    #endregion LisvView Refresh:大圖顯示Backing + LIstView Animation

                }
                catch (Exception ex)
                {
                    // Failures while applying the image or refreshing the views are logged, and
                    // the handler ends.
                    LoggerToFile.WriteAsync("glItems[uc_gl_itemcontrols.SelectedIndex] failed: " + ex.Message + ".");
                }

                #endregion 圖片來源處理
            }
            else
            {
                // On cancel, DialogOP is reset and the mode is restored in the same way as on the
                // accepted path.
                bResult = NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\", "DialogOP", "0");
                LoggerToFile.WriteAsync(string.Format("Set DialogOP 0 before OP: {0}.", bResult));
                #region RetunPELRAVELMode

                if ("0" != GotoDesktopMode_Str)
                {
                    byte[] b3 = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToPELRAVELMode"));
                    String str1 = Encoding.UTF8.GetString(b3);
                    LoggerToFile.WriteAsync("GoToPELRAVELMode command returns: " + str1);
                }

                #endregion RetunPELRAVELMode

                #region 如果之前有該遊戲有自訂圖片，則恢復自訂圖
                // The click has already checked the custom button. If the game has no custom cover
                // yet, the check moves back to the default button so that the buttons match the
                // item. A game that glItems lacks leaves bGameCover false, so default is selected.
                bool bGameCover = false;
                try
                {
                    int index = 0;
                    //Game Library Items
                    foreach (Item item in glItems)
                    {
                        if (item.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                        {
                            bGameCover = item.GameCover;
                            break;
                        }
                        index++;
                    }
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync("glItems[uc_gl_itemcontrols.SelectedIndex] failed: " + ex.Message + ".");
                }

                if (!bGameCover)
                {
                    uc_gp_gi_gamecover_custom_radiobtn.IsChecked = false;
                    uc_gp_gi_gamecover_default_radiobtn.IsChecked = true;
                }
                #endregion
            }
        }

        #endregion 選擇「自訂」按鈕

        #region 顯示背景圖片

        /// <summary>
        /// Handler for the default background radio button. It clears BackgroundSetting and
        /// restores the default background image on the game in glItems, GL_Items and the carousel,
        /// using the same nested lookup as the cover handlers. It then updates the background
        /// preview and redraws the page background from the selected carousel entry.
        /// </summary>
        private void Uc_gp_gi_bgsetting_default_radiobtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Game Library Items
                int index = 0;
                foreach (Item item in glItems)
                {
                    if (item.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                    {
                        item.BackgroundSetting = false;
                        // index counts alongside the foreach, so glItems[index] is the matched
                        // item itself.
                        item.BgImageSource = glItems[index].Default_BgImageSource;
                        //GL_Items
                        int a = 0;
                        foreach (Item item1 in GL_Items)
                        {
                            if (item1.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                            {
                                item1.BackgroundSetting = false;
                                item1.BgImageSource = GL_Items[a].Default_BgImageSource;

                                //Manipulate_GL_Items Items
                                int b = 0;
                                foreach (Item item3 in Manipulate_GL_Items)
                                {
                                    if (item3.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                                    {
                                        item3.BackgroundSetting = false;
                                        item3.BgImageSource = GL_Items[a].Default_BgImageSource;
                                        // Only the carousel entry also gets its brush copied from
                                        // GL_Items, so it shows the same gradient as the library
                                        // entry.
                                        item3.LGBrush = GL_Items[a].LGBrush; ;

                                        break;
                                    }
                                    b++;
                                }
                                // The backing image control is shown only for ImageType "1"
                                // entries. The icon and background sources are set in both cases.
                                if (item1.ImageType == "1")
                                {
                                    uc_gp_gi_backingSetting_img.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    uc_gp_gi_backingSetting_img.Visibility = Visibility.Hidden;
                                }
                                uc_gp_gi_backingSetting_icon_img.Source = GL_Items[a].Default_ImageSource;
                                uc_gp_gi_backingSetting_img.Source = GL_Items[a].Default_BgImageSource;
                                break;
                            }
                            a++;
                        }
                        break;
                    }
                    index++;
                }
                // UpdateBackground receives the selected carousel entry and no explicit image, the
                // reverse of the timer tick. With no selection, SelectedIndex is -1, the indexer
                // throws, and the catch below logs it.
                UpdateBackground(Manipulate_GL_Items[listView_GL.SelectedIndex], null);
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("glItems[uc_gl_itemcontrols.SelectedIndex] failed: " + ex.Message + ".");
            }
        }

        #endregion 顯示背景圖片

        #endregion Radio Button Click
    }
}
