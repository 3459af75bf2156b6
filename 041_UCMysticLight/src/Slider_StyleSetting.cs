using System.Windows.Controls;

namespace UC_MysticLight
{
    /// <summary>
    /// The R/G/B sliders of the colour palette pop-up.
    /// </summary>
    public class Slider_StyleSetting : Slider
    {
    }
}
