using System;
using System.IO;
using System.Xml;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Helpers;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Helpers;
using Xunit;

namespace Agent.Tests
{
    public class LogTests
    {
        [Fact]
        public void CensoredLogCopyHidesUserNamesOfEmAndLmLogs()
        {
            var dir = Path.Combine(Path.GetTempPath(), "agent-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var source = Path.Combine(dir, "app.log");
            File.WriteAllLines(source, new[]
            {
                "2024-01-01 10:00:00   :jdoe: Logged On Successfully",
                "<log4net:data name=\"log4net:UserName\" value=\"CORP\\jdoe\" />",
                "<log4net:message>###### User name: jdoe</log4net:message>",
                "Stage moved to 12.5 mm",
            });

            var censored = File.ReadAllText(LogfileFilterHelper.CreateCensoredFileFromSourceFile(source, dir));

            Assert.DoesNotContain("jdoe", censored);
            Assert.Contains("Stage moved to 12.5 mm", censored);
            Assert.Equal(3, censored.Split(new[] { "*censored*" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void ZenUptimeSessionCarriesItsDuration()
        {
            var xml = new XmlDocument();
            xml.LoadXml("<Status><TWXUptimeInfo><ProcessId>42</ProcessId><StartDateTime>01/01/2024 10:00:00</StartDateTime>" +
                        "<EndDateTime>01/01/2024 10:30:45</EndDateTime></TWXUptimeInfo></Status>");

            var session = new ZenSession(xml);

            Assert.Equal(ZenSession.ZenSessionType.TWXUptimeInfo, session.Type);
            Assert.Equal("42", session.ProcessId);
            // Seconds are dropped, so 10:00:00 to 10:30:45 is 30 minutes.
            Assert.Equal(30d, session.Duration);
        }

        [Theory]
        [InlineData("LSM", AssetType.LSM800)]
        [InlineData("Smartzoom 5", AssetType.Smartzoom5)]
        [InlineData("EVO", AssetType.EVO)]
        [InlineData("ZO", AssetType.ZO)]
        public void AssetTypeIsReadFromDescriptionOrName(string text, AssetType expected)
        {
            Assert.Equal(expected, AssetTypeHelper.FromString(text));
        }

        [Fact]
        public void UnknownAssetTypeIsRejected()
        {
            Assert.Throws<ArgumentException>(() => AssetTypeHelper.FromString("Toaster"));
        }
    }
}
