namespace MibeTo
{
    /// <summary>
    /// Kinds of OSD items. OSDItem's OSDX/OSDY setters compare by declaration order: Empty to
    /// OSDLayoutMenuItem and OSDSystemInfoToastYes to OSDEndTaskToastNo only store the coordinate.
    /// </summary>
    public enum OSDItemType
    {
        Empty,
        OSDLayoutMenuItem,
        OSDSystemInfoToastYes,
        OSDEndTaskToastYes,
        OSDEndTaskToastNo,
        OSDLowBatteryToast,
        OSDScreenshotSaveToast,
        OSDEmbeddedControllerToastDisable,
        OSDEmbeddedControllerToastKeepEnabled
    }

    /// <summary>
    /// Pictures the toasts draw; each toast maps them to the files it loads in setupImages.
    /// </summary>
    public enum OSDItemImage
    {
        Transparent,
        ButtonNormal,
        ButtonPress,
        OSDEndTaskToast,
        OSDLowBattery,
        OSDScreenshotToast
    }
}
