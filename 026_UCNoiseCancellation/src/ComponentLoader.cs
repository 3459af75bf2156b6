/*
 * Plugs the noise-cancellation panel into a host through IComponentLoader. The constructor
 * publishes the loader in DataCenter, and MainEntry loads a language dictionary. DataReceived
 * handles text commands from the host. The shared UC_Main control and its registry watcher are
 * created lazily by MapToContent or by a reset command, whichever runs first; both check
 * DataCenter._UC_Main, so only one control is built. UI work from DataReceived is queued on the
 * WPF dispatcher.
 */
using SharedData;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace UC_NoiseCancellation
{
    public class ComponentLoader : IComponentLoader
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern ushort GetUserDefaultUILanguage();

        /// <summary>
        /// SendData invokes this event directly, so a handler must be attached before SendData is
        /// called; the handler's bytes are returned to the caller.
        /// </summary>
        public event SendDataEventHandler SendDataEvent;

        public ComponentLoader()
        {
            // A later ComponentLoader instance would replace this reference.
            DataCenter.componentLoader = this;
        }

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }
        public byte[] DataReceived(byte[] data)
        {
            // The payload is decoded as UTF-8 and must match a command string exactly. Unknown
            // text falls through to default, and every case returns one zero byte.
            string mStringData = Encoding.UTF8.GetString(data);
            switch (mStringData)
            {
                case "ResetToDefault":
                    // A reset can arrive before the panel was ever shown, so the control is
                    // created here and the registry watcher is started with it.
                    if (DataCenter._UC_Main == null)
                    {
                        DataCenter._UC_Main = new UC_Main();
                        C_Watcher.StartWatcher(DataCenter._UC_Main.SoundDeviceChangedEventWatcher_EventArrived);
                    }
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DataCenter._UC_Main.SendCMD_NoResponse("DisabledDL");
                        // The predicate never becomes true, so SpinUntil waits the full 50 ms
                        // timeout to space the two commands. This holds the UI thread for that
                        // time.
                        System.Threading.SpinWait.SpinUntil(() => false, 50);
                        DataCenter._UC_Main.SendCMD_NoResponse("DisabledUL");
                    }));
                    break;
                case "ChangeThemeTo;Dark":
                case "ChangeThemeTo;Light":
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The theme comes from API.GetTheme, not from the command text, so both
                        // commands load whichever theme the host reports.
                        string mThemeName = API.GetTheme().ToString();
                        ResourceDictionary newDict = new ResourceDictionary();
                        List<ResourceDictionary> mDic = new List<ResourceDictionary>();
                        foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
                        {
                            if (dictionary.Source.ToString().Contains(@"pack://application:,,,/UC_NoiseCancellation;Component/"))
                                mDic.Add(dictionary);
                        }
                        // Matches are gathered first and removed in a second loop, since removing
                        // from MergedDictionaries while enumerating it would throw. A dictionary
                        // is removed only if it defines a key named "Dark" or "Light".
                        for (int i = 0; i < mDic.Count; i++)
                        {
                            if (mDic[i].Contains("Dark") || mDic[i].Contains("Light"))
                                Application.Current.Resources.MergedDictionaries.Remove(mDic[i]);
                        }
                        try
                        {
                            // Setting Source loads the XAML at once; if that throws, Dark.xaml is
                            // loaded instead.
                            newDict.Source = new Uri(string.Format("pack://application:,,,/UC_NoiseCancellation;Component/Resources/{0}.xaml", mThemeName), UriKind.RelativeOrAbsolute);
                        }
                        catch
                        {
                            newDict.Source = new Uri(string.Format("pack://application:,,,/UC_NoiseCancellation;Component/Resources/Dark.xaml"), UriKind.RelativeOrAbsolute);
                        }
                        Application.Current.Resources.MergedDictionaries.Add(newDict);
                    }));
                    break;
                default:
                    break;
            }
            return new byte[1];
        }

        public string[] DisplayName()
        {
            return new[] { "Noise Cancellation" };
        }

        public int MainEntry()
        {
            try
            {
                //先註冊多國語系資料。
                LoadResourceDictionary();
                // MainEntry returns 1 either way; a failure is only written to the console.
                return 1;
            }
            catch (Exception ex)
            {
                Console.WriteLine(DataCenter.ComponentName + " - MainEntry - " + ex.Message);
            }
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter._UC_Main == null)
            {
                DataCenter._UC_Main = new UC_Main();
                C_Watcher.StartWatcher(DataCenter._UC_Main.SoundDeviceChangedEventWatcher_EventArrived);
            }
            Grid_Content.Children.Add(DataCenter._UC_Main);
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            // If no handler is attached, this throws.
            return SendDataEvent(data);
        }

        public static void LoadResourceDictionary()
        {
            try
            {
                // The UI language ID is used as a culture ID, and its LCID names the file. For
                // example, 1033 (English, United States) loads MultiLang/1033.xaml.
                CultureInfo cInfo = new CultureInfo(GetUserDefaultUILanguage());
                ResourceDictionary dict = new ResourceDictionary();
                dict.Source = new Uri(string.Format(@"pack://application:,,,/UC_NoiseCancellation;Component/MultiLang/{0}.xaml", cInfo.LCID), UriKind.RelativeOrAbsolute);
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(dict);
            }
            catch (Exception)
            {
                // An unknown language ID or a missing language file lands here, and the 1033
                // dictionary is used.
                ResourceDictionary dict = new ResourceDictionary();
                dict.Source = new Uri(string.Format(@"pack://application:,,,/UC_NoiseCancellation;Component/MultiLang/1033.xaml"), UriKind.RelativeOrAbsolute);
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(dict);
            }
        }
    }
}
