/*
 * Applies a lighting style requested through the registry when a management event arrives. The
 * event handler acts only when the control key's "Apply" value is 1. It then checks
 * Check_AIEngine_Status, reloads the profile index from ProfileInfo.cfg, parses the "StyleName"
 * value into an EnumStyle, applies and saves it, and asks the main UI to refresh. "Apply" is then
 * written back as 0 on success or 2 on any failure or exception, so the same registry value serves
 * as both the request flag and the result.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.Win32;
using Class_API;

namespace API_MysticLight
{
    #region ===========AIEngine===========

    public class Class_AIEngine
    {
        #region ===========Trigger_Event===========

        /// <summary>
        /// A missing "Apply" value reads as -1, so it is ignored the same way as 0 or 2. This means
        /// a result written earlier is never overwritten until something sets the value back to 1.
        /// </summary>
        public static void AIEngine_EventWatcher_EventArrived(object sender, System.Management.EventArrivedEventArgs e)
        {
            try
            {
                if ((Int32)SharedData.API.GetRegValue(DataCenter.Path_Reg_ML_Control, "Apply", -1) == 1)
                {
                    DataCenter.Log_Writer.Print("AI Engine Trigger Begin.");
                    if (Check_AIEngine_Status())
                    {
                        //*****Syncing CurrentProfileIndex*****
                        Class_INI Ini_CurrentProfileIndex = new Class_INI("ProfileInfo.cfg");
                        // A missing "Index" key reads as "0", so profile 0 is used. The index is
                        // reread from the file before List_Profile_Init so the profile list is
                        // rebuilt for the stored index.
                        DataCenter.CurrentProfileIndex = Convert.ToInt32(Ini_CurrentProfileIndex.IniReadValue("CurrentProfileIndex", "Index", "0"));
                        Class_HandHeld.List_Profile_Init();
                        //*****Syncing CurrentProfileIndex*****

                        String AIEngine_StyleName = (String)SharedData.API.GetRegValue(DataCenter.Path_Reg_ML_Control, "StyleName", "");
                        DataCenter.Log_Writer.Print("AI Engine Style : " + AIEngine_StyleName);
                        // The whitespace check alone already covers null and empty. A missing
                        // StyleName comes back as "" and takes the error branch.
                        if (!String.IsNullOrEmpty(AIEngine_StyleName) && !String.IsNullOrWhiteSpace(AIEngine_StyleName))
                        {
                            // Enum.Parse is case-sensitive here and throws on an unknown name. For
                            // example, "Wave" gives 4, but "wave" throws, and the catch block then
                            // writes Error.
                            DataCenter.CurrentStyleIndex = Convert.ToInt32((EnumStyle)Enum.Parse(typeof(EnumStyle), (string)SharedData.API.GetRegValue(DataCenter.Path_Reg_ML_Control, "StyleName", "")));

                            // Passes the same true argument that the SaveDeviceLightinROM command
                            // uses. The profile is saved before the UI refresh is requested.
                            Class_HandHeld.Set_LED_Style(true);
                            Class_HandHeld.Profile_Save();

                            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("TransferCommandToUIComponent;" + DataCenter.ComponentName + ";RefreshUI"));
                            DataCenter.Log_Writer.Print("AI Engine Trigger Finsih.");
                            // The reset to 0 comes last, so "Apply" reads 0 only after the style
                            // has been applied, saved and the UI notified.
                            SharedData.API.SetRegValue(DataCenter.Path_Reg_ML_Control, "Apply", (int)Enum_AIEngine_Apply_Status.Default, RegistryValueKind.DWord);
                        }
                        else
                        {
                            DataCenter.Log_Writer.Print("AI Engine Trigger Error : StyleName = null.");
                            SharedData.API.SetRegValue(DataCenter.Path_Reg_ML_Control, "Apply", (int)Enum_AIEngine_Apply_Status.Error, RegistryValueKind.DWord);
                        }
                    }
                    else
                    {
                        DataCenter.Log_Writer.Print("AI Engine Trigger Error : Check_AIEngine_Status = False.");
                        SharedData.API.SetRegValue(DataCenter.Path_Reg_ML_Control, "Apply", (int)Enum_AIEngine_Apply_Status.Error, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
                SharedData.API.SetRegValue(DataCenter.Path_Reg_ML_Control, "Apply", (int)Enum_AIEngine_Apply_Status.Error, RegistryValueKind.DWord);
            }
        }

        #endregion

        #region ===========Method===========

        /// <summary>
        /// Returns true only when UserScenario "Mode" is 5 and AIEngine "Lighting" is 1. Missing
        /// values default to -1 and give false. An exception, such as a value of another type
        /// failing the Int32 cast, is logged and also gives false.
        /// </summary>
        public static Boolean Check_AIEngine_Status()
        {
            Boolean rtnval = false;
            try
            {
                Boolean Check_AIEngine_Status_Step1 = (Int32)SharedData.API.GetRegValue(DataCenter.Path_Reg_UserScenario, "Mode", -1) == 5;
                Boolean Check_AIEngine_Status_Step2 = (Int32)SharedData.API.GetRegValue(DataCenter.Path_Reg_AIEngine, "Lighting", -1) == 1;
                rtnval = Check_AIEngine_Status_Step1 && Check_AIEngine_Status_Step2;
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
            return rtnval;
        }

        #endregion

        #region ===========Enum===========

        /// <summary>
        /// The members take the values 0, 1 and 2 implicitly. This class writes only Default and
        /// Error; Apply (1) is the value the handler waits for.
        /// </summary>
        private enum Enum_AIEngine_Apply_Status
        {
            // 0：default, 1: apply, 2:error
            Default,
            Apply,
            Error
        }

        #endregion
    }

    #endregion
}
