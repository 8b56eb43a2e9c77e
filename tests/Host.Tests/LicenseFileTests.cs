using System;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calneraPro;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Host.Tests
{
    [Collection("Host")]
    public class LicenseFileTests
    {
        [Fact]
        public void LegalNotesOfThePluginFoldersAreListedByTheirNames()
        {
            string folder = Path.Combine(Path.GetTempPath(), "host-legal-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Imaging Core LegalNotes.rtf"), "{\\rtf1 notes}");
            File.WriteAllText(Path.Combine(folder, "readme.txt"), "not a legal note");
            PluginHost host = new PluginHost(new CalneraProduct(), Path.Combine(folder, "prefs.xml"));
            try
            {
                host.Start(new[] { folder }, new NullProgressMonitor());

                // The licence dialogs list the services' files, then the plug-in runtime's.
                LicenseFile[] files = ExtensionHelper.HostExtensionProvider.GetServices<ILicenseFileProvider>()
                    .SelectMany(p => p.GetLicenseFiles())
                    .Concat((Browser.PluginHandler as ILicenseFileProvider).GetLicenseFiles()).ToArray();
                LicenseFile file = Assert.Single(files);
                Assert.Equal("Imaging Core", file.Name);
                Assert.Equal("{\\rtf1 notes}", File.ReadAllText(file.Url));
            }
            finally
            {
                host.Stop();
                Directory.Delete(folder, true);
            }
        }
    }
}
