using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace UC_GameLibrary {
    
    
    /// <summary>
    /// UserControl1
    /// </summary>
    public partial class UserControl1 : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {

        private void RefreshGameList() {
            Dispatcher.BeginInvoke(new Action(() => {
                string scanningText = "";
                try {
                    scanningText = FindResource("String_uc_gl_btn_scanning") as string;
                } catch (Exception ex) {
                    LoggerToFile.WriteAsync("Show scan message failed: " + ex.Message + ".");
                }
                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowWaiting;;" + scanningText + ";"));
            }));
            Thread.Sleep(1000);
            Dispatcher.BeginInvoke(new Action(() => {
                try {
                    InitialMainGameLibrary();
                } catch (Exception ex) {
                    LoggerToFile.WriteAsync("Doing list sort failed: " + ex.Message);
                }
                if (listView_GL.Items != null) {
                    try {
                        ObservableCollection<Item> source = listView_GL.ItemsSource as ObservableCollection<Item>;
                        if (source != null) {
                            source.Clear();
                        } else {
                            listView_GL.Items.Clear();
                        }
                    } catch (Exception ex) {
                        LoggerToFile.WriteAsync("Clear listView_GL failed: " + ex.Message + ".");
                        listView_GL.ItemsSource = null;
                    }
                }
                Manipulate_GL_Items = ManipulateMainGameLibraryItemsToLoop(GL_Items);
                listView_GL.ItemsSource = Manipulate_GL_Items;
                try {
                    if (File.Exists(pathOfDataFile)) {
                        List<StarMenuData_Program> programs = JsonConvert.DeserializeObject<List<StarMenuData_Program>>(File.ReadAllText(pathOfDataFile, Encoding.UTF8));
                        GetIcon(programs);
                    }
                } catch (Exception ex) {
                    LoggerToFile.WriteAsync("Get SM list failed: " + ex.Message);
                }
                if (listView_GL != null) {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => {
                        listView_GL.SelectionChanged -= ListView_GL_SelectionChanged;
                        if (GL_Items.Count <= 1) {
                            listView_GL.SelectedIndex = 0;
                            grid_gl_listView_bigF2.Visibility = Visibility.Hidden;
                            grid_gl_listView_bigF2_second_part.Visibility = Visibility.Hidden;
                        } else {
                            listView_GL.SelectedIndex = lv_gl_default_focus_index;
                        }
                        listView_GL.SelectionChanged += ListView_GL_SelectionChanged;
                    }));
                }
                Application.Current.Dispatcher.InvokeAsync(new Action(() => {
                    InitialSelectedIndexLVItem();
                    if (listView_GL != null) {
                        if (GL_Items.Count <= 1) {
                            ListViewItem firstItem = listView_GL.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                            if (firstItem != null) {
                                firstItem.Focus();
                            }
                        } else {
                            (listView_GL.ItemContainerGenerator.ContainerFromIndex(lv_gl_default_focus_index) as ListViewItem).Focus();
                        }
                    }
                }), DispatcherPriority.ContextIdle);
                if (GL_Items.Count > 1) {
                    List<Item> items = GL_Items.ToList();
                    try {
                        items.RemoveAt(GL_Items.Count - 1);
                        items.RemoveAt(0);
                    } catch (Exception ex) {
                        LoggerToFile.WriteAsync("Remove first and last item for uc_gl failed: " + ex.Message);
                    }
                    glItems = new ObservableCollection<Item>(items);
                    if (uc_gl_itemcontrols.Items != null) {
                        try {
                            uc_gl_itemcontrols.ItemsSource = null;
                            uc_gl_itemcontrols.Items.Clear();
                        } catch (Exception ex) {
                            LoggerToFile.WriteAsync("Clear uc_gl_itemcontrols failed." + ex.Message + ".");
                            uc_gl_itemcontrols.ItemsSource = null;
                        }
                    }
                    uc_gl_itemcontrols.ItemsSource = glItems;
                    byte[] sortModeData = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetGLSortMode"));
                    switch (Encoding.UTF8.GetString(sortModeData)) {
                    case "1":
                        uc_gl_sortby_natz.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        break;
                    case "2":
                        uc_gl_sortby_nzta.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        break;
                    case "3":
                        uc_gl_sortby_radd.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        break;
                    case "4":
                        uc_gl_sortby_gp.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        break;
                    default:
                        uc_gl_sortby_rpg.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        break;
                    }
                }
                try {
                    if (File.Exists(pathOfDataFile)) {
                        List<StarMenuData_Program> programs = JsonConvert.DeserializeObject<List<StarMenuData_Program>>(File.ReadAllText(pathOfDataFile, Encoding.UTF8));
                        GetIcon(programs);
                    }
                } catch (Exception ex) {
                    LoggerToFile.WriteAsync("Get SM list failed: " + ex.Message);
                }
                if (listbox_addgame != null) {
                    listbox_addgame.ItemsSource = null;
                }
                listbox_addgame.ItemsSource = AddGameItems;
                LoggerToFile.WriteAsync("Reload finished...");
                Dispatcher.BeginInvoke(new Action(() => {
                    if (uc_gl_itemcontrols.Items.Count == 0 || uc_gl_itemcontrols == null) {
                        HiddenIcBtn(false);
                        uc_gl_btn_background.Visibility = Visibility.Hidden;
                        uc_gl_btn_delete.Visibility = Visibility.Hidden;
                        uc_gl_no_gameadd_show.Visibility = Visibility.Visible;
                        uc_gl_btn_addgame.Focus();
                        return;
                    }
                    try {
                        uc_gl_itemcontrols.SelectedIndex = 0;
                        ListBoxItem firstItem = uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                        if (firstItem != null) {
                            firstItem.Focus();
                        }
                    } catch (Exception ex) {
                        LoggerToFile.WriteAsync(ex.Message ?? "");
                    }
                    HiddenIcBtn(false);
                    if (uc_gl_btn_background.Visibility == Visibility.Hidden && uc_gl_btn_delete.Visibility == Visibility.Hidden) {
                        uc_gl_btn_background.Visibility = Visibility.Visible;
                        uc_gl_btn_delete.Visibility = Visibility.Visible;
                    }
                    uc_gl_no_gameadd_show.Visibility = Visibility.Hidden;
                }));
                try {
                    if (!bSaveGameLibraryFinished) {
                        bSaveGameLibraryFinished = true;
                        string runtimeJson = "";
                        try {
                            Dispatcher.BeginInvoke(new Action(() => {
                                try {
                                    List<Item> gameItems = GL_Items.ToList();
                                    List<ItemSave> itemsToSave = new List<ItemSave>();
                                    foreach (Item item in gameItems) {
                                        try {
                                            ItemSave itemSave = new ItemSave() {
                                                GameCover = item.GameCover,
                                                BackgroundSetting = item.BackgroundSetting,
                                                ImageSourceIcon = null,
                                                Id = item.Id,
                                                FileExePath = item.FileExePath,
                                                WorkPath = item.WorkPath,
                                                Index = item.Index,
                                                CreateDate = item.CreateDate,
                                                LastExecuteDate = item.LastExecuteDate,
                                                Publisher = item.Publisher,
                                                ImageType = item.ImageType
                                            };
                                            if (item.ImageSource != null) {
                                                try {
                                                    itemSave.ImageSource = Uri.UnescapeDataString(item.ImageSource.UriSource.AbsolutePath);
                                                } catch (Exception) {
                                                }
                                            } else {
                                                try {
                                                    itemSave.ImageSource = Uri.UnescapeDataString(item.Default_ImageSource.UriSource.AbsolutePath);
                                                } catch (Exception) {
                                                }
                                            }
                                            if (item.Default_ImageSource != null) {
                                                try {
                                                    itemSave.Default_ImageSource = Uri.UnescapeDataString(item.Default_ImageSource.UriSource.AbsolutePath);
                                                } catch (Exception) {
                                                }
                                            }
                                            if (item.BgImageSource != null) {
                                                try {
                                                    itemSave.BgImageSource = Uri.UnescapeDataString(item.BgImageSource.UriSource.AbsolutePath);
                                                } catch (Exception) {
                                                }
                                            }
                                            if (item.Default_BgImageSource != null) {
                                                try {
                                                    itemSave.Default_BgImageSource = Uri.UnescapeDataString(item.Default_BgImageSource.UriSource.AbsolutePath);
                                                } catch (Exception) {
                                                }
                                            }
                                            itemsToSave.Add(itemSave);
                                        } catch (Exception ex) {
                                            Console.WriteLine(ex.Message);
                                        }
                                    }
                                    runtimeJson = JsonConvert.SerializeObject(itemsToSave);
                                    File.WriteAllText(pathOfRunTimeDataFile, runtimeJson, Encoding.UTF8);
                                    bSaveGameLibraryFinished = false;
                                } catch (Exception ex) {
                                    DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetRunTimeData:" + runtimeJson));
                                    bSaveGameLibraryFinished = false;
                                    Console.WriteLine(ex.Message);
                                }
                            }));
                        } catch (Exception ex) {
                            LoggerToFile.WriteAsync("Runtime save errors: " + ex.Message);
                            bSaveGameLibraryFinished = false;
                        }
                    }
                } catch (Exception ex) {
                    LoggerToFile.WriteAsync(ex.Message + ".");
                }
                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
            }));
        }

        private void UnLockReSortList() {
            for (int i = 0; i <= 10; i++) {
                Thread.Sleep(1000);
                if (i >= 5) {
                    bReorderTheGameLibraryFinished = true;
                    return;
                }
            }
        }

        private void ReSortList() {
            try {
                byte[] sortModeData = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetGLSortMode"));
                string temp_sort_mode = Encoding.UTF8.GetString(sortModeData);
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    switch (temp_sort_mode) {
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                        break;
                    default:
                        uc_gl_sortby_rpg.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        break;
                    }
                }), DispatcherPriority.ContextIdle);
            } catch (Exception ex) {
                LoggerToFile.WriteAsync(ex.Message + ".");
            }
        }

        private void MainWindows_StateChanged(object sender, System.EventArgs e) {
            if ((sender as Window).WindowState == WindowState.Maximized) {
                Console.WriteLine("Main windows state change to Maximized.");
                if (uc_gamelibrary.Visibility == Visibility.Visible) {
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideTitleAndMainMenu"));
                    Console.WriteLine("Back to Main UI.");
                } else if (uc_gameprofile.Visibility == Visibility.Visible) {
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideTitleAndMainMenu"));
                }
                if (gl_main.Visibility == Visibility.Visible) {
                    GL_main_Do_When_VisibleChanged(true);
                }
                try {
                    if (UniversalBackgroundRadioButton.IsChecked.GetValueOrDefault()) {
                        dt_bg_dynamic_custom_timer.Stop();
                        if (_customBgPaths.Count > 0 && _customBgPaths.Count > 1) {
                            dt_bg_dynamic_custom_timer.Start();
                        }
                    }
                } catch (Exception ex) {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        private System.Collections.Generic.List<WindowsApps> GetInstalledUWPList() {
            List<WindowsApps> apps = new List<WindowsApps>();
            IEnumerable<Windows.ApplicationModel.Package> packages = null;
            try {
                packages = new Windows.Management.Deployment.PackageManager().FindPackagesForUser(System.Security.Principal.WindowsIdentity.GetCurrent().User.Value);
            } catch {
            }
            if (packages != null) {
                foreach (Windows.ApplicationModel.Package package in packages) {
                    if (package != null) {
                        try {
                            WindowsApps app = new WindowsApps();
                            if (string.Compare("Xbox", package.DisplayName) == 0) {
                                xboxUWPFamilyName = package.Id.FamilyName;
                            }
                            app.DisplayName = package.DisplayName;
                            Windows.ApplicationModel.PackageVersion version = package.Id.Version;
                            app.DisplayVersion = string.Concat(version.Major.ToString(), ".", version.Minor.ToString(), ".", version.Build.ToString(), ".", version.Revision.ToString());
                            app.InstallDate = package.InstalledDate.ToString();
                            app.Publisher = package.PublisherDisplayName;
                            app.Logo = package.Logo;
                            app.InstallLocation = package.InstalledLocation.Path;
                            apps.Add(app);
                        } catch (Exception ex) {
                            LoggerToFile.WriteAsync("Get installed UWPList error: " + ex.Message);
                        }
                    }
                }
            }
            apps.Sort((x, y) => x.DisplayName.CompareTo(y.DisplayName));
            return apps;
        }

        private void InitialSelectedIndexLVItem() {
            if (GL_Items.Count >= 5) {
                gLBLV1stPositionRecord = gLBLV1stPositionRecord_default_loop;
            } else {
                gLBLV1stPositionRecord = gLBLV1stPositionRecord_default;
            }
            ReArrangeListviewG(listView_GL);
            if (GL_Items.Count > 1 || listView_GL == null) {
                ObservableCollection<Item> items = Manipulate_GL_Items;
                if (items[listView_GL.SelectedIndex].IdentificationCode == "game library" || items[listView_GL.SelectedIndex].IdentificationCode == "add game") {
                    grid_gl_listView_bigF2_second_part_for_manipulate.Opacity = 0d;
                }
                gl_listview_big_game_txtF2_second_part.Text = items[listView_GL.SelectedIndex].Id.ToUpper();
                _isInitialLayoutDone = true;
            }
        }

        private void ReArrangeListviewG(System.Windows.Controls.ListView p_listView) {
            ObservableCollection<Item> items = Manipulate_GL_Items;
            double leftMargin = GL_Items.Count >= 5 ? gLBLV1stPositionRecord_default_loop : gLBLV1stPositionRecord_default;
            int index = 0;
            foreach (ListViewItem listViewItem in ViewClass.GetListViewItemsFromList(p_listView)) {
                if (index == 0) {
                    listViewItem.Margin = new Thickness(leftMargin, 0d, 0d, 0d);
                } else if (index == p_listView.SelectedIndex) {
                    leftMargin += 422.5;
                    listViewItem.Margin = new Thickness(leftMargin, 0d, 0d, 0d);
                } else if (index == p_listView.SelectedIndex + 1) {
                    leftMargin += 593.5;
                    listViewItem.Margin = new Thickness(leftMargin, 0d, 0d, 0d);
                } else {
                    leftMargin += 413d;
                    listViewItem.Margin = new Thickness(leftMargin, 0d, 0d, 0d);
                }
                ContentPresenter presenter = this.FindVisualChild<ContentPresenter>(listViewItem);
                DataTemplate template = listViewItem.ContentTemplateSelector.SelectTemplate(listViewItem.Content, presenter);
                if (index == p_listView.SelectedIndex) {
                    try {
                        if (items[index].IdentificationCode == "game library" || items[index].IdentificationCode == "add game") {
                            Grid itemGrid = (Grid)template.FindName("lV_GL_ListViewItem", presenter);
                            Image clipImage = (Image)template.FindName("_ClipPathImageGL", presenter);
                            TextBlock itemText = (TextBlock)template.FindName("_GlLvItem", presenter);
                            itemGrid.Width = 560d;
                            itemGrid.Height = 261d;
                            clipImage.Height = 150d;
                            clipImage.Width = 150d;
                            itemText.FontSize = 30d;
                            itemText.Margin = new Thickness(0d, 0d, 0d, 48d);
                        } else if (items[index].ImageType == "1" || items[index].GameCover) {
                            Grid itemGrid = (Grid)template.FindName("lV_GL_ListViewItem", presenter);
                            Image clipImage = (Image)template.FindName("_ClipPathImage", presenter);
                            Image transparentImage = (Image)template.FindName("_ClipPathImage_ForTransparent", presenter);
                            itemGrid.Width = 560d;
                            itemGrid.Height = 261d;
                            clipImage.Width = 560d;
                            clipImage.Height = 261d;
                            transparentImage.Width = 560d;
                            transparentImage.Height = 261d;
                        } else {
                            Grid itemGrid = (Grid)template.FindName("lV_GL_ListViewItem", presenter);
                            Border bgBorder = (Border)template.FindName("bd_bg_color", presenter);
                            Grid clipImageGrid = (Grid)template.FindName("_ClipPathImage_Grid", presenter);
                            itemGrid.Width = 560d;
                            itemGrid.Height = 261d;
                            bgBorder.Width = 560d;
                            bgBorder.Height = 261d;
                            clipImageGrid.Width = 150d;
                            clipImageGrid.Height = 150d;
                        }
                    } catch (Exception ex) {
                        Console.WriteLine(ex.Message);
                    }
                }
                index++;
            }
        }

        private void SetLvItemFocusPosition(int FocusItem) {
        }

        private void Btn_gp_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            Button btn = sender as Button;
            if (last_focusIndex != btn.TabIndex) {
                Thread animationThread = new Thread(() => {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        StartAnimationAction(last_focusIndex, btn.TabIndex);
                        last_focusIndex = btn.TabIndex;
                    }));
                });
                animationThread.Start();
            }
        }

        private void StartAnimationAction(int fromFocusIndex, int ToNewIndex) {
            Image redRect = (Image)FindName("gl_pf_red_rec");
            int[] targetPosition = new int[4];
            switch (ToNewIndex) {
            case 1:
                targetPosition = array_p1;
                gPlatformFocusPosition = 1;
                break;
            case 2:
                targetPosition = array_p2;
                gPlatformFocusPosition = 2;
                break;
            case 3:
                targetPosition = array_p3;
                gPlatformFocusPosition = 3;
                break;
            case 4:
                targetPosition = array_p4;
                gPlatformFocusPosition = 4;
                break;
            case 5:
                targetPosition = array_p5;
                gPlatformFocusPosition = 5;
                break;
            case 6:
                targetPosition = array_p6;
                gPlatformFocusPosition = 6;
                break;
            }
            Storyboard storyboard = new Storyboard();
            ThicknessAnimation animation = new ThicknessAnimation();
            animation.BeginTime = new TimeSpan(0L);
            Storyboard.SetTargetName(animation, "gl_pf_red_rec");
            Storyboard.SetTargetProperty(animation, new PropertyPath(FrameworkElement.MarginProperty));
            animation.From = new Thickness(redRect.Margin.Left, redRect.Margin.Top, redRect.Margin.Right, redRect.Margin.Bottom);
            animation.To = new Thickness(targetPosition[0], targetPosition[1], targetPosition[2], targetPosition[3]);
            animation.Duration = new Duration(TimeSpan.FromSeconds(0.2));
            storyboard.Children.Add(animation);
            storyboard.Begin(this);
        }

        private void Btn_pf_zoomout_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
        }
    }
}
