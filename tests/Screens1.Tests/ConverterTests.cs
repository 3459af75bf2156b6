using System.Windows;
using System.Windows.Data;
using Xunit;

namespace Screens1.Tests
{
    // The rules of the converters the Wi-Fi screen and the shared UC_Dynamic controls bind through.
    public class ConverterTests
    {
        static object Convert(IValueConverter c, object value, object parameter = null) => c.Convert(value, typeof(object), parameter, null);

        [Fact]
        public void Wifi_MultiBooleanToVisibility_AnyOrAllIgnoringCase_NoArrayOrModeIsVisible()
        {
            var c = new UC_Wifi.MultiBooleanToVisibilityConverter();
            object Multi(object parameter, params object[] values) => c.Convert(values, typeof(object), parameter, null);

            Assert.Equal(Visibility.Visible, c.Convert(null, typeof(object), "all", null));
            Assert.Equal(Visibility.Visible, Multi(null, false));
            Assert.Equal(Visibility.Visible, Multi("ANY", false, null, "x", true));
            Assert.Equal(Visibility.Collapsed, Multi("any", false, null, "true"));
            Assert.Equal(Visibility.Visible, Multi("All", true, true));
            Assert.Equal(Visibility.Collapsed, Multi("all", true, "true"));
            Assert.Equal(Visibility.Collapsed, Multi("none", true));
        }

        [Fact]
        public void Wifi_ExcludeString_HidesWhenTheValueContainsTheParameterIgnoringCase()
        {
            var c = new UC_Wifi.ExcludeStringToVisibilityConverter();
            Assert.Equal(Visibility.Hidden, Convert(c, "Not_Connected", "not_connected"));
            Assert.Equal(Visibility.Visible, Convert(c, "Connected", "Disconnect"));
        }

        [Fact]
        public void Wifi_InverseBooleanToVisibility_OnlyFalseIsVisible()
        {
            var c = new UC_Wifi.InverseBooleanToVisibilityConverter();
            Assert.Equal(Visibility.Visible, Convert(c, false));
            Assert.Equal(Visibility.Collapsed, Convert(c, true));
            Assert.Equal(Visibility.Collapsed, Convert(c, null));
            Assert.Equal(Visibility.Collapsed, Convert(c, "false"));
        }

        [Fact]
        public void Dynamic_BoolToVisibility_OnlyTrueIsVisible_ConvertBackLeavesTheSource()
        {
            var c = new UC_Dynamic.Bool_VisibilityConverter();
            Assert.Equal(Visibility.Visible, Convert(c, true));
            Assert.Equal(Visibility.Collapsed, Convert(c, false));
            Assert.Equal(Visibility.Collapsed, Convert(c, null));
            Assert.Equal(Visibility.Collapsed, Convert(c, "true"));
            Assert.Same(Binding.DoNothing, c.ConvertBack(Visibility.Visible, typeof(bool), null, null));
        }
    }
}
