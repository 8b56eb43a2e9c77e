using System;
using System.IO;
using Xunit;

namespace DrameVo.Tests
{
    public class AppInfoTests
    {
        [Fact]
        public void DataFolderAndBrandingComeFromTheProgramsConfig()
        {
            string dir = Packages.TempDir();
            File.WriteAllText(Path.Combine(dir, "calneraPro.exe"), "");
            File.WriteAllText(Path.Combine(dir, "calneraPro.exe.config"),
                "<configuration><appSettings><add key=\"NoAppData\" value=\"0\"/><add key=\"SingleUserMode\" value=\"1\"/>" +
                "<add key=\"Branding\" value=\"LAB\"/></appSettings></configuration>");

            string expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "calnera");
            Assert.Equal(expected, Path.GetDirectoryName(Vision4dAppInfo.GetAppData(dir)));
            var branding = Vision4dAppInfo.GetBrandingInfo(dir);
            Assert.Equal("LAB", branding.Branding);
            Assert.Equal(new Vision4dBrandingInfo().SupportMail, branding.SupportMail);
        }
    }
}
