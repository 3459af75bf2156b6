/*
 * A WPF user control that lets the user choose between two modes for the M keys, "Macro" or
 * "Combination", kept in step with a string value in the registry. On load it reads the stored
 * value to set the two check boxes. If no watcher exists yet, it also starts a WMI
 * RegistryValueChangeEvent watcher, held in a shared DataCenter field and stopped and disposed on
 * unload. Checking a box sends a SetRegistryStringValue request through DataCenter._communicator,
 * but only when the stored value names the other mode. Click and Enter handlers toggle the partner
 * box so the pair move together.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Management;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows.Threading;

namespace UC_ControlMode
{
    public partial class UC_CombinationKeys : UserControl
    {
        /// <summary>
        /// Key path relative to HKEY_LOCAL_MACHINE, the hive named in the watcher query.
        /// </summary>
        private string registryPath_OsdEditor = @"SOFTWARE\PELRAVEL\PELRAVEL Center M\OsdEditor";
        private string registryValue_MKeysFunctionUserSet = "MKeysFunctionUserSet";

        public UC_CombinationKeys()
        {
            InitializeComponent();

            // Eight-inch screens get a fixed height of 1200.
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            {
                this.Height = 1200;
            }
        }

        #region Loaded and Unloaded

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the exact strings "Macro" or "Combination" check a box; any other value leaves
            // both unchecked.
            if (DataCenter.RegistryValueExists(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet))
            {
                object val = DataCenter.GetRegistryValue(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet);

                if (val != null)
                {
                    CheckBox_MacroKeys.IsChecked = val.ToString() == "Macro"? true : false;
                    CheckBox_CombinationKeys.IsChecked = val.ToString() == "Combination" ? true : false;
                }
            }

            // The watcher lives in a shared DataCenter field, so a control loaded while one
            // already runs creates no second watcher. None is created when the value is absent.
            if (DataCenter.Watcher_MKeysFunctionUserSet == null && DataCenter.RegistryValueExists(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet))
            {
                // WQL string literals need doubled backslashes, so each separator in the key path
                // becomes two.
                string eventQuery = $"SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='{registryPath_OsdEditor.Replace("\\", "\\\\")}' AND ValueName='{registryValue_MKeysFunctionUserSet}'";

                if (Environment.Is64BitOperatingSystem)
                {
                    // The only "SOFTWARE" in the query is at the start of KeyPath, so on 64-bit
                    // Windows the watch moves to the WOW6432Node branch, with the separator
                    // doubled to match.
                    eventQuery = eventQuery.Replace("SOFTWARE", "SOFTWARE\\\\WOW6432Node");
                }

                try
                {
                    DataCenter.Watcher_MKeysFunctionUserSet = new ManagementEventWatcher(eventQuery);
                    DataCenter.Watcher_MKeysFunctionUserSet.EventArrived += MKeysFunctionChanged_EventArrived;
                    // EventArrived is raised on a WMI thread, not the UI thread.
                    DataCenter.Watcher_MKeysFunctionUserSet.Start();

                    DataCenter.Log("Combination Keys Page - Started monitoring M Keys Function changes.");
                }
                catch (Exception ex)
                {
                    DataCenter.Log($"An error occurred: {ex.ToString()}");
                }
            }
        }

        /// <summary>
        /// Clears the shared watcher whichever instance created it; resetting it to null lets the
        /// next load start a fresh one.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataCenter.Watcher_MKeysFunctionUserSet != null)
                {
                    DataCenter.Watcher_MKeysFunctionUserSet.Stop();
                    DataCenter.Watcher_MKeysFunctionUserSet.Dispose();
                    DataCenter.Watcher_MKeysFunctionUserSet = null;

                    DataCenter.Log("Combination Keys Page - Stopped monitoring M Keys Function changes.");
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log($"An error occurred: {ex.ToString()}");
            }
        }

        /// <summary>
        /// Re-reads the registry instead of using the event payload, and ignores values other than
        /// the two known modes.
        /// </summary>
        private void MKeysFunctionChanged_EventArrived(object sender, EventArrivedEventArgs e)
        {
            object val = DataCenter.GetRegistryValue(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet);

            if (val != null)
            {
                if (val.ToString() == "Macro" || val.ToString() == "Combination")
                {
                    // Marshals the update to the UI thread. Setting IsChecked fires the Checked
                    // handlers, but they see the stored value already equal to the new mode and
                    // send nothing, so no write loop starts.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CheckBox_MacroKeys.IsChecked = val.ToString() == "Macro" ? true : false;
                        CheckBox_CombinationKeys.IsChecked = val.ToString() == "Combination" ? true : false;

                    }), DispatcherPriority.Render);
                }
            }
        }

        #endregion

        #region 鍵盤啟動

        #region MacroKeys

        /// <summary>
        /// Enter on an unchecked box flips both boxes. On an already checked box it changes
        /// nothing, yet still marks the key handled, so Enter can never leave both unchecked.
        /// </summary>
        private void CheckBox_MacroKeys_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (CheckBox_MacroKeys.IsChecked == false)
                {
                    CheckBox_MacroKeys.IsChecked = !CheckBox_MacroKeys.IsChecked;
                    CheckBox_CombinationKeys.IsChecked = !CheckBox_CombinationKeys.IsChecked;
                }

                e.Handled = true;
            }
        }

        #endregion

        #region CombinationKeys

        private void CheckBox_CombinationKeys_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (CheckBox_CombinationKeys.IsChecked == false)
                {
                    CheckBox_CombinationKeys.IsChecked = !CheckBox_CombinationKeys.IsChecked;
                    CheckBox_MacroKeys.IsChecked = !CheckBox_MacroKeys.IsChecked;
                }

                e.Handled = true;
            }
        }

        #endregion

        #endregion

        #region Select MacroKeys or CombinationKeys

        #region MacroKeys

        /// <summary>
        /// Sends the change only when the stored value is "Combination". A check caused by load or
        /// the watcher finds "Macro" already stored and sends nothing. The request is a
        /// pipe-separated UTF-8 string of command, key path, value name and new value.
        /// </summary>
        private void CheckBox_MacroKeys_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataCenter.RegistryValueExists(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet))
                {
                    object val = DataCenter.GetRegistryValue(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet);

                    if (val != null)
                    {
                        if (val.ToString() == "Combination")
                        {
                            DataCenter.Log("Set Registry To Macro Keys.");
                            DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes($"SetRegistryStringValue|{registryPath_OsdEditor}|{registryValue_MKeysFunctionUserSet}|Macro"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log($"An error occurred: {ex.ToString()}");
            }
        }

        #endregion

        #region CombinationKeys
        /// <summary>
        /// Mirror of the Macro handler: sends "Combination" only when "Macro" is stored.
        /// </summary>
        private void CheckBox_CombinationKeys_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataCenter.RegistryValueExists(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet))
                {
                    object val = DataCenter.GetRegistryValue(registryPath_OsdEditor, registryValue_MKeysFunctionUserSet);

                    if (val != null)
                    {
                        if (val.ToString() == "Macro")
                        {
                            DataCenter.Log("Set Registry To Combination Keys.");
                            DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes($"SetRegistryStringValue|{registryPath_OsdEditor}|{registryValue_MKeysFunctionUserSet}|Combination"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log($"An error occurred: {ex.ToString()}");
            }
        }

        #endregion
        #endregion


        #region Other Event
        /// <summary>
        /// Toggles the partner after the box toggles itself. Example: with Macro checked, clicking
        /// it unchecks Macro and checks Combination, whose Checked handler then requests
        /// "Combination".
        /// </summary>
        private void CheckBox_MacroKeys_Click(object sender, RoutedEventArgs e)
        {
            CheckBox_CombinationKeys.IsChecked = !CheckBox_CombinationKeys.IsChecked;
        }

        /// <summary>
        /// Same pairing from the Combination side.
        /// </summary>
        private void CheckBox_CombinationKeys_Click(object sender, RoutedEventArgs e)
        {
            CheckBox_MacroKeys.IsChecked = !CheckBox_MacroKeys.IsChecked;
        }

        #endregion Other Event
    }
}
