using System.IO;
using System.IO.Compression;
using DrameVo.Installer;
using Xunit;

namespace DrameVo.Tests
{
    public class UpdateManifestTests
    {
        static string MakeUpdate(string manifest)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".update");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("manifest.mf").Open()))
                writer.Write(manifest);
            return path;
        }

        [Fact]
        public void UpdateForAnotherProgramIsRefused()
        {
            string file = MakeUpdate("Application: Another Program\nVersion: 4.6.0\n");
            var result = new CalneraUpdateManifest(file).Validate();
            Assert.False(result.IsValid);
            Assert.Contains("'Application'", result.Error);
            File.Delete(file);
        }
    }
}
