/*
 * Rebuilds the game library views after a scan and launches whichever library entry is selected in
 * the large focus view; the rest of the code is small focus, touch and drag handlers.
 * Process_Reload_All shows a waiting overlay and polls the ScanAll registry value once a second.
 * It then queues one dispatcher action that re-initializes the library, rebinds listView_GL,
 * uc_gl_itemcontrols and listbox_addgame, replays the stored sort mode and queues a JSON snapshot
 * of GL_Items. The launch handler walks listView_GL to the selected Item, picks a start method
 * from its Id, Publisher and FileExePath, then stamps LastExecuteDate, minimizes the main UI and
 * may request a controller mode switch. The flags bSaveGameLibraryFinished and
 * bReorderTheGameLibraryFinished stop a second save or re-sort from starting while one is pending,
 * and clicks are ignored while bActioning_Move or bActioning_FadeInOut is set.
 */
using Newtonsoft.Json;
using SharedData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace UC_GameLibrary
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Blocks its calling thread for up to about 26 seconds while it waits for the scan, so it
        /// has to run off the UI thread. Every control change is pushed through the dispatcher
        /// instead. The waiting overlay it shows is hidden, and _btnClickScanning is cleared, only
        /// at the end of the large UI action it queues.
        /// </summary>
        void Process_Reload_All()
        {
            // Captured by the lambda below and filled on the UI thread, because FindResource must
            // run there. If the resource key is missing, it stays empty and the overlay text is
            // blank.
            string strTemp = "";
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    strTemp = this.FindResource("String_uc_gl_btn_scanning") as string;
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync("Show scan message failed: " + ex.Message + ".");
                }
                // The message is semicolon-separated: the command, an empty field, then the
                // localized text. For example, "ShowWaiting;;Scanning;" when the resource resolves
                // to "Scanning".
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowWaiting;;" + strTemp + ";"));
            }));

            // Counts the polls. The loop sleeps first and then checks, so with iIndex going 0
            // through 25 it sleeps 26 times before giving up: about 26 seconds if ScanAll never
            // turns "1".
            int iIndex = 0;
            while (true)
            {
                Thread.Sleep(1000);

                // A ScanAll value of "1" means the scan has finished and the reload can go ahead.
                // A missing value reads as the default "0", so the loop keeps waiting until the
                // limit.
                if (((string)API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "ScanAll", "0")) == "1")
                {
                    break;
                }
                if (iIndex == 25)
                {
                    break;
                }
                iIndex++;
            }

            // Everything from here to the end of the method runs as one queued UI-thread action.
            // The waiting loop above has already returned by then, whether the scan finished or
            // timed out.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Rebuilds GL_Items, which every later step reads. A failure is only logged,
                    // so the rest of the reload goes on with whatever GL_Items then holds.
                    InitialMainGameLibrary();
                }
                catch (Exception ex)
                {
                    LoggerToFile?.WriteAsync("Doing list sort failed: " + ex.Message);
                }

                if (listView_GL.Items != null)
                {
                    try
                    {
                        // Clearing the bound ObservableCollection empties the list through its
                        // binding. Items.Clear on a control that still has an ItemsSource throws
                        // InvalidOperationException in WPF, which is why that path is only used
                        // when no such collection is bound.
                        if (listView_GL.ItemsSource is ObservableCollection<Item> collection)
                        {
                            collection.Clear(); //safer way
                        }
                        else
                        {
                            listView_GL.Items.Clear(); //UI cannot be modified from backgrou thread when without Dispatcher execution.
                        }
                    }
                    catch (Exception ex)
                    {
                        // If Items.Clear throws because some other source is bound, dropping the
                        // binding leaves the list empty before it is rebound just below.
                        LoggerToFile.WriteAsync("Clear listView_GL failed: " + ex.Message + ".");

                        // solution: break the binding => ItemsSource = null (listView_GL)
                        listView_GL.ItemsSource = null;
                    }
                }

                // The display list is derived from GL_Items by
                // ManipulateMainGameLibraryItemsToLoop, and listView_GL is bound to that result,
                // not to GL_Items itself.
                Manipulate_GL_Items = ManipulateMainGameLibraryItemsToLoop(GL_Items);
                listView_GL.ItemsSource = Manipulate_GL_Items;

                try
                {

                    // Reads the saved program list from pathOfDataFile and hands it to GetIcon. A
                    // missing file is skipped silently, and a read or JSON error is logged without
                    // stopping the reload.
                    if (File.Exists(pathOfDataFile))
                    {
                        List<StarMenuData_Program> dataList = JsonConvert.DeserializeObject<List<StarMenuData_Program>>(File.ReadAllText(pathOfDataFile, Encoding.UTF8));
                        GetIcon(dataList);
                    }
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync("Get SM list failed: " + ex.Message);
                }

                //====================================================
                if (listView_GL != null)
                {
                    // Runs at Loaded priority, after layout, so the new items are in place. The
                    // selection handler is detached around the index change so
                    // ListView_GL_SelectionChanged does not fire for this programmatic selection,
                    // then it is reattached.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                    {
                        listView_GL.SelectionChanged -= ListView_GL_SelectionChanged;
                        // With zero or one entries the list falls back to index 0, and both large
                        // focus frames are hidden because there is nothing to feature. Otherwise
                        // the stored lv_gl_default_focus_index is selected.
                        if (this.GL_Items.Count <= 1)
                        {
                            listView_GL.SelectedIndex = 0;
                            grid_gl_listView_bigF2.Visibility = Visibility.Hidden;
                            grid_gl_listView_bigF2_second_part.Visibility = Visibility.Hidden;

                        }
                        else
                        {
                            listView_GL.SelectedIndex = lv_gl_default_focus_index;

                        }
                        listView_GL.SelectionChanged += ListView_GL_SelectionChanged;
                    }));
                }

                // ContextIdle is a lower priority than Loaded, so this runs after the selection
                // above and after containers are generated. That lets ContainerFromIndex return a
                // real ListViewItem to focus; when it returns null, no focus is set.
                System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    InitialSelectedIndexLVItem();
                    if (listView_GL != null)
                    {
                        if (this.GL_Items.Count <= 1)
                        {
                            ListViewItem firstItem = listView_GL.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                            if (firstItem != null)
                            {
                                firstItem.Focus();
                            }
                        }
                        else
                        {
                            (listView_GL.ItemContainerGenerator.ContainerFromIndex(lv_gl_default_focus_index) as ListViewItem)?.Focus();
                        }
                    }
                }), DispatcherPriority.ContextIdle);

                // 只給Item_1/2/3
                if (GL_Items.Count > 1)
                {
                    // uc_gl_itemcontrols shows GL_Items without its first and last entries, as the
                    // comment above says. The copy keeps GL_Items itself unchanged.
                    List<Item> copyItems = GL_Items.ToList();
                    try
                    {
                        // The last entry is removed before the first so the index GL_Items.Count -
                        // 1 is still valid. For example, five items at indexes 0 to 4 lose index 4
                        // and then index 0, leaving the original items 1, 2 and 3. With exactly
                        // two items, the result is empty.
                        copyItems.RemoveAt(GL_Items.Count - 1);
                        copyItems.RemoveAt(0);
                    }
                    catch (Exception ex)
                    {
                        LoggerToFile.WriteAsync("Remove first and last item for uc_gl failed: " + ex.Message);
                    }
                    // A fresh collection is created on each reload, so bindings made to the
                    // previous glItems instance no longer see updates.
                    glItems = new ObservableCollection<Item>(copyItems);

                    if (uc_gl_itemcontrols.Items != null)
                    {
                        try
                        {
                            // 暫時性封鎖ItemsSource(斷綁定)
                            uc_gl_itemcontrols.ItemsSource = null;
                            // 因為([Warning] You cannot call ItemsSource and Items simultaneously => No scrollbar and etc issues)
                            uc_gl_itemcontrols.Items.Clear();
                        }
                        catch (Exception ex)
                        {
                            LoggerToFile.WriteAsync("Clear uc_gl_itemcontrols failed." + ex.Message + ".");
                            //solution: break the binding => ItemsSource = null (uc_gl_itemcontrols)
                            uc_gl_itemcontrols.ItemsSource = null;
                        }
                    }
                    // Rebinding after the clear above makes uc_gl_itemcontrols regenerate its
                    // containers from the trimmed list.
                    uc_gl_itemcontrols.ItemsSource = glItems;

                    // Asks the component loader for the saved sort mode. The call is synchronous,
                    // and its reply is decoded as UTF-8 text, for example "2".
                    byte[] bSortMode = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetGLSortMode"));
                    string strSortMode = Encoding.UTF8.GetString(bSortMode);
                    LoggerToFile.WriteAsync("Sync the sort mode: " + strSortMode);

                    // The sort is applied by raising Click on the matching sort button, so that
                    // button's own handler does the sorting and any state it keeps. The strings
                    // "0" to "4" each map to one button, and any other reply, including an empty
                    // one, falls back to the same button as "0". It is queued at ContextIdle so it
                    // runs after the new binding is laid out.
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        switch (strSortMode)
                        {
                            case "0":
                                {
                                    uc_gl_sortby_rpg.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                                    break;
                                }
                            case "1":
                                {
                                    uc_gl_sortby_natz.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                                    break;
                                }
                            case "2":
                                {
                                    uc_gl_sortby_nzta.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                                    break;
                                }
                            case "3":
                                {
                                    uc_gl_sortby_radd.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                                    break;
                                }
                            case "4":
                                {
                                    uc_gl_sortby_gp.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                                    break;
                                }
                            default:
                                {
                                    uc_gl_sortby_rpg.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                                    break;
                                }
                        }
                    }), DispatcherPriority.ContextIdle);
                }

                try
                {

                    if (File.Exists(pathOfDataFile))
                    {
                        // Repeats the icon load from pathOfDataFile with the same failure
                        // handling, this time after uc_gl_itemcontrols has been rebound to
                        // glItems.
                        List<StarMenuData_Program> dataList = JsonConvert.DeserializeObject<List<StarMenuData_Program>>(File.ReadAllText(pathOfDataFile, Encoding.UTF8));
                        GetIcon(dataList);
                    }
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync("Get SM list failed: " + ex.Message);
                }


                // Assigning the same collection reference again raises no property change, so the
                // control would not regenerate. Setting it to null first forces AddGameItems to be
                // re-read.
                if (listbox_addgame != null)
                {
                    // 暫時性封鎖ItemsSource(斷綁定)
                    listbox_addgame.ItemsSource = null;
                }
                listbox_addgame.ItemsSource = AddGameItems;

                LoggerToFile.WriteAsync("Reload finished...");
                //====================================================
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (uc_gl_itemcontrols.Items.Count == 0 || uc_gl_itemcontrols == null)
                    {
                        HiddenIcBtn(false);
                        uc_gl_btn_background.Visibility = Visibility.Hidden;
                        uc_gl_btn_delete.Visibility = Visibility.Hidden;
                        uc_gl_no_gameadd_show.Visibility = Visibility.Visible;
                        uc_gl_btn_addgame.Focus();
                    }
                    else
                    {
                        try
                        {
                            uc_gl_itemcontrols.SelectedIndex = 0;
                            // ContainerFromIndex returns null when the first container has not
                            // been generated yet, and in that case only the selection is set.
                            if ((uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromIndex(0) as System.Windows.Controls.ListBoxItem) != null)
                            {
                                (uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromIndex(0) as System.Windows.Controls.ListBoxItem).Focus();
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerToFile.WriteAsync(ex.Message);
                        }

                        HiddenIcBtn(false);

                        // The background and delete buttons come back only when both are hidden,
                        // as they are after the empty state above. If either is already showing,
                        // both are left as they are.
                        if (uc_gl_btn_background.Visibility == Visibility.Hidden && uc_gl_btn_delete.Visibility == Visibility.Hidden)
                        {
                            uc_gl_btn_background.Visibility = Visibility.Visible;
                            uc_gl_btn_delete.Visibility = Visibility.Visible;
                        }

                        uc_gl_no_gameadd_show.Visibility = Visibility.Hidden;

                    }
                }));

                try
                {
                    // Acts as a busy flag for the runtime snapshot. It is set before the save is
                    // queued and cleared when the save completes or fails, so a reload arriving
                    // while a save is pending skips its own save.
                    if (bSaveGameLibraryFinished == false)
                    {
                        bSaveGameLibraryFinished = true;
                        string test = "";
                        try
                        {
                            // The save is queued as a separate UI action, so it runs after this
                            // reload action and after the HideWaiting message sent at the end. The
                            // outer catch only covers queuing it, not the save itself.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    List<Item> copyItems = GL_Items.ToList();
                                    List<ItemSave> copyItems2 = new List<ItemSave>();
                                    foreach (Item copyItem in copyItems)
                                    {
                                        try
                                        {
                                            // ItemSave is a flat copy of each Item for JSON. Image
                                            // fields are stored as path strings rather than image
                                            // objects, and ImageSourceIcon is always left null.
                                            ItemSave itemS = new ItemSave()
                                            {
                                                GameCover = copyItem.GameCover,
                                                BackgroundSetting = copyItem.BackgroundSetting,
                                                ImageSourceIcon = null,
                                                Id = copyItem.Id,
                                                FileExePath = copyItem.FileExePath,
                                                WorkPath = copyItem.WorkPath,
                                                Index = copyItem.Index,
                                                CreateDate = copyItem.CreateDate,
                                                LastExecuteDate = copyItem.LastExecuteDate,
                                                Publisher = copyItem.Publisher,
                                                ImageType = copyItem.ImageType
                                            };

                                            // When an item has no ImageSource, its default image
                                            // path is stored in its place. Each conversion error
                                            // is swallowed, which leaves that field unset while
                                            // the rest of the item is still saved.
                                            if (copyItem.ImageSource != null)
                                            {
                                                try
                                                {
                                                    itemS.ImageSource = Uri.UnescapeDataString(copyItem.ImageSource.UriSource.AbsolutePath);
                                                }
                                                catch (Exception) { }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    itemS.ImageSource = Uri.UnescapeDataString(copyItem.Default_ImageSource.UriSource.AbsolutePath);
                                                }
                                                catch (Exception) { }
                                            }

                                            if (copyItem.Default_ImageSource != null)
                                            {
                                                try
                                                {
                                                    itemS.Default_ImageSource = Uri.UnescapeDataString(copyItem.Default_ImageSource.UriSource.AbsolutePath);
                                                }
                                                catch (Exception) { }
                                            }

                                            if (copyItem.BgImageSource != null)
                                            {
                                                try
                                                {
                                                    itemS.BgImageSource = Uri.UnescapeDataString(copyItem.BgImageSource.UriSource.AbsolutePath);
                                                }
                                                catch (Exception) { }
                                            }

                                            if (copyItem.Default_BgImageSource != null)
                                            {
                                                try
                                                {
                                                    itemS.Default_BgImageSource = Uri.UnescapeDataString(copyItem.Default_BgImageSource.UriSource.AbsolutePath);
                                                }
                                                catch (Exception) { }
                                            }

                                            // An item that throws while being copied is only
                                            // written to the console and left out of the snapshot,
                                            // so the saved list can be shorter than GL_Items.
                                            copyItems2.Add(itemS);
                                        }
                                        catch (Exception ex) { Console.WriteLine(ex.Message); }
                                    }

                                    // The whole list is written as one JSON array to
                                    // pathOfRunTimeDataFile and replaces any earlier file. The
                                    // flag is cleared only after the write succeeds.
                                    test = JsonConvert.SerializeObject(copyItems2);
                                    File.WriteAllText(pathOfRunTimeDataFile, test, Encoding.UTF8);
                                    bSaveGameLibraryFinished = false;
                                }
                                catch (Exception ex)
                                {
                                    // On failure the data is sent to the component loader with a
                                    // SetRunTimeData: prefix instead. test holds the JSON if
                                    // serialization had finished before the write failed, and is
                                    // empty if serialization itself failed.
                                    DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetRunTimeData:" + test));
                                    bSaveGameLibraryFinished = false;
                                    Console.WriteLine(ex.Message);
                                }
                            }));

                        }
                        catch (Exception ex)
                        {
                            LoggerToFile.WriteAsync("Runtime save errors: " + ex.Message);
                            bSaveGameLibraryFinished = false;
                        }

                    }
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync(ex.Message + ".");
                }
                // Sent from inside the queued reload action, so the overlay hides only once the
                // views are rebound. The separately queued save may still be pending at this
                // point.
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                _btnClickScanning = false;
                
            }));
        }



        #region 鍵盤導航鍵控制
        /// <summary>
        /// These four handlers show the navigation bar whenever keyboard focus enters one of the
        /// four controls. None of them hides the bar again when focus leaves.
        /// </summary>
        private void CheckBoxm1_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                uc_gp_marco_navibar.Visibility = Visibility.Visible;
            }
        }
        private void CheckBoxm2_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                uc_gp_marco_navibar.Visibility = Visibility.Visible;
            }
        }
        private void Itemcontrol_m1_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                uc_gp_marco_navibar.Visibility = Visibility.Visible;
            }
        }
        private void Itemcontrol_m2_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                uc_gp_marco_navibar.Visibility = Visibility.Visible;
            }
        }
        private void GL_PF_LVItem_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;//這段不能拿掉，不然滑鼠會滾輪滾動!!!
        }
        #endregion



        /// <summary>
        /// Clicks are ignored while a move or fade animation is running, so a launch never starts
        /// in the middle of a transition.
        /// </summary>
        private void Gl_focus_big_game_img_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (bActioning_Move == true || bActioning_FadeInOut == true)
            {

            }
            // 非UC_gamelibrary開啟專門的其他exe文件
            else
            {
                // Walks the list with its own counter to find the item at SelectedIndex. When
                // nothing is selected, SelectedIndex is -1 and no item matches, so nothing
                // happens.
                int index = 0;
                foreach (Item itm in listView_GL.Items)
                {
                    if (index == listView_GL.SelectedIndex)
                    {
                        //第一個item
                        if (itm.IdentificationCode == "game library")
                        {
                            gl_main.Visibility = Visibility.Hidden;
                            GL_main_Do_When_VisibleChanged(false);
                            uc_gamelibrary.Visibility = Visibility.Visible;
                            DataCenter.bUC_gamelibraryactive = true;
                            break;
                        }
                        //第2個item
                        else if (itm.IdentificationCode == "add game")
                        {
                            gl_main.Visibility = Visibility.Hidden;
                            GL_main_Do_When_VisibleChanged(false);
                            uc_gamelibrary.Visibility = Visibility.Visible;

                            // Same as the library entry, but it also raises Click on the add-game
                            // button, so the add dialog opens through that button's own handler.
                            uc_gl_btn_addgame.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                            DataCenter.bUC_gamelibraryactive = true;
                            break;
                        }
                        //第3個item
                        else
                        {
                            try
                            {
                                Process myProcess = new Process();


                                // Entries whose Id contains "lnk" are started directly from
                                // FileExePath with the runas verb. The working directory is set to
                                // the folder that holds the target.
                                if (itm.Id.Contains("lnk"))
                                {
                                    myProcess.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(itm.FileExePath);
                                    LoggerToFile.WriteAsync("Selected item exe path: " + myProcess.StartInfo.WorkingDirectory);
                                    myProcess.StartInfo.FileName = itm.FileExePath;
                                    myProcess.StartInfo.Verb = "runas";
                                    myProcess.Start();
                                    // WaitForExit(0) returns at once without waiting for the game.
                                    // Close only releases this Process object, so the started
                                    // program keeps running.
                                    myProcess.WaitForExit(0);
                                    myProcess.Close();
                                }
                                else if (itm.FileExePath.EndsWith(".exe") == false)
                                {
                                    // A path that does not end in ".exe" is treated as a store or
                                    // emulator reference. When the Publisher contains "XBox",
                                    // FileExePath is passed to LaunchUWPGameByPackageName as the
                                    // package name.
                                    if (itm.Publisher.Contains("XBox"))
                                    {
                                        LaunchUWPGameByPackageName(itm.FileExePath);
                                    }
                                    else if (itm.FileExePath.Contains("Steam") || itm.FileExePath.Contains("steam"))
                                    {
                                        myProcess.StartInfo.FileName = Steam_Exe;
                                        myProcess.StartInfo.Arguments = itm.FileExePath ?? "";
                                        LoggerToFile.WriteAsync("Selected item exe path: " + myProcess.StartInfo.WorkingDirectory);
                                        myProcess.Start();
                                        myProcess.WaitForExit(0);
                                        myProcess.Close();
                                    }
                                    else if (itm.FileExePath.Contains("Ubisoft") || itm.FileExePath.Contains("uplay"))
                                    {
                                        myProcess.StartInfo.FileName = UbSoft_Exe;
                                        myProcess.StartInfo.Arguments = itm.FileExePath ?? "";
                                        LoggerToFile.WriteAsync("Selected item exe path: " + myProcess.StartInfo.WorkingDirectory);
                                        myProcess.Start();
                                        myProcess.WaitForExit(0);
                                        myProcess.Close();
                                    }
                                    else if (itm.FileExePath.Contains("Epic") || itm.FileExePath.Contains("Epic Games"))
                                    {
                                        myProcess.StartInfo.FileName = Epic_Exe;
                                        myProcess.StartInfo.Arguments = itm.FileExePath ?? "";
                                        LoggerToFile.WriteAsync("Selected item exe path: " + myProcess.StartInfo.WorkingDirectory);
                                        myProcess.Start();
                                        myProcess.WaitForExit(0);
                                        myProcess.Close();
                                    }
                                    else if (itm.FileExePath.Contains("GOG Galaxy") || itm.FileExePath.Contains("GOG"))
                                    {
                                        // Splits at the literal " /command=runGame " to separate
                                        // the client executable from its arguments. For example,
                                        // "C:\L\client.exe /command=runGame /gameId=7" gives
                                        // FileName "C:\L\client.exe" and Arguments
                                        // "/command=runGame /gameId=7". Without that separator,
                                        // Splitter[1] throws, and the outer catch logs the error
                                        // and ends the handler.
                                        string[] Splitter = itm.FileExePath.Split(new string[] { " /command=runGame " }, StringSplitOptions.None);
                                        myProcess.StartInfo.FileName = Splitter[0];
                                        myProcess.StartInfo.Arguments = "/command=runGame " + Splitter[1];
                                        LoggerToFile.WriteAsync("Selected item exe path: " + myProcess.StartInfo.WorkingDirectory);
                                        myProcess.Start();
                                        myProcess.WaitForExit(0);
                                        myProcess.Close();
                                    }
                                    else if (itm.FileExePath.Contains("--instance Pie64") || itm.FileExePath.Contains("https://now.gg/play"))
                                    {
                                        // Paths holding the instance argument are handed to an
                                        // installed HD-Player.exe. Any other match here, such as a
                                        // web play link, is passed straight to Process.Start.
                                        if (itm.FileExePath.Contains("--instance Pie64"))
                                        {
                                            string x32 = @"";
                                            // Two candidate install locations are probed for the
                                            // standard copy and two for the regional copy. In each
                                            // pair the ProgramFilesX86 path is tried first, and an
                                            // empty string means no copy was found.
                                            string x32_2 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\BlueStacks X_pelravel5\HD-Player.exe";
                                            string x32_3 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\BlueStacks_pelravel5\HD-Player.exe";

                                            string x32_cn = @"";
                                            string x32_cn_2 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\BlueStacks X_pelravel5_cn\HD-Player.exe";
                                            string x32_cn_3 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\BlueStacks_pelravel5_cn\HD-Player.exe";


                                            // The Windows country code picks the regional install.
                                            // "cn" uses the regional copy when it exists; otherwise
                                            // the standard copy is used.
                                            string windowsCountryCode = GetWindowsCountryCode();

                                            //做嘗試獲得BlueStacks實體路徑

                                            if (File.Exists(x32_2))
                                            {
                                                x32 = x32_2;
                                            }
                                            else if (File.Exists(x32_3))
                                            {
                                                x32 = x32_3;
                                            }

                                            if (File.Exists(x32_cn_2))
                                            {
                                                x32_cn = x32_cn_2;
                                            }
                                            else if (File.Exists(x32_cn_3))
                                            {
                                                x32_cn = x32_cn_3;
                                            }

                                            //中國區
                                            if (x32_cn != "" && windowsCountryCode.ToLower() == "cn")
                                            {
                                                myProcess.StartInfo.FileName = x32_cn;
                                                myProcess.StartInfo.Arguments = itm.FileExePath;//不是itm.ExePath
                                                LoggerToFile.WriteAsync("Selected item argument: " + itm.FileExePath);
                                                myProcess.Start();
                                                myProcess.WaitForExit(0);
                                                myProcess.Close();
                                                // After the item's own arguments are started, a
                                                // second start on the same player sends the fixed
                                                // launchApp command for the same instance.
                                                Process.Start(x32_cn, "--instance Pie64 --cmd launchApp --package \"com.bluestacks.consolemode\"");
                                            }
                                            //其他地方
                                            else if (x32 != "")
                                            {
                                                myProcess.StartInfo.FileName = x32;
                                                myProcess.StartInfo.Arguments = itm.FileExePath;//不是itm.ExePath
                                                LoggerToFile.WriteAsync("Selected item argument: " + itm.FileExePath);
                                                myProcess.Start();
                                                myProcess.WaitForExit(0);
                                                myProcess.Close();
                                                Process.Start(x32, "--instance Pie64 --cmd launchApp --package \"com.bluestacks.consolemode\"");
                                            }
                                            else
                                            {
                                                // When no player is installed, the path is split on
                                                // ".exe" and run directly. For example,
                                                // "C:\G\game.exe -w" gives FileName "C:\G\game" and
                                                // Arguments " -w". Split always returns at least one
                                                // element, so Splitter[0] is always present.
                                                string[] Splitter = itm.FileExePath.Split(new string[] { ".exe" }, StringSplitOptions.None);
                                                if (Splitter.Length >= 1)
                                                {
                                                    myProcess.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(Splitter[0]);
                                                    LoggerToFile.WriteAsync("Selected item exe path: " + myProcess.StartInfo.WorkingDirectory);
                                                    myProcess.StartInfo.FileName = Splitter[0];
                                                    if (Splitter.Length >= 2)
                                                    {
                                                        myProcess.StartInfo.Arguments = Splitter[1];
                                                    }
                                                    myProcess.StartInfo.Verb = "runas";
                                                    myProcess.Start();
                                                    myProcess.WaitForExit(0);
                                                    myProcess.Close();
                                                }
                                                else
                                                {
                                                    myProcess.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(itm.FileExePath);
                                                    LoggerToFile.WriteAsync("Selected item exe path: " + myProcess.StartInfo.WorkingDirectory);

                                                    myProcess.StartInfo.FileName = itm.FileExePath;//不是itm.ExePath
                                                    myProcess.StartInfo.Verb = "runas";
                                                    myProcess.Start();
                                                    myProcess.WaitForExit(0);
                                                    myProcess.Close();
                                                }
                                            }


                                        }
                                        else
                                        {
                                            try
                                            {
                                                // The URL is passed to Process.Start as is. A
                                                // failure is logged here and does not end the
                                                // handler, so the launch bookkeeping below still
                                                // runs.
                                                Process.Start(itm.FileExePath);
                                            }
                                            catch (Exception ex)
                                            {
                                                LoggerToFile.WriteAsync("Launch URL:" + itm.FileExePath + " error: " + ex.Message + ".");
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // This is the fallback for a non-".exe" path that matched
                                        // none of the launchers. The text before the first ".exe"
                                        // becomes FileName, and the text after it, if any, becomes
                                        // Arguments, started with the runas verb.
                                        string[] Splitter = itm.FileExePath.Split(new string[] { ".exe" }, StringSplitOptions.None);
                                        if (Splitter.Length >= 1)
                                        {
                                            myProcess.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(Splitter[0]);
                                            LoggerToFile.WriteAsync("Selected item exe path: " + myProcess.StartInfo.WorkingDirectory);
                                            myProcess.StartInfo.FileName = Splitter[0];
                                            if (Splitter.Length >= 2)
                                            {
                                                myProcess.StartInfo.Arguments = Splitter[1];
                                            }

                                            myProcess.StartInfo.Verb = "runas";
                                            myProcess.Start();
                                            myProcess.WaitForExit(0);
                                            myProcess.Close();
                                        }
                                        else
                                        {
                                            myProcess.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(itm.FileExePath);
                                            LoggerToFile.WriteAsync("Selected item exe path: " + myProcess.StartInfo.WorkingDirectory);

                                            myProcess.StartInfo.FileName = itm.FileExePath;//不是itm.ExePath
                                            myProcess.StartInfo.Verb = "runas";
                                            myProcess.Start();
                                            myProcess.WaitForExit(0);
                                            myProcess.Close();
                                        }
                                    }

                                }
                                else
                                {
                                    // Plain ".exe" paths start directly, with the runas verb and
                                    // the working directory set to the executable's own folder.
                                    myProcess.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(itm.FileExePath);
                                    LoggerToFile.WriteAsync("Selected item exe path: " + myProcess.StartInfo.WorkingDirectory);

                                    myProcess.StartInfo.FileName = itm.FileExePath;//不是itm.ExePath
                                    myProcess.StartInfo.Verb = "runas";
                                    myProcess.Start();
                                    myProcess.WaitForExit(0);
                                    myProcess.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed launch is logged and skips the date, minimize and
                                // mode switch below.
                                LoggerToFile.WriteAsync("Exception: " + ex.Message);
                                break;
                            }

                            // The timestamp is formatted with the en-US culture, so the stored
                            // text does not depend on the user's regional settings.
                            itm.LastExecuteDate = DateTime.Now.ToString(new CultureInfo("en-US"));

                            LoggerToFile.WriteAsync("LastExecuteDate: " + itm.LastExecuteDate);
                            
                            string status = "";
                            try
                            {
                                // DeviceStatusUserSet defaults to "1" when the value is missing.
                                // If the read throws, status stays empty, which also counts as not
                                // "0", so the mode switch below is still considered.
                                object oStatus = API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", "1");
                                status = oStatus.ToString();

                            }
                            catch (Exception ex)
                            {
                                LoggerToFile.WriteAsync("GetRegValue failed:" + ex.Message + ".");
                            }
                            // The main UI is told a game started and is minimized, in that order.
                            API.SendDataToMainUI(Encoding.UTF8.GetBytes("PlayGame"));
                            API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));

                            // The GameLaunch flag is written through the named pipe client, and
                            // its success is only logged; a false result does not stop the
                            // handler.
                            bool bResult = NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                               @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "GameLaunch", "1");

                            LoggerToFile.WriteAsync($"Set GameLaunch result: {bResult}.");


                            // The controller switch happens only when DeviceStatusUserSet is not
                            // "0" and AutoSwitchMode is "1". AutoSwitchMode also defaults to "1",
                            // both when the value is missing and when the read throws.
                            if (status != "0")
                            {
                                string autoSwitch = "1";

                                try
                                {
                                    object oAutoSwitch = API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario",
                                   "AutoSwitchMode", "1");
                                    autoSwitch = oAutoSwitch.ToString();

                                }
                                catch (Exception)
                                {
                                }

                                if (autoSwitch == "1")
                                {
                                    // The reply from the ControlMode API is decoded as UTF-8 and
                                    // only logged.
                                    byte[] returnVal = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToXInputMode"));
                                    LoggerToFile.WriteAsync("GoToXInputMode command returns: " + Encoding.UTF8.GetString(returnVal));
                                }
                            }

                            try
                            {
                                // Acts as a gate so that only one re-sort runs at a time. It is
                                // cleared before ReSortList and UnLockReSortList start on their
                                // own threads, so a launch made before the pair has finished does
                                // not start another re-sort.
                                if (bReorderTheGameLibraryFinished == true)
                                {
                                    bReorderTheGameLibraryFinished = false;
                                    Thread tRef = new Thread(new ThreadStart(ReSortList));
                                    tRef.Start();
                                    Thread tUnlockRef = new Thread(new ThreadStart(UnLockReSortList));
                                    tUnlockRef.Start();
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggerToFile.WriteAsync(ex.Message + ".");
                            }

                            // Ends the item walk once the selected entry has been launched.
                            break;
                        }

                    }
                    index++;

                }

            }
        }
        private void GL_PF_LVItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;//這段不能拿掉，不然滑鼠會滾輪滾動!!!
        }
        private void Uc_gl_addgame_ckbx_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selects and focuses the row that contains the clicked check box, so keyboard
                // navigation continues from that row. If no enclosing ListBoxItem is found, itm is
                // null, and the resulting exception is caught and logged.
                ListBoxItem itm = ViewClass.FindVisualParent<ListBoxItem>(sender as System.Windows.Controls.CheckBox);
                itm.IsSelected = true;
                itm.Focus();
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync(" Add Game check set selected failed: " + ex.Message + ".");
            }
        }

        private void Uc_gl_addgame_ckbx_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unchecking does the same as checking: the row is selected and focused, not
                // deselected.
                ListBoxItem itm = ViewClass.FindVisualParent<ListBoxItem>(sender as System.Windows.Controls.CheckBox);
                itm.IsSelected = true;
                itm.Focus();
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync(" Add Game uncheck set selected failed: " + ex.Message + ".");
            }
        }

        private void Uc_gl_chkbox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The delete-list check boxes follow the same rule as the add-game ones: the
                // enclosing row becomes selected and focused.
                ListBoxItem itm = ViewClass.FindVisualParent<ListBoxItem>(sender as System.Windows.Controls.CheckBox);
                itm.IsSelected = true;
                itm.Focus();
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync(" GL delete game check set selected failed: " + ex.Message + ".");
            }
        }

        private void Uc_gl_chkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Here too, unchecking keeps the row selected and focused, just as checking does.
                ListBoxItem itm = ViewClass.FindVisualParent<ListBoxItem>(sender as System.Windows.Controls.CheckBox);
                itm.IsSelected = true;
                itm.Focus();
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync(" GL delete game uncheck set selected failed: " + ex.Message + ".");
            }
        }

        #region List view touch move drag replaced with following

        private void ListViewItem_PreviewTouchMove(object sender, TouchEventArgs e)
        {
            e.Handled = true;//這段不能拿掉，不然滑鼠會滾輪滾動!!!
        }
        private void GL_PF_LVItem_TouchUp(object sender, TouchEventArgs e)
        {
            e.Handled = true;//這段不能拿掉，不然滑鼠會滾輪滾動!!!
        }
        /// <summary>
        /// The three drag handlers all mark the event handled, so drag input over a list item does
        /// nothing, just like the touch and stylus handlers next to them.
        /// </summary>
        private void ListViewItem_PreviewDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            e.Handled = true;//這段不能拿掉，不然滑鼠會滾輪滾動!!!
        }
        private void ListViewItem_PreviewStylusMove(object sender, StylusEventArgs e)
        {
            e.Handled = true;//這段不能拿掉，不然滑鼠會滾輪滾動!!!
        }
        private void ListViewItem_PreviewDragLeave(object sender, System.Windows.DragEventArgs e)
        {
            e.Handled = true;//這段不能拿掉，不然滑鼠會滾輪滾動!!!
        }
        private void ListViewItem_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
        {
            e.Handled = true;//這段不能拿掉，不然滑鼠會滾輪滾動!!!
        }
        private void ListViewItem_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
            e.Handled = true;//這段不能拿掉，不然滑鼠會滾輪滾動!!!
        }

        /// <summary>
        /// Steps the large list one entry to the right on a click. It is skipped while a move, fade
        /// or focus animation is running, and in that case the event is left unhandled.
        /// </summary>
        private void LV_GL_Right_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (bActioning_Move == false && bActioning_FadeInOut == false && bAnimationGLFocusChanging == false)
            {
                if (!listView_GL.IsKeyboardFocusWithin)
                {
                    listView_GL.Focus();
                }

                try
                {

                    // Moves only when the selection is not already on the last entry. For example,
                    // with 5 items, index 3 moves to 4 and index 4 stays put.
                    if (listView_GL.SelectedIndex < listView_GL.Items.Count - 1)
                    {
                        bRightGridClick = true;

                        ListViewItem lvi = listView_GL.ItemContainerGenerator.ContainerFromIndex(listView_GL.SelectedIndex) as ListViewItem;

                        if (lvi != null)
                        {
                            var routedEvent = Keyboard.PreviewKeyDownEvent;
                            // A synthetic Right-key PreviewKeyDown is raised on the current
                            // container so the list's key handlers react as if the key had been
                            // pressed. bRightGridClick, set just before, tells those handlers it
                            // came from a click.
                            lvi.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(lvi), 0, System.Windows.Input.Key.Right) { RoutedEvent = routedEvent });
                        }

                        // 將新的SelectedIndex定義
                        int iNewIndex = listView_GL.SelectedIndex + 1;
                        // When nothing is selected, SelectedIndex is -1, so the new index is 0 and
                        // the first entry is chosen.
                        if (iNewIndex >= 0)
                        {
                            listView_GL.SelectedIndex = iNewIndex;

                            // Focus is set at Loaded priority so the new container has had a
                            // chance to be generated. If it still has not been, the item is
                            // scrolled into view instead of focused.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                var listViewItem = listView_GL.ItemContainerGenerator.ContainerFromIndex(iNewIndex) as ListViewItem;
                                if (listViewItem != null)
                                {
                                    listViewItem.Focus();
                                }
                                else
                                {
                                    listView_GL.ScrollIntoView(listView_GL.Items[iNewIndex]);
                                }
                            }), DispatcherPriority.Loaded);

                        }

                    }
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync("LV_GL_Right_PreviewMouseLeftButtonDown exception: " + ex.Message);
                }
                finally
                {
                    // Because this sits in the finally block, the click is marked handled even
                    // when the step throws, but only when the guard above let the step run.
                    e.Handled = true; //這段不能拿掉，不然滑鼠會滾輪滾動!!!
                }
            }

        }
        #endregion
    }

}
