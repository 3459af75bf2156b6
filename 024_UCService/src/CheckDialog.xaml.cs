/*
 * Wizard-style window that lets the user pick a removable disk of at least 26 GB and asks the host
 * to build a recovery drive on it. Four border grids act as pages. Page 1 shows at start. Next
 * loads the WMI disk list into page 2 and starts device watchers that reload it on each device
 * arrival or removal. Start passes the selected disk index to MakeUFDProcessAsync, which polls the
 * host through DataCenter.componentLoader and ends on page 3 for success or page 4 for failure.
 * Loading and starting share usbInfoList and usbReadyTcs, and OnClosed stops the watchers and
 * drops the display-settings subscription.
 */
using Microsoft.Win32;
using SharedData;
using Localization = SharedData.Localization;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UC_Service
{
    /// <summary>
    /// Interaction logic for CheckDialog.xaml
    /// </summary>
    public partial class CheckDialog : Window
    {
        /// <summary>
        /// Replaced by each load. It becomes RadioItemList's ItemsSource when it holds at least one
        /// drive, and ExecuteRecovery scans it for selected entries.
        /// </summary>
        public ObservableCollection<USB_Info_Resort> usbInfoList;
        /// <summary>
        /// A new source is created at the start of each load and completed when that load finishes,
        /// so ExecuteRecovery can wait for a reload in progress; if a load throws, this source is
        /// never completed.
        /// </summary>
        private TaskCompletionSource<bool> usbReadyTcs;
        /// <summary>
        /// Created and started by RegisterUSBEventsAsync, then stopped, disposed and set back to
        /// null by StopUSBWatchers.
        /// </summary>
        private ManagementEventWatcher deviceInsertedWatcher;
        private ManagementEventWatcher deviceRemovedWatcher;

        /// <summary>
        /// Row model for one disk in the radio list. USB_Index holds the Win32_DiskDrive Index that
        /// is sent to the host, while name and capacity are display text.
        /// </summary>
        public class USB_Info_Resort : INotifyPropertyChanged
        {
            private bool isSelected;
            private string usb_Name_Re;
            private string usb_CapacityGB_Re;
            public string USB_Index { get; set; }

            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    // Both events fire only on a real change, so assigning the current value again
                    // raises neither PropertyChanged nor IsSelectedChanged.
                    if (isSelected != value)
                    {
                        isSelected = value;
                        OnPropertyChanged(nameof(IsSelected));
                        OnIsSelectedChanged();
                    }
                }
            }

            public string USB_Name_Re
            {
                get
                {
                    return usb_Name_Re;
                }
                set
                {
                    if (usb_Name_Re != value)
                    {
                        usb_Name_Re = value;
                        OnPropertyChanged(nameof(USB_Name_Re));
                    }
                }
            }

            public string USB_CapacityGB_Re
            {
                get
                {
                    return usb_CapacityGB_Re;
                }
                set
                {
                    if (usb_CapacityGB_Re != value)
                    {
                        usb_CapacityGB_Re = value;
                        OnPropertyChanged(nameof(USB_CapacityGB_Re));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public event EventHandler IsSelectedChanged;

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            protected virtual void OnIsSelectedChanged()
            {
                IsSelectedChanged?.Invoke(this, EventArgs.Empty);
            }

            public override string ToString()
            {
                // Produces text such as "Caption : 29.8 GB".
                return $"{USB_Name_Re} : {USB_CapacityGB_Re}";
            }
        }

        /// <summary>
        /// Localized texts looked up during polling and passed to the main UI inside each
        /// ShowWaiting message.
        /// </summary>
        private string Str_Creating_recovery_UFD = "";
        private string Str_Please_Wait = "";
        public CheckDialog()
        {
            InitializeComponent();
            Localization.ChangeToCurrentUILanguage(this);
            string DefaultTheme = DataCenter.CurrentLayout;
            // Switches the window's resources from the dark skin to the layout DataCenter
            // currently holds.
            Localization.ChangeToSelectedLayout("Resx_Skin_Dark", DataCenter.CurrentLayout, this);
            // Only page 1 is visible when the dialog opens; later steps toggle these four grids to
            // move between pages.
            BorderGrid1.Visibility = Visibility.Visible;
            BorderGrid2.Visibility = Visibility.Hidden;
            BorderGrid3.Visibility = Visibility.Hidden;
            BorderGrid4.Visibility = Visibility.Hidden;
            Btn_Next1.Focus();
            // Subscribes to a static event so the dialog re-sizes after display changes. OnClosed
            // removes the handler again.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            // Calls the handler once directly, so size and position are set before any display
            // change happens.
            SystemEvents_DisplaySettingsChanged(null, null);
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            //取得實際解析度
            double dpix = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double dpiy = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            //取得使用者設置的解析度
            var width = SystemParameters.PrimaryScreenWidth;
            var height = SystemParameters.PrimaryScreenHeight; ;
            //計算倍率
            double x = dpix / width;
            double y = dpiy / height;
            // Because x = dpix / width, dividing by x cancels dpix and leaves w = width × 1920 /
            // 1159 and h = height × 1080 / 695. For a 1920 × 1080 primary screen this gives w ≈
            // 3180.7 and h ≈ 1678.3, and the centering lines below give Left ≈ -630.3 and Top ≈
            // -299.1.
            double w = (1920 * ((double)dpix / 1159) / x);
            double h = (1080 * ((double)dpiy / 695) / y);
            this.Width = w;
            this.Height = h;
            this.Left = (width - w) / 2;
            this.Top = (height - h) / 2;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            //close modal
            this.Close();
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Drives are listed before the insert/remove watchers start. Each click on Next replaces
        /// the previous pair of watchers with a new pair.
        /// </summary>
        private async void SwitchToGrid2(object sender, RoutedEventArgs e)
        {
            BorderGrid1.Visibility = Visibility.Hidden;
            BorderGrid2.Visibility = Visibility.Visible;
            await LoadUSBDrivesToUCAsync();
            await RegisterUSBEventsAsync();
        }

        private async void ExecuteRecovery(object sender, RoutedEventArgs e)
        {
            UC_Service1.Logger.WriteLog("ExecuteRecovery Start");
            try
            {
                // Disabled for the whole run so a second click cannot start another one; the
                // finally block re-enables it on every exit path.
                Btn_StartExecuteRecovery.IsEnabled = false;
                if (usbInfoList != null)
                {
                    // Waits up to 5000 ms for the current load's completion source. A timeout, or
                    // a load that threw and never completed it, ends the run with only a log
                    // entry.
                    var timeoutTask = Task.Delay(5000);
                    var completedTask = await Task.WhenAny(usbReadyTcs.Task, timeoutTask);
                    if (completedTask != usbReadyTcs.Task || usbInfoList == null)
                    {
                        UC_Service1.Logger.WriteLog("ExecuteRecovery Fail: usbInfoList not ready");
                        return;
                    }
                }
                // Selected entries are processed in turn, and each call runs the full
                // create-and-poll cycle before the next starts.
                foreach (var usb in usbInfoList)
                {
                    if (usb.IsSelected)
                    {
                        // Strips the " GB" suffix from the display text, e.g. "29.8 GB" gives
                        // 29.8. Null text becomes "0", which then fails the size check, while text
                        // that does not parse skips the check.
                        if (double.TryParse(usb.USB_CapacityGB_Re?.Replace(" GB", "") ?? "0", out double sizeGB))
                        {
                            // Same 26 GB bound as GetUSBInfoAsync; a smaller disk ends the run
                            // after a log entry, without starting creation.
                            if (sizeGB < 26)
                            {
                                var Str_Less_Than_32G = TryFindResource("Str_Less_Than_32G") as string;
                                UC_Service1.Logger.WriteLog("ExecuteRecovery Fail:Str_Less_Than_32G");
                                return;
                            }
                        }
                        // The main grid stays hidden while the host works; MakeUFDProcessAsync
                        // makes it visible again on each of its exit paths.
                        MainGrid.Visibility = Visibility.Hidden;
                        BorderGrid2.Visibility = Visibility.Hidden;
                        await MakeUFDProcessAsync(usb.USB_Index);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                UC_Service1.Logger.WriteLog("ExecuteRecovery Fail:" + ex.Message);
                return;
            }
            finally
            {
                Btn_StartExecuteRecovery.IsEnabled = true;
            }
        }

        public async Task LoadUSBDrivesToUCAsync()
        {
            try
            {
                // RunContinuationsAsynchronously keeps a waiting ExecuteRecovery from resuming
                // inline inside TrySetResult.
                usbReadyTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                usbInfoList = await GetUSBInfoAsync();
                if (usbInfoList != null && usbInfoList.Count > 0)
                {
                    Btn_StartExecuteRecovery.IsEnabled = true;
                    Btn_StartExecuteRecovery.Visibility = Visibility.Visible;
                    Btn_StartExecuteRecovery.IsEnabled = true;
                    Btn_StartExecuteRecovery.Focus();
                    // The first drive starts selected, so Start works without an explicit choice;
                    // the list is bound to the control only after that.
                    usbInfoList[0].IsSelected = true;
                    RadioItemList.ItemsSource = usbInfoList;
                }
                else
                {
                    // With no qualifying disk, the start button is hidden and disabled and focus
                    // moves to Cancel.
                    Btn_StartExecuteRecovery.Visibility = Visibility.Hidden;
                    Btn_StartExecuteRecovery.IsEnabled = false;
                    Btn_Cancel2.Focus();
                }
                // Runs whether or not disks were found; only an exception skips it.
                usbReadyTcs.TrySetResult(true);
            }
            catch (Exception ex)
            {
                UC_Service1.Logger.WriteLog("LoadUSBDrivesToUCAsync EX：" + ex.Message);
            }
        }

        private async Task RegisterUSBEventsAsync()
        {
            // Built and started on a thread-pool thread. StopUSBWatchers runs first and disposes
            // any earlier pair, so repeated calls keep just one pair alive.
            await Task.Run(() =>
            {
                StopUSBWatchers();
                // In Win32_DeviceChangeEvent, EventType 2 is arrival and 3 is removal. The event
                // covers any device, not only disks, and each occurrence triggers a full reload.
                deviceInsertedWatcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2"));
                deviceInsertedWatcher.EventArrived += new EventArrivedEventHandler(DeviceInsertedEvent);
                deviceInsertedWatcher.Start();

                deviceRemovedWatcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3"));
                deviceRemovedWatcher.EventArrived += new EventArrivedEventHandler(DeviceRemovedEvent);
                deviceRemovedWatcher.Start();
            });
        }

        private void StopUSBWatchers()
        {
            // The null-conditional calls let this run before any watcher exists, and clearing the
            // fields makes a second call do nothing.
            deviceInsertedWatcher?.Stop();
            deviceInsertedWatcher?.Dispose();
            deviceInsertedWatcher = null;
            deviceRemovedWatcher?.Stop();
            deviceRemovedWatcher?.Dispose();
            deviceRemovedWatcher = null;
        }

        protected override void OnClosed(EventArgs e)
        {
            StopUSBWatchers();
            // Detaching from the static SystemEvents event keeps that event from holding a
            // reference to this closed window.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            base.OnClosed(e);
        }

        private async void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            // WMI raises EventArrived on a worker thread, so the reload, which touches controls,
            // is marshalled to the dispatcher.
            await Dispatcher.InvokeAsync(async () =>
            {
                await LoadUSBDrivesToUCAsync(); // 先執行 await
            });
        }

        private async void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            await Dispatcher.InvokeAsync(async () =>
            {
                await LoadUSBDrivesToUCAsync(); // 先執行 await
            });
        }

        /// <summary>
        /// Queries Win32_DiskDrive on a thread-pool thread and returns the disks that pass the
        /// media-type and size filters. An exception stops the scan and returns what was collected
        /// so far, possibly an empty list, but never null.
        /// </summary>
        public async Task<ObservableCollection<USB_Info_Resort>> GetUSBInfoAsync()
        {
            ObservableCollection<USB_Info_Resort> USBInfoList = new ObservableCollection<USB_Info_Resort>();
            try
            {
                await Task.Run(() =>
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        // MediaType is lower-cased before comparing; disks that report none are
                        // skipped.
                        string mediaType = disk.Properties["MediaType"]?.Value?.ToString()?.ToLower() ?? string.Empty;
                        if (mediaType == "")
                        {
                            continue;
                        }

                        // Removable and external disks are named by Caption. Other media types
                        // that do not contain "fixed" are kept too but named by Model, so types
                        // such as "fixed hard disk media" are never listed.
                        if (mediaType == "removable media" || mediaType == "external hard disk media")
                        {
                            string interfaceType = disk.Properties["InterfaceType"]?.Value?.ToString()?.ToLower() ?? string.Empty;
                            string pnpDeviceId = disk.Properties["PNPDeviceID"]?.Value?.ToString()?.ToLower() ?? string.Empty;

                            string caption = disk.Properties["Caption"]?.Value?.ToString() ?? "Unknown";
                            string index = disk.Properties["Index"]?.Value?.ToString() ?? "Unknown";
                            // Converts bytes to binary gigabytes rounded to two places:
                            // 32,000,000,000 bytes gives 29.8 and the text "29.8 GB". A missing
                            // Size gives 0, which the 26 GB filter drops.
                            double sizeGB = Math.Round((disk.Properties["Size"]?.Value != null ? (ulong)disk["Size"] : 0) / (1024.0 * 1024 * 1024), 2);
                            string capacity = $"{sizeGB} GB";

                            // The bound of 26 admits a drive sold as 32 GB, whose binary size is
                            // about 29.8.
                            if (sizeGB >= 26)
                            {
                                USBInfoList.Add(new USB_Info_Resort
                                {
                                    USB_Index = index,
                                    USB_Name_Re = caption,
                                    USB_CapacityGB_Re = capacity
                                });
                            }
                        }
                        else if (!mediaType.Contains("fixed"))
                        {
                            string interfaceType = disk.Properties["InterfaceType"]?.Value?.ToString()?.ToLower() ?? string.Empty;
                            string pnpDeviceId = disk.Properties["PNPDeviceID"]?.Value?.ToString()?.ToLower() ?? string.Empty;

                            string caption = disk.Properties["Caption"]?.Value?.ToString();
                            string index = disk.Properties["Index"]?.Value?.ToString() ?? "Unknown";
                            double sizeGB = Math.Round((disk.Properties["Size"]?.Value != null ? (ulong)disk["Size"] : 0) / (1024.0 * 1024 * 1024), 2);
                            string capacity = $"{sizeGB} GB";

                            if (sizeGB >= 26)
                            {
                                USBInfoList.Add(new USB_Info_Resort
                                {
                                    USB_Index = index,
                                    USB_Name_Re = (disk.Properties["Model"]?.Value?.ToString() ?? "Unknown"),
                                    USB_CapacityGB_Re = capacity
                                });
                            }
                        }
                    }
                });
            }
            catch (Exception)
            {
            }
            return USBInfoList;
        }

        private async Task MakeUFDProcessAsync(string usbIndex)
        {
            try
            {
                // Starts creation on the host, then learns the outcome only by polling
                // CheckUFDState for the same disk index.
                var ret = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes($"MakeUFD;{usbIndex}"));
                UC_Service1.Logger.WriteLog("MakeUFDP Start");
                int retryCount = 0;

                // At most 100 polls 36 s apart, so roughly 3600 s (one hour) of in-progress
                // replies before the loop stops.
                while (retryCount < 100)
                {
                    // The blocking SendData call runs on the thread pool so the UI stays
                    // responsive between polls.
                    byte[] resultdata = await Task.Run(() => DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes($"CheckUFDState;{usbIndex}")));
                    // A single byte 0x01 leads to success page 3, and 0x02 means keep waiting. Any
                    // other reply, including an empty or longer array, leads to failure page 4.
                    if (resultdata.SequenceEqual(new byte[] { 0x01 }))
                    {
                        await this.Dispatcher.InvokeAsync(() =>
                        {
                            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                            MainGrid.Visibility = Visibility.Visible;
                            BorderGrid2.Visibility = Visibility.Hidden;
                            BorderGrid3.Visibility = Visibility.Visible;
                            Btn_OK3.Focus();
                        });
                        UC_Service1.Logger.WriteLog("MakeUFDP Success");
                        return;
                    }
                    else if (resultdata.SequenceEqual(new byte[] { 0x02 }))
                    {
                        Str_Creating_recovery_UFD = (string)FindResource("Str_Creating_recovery_UFD");
                        Str_Please_Wait = (string)FindResource("Str_Please_Wait");
                        // Sent before retryCount is incremented, so the first message carries 0
                        // and the hundredth carries 99.
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes($"ShowWaiting;{retryCount};{Str_Creating_recovery_UFD};{Str_Please_Wait};"));
                        retryCount++;
                        UC_Service1.Logger.WriteLog("MakeUFDP Processing : " + retryCount);
                        await Task.Delay(36000);
                    }
                    else
                    {
                        await this.Dispatcher.InvokeAsync(() =>
                        {
                            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                            MainGrid.Visibility = Visibility.Visible;
                            BorderGrid2.Visibility = Visibility.Hidden;
                            BorderGrid4.Visibility = Visibility.Visible;
                            Btn_OK4.Focus();
                        });
                        UC_Service1.Logger.WriteLog("MakeUFDP Fail");
                        return;
                    }
                }
                // Reached only after 100 in-progress replies; the registry flag below decides
                // between the success and failure pages.
                UC_Service1.Logger.WriteLog("Time out");
                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                if (retryCount >= 100)
                {
                    // Only the exact string "True" counts as success.
                    var BurnSuccess = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\BurnRecovery", "BurnSuccess", "").ToString();
                    if (BurnSuccess == "True")
                    {
                        await this.Dispatcher.InvokeAsync(() =>
                        {
                            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                            MainGrid.Visibility = Visibility.Visible;
                            BorderGrid2.Visibility = Visibility.Hidden;
                            BorderGrid3.Visibility = Visibility.Visible;
                            Btn_OK3.Focus();
                        });
                        UC_Service1.Logger.WriteLog("MakeUFDP Success");
                        return;
                    }
                    else
                    {
                        await this.Dispatcher.InvokeAsync(() =>
                        {
                            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                            MainGrid.Visibility = Visibility.Visible;
                            BorderGrid2.Visibility = Visibility.Hidden;
                            BorderGrid4.Visibility = Visibility.Visible;
                            Btn_OK4.Focus();
                        });
                        UC_Service1.Logger.WriteLog("MakeUFDP Fail");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from sending, polling or resource lookup ends on failure page 4
                // with the waiting indicator hidden.
                UC_Service1.Logger.WriteLog("MakeUFDP Error :" + ex.Message.ToString());
                await this.Dispatcher.InvokeAsync(() =>
                {
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
                    MainGrid.Visibility = Visibility.Visible;
                    BorderGrid2.Visibility = Visibility.Hidden;
                    BorderGrid4.Visibility = Visibility.Visible;
                    Btn_OK4.Focus();
                });
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        // Handle keyboard navigation
        private void Button_KeyDown(object sender, KeyEventArgs e)
        {
            // Up from the button moves focus to the drive list, and marking the key handled stops
            // WPF's own directional move.
            if (e.Key == Key.Up)
            {
                RadioItemList.Focus();  // 焦點移到 ItemsControl
                e.Handled = true;  // 防止事件向上傳遞（需鍵盤導覽支援）
            }
        }

        private void RadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is RadioButton radioButton)
            {
                ItemsControl itemsControl = this.RadioItemList;
                // 取得目前 ItemsControl.Item 容器(Contentpresenter)
                ContentPresenter container = FindParent<ContentPresenter>(radioButton);
                if (container == null)
                {
                    return;
                }

                // The radio button's index comes from the ContentPresenter generated for its item.
                int currentIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                // Down adds 1 and Up subtracts 1. Any other key leaves the index unchanged, so
                // focus is reapplied to the same button and the key is marked handled. Up on the
                // first row gives -1, fails the range check, and is left to WPF.
                int newIndex = currentIndex;
                // Enter selects the focused row and clears IsSelected on every other row, so one
                // drive stays selected.
                if (e.Key == Key.Return)
                {
                    // 更新所有項目的 IsSelected 狀態
                    if (currentIndex >= 0 && currentIndex < itemsControl.Items.Count)
                    {
                        for (int i = 0; i < itemsControl.Items.Count; i++)
                        {
                            if (itemsControl.Items[i] is USB_Info_Resort item)
                            {
                                item.IsSelected = (i == currentIndex);
                            }
                        }
                    }
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Escape)
                {
                    this.RadioItemList.Focus();
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Down)
                {
                    // Down：移動到下一個項目
                    newIndex = currentIndex + 1;
                    // Down on the last row leaves the list and focuses the start button.
                    if (newIndex >= itemsControl.Items.Count)
                    {
                        Btn_StartExecuteRecovery.Focus();
                        e.Handled = true;
                        return;
                    }

                }
                else if (e.Key == Key.Up)
                {
                    // Up：移動到上一個項目
                    newIndex = currentIndex - 1;
                }
                // 確保新索引有效
                if (newIndex >= 0 && newIndex < itemsControl.Items.Count)
                {
                    // 取得目標項目
                    ContentPresenter targetContainer = itemsControl.ItemContainerGenerator.ContainerFromIndex(newIndex) as ContentPresenter;
                    // ContainerFromIndex gives null for a row whose container has not been
                    // generated, and the key then stays unhandled.
                    if (targetContainer != null)
                    {
                        // 尋找目標項目的 RadioButton
                        RadioButton targetRadioButton = FindVisualChild<RadioButton>(targetContainer);
                        if (targetRadioButton != null)
                        {
                            targetRadioButton.Focus();
                            e.Handled = true;  // 防止事件向上傳遞
                        }
                    }
                }

            }
        }
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {

            // Starts from the parent, so the child itself is never returned even if it is a T;
            // returns null when no ancestor matches.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Depth-first in child order: each child is tested before its own subtree, the first
            // match wins, and null means none was found.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T result)
                {
                    return result;
                }
                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }

        private void ItemsContro_lPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Acts only on keys aimed at the ItemsControl itself, not on keys bubbling up from a
            // radio button inside it, and only when the list has items.
            if (e.OriginalSource == sender && RadioItemList.Items.Count > 0)
            {
                // Enter moves focus to the first row's radio button; Down skips the list and goes
                // to the start button.
                if (e.Key == Key.Return)
                {
                    if (RadioItemList.ItemContainerGenerator.ContainerFromIndex(0) is ContentPresenter firstContainer)
                    {
                        var firstRadioButton = FindVisualChild<RadioButton>(firstContainer);
                        if (firstRadioButton != null)
                        {
                            firstRadioButton.Focus();
                            e.Handled = true;
                            return;
                        }
                    }
                }
                else if (e.Key == Key.Down)
                {
                    Btn_StartExecuteRecovery.Focus();
                    e.Handled = true;
                }
            }
        }
    }
}
