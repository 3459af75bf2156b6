/*
 * Hosts a settings screen with a vertical submenu of radio buttons, one per settings component,
 * and loads the selected component's content into Grid_Component. On load it shows only the
 * buttons whose component reported a positive main-entry result, then checks and focuses either a
 * requested button or the default one. Checking a button routes through ChangeComponent, which
 * runs on the dispatcher at Input priority and, while the shared lock-UI flag is set, first
 * queries the lock state and may refuse the switch and restore the previous selection. Keyboard
 * handlers move focus between the submenu and the content, and Escape or footer B asks the main UI
 * to go back. The footer A and X handlers act on the focused element or send a scan request, and
 * the mouse handlers skip a press that closely follows a touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Text;
using SharedData;
using System.Globalization;
using RadioButtonWithIcon = UC_Dynamic.RadioButtonWithIcon;
using Localization = SharedData.Localization;

namespace UC_Settings
{
    /// <summary>
    /// Interaction logic for UC_Settings1.xaml
    /// </summary>
    public partial class UC_Settings1 : UserControl
    {
        /// <summary>
        /// Writes to a per-component folder under the shared data root; Log switches the file name
        /// each day.
        /// </summary>
        private readonly LogWriter LogToFile = new LogWriter();
        /// <summary>
        /// Maps each component key to its submenu button, and is built once on the first Loaded. It
        /// stays null until then, which is why the visibility and focus handlers check it for null.
        /// </summary>
        private Dictionary<string, RadioButtonWithIcon> mCmptRbtnPair = null;
        public Dictionary<string, RadioButtonWithIcon> CmptRbtnPair
        {
            get { return mCmptRbtnPair; }
        }

        /// <summary>
        /// Static, so every instance shares it; it guards the writes to
        /// DataCenter.SwitchToComponent and DataCenter.SwitchedComponent_RBTN made in Loaded and
        /// Unloaded.
        /// </summary>
        private static object syncLockObj = new object(); // lock the sync. flag.
        /// <summary>
        /// The button of the component last selected or shown. The Checked handlers compare against
        /// it so that re-checking this button to restore state does not start another switch.
        /// </summary>
        private RadioButtonWithIcon _oldFocusedCmpt;

        private List<RadioButtonWithIcon> mRbtnList;

        /// <summary>
        /// History of content elements that were replaced, with their component names in the list
        /// below; ChangeComponent pushes the outgoing element only when the name changes.
        /// </summary>
        List<UIElement> PreviousComponents = new List<UIElement>();
        List<string> PreviousComponentsName = new List<string>() ;
        /// <summary>
        /// Empty means no component content has been mapped since construction or since the last
        /// clearing Unload.
        /// </summary>
        string mCurrentComponentName = "";

        /// <summary>
        /// Last touch time of each footer button. The mouse handlers compare against it so one tap
        /// does not fire the action twice.
        /// </summary>
        DateTime dt_Footer_A_TouchDown = DateTime.Now;
        DateTime dt_Footer_B_TouchDown = DateTime.Now;
        DateTime dt_Footer_X_TouchDown = DateTime.Now;

        /// <summary>
        /// Applies the current UI language and the theme skin, with the dark skin as the layout
        /// replaced, before any content loads.
        /// </summary>
        public UC_Settings1()
        {
            InitializeComponent();
            Localization.ChangeToCurrentUILanguage(this);
            Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + SharedData.API.GetTheme().ToString(), this);
            LogToFile.SetPath(System.IO.Path.Combine(SharedData.Data.Root_Folder_in_PData, "Log", "UI", DataCenter.ComponentName));

            Console.WriteLine("---- UC_Settings ----");
            // 8-inch models use a fixed height of 1200 for both the control and its root grid.
            if (SharedData.API.Is8inchModel())
            {
                this.Height = 1200;
                Grid_Root.Height = 1200;
            }
        }
        /// <summary>
        /// Log failures are swallowed, so logging never breaks a UI handler.
        /// </summary>
        internal void Log(string log)
        {
            try
            {
                string dt_str = System.DateTime.Now.ToString("yyyy-MM-dd");
                // The file name is changed only when it lacks today's "yyyy-MM-dd" text. The first
                // write on a new day therefore starts a new file named from the component name and
                // that day's date.
                if (!LogToFile.GetFilename().Contains(dt_str))
                {
                    LogToFile.SetFilename(DataCenter.ComponentName + "_" + dt_str + ".log");
                }
                LogToFile.WriteLine(log);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Order matters: build the button map, set visibility, choose the target button, then
        /// check it and focus it. Checking the button is what triggers ChangeComponent through its
        /// Checked handler.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("---- UC_Settings : UserControl_Loaded ----");
            Log($"---- UC_Settings : UserControl_Loaded ----");
            try
            {
                string c = System.Globalization.CultureInfo.CurrentUICulture.Name;
                // German UI cultures get a smaller font, size 28, on this one button; UpdateLayout
                // applies it before the size is logged.
                if (c.StartsWith("de", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    rbtn_NoiseCancellation.FontSize = 28;
                    rbtn_NoiseCancellation.UpdateLayout();
                }
                Log($"CurrentUICulture={c} ; FontSize={rbtn_NoiseCancellation.FontSize}");
            }
            catch (Exception ex)
            {
                Log("Exception on changing rbtn_NoiseCancellation FontSize. " + ex.Message);
            }

            // Built only once, so later Loaded events reuse the same map and keep the buttons'
            // state.
            if (mCmptRbtnPair == null)
            {
                try
                {
                    mCmptRbtnPair = new Dictionary<string, RadioButtonWithIcon>()
                    {
                        {"AiEngine", rbtn_AiEngine},
                        {"MysticLight", rbtn_MysticLight},
                        {"Nahimic", rbtn_Nahimic},
                        {"NoiseCancellation", rbtn_NoiseCancellation},
                        {"MediaGallery", rbtn_MediaGallery},
                        {"SystemInfo", rbtn_SystemInfo },
                        {"Storage", rbtn_Storage },
                        {"Battery", rbtn_Battery },
                        {"Service", rbtn_Service },
                        {"GeneralSettings", rbtn_GeneralSettings },
                    };
                    mRbtnList = mCmptRbtnPair.Values.ToList();
                }
                catch (Exception ex)
                {
                    Log("Exception on creating mCmptRbtnPair. " + ex.Message);
                }
            }
            // Counted but not read further here.
            int count_visible_component = 0;
            foreach (var cmptName in mCmptRbtnPair.Keys)
            {
                // A button is shown only when its key exists in the loader's results and the value
                // is above zero. For example, a result of 0 or -1 collapses the button, and a
                // missing key logs "key not exist".
                if (DataCenter.componentLoader.CmptMainEntryRstPair.ContainsKey(cmptName) && DataCenter.componentLoader.CmptMainEntryRstPair[cmptName] > 0)
                {
                    count_visible_component++;
                    try
                    {
                        mCmptRbtnPair[cmptName].Visibility = System.Windows.Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        Log($"Exception on changing mCmptRbtnPair[{cmptName}].Visibility to Visible. " + ex.Message);
                    }
                }
                else
                {
                    Log($"Hide {cmptName} component since return value from UI MainEntry is {(DataCenter.componentLoader.CmptMainEntryRstPair.ContainsKey(cmptName) ? DataCenter.componentLoader.CmptMainEntryRstPair[cmptName].ToString() : "key not exist")}");
                    try
                    {
                        mCmptRbtnPair[cmptName].Visibility = System.Windows.Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        Log($"Exception on changing mCmptRbtnPair[{cmptName}].Visibility to Collapsed. " + ex.Message);
                    }
                }
            }
            
            // The default target is the first button unless another screen asked to open a
            // specific component.
            RadioButtonWithIcon r = rbtn_AiEngine;
            // A request is consumed once: it is cleared under the lock so a later Loaded falls
            // back to the default. The chosen button is kept in SwitchedComponent_RBTN, which
            // Unloaded reads.
            if (mCmptRbtnPair.ContainsKey(DataCenter.SwitchToComponent))
            {
                r = mCmptRbtnPair[DataCenter.SwitchToComponent];
                lock (syncLockObj)
                {
                    DataCenter.SwitchToComponent = "";
                    DataCenter.SwitchedComponent_RBTN = r;
                }
            }
            // If the target is already checked, setting IsChecked again raises no Checked event.
            // With an empty content grid the component would then never load, so ChangeComponent
            // is called directly with the key found by reverse lookup.
            if (r.IsChecked == true && Grid_Component.Children.Count == 0)
            {
                ChangeComponent(mCmptRbtnPair.First(p => p.Value == r).Key);
            }
            // This runs before _oldFocusedCmpt is updated, so its Checked handler still sees the
            // previous button and goes on to ChangeComponent. If the target already equals
            // _oldFocusedCmpt from an earlier load, the handler returns early.
            r.IsChecked = true;
            _oldFocusedCmpt = r;
            
            // Input priority runs after pending DataBind, Render and Loaded work, so the button is
            // laid out and focusable when Focus() is called.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                r.Focus();
                Console.WriteLine("UC_Settings : focus on " + r.Name);
            }), DispatcherPriority.Input);
            Log($"---- UC_Settings : UserControl_Loaded Finished ----");
        }

        /// <summary>
        /// Content and history survive the unload only when the last selection was the default
        /// button or the button opened by a switch request. Otherwise everything is reset so the
        /// next Loaded starts fresh.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("---- UC_Settings : UserControl_Unloaded ----");
            try
            {
                if (_oldFocusedCmpt != rbtn_AiEngine && _oldFocusedCmpt != DataCenter.SwitchedComponent_RBTN)
                {
                    // Clears the loaded content along with the pending switch request and the back
                    // history, so stale content cannot reappear on the next load.
                    Grid_Component.Children.Clear();
                    lock (syncLockObj)
                    {
                        DataCenter.SwitchToComponent = "";
                        DataCenter.SwitchedComponent_RBTN = null;
                    }
                    PreviousComponents = new List<UIElement>();
                    PreviousComponentsName = new List<string>();
                    mCurrentComponentName = "";
                }
            }
            catch (Exception ex)
            {
                Log("Exception on UserControl_Unloaded: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns at once; the real work is queued on the dispatcher at Input priority. Callers
        /// cannot assume the content has changed when this returns.
        /// </summary>
        public void ChangeComponent(string cmptName)
        {
            Console.WriteLine("---- UC_Settings : ChangeComponent to " + cmptName + "----");
            Log("Change to " + cmptName);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // While the lock-UI flag is set, each switch first sends the lock query command
                // and branches on the exact reply bytes.
                if (DataCenter.componentLoader.mFlag_LockUI)
                {
                    byte[] rst = DataCenter.componentLoader.SendDataToMysticLight(DataCenter.componentLoader.CMD_MysticLight_LockUI);
                    // Still locked: re-focus and re-check the previous button and stop. The
                    // re-check hits the sender == _oldFocusedCmpt guard in the Checked handlers,
                    // so no new switch is started.
                    if (rst.SequenceEqual(DataCenter.componentLoader.CMD_MysticLight_LockUI_ML)) // in Lock UI state
                    {
                        _oldFocusedCmpt.Focus();
                        _oldFocusedCmpt.IsChecked = true;
                        return;
                    }
                    else if (rst.SequenceEqual(DataCenter.componentLoader.CMD_MysticLight_UnLockUI_ML)) // allow jump between components.
                    {
                        // This reply clears the flag but still restores the previous button
                        // without switching, so the user must select the target again.
                        lock (DataCenter.componentLoader.syncLockObj)
                        {
                            DataCenter.componentLoader.mFlag_LockUI = false;
                        }
                        _oldFocusedCmpt.Focus();
                        _oldFocusedCmpt.IsChecked = true;
                        return;
                    }
                    else if (rst.SequenceEqual(DataCenter.componentLoader.CMD_MysticLight_UnLockUI)) // allow jump between components.
                    {
                        // This reply clears the flag and re-queues the same switch. Because the
                        // flag is now false, that second pass takes the unlocked branch and loads
                        // the component.
                        lock (DataCenter.componentLoader.syncLockObj)
                        {
                            DataCenter.componentLoader.mFlag_LockUI = false;
                        }
                        ChangeComponent(cmptName);
                    }
                    else
                    {
                        // Any other reply restores the previous selection only if the flag is
                        // still set; if it was cleared meanwhile, nothing happens on this pass.
                        if (DataCenter.componentLoader.mFlag_LockUI)
                        {
                            _oldFocusedCmpt.Focus();
                            _oldFocusedCmpt.IsChecked = true;
                            return;
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Pushes the outgoing content onto the history only when switching to a
                        // different component, so reselecting the current one adds no duplicate
                        // entry.
                        if (Grid_Component.Children.Count > 0 && mCurrentComponentName != cmptName)
                        {
                            UIElement child = Grid_Component.Children[Grid_Component.Children.Count - 1];
                            PreviousComponents.Add(child);
                            PreviousComponentsName.Add(mCurrentComponentName);
                        }
                        // Clearing first leaves MapToContent an empty grid. The history keeps only
                        // the last child that was present before clearing.
                        Grid_Component.Children.Clear();
                        // The live-update loader is mapped with its first display name plus
                        // "Scan"; every other component uses its first display name as is.
                        // DisplayName must return at least one entry.
                        if (cmptName.Equals("LiveUpdate"))
                        {
                            DataCenter.componentLoader.CmptLoaderPair[cmptName].MapToContent(DataCenter.componentLoader.CmptLoaderPair[cmptName].DisplayName()[0] + "Scan", Grid_Component);
                        }
                        else
                        {
                            DataCenter.componentLoader.CmptLoaderPair[cmptName].MapToContent(DataCenter.componentLoader.CmptLoaderPair[cmptName].DisplayName()[0], Grid_Component);
                        }
                        mCurrentComponentName = cmptName;
                        // A name that is not a key of the map throws here after the content is
                        // already mapped, and the catch below logs it. The content then stays, but
                        // the submenu selection is not updated.
                        if (mCmptRbtnPair != null)
                        {
                            _oldFocusedCmpt = mCmptRbtnPair[cmptName];
                            if (_oldFocusedCmpt.IsChecked == false)
                            {
                                _oldFocusedCmpt.IsChecked = true;
                            }
                            if (!_oldFocusedCmpt.IsFocused)
                            {
                                _oldFocusedCmpt.Focus();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log($"Exception on {nameof(ChangeComponent)}({cmptName}): {ex.Message}");
                    }
                }
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Queued at Input priority so focus returns to the last selected button after the caller's
        /// own focus changes have run.
        /// </summary>
        public void BackToSubMenu()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _oldFocusedCmpt?.Focus();
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Empty until a component has been mapped into Grid_Component.
        /// </summary>
        internal string CurrentComponentName
        {
            get { return mCurrentComponentName; }
        }

        /// <summary>
        /// Does not use the local history lists. It sends the text "BackToPreviousComponent" as
        /// UTF-8 bytes to the main UI, which decides where to go.
        /// </summary>
        private void BackToPreviousComponent()
        {
            // Re-posts itself onto the UI thread when called from another thread, so the send
            // always happens on the dispatcher thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(BackToPreviousComponent), DispatcherPriority.Input);
                return;
            }
            try
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes("BackToPreviousComponent");
                SharedData.API.SendDataToMainUI(data);
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }

        /// <summary>
        /// Replays the action that was blocked while the UI was locked, using the source recorded
        /// by the Checked and Escape handlers.
        /// </summary>
        internal void Action_Resume_After_Unlock(ComponentLoader.SourceToTriggerLockUi sourceToTriggerLockUi)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // For a button source, Focus comes first and then IsChecked. When that button
                // differs from _oldFocusedCmpt, the Checked handler runs and calls ChangeComponent
                // again, now unlocked. None does nothing.
                switch (sourceToTriggerLockUi)
                {
                    case ComponentLoader.SourceToTriggerLockUi.None:
                        break;
                    case ComponentLoader.SourceToTriggerLockUi.rbtn_AiEngine:
                        rbtn_AiEngine.Focus();
                        rbtn_AiEngine.IsChecked = true;
                        break;
                    case ComponentLoader.SourceToTriggerLockUi.rbtn_MysticLight:
                        rbtn_MysticLight.Focus();
                        rbtn_MysticLight.IsChecked = true;
                        break;
                    case ComponentLoader.SourceToTriggerLockUi.rbtn_Nahimic:
                        rbtn_Nahimic.Focus();
                        rbtn_Nahimic.IsChecked = true;
                        break;
                    case ComponentLoader.SourceToTriggerLockUi.rbtn_NoiseCancellation:
                        rbtn_NoiseCancellation.Focus();
                        rbtn_NoiseCancellation.IsChecked = true;
                        break;
                    case ComponentLoader.SourceToTriggerLockUi.rbtn_MediaGallery:
                        rbtn_MediaGallery.Focus();
                        rbtn_MediaGallery.IsChecked = true;
                        break;
                    case ComponentLoader.SourceToTriggerLockUi.rbtn_SystemInfo:
                        rbtn_SystemInfo.Focus();
                        rbtn_SystemInfo.IsChecked = true;
                        break;
                    case ComponentLoader.SourceToTriggerLockUi.rbtn_Storage:
                        rbtn_Storage.Focus();
                        rbtn_Storage.IsChecked = true;
                        break;
                    case ComponentLoader.SourceToTriggerLockUi.rbtn_GeneralSettings:
                        rbtn_GeneralSettings.Focus();
                        rbtn_GeneralSettings.IsChecked = true;
                        break;
                    case ComponentLoader.SourceToTriggerLockUi.rbtn_Battery:
                        rbtn_Battery.Focus();
                        rbtn_Battery.IsChecked = true;
                        break;
                    case ComponentLoader.SourceToTriggerLockUi.rbtn_Service:
                        rbtn_Service.Focus();
                        rbtn_Service.IsChecked = true;
                        break;
                    // The Escape source resumes by sending the same back request that
                    // BackToPreviousComponent sends.
                    case ComponentLoader.SourceToTriggerLockUi.BackToPreviousComponent:
                        byte[] data = System.Text.Encoding.UTF8.GetBytes("BackToPreviousComponent");
                        SharedData.API.SendDataToMainUI(data);
                        break;
                }
            }), DispatcherPriority.Input);
        }

        #region Main UI callback

        private void Grid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }
        #endregion

        #region ---------------------------Sub Menu-------------------------------
        // Use _oldFocusedCmpt to check if the click event is from selecting new item
        // or from switching component back to previous item.
        // https://stackoverflow.com/questions/2699676/wpf-combobox-problem-with-selectionchanged-being-triggered-when-it-should-not-be#answer-2699750

        #region Radio button click event to switch component
        private void Rbtn_AiEngine_Checked(object sender, RoutedEventArgs e)
        {
            Console.WriteLine($"UC_Settings : Rbtn_AiEngine_Checked from {e.OriginalSource}");
            // Ignores the Checked event raised when the current selection is re-checked to restore
            // state after a refused switch.
            if (sender == _oldFocusedCmpt)
            {
                return;
            }
            // While locked, records which button asked to switch so Action_Resume_After_Unlock can
            // replay it after the unlock.
            if (DataCenter.componentLoader.mFlag_LockUI)
            {
                lock (DataCenter.componentLoader.syncLockObj)
                {
                    DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.rbtn_AiEngine;
                }
            }
            ChangeComponent("AiEngine");
        }

        private void Rbtn_MysticLight_Checked(object sender, RoutedEventArgs e)
        {
            // Same guard as the other Checked handlers: a re-check of the current button starts no
            // switch.
            if (sender == _oldFocusedCmpt)
            {
                return;
            }
            // Records this button as the lock source so the switch can be replayed after unlock.
            if (DataCenter.componentLoader.mFlag_LockUI)
            {
                lock (DataCenter.componentLoader.syncLockObj)
                {
                    DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.rbtn_MysticLight;
                }
            }
            ChangeComponent("MysticLight");
        }

        private void Rbtn_Nahimic_Checked(object sender, RoutedEventArgs e)
        {
            // Same re-check guard as the other handlers.
            if (sender == _oldFocusedCmpt)
            {
                return;
            }
            // Records this button as the lock source; ChangeComponent then queries the lock state.
            if (DataCenter.componentLoader.mFlag_LockUI)
            {
                lock (DataCenter.componentLoader.syncLockObj)
                {
                    DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.rbtn_Nahimic;
                }
            }
            ChangeComponent("Nahimic");
        }

        private void Rbtn_NoiseCancellation_Checked(object sender, RoutedEventArgs e)
        {
            // Same re-check guard as the other handlers.
            if (sender == _oldFocusedCmpt)
            {
                return;
            }
            // Records this button as the lock source for replay after unlock.
            if (DataCenter.componentLoader.mFlag_LockUI)
            {
                lock (DataCenter.componentLoader.syncLockObj)
                {
                    DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.rbtn_NoiseCancellation;
                }
            }
            ChangeComponent("NoiseCancellation");
        }

        private void Rbtn_MediaGallery_Checked(object sender, RoutedEventArgs e)
        {
            // Same re-check guard as the other handlers.
            if (sender == _oldFocusedCmpt)
            {
                return;
            }
            // Records this button as the lock source for replay after unlock.
            if (DataCenter.componentLoader.mFlag_LockUI)
            {
                lock (DataCenter.componentLoader.syncLockObj)
                {
                    DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.rbtn_MediaGallery;
                }
            }
            ChangeComponent("MediaGallery");
        }

        private void Rbtn_Storage_Checked(object sender, RoutedEventArgs e)
        {
            // Same re-check guard as the other handlers.
            if (sender == _oldFocusedCmpt)
            {
                return;
            }
            // Records this button as the lock source for replay after unlock.
            if (DataCenter.componentLoader.mFlag_LockUI)
            {
                lock (DataCenter.componentLoader.syncLockObj)
                {
                    DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.rbtn_Storage;
                }
            }
            ChangeComponent("Storage");
        }

        private void Rbtn_SystemInfo_Checked(object sender, RoutedEventArgs e)
        {
            // Same re-check guard as the other handlers.
            if (sender == _oldFocusedCmpt)
            {
                return;
            }
            // Records this button as the lock source for replay after unlock.
            if (DataCenter.componentLoader.mFlag_LockUI)
            {
                lock (DataCenter.componentLoader.syncLockObj)
                {
                    DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.rbtn_SystemInfo;
                }
            }
            ChangeComponent("SystemInfo");
        }

        private void Rbtn_Battery_Checked(object sender, RoutedEventArgs e)
        {
            // Same re-check guard as the other handlers.
            if (sender == _oldFocusedCmpt)
            {
                return;
            }
            // Records this button as the lock source for replay after unlock.
            if (DataCenter.componentLoader.mFlag_LockUI)
            {
                lock (DataCenter.componentLoader.syncLockObj)
                {
                    DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.rbtn_Battery;
                }
            }
            ChangeComponent("Battery");
        }

        private void Rbtn_Service_Checked(object sender, RoutedEventArgs e)
        {
            // Same re-check guard as the other handlers.
            if (sender == _oldFocusedCmpt)
            {
                return;
            }
            // Records this button as the lock source for replay after unlock.
            if (DataCenter.componentLoader.mFlag_LockUI)
            {
                lock (DataCenter.componentLoader.syncLockObj)
                {
                    DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.rbtn_Service;
                }
            }
            ChangeComponent("Service");
        }

        private void Rbtn_GeneralSettings_Checked(object sender, RoutedEventArgs e)
        {
            // Same re-check guard as the other handlers.
            if (sender == _oldFocusedCmpt)
            {
                return;
            }
            // Records this button as the lock source for replay after unlock.
            if (DataCenter.componentLoader.mFlag_LockUI)
            {
                lock (DataCenter.componentLoader.syncLockObj)
                {
                    DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.rbtn_GeneralSettings;
                }
            }
            ChangeComponent("GeneralSettings");
        }
        #endregion

        #region Keyboard event for submenu radio button
        /// <summary>
        /// To get the first focusable item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rbtn_SubMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handles keys on middle submenu buttons; the top and bottom buttons use their own
            // handlers, which add wrap-around. Up and Down are left to normal focus navigation
            // here.
            Console.WriteLine($"UC_Settings : Rbtn_SubMenu_PreviewKeyDown: sender= {(sender as RadioButtonWithIcon).Name} ; Key= {e.Key}");
            if (e.Key == Key.Right)
            {
                MoveToTheRight();
                e.Handled = true; // must set to true to prevent focus from moving to the next focusable item.
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Checking is deferred to Input priority so the key event finishes first; the
                // Checked handler then performs the switch.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as RadioButtonWithIcon).IsChecked = true;
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // While locked, Escape does not go back at once. It records the back request as
                // the lock source and sends the lock query, and any resume goes through
                // Action_Resume_After_Unlock.
                if (DataCenter.componentLoader.mFlag_LockUI)
                {
                    lock (DataCenter.componentLoader.syncLockObj)
                    {
                        DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.BackToPreviousComponent;
                    }
                    DataCenter.componentLoader.SendDataToMysticLight(DataCenter.componentLoader.CMD_MysticLight_LockUI);
                }
                else
                {
                    BackToPreviousComponent();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handler for the top submenu button. Right moves into the content with an Up traversal,
        /// and Up wraps focus to the last submenu item.
        /// </summary>
        private void Rbtn_SubMenu_Top_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine($"UC_Settings : Rbtn_SubMenu_Top_PreviewKeyDown : sender= {(sender as RadioButtonWithIcon).Name} ; Key= {e.Key}");
            if (e.Key == Key.Right)
            {
                // Grid_Component.MoveFocus is asked for direction Up, not First, when leaving the
                // top button. MoveToTheRight tries that request only as its last fallback.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    bool b = Grid_Component.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    Console.WriteLine($"UC_Settings : Rbtn_SubMenu_Top_PreviewKeyDown : Grid_Component.MoveFocus().Up, result = {b}");
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as RadioButtonWithIcon).IsChecked = true;
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                // Up on the first item wraps to the last focusable item in the submenu panel
                // instead of leaving the menu.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    bool b = Sp_subMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Last));
                    Console.WriteLine($"UC_Settings : Rbtn_SubMenu_Top_PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {b}");
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                if (DataCenter.componentLoader.mFlag_LockUI)
                {
                    lock (DataCenter.componentLoader.syncLockObj)
                    {
                        DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.BackToPreviousComponent;
                    }
                    DataCenter.componentLoader.SendDataToMysticLight(DataCenter.componentLoader.CMD_MysticLight_LockUI);
                }
                else
                {
                    BackToPreviousComponent();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handler for the bottom submenu button. It mirrors the top handler, but Down wraps to the
        /// first item and Right uses the full MoveToTheRight cascade.
        /// </summary>
        private void Rbtn_SubMenu_Bottom_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine($"UC_Settings : Rbtn_SubMenu_Bottom_PreviewKeyDown : sender= {(sender as RadioButtonWithIcon).Name} ; Key= {e.Key}");
            if (e.Key == Key.Right)
            {
                MoveToTheRight();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as RadioButtonWithIcon).IsChecked = true;
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                // Down on the last item wraps to the first focusable item in the submenu panel.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    bool b = Sp_subMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine($"UC_Settings : Rbtn_SubMenu_Bottom_PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {b}");
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Same lock-aware Escape handling as the other submenu handlers.
                if (DataCenter.componentLoader.mFlag_LockUI)
                {
                    lock (DataCenter.componentLoader.syncLockObj)
                    {
                        DataCenter.componentLoader.mTriggerLockUiFrom = ComponentLoader.SourceToTriggerLockUi.BackToPreviousComponent;
                    }
                    DataCenter.componentLoader.SendDataToMysticLight(DataCenter.componentLoader.CMD_MysticLight_LockUI);
                }
                else
                {
                    BackToPreviousComponent();
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Tries three focus moves in order and stops at the first that succeeds: the first
        /// focusable element in the content grid, then a Right move from the submenu panel, then an
        /// Up move in the content grid. Each result is written to the console and the log.
        /// </summary>
        private void MoveToTheRight()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool rstMoveFocus = false;
                // rstMoveFocus was just set to false, so this first attempt always runs.
                if (!rstMoveFocus) // move from submenu list to the right side
                {
                    rstMoveFocus = Grid_Component.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine($"UC_Settings : PreviewKeyDown : Grid_Component.MoveFocus().First, result = {rstMoveFocus}");
                    Log($"PreviewKeyDown : Grid_Component.MoveFocus().First, result = {rstMoveFocus}");
                }
                if (!rstMoveFocus)
                {
                    rstMoveFocus = Sp_subMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                    Console.WriteLine($"UC_Settings : PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {rstMoveFocus}");
                    Log($"PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {rstMoveFocus}");
                }
                if (!rstMoveFocus)
                {
                    rstMoveFocus = Grid_Component.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    Console.WriteLine($"UC_Settings : PreviewKeyDown : Grid_Component.MoveFocus().Up, result = {rstMoveFocus}");
                    Log($"PreviewKeyDown : Grid_Component.MoveFocus().Up, result = {rstMoveFocus}");
                }
            }), DispatcherPriority.Input);
        }
        #endregion
        #endregion

        #region ---------------------------Left Side Menu ----------------------
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Only the change to visible acts, deferred to Input priority so the control is laid out
        /// before focusing.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine("-------- UC_Settings is " + ((bool)e.NewValue ? "visible" : "invisible") + ". --------");
            if (((UserControl)sender).IsVisible)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var rst = false;
                    var checkedItem = rbtn_AiEngine;
                    // Picks the checked button, or checks the default button when the map is
                    // missing or nothing is checked. Checking the default may trigger its Checked
                    // handler and a component switch.
                    if (mCmptRbtnPair == null)
                    {
                        checkedItem.IsChecked = true;
                    }
                    else if (mCmptRbtnPair.Values.Any(x => x.IsChecked == true))
                    {
                        checkedItem = mCmptRbtnPair.Values.First(x => x.IsChecked == true);
                    }
                    else
                    {
                        checkedItem.IsChecked = true;
                    }

                    rst = checkedItem.Focus();
                    Console.WriteLine($"UC_Settings : UserControl_IsVisibleChanged : Focus() on checked button ({checkedItem.Name}) = {rst} , this.IsKeyboardFocusWithin= {this.IsKeyboardFocusWithin}");
                    // Focus() can fail, for example when the button is not yet focusable;
                    // Keyboard.Focus is tried as a second attempt and its result is only logged.
                    if (!rst)
                    {
                        var x = Keyboard.Focus(checkedItem) as UIElement;
                        Console.WriteLine($"UC_Settings : UserControl_IsVisibleChanged : Keyboard.Focus({checkedItem.Name}) = {x} , this.IsKeyboardFocusWithin= {this.IsKeyboardFocusWithin}");
                    }
                }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Returns the logical focus of the application's first window when there is one, otherwise
        /// the keyboard focus, otherwise null. The prefix only changes the console text.
        /// </summary>
        private UIElement GetFocusedElement(string messagePrefix="")
        {
            string message;
            // Uses Windows[0], so this assumes the application has at least one open window.
            UIElement fmFocusedElement = FocusManager.GetFocusedElement(System.Windows.Application.Current.Windows[0]) as UIElement;
            if (fmFocusedElement != null)
            {
                message = $"UC_Settings : {(string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ")}FocusManager.GetFocusedElement() = {fmFocusedElement} , this.IsKeyboardFocusWithin= {this.IsKeyboardFocusWithin}";
                Console.WriteLine(message);
            }
            UIElement keyboardFocusElement = Keyboard.FocusedElement as UIElement;
            if (keyboardFocusElement != null)
            {
                message = $"UC_Settings : {(string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ")}Keyboard.FocusedElement = {keyboardFocusElement.ToString()} , this.IsKeyboardFocusWithin= {this.IsKeyboardFocusWithin}";
                Console.WriteLine(message);
            }

            // Logical focus wins over keyboard focus when both exist.
            if (fmFocusedElement != null)
            {
                return fmFocusedElement;
            }
            else if (keyboardFocusElement != null)
            {
                return keyboardFocusElement;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// When keyboard focus enters the submenu, it is redirected to the checked button. Tabbing
        /// into the menu therefore lands on the current selection, not on whichever button the
        /// traversal reached.
        /// </summary>
        private void Sp_subMenu_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"UC_Settings : Sp_subMenu_IsKeyboardFocusWithinChanged= {Sp_subMenu.IsKeyboardFocusWithin}");
            if (Sp_subMenu.IsKeyboardFocusWithin)
            {
                bool rst;
                // Without a button map, or with nothing checked, the default button is checked and
                // focus moves to the panel's first focusable item.
                if (mCmptRbtnPair == null)
                {
                    rbtn_AiEngine.IsChecked = true;
                    rst = Sp_subMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine($"UC_Settings : Sp_subMenu_IsKeyboardFocusWithinChanged : MoveFocus().First = {rst}");
                    Log($"Sp_subMenu_IsKeyboardFocusWithinChanged : MoveFocus().First = {rst}");
                    return;
                }
                else if (mCmptRbtnPair.Values.Any(x => x.IsChecked == true))
                {
                    // Any focus entry into the panel lands on the first checked button; that
                    // Focus() call keeps focus inside the panel.
                    rst = mCmptRbtnPair.Values.First(x => x.IsChecked == true).Focus();
                    Console.WriteLine($"UC_Settings : Sp_subMenu_IsKeyboardFocusWithinChanged2 : Focus() on checked button = {rst}");
                    Log($"Sp_subMenu_IsKeyboardFocusWithinChanged2 : Focus() on checked button = {rst}");
                    return;
                }
                else
                {
                    rbtn_AiEngine.IsChecked = true;
                    rst = Sp_subMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine($"UC_Settings : Sp_subMenu_IsKeyboardFocusWithinChanged3 : MoveFocus() = {rst}");
                    Log($"Sp_subMenu_IsKeyboardFocusWithinChanged3 : MoveFocus() = {rst}");
                    return;
                }
            }
            else
            {
                Console.WriteLine($"UC_Settings : Sp_subMenu_IsKeyboardFocusWithinChanged= {Sp_subMenu.IsKeyboardFocusWithin} and footer is {((grid_footer.Visibility == Visibility.Visible) ? "visible" : "invisible")}");
            }
        }

        private void Sp_subMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Rbtn_SubMenu_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Sp_subMenu_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Grid_subMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Grid_subMenu_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Grid_subMenu_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"UC_Settings : Grid_subMenu_IsKeyboardFocusedChanged= {(sender as UIElement).IsKeyboardFocusWithin}");
        }

        private void UserControl_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"UC_Settings : UserControl_IsKeyboardFocusWithinChanged= {(sender as UIElement).IsKeyboardFocusWithin}");
        }
        #endregion

        #region ---------------------------- Footer Button Event --------------------
        /// <summary>
        /// A mouse press within 200 ms after a touch on the same button is ignored, so a tap that
        /// WPF also promotes to a mouse press runs the action only once.
        /// </summary>
        private void Footer_A_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_A_TouchDown).TotalMilliseconds > 200)
            {
                Button_A_Event();
            }
        }
        /// <summary>
        /// Stamps the touch time before acting so the promoted mouse press that follows is filtered
        /// out.
        /// </summary>
        private void Footer_A_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_A_TouchDown = DateTime.Now;
            Button_A_Event();
        }

        /// <summary>
        /// Acts on whatever element currently has focus, so the footer A button works like a press
        /// of that element. With no focused element it does nothing.
        /// </summary>
        private void Button_A_Event()
        {
            string message;
            var focusedObj = GetFocusedElement();
            if (focusedObj != null)
            {
                // A button gets a raised Click routed event, so its Click handlers run.
                if (focusedObj is Button)
                {
                    focusedObj.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (focusedObj is CheckBox)
                {
                    var cb = (focusedObj as CheckBox);
                    // Flips a checked or unchecked box. An indeterminate box (null) becomes
                    // checked.
                    if (cb.IsChecked.HasValue)
                    {
                        if (cb.IsChecked.Value == true)
                        {
                            cb.IsChecked = false;
                        }
                        else
                        {
                            cb.IsChecked = true;
                        }
                    }
                    else
                    {
                        cb.IsChecked = true;
                    }
                }
                else if (focusedObj is RadioButtonWithIcon)
                {
                    (focusedObj as RadioButtonWithIcon).IsChecked = true;
                }
                else
                {
                    message = $"Button_A_Event but not recognized focused element : {focusedObj}";
                    Log(message);
                }
            }
        }
        /// <summary>
        /// Same 200 ms touch filter as footer A.
        /// </summary>
        private void Footer_B_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_B_TouchDown).TotalMilliseconds > 200)
            {
                Button_B_Event();
            }
        }
        private void Footer_B_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_B_TouchDown = DateTime.Now;
            Button_B_Event();
        }

        /// <summary>
        /// Footer B is the same back request as Escape when unlocked, but it does not check the
        /// lock-UI flag first.
        /// </summary>
        private void Button_B_Event()
        {
            BackToPreviousComponent();
        }

        /// <summary>
        /// Same 200 ms touch filter as footer A.
        /// </summary>
        private void Footer_X_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DateTime.Now.Subtract(dt_Footer_X_TouchDown).TotalMilliseconds > 200)
            {
                Button_X_Event();
            }
        }
        private void Footer_X_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_X_TouchDown = DateTime.Now;
            Button_X_Event();
        }

        /// <summary>
        /// Sends the UTF-8 text "Scan" straight to the live-update loader's DataReceived. That
        /// loader must be registered in CmptLoaderPair under "LiveUpdate", or the lookup throws.
        /// </summary>
        private void Button_X_Event()
        {
            DataCenter.componentLoader.CmptLoaderPair["LiveUpdate"].DataReceived(System.Text.Encoding.UTF8.GetBytes("Scan"));
        }
        #endregion
    }
}
