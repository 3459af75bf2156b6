using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SharedData;

namespace UC_MysticLight
{
    /// <summary>
    /// Entry object the main window creates for the lighting screen. It answers the main window's
    /// lock handshake and the service's refresh requests in DataReceived.
    /// </summary>
    public class ComponentLoader : IComponentLoader
    {
        public ComponentLoader()
        {
            DataCenter.componentLoader = this;
        }

        public event SendDataEventHandler SendDataEvent;

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        public string[] DisplayName()
        {
            return new string[1] { "Mystic Light" };
        }

        public int MainEntry()
        {
            return 1;
        }

        /// <summary>
        /// Lock commands (LockUI from another feature, UnLockUI_Close, UnLockUI_Exit) ask whether
        /// the screen may be left. Without pending edits the answer is UnLockUI_ML. With pending
        /// edits the discard dialog is shown for that action and the answer is one zero byte: the
        /// caller waits for the UnLockUI that the dialog's Discard sends. While the dialog is
        /// already open the answer is LockUI_ML.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            try
            {
                if (data.SequenceEqual(DataCenter.CMD_MysticLight_LockUI) ||
                    data.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI_Close) ||
                    data.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI_Exit))
                {
                    if (!DataCenter.bModified_ML)
                    {
                        return DataCenter.CMD_MysticLight_UnLockUI_ML;
                    }
                    if (DataCenter.bModified_ML_Close || DataCenter.bModified_ML_Exit || DataCenter.bModified_ML_OtherFeature ||
                        DataCenter.bModified_ML_BackToPreviousComponent || DataCenter.bModified_ML_Profile)
                    {
                        return DataCenter.CMD_MysticLight_LockUI_ML;
                    }
                    if (DataCenter._Mystic_Light == null)
                    {
                        return DataCenter.CMD_MysticLight_UnLockUI_ML;
                    }

                    if (data.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI_Close))
                    {
                        DataCenter.bModified_ML_Close = true;
                    }
                    else if (data.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI_Exit))
                    {
                        DataCenter.bModified_ML_Exit = true;
                    }
                    else
                    {
                        DataCenter.bModified_ML_OtherFeature = true;
                    }
                    ShowDiscardChange();
                    return new byte[1];
                }

                string command = Encoding.UTF8.GetString(data);
                if (command.Equals("RefreshUI", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (DataCenter._Mystic_Light != null)
                    {
                        InvokeOnScreen(() => DataCenter._Mystic_Light.RefreshUI());
                    }
                }
                else if (command.Equals("Refresh_LightingBrightness", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (DataCenter._Mystic_Light != null && SharedData.API.Is8inchModel())
                    {
                        InvokeOnScreen(() => DataCenter._Mystic_Light.Check_LightingBrightness_Status());
                    }
                }
                else if (command.Equals("ResetToDefault", StringComparison.InvariantCultureIgnoreCase))
                {
                    ResetToDefault();
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("DataReceived Error : " + ex.ToString());
            }
            return new byte[1];
        }

        private void ShowDiscardChange()
        {
            InvokeOnScreen(() =>
            {
                DataCenter._Mystic_Light.Grid_PopWindow_DiscardChange.Visibility = Visibility.Visible;
                DataCenter._Mystic_Light.Button_DiscardChange_Discard.Focus();
            });
        }

        private void ResetToDefault()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (DataCenter._Mystic_Light == null)
                {
                    DataCenter._Mystic_Light = new UC_Mystic_Light();
                }
                DataCenter._Mystic_Light.ResetToDefault();
            });
        }

        private void InvokeOnScreen(Action action)
        {
            DataCenter._Mystic_Light.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// The screen is created once and reused on later visits.
        /// </summary>
        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter._Mystic_Light == null)
            {
                DataCenter._Mystic_Light = new UC_Mystic_Light();
            }
            if (DataCenter._Mystic_Light.Parent is Panel oldParent)
            {
                oldParent.Children.Remove(DataCenter._Mystic_Light);
            }
            Grid_Content.Children.Add(DataCenter._Mystic_Light);
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            if (this.SendDataEvent == null)
            {
                return new byte[1];
            }
            return this.SendDataEvent.Invoke(data);
        }
    }
}
