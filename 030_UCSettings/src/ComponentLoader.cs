using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using SharedData;
using Localization = SharedData.Localization;

namespace UC_Settings
{
    /// <summary>
    /// Entry point the host UI uses to load, message and display the Settings screen. The host
    /// hands it the screens it switches between (CmptLoaderPair) and their MainEntry results.
    /// </summary>
    public class ComponentLoader : SharedData.IComponentLoader
    {
        /// <summary>Which sub-menu action waits for the lighting page to release the UI lock.</summary>
        public enum SourceToTriggerLockUi
        {
            None,
            rbtn_AiEngine,
            rbtn_MysticLight,
            rbtn_Nahimic,
            rbtn_NoiseCancellation,
            rbtn_MediaGallery,
            rbtn_SystemInfo,
            rbtn_Storage,
            rbtn_GeneralSettings,
            rbtn_Battery,
            rbtn_Service,
            BackToPreviousComponent
        }

        // The lighting page's lock protocol (the same bytes as the main window's).
        public readonly byte[] CMD_MysticLight_LockUI = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x6 };
        public readonly byte[] CMD_MysticLight_UnLockUI = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7 };
        public readonly byte[] CMD_MysticLight_UnLockUI_ML = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7, 0x1 };
        public readonly byte[] CMD_MysticLight_UnLockUI_Close = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7, 0x2 };
        public readonly byte[] CMD_MysticLight_LockUI_ML = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7, 0x4 };

        public Dictionary<string, IComponentLoader> CmptLoaderPair;
        public Dictionary<string, int> CmptMainEntryRstPair;
        public bool Flag_UC_UserScen;

        /// <summary>Set while the lighting page holds the UI; changed only under syncLockObj.</summary>
        internal bool mFlag_LockUI = false;
        internal SourceToTriggerLockUi mTriggerLockUiFrom = SourceToTriggerLockUi.None;
        internal object syncLockObj = new object();

        public ComponentLoader()
        {
            DataCenter.componentLoader = this;
        }

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        public event SendDataEventHandler SendDataEvent;

        /// <summary>
        /// "ChangeComponent;&lt;name&gt;" shows that page (asked before the screen is loaded, it
        /// becomes the page shown on load); "BackToSubMenu" puts focus back on the menu; the
        /// lighting page's lock and unlock commands set the lock, and an unlock runs the menu
        /// action held back meanwhile. The reply is always one byte.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            byte[] reply = new byte[1];
            try
            {
                if (data.SequenceEqual(CMD_MysticLight_LockUI) || data.SequenceEqual(CMD_MysticLight_LockUI_ML))
                {
                    lock (syncLockObj)
                    {
                        mFlag_LockUI = true;
                    }
                    return reply;
                }
                if (data.SequenceEqual(CMD_MysticLight_UnLockUI) || data.SequenceEqual(CMD_MysticLight_UnLockUI_Close) || data.SequenceEqual(CMD_MysticLight_UnLockUI_ML))
                {
                    SourceToTriggerLockUi held;
                    lock (syncLockObj)
                    {
                        mFlag_LockUI = false;
                        held = mTriggerLockUiFrom;
                        mTriggerLockUiFrom = SourceToTriggerLockUi.None;
                    }
                    // "_ML": the lighting page released the lock itself and the user stays there.
                    if (!data.SequenceEqual(CMD_MysticLight_UnLockUI_ML) && held != SourceToTriggerLockUi.None && DataCenter.UC_Settings1 != null)
                        ResumeAfterUnlock(held);
                    return reply;
                }

                string message = Encoding.UTF8.GetString(data);
                if (message.StartsWith("ChangeComponent"))
                {
                    string[] strArray = message.Split(';');
                    if (strArray.Length >= 2)
                    {
                        string cmptName = strArray[1];
                        if (DataCenter.UC_Settings1 == null || !ShowComponent(cmptName))
                            DataCenter.SwitchToComponent = cmptName;
                    }
                }
                else if (message.StartsWith("BackToSubMenu"))
                {
                    if (DataCenter.UC_Settings1 != null)
                        BackToSubMenu();
                }
                else if (message.Contains("ChangeThemeTo"))
                {
                    if (DataCenter.UC_Settings1 != null)
                        ApplyCurrentTheme();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return reply;
        }

        // The steps that reach the screen itself (only once it exists).
        private static void ResumeAfterUnlock(SourceToTriggerLockUi held)
        {
            DataCenter.UC_Settings1.Action_Resume_After_Unlock(held);
        }

        /// <summary>False while the screen is not loaded: the page is then shown when it loads.</summary>
        private static bool ShowComponent(string cmptName)
        {
            if (!DataCenter.UC_Settings1.IsLoaded)
                return false;
            DataCenter.UC_Settings1.ChangeComponent(cmptName);
            return true;
        }

        private static void BackToSubMenu()
        {
            DataCenter.UC_Settings1.BackToSubMenu();
        }

        private static void ApplyCurrentTheme()
        {
            string layoutName = "Resx_Skin_" + API.GetTheme();
            if (layoutName != DataCenter.CurrentLayout)
            {
                Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, layoutName, DataCenter.UC_Settings1);
                DataCenter.CurrentLayout = layoutName;
            }
        }

        /// <summary>Asks the lighting page (one of the screens handed over) about its lock.</summary>
        internal byte[] SendDataToMysticLight(byte[] data)
        {
            if (CmptLoaderPair != null && CmptLoaderPair.ContainsKey("MysticLight"))
                return CmptLoaderPair["MysticLight"].DataReceived(data);
            return new byte[1];
        }

        public string[] DisplayName()
        {
            return new string[] { "Settings" };
        }

        public int MainEntry()
        {
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            // One control instance is reused; on reuse only the skin is refreshed.
            if (DataCenter.UC_Settings1 == null)
            {
                DataCenter.UC_Settings1 = new UC_Settings1();
            }
            else
            {
                ApplyCurrentTheme();
            }
            Grid_Content.Children.Add(DataCenter.UC_Settings1);
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            return SendDataEvent(data);
        }
    }
}
