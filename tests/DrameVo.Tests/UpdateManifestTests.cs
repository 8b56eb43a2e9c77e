using System.IO;
using System.IO.Compression;
using DrameVo.Installer;
using Xunit;

namespace DrameVo.Tests
{
    public class UpdateManifestTests
    {
        [Theory]
        [InlineData("manifest.mf", "Application: calnera Pro\nVersion: 4.6.0\n", null)]
        [InlineData("manifest.mf", "Application: Another Program\nVersion: 4.6.0\n", "'Application'")]
        [InlineData("manifest.mf", "Application: calnera Pro\nVersion: 4.5.0\n", "'Version'")]
        [InlineData("readme.txt", "Application: calnera Pro\nVersion: 4.6.0\n", "no 'manifest.mf'")]
        public void OnlyAnUpdateForThisProgramAndVersionPasses(string entry, string manifest, string error)
        {
            string file = Path.Combine(Packages.TempDir(), Packages.Update("pack"));
            File.WriteAllBytes(file, Packages.Zip(entry, manifest));

            var result = new CalneraUpdateManifest(file).Validate();

            Assert.Equal(error == null, result.IsValid);
            if (error != null)
                Assert.Contains(error, result.Error);
        }
    }
}
