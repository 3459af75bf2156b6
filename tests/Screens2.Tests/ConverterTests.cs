using Xunit;

namespace Screens2.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void Service_MultiBooleanToBoolean_AllByDefault_AnyIgnoresNonBools_UnknownModeIsFalse()
        {
            var c = new UC_Service.MultiBooleanToBooleanConverter();
            object Multi(object parameter, params object[] values) => c.Convert(values, typeof(bool), parameter, null);

            Assert.Equal(false, c.Convert(null, typeof(bool), "any", null));
            Assert.Equal(true, Multi(null, true, true));
            Assert.Equal(false, Multi(null, true, null));
            Assert.Equal(true, Multi("ANY", false, "x", null, true));
            Assert.Equal(false, Multi("any", false, "true"));
            Assert.Equal(false, Multi("All", true, false));
            Assert.Equal(false, Multi("none", true));
        }

        [Fact]
        public void Service_MultiBooleanToBoolean_AllMode_NonBoolCountsAsFalse()
        {
            // A binding that is not ready yet hands the converter a non-bool placeholder.
            var c = new UC_Service.MultiBooleanToBooleanConverter();
            Assert.Equal(false, c.Convert(new object[] { true, "x" }, typeof(bool), null, null));
            Assert.Equal(false, c.Convert(new object[] { true, 1 }, typeof(bool), "all", null));
        }
    }
}
