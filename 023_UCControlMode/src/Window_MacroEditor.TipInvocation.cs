using System.Runtime.InteropServices;

namespace UC_ControlMode
{
    public partial class Window_MacroEditor
    {
        /// <summary>
        /// The touch keyboard's host (TabTip); KeyboardToggle reaches it through ITipInvocation.
        /// </summary>
        [ComImport, Guid("4ce576fa-83dc-4f88-951c-9d0782b4e376")]
        class UIHostNoLaunch
        {
        }
    }
}
