using System;
using System.Windows.Controls;
using SharedData;

namespace UC_Storage
{
    /// <summary>
    /// 组件加载器实现，所有组件必须拥有的接口，完成组件需要共享的数据和代码，于SharedData.dll中
    /// </summary>
    public class ComponentLoader :  IComponentLoader
    {
        /// <summary>
        /// 创建对象传入共享数据于DataCenter类
        /// </summary>
        public ComponentLoader()
        {
            // Each construction overwrites the static reference, so the last loader created is the
            // one other code sees.
            DataCenter.componentLoader = this;
        }
        /// <summary>
        /// 返回模块名
        /// </summary>
        /// <returns></returns>
        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }
        /// <summary>
        /// 向其它组件传递数据，见 SharedData.dll
        /// </summary>
        public event SendDataEventHandler SendDataEvent;
        /// <summary>
        /// 从其它组件接收数据，见 SharedData.dll
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] DataReceived(byte[] data)
        {
            // Every input, including null, gets the same one-byte reply.
            return new byte[] { 0 };
        }
        /// <summary>
        /// 提供本模块的菜单项，可以在主界面看到
        /// </summary>
        /// <returns></returns>
        public string[] DisplayName()
        {
            return new String[] { "Storage" };
        }
        /// <summary>
        /// 主入口，在组件开始工作时被调用
        /// </summary>
        /// <returns></returns>
        public int MainEntry()
        {
            return 0;
        }
        /// <summary>
        /// 显示内容，将组件控件加载到组件显示的根容器上
        /// </summary>
        /// <param name="DisplayName"></param>
        /// <param name="Grid_Content"></param>
        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter.myUc1 == null)
            {
                DataCenter.myUc1 = new UserControl1();
 
            }
            // The control is cached and reused, so a second call adds the same instance again; WPF
            // rejects a child that already has a parent, so the host must clear the grid first.
            Grid_Content.Children.Add(DataCenter.myUc1);
        }
        /// <summary>
        /// 释放对象
        /// </summary>
        public void Release()
        {
        }
        /// <summary>
        /// 发送数据到其它组件  见SharedData.dll
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] SendData(byte[] data)
        {
            // Throws NullReferenceException when no handler is subscribed; the reply comes from
            // the last subscribed handler when several are attached.
            return SendDataEvent(data);
        }
    }
}
