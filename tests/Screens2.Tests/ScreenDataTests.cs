using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Screens2.Tests
{
    public class ScreenDataTests
    {
        [Fact]
        public void Battery_LevelsAreInModeCodeOrder()
        {
            // The list index is the SetBatteryMode code and the stored BatteryLevel: 0, 1, 2.
            var levels = UC_Battery.BatteryLevelItem.GetBatteryItems("").Select(i => i.BatteryLevel);
            Assert.Equal(new[] { "100%", "80%", "60%" }, levels);
        }

        [Fact]
        public void LanguageDictionaryName_FollowsUICulture_UnlistedIsEnglish()
        {
            // The main window strips "Resx_Lang_" from this name to know its UI language.
            var saved = System.Threading.Thread.CurrentThread.CurrentUICulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal("Resx_Lang_de", SharedData.Localization.GetCurrentUILanguageResourceName());
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("sv-SE");
                Assert.Equal("Resx_Lang_en-US", SharedData.Localization.GetCurrentUILanguageResourceName());
            }
            finally { System.Threading.Thread.CurrentThread.CurrentUICulture = saved; }
        }

        [Fact]
        public void Storage_SpaceText_FillsUsedAndTotal_NotifiesOnlyOnChange()
        {
            var info = new UC_Storage.UserControl1.SpaceInfo { infoCommonString = "xxx GB of yyy GB used" };
            int changes = 0;
            info.PropertyChanged += (s, e) => { if (e.PropertyName == "usedSpaceInGB") changes++; };
            info.usedSpaceInGB = 37.5;
            info.usedSpaceInGB = 37.5;
            info.totalSpaceInGB = 119.24;
            Assert.Equal(1, changes);
            Assert.Equal((37.5).ToString() + " GB of " + (119.24).ToString() + " GB used", info.spaceInfo);
        }

        // Without a local Captures folder the destination is empty: the copy must report that it
        // failed, so the confirmation does not close as done. The control needs WPF: only the copy is run.
        [Fact]
        public void Storage_CopyReportsAFailedCopy()
        {
            var storage = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(UC_Storage.UserControl1));
            var copy = typeof(UC_Storage.UserControl1).GetMethod("CopyFiles", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            string dir = Path.Combine(Path.GetTempPath(), "storage_copy_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "card"));
            try
            {
                File.WriteAllText(Path.Combine(dir, "card", "clip.mp4"), "x");
                Assert.Equal((object)false, copy.Invoke(storage, new object[] { Path.Combine(dir, "card"), "" }));
                Assert.Equal((object)true, copy.Invoke(storage, new object[] { Path.Combine(dir, "card"), Path.Combine(dir, "local") }));
                Assert.True(File.Exists(Path.Combine(dir, "local", "clip.mp4")));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void SystemInfo_ColumnsPadFullWidthCharactersAsTwo()
        {
            Assert.Equal("ab   ", UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight("ab", false, 5, ' '));
            Assert.Equal("..中文", UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight("中文", true, 6, '.'));
            Assert.Equal("toolong", UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight("toolong", false, 3, ' '));
        }

        [Fact]
        public void SystemInfo_MakersProgramsAreListedFirst()
        {
            Assert.True(UC_SystemInfo.Resources.Cfunction.CompareFAEListDriverName("pelravel Center M"));
            Assert.False(UC_SystemInfo.Resources.Cfunction.CompareFAEListDriverName("Other Tool"));
            Assert.False(UC_SystemInfo.Resources.Cfunction.CompareFAEListDriverName(null));
        }

        [Fact]
        public void MediaGallery_ListsCapturesNewestFirst()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mg_list_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "old.png"), "");
                File.SetLastWriteTime(Path.Combine(dir, "old.png"), DateTime.Now.AddDays(-1));
                File.WriteAllText(Path.Combine(dir, "new.MP4"), "");
                File.WriteAllText(Path.Combine(dir, "notes.txt"), "");
                Assert.Equal(new[] { "new.MP4", "old.png" }, UC_MediaGallery.MediaFiles.GetMediaFiles(dir).Select(Path.GetFileName));
                Assert.Empty(UC_MediaGallery.MediaFiles.GetMediaFiles(Path.Combine(dir, "missing")));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void MediaGallery_DeleteGoesThroughApiMediaGallery()
        {
            // The screen's delete command, carried to the service component as the host's pipe would.
            var api = new API_MediaGallery.ComponentLoader();
            api.MainEntry();
            // MainEntry's start-up thread sets the log file that the delete writes to.
            for (int i = 0; i < 100 && SharedData.LogWriter.GlobalInstance.GetFilename() == ""; i++)
                System.Threading.Thread.Sleep(100);
            var screen = new UC_MediaGallery.ComponentLoader();
            screen.SendDataEvent += api.DataReceived;
            string a = Path.GetTempFileName(), b = Path.GetTempFileName();
            Assert.True(screen.DeleteFiles(new[] { a, b }));
            Assert.False(File.Exists(a) || File.Exists(b));
            Assert.False(screen.DeleteFiles(new string[0]));
        }
    }
}
