/*
 * Connects the game library control to the host through the component interface. The constructor
 * stores itself in DataCenter. The host creates the shared UserControl1 through MainEntry or
 * MapToContent and then sends UTF-8 text commands to DataReceived, which picks an action by
 * command prefix and answers with a byte array. SendData passes outgoing data to whoever
 * subscribed to SendDataEvent.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace UC_GameLibrary
{
    public class ComponentLoader : SharedData.IComponentLoader
    {
        public  ComponentLoader()
        {
            DataCenter.componentLoader = this;
        }
        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }
        public event SharedData.SendDataEventHandler SendDataEvent;//发送数据的SendDataEvent事件
        public byte[] DataReceived(byte[] data)
        {
            // Commands come in as UTF-8 text and are matched by prefix, so any trailing text after
            // the command name is ignored.
            string strData = System.Text.Encoding.UTF8.GetString(data);
            // The prefix match ignores case, so "showbyhotkey" also selects this branch.
            if (strData.StartsWith("ShowByHotkey", StringComparison.InvariantCultureIgnoreCase))
            {
                DataCenter.myUc1.LoggerToFile.WriteAsync("Receive the ShowByHotkey command...");
                try
                {
                    // Invoke runs on the UI thread and blocks until it finishes, so both activity
                    // flags are read after any pending UI work that sets them. Exceptions raised
                    // inside are logged by the catch below.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Both branches send the same message, so the net rule is: hide the host
                        // title and menu when either the library or the profile view is active,
                        // and send nothing otherwise.
                        if (DataCenter.bUC_gamelibraryactive)
                        {
                            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideTitleAndMainMenu"));
                        }
                        else
                        {
                            if (DataCenter.bUC_gameprofileactive)
                            {
                                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideTitleAndMainMenu"));
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                   DataCenter.myUc1.LoggerToFile.WriteAsync(ex.Message + ".");
                }
                // Answers with the UTF-8 text "1", which is byte 0x31. This differs from the
                // single zero byte returned for unrecognised commands.
                try
                {
                    return (System.Text.Encoding.UTF8.GetBytes("1"));
                }
                catch (Exception)
                {
                    return (System.Text.Encoding.UTF8.GetBytes("0"));
                }
            }
            else if (strData.StartsWith("MoveFocusToHeader", StringComparison.InvariantCultureIgnoreCase))
            {
                DataCenter.myUc1.bMoveFocusToHeader = true;//标识一下，从外部框架移动焦点只可能发生在刚进来的时候，也就只会触发一次，为true时，侦听列表框　ScoreVectorChanged就不会去抢焦点请求！

                // BeginInvoke only queues the focus change at Input priority, so "1" is returned
                // before the focus has actually moved.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    //设定焦点到上沿
                    //一定要先focus到自身，然后再按上下左右键移动焦点，它才会有去下级选择对象的动作，不然直接移动上下左右的焦点它会出现不能定位的情形！
                    DataCenter.myUc1.grid_pf_zoomin.Focus();
                    DataCenter.myUc1.grid_pf_zoomin.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                }), DispatcherPriority.Input);
                return (System.Text.Encoding.UTF8.GetBytes("1"));
            }
            else if (strData.StartsWith("MoveFocusToMainMenu", StringComparison.InvariantCultureIgnoreCase))
            {
                DataCenter.myUc1.bMoveFocusToMainMenu = true;//标识一下，从外部框架移动焦点只可能发生在刚进来的时候，也就只会触发一次，为true时，侦听列表框　ScoreVectorChanged就不会去抢焦点请求！

                // Also queued at Input priority. Focusing the list first gives the Down traversal
                // a starting point inside the list.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    //设定焦点到下沿至：listView_GL
                    DataCenter.myUc1.listView_GL.Focus();
                    DataCenter.myUc1.listView_GL.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                }), DispatcherPriority.Input);
                // The flag set above is left true after the queued move.
                return (System.Text.Encoding.UTF8.GetBytes("1"));            }
            else if(strData.StartsWith("ChangeThemeTo", StringComparison.InvariantCultureIgnoreCase))
            {
                // Dark maps to layout 0 and Light to layout 1. Other themes change nothing.
                SharedData.API.CustomTheme currTheme = SharedData.API.GetTheme();
                // There is no return inside this branch, so ChangeThemeTo falls through and
                // answers with the single zero byte below.
                if (currTheme == SharedData.API.CustomTheme.Dark)
                {
                    DynamicChangeUIStyle(0);
                }
                else if (currTheme == SharedData.API.CustomTheme.Light)
                {
                    DynamicChangeUIStyle(1);
                }
            }
            
            // This is the answer for ChangeThemeTo and for any unrecognised command: one byte of
            // value 0.
            return new byte[1]{ 0 };
            
        }

        public string[] DisplayName()
        {
           return new string[] { "Game Library" };
        }

        /// <summary>
        /// Creates the shared control only once. Later calls reuse the existing instance, and the
        /// method always returns 1.
        /// </summary>
        public int MainEntry()
        {
            if (DataCenter.myUc1 == null)
            {
                DataCenter.myUc1 = new UserControl1();
            }
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            // On the first mapping the control is built fresh. On a later mapping the existing
            // instance is reset to layout 0 before it is added again.
            if (DataCenter.myUc1 == null)
            {
                DataCenter.myUc1 = new UserControl1();
            }
            else
            {
                DynamicChangeUIStyle(0);
            }
            Grid_Content.Children.Add(DataCenter.myUc1);
        }

        /// <summary>
        /// Layout changes are best-effort: an exception, including one caused by myUc1 still being
        /// null, is written to the console and swallowed.
        /// </summary>
        private void DynamicChangeUIStyle(int iStyle)
        {
            try
            {
                DataCenter.myUc1.ChangeToSelectedLayout(iStyle);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        public void Release()
        {
            return;
        }    

        /// <summary>
        /// Returns the value from the subscribed handler. With several subscribers, the multicast
        /// call yields only the last handler's result.
        /// </summary>
        public byte[] SendData(byte[] data)
        {
            return SendDataEvent(data);
        }
    }
}
