using System;
using System.IO;
using calnera.browser.preferences;
using calnera.browser.runtime;
using Xunit;

namespace Host.Tests
{
    public class LocationServiceTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "host-locations-" + Guid.NewGuid());

        public LocationServiceTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void KnownPathsAreKeptLastUsedFirstAndNewFilesDoNotOverwrite()
        {
            ILocationService locations = new UserLocationService(new FilePreferencesService(Path.Combine(m_folder, "prefs.xml")), m_folder, m_folder, m_folder);
            locations.SetKnownPath(KnownPaths.Results, "/a");
            locations.SetKnownPath(KnownPaths.Results, "/b");
            locations.SetKnownPath(KnownPaths.Results, "/a");

            Assert.Equal(new[] { "/a", "/b" }, locations.GetAllKnownPath(KnownPaths.Results));
            Assert.Null(locations.GetLastKnownPath(KnownPaths.Configuration));

            File.WriteAllText(Path.Combine(m_folder, "x.txt"), "");
            File.WriteAllText(Path.Combine(m_folder, "x (1).txt"), "");
            Assert.Equal(Path.Combine(m_folder, "x (2).txt"), locations.CreateUniqueFilename(Path.Combine(m_folder, "x.txt")));
        }
    }
}
