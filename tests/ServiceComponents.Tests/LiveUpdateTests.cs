using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using API_LiveUpdate;
using SharedData;
using Xunit;

namespace ServiceComponents.Tests
{
    public class LiveUpdateTests
    {
        private static Driver Item(string name, string type, string installed = Driver.NotInstalled)
        {
            return new Driver { Name = name, Type = type, Guid = "", InstalledVersion = installed, DisplayVersion = "2.0" };
        }

        [Fact]
        public void Install_WithNothingSelected_EndsFailedThroughGetProgress()
        {
            var loader = new ComponentLoader();
            Assert.Equal(1, loader.MainEntry());
            Directory.CreateDirectory(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__);
            File.WriteAllText(Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_DAT_UPDATE_PROGRESS__), "[]");

            Assert.Equal("Installing", Encoding.UTF8.GetString(loader.DataReceived(Encoding.UTF8.GetBytes("Install"))));
            Assert.True(SpinWait.SpinUntil(() => !API_LiveUpdate.DataCenter.IsInstallThreadBusy, 10000));
            Assert.Equal("-1", Encoding.UTF8.GetString(loader.DataReceived(Encoding.UTF8.GetBytes("GetProgress"))));
            Assert.Equal("No update item selected", API_LiveUpdate.DataCenter.InstallResultCode_Reason);

            // An item whose link is plain HTTP is left out before anything is downloaded.
            File.WriteAllText(Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_DAT_UPDATE_PROGRESS__),
                @"[{""Name"":""Tool"",""Guid"":""{APP-1}"",""Other"":"""",""Link"":""http://download.msi.com/tool.zip""}]");
            loader.DataReceived(Encoding.UTF8.GetBytes("Install"));
            Assert.True(SpinWait.SpinUntil(() => !API_LiveUpdate.DataCenter.IsInstallThreadBusy, 10000));
            Assert.Equal("No update item selected", API_LiveUpdate.DataCenter.InstallResultCode_Reason);
        }

        [Fact]
        public void ServerList_IsMatchedAgainstWhatIsInstalled()
        {
            var data = new DataSet();
            data.InstalledApplications = new List<DataSet.InstalledApplication>
            {
                new DataSet.InstalledApplication { KeyName = "{APP-1}", DisplayName = "Old Tool", DisplayVersion = "1.2.3" },
                new DataSet.InstalledApplication { KeyName = "{APP-2}", DisplayName = "Same Tool", DisplayVersion = "4.0.0" },
            };
            data.DrvLst_InPnPSignedDriver = new List<PnPSignedDriver>
            {
                new PnPSignedDriver { DeviceName = "Killer E3100", DeviceClass = "NET", DriverVersion = "10.0.1", HardWareID = @"PCI\VEN_10EC&DEV_3000&SUBSYS_1", InfName = "oem12.inf" },
            };
            string json = @"{""status"":""success"",""result"":{""list"":[
                {""Name"":""Old Tool"",""Version"":""1.2.10"",""Guid"":""{APP-1}"",""Type"":""Utility""},
                {""Name"":""Same Tool"",""Version"":""4.0.0"",""Guid"":""{APP-2}"",""Type"":""Utility""},
                {""Name"":""LAN Driver"",""Version"":""10.0.2"",""Guid"":""x"",""DeviceID"":""PCI\\VEN_10EC&DEV_3000"",""Type"":""LAN""},
                {""Name"":""New Tool"",""Version"":""1.0"",""Guid"":""{APP-3}"",""Type"":""Utility""}]}}";

            data.CheckForDriverAndAppUpdates(json, Driver.DriverCategory.Utility, "win11");
            data.CheckForDriverAndAppUpdates("{not json", Driver.DriverCategory.Utility, "win11");   // a broken reply changes nothing

            var byName = data.DrvLst_NeedToBeUpdated.ToDictionary(d => d.Name);
            Assert.Equal(4, byName.Count);
            Assert.True(byName["Old Tool"].ServerHasNewerVersion);
            Assert.Equal("1.2.3", byName["Old Tool"].InstalledVersion);
            Assert.False(byName["Same Tool"].ServerHasNewerVersion);
            Assert.Equal(Driver.FoundInLocalBy.HardWareID, byName["LAN Driver"].FoundIn);
            Assert.Equal("oem12.inf", byName["LAN Driver"].InstalledInfName);
            Assert.True(byName["LAN Driver"].ServerHasNewerVersion);
            Assert.Equal(Driver.NotInstalled, byName["New Tool"].InstalledVersion);
            Assert.True(byName["New Tool"].ServerHasNewerVersion);

            // The next reply for the same category and OS replaces the list's items of it.
            data.CheckForDriverAndAppUpdates(@"[{""Name"":""Old Tool"",""Version"":""1.2.3"",""Guid"":""{APP-1}""}]", Driver.DriverCategory.Utility, "win11");
            Assert.False(Assert.Single(data.DrvLst_NeedToBeUpdated).ServerHasNewerVersion);
        }

        [Fact]
        public void AfterAQuery_UnwantedAndDuplicateItemsAreLeftOut()
        {
            new ComponentLoader().MainEntry();
            var data = new DataSet();
            data.DrvLst_InPnPSignedDriver = new List<PnPSignedDriver>
            {
                new PnPSignedDriver { DeviceName = "Killer E3100 Ethernet", DeviceClass = "NET", HardWareID = "", DriverVersion = "1.0" },
            };
            data.DrvLst_NeedToBeUpdated = new List<Driver>
            {
                Item("MSI App Player", "Utility"), Item("MSI App Player CN", "Utility"),
                Item("Realtek PCIe GbE Driver", "LAN", "1.0"), Item("Killer Ethernet Driver", "LAN", "1.0"),
                Item("Intel Wi-Fi Driver", "Wireless LAN", "1.0"), Item("Killer Wi-Fi Driver", "Wireless LAN"),
                Item("Intel Rapid Storage Technology", "Utility"),
                Item("Some Utility", "Utility"),
            };
            var update = new C_Update { MyDataSet = data };

            typeof(C_Update).GetMethod("RemoveItemsAfterQueryComplete", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(update, null);

            Assert.Equal(new[] { "Killer Ethernet Driver", "Intel Wi-Fi Driver", "Some Utility" }, data.DrvLst_NeedToBeUpdated.Select(d => d.Name));
        }
    }
}
