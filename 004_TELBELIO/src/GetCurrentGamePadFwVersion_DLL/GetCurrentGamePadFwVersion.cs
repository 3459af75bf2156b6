/*
 * Reports the connected gamepad's firmware version by starting the shared AppServices device scan
 * in its constructor and copying the version from the device that the proxy service bound, if any.
 * Both getters only return what the constructor stored, so a device that connects later is not
 * reflected.
 */
using TELBELIO.CalleRen.Core.Services;
using System;
using static TELBELIO.CalleRen.Core.Services.AppServices;

namespace GetCurrentGamePadFwVersion_DLL
{
    /// <summary>
    /// 取得目前GamePad的韌體版本
    /// </summary>
    public class GetCurrentGamePadFwVersion
    {
        public bool IsConnectedToGamePadDevice = false;
        /// <summary>
        /// Kept as the reported value whenever the constructor finds no bound device.
        /// </summary>
        public string CurrentVersion = "1.31";
        public GetCurrentGamePadFwVersion()
        {
            AppServices.Instance.Initialize();
            if (AppServices.Instance.DeviceProxyService.DeviceInfo == null)
            {
                IsConnectedToGamePadDevice = false;
                return;
            }
            if (AppServices.Instance.CurrentDevice == null)
            {
                IsConnectedToGamePadDevice = false;
                return;
            }
            IsConnectedToGamePadDevice = true;
            CurrentVersion = AppServices.Instance.DeviceProxyService.DeviceInfo.Version;
        }
        /// <summary>
        /// 取得目前GamePad的韌體版本
        /// </summary>
        public string GetCurrentVersion()
        {
            return CurrentVersion;
        }
        /// <summary>
        /// 取得目前是否已連接GamePad裝置
        /// </summary>
        public bool GetIsConnected()
        {
            return IsConnectedToGamePadDevice;
        }


    }
}
