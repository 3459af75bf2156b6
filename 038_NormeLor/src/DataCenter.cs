namespace NormeLor
{
    /// <summary>
    /// Process-wide shared state: plain static fields with no locking, so readers on other threads
    /// get no ordering guarantee.
    /// </summary>
    internal static class DataCenter
    {
        internal enum SourceToTriggerLockUi
        {
            Header_BT,
            Header_WiFi,
            Header_Close, // Close MainWindow
            Tray_Exit, // Exit MainWindow
            None
        };

        // ***************** Registry key ***************** //
        internal const string REG_OsdEditor = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor";
        internal const string REG_OsdEditor_DeviceStatusUserSet = "DeviceStatusUserSet";
        internal const string RegValueName_DontRemindFse = "DontShowFsePrompt";
        internal const string RegValueName_AcceptGDPR = "AcceptGDPR";
        internal const string RegValueName_AcceptTermsOfUse = "AcceptTermsOfUse";
        internal const string RegValueName_AutoRun = "AutoRun";
        // ***************** Str ***************** //
        internal const string Str_EmbeddedControllerOff = "EmbeddedControllerOff";
        internal const string Str_ControlModeIsCalibrating = "ControlModeIsCalibrating";
        internal const string Str_TaskView_ProcessName = "explorer";
        internal const string Str_TaskView_ClassName_AltTab = "XamlExplorerHostIslandWindow";
        internal const string Str_TaskView_ClassName_WinTab = "ForegroundStaging";
        internal const string Str_SearchHost_ProcessName = "SearchHost";
        internal const string Str_SearchHost_ClassName = "Windows.UI.Core.CoreWindow";
        internal const string Str_StartMenuHost_ProcessName = "StartMenuExperienceHost";
        internal const string Str_StartMenuHost_ClassName = "Windows.UI.Core.CoreWindow";
        internal const string UWP_Protocol = @"pelravel-mcm:";
        // ***************** Internal Fian ***************** //
        internal static byte[] CMD_MysticLight_LockUI = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x6 };
        /// <summary>
        /// Lock and unlock differ only in the last byte; the longer variants append one more byte
        /// to the unlock or lock form.
        /// </summary>
        internal static byte[] CMD_MysticLight_UnLockUI = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7 };
        internal static byte[] CMD_MysticLight_UnLockUI_ML = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7, 0x1 };
        internal static byte[] CMD_MysticLight_UnLockUI_Close = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7, 0x2 };
        internal static byte[] CMD_MysticLight_UnLockUI_Exit = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7, 0x3 };
        internal static byte[] CMD_MysticLight_LockUI_ML = new byte[] {0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7, 0x4 };

        internal static bool Flag_LockUI = false;

        // 在 HandleLockMysticLightUI LockUI 的當下觸發方法，可能為 BT/WiFi/Close/Exit
        internal static SourceToTriggerLockUi TriggerLockUiFrom = SourceToTriggerLockUi.None;

        // Do not show mainwindow after doing firstboot setup, usually it's HW_FAIL or DP
        internal static bool Flag_UserDidHideOrMinimize = false;

        // User may hide MainWindow with hot key
        internal static bool Flag_HideByHotkey = false;

        // Use to break HandleThread (showwaiting to hidedevice (auto timeout))
        internal static bool Flag_ShowWaiting_Cancellable = false;

        // Use to identify from which method does ShowWaitingComponent trigger
        internal static string Sender_Of_ShowWaiting_Cancellable = "";

        // Use to prevent duplicate ShowWaitingComponent, e.g. remote EC 
        internal static bool Flag_ProcessingShowWaiting = false;

        // Is running Auto run flow
        internal static bool Flag_IsAutoRun = false;

        // Is running S3S4 resuming flow
        internal static bool Flag_ProcessingResumeFromS3S4 = false;

        // User did enter component
        internal static bool Flag_UserDidEnteredComponent = false;

        // User press hot key during show main window process which started from OSDEditor or NotifiFire
        internal static bool Flag_UserPressHotkeyOrMinimizeDuringShowMainWindowProcess = false;

        // User request OSD "Hibernate"
        // To avoid wrong state during sleeping, e.g. user request sleep under carousel
        internal static bool Flag_ProcessingEnteringS3S4 = false;

        // Allow OSD user request enter S3S4
        internal static bool Flag_EnterS3S4FromOSD = false;


        // Default before product launching
        internal static int DefaultScreenWidth = 1920;
        /// <summary>
        /// Screen and window defaults share the same 1920x1080 values but are separate fields and
        /// can be changed independently.
        /// </summary>
        internal static int DefaultScreenHeight = 1080;
        internal static int DefaultWidth = 1920;
        internal static int DefaultHeight = 1080;

        // User did enter desktop, to prevent reinit MainWindow position again when switching lang
        // Will only set one time, no need to use class transfer
        internal static bool Flag_UserEnterDesktop = false;

        // Custom control mode
        internal static bool Flag_IsRunningGetFocusRepeatedly = false;

        // Custom control mode - fail at setting hardware control mode as Custom
        internal static bool Flag_RetryingSetControlMode = false;

        // 如果使用者按 OSD 啟停，UI 運作時，可能需要觸發 MainWindow 顯示
        // MainWindow_Loaded 觸發之前，Flag_OSDShow 為 null，表示不需要觸發 MainWindow 顯示
        internal static bool? Flag_OSDShow = null;

        // FW check control mode
        internal static bool Flag_ControlModeIsCalibrating = false;

        // WPF implementation can control this is_show_taskview flag
        // Because we need to detect quick invoke instead of single calling.
        // This flag used in Explorer shell taskview and our taskview two places
        internal static bool Flag_IsShowingTaskView = false;

        // WPF implementation can control this is_show_stratmenu flag
        // Because we need to detect quick invoke instead of single calling.
        // This flag used in Explorer shell startmenu and our startmenu two places
        internal static bool Flag_IsShowingStartMenu = false;

        // UI lang
        internal static string CurrentUiLanguage = "en-US";

        // Start from Auto Run
        internal static bool Flag_StartFromAutoRun = false;
    }
}
