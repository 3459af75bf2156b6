using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Windows.Gaming.Input;          // Windows Game SDK (Namespace 保持不變)
using Windows.Foundation;            // WinRT 最小化需求

namespace NormeLor
{
    /// <summary>
    /// Polls every gamepad about every 16 ms on a background task and sends keyboard keys: A, B, X
    /// and Y become Enter, Esc, PageDown and PageUp, and the D-pad or left stick become arrow keys
    /// with auto-repeat.
    /// </summary>
    public class GamePadListenerV2 : IDisposable
    {
        // ================= 定義 (Constants) =================
        private const ushort VK_LEFT = 0x25;
        private const ushort VK_UP = 0x26;
        private const ushort VK_RIGHT = 0x27;
        private const ushort VK_DOWN = 0x28;
        private const ushort VK_RETURN = 0x0D;
        private const ushort VK_ESCAPE = 0x1B;
        private const ushort VK_PRIOR = 0x21; // PAGE UP
        private const ushort VK_NEXT = 0x22; // PAGE DOWN

        private const uint INPUT_KEYBOARD = 1;
        private const uint KEYEVENTF_KEYUP = 0x0002;

        /// <summary>
        /// Repeat timing is measured in loop ticks of LOOP_INTERVAL, not wall time; a slower loop
        /// stretches both the delay and the repeat rate.
        /// </summary>
        private const int KEY_REPEAT_DELAY = 300;
        private const int KEY_REPEAT_SPEED = 33;
        private const int LOOP_INTERVAL = 16;

        private CancellationTokenSource _cts;
        private bool _isRunning;
        private bool _isDisposed;
        private const double DIGITAL_THRESHOLD = 0.5;

