using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace SharedData.Tests
{
    public class SharedDataTests
    {
        private enum Sample { [Description("Desktop mode")] Desktop, XInput }

        [Fact]
        public void StringRulesIgnoreLetterCaseAndTheMultiWordFormNeedsEveryWord()
        {
            Assert.True("ChangeComponent;LiveUpdate".IgnoreCaseContains("changecomponent", "LIVEUPDATE"));
            Assert.False("ChangeComponent;Battery".IgnoreCaseContains("ChangeComponent", "LiveUpdate"));
            Assert.True(Data.MANUFACTURER_LIST.Any("PELRAVEL CO., LTD.".IgnoreCaseContains));
            Assert.False(((string)null).IgnoreCaseContains("x"));
            Assert.True("Done".IgnoreCaseEquals("done"));
            Assert.Equal(5, "Setup.EXE /s".IgnoreCaseIndexOf(".exe"));
        }

        [Fact]
        public void EnumDescriptionFallsBackToTheName()
        {
            Assert.Equal("Desktop mode", Sample.Desktop.GetDescription());
            Assert.Equal("XInput", Sample.XInput.GetDescription());
        }

        [Fact]
        public void PipeNamesAgreeWithWhatTheMainWindowAndServiceUse()
        {
            Assert.Equal("MCXNPS__MainSrv", Data.NPS_NAME_MainSrv);
            Assert.Equal("MCXNPS__MainUI", Data.NPS_NAME_MainUI);
            var names = typeof(Data.CmptNames).GetAllValues().ToList();
            Assert.Equal("Settings", names.First());
            Assert.Contains("GameLibrary", names);
            Assert.Equal(names.Count, names.Distinct().Count());
        }

        [Fact]
        public void LogWriterAppendsToTheFileWhereItWasSetCreatingTheFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "logwriter-" + Guid.NewGuid().ToString("N"), "Log");
            var log = new LogWriter();
            log.SetPath(folder);
            log.SetFilename(log.ExeFilename + "_2026-12-13.log");
            log.WriteLine("first");
            log.WriteLine("second");

            var lines = File.ReadAllLines(Path.Combine(folder, log.GetFilename()));
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" first", lines[0]);
            Assert.EndsWith(" second", lines[1]);
        }
    }
}
