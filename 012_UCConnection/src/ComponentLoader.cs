/*
 * Plugs a WPF connection screen into a host program through SharedData.IComponentLoader. The host
 * asks for the component name, display name and entry point, then calls MapToContent to place the
 * single shared UC_Connection1 into its grid. UTF-8 text commands arrive through DataReceived. A
 * "ChangeComponent;<name>" command is forwarded to the control's dispatcher, and a message
 * containing "ChangeThemeTo" re-skins the control when API's theme differs from
 * DataCenter.CurrentLayout. Constructing the loader registers it in DataCenter, so the control can
 * reach CmptLoaderPair when it switches sub-screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SharedData;
using Localization = SharedData.Localization;

namespace UC_Connection
{
    public class ComponentLoader : SharedData.IComponentLoader
    {
        // ComponentLoader.ComponentName是component本身的名稱，Home用來判斷要下載哪一個Component，請確認和原始UI定義的部份一致。
        public string ComponentName()
        {
            // Returns the static name kept in DataCenter, which UC_Connection1 also uses as its
            // log folder and log file prefix.
            return DataCenter.ComponentName;
        }

        /// <summary>
        /// Maps a component name to its loader. UC_Connection1.ChangeComponent indexes this with
        /// "Wifi" or "Bluetooth", so a name with no entry throws there and the exception is only
        /// logged.
        /// </summary>
        public Dictionary<string, IComponentLoader> CmptLoaderPair;
        public Dictionary<string, int> CmptMainEntryRstPair;
        public bool Flag_UC_UserScen;

        internal Object syncLockObj = new Object();

        public ComponentLoader()
        {
            // Publishes this instance for UC_Connection1; constructing a second loader replaces
            // the reference.
            DataCenter.componentLoader = this;
        }

        // ComponentLoader.DataReceived是被呼叫用的實體，Home等其他UI透過呼叫instanceComponentDll.FncPtrDataReceived()會呼叫到該實體。
        public event SendDataEventHandler SendDataEvent;
        public byte[] DataReceived(byte[] data)
        {
            // The reply is never filled in, so every call returns one zero byte, whatever the
            // message or outcome.
            byte[] reply = new byte[1];
            try
            {
                string message = System.Text.Encoding.UTF8.GetString(data);
                // The log call is skipped while no control has been created yet, so early messages
                // are not written to the file.
                DataCenter.UC_Connection1?.Log($"Received:{message}");


                // The prefix test runs first, so a text starting with "ChangeComponent" is never
                // treated as a theme change even if it also contains "ChangeThemeTo". For example,
                // "ChangeComponent;Bluetooth" splits into two parts and cmptName becomes
                // "Bluetooth"; any further ';' fields are ignored.
                if (message.StartsWith("ChangeComponent"))
                {
                    string[] strArray = message.Split(';');
                    // A message without ';' splits into a single element and is dropped here.
                    if (strArray != null && strArray.Length >= 2)
                    {
                        string cmptName = strArray[1];
                        DataCenter.UC_Connection1?.Log($"cmptName={cmptName}");

                        try
                        {
                            if (DataCenter.UC_Connection1 == null)
                            {
                                DataCenter.UC_Connection1 = new UC_Connection1();
                            }
                            // Queued at Input priority on the control's dispatcher, and dropped if
                            // the control is not loaded when it runs. ChangeComponent queues once
                            // more, so the actual switch happens two dispatcher passes later.
                            DataCenter.UC_Connection1.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (DataCenter.UC_Connection1.IsLoaded)
                                {
                                    DataCenter.UC_Connection1.ChangeComponent(cmptName);
                                }
                            }), System.Windows.Threading.DispatcherPriority.Input);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else if (message.Contains("ChangeThemeTo"))
                {
                    // Theme changes are ignored until the control exists; MapToContent re-checks
                    // the theme on its next call.
                    if (DataCenter.UC_Connection1 != null)
                    {
                        string layoutName = "Resx_Skin_" + API.GetTheme();
                        // Comparing with CurrentLayout avoids re-applying the same skin.
                        // CurrentLayout is updated only after the swap, so the next change starts
                        // from the skin actually applied.
                        if (layoutName != DataCenter.CurrentLayout)
                        {
                            Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, layoutName, DataCenter.UC_Connection1);
                            DataCenter.CurrentLayout = layoutName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go only to the console, and the one-byte reply is still returned.
                Console.WriteLine(ex.Message);
            }
            return reply;
        }

        // ComponentLoader.DisplayName用來設定該UI component的root element之名稱x:Name，請確認和原始UI定義的部份一致。

        public string[] DisplayName()
        {
            // ChangeComponent passes element 0 of a loader's DisplayName to MapToContent.
            return new string[] { "Connection" };
        }

        // ComponentLoader.Mainlntry用來設定該UI component的初始進入點。
        public int MainEntry()
        {
            return 1;
        }

        // ComponentLoader.MapToContent將UI component展現於Grid_Content。
        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            // A newly created control applies the current theme in its own constructor, so only an
            // existing control needs the theme check.
            if (DataCenter.UC_Connection1 == null)
            {
                DataCenter.UC_Connection1 = new UC_Connection1();
            }
            else
            {
                string layoutName = "Resx_Skin_" + API.GetTheme();
                if (layoutName != DataCenter.CurrentLayout)
                {
                    Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, layoutName, DataCenter.UC_Connection1);
                    DataCenter.CurrentLayout = layoutName;
                }
            }
            Grid_Content.Children.Add(DataCenter.UC_Connection1);
        }

        // ComponentLoader.Release用來與DataReceived互相搭配，當instanceComponentDll.FncPtrRelease()會呼叫到該實體。
        public void Release()
        {
        }

        // ComponentLoader.SendData用來將ComponentLoader.SendDataEvent對外開放。
        public byte[] SendData(byte[] data)
        {
            // Raises SendDataEvent and returns whatever the subscriber returns.
            return SendDataEvent(data);
        }
    }
}