        // [C++ 對應] SendInput
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] INPUT[] pInputs, int cbSize);



        /// <summary>
        /// Laid out by hand to match the 64-bit INPUT layout: the union starts at offset 8. The
        /// padding fields make the marshalled size match what SendInput checks through cbSize.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        private struct INPUT
        {
            [FieldOffset(0)] public uint type;
            [FieldOffset(8)] public KEYBDINPUT ki;
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        private struct KEYBDINPUT
        {
            [FieldOffset(0)] public ushort wVk;
            [FieldOffset(2)] public ushort wScan;
            [FieldOffset(4)] public uint dwFlags;
            [FieldOffset(12)] public uint time;
            [FieldOffset(20)] public uint Padding1;
            [FieldOffset(28)] public uint Padding2;
        }

        // ================= 事件 (Events) =================
        public event Action<int, string> OnDebugMessage;

        // ================= 構造與初始化 =================
        public GamePadListenerV2()
        {
            // 初始化 Gamepads
            _gamepadsPool = new List<Gamepad>();

            // 初始化狀態記錄字典
            _lastReadings = new Dictionary<Gamepad, GamepadReading>();
            _currentActiveDirection = new Dictionary<Gamepad, string>();
            _directionHoldMs = new Dictionary<Gamepad, int>();
            _directionLastRepeatMs = new Dictionary<Gamepad, int>();

            // C# 事件掛載：連線事件
            Gamepad.GamepadAdded += (s, e) =>
                {
                    lock (_gamepadsPool)
                    {
                        // [C++ 對應] g_gamepads.push_back(e)
                        _gamepadsPool.Add(e);

                        // [C++ 對應] FindGamepadIndex
                        int index = FindGamepadIndex(e);
                        TriggerDebug(index, "搖桿已連線");
                    }
                };

            // 移除連線事件
            Gamepad.GamepadRemoved += (s, e) =>
                {
                    lock (_gamepadsPool)
                    {
                        int index = FindGamepadIndex(e);


                        // [C++ 對應] 從 g_gamepads 移除
                        _gamepadsPool.Remove(e);

                        // 清除該物件的記憶體
                        _lastReadings.Remove(e);
                        _currentActiveDirection.Remove(e);
                        _directionHoldMs.Remove(e);
                        _directionLastRepeatMs.Remove(e);

                        TriggerDebug(index, "搖桿已斷線");
                    }
                };

            // 初始化時抓取現有實體
            lock (_gamepadsPool)
            {
                // Takes pads already connected at construction; a pad that also raises
                // GamepadAdded afterwards could be added twice.
                foreach (var g in Gamepad.Gamepads)
                {
                    _gamepadsPool.Add(g);
                }
            }
        }

        // 成員變數區
        private readonly List<Gamepad> _gamepadsPool;
        private readonly Dictionary<Gamepad, GamepadReading> _lastReadings;
        private readonly Dictionary<Gamepad, string> _currentActiveDirection;
        private readonly Dictionary<Gamepad, int> _directionHoldMs;
        private readonly Dictionary<Gamepad, int> _directionLastRepeatMs;

        public void Start()
        {
            // Start and Stop are not synchronized; they expect calls from one thread.
            if (_isRunning) return;
            _isRunning = true;
            _cts = new CancellationTokenSource();

            // [C++ 對應] AsyncAction^ actionLoop
            Task.Run(async () => { await WatchLoopAsync(_cts.Token); });

            TriggerDebug(0, "GamePadListener started");
        }

        public void Stop()
        {
            if (!_isRunning) return;
            _isRunning = false;

            // [C++ 對應] if (actionLoop != nullptr) actionLoop->Cancel();
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;

            TriggerDebug(0, "GamePadListener stopped");
        }

        private async Task WatchLoopAsync(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    // [C++ 對應] Locker locker(g_criticalSection)
                    // 建立一個 Snapshot，避免 Loop 時 List 被修改導致 Crash
                    List<Gamepad> snapshot;
                    lock (_gamepadsPool)
                    {
                        // The copy lets the loop read pads without holding the lock while add and
                        // remove events change the list.
                        snapshot = _gamepadsPool.ToList();
                    }

                    // [C++ 對應] for (int i = 0; i < static_cast<int>(g_gamepads.size()); i++)
                    for (int i = 0; i < snapshot.Count; i++)
                    {
                        Gamepad gp = snapshot[i];
                        // The player index is the position in this snapshot, so it can shift when
                        // an earlier pad disconnects.
                        int playerIndex = i + 1; // 1-based index

                        // 1. 讀取當下狀態
                        // [C++ 對應] auto pad = g_gamepads.at(i); pad->GetCurrentReading()
                        GamepadReading reading = gp.GetCurrentReading();

                        // --- 處理字典初始化 ---
                        if (!_lastReadings.ContainsKey(gp))
                        {
                            // 相當於 sState = state
                            _lastReadings[gp] = reading;
                        }
                        if (!_currentActiveDirection.ContainsKey(gp))
                        {
                            _currentActiveDirection[gp] = "---";
                        }
                        // 初始化連發計數 (C++ 沒有直接對應，但這是實作所需)
                        if (!_directionHoldMs.ContainsKey(gp)) _directionHoldMs[gp] = 0;
                        if (!_directionLastRepeatMs.ContainsKey(gp)) _directionLastRepeatMs[gp] = 0;

                        // --- 實境重現 C++ 的 sState ---
                        // 取出上一次狀態來做比較
                        GamepadReading lastReading = _lastReadings[gp];

                        // [C++ 對應] if (state.Buttons != sState.Buttons)
                        if (reading.Buttons != lastReading.Buttons)
                        {
                            // 傳入 lastReading.Buttons 作為 Check 的基準
                            CheckAndSendButton(playerIndex, reading.Buttons, lastReading.Buttons, GamepadButtons.A, 0x0D, "Enter(A)");
                            CheckAndSendButton(playerIndex, reading.Buttons, lastReading.Buttons, GamepadButtons.B, 0x1B, "Esc(B)");
                            CheckAndSendButton(playerIndex, reading.Buttons, lastReading.Buttons, GamepadButtons.X, 0x22, "PageDown(X)");
                            CheckAndSendButton(playerIndex, reading.Buttons, lastReading.Buttons, GamepadButtons.Y, 0x21, "PageUp(Y)");

                            // --- 實境重現 C++ 的 sState = state ---
                            // 這裡絕對不能漏掉！不更新會導致每幀都觸發鍵盤事件
                            _lastReadings[gp] = reading;
                        }

                        // D-Pad 處理 (保留 C++ 的完整擬真邏輯)
                        string activeDir = "---";

                        // The D-pad wins over the stick, and only one direction is active at a
                        // time, in the order up, down, left, right.
                        if (reading.Buttons.HasFlag(GamepadButtons.DPadUp)) activeDir = "上";
                        else if (reading.Buttons.HasFlag(GamepadButtons.DPadDown)) activeDir = "下";
                        else if (reading.Buttons.HasFlag(GamepadButtons.DPadLeft)) activeDir = "左";
                        else if (reading.Buttons.HasFlag(GamepadButtons.DPadRight)) activeDir = "右";
                        else
                        {
                            // 實境重現 C++ 的數學判斷邏輯
                            double lx = reading.LeftThumbstickX;
                            double ly = reading.LeftThumbstickY;
                            // [C++ 對應] std::abs 與 if-else if 優先級判斷
                            double absLx = Math.Abs(lx);

                            // The dominant axis decides, and it must pass 0.5; for example (0.6,
                            // 0.7) gives up, and (0.6, 0.4) gives right.
                            if (Math.Abs(ly) > absLx)
                            {
                                if (ly > DIGITAL_THRESHOLD) activeDir = "上";
                                else if (ly < -DIGITAL_THRESHOLD) activeDir = "下";
                            }
                            else
                            {
                                if (lx < -DIGITAL_THRESHOLD) activeDir = "左";
                                else if (lx > DIGITAL_THRESHOLD) activeDir = "右";
                            }
                        }

                        // B. 方向判斷
                        string prevDir = _currentActiveDirection[gp];

                        // On a direction change the previous arrow gets a key-up. The new one gets
                        // an immediate down and up tap, so no arrow key is left held.
                        if (activeDir != prevDir)
                        {
                            // [C++ 對應] 舊方向放開
                            if (prevDir != "---") SendKeyByDirection(prevDir, true);

                            // 更新狀態
                            _currentActiveDirection[gp] = activeDir;

                            // 重置連發計數
                            _directionHoldMs[gp] = 0;
                            _directionLastRepeatMs[gp] = 0;

                            if (activeDir != "---")
                            {
                                // [C++ 對應] 新方向按下
                                // 先發 DOWN 再發 UP
                                SendKeyByDirection(activeDir, false);
                                SendKeyByDirection(activeDir, true);
                            }
                        }
                        else
                        {
                            // [C++ 對應] 持續按住檢測
                            if (activeDir != "---")
                            {
                                // Repeats begin once the hold reaches 300 ms, then follow at least
                                // 33 ms apart; with 16 ms ticks that means every 3rd tick, about
                                // 48 ms.
                                _directionHoldMs[gp] += LOOP_INTERVAL;

                                // Delay 300ms, Speed 33ms
                                if (_directionHoldMs[gp] >= KEY_REPEAT_DELAY &&
                                    (_directionHoldMs[gp] - _directionLastRepeatMs[gp]) >= KEY_REPEAT_SPEED)
                                {
                                    // [C++ 對應] Press then Release
                                    SendKeyByDirection(activeDir, false);
                                    SendKeyByDirection(activeDir, true);

                                    // Recording the hold time at the repeat keeps the spacing
                                    // relative to the last repeat, not to the start of the hold.
                                    _directionLastRepeatMs[gp] = _directionHoldMs[gp];
                                }
                            }
                        }
                    } // End For

                    // C++ loop interval 是 16ms
                    await Task.Delay(LOOP_INTERVAL, token);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including cancellation during the delay, ends the loop for good,
                // and _isRunning stays true so Start will not restart it.
                TriggerDebug(0, "錯誤: " + ex.Message);
            }
        }

        // ================= Helper Logic (C++ Standard Approach) =================

        // [C++ 對應] 字串比對決定按鍵碼
        private void SendKeyByDirection(string direction, bool isUp)
        {
            ushort vk = 0;
            if (direction == "上") vk = VK_UP;
            if (direction == "下") vk = VK_DOWN;
            if (direction == "左") vk = VK_LEFT;
            if (direction == "右") vk = VK_RIGHT;

            if (vk != 0) SimulateKeyEvent(vk, isUp);
        }

        /// <summary>
        /// Sends a key-down only on a press and a key-up only on a release, so a held button
        /// produces one down until it is let go.
        /// </summary>
        private void CheckAndSendButton(int playerIndex, GamepadButtons current, GamepadButtons previous, GamepadButtons target, ushort vkCode, string keyName)
        {
            // [C++ 對應] bool is_down = current.HasFlag(...)
            bool isDown = current.HasFlag(target);

            // [C++ 對應] bool was_down = previous.HasFlag(...)
            bool wasDown = previous.HasFlag(target);

            // [C++ 對應] if (is_down != was_down)
            // 只有狀態改變時 (Edge Trigger) 才發送
            if (isDown != wasDown)
            {
                // [C++ 對應] SimulateKeyEvent(..., !is_down)
                // 邏輯：按下->傳false(按下)，放開->傳true(放開)
                SimulateKeyEvent(vkCode, !isDown);
            }
        }

        private void SimulateKeyEvent(ushort vkCode, bool isUp)
        {
            INPUT[] inputs = new INPUT[1];
            inputs[0].type = INPUT_KEYBOARD;
            inputs[0].ki.wVk = vkCode;
            inputs[0].ki.dwFlags = isUp ? KEYEVENTF_KEYUP : 0;

            // The result is ignored; an input that is blocked or rejected fails silently.
            SendInput(1, inputs, Marshal.SizeOf(typeof(INPUT)));
        }

        // [C++ 對應] 查找 index
        private int FindGamepadIndex(Gamepad g)
        {
            lock (_gamepadsPool)
            {
                // Returns a 1-based position, or 0 when the pad is not in the pool.
                return _gamepadsPool.IndexOf(g) + 1;
            }
        }

        // [C++ 對應] OnDebugMessage(...)
        private void TriggerDebug(int playerIndex, string message)
        {
            OnDebugMessage?.Invoke(playerIndex, message);
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            Stop();
            _isDisposed = true;
        }
    }
}
