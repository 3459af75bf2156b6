/*
 * Reads and rewrites single bytes of one UEFI variable through the get and set exports of a native
 * DLL. Each method fills a 4096-byte buffer and treats a returned length of zero as "variable
 * unavailable". It then patches one byte, or a few bits of one byte, and writes back exactly the
 * returned length, so the stored variable keeps its size. The methods do not depend on each other
 * or on any call order. Only the three IsSupport methods catch exceptions from the native calls;
 * the setters let them propagate.
 */
using System.Runtime.InteropServices;

namespace OmApSvcBroker.CS
{
    internal class WinAndFnChange
    {
        // 使用 UEFiVariable 的方法
        private const uint Flag_Of_WinAndFnKeyChange = 0xFC0008BF;       // 啟動 FCTL_WIN_ANDFN_KEY 值
        

        [DllImport("UEFIVaribleDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetUEFIVariableEx(string name, string guid, byte[] box);
        [DllImport("UEFIVaribleDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetUEFIVariableEx(string name, string guid, byte[] box, int len);

        static bool isChangeKey = false;
        static bool isNewWinFnKeyFunction = true;
        public static bool bios_ChangeKey = false;
        /// <summary>
        /// On success, byte 1 is set to 1 and byte 6 to ControlValue; the cast keeps only the low 8
        /// bits, so 257 is stored as 1. The method returns true once the write call returns,
        /// whatever that call reports, and false when the read gives 0 or throws.
        /// </summary>
        internal static bool IsSupport_WinAndFnKeyChange_Function(int ControlValue,out bool currentValue) // 紀錄目前值 保持功能  ControlValue : 0 繼續執行 1 切換功能
        {
            
            try
            {
                byte[] temp_Box = new byte[0x1000];
                int res_Len = GetUEFIVariableEx("PelravelDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", temp_Box);
                if (res_Len == 0)
                {
                    currentValue = false;
                    // This flag is cleared on either failure path, and nothing in this class sets
                    // it back to true.
                    isNewWinFnKeyFunction = false;                
                    return currentValue;
                }

                temp_Box[1] = 1; //新功能							
                temp_Box[6] = (byte)ControlValue;

                SetUEFIVariableEx("PelravelDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", temp_Box, res_Len);
            }
            catch // 非新支援型號 
            {
                currentValue = false;
                isNewWinFnKeyFunction = false;
                return currentValue;
            }
            currentValue = true;
            return currentValue;
        }

        /// <summary>
        /// Writes only when byte 1 is nonzero. A byte already at 0 still counts as success, so the
        /// method returns true without writing.
        /// </summary>
        internal static bool IsSupport_WinAndFnKeyTurnOff_Function() // 永遠關閉
        {
            try
            {
                byte[] temp_Box = new byte[0x1000];
                int res_Len = GetUEFIVariableEx("PelravelDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", temp_Box);
                if (res_Len == 0)
                {
                    return false;
                }
				if (temp_Box[1] != 0) //進入BIOS 時 資訊
                {
                    temp_Box[1] = 0;
                    SetUEFIVariableEx("PelravelDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", temp_Box, res_Len); // 更改 mem
				}

            }
            catch // 非新支援型號 
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Concatenates the decimal values of bytes 0 to 9 with no separator. For example,
        /// {0,1,0,0,12,0,0,0,0,0} gives "01001200000", so multi-digit values cannot be told apart
        /// from neighbours.
        /// </summary>
        internal static void IsSupport_WinAndFnKeyRead_Function(ref string UEFI_List)
        {
            try
            {
                byte[] temp_Box = new byte[0x1000];
                int result = GetUEFIVariableEx("PelravelDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", temp_Box);
                if (result == 0)
                {
                    UEFI_List = "Fall";
                    return;
                }
                UEFI_List = "";
                for (int i = 0; i < 10; i++)
                {
                    UEFI_List += temp_Box[i].ToString();
                }
            }
            catch // 非新支援型號 
            {
                UEFI_List = "Fall";
            }
        }

        internal static void Set_BIOS_Flag_Of_Tile(bool isChangeValue = false)  // true : 強制帶 win鍵   false : 由 bios 決定
        {
            byte[] temp_Box = new byte[0x1000];
            // A zero length means the variable could not be read; nothing is written then.
            int result = GetUEFIVariableEx("PelravelDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", temp_Box);
            if (result == 0)
                return;

            // Byte 4 is replaced outright: 3 for true and 2 for false, whatever it held before.
            if (isChangeValue)
                temp_Box[4] = 3;
            else
                temp_Box[4] = 2;
            SetUEFIVariableEx("PelravelDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", temp_Box, result); // 更改 mem
        }

        internal static void Set_BIOS_Flag_Of_New_GPU_Switch(int isChangeMode = 0 /*0 : switch off  1 : uma  2 : Discreate*/)
        {
            byte[] temp_Box = new byte[0x1000];
            int result = GetUEFIVariableEx("PelravelDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", temp_Box);
            if (result == 0)
                return;
            // The mode lives in the low two bits of byte 5, and masking with 0xFC keeps the upper
            // six. For example, 0x47 with mode 2 becomes 0x44 + 2 = 0x46. Any other mode writes
            // the byte back unchanged.
            switch (isChangeMode)
            {
                case 0:
                    temp_Box[5] = (byte)(temp_Box[5] & 0xFC);
                    break;
                case 1:
                    temp_Box[5] = (byte)((temp_Box[5] & 0xFC) + 1);
                    break;
                case 2:
                    temp_Box[5] = (byte)((temp_Box[5] & 0xFC) + 2);
                    break;
            }

            SetUEFIVariableEx("PelravelDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", temp_Box, result); // 更改 mem
        }

        /// <summary>
        /// Only bit 0 of byte 3 changes: 0x06 becomes 0x07 for true, and 0x07 becomes 0x06 for
        /// false. If the read returns 0, nothing is written.
        /// </summary>
        internal static void Set_EC_Mem_Flag_Of_USB_PowerChange(bool isChangeLoacation) // false : 右上 true : 右下
        {
            byte[] temp_Box = new byte[0x1000];
            int result = GetUEFIVariableEx("PelravelDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", temp_Box);

            if(result != 0)
            {
                if (isChangeLoacation)
                    temp_Box[3] = (byte)(temp_Box[3] | 1);
                else
                    temp_Box[3] = (byte)(temp_Box[3] & ~1);
                SetUEFIVariableEx("PelravelDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", temp_Box, result);
            }
        }
        internal /*UEFI 切換的 lock*/ static bool isSupport_QC3 = false;
        internal /*UEFI 切換的 lock*/ static bool isSupport_Tile = false;
        internal /*UEFI 是否是開機 tile動畫*/ static bool status_Tile = false;
        internal /*UEFI 是否加上電源右上和右下對調的紀錄*/ static bool isSupport_USB_Power_Change = false;
        internal /*UEFI 是否加上新版面板 設計 for C15.2 */ static bool isSupport_New_GPU_Switch = false;
        internal /*UEFI 是否支援 UMA */ static bool isSupport_UMA_Switch = false;
        /// <summary>
        /// Uses the same 0/1/2 encoding as the mode parameter of Set_BIOS_Flag_Of_New_GPU_Switch.
        /// </summary>
        internal /*UEFI 支援哪種 GPU 設計*/  static int currentGPU_Switch_Status = 0 /*0 : switch off  1 : uma  2 : Discreate*/;
        internal /*UEFI 是否 only 巨顯 */ static bool isSupport_Discrete_Switch = false;
    }
}
