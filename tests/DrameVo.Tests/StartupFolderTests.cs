using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DrameVo.Installer;
using Xunit;

// The dialogs run a WinForms message loop, and several tests use the updater's one folder: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrameVo.Tests
{
    /// <summary>
    /// The jobs that work in the updater's own folder (Application.StartupPath): the patch and
    /// calneraPro.exe.config. Kept in one class so they never run side by side.
    /// </summary>
    public class StartupFolderTests : IDisposable
    {
        readonly string config = Path.Combine(Application.StartupPath, "calneraPro.exe.config");

        public void Dispose()
        {
            File.Delete(config);
            File.Delete(Path.Combine(Application.StartupPath, "install.log"));
        }

        void WriteConfig(string settings)
        {
            File.WriteAllText(config, "<configuration><appSettings>" + settings + "</appSettings></configuration>");
        }

        string Setting(string key)
        {
            var doc = new XmlDocument();
            doc.Load(config);
            var node = (XmlElement)doc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']");
            return node == null ? null : node.GetAttribute("value");
        }

        [Fact]
        public void SilentInstallWritesTheSetupSettings()
        {
            WriteConfig("<add key=\"NoAppData\" value=\"0\"/><add key=\"InstallPlugins\" value=\"1\"/>");
            typeof(UpdateDialog).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-install", "-source", Packages.TempDir(), "-appdata", "no" } });

            Assert.Equal("1", Setting("NoAppData"));
            Assert.Equal("0", Setting("SingleUserMode"));
            Assert.Equal("0", Setting("InstallPlugins"));
            Assert.Equal("1", Setting("EnableWhatsNew"));
        }

        [Fact]
        public void SilentInstallWritesIntoTheBuiltProgramsConfig()
        {
            // as the build writes calneraPro.exe.config: no appSettings section
            File.WriteAllText(config, "<configuration><startup><supportedRuntime version=\"v4.0\"/></startup></configuration>");
            typeof(UpdateDialog).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-install", "-source", Packages.TempDir(), "-appdata", "single" } });

            Assert.Equal("1", Setting("SingleUserMode"));
            Assert.Equal("0", Setting("NoAppData"));
        }

        [Fact]
        public void MergeAddsNewKeysAndKeepsExistingOnes()
        {
            WriteConfig("<add key=\"Existing\" value=\"keep\"/>");
            string update = Path.Combine(Packages.TempDir(), "vision4d.app.config");
            File.WriteAllText(update, "<configuration><appSettings><add key=\"Existing\" value=\"changed\"/><add key=\"PluginSetting\" value=\"42\"/></appSettings></configuration>");

            AppConfigUtil.MergeConfig(update);

            Assert.Equal("keep", Setting("Existing"));
            Assert.Equal("42", Setting("PluginSetting"));
        }

        [Fact]
        public void PatchIsUnpackedOverTheInstallFolderAndRemoved()
        {
            string patch = Path.Combine(Application.StartupPath, "browser.patch");
            string folder = "patched-" + Guid.NewGuid().ToString("N");
            File.WriteAllBytes(patch, Packages.Zip(folder + "/", "", folder + "/new.txt", "new"));

            var dialog = new UpdateDialog();
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate { if (dialog.DialogResult == DialogResult.OK) dialog.Close(); };
            timer.Start();
            Application.Run(dialog);
            timer.Dispose();

            Assert.Equal(UpdateResult.Successful, dialog.UpdateResult);
            Assert.Equal("new", File.ReadAllText(Path.Combine(Application.StartupPath, folder, "new.txt")));
            Assert.False(File.Exists(patch));
            Directory.Delete(Path.Combine(Application.StartupPath, folder), true);
        }
    }
}
