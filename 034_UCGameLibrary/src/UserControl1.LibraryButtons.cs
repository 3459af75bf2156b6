/*
 * Handles the game library's add, sort and delete buttons and keeps a JSON "delete list" of
 * removed games on disk. Deleting is a three-step flow: the delete button shows a checkbox on
 * every game and swaps the side buttons for a confirm button. The confirm button opens the
 * confirmation grid only when a box is ticked, and apply then removes the ticked games and records
 * them. SyncDeleteListOfGameLibrary builds an Item from an AddGameItem and merges it into the same
 * list. Both paths write pathOfDeleteFile and pathOfRTDeleteFile; if a write throws, they send the
 * same JSON to DataCenter.componentLoader as text commands instead. The shortcut helpers read .lnk
 * properties through the Windows Script Host COM object.
 */
using IWshRuntimeLibrary;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using File = System.IO.File;
using FileSystemWatcher = System.IO.FileSystemWatcher;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using ProgressBar = System.Windows.Controls.ProgressBar;

namespace UC_GameLibrary
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : System.Windows.Controls.UserControl
    {

        #region (１)初始化ＵＳ／ＰＡＴＨ

        /// <summary>
        /// 將額外資訊放至原本的遊戲清單
        /// </summary>
        /// <param name="agi"></param>
        private void SyncDeleteListOfGameLibrary(AddGameItem agi)
        {
            // If anything inside the try throws, target keeps whatever was assigned so far (a
            // blank Item if the initializer itself fails), and that value still goes into the
            // delete list below.
            Item target = new Item();
            try
            {
                // Both dates are formatted with the en-US culture, so the stored text has the same
                // month/day/year form whatever the machine's locale is.
                target = new Item
                {
                    Id = agi.Name,
                    FileExePath = agi.FileExecutionPath,
                    ImageSource = agi.GameIconImage,
                    BgImageSource = agi.GameBGImage,
                    Default_ImageSource = agi.Default_GameIconImage,
                    Default_BgImageSource = agi.Default_GameBGImage,
                    CreateDate = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US")),
                    LastExecuteDate = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US")),
                    Publisher = agi.Publisher,
                    ImageType = agi.ImageType,
                    LGBrush = agi.LGBrush,
                    WorkPath = agi.FileWorkPath
                };

                // For image type "0" the default icon wins when there is one; otherwise the game
                // icon becomes both the current and the default icon. The background is forced to
                // its default, the cover and background flags are cleared, and the brush is
                // recomputed from the icon file.
                if(target.ImageType == "0")
                {
                    if (agi.Default_GameIconImage != null)
                    {
                        target.ImageSource = agi.Default_GameIconImage;
                    }
                    else
                    {
                        target.ImageSource = agi.GameIconImage;
                        target.Default_ImageSource = agi.GameIconImage;
                    }

                    target.BgImageSource = agi.Default_GameBGImage;
                    target.GameCover = false;
                    target.BackgroundSetting = false;

                    try
                    {
                        // The path stays empty when neither icon exists, so File.Exists fails and
                        // target keeps the LGBrush copied from agi.
                        string path = "";

                        if (target.ImageSource != null)
                        {
                            // UnescapeDataString turns percent escapes in the URI path back into
                            // plain characters, so a space stored as %20 matches the real file
                            // name.
                            path = System.Uri.UnescapeDataString(target.ImageSource.UriSource.AbsolutePath);
                        }
                        else if (agi.GameIconImage != null)
                        {
                            path = System.Uri.UnescapeDataString(agi.GameIconImage.UriSource.AbsolutePath);
                        }

                        if (path.Contains("file:///"))
                        {
                            path = path.Replace("file:///", "");
                        }

                        // The colour is only computed from a file that exists. Any exception here,
                        // such as a null UriSource, is swallowed and leaves the copied brush in
                        // place.
                        if (System.IO.File.Exists(path))
                        {
                            target.LGBrush = CalculateIconColorInsideClass(path);
                        }

                    }
                    catch (Exception ex) { }
                }

                // Falls back to the default icon when there is no icon or its file is gone. A
                // relative URI throws on AbsolutePath, and that exception is swallowed, so the
                // icon is kept as is.
                try
                {
                    if (target.ImageSource != null)
                    {
                        if (!System.IO.File.Exists(System.Uri.UnescapeDataString(target.ImageSource.UriSource.AbsolutePath)))
                        {
                            target.ImageSource = agi.Default_GameIconImage;
                        }
                    }
                    else
                    {
                        target.ImageSource = agi.Default_GameIconImage;
                    }
                }
                catch (Exception ex) { }

                // Applies the same missing-file fallback to the background image, using the
                // default background.
                try
                {
                    if (target.BgImageSource != null)
                    {
                        if (!System.IO.File.Exists(System.Uri.UnescapeDataString(target.BgImageSource.UriSource.AbsolutePath)))
                        {
                            target.BgImageSource = agi.Default_GameBGImage;
                        }
                    }
                    else
                    {
                        target.BgImageSource = agi.Default_GameBGImage;
                    }
                }
                catch (Exception ex) { }
            }
            catch (Exception ex)
            {
            }

            // With an existing delete file, the item is merged into it by Id. Otherwise a new file
            // is created that holds only this item.
            if (File.Exists(pathOfDeleteFile))
            {
                List<ItemSave> existingData = JsonConvert.DeserializeObject<List<ItemSave>>(File.ReadAllText(pathOfDeleteFile, Encoding.UTF8));
                List<Item> appendData = new List<Item>();

                bool exist = false;

                //檢查是否已經存在Runtime Library內
                foreach (var data in existingData)
                {
                    // Matching is by Id alone. A game already in the list only gets its executable
                    // and working paths refreshed, and no second entry is added; break stops at
                    // the first match.
                    if (data.Id == target.Id)
                    {
                        exist = true;
                        data.FileExePath = target.FileExePath;
                        data.WorkPath = target.WorkPath;
                        break;
                    }
                }

                //放入runtime library內
                if (!exist)
                {
                    //新增進刪除清單
                    appendData.Add(target);
                }

                try
                {
                    //存入Runtime Library
                    if (!exist)
                    {
                        //存入runtime files
                        string jsonAppend = JsonConvert.SerializeObject(appendData);
                        // The runtime delete file is overwritten, not appended to. It holds only
                        // the entries added by this call.
                        File.WriteAllText(pathOfRTDeleteFile, jsonAppend, Encoding.UTF8);

                        //save full delete list
                        List<ItemSave> unionItems = JsonConvert.DeserializeObject<List<ItemSave>>(File.ReadAllText(pathOfRTDeleteFile, Encoding.UTF8));

                        // The Id check above already keeps a known game out. Distinct compares
                        // with ItemSave's own equality, so it only drops duplicates that type
                        // treats as equal.
                        existingData = existingData.Concat(unionItems).Distinct().ToList();

                    }

                    //存入完整的delete list
                    string json = JsonConvert.SerializeObject(existingData);
                    // The full list is written even when the game already existed, so the
                    // refreshed paths from the Id match are saved too.
                    File.WriteAllText(pathOfDeleteFile, json, Encoding.UTF8);
                }
                catch (Exception e)
                {
                    // When a file write throws, the same JSON goes to the component loader
                    // instead. "SetRunTimeDeleteData:" carries the new entries and
                    // "SetDeleteData:" carries the merged list, and the failure is logged.
                    if (!exist)
                    {
                        string jsonAppend = JsonConvert.SerializeObject(appendData);
                        //runtime files
                        DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetRunTimeDeleteData:" + jsonAppend));

                        //save full delete list
                        List<ItemSave> unionItems = JsonConvert.DeserializeObject<List<ItemSave>>(jsonAppend);

                        existingData = existingData.Concat(unionItems).Distinct().ToList();

                    }

                    string jsonTemp = JsonConvert.SerializeObject(existingData);
                    //delete list
                    DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetDeleteData:" + jsonTemp));

                    LoggerToFile.WriteAsync("Save delete list failed: " + e.Message + ".");
                }

            }
            else //不存在delete file時的初始化
            {
                // jsonTemp starts empty, so if serialization itself throws, the message sent is
                // "SetDeleteData:" with nothing after it.
                string jsonTemp = "";
                List<Item> outputItems = new List<Item>();
                try
                {
                    outputItems.Add(target);
                    jsonTemp = JsonConvert.SerializeObject(outputItems);
                    File.WriteAllText(pathOfDeleteFile, jsonTemp, Encoding.UTF8);
                }
                catch (Exception e)
                {
                    DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetDeleteData:" + jsonTemp));
                    LoggerToFile.WriteAsync("Save delete list failed: " + e.Message + ".");
                }
            }
        }
        #endregion

        #region (２)常用函式

        #region (２．１)從捷徑取得目標檔案及其相關設定
        // https://stackoverflow.com/questions/5128846/get-target-path-of-a-shortcut-file-in-c
        // AND https://www.codeproject.com/Articles/8108/Execute-basic-shell-actions-from-NET
        /// <summary>
        /// Reads the target of a shortcut 
        /// </summary>
        /// <param name="shortcutPath">The path of a valid .lnk file</param>
        /// <returns>The .lnks target ( the path of the file to which it points ), then any arguments after one space</returns>
        private static string GetShortcutTarget(string shortcutPath)
        {
            // Any failure, such as a path that is not a readable shortcut, is written to the
            // console and returns null, so callers must expect null.
            try
            {
                // CreateShortcut on an existing .lnk path loads its properties. Nothing is written
                // to disk because Save is never called.
                WshShell shell = new WshShell();
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
                // Any arguments follow the target after one space, as the add-game list takes a
                // shortcut. For example, target C:\g.exe and arguments -x give "C:\g.exe -x".
                return string.IsNullOrWhiteSpace(shortcut.Arguments) ? shortcut.TargetPath : shortcut.TargetPath + " " + shortcut.Arguments;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the shortcut's IconLocation, which WSH gives as "file,index" text such as
        /// "C:\g.exe,0", or null on failure.
        /// </summary>
        private static string GetShortcutIconLocation(string shortcutPath)
        {
            try
            {
                WshShell shell = new WshShell();
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);

                return shortcut.IconLocation;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }


        /// <summary>
        /// FullName is the full path of the .lnk file itself, not of its target; the result is null
        /// on failure.
        /// </summary>
        private static string GetShortcutName(string shortcutPath)
        {
            try
            {
                WshShell shell = new WshShell();
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);

                return shortcut.FullName;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }
        #endregion

        #region (２．２)滿版視窗切換時 UI控制項視覺化選項維護
        /// <summary>
        /// true hides the navigation bar and false, the default, shows it. Hidden keeps the bar's
        /// layout space, so the content around it does not shift.
        /// </summary>
        private void HiddenIcBtn(bool v = false)
        {
            if (v)
            {
                uc_gl_navibar.Visibility = Visibility.Hidden;
            }
            else
            {
                uc_gl_navibar.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #endregion


        #region (３)介面變化事件區域

        #region (４)滿版視窗切換時 UI控制項視覺化選項維護

        /// <summary>
        /// Returns early while the sort or add-game panel is open, so only one overlay panel is
        /// shown at a time.
        /// </summary>
        private void Uc_gl_btn_addgame_Click(object sender, RoutedEventArgs e)
        {
            if (uc_gl_grid_sortby.Visibility == Visibility.Visible)
            {
                return;
            }

            if (uc_gl_grid_addgame.Visibility == Visibility.Visible)
            {
                return;
            }

            //確保遊戲鍵是未勾選狀態
            try
            {
                // Clears every add-game checkbox so the panel opens with nothing ticked. An
                // exception on any item ends this loop and is only logged, and the panel still
                // opens.
                foreach (object entry in listbox_addgame.Items)
                {
                    System.Windows.Controls.ListBoxItem lbi = (System.Windows.Controls.ListBoxItem)listbox_addgame.ItemContainerGenerator.ContainerFromItem(entry);
                    System.Windows.Controls.CheckBox lbutton = lbi.Template.FindName("uc_gl_addgame_ckbx", lbi) as System.Windows.Controls.CheckBox;

                    if (lbutton.IsChecked == true)
                    {
                        lbutton.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync(ex.Message);
            }

            // The header message, the panel and the hidden navigation bar are queued on the
            // dispatcher, so they run after this handler returns.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                //讓視窗調整成有標題列顯示狀態
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideHeader"));
                //將Game KEY NAME 遊戲檔 顯示出來
                uc_gl_grid_addgame.Visibility = Visibility.Visible;
                //隱藏需遮蔽的圖示列
                HiddenIcBtn(true);
            }), null);


        }

        /// <summary>
        /// Enters delete mode: it shows and unticks a checkbox on every game, hides the side
        /// buttons, shows the confirm-delete button and moves focus to the first game.
        /// </summary>
        private void Uc_gl_btn_delete_Click(object sender, RoutedEventArgs e)
        {
            if (uc_gl_grid_sortby.Visibility == Visibility.Visible)
            {
                return;
            }

            if (uc_gl_grid_addgame.Visibility == Visibility.Visible)
            {
                return;
            }

            // No delete mode is entered without a list control or with an empty library.
            if (uc_gl_itemcontrols == null)
            {
                return;
            }

            if (uc_gl_itemcontrols.Items.Count == 0)
            {
                return;
            }

            // i walks Items alongside the foreach so that Items[i] is the current entry.
            int i = 0;
            //讓所有的遊戲清單複選框顯示出來
            foreach (var entry in uc_gl_itemcontrols.Items)
            {
                System.Windows.Controls.ListBoxItem listboxitem = (System.Windows.Controls.ListBoxItem)uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[i]);
                var contentPresenter = FindVisualChild<ContentPresenter>(listboxitem);
                // The checkbox lives in a data template, so it is found by asking the item's
                // template selector for the template used with this content. FindName is then
                // called with the item's ContentPresenter as the templated parent.
                var dataTemplate = listboxitem.ContentTemplateSelector.SelectTemplate(listboxitem.Content, contentPresenter);
                System.Windows.Controls.CheckBox ubutton = (System.Windows.Controls.CheckBox)dataTemplate.FindName("uc_gl_chkbox", contentPresenter);

                if (ubutton.IsVisible != true)
                {
                    ubutton.Visibility = Visibility.Visible;
                }

                if (ubutton.IsChecked == true)
                {
                    ubutton.IsChecked = false;
                }

                i++;
            }


            // UpdateLayout forces the newly visible confirm button to be measured and arranged
            // before the rest of this queued work runs.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                //隱藏左側遊戲庫功能項目
                uc_gl_btn_background.Visibility = Visibility.Hidden;
                // The add, delete, scan and background buttons are hidden while delete mode is
                // active; apply or cancel makes them visible again.
                uc_gl_btn_delete.Visibility = Visibility.Hidden;
                uc_gl_btn_addgame.Visibility = Visibility.Hidden;
                uc_gl_btn_scan.Visibility = Visibility.Hidden;

                uc_gl_btn_delete_gl.Visibility = Visibility.Visible;
                uc_gl_btn_delete_gl.UpdateLayout();

                //讓視窗調整成有標題列顯示狀態
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideHeader"));

                //algin the delete popup bar
                uc_gl_popup_delete_navibar.Visibility = Visibility.Visible;

                //隱藏需遮蔽的圖示列
                HiddenIcBtn(true);

                //power saving
                if (uc_gl_itemcontrols == null || uc_gl_itemcontrols.Items.Count == 0)
                {
                    uc_gl_btn_delete_gl.Focus();
                }
                else
                {
                    // Selecting index 0 and focusing its container puts keyboard focus on the
                    // first game. ContainerFromIndex returns null when that container has not been
                    // generated, and then focus is left unchanged.
                    uc_gl_itemcontrols.SelectedIndex = 0;

                    var firstItem = uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromIndex(0) as System.Windows.Controls.ListBoxItem;

                    if (firstItem != null)
                    {
                        firstItem.Focus();
                    }
                }


            }), null);

        }


        /// <summary>
        /// Uses the same guards as the add button, then hides the header and shows the sort panel
        /// directly, without going through the dispatcher.
        /// </summary>
        private void Uc_gl_btn_sortby_Click(object sender, RoutedEventArgs e)
        {
            if (uc_gl_grid_sortby.Visibility == Visibility.Visible)
            {
                return;
            }

            if (uc_gl_grid_addgame.Visibility == Visibility.Visible)
            {
                return;
            }

            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideHeader"));

            //將Game KEY NAME 遊戲檔 顯示出來
            uc_gl_grid_sortby.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the delete confirmation only if at least one game is ticked. The scan stops at the
        /// first ticked box, and with none ticked the click does nothing.
        /// </summary>
        private void Uc_gl_btn_delete_gl_Click(object sender, RoutedEventArgs e)
        {
            if (uc_gl_grid_delete.Visibility == Visibility.Visible)
            {
                return;
            }

            bool isSelected = false;

            int i = 0;
            //檢查是否有勾選的遊戲
            foreach (var entry in uc_gl_itemcontrols.Items)
            {
                System.Windows.Controls.ListBoxItem listboxitem = (System.Windows.Controls.ListBoxItem)uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[i]);
                var contentPresenter = FindVisualChild<ContentPresenter>(listboxitem);
                var dataTemplate = listboxitem.ContentTemplateSelector.SelectTemplate(listboxitem.Content, contentPresenter);
                System.Windows.Controls.CheckBox ubutton = (System.Windows.Controls.CheckBox)dataTemplate.FindName("uc_gl_chkbox", contentPresenter);

                if (ubutton.IsChecked == true)
                {
                    isSelected = true;
                    break;
                }

                i++;
            }

            if (!isSelected)
            {
                return;
            }

            uc_gl_grid_delete.Visibility = Visibility.Visible;
        }

        #region (５)刪除遊戲鍵的刪除按鈕動作
        /// <summary>
        /// Performs the confirmed delete. It records the ticked games in the delete list and
        /// rebuilds the library without them. It also refreshes the add-game list, restores the
        /// normal buttons and header, and resets the background mode when the library ends up
        /// empty.
        /// </summary>
        private void Uc_gl_delete_apply_Click(object sender, RoutedEventArgs e)
        {
            List<Item> outputItems = new List<Item>();
            List<int> listIntTemp = new List<int>();
            List<Item> deleteItems = new List<Item>();

            //創造index的基準編號
            int j = 0;
            // Renumbers every displayed Item's Index to its position, 0 to n-1, so the positions
            // collected below can be matched against Index. This depends on glItems holding the
            // same Item objects that are displayed.
            foreach (var entry in uc_gl_itemcontrols.Items)
            {
                var i = (Item)entry;
                i.Index = (uint)j;

                j++;
            }

            //Copy the source List
            outputItems = glItems.ToList();

            int k = 0;
            //收集勾選的遊戲並隱藏複選框
            foreach (var entry in uc_gl_itemcontrols.Items)
            {
                System.Windows.Controls.ListBoxItem listboxitem = (System.Windows.Controls.ListBoxItem)uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[k]);
                var contentPresenter = FindVisualChild<ContentPresenter>(listboxitem);
                var dataTemplate = listboxitem.ContentTemplateSelector.SelectTemplate(listboxitem.Content, contentPresenter);
                System.Windows.Controls.CheckBox ubutton = (System.Windows.Controls.CheckBox)dataTemplate.FindName("uc_gl_chkbox", contentPresenter);

                // Positions of ticked boxes are gathered. For example, ticks at positions 1 and 3
                // among five games give {1,3}, and RemoveAll then drops the items whose Index is 1
                // or 3, leaving three games.
                if (ubutton.IsChecked == true)
                {
                    //Select game items for delete and store the index
                    listIntTemp.Add(k);
                    deleteItems.Add((Item)entry);
                }

                // Each checkbox is hidden as it is read, which ends delete mode visually.
                if (ubutton.IsVisible)
                {
                    ubutton.Visibility = Visibility.Hidden;
                }

                k++;
            }

            //remove the index data from GLItems source
            outputItems.RemoveAll(r => listIntTemp.Any(a => a == r.Index));

            //存入delete content曾有的遊戲資料
            if (File.Exists(pathOfDeleteFile))
            {
                List<ItemSave> oriItems = JsonConvert.DeserializeObject<List<ItemSave>>(File.ReadAllText(pathOfDeleteFile, Encoding.UTF8));
                List<Item> appendData = new List<Item>();

                // A deleted game is appended only if no stored entry has the same Id. The inner
                // loop does not stop at a match, but the result is the same.
                foreach (var dataItem in deleteItems)
                {
                    bool exist = false;
                    //檢查是否已經存在Runtime Library內
                    foreach (var data in oriItems)
                    {
                        if (dataItem.Id == data.Id)
                        {
                            exist = true;
                        }
                    }

                    //放入runtime library內
                    if (!exist)
                    {
                        //新增進刪除清單
                        appendData.Add(dataItem);
                    }
                }


                try
                {
                    //Save Delete Runtime
                    string jsonAppend = JsonConvert.SerializeObject(appendData);
                    // The runtime delete file is overwritten with just this batch's new entries,
                    // which is "[]" when every ticked game was already stored.
                    File.WriteAllText(pathOfRTDeleteFile, jsonAppend, Encoding.UTF8);

                    //save full delete list
                    List<ItemSave> unionItems = JsonConvert.DeserializeObject<List<ItemSave>>(File.ReadAllText(pathOfRTDeleteFile, Encoding.UTF8));

                    oriItems = oriItems.Concat(unionItems).Distinct().ToList();

                    //Save delete list
                    string json = JsonConvert.SerializeObject(oriItems);
                    File.WriteAllText(pathOfDeleteFile, json, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    //Save Delete Runtime Files
                    string jsonAppend = JsonConvert.SerializeObject(appendData);
                    DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetRunTimeDeleteData:" + jsonAppend));

                    //save full delete list
                    List<ItemSave> unionItems = JsonConvert.DeserializeObject<List<ItemSave>>(jsonAppend);
                    // The fallback builds the merged list from the JSON text instead of re-reading
                    // the file, then sends both lists to the component loader.
                    oriItems = oriItems.Concat(unionItems).Distinct().ToList();

                    //save delete list
                    string jsonTemp = JsonConvert.SerializeObject(oriItems);
                    DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetDeleteData:" + jsonTemp));
                    LoggerToFile.WriteAsync("Save selete list failed: " + ex.Message + ".");
                }
            }
            else
            {
                // With no delete file yet, every ticked game is written as is; no Id check is
                // needed because nothing is stored.
                string jsonTemp = "";

                try
                {
                    jsonTemp = JsonConvert.SerializeObject(deleteItems);
                    File.WriteAllText(pathOfDeleteFile, jsonTemp, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetDeleteData:" + jsonTemp));
                    LoggerToFile.WriteAsync("Save selete list failed: " + ex.Message + ".");
                }
            }

            //Refresh 
            try
            {
                // Reloads the program data file and passes it to GetIcon to refresh the available
                // games; any failure is only logged.
                if (File.Exists(pathOfDataFile))
                {
                    //取得既有遊戲資訊
                    List<StarMenuData_Program> ProgramsTemp = JsonConvert.DeserializeObject<List<StarMenuData_Program>>(File.ReadAllText(pathOfDataFile, Encoding.UTF8));

                    //Import Programs 
                    GetIcon(ProgramsTemp);
                }
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("Get SM list failed: " + ex.Message);
            }

            if (listbox_addgame != null)
            {
                // ItemsSource is cleared before being set again so the add-game list rebinds to
                // AddGameItems even when it is the same collection.
                listbox_addgame.ItemsSource = null;
            }

            //Reseting both add game source and global source
            listbox_addgame.ItemsSource = AddGameItems;

            // glItems and the displayed source are two separate collections built from the same
            // remaining items, so adding to or removing from one does not change the other.
            glItems = new ObservableCollection<Item>(outputItems);
            uc_gl_itemcontrols.ItemsSource = new ObservableCollection<Item>(outputItems);

            // The new library is passed on with the "remove" action after both collections have
            // been replaced.
            SynctheAddOrDeleteGameManualSourceToMainGL(glItems, "remove");

            //滿版視窗切換時 UC控制項視覺化選項維護
            uc_gl_btn_background.Visibility = Visibility.Visible;
            uc_gl_btn_delete.Visibility = Visibility.Visible;
            uc_gl_btn_addgame.Visibility = Visibility.Visible;
            uc_gl_btn_scan.Visibility = Visibility.Visible;
            // The confirm button is collapsed rather than hidden, so it takes no layout space
            // outside delete mode.
            uc_gl_btn_delete_gl.Visibility = Visibility.Collapsed;

            //讓視窗調整成有標題列顯示狀態
            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowHeader"));

            uc_gl_grid_delete.Visibility = Visibility.Hidden;

            //顯示需遮蔽的圖示列
            HiddenIcBtn(false);

            //強制重設背景變換返回個別變換
            if (uc_gl_itemcontrols.Items.Count == 0 || uc_gl_itemcontrols.Items == null)
            {
                // When no games remain, the custom dynamic background timer stops, the individual
                // background option is selected, and "SetGLIndividualBGSetting :0" is sent to the
                // component loader.
                dt_bg_dynamic_custom_timer.Stop();
                IndividualBackgroundRadioButton.IsChecked = true;
                DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));
            }
        }
        #endregion

        #region (６)刪除遊戲鍵之取消按鈕動作
        /// <summary>
        /// Leaves delete mode without touching any data. It hides and unticks every game's
        /// checkbox, restores the side buttons and header, closes the confirmation grid and shows
        /// the navigation bar again.
        /// </summary>
        private void Uc_gl_delete_cancel_Click(object sender, RoutedEventArgs e)
        {

            // Uses the same parallel index and template lookup as the delete button to reach each
            // game's checkbox.
            int i = 0;
            //讓所有的遊戲清單複選框顯示取消出來
            foreach (var entry in uc_gl_itemcontrols.Items)
            {
                System.Windows.Controls.ListBoxItem listboxitem = (System.Windows.Controls.ListBoxItem)uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[i]);
                var contentPresenter = FindVisualChild<ContentPresenter>(listboxitem);
                var dataTemplate = listboxitem.ContentTemplateSelector.SelectTemplate(listboxitem.Content, contentPresenter);
                System.Windows.Controls.CheckBox ubutton = (System.Windows.Controls.CheckBox)dataTemplate.FindName("uc_gl_chkbox", contentPresenter);

                if (ubutton.IsVisible)
                {
                    ubutton.Visibility = Visibility.Hidden;
                }

                if (ubutton.IsChecked == true)
                {
                    ubutton.IsChecked = false;
                }

                i++;
            }



            //滿版視窗切換時 UI控制項視覺化選項維護
            uc_gl_btn_background.Visibility = Visibility.Visible;
            uc_gl_btn_delete.Visibility = Visibility.Visible;
            uc_gl_btn_addgame.Visibility = Visibility.Visible;
            uc_gl_btn_scan.Visibility = Visibility.Visible;
            // The button states mirror the end of a confirmed delete, so both ways out of delete
            // mode leave the same visible buttons.
            uc_gl_btn_delete_gl.Visibility = Visibility.Collapsed;

            //讓視窗調整成有標題列顯示狀態
            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowHeader"));

            uc_gl_grid_delete.Visibility = Visibility.Hidden;

            //顯示需遮蔽的圖示列
            HiddenIcBtn(false);
        }
        #endregion

        #endregion

        #endregion

    }
}
