using System.Windows;
using System.Windows.Data;
using UC_GameLibrary;
using Xunit;

namespace GameLibrary.Tests
{
    public class ConverterTests
    {
        static object Convert(IValueConverter c, object value) => c.Convert(value, typeof(object), null, null);
        static object Back(IValueConverter c, object value) => c.ConvertBack(value, typeof(object), null, null);

        [Fact]
        public void StringToUpper_UpperCasesStrings_PassesOthersThrough_ConvertBackIsNull()
        {
            var c = new StringToUpperConverter();
            Assert.Equal("GAME LIBRARY", Convert(c, "Game library"));
            Assert.Equal(5, Convert(c, 5));
            Assert.Null(Convert(c, null));
            Assert.Null(Back(c, "GAME"));
        }

        [Fact]
        public void BooleanToVH_OnlyTrueIsVisible_OnlyVisibleMapsBackToTrue()
        {
            var c = new BooleanToVHConverter();
            Assert.Equal(Visibility.Visible, Convert(c, true));
            Assert.Equal(Visibility.Hidden, Convert(c, false));
            Assert.Equal(Visibility.Hidden, Convert(c, null));
            Assert.Equal(Visibility.Hidden, Convert(c, "true"));
            Assert.Equal(true, Back(c, Visibility.Visible));
            Assert.Equal(false, Back(c, Visibility.Collapsed));
            Assert.Equal(false, Back(c, true));
        }

        [Fact]
        public void VisibileHidden_ShowsOnlyWhileTheOtherIsHidden_ConvertBackIsTrueForVisible()
        {
            var c = new BooleanToVisibileHiddenConverter();
            Assert.Equal(Visibility.Visible, Convert(c, Visibility.Hidden));
            Assert.Equal(Visibility.Hidden, Convert(c, Visibility.Visible));
            Assert.Equal(Visibility.Hidden, Convert(c, Visibility.Collapsed));
            Assert.Equal(Visibility.Hidden, Convert(c, null));
            Assert.Equal(true, Back(c, Visibility.Visible));
            Assert.Equal(false, Back(c, Visibility.Hidden));
        }
    }
}
