using SharedData;
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace NormeLor
{
    /// <summary>
    /// Switches the display to external-only while a second monitor is present and restores the
    /// remembered topology when it goes away or the window closes.
    /// </summary>
    internal class DisplayAutoSwitcher
    {
        private readonly LogWriter LogToFile;

        /// <summary>
        /// Logging failures are swallowed so a broken log writer never interrupts a display switch.
        /// </summary>
        private void Log(string log, bool onlyWriteLogWithDebugKey = false)
        {
            try
            {
                if (onlyWriteLogWithDebugKey)
                {
                    if (API.IsDebugMode())
                    {
                        LogToFile.WriteLine(log);
                    }
                }
                else
                {
                    LogToFile.WriteLine(log);
                }
            }
            catch (Exception ex)
            {

            }
        }
    

        // Windows 拓撲核心語義 (CCD Topology Constants)
        const uint SDC_APPLY = 0x00000080;
        const uint SDC_SAVE_TO_DATABASE = 0x00000200;

        const uint SDC_TOPOLOGY_INTERNAL = 0x00000001; // 僅使用內建螢幕
        const uint SDC_TOPOLOGY_CLONE = 0x00000002; // 同步顯示
        const uint SDC_TOPOLOGY_EXTEND = 0x00000004; // 延伸顯示
        const uint SDC_TOPOLOGY_EXTERNAL = 0x00000008; // 僅使用外接螢幕

        // 查詢旗標
        const uint QDC_ONLY_ACTIVE_PATHS = 0x00000002;
        const uint QDC_ALL_PATHS = 0x00000001;
        const uint QDC_DATABASE_CURRENT = 0x00000004;

        // 記錄最後一次是否為外接螢幕狀態
        private bool _isExternalConnected = false;

        // 用來控制防抖動的 CancellationTokenSource
        private CancellationTokenSource _debounceTokenSource;

        /// <summary>
        /// Replaced in the constructor by the topology read at startup; clone is only the fallback
        /// used when that query fails.
        /// </summary>
        private uint _originalTopology = SDC_TOPOLOGY_CLONE; // 預設記憶值

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern long SetDisplayConfig(uint numPathArrayElements, IntPtr pathArray, uint numModeInfoArrayElements, IntPtr modeInfoArray, uint flags);

        [DllImport("user32.dll")]
        static extern int GetDisplayConfigBufferSizes(uint flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        [DllImport("user32.dll")]
        static extern int QueryDisplayConfig(uint flags, ref uint numPathArrayElements, IntPtr pathArray, ref uint numModeInfoArrayElements, IntPtr modeInfoArray, out uint currentTopologyId);
      

        /// <summary>
        /// The startup topology is captured before the forced detection pass, which may change it
        /// to external-only.
        /// </summary>
        internal DisplayAutoSwitcher(LogWriter logWriter)
        {
            LogToFile = logWriter;

            // 啟動時捕捉當前使用者的原始習慣
            _originalTopology = GetCurrentTopology();


            // 啟動時同步狀態
            RunDetectionLogic(true);
        }
        
        /// <summary>
        /// Restores the remembered topology. External-only is turned into internal-only when no
        /// external monitor is known, so Windows is never asked for an external-only layout it
        /// cannot show.
        /// </summary>
        internal void MainWindow_Closing()
        {
            // [系統層級最終檢查]
            // 如果 AppShutdown 被觸發時，外設剛好掉了
            // 為了不讓 explorer 卡在 ForceDisconnected，強制把記憶體裡的值改為僅內建螢幕
            if (!_isExternalConnected && _originalTopology == SDC_TOPOLOGY_EXTERNAL)
            {
                _originalTopology = SDC_TOPOLOGY_INTERNAL;
            }

          
            // 執行還原並記錄結果
            
            long result = ApplyDisplayConfig(_originalTopology);
            if (result != 0)
            {
                Log($"切換顯示設定失敗，錯誤碼: {result}");
            }
            else
            {
                Log("切換顯示設定成功");
            }
        }

        /// <summary>
        /// async void: exceptions are caught inside because nothing awaits this call. Each new call
        /// cancels the pending one, so a burst of hotplug events runs detection once, 1.5 s after
        /// the last event.
        /// </summary>
        internal async void TriggerDetectionAsync()
        {
            // [防抖動機制]
            // 如果有舊的等待任務，取消它
            if (_debounceTokenSource != null)
            {
                _debounceTokenSource.Cancel();
                // Disposing right after Cancel is fine: the earlier waiter already holds its token
                // and only sees the cancellation exception.
                _debounceTokenSource.Dispose();
            }

            // 建立新的取消權杖
            _debounceTokenSource = new CancellationTokenSource();
            var token = _debounceTokenSource.Token;

            try
            {
                Log($"狀態：偵測到硬體變更，等待系統穩定...");

                // 等待 1.5 秒 (Windows 韌體重新握手與驅動綁定時間)
                await Task.Delay(1500, token);

                // Cancellation can arrive after the delay finishes but before this point; the
                // check keeps a superseded call from switching.
                if (!token.IsCancellationRequested)
                {
                    try
                    {
                        RunDetectionLogic(false);
                    }
                    catch (Exception ex)
                    {
                        Log($"狀態：硬體狀態讀取異常 ({ex.Message})");
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // 這是預期行為：如果在這 1.5 秒內偵測到第二次插拔，舊的任務會被取消
            }
            catch (Exception ex)
            {
                Log($"狀態：系統等待異常 ({ex.Message})");
            }
        }

        // 實際執行硬體讀取與顯示切換的邏輯
        private void RunDetectionLogic(bool force)
        {
            // 1. 統計物理螢幕數量 (WMI)
            int monitorCount = GetPhysicalMonitorCount();
            // More than one monitor counts as an external screen being present, on the premise
            // that the handheld's own panel is always one of them.
            bool isHardwareReady = monitorCount > 1;

            // 2. 檢查目前系統設定
            uint currentTopology = GetCurrentTopology();


            Log($"偵測到物理螢幕數量: {monitorCount}\n" +
                                         $"目前硬體狀態: {(isHardwareReady ? "已連接外接螢幕" : "單機模式")}\n" +
                                         $"目前顯示設定: {GetTopologyName(currentTopology)}\n" +
                                         $"已記憶原始設定: {GetTopologyName(_originalTopology)}");

            // 3. 執行比對與切換邏輯
           
            bool isTopologyMismatch = (isHardwareReady && currentTopology != SDC_TOPOLOGY_EXTERNAL);

            // force is used at startup, when the cached state is still the default false and
            // cannot be compared.
            if (force || (isHardwareReady != _isExternalConnected) || isTopologyMismatch)
            {
                if (isHardwareReady)
                {
                    // [情境 A]：連接了外接螢幕
                    // 切換到外接螢幕
                    long result = ApplyDisplayConfig(SDC_TOPOLOGY_EXTERNAL);

                    if (result == 0) Log($"狀態：已切換至外接螢幕");
                    else Log($"切換顯示設定失敗，錯誤碼: {result}");
                }
                else
                {
                    // [情境 B]：移除了外接螢幕 (或開機時只有一螢幕)
                    // 如果不小心把記憶體裡的記錄改成 External，這裡補救一下
                    if (_originalTopology == SDC_TOPOLOGY_EXTERNAL)
                    {
                        _originalTopology = SDC_TOPOLOGY_INTERNAL;
                    }

                    long result = ApplyDisplayConfig(_originalTopology);

                    if (result == 0) Log($"狀態已還原為 {GetTopologyName(_originalTopology)}");
                    else Log($"切換顯示設定失敗，錯誤碼: {result}");
                }

                // 更新狀態快取
                _isExternalConnected = isHardwareReady;
            }
            else
            {
                Log($"狀態：不變更顯示設定，維持 {GetTopologyName(currentTopology)}");
            }
        }

        /// <summary>
        /// Counts monitors that report WMI identity data. On failure it returns 1, which reads as
        /// no external monitor and leads to a restore rather than a switch.
        /// </summary>
        private int GetPhysicalMonitorCount()
        {
            try
            {
                // 使用 WMI 查詢 WmiMonitorID (最準確的物理監視器計數)
                using (var searcher = new ManagementObjectSearcher("root\\wmi", "SELECT * FROM WmiMonitorID"))
                {
                    using (var results = searcher.Get())
                    {
                        return results.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"WMI 查詢失敗: {ex.Message}");
                // 查詢失敗時保守回應 1，避免誤判
                return 1;
            }
        }

        /// <summary>
        /// Returns the topology ID stored in the current database; on any failure it returns clone,
        /// the same fallback as the constructor default.
        /// </summary>
        private uint GetCurrentTopology()
        {
            uint pathCount = 0;
            uint modeCount = 0;

            // 1. 取得需要多大的緩衝區 (這是 Windows 官方標準做法)
            int result = GetDisplayConfigBufferSizes(QDC_DATABASE_CURRENT, out pathCount, out modeCount);
            if (result != 0)
            {
                Console.WriteLine($"GetDisplayConfigBufferSizes 失敗: {result}");
                return SDC_TOPOLOGY_CLONE; // 失敗預設
            }

            // 2. 分配原生記憶體 (Native Memory)
            IntPtr pBufferPaths = Marshal.AllocHGlobal((int)pathCount * 72);
            IntPtr pBufferModes = Marshal.AllocHGlobal((int)modeCount * 64);

            uint currentTopology = 0;

            try
            {
                // 3. 呼叫 Query 函式進行真正的呼叫
                result = QueryDisplayConfig(QDC_DATABASE_CURRENT, ref pathCount, pBufferPaths, ref modeCount, pBufferModes, out currentTopology);

                if (result == 0)
                {
                    // currentTopology 變數此時已經保證有值
                    return currentTopology;
                }
                else
                {
                    Log($"QueryDisplayConfig 失敗，錯誤碼: {result}");
                    return SDC_TOPOLOGY_CLONE;
                }
            }
            finally
            {
                // 4. 釋放原生記憶體 (標準流程)
                Marshal.FreeHGlobal(pBufferPaths);
                Marshal.FreeHGlobal(pBufferModes);
            }
        }

        private string GetTopologyName(uint topology)
        {
            switch (topology)
            {
                case SDC_TOPOLOGY_INTERNAL: return "僅內建螢幕";
                case SDC_TOPOLOGY_CLONE: return "同步顯示";
                case SDC_TOPOLOGY_EXTEND: return "延伸顯示";
                case SDC_TOPOLOGY_EXTERNAL: return "僅第二螢幕";
                default: return "未知設定";
            }
        }

        /// <summary>
        /// 執行顯示拓撲切換
        /// </summary>
        /// <param name="topologyFlag">設定的語義標誌 (如 SDC_TOPOLOGY_EXTERNAL)</param>
        /// <returns>回傳呼叫結果 (0 表示成功，其餘為錯誤碼)</returns>
        private long ApplyDisplayConfig(uint topologyFlag)
        {
            uint flags = SDC_APPLY | topologyFlag;

            long result = SetDisplayConfig(0, IntPtr.Zero, 0, IntPtr.Zero, flags);

            if (result != 0)
            {
                Log($"切換顯示設定失敗，錯誤碼: {result}");
            }

            return result;
        }

        // 測試判斷使用
        private void UpdateMonitorInfo()
        {
            // 1. 統計物理螢幕數量 (WMI)
            int monitorCount = GetPhysicalMonitorCount();
            bool isHardwareReady = monitorCount > 1;

            // 2. 檢查目前系統設定
            uint currentTopology = GetCurrentTopology();


            Log($"偵測到物理螢幕數量: {monitorCount}\n" +
                                         $"目前硬體狀態: {(isHardwareReady ? "已連接外接螢幕" : "單機模式")}\n" +
                                         $"目前顯示設定: {GetTopologyName(currentTopology)}\n" +
                                         $"已記憶原始設定: {GetTopologyName(_originalTopology)}");
        }

        /// <summary>
        /// Same restore as MainWindow_Closing, with an extra status log when the remembered value
        /// has to be corrected.
        /// </summary>
        private void RestoreDisplatConfig()
        {
            // 2. 執行顯示設定還原(將顯示模式回歸到 _originalTopology)
           

            // 【系統層級最終檢查】
            // 如果 App 關閉時(Flag_AppShutdown)，偵測到實體螢幕已經斷開 (!_isExternalConnected)
            // 但記憶體裡的記錄卻還是舊的 _originalTopology (可能是 External)
            // 必須強制修改記憶體裡的記錄，因為此PC已經沒有第二台螢幕才可以避免把 explorer 卡在 ForceDisconnected
            if (!_isExternalConnected && _originalTopology == SDC_TOPOLOGY_EXTERNAL)
            {
                _originalTopology = SDC_TOPOLOGY_INTERNAL; // 強制修正為僅內建螢幕，防止 Explorer 卡住
                UpdateMonitorInfo();
            }

            long result = ApplyDisplayConfig(_originalTopology);

            if (result == 0)
            {
                Log($"狀態：自動切換關閉，已還原為 {GetTopologyName(_originalTopology)}");
            }
            else
            {
                Log($"切換顯示設定失敗，錯誤碼: {result}");
            }
        }
    }

}
