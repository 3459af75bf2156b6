using System;
using System.Windows;
using Windows.Devices.Enumeration;
using SharedData;

namespace UC_Bluetooth
{
    // The watcher stop and the pair/unpair step that the screen calls by name; the outcome comes
    // back through DeviceWatcher_Updated, which reads isPairing / isUnpairing and the selection.
    public partial class UC_Bluetooth1
    {
        /// <summary>Detaches and stops the current watcher; events of an old watcher are ignored anyway.</summary>
        private void StopBtDeviceWatcher()
        {
            if (mDeviceWatcher == null)
                return;
            mDeviceWatcher.Added -= DeviceWatcher_Added;
            mDeviceWatcher.Updated -= DeviceWatcher_Updated;
            mDeviceWatcher.Removed -= DeviceWatcher_Removed;
            mDeviceWatcher.EnumerationCompleted -= DeviceWatcher_EnumerationCompleted;
            mDeviceWatcher.Stopped -= DeviceWatcher_Stopped;
            if (mDeviceWatcher.Status == DeviceWatcherStatus.Started || mDeviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                mDeviceWatcher.Stop();
            mDeviceWatcher = null;
        }

        /// <summary>
        /// Pairs the selected device, or forgets it when it is paired already. A pairing request
        /// is accepted at once (Custom_PairingRequested); a failure ends the wait here.
        /// </summary>
        private async void PairButton_Click(object sender, RoutedEventArgs e)
        {
            selectedBtDeviceDisplay = ResultsListView.SelectedItem as BluetoothDeviceDisplay;
            if (selectedBtDeviceDisplay == null)
                return;
            DeviceInformation deviceInfo = selectedBtDeviceDisplay.DeviceInformation;
            try
            {
                if (!selectedBtDeviceDisplay.IsPaired)
                {
                    isPairing = true;
                    API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowWaiting;;" + mConnecting + ";"));
                    deviceInfo.Pairing.Custom.PairingRequested += Custom_PairingRequested;
                    DevicePairingResult result = await deviceInfo.Pairing.Custom.PairAsync(DevicePairingKinds.ConfirmOnly, DevicePairingProtectionLevel.Default);
                    deviceInfo.Pairing.Custom.PairingRequested -= Custom_PairingRequested;
                    AddLog($"Pairing result of {selectedBtDeviceDisplay.Name} = {result.Status}", true, true);
                    if (result.Status != DevicePairingResultStatus.Paired && result.Status != DevicePairingResultStatus.AlreadyPaired)
                        EndPairingWait();
                }
                else
                {
                    isUnpairing = true;
                    API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowWaiting;;" + mDisconnecting + ";"));
                    DeviceUnpairingResult result = await deviceInfo.Pairing.UnpairAsync();
                    AddLog($"Unpairing result of {selectedBtDeviceDisplay?.Name} = {result.Status}", true, true);
                    if (result.Status != DeviceUnpairingResultStatus.Unpaired && result.Status != DeviceUnpairingResultStatus.AlreadyUnpaired)
                        EndPairingWait();
                }
            }
            catch (Exception ex)
            {
                Log("Exception on PairButton_Click : " + ex.Message);
                EndPairingWait();
            }
        }

        private void EndPairingWait()
        {
            isPairing = false;
            isUnpairing = false;
            selectedBtDeviceDisplay = null;
            API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideWaiting"));
            ShowFooterIfFocused();
        }
    }
}
