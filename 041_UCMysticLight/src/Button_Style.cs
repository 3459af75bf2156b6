using System.Windows.Controls;
using API_MysticLight;

namespace UC_MysticLight
{
    /// <summary>
    /// One style button of WrapPanel_Style, captioned with its style name.
    /// </summary>
    public class Button_Style : Button
    {
        public EnumStyle EnumStyle_Button { get; private set; }

        public Button_Style(EnumStyle enumStyle)
        {
            EnumStyle_Button = enumStyle;
            Uid = ((int)enumStyle).ToString();
            Tag = "UnChecked";
            Width = 160;
            Height = 56;
            Margin = new System.Windows.Thickness(0, 0, 16, 0);
            Content = enumStyle.ToString();
        }
    }

    /// <summary>
    /// Values of the user scenario "Mode" registry value that the lighting screen checks.
    /// </summary>
    public enum Enum_AIEngineStatus
    {
        AIGAME_Gametime = 5
    }
}
