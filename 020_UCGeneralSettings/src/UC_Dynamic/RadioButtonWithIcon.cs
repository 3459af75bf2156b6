using System.Windows.Controls;

namespace UC_Dynamic
{
    /// <summary>
    /// The sub-menu button of the Settings, Connection and News screens: a radio button that the
    /// screens check, focus and show or hide (the icon comes from the screens' styles).
    /// </summary>
    public partial class RadioButtonWithIcon : RadioButton
    {
    }
}
