/*
 * Shows how full the local disks and any SD card are, lets the user choose where captures are
 * stored, and copies captures between the local Captures folder and a folder on the card. The
 * constructor computes disk space, starts a worker thread for the WMI-based card scan, reads the
 * storage setting from the registry and starts a WMI watcher for disk drive arrivals and removals.
 * File system watchers, the WMI watcher and the worker thread rerun the space calculations on
 * their own threads and then call SetStorageUI, which queues every control update on the UI
 * dispatcher. Key handlers move focus in fixed orders between main-page blocks and two overlays,
 * and SetUIElementFocusable switches which set can take focus. Requests reach the host as text
 * commands sent through SharedData.API.SendDataToMainUI.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SharedData;
using System.ComponentModel;
using System.IO;
using System.Security.Policy;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Point = System.Windows.Point;

namespace UC_Storage
{
    /// <summary>
    /// Interaction logic for UC_Storage.xaml
    /// </summary>
    public partial class UserControl1 : System.Windows.Controls.UserControl
    {
        #region 
        /// <summary>
        /// One watcher per drive counted in the first GetDiskSpaceInfo pass. The array is built
        /// only while this is null, so later passes reuse the same watchers.
        /// </summary>
        private FileSystemWatcher[] watcherDisk;
        /// <summary>
        /// Holds watchers for the matched card volumes. GetSDCardSpaceInfo disposes and replaces
        /// them on each run, and it stays null when no card matched.
        /// </summary>
        private FileSystemWatcher[] watcherSDCard = null;
        private DateTime previousSizeChangedTriggerTimeDisk = DateTime.Now;
        private DateTime previousSizeChangedTriggerTimeSDCard = DateTime.Now;
        /// <summary>
        /// Totals for the ready drives that are not CD, network or removable. GetDiskSpaceInfo
        /// rewrites them and SetStorageUI reads them on the UI thread.
        /// </summary>
        private SpaceInfo spaceInfoDisk = new SpaceInfo();
        /// <summary>
        /// Totals for matched card volumes only. When no card matches, the previous values stay but
        /// are not shown, because showSDCardBlock is false.
        /// </summary>
        private SpaceInfo spaceInfoSDCard = new SpaceInfo();
        /// <summary>
        /// Cleared and refilled by FindCards at the start of every card scan. An empty list means
        /// the scan matches no drive.
        /// </summary>
        private List<Card> cards = new List<Card>();
        /// <summary>
        /// Set by GetSDCardSpaceInfo and true only when at least one removable volume matched an
        /// entry in cards. It decides whether the card bar, both move blocks and the card location
        /// option are shown.
        /// </summary>
        private bool showSDCardBlock = false;
        /// <summary>
        /// Becomes true once the first worker-thread scan returns. It gates the rewrite of an "SD"
        /// setting to "Local" in SetStorageUI.
        /// </summary>
        private bool sdCardScanDone = false;
        private Thread threadSDCard = null;
        #endregion

        #region Registry path
        /// <summary>
        /// The value under this key and registryValueName holds the capture location. It is read
        /// and written through the named pipe client in the local machine root.
        /// </summary>
        private string registryKey = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Storage";
        private string registryValueName = @"Location";
        /// <summary>
        /// Expected to be "Local" or "SD". SetStorageUI compares it lowercased, so any other value
        /// leaves the location text and checkmarks as they were.
        /// </summary>
        private string storeTo = @"Local";
        #endregion

        #region File folder
        /// <summary>
        /// Filled by GetVariables, and empty when the Captures folder under Videos does not exist.
        /// </summary>
        private string gameBarCaptureFolder = "";
        /// <summary>
        /// Folder name appended to a card's drive to form fileInSDCardFolderWithDriveLetter.
        /// </summary>
        private string fileInSDCardFolder = "Captures";
        /// <summary>
        /// Built by GetSDCardSpaceInfo as the lowercased drive plus the folder name, so "E:" gives
        /// "e:\Captures". It stays empty until a card is matched, and copies to or from an empty
        /// path return false.
        /// </summary>
        private string fileInSDCardFolderWithDriveLetter = "";
        #endregion

        #region Error message
        private string errorMessage = "";
        #endregion
        public UserControl1()
        {
            InitializeComponent();

            // Connect to Named pipe server
            NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);

            // Disk totals are computed synchronously before any SetStorageUI call, so the disk bar
            // has values at the first refresh. This call also creates the disk watchers.
            GetDiskSpaceInfo();

            // The SD card scan runs WMI queries, so it starts on a worker thread. That thread
            // writes the SD fields and showSDCardBlock while the constructor carries on.
            // The same thread calls SetStorageUI once the scan has finished, so the UI shows the
            // scanned SD state.
            threadSDCard = new Thread(new ThreadStart(() => { GetSDCardSpaceInfo(); sdCardScanDone = true; SetStorageUI(); }));
            // SetStorageUI only queues its work on the dispatcher, and this constructor runs on
            // the UI thread. The queued update therefore cannot run until the constructor has
            // finished, and by then GetVariables has set storeTo.
            threadSDCard.Start();

            // Reads storeTo and locates the Captures folder. The card scan may still be running on
            // the worker thread at this point.
            GetVariables();

            // Registers for WMI drive events, so inserting or removing a card starts a new card
            // scan.
            AddUSBRemovableWMIWatcher();
        }

        /// <summary>
        /// Loads the location setting, writes "Local" when the value is reported missing, then
        /// resolves the local Captures folder. Any exception stops the remaining steps and is
        /// swallowed.
        /// </summary>
        private void GetVariables()
        {
            try
            {
                // Storage location
                bool bRegValueNameExist = false;
                // ReadRegistry returns the stored text and uses bRegValueNameExist to report
                // whether the value name exists.
                storeTo = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, registryKey, registryValueName, out bRegValueNameExist);
                // When the value is missing, the default "Local" is written back so later reads
                // find a value.
                if (bRegValueNameExist == false)
                {
                    var result = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKey);
                    NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, registryKey, registryValueName, "Local");
                    storeTo = "Local";
                }

                // Game bar Captures folder
                gameBarCaptureFolder = GetGameBarCapturesFolder();
                // A missing folder only records errorMessage. The empty path is kept, and later
                // copies that involve it return false.
                if (!Directory.Exists(gameBarCaptureFolder))
                {
                    errorMessage = "We can't get Game bar Captures folder";
                }

                // SDCard location file folder
                fileInSDCardFolder = "Captures";
            }
            catch (Exception)
            {
            }
        }

        private string GetGameBarCapturesFolder()
        {
            try
            {
                // The Captures folder under the user's Videos folder is used only if it already
                // exists. Otherwise the result is an empty string, and later copies to or from it
                // fail.
                string gameBarCapturePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "Captures");
                bool isExisting = Directory.Exists(gameBarCapturePath);
                if (isExisting)
                {
                    return gameBarCapturePath;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        #region USB removable WMI watcher
        /// <summary>
        /// Subscribes to WMI instance events for Win32_DiskDrive in root\CIMV2.
        /// __InstanceOperationEvent covers creation, deletion and modification, and
        /// Watcher_EventArrived tells these apart.
        /// </summary>
        public void AddUSBRemovableWMIWatcher()
        {
            WqlEventQuery query = new WqlEventQuery();
            ManagementScope scope = new ManagementScope("root\\CIMV2");
            query.EventClassName = "__InstanceOperationEvent";
            // WithinInterval makes WMI poll, so a drive change can be reported up to three seconds
            // late.
            query.WithinInterval = new TimeSpan(0, 0, 3);//check every 3 seconds
            query.Condition = "TargetInstance ISA 'Win32_DiskDrive' ";
            ManagementEventWatcher watcher = new ManagementEventWatcher(scope, query);
            watcher.EventArrived += Watcher_EventArrived;

            watcher.Query = query;
            watcher.Start();
        }
        /// <summary>
        /// Runs on a WMI delivery thread, not the UI thread. Each of the three event kinds rescans
        /// the cards and queues a UI refresh, and any other event class is ignored.
        /// </summary>
        private void Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject eventInfo = e.NewEvent;
            // ClassPath names the concrete event class, which separates insertion (creation),
            // removal (deletion) and property changes (modification).
            if (eventInfo.ClassPath.ClassName.Equals("__InstanceCreationEvent"))
            {
                GetSDCardSpaceInfo();
                SetStorageUI();
            }
            else if (eventInfo.ClassPath.ClassName.Equals("__InstanceDeletionEvent"))
            {
                GetSDCardSpaceInfo();
                SetStorageUI();
            }
            else if (eventInfo.ClassPath.ClassName.Equals("__InstanceModificationEvent"))
            {
                GetSDCardSpaceInfo();
                SetStorageUI();
            }
        }

        #endregion

        /// <summary>
        /// Queues every control update on the UI dispatcher, because callers run on the worker
        /// thread, on WMI and file watcher threads, or on the UI thread. The try block covers only
        /// the queuing; the lambda runs later outside it and reads the shared fields as they are at
        /// that moment.
        /// </summary>
        private void SetStorageUI()
        {
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Storage UI
                    txtUsedLocalStorage.Text = spaceInfoDisk.spaceInfo;
                    // Use "barTotalStorageDisk.Width" because Grid length won't change after grid initial;
                    double usedLocalStorageWidth = (spaceInfoDisk.usedSpaceInGB / spaceInfoDisk.totalSpaceInGB) * barTotalStorageDisk.Width;
                    barUsedStorageDisk.Width = (int)usedLocalStorageWidth;

                    // The card bar and both move blocks appear and disappear together, so moving
                    // captures is offered only while a card is present.
                    if (showSDCardBlock)
                    {
                        blockSDCard.Visibility = Visibility.Visible;
                        txtUsedSDCard.Text = spaceInfoSDCard.spaceInfo;
                        // Uses the same proportion as the disk bar, with the card totals.
                        double usedSDCardWidth = (spaceInfoSDCard.usedSpaceInGB / spaceInfoSDCard.totalSpaceInGB) * barTotalStorageSDCard.Width;
                        barUsedStorageSDCard.Width = (int)usedSDCardWidth;

                        blockMoveToLocalStorageBorder.Visibility = Visibility.Visible;
                        blockMoveToSDCardBorder.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        blockSDCard.Visibility = Visibility.Collapsed;
                        blockMoveToLocalStorageBorder.Visibility = Visibility.Collapsed;
                        blockMoveToSDCardBorder.Visibility = Visibility.Collapsed;
                    }

                    // Game Bar Captures file location UI
                    if (showSDCardBlock)
                    {
                        // Only "local" and "sd", in any case, change the location text and
                        // checkmarks.
                        if (storeTo.ToLower() == "local")
                        {
                            txtStorageLocation.Text = GetResourceString("String_Local_Storage");
                            imgCheckLocalStorage.Visibility = Visibility.Visible;
                            imgCheckSDCard.Visibility = Visibility.Collapsed;
                            // The card location option stays available only while a card is shown.
                            blockLocationSDCard.Visibility = Visibility.Visible;
                        }
                        else if (storeTo.ToLower() == "sd")
                        {
                            txtStorageLocation.Text = GetResourceString("String_SDCard");
                            imgCheckLocalStorage.Visibility = Visibility.Collapsed;
                            imgCheckSDCard.Visibility = Visibility.Visible;
                            blockLocationSDCard.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Without a card, an "SD" setting is rewritten to "Local" in the registry
                        // and in memory. Captures are never left pointing at a missing card. A
                        // disk change can refresh the UI before the first SD scan ends; that
                        // refresh leaves the setting alone.
                        if (storeTo.ToLower() == "sd" && sdCardScanDone)
                        {
                            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, registryKey, registryValueName, "Local");
                            storeTo = "Local";
                            txtStorageLocation.Text = GetResourceString("String_Local_Storage");
                            imgCheckLocalStorage.Visibility = Visibility.Visible;
                            imgCheckSDCard.Visibility = Visibility.Collapsed;
                        }
                        // Without a card, the card option is hidden whatever value storeTo holds.
                        blockLocationSDCard.Visibility = Visibility.Collapsed;
                    }
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks up a resource by key in this control's resource scope and returns its text, or ""
        /// when the resource is null. FindResource throws when the key is not found, so callers
        /// rely on their own try blocks for missing keys.
        /// </summary>
        public string GetResourceString(string resourceString)
        {
            object objStrBufferStr = null;
            string strBufferStr = "";
            objStrBufferStr = this.FindResource(resourceString);
            if (objStrBufferStr != null)
            {
                strBufferStr = objStrBufferStr.ToString();
            }

            return strBufferStr;
        }

        private void Btn_returnToMain_Click(object sender, RoutedEventArgs e)
        {
            // Sends the command text to the host as UTF-8 bytes; the host acts on the string.
            API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ReturnToMainUI"));
        }

        /// <summary>
        /// The destination is created if it is missing. A missing source sets errorMessage and
        /// copies nothing. Returns false when the copy did not complete.
        /// </summary>
        private bool CopyFiles(string sourceFolder, string destinationFolder)
        {
            try
            {
                if (Directory.Exists(sourceFolder) == false)
                {
                    errorMessage = "The source folder doesn't exist";
                    return false;
                }
                if (Directory.Exists(destinationFolder) == false)
                {
                    // Creating the destination here is what lets the first copy to a card create
                    // its Captures folder.
                    Directory.CreateDirectory(destinationFolder);
                }

                return CopyFilesRecursively(sourceFolder, destinationFolder);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Mirrors the source tree into the target by rebasing each path with string replacement.
        /// With source "e:\Captures" and target "C:\Data\Captures", "e:\Captures\clip.mp4" becomes
        /// "C:\Data\Captures\clip.mp4". Folders are created before files, so each copy has its
        /// parent folder. Source files are left in place. Any exception returns false, and whatever
        /// was already copied stays copied.
        /// </summary>
        private bool CopyFilesRecursively(string sourcePath, string targetPath)
        {
            try
            {
                //First Create all of the directories
                foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                {
                    // CreateDirectory does nothing for a folder that already exists, so a repeated
                    // copy still succeeds here.
                    Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
                }

                //Copy all the files that don't exist in the target yet
                foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                {
                    // The check is by path only. A file with the same name at the target is kept
                    // even if its contents differ.
                    if (File.Exists(newPath.Replace(sourcePath, targetPath)) == false)
                    {
                        File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Handle GotFocus and LostFocus
        /// <summary>
        /// GotFocus and LostFocus are routed events that bubble, so focus moving between children
        /// hides the footer and then shows it again.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            gridMainFooter.Visibility = Visibility.Visible;
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            gridMainFooter.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Windows event handle
        /// <summary>
        /// Back block of the info overlay. Return and Escape close the overlay, Up goes to the
        /// Cancel block of whichever confirmation is visible, and Tab and the other arrows keep
        /// focus here.
        /// </summary>
        private void BlockBackInfo_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                case Key.Escape:
                    BlockBackInfo_Click();
                    e.Handled = true;
                    break;
                case Key.Up:
                    if (blockInfoLocalStorage.Visibility == Visibility.Visible)
                    {
                        blockInfoLocalStorageCancel.Focus();
                    }
                    else if (blockInfoSDCard.Visibility == Visibility.Visible)
                    {
                        blockInfoSDCardCancel.Focus();
                    }
                    e.Handled = true;
                    break;
                case Key.Tab:
                case Key.Left:
                case Key.Right:
                case Key.Down:
                    blockBackInfo.Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Empty, because the action runs on button release in the MouseLeftButtonUp handler.
        /// </summary>
        private void BlockBackInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BlockBackInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockBackInfo_Click();
        }

        /// <summary>
        /// Makes the main page focusable again, tries to return focus to the move block that opened
        /// the overlay, then collapses the overlay.
        /// </summary>
        private void BlockBackInfo_Click()
        {
            try
            {
                // This must come before any Focus call. Main-page blocks are not focusable while
                // an overlay is open, and Focus does nothing on an element that is not focusable.
                SetUIElementFocusable(true);
                if (blockInfoSDCard.Visibility == Visibility.Visible)
                {
                    blockMoveToSDCardBorder.Focus();
                }
                else if (blockInfoLocalStorage.Visibility == this.Visibility)
                {
                    blockMoveToLocalStorageBorder.Focus();
                }
                gridInfo.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }
        private void BlockInfoLocalStorageDone_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockInfoLocalStorageDone_Click();
        }

        /// <summary>
        /// Done block of the card-to-local confirmation. Escape closes it, Return runs the copy,
        /// Tab or Right goes to Cancel, and Left, Up and Down keep focus on Done. Return is not
        /// marked handled.
        /// </summary>
        private void BlockInfoLocalStorageDone_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    BlockBackInfo_Click();
                    e.Handled = true;
                    break;
                case Key.Return:
                    BlockInfoLocalStorageDone_Click();
                    break;
                case Key.Left:
                case Key.Up:
                case Key.Down:
                    blockInfoLocalStorageDone.Focus();
                    e.Handled = true;
                    break;
                case Key.Tab:
                case Key.Right:
                    blockInfoLocalStorageCancel.Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Copies captures from the card folder into the local Captures folder between ShowWaiting
        /// and HideWaiting messages to the host. The copy runs synchronously inside this handler,
        /// on the UI thread.
        /// </summary>
        private void BlockInfoLocalStorageDone_Click()
        {
            try
            {
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowWaiting"));
                // This copies from the card folder into the local capture folder. It depends on
                // GetSDCardSpaceInfo having set fileInSDCardFolderWithDriveLetter.
                // A failed copy leaves the confirmation open instead of closing it as done.
                if (CopyFiles(fileInSDCardFolderWithDriveLetter, gameBarCaptureFolder))
                {
                    SetUIElementFocusable(true);
                    blockMoveToLocalStorageBorder.Focus();
                    gridInfo.Visibility = Visibility.Collapsed;
                }
                // HideWaiting is sent after the copy whether it succeeded or not, and again from
                // the catch, so the host's waiting state is cleared on each path.
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideWaiting"));
            }
            catch (Exception)
            {
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideWaiting"));
            }
        }

        private void BlockInfoLocalStorageCancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockInfoLocalStorageCancel_Click();
        }

        /// <summary>
        /// Cancel block of the card-to-local confirmation. Left goes to Done, Tab and Down go to
        /// the overlay's back block, and Up and Right are swallowed.
        /// </summary>
        private void BlockInfoLocalStorageCancel_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    BlockBackInfo_Click();
                    e.Handled = true;
                    break;
                case Key.Return:
                    BlockInfoLocalStorageCancel_Click();
                    break;
                case Key.Up:
                case Key.Right:
                    e.Handled = true;
                    break;
                case Key.Left:
                    blockInfoLocalStorageDone.Focus();
                    e.Handled = true;
                    break;
                case Key.Tab:
                case Key.Down:
                    blockBackInfo.Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Closes the confirmation without copying. Focusability is switched back first so the
        /// move-to-local block can take focus.
        /// </summary>
        private void BlockInfoLocalStorageCancel_Click()
        {
            try
            {
                SetUIElementFocusable(true);
                blockMoveToLocalStorageBorder.Focus();
                gridInfo.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }

        private void BlockInfoSDCardDone_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockInfoSDCardDone_Click();
        }

        /// <summary>
        /// Same key layout as the card-to-local Done block, acting on the local-to-card
        /// confirmation.
        /// </summary>
        private void BlockInfoSDCardDone_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    BlockBackInfo_Click();
                    e.Handled = true;
                    break;
                case Key.Return:
                    BlockInfoSDCardDone_Click();
                    break;
                case Key.Left:
                case Key.Up:
                case Key.Down:
                    blockInfoSDCardDone.Focus();
                    e.Handled = true;
                    break;
                case Key.Tab:
                case Key.Right:
                    blockInfoSDCardCancel.Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Copies the local Captures folder onto the card folder, and CopyFiles creates the card
        /// folder on first use. As in the other direction, a false result leaves the overlay open
        /// and only the waiting state is cleared.
        /// </summary>
        private void BlockInfoSDCardDone_Click()
        {
            try
            {
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowWaiting"));
                if (CopyFiles(gameBarCaptureFolder, fileInSDCardFolderWithDriveLetter))
                {
                    SetUIElementFocusable(true);
                    blockMoveToSDCardBorder.Focus();
                    gridInfo.Visibility = Visibility.Collapsed;
                }
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideWaiting"));
            }
            catch (Exception)
            {
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideWaiting"));
            }
        }

        private void BlockInfoSDCardCancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockInfoSDCardCancel_Click();
        }

        /// <summary>
        /// Same key layout as the card-to-local Cancel block.
        /// </summary>
        private void BlockInfoSDCardCancel_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    BlockBackInfo_Click();
                    e.Handled = true;
                    break;
                case Key.Return:
                    BlockInfoSDCardCancel_Click();
                    break;
                case Key.Up:
                case Key.Right:
                    e.Handled = true;
                    break;
                case Key.Left:
                    blockInfoSDCardDone.Focus();
                    e.Handled = true;
                    break;
                case Key.Tab:
                case Key.Down:
                    blockBackInfo.Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Closes without copying and returns focus to the move-to-card block.
        /// </summary>
        private void BlockInfoSDCardCancel_Click()
        {
            try
            {
                SetUIElementFocusable(true);
                blockMoveToSDCardBorder.Focus();
                gridInfo.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Back block of the location overlay. Return and Escape close it, Up goes to the card
        /// option, and the other keys keep focus here.
        /// </summary>
        private void BlockBackLocation_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                case Key.Escape:
                    BlockBackLocation_Click();
                    e.Handled = true;
                    break;
                case Key.Up:
                    blockLocationSDCard.Focus();
                    e.Handled = true;
                    break;
                case Key.Tab:
                case Key.Left:
                case Key.Right:
                case Key.Down:
                    blockBackLocation.Focus();
                    e.Handled = true;
                    break;
            }
        }

        private void BlockBackLocation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BlockBackLocation_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockBackLocation_Click();
        }

        /// <summary>
        /// Focusability is restored before focus moves to the main-page location block that opened
        /// this overlay.
        /// </summary>
        private void BlockBackLocation_Click()
        {
            try
            {
                SetUIElementFocusable(true);
                gridLocation.Visibility = Visibility.Collapsed;
                blockStorageLocationBorder.Focus();
            }
            catch (Exception)
            {
            }
        }

        private void BlockLocationLocalStorage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockLocationLocalStorage_Click();
        }

        /// <summary>
        /// Local option. Return selects it, Tab and Down go to the card option, and Up, Left and
        /// Right keep focus here. Escape closes the overlay but is not marked handled.
        /// </summary>
        private void BlockLocationLocalStorage_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    BlockBackLocation_Click();
                    break;
                case Key.Return:
                    BlockLocationLocalStorage_Click();
                    e.Handled = true;
                    break;
                case Key.Up:
                    blockLocationLocalStorage.Focus();
                    e.Handled = true;
                    break;
                case Key.Tab:
                case Key.Down:
                    blockLocationSDCard.Focus();
                    e.Handled = true;
                    break;
                case Key.Left:
                case Key.Right:
                    blockLocationLocalStorage.Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Stores "Local" through the pipe client, sets storeTo to match, closes the overlay and
        /// queues a refresh so the text and checkmarks follow the new value.
        /// </summary>
        private void BlockLocationLocalStorage_Click()
        {
            try
            {
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, registryKey, registryValueName, "Local");
                storeTo = "Local";
                SetUIElementFocusable(true);
                gridLocation.Visibility = Visibility.Collapsed;
                blockStorageLocationBorder.Focus();
                SetStorageUI();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Card option. Up goes to the local option, and Tab and Down go to the overlay's back
        /// block.
        /// </summary>
        private void BlockLocationSDCard_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    BlockBackLocation_Click();
                    break;
                case Key.Return:
                    BlockLocationSDCard_Click();
                    e.Handled = true;
                    break;
                case Key.Up:
                    blockLocationLocalStorage.Focus();
                    e.Handled = true;
                    break;
                case Key.Tab:
                case Key.Down:
                    blockBackLocation.Focus();
                    e.Handled = true;
                    break;
                case Key.Left:
                case Key.Right:
                    blockLocationSDCard.Focus();
                    e.Handled = true;
                    break;
            }
        }

        private void BlockLocationSDCard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BlockLocationSDCard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockLocationSDCard_Click();
        }

        /// <summary>
        /// Stores "SD". The refresh uses the current showSDCardBlock value, so if the card is gone
        /// after the first scan, that refresh rewrites the choice to "Local".
        /// </summary>
        private void BlockLocationSDCard_Click()
        {
            try
            {
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, registryKey, registryValueName, "SD");
                storeTo = "SD";
                SetUIElementFocusable(true);
                gridLocation.Visibility = Visibility.Collapsed;
                blockStorageLocationBorder.Focus();
                SetStorageUI();
            }
            catch (Exception)
            {
            }
        }

        private void BlockStorageLocationBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// First main-page block. Escape leaves the component. Tab and Down skip the move blocks
        /// when they are collapsed and go straight to the back block. Up and Left hand focus beyond
        /// this control through MoveFocus without marking the key handled.
        /// </summary>
        private void BlockStorageLocationBorder_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    BlockBackMain_Click();
                    e.Handled = true;
                    break;
                case Key.Return:
                    BlockStorageLocationBorder_Click();
                    e.Handled = true;
                    break;
                case Key.Up:
                    this.MoveFocus(new System.Windows.Input.TraversalRequest(FocusNavigationDirection.Up));
                    break;
                case Key.Tab:
                case Key.Down:
                    if (blockMoveToLocalStorageBorder.Visibility == Visibility.Visible)
                    {
                        blockMoveToLocalStorageBorder.Focus();
                    }
                    else
                    {
                        blockBackMain.Focus();
                    }
                    e.Handled = true;
                    break;
                case Key.Left:
                    this.MoveFocus(new System.Windows.Input.TraversalRequest(FocusNavigationDirection.Left));
                    break;
                case Key.Right:
                    blockStorageLocationBorder.Focus();
                    e.Handled = true;
                    break;
            }
        }

        private void BlockStorageLocationBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockStorageLocationBorder_Click();
        }

        private void BlockStorageLocationBorder_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Opens the location overlay. Main-page blocks lose focusability first, then the overlay
        /// is shown and the local option takes focus.
        /// </summary>
        private void BlockStorageLocationBorder_Click()
        {
            try
            {
                SetUIElementFocusable(false);
                gridLocation.Visibility = Visibility.Visible;
                blockLocationLocalStorage.Focus();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Second main-page block, shown only while a card is present. Up goes to the location
        /// block, and Tab and Down go to the move-to-card block.
        /// </summary>
        private void BlockMoveToLocalStorageBorder_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    BlockBackMain_Click();
                    e.Handled = true;
                    break;
                case Key.Return:
                    BlockMoveToLocalStorageBorder_Click();
                    e.Handled = true;
                    break;
                case Key.Up:
                    blockStorageLocationBorder.Focus();
                    e.Handled = true;
                    break;
                case Key.Tab:
                case Key.Down:
                    blockMoveToSDCardBorder.Focus();
                    e.Handled = true;
                    break;
                case Key.Left:
                    this.MoveFocus(new System.Windows.Input.TraversalRequest(FocusNavigationDirection.Left));
                    break;
                case Key.Right:
                    blockMoveToLocalStorageBorder.Focus();
                    e.Handled = true;
                    break;
            }
        }

        private void BlockMoveToLocalStorageBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BlockMoveToLocalStorageBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockMoveToLocalStorageBorder_Click();
        }

        /// <summary>
        /// Opens the info overlay with only the card-to-local confirmation visible.
        /// BlockBackInfo_Click and the key handlers use whichever confirmation is visible to pick
        /// their focus target.
        /// </summary>
        private void BlockMoveToLocalStorageBorder_Click()
        {
            try
            {
                SetUIElementFocusable(false);
                gridInfo.Visibility = Visibility.Visible;
                blockInfoLocalStorage.Visibility = Visibility.Visible;
                blockInfoLocalStorageDone.Focus();
                blockInfoSDCard.Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }

        private void BlockMoveToSDCardBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BlockMoveToSDCardBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockMoveToSDCardBorder_Click();
        }

        /// <summary>
        /// Third main-page block. Up goes to move-to-local, and Tab and Down go to the back block.
        /// </summary>
        private void BlockMoveToSDCardBorder_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    BlockBackMain_Click();
                    e.Handled = true;
                    break;
                case Key.Return:
                    BlockMoveToSDCardBorder_Click();
                    e.Handled = true;
                    break;
                case Key.Up:
                    blockMoveToLocalStorageBorder.Focus();
                    e.Handled = true;
                    break;
                case Key.Tab:
                case Key.Down:
                    blockBackMain.Focus();
                    e.Handled = true;
                    break;
                case Key.Left:
                    this.MoveFocus(new System.Windows.Input.TraversalRequest(FocusNavigationDirection.Left));
                    break;
                case Key.Right:
                    blockMoveToSDCardBorder.Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Opens the info overlay with only the local-to-card confirmation visible and focuses its
        /// Done block.
        /// </summary>
        private void BlockMoveToSDCardBorder_Click()
        {
            try
            {
                SetUIElementFocusable(false);
                gridInfo.Visibility = Visibility.Visible;
                blockInfoLocalStorage.Visibility = Visibility.Collapsed;
                blockInfoSDCard.Visibility = Visibility.Visible;
                blockInfoSDCardDone.Focus();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the host to return to the previous component. Escape on every main-page block and
        /// the back block itself lead here.
        /// </summary>
        private void BlockBackMain_Click()
        {
            try
            {
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("BackToPreviousComponent"));
            }
            catch (Exception)
            {
            }
        }

        private void BlockBackMain_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        private void BlockBackMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BlockBackMain_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockBackMain_Click();
        }

        /// <summary>
        /// Last main-page block. Up goes to the move-to-card block, and Tab, Right and Down keep
        /// focus here.
        /// </summary>
        private void BlockBackMain_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                case Key.Escape:
                    BlockBackMain_Click();
                    e.Handled = true;
                    break;
                case Key.Up:
                    blockMoveToSDCardBorder.Focus();
                    e.Handled = true;
                    break;
                case Key.Left:
                    this.MoveFocus(new System.Windows.Input.TraversalRequest(FocusNavigationDirection.Left));
                    break;
                case Key.Tab:
                case Key.Right:
                case Key.Down:
                    blockBackMain.Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Switches which group can hold focus. True makes the four main-page blocks focusable and
        /// the seven listed overlay elements not focusable; false does the reverse. Every open and
        /// close path calls this before it moves focus.
        /// </summary>
        private void SetUIElementFocusable(bool bFocusable)
        {
            // Main page elements
            blockStorageLocationBorder.Focusable = bFocusable;
            blockMoveToLocalStorageBorder.Focusable = bFocusable;
            blockMoveToSDCardBorder.Focusable = bFocusable;
            blockBackMain.Focusable = bFocusable;

            // Popup elements
            blockLocationLocalStorage.Focusable = !bFocusable;
            blockLocationSDCard.Focusable = !bFocusable;
            blockBackLocation.Focusable = !bFocusable;
            blockInfoLocalStorageDone.Focusable = !bFocusable;
            blockInfoLocalStorageCancel.Focusable = !bFocusable;
            blockInfoSDCardDone.Focusable = !bFocusable;
            blockInfoSDCardCancel.Focusable = !bFocusable;
        }
        #endregion

        #region Logger
        /// <summary>
        /// Appends one line to UCStorageLog.txt in a folder under the common application data
        /// folder, creating the folder if needed. The line starts with a millisecond timestamp and
        /// a comma. An empty input writes nothing, and every error is swallowed.
        /// </summary>
        public static void WriteLog(string sLog)
        {
            try
            {
                if (sLog != "")
                {
                    sLog = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "," + sLog;
                    //file path
                    string logFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PELRAVEL" + "\\NormeLor" + "\\OSD");
                    if (!Directory.Exists(logFolderPath))
                    {
                        Directory.CreateDirectory(logFolderPath);
                    }

                    // Opening with append set adds to the existing file or creates it, and the
                    // using block closes the file after each line.
                    using (StreamWriter writer = new StreamWriter(logFolderPath + "\\UCStorageLog.txt", true))
                    {
                        writer.WriteLine(sLog);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Calculate Space Info
        /// <summary>
        /// Sums total and available bytes over every ready drive that is not CD, network or
        /// removable, converts them to GB and stores the rounded results in spaceInfoDisk. On the
        /// first call it also starts a watcher on each such root, so file changes on those drives
        /// trigger a recount.
        /// </summary>
        private void GetDiskSpaceInfo()
        {
            try
            {
                string[] drives = Environment.GetLogicalDrives();
                long totalFreeSpace = 0L;
                long totalSpace = 0L;
                int numberOfDrives = 0;
                foreach (string drive in drives)
                {
                    DriveInfo di = new DriveInfo(drive);

                    // Removable drives are left to the card scan. IsReady has to be checked before
                    // TotalSize, which throws on a drive that is not ready.
                    if (di.DriveType == DriveType.CDRom || di.DriveType == DriveType.Network || di.DriveType == DriveType.Removable || !di.IsReady)
                        continue;
                    totalSpace += di.TotalSize;
                    // AvailableFreeSpace takes per-user quotas into account, so it can be less
                    // than the drive's total free space.
                    totalFreeSpace += di.AvailableFreeSpace;
                    numberOfDrives += 1;
                }

                // Calculate the differences
                double freeSpaceInGB = totalFreeSpace / 1073741824.0;
                // Dividing by 1073741824 (2^30) turns bytes into GB. For example, 536870912000
                // bytes total and 214748364800 free give 500 and 200.
                double totalSpaceInGB = totalSpace / 1073741824.0;

                spaceInfoDisk.totalSpaceInGB = Math.Round(totalSpaceInGB, 2);
                spaceInfoDisk.freeSpaceInGB = Math.Round(freeSpaceInGB, 2);
                // Used is taken from the unrounded values and then rounded, and Math.Abs keeps it
                // non-negative. In the example above, used is 500 − 200 = 300.
                spaceInfoDisk.usedSpaceInGB = Math.Round(Math.Abs(totalSpaceInGB - freeSpaceInGB), 2);

                // The "String_GB_Used" template must be set before spaceInfo is read, because the
                // getter fills placeholders in it.
                spaceInfoDisk.infoCommonString = GetResourceString("String_GB_Used");

                if (watcherDisk == null)
                {
                    // The array is sized from this pass's count, and the second loop applies the
                    // same drive filter to fill the slots.
                    watcherDisk = new FileSystemWatcher[numberOfDrives];

                    int index = 0;
                    foreach (string drive in drives)
                    {
                        DriveInfo di = new DriveInfo(drive);
                        if (di.DriveType == DriveType.CDRom || di.DriveType == DriveType.Network || di.DriveType == DriveType.Removable || !di.IsReady)
                            continue;
                        var fileWatcher = new FileSystemWatcher(di.RootDirectory.FullName);

                        // Size and FileName changes are watched in every subfolder. Each event
                        // recomputes the totals for all drives, not only the drive that changed.
                        fileWatcher.NotifyFilter = NotifyFilters.FileName
                                                 | NotifyFilters.Size;
                        fileWatcher.Filter = "*.*";
                        fileWatcher.Changed += OnDiskChanged;
                        fileWatcher.Deleted += OnDiskDeledted;
                        fileWatcher.IncludeSubdirectories = true;
                        fileWatcher.EnableRaisingEvents = true;
                        watcherDisk[index] = fileWatcher;
                        index++;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on a thread pool thread for each matching change. Each call enumerates all drives
        /// again and queues a UI update.
        /// </summary>
        private void OnDiskChanged(object sender, FileSystemEventArgs e)
        {
            GetDiskSpaceInfo();
            SetStorageUI();
        }

        /// <summary>
        /// Deletions take the same path as changes.
        /// </summary>
        private void OnDiskDeledted(object sender, FileSystemEventArgs e)
        {
            GetDiskSpaceInfo();
            SetStorageUI();
        }

        /// <summary>
        /// Rescans cards through WMI, then sums total and available space over removable drives
        /// whose label and root match a found card. It disposes the previous card watchers and sets
        /// showSDCardBlock. When a card matched, it stores rounded GB totals in spaceInfoSDCard and
        /// creates a watcher for each matched volume.
        /// </summary>
        private void GetSDCardSpaceInfo()
        {
            try
            {
                FindCards();
                string[] drives = Environment.GetLogicalDrives();
                long totalFreeSpace = 0L;
                long totalSpace = 0L;
                int numberOfDrives = 0;
                foreach (string drive in drives)
                {
                    DriveInfo di = new DriveInfo(drive);

                    // Only removable drives are compared with cards, so a card volume that reports
                    // another drive type is never counted.
                    if (di.DriveType != DriveType.Removable)
                        continue;

                    foreach (Card card in cards)
                    {
                        // DriveInfo.Name ends with a backslash and the WMI logical disk ID does
                        // not, so "E:\" matches card drive "E:" plus "\". Both the labels and the
                        // drives are compared lowercased.
                        if (di.VolumeLabel.ToLower() == card.Label.ToLower() && di.Name.ToLower() == card.Drive.ToLower() + "\\")
                        {
                            totalSpace += di.TotalSize;
                            totalFreeSpace += di.AvailableFreeSpace;
                            numberOfDrives += 1;
                            // When several volumes match, the folder from the last match in drive
                            // and card order is kept.
                            fileInSDCardFolderWithDriveLetter = card.Drive.ToLower() + "\\" + fileInSDCardFolder;
                        }
                    }
                }

                // Remove current watcher
                if (watcherSDCard != null)
                {
                    for (int i = 0; i < watcherSDCard.Length; i++)
                    {
                        watcherSDCard[i].Changed -= OnSDCardChanged;
                        watcherSDCard[i].Deleted -= OnSDCardDeledted;
                        watcherSDCard[i].Dispose();
                    }
                }
                // The old watchers are unsubscribed, disposed and then dropped. This
                // method recreates the watchers on every call, whether it is triggered by WMI or
                // by a file change.
                watcherSDCard = null;

                // Show SD card block by default
                showSDCardBlock = true;

                // With no match, the method returns before a new watcher array is built, so
                // watcherSDCard stays null and spaceInfoSDCard keeps its older totals.
                if (numberOfDrives <= 0)
                {
                    showSDCardBlock = false;
                    return;
                }

                // Calculate the differences
                double freeSpaceInGB = totalFreeSpace / 1073741824.0;
                // Uses the same 2^30 conversion as the disk totals.
                double totalSpaceInGB = totalSpace / 1073741824.0;

                spaceInfoSDCard.totalSpaceInGB = Math.Round(totalSpaceInGB, 2);
                spaceInfoSDCard.freeSpaceInGB = Math.Round(freeSpaceInGB, 2);
                spaceInfoSDCard.usedSpaceInGB = Math.Round(Math.Abs(totalSpaceInGB - freeSpaceInGB), 2);

                spaceInfoSDCard.infoCommonString = GetResourceString("String_GB_Used");

                // This is always null here because it was reset above, so the watchers are rebuilt
                // on each scan that finds a card.
                if (watcherSDCard == null)
                {
                    watcherSDCard = new FileSystemWatcher[numberOfDrives];

                    int index = 0;
                    foreach (string drive in drives)
                    {
                        DriveInfo di = new DriveInfo(drive);

                        if (di.DriveType != DriveType.Removable)
                            continue;

                        foreach (Card card in cards)
                        {
                            if (di.VolumeLabel.ToLower() == card.Label.ToLower() && di.Name.ToLower() == card.Drive.ToLower() + "\\")
                            {
                                var fileWatcher = new FileSystemWatcher(di.RootDirectory.FullName);

                                // Card watchers react to LastWrite where the disk watchers react
                                // to Size.
                                fileWatcher.NotifyFilter = NotifyFilters.FileName
                                                         | NotifyFilters.LastWrite;
                                fileWatcher.Filter = "*.*";
                                fileWatcher.Changed += OnSDCardChanged;
                                fileWatcher.Deleted += OnSDCardDeledted;
                                fileWatcher.IncludeSubdirectories = true;
                                fileWatcher.EnableRaisingEvents = true;
                                watcherSDCard[index] = fileWatcher;
                                index++;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each change on the card reruns the full WMI scan, which replaces the watcher that raised
        /// this event.
        /// </summary>
        private void OnSDCardChanged(object sender, FileSystemEventArgs e)
        {
            GetSDCardSpaceInfo();
            SetStorageUI();
        }

        private void OnSDCardDeledted(object sender, FileSystemEventArgs e)
        {
            GetSDCardSpaceInfo();
            SetStorageUI();
        }

        /// <summary>
        /// Rebuilds cards with three nested WMI queries. It finds disk drives whose caption matches
        /// SD%Card, then their partitions through Win32_DiskDriveToDiskPartition, then the logical
        /// disks on each partition through Win32_LogicalDiskToPartition. Each logical disk adds one
        /// Card. Exceptions pass up to GetSDCardSpaceInfo, which swallows them.
        /// </summary>
        private void FindCards()
        {
            cards.Clear();

            // In WQL LIKE, % matches any run of characters, so captions that start with "SD" and
            // end with "Card" qualify.
            using (var searcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_DiskDrive WHERE Caption like 'SD%Card'"))
            {
                foreach (var disk in searcher.Get())
                {
                    // Doubled braces in the format string produce the literal braces that
                    // ASSOCIATORS OF needs around the object path.
                    using (var search = new ManagementObjectSearcher(string.Format(
                    "ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{0}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition",
                        disk["DeviceID"])))
                    {
                        foreach (var partition in search.Get())
                        {
                            using (var logisearch = new ManagementObjectSearcher(string.Format(
                            "ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{0}'}} WHERE AssocClass = Win32_LogicalDiskToPartition",
                                partition["DeviceID"])))
                            {
                                foreach (var entry in logisearch.Get())
                                {
                                    // Formatting with "{0}" turns a null property, such as a
                                    // missing volume name, into "".
                                    cards.Add(new Card(string.Format("{0}", entry["DeviceID"]), string.Format("{0}", disk["Caption"]), string.Format("{0}", entry["VolumeName"])));
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Data Structure
        /// <summary>
        /// One logical volume found by FindCards. Drive is the logical disk ID such as "E:", Name
        /// is the disk drive caption, and Label is the volume name used for matching.
        /// </summary>
        public class Card
        {
            public string Drive { get; set; }
            public string Name { get; set; }
            public string Label { get; set; }

            public Card(string _drive, string _name, string _label)
            {
                Drive = _drive;
                Name = _name;
                Label = _label;
            }
        }

        /// <summary>
        /// Holds rounded GB totals and the display template. Each setter raises PropertyChanged
        /// only when its value actually changes.
        /// </summary>
        public class SpaceInfo : INotifyPropertyChanged
        {
            private double _totalSpaceInGB;
            private double _freeSpaceInGB;
            private double _usedSpaceInGB;
            /// <summary>
            /// Template whose "xxx" and "yyy" are replaced with used and total GB. It must be set
            /// before spaceInfo is read.
            /// </summary>
            public string infoCommonString;
            private string _spaceInfo;

            public event PropertyChangedEventHandler PropertyChanged;
            public void NotifyPropertyChanged(String propName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
                }
            }

            public double totalSpaceInGB
            {
                get { return _totalSpaceInGB; }
                set
                {
                    // The comparison is an exact double comparison, so assigning the same rounded
                    // value again raises no event.
                    if (_totalSpaceInGB != value)
                    {
                        _totalSpaceInGB = value;
                        NotifyPropertyChanged("totalSpaceInGB");
                    }
                }
            }

            public double freeSpaceInGB
            {
                get { return _freeSpaceInGB; }
                set
                {
                    if (_freeSpaceInGB != value)
                    {
                        _freeSpaceInGB = value;
                        NotifyPropertyChanged("freeSpaceInGB");
                    }
                }
            }
            public double usedSpaceInGB
            {
                get { return _usedSpaceInGB; }
                set
                {
                    if (_usedSpaceInGB != value)
                    {
                        _usedSpaceInGB = value;
                        NotifyPropertyChanged("usedSpaceInGB");
                    }
                }
            }

            /// <summary>
            /// Rebuilt from the template on every read, using default double formatting, and raises
            /// its own change notification on each read. With used 300 and total 500, "300" and
            /// "500" take the places of "xxx" and "yyy".
            /// </summary>
            public string spaceInfo
            {
                get
                {
                    _spaceInfo = infoCommonString.Replace("xxx", _usedSpaceInGB.ToString()).Replace("yyy", _totalSpaceInGB.ToString());
                    NotifyPropertyChanged("spaceInfo");
                    return _spaceInfo;
                }
            }
        }
        #endregion
    }
}
