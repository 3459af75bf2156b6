// Stand-in for SharpDX.XInput.Controller.SetVibration (XInputSetState); the device is not here.
namespace SharpDX.XInput
{
    public partial class Controller
    {
        /// <summary>XInputSetState's answer for a slot with no pad: nothing is driven.</summary>
        public void SetVibration(Vibration vibration)
        {
        }
    }
}
