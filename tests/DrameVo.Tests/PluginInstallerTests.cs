using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using DrameVo.Installer;
using Xunit;

namespace DrameVo.Tests
{
    public class PluginInstallerTests
    {
        class Recorder : IProgressReporter
        {
            public readonly List<string> Tasks = new List<string>();
            public string Task { get { return Tasks.LastOrDefault(); } set { Tasks.Add(value); } }
        }

        const string Manifest = "Application: calnera Pro\nVersion: 4.6.0\n";
        readonly string root = Packages.TempDir();

        InstallPathInfo Paths()
        {
            return new InstallPathInfo
            {
                SourceDirectory = Path.Combine(root, "source"),
                UpdateDirectory = Path.Combine(root, "updates"),
                RootInstallDirectory = Path.Combine(root, "plugins"),
                BackupDirectory = Path.Combine(root, "backup"),
                ExternalDllDirectory = root,
                InstallIndexFile = Path.Combine(root, "installindex.xml"),
                InstallLoggingFile = Path.Combine(root, "install.log"),
            };
        }

        string In(params string[] parts) { return Path.Combine(new[] { root }.Concat(parts).ToArray()); }

        void PutUpdate(string name, byte[] bundle)
        {
            Directory.CreateDirectory(In("updates"));
            File.WriteAllBytes(In("updates", name), bundle);
        }

        Recorder Run()
        {
            var recorder = new Recorder();
            using (var installer = new PluginInstaller(Paths()))
                installer.Run(recorder);
            return recorder;
        }

        XmlDocument Index()
        {
            var index = new XmlDocument();
            index.Load(In("installindex.xml"));
            return index;
        }

        static byte[] Module(string version)
        {
            return Packages.Zip("library.xml", "<module id=\"calnera.foo\" version=\"" + version + "\"/>", "Foo.dll", "foo " + version,
                "foo.extdll", Packages.Zip("ext.dll", "ext"));
        }

        static readonly byte[] Fragment = Packages.Zip("fragment.xml", "<fragment id=\"calnera.bar\"/>", "Bar.dll", "bar");

        [Fact]
        public void UpdateBundleIsUnpackedAndItsPackagesInstalled()
        {
            PutUpdate(Packages.Update("pack"), Packages.Zip("manifest.mf", Manifest, "foo.module", Module("1"), "bar.fragment", Fragment));

            Run();

            var index = Index();
            Assert.NotNull(index.SelectSingleNode("/moduleindex/module[@id='calnera.foo' and @installlocation='foo']"));
            Assert.NotNull(index.SelectSingleNode("/moduleindex/fragment[@id='calnera.bar' and @installlocation='bar']"));
            Assert.Equal("foo 1", File.ReadAllText(In("plugins", "foo", "Foo.dll")));
            Assert.True(File.Exists(In("plugins", "bar", "Bar.dll")));
            Assert.False(File.Exists(In("plugins", "foo", "library.xml")));
            Assert.True(File.Exists(In("ext.dll")));
            Assert.False(File.Exists(In("plugins", "foo", "foo.extdll")));
            Assert.True(File.Exists(In("backup", Packages.Update("pack"))));
            Assert.False(File.Exists(In("updates", Packages.Update("pack"))));
            Assert.Contains("<install type=\"fragment\"", File.ReadAllText(In("install.log")));
        }

        [Fact]
        public void SecondInstallReplacesOnlyTheChangedPackage()
        {
            PutUpdate(Packages.Update("pack"), Packages.Zip("manifest.mf", Manifest, "foo.module", Module("1"), "bar.fragment", Fragment));
            Run();
            var second = Packages.ZipAt(DateTime.Now.AddHours(1), "manifest.mf", Manifest, "foo.module", Module("2"));
            PutUpdate(Packages.Update("pack"), second);

            var recorder = Run();

            var modules = Index().SelectNodes("/moduleindex/module[@id='calnera.foo']");
            Assert.Equal(1, modules.Count);
            Assert.Equal("2", ((XmlElement)modules[0]).GetAttribute("version"));
            Assert.Equal("foo 2", File.ReadAllText(In("plugins", "foo", "Foo.dll")));
            Assert.Contains("installing module: foo", recorder.Tasks);
            Assert.DoesNotContain("installing fragment: bar", recorder.Tasks);
            Assert.Equal(second, File.ReadAllBytes(In("backup", Packages.Update("pack"))));
            Assert.Equal(2, Regex.Matches(File.ReadAllText(In("install.log")), "<install type=\"module\"").Count);
        }

        [Fact]
        public void RefusedBundleAndPackageWithoutDescriptorAreLeftOut()
        {
            PutUpdate(Packages.Update("old"), Packages.Zip("manifest.mf", "Application: calnera Pro\nVersion: 4.5.0\n", "baz.module", Module("1")));
            Directory.CreateDirectory(In("source"));
            File.WriteAllBytes(In("source", "broken.module"), Packages.Zip("Broken.dll", "broken"));

            var recorder = Run();

            Assert.Contains(recorder.Tasks, task => task.Contains("'Version' manifest entry does not match"));
            Assert.True(File.Exists(In("updates", Packages.Update("old"))));
            Assert.False(File.Exists(In("source", "baz.module")));
            Assert.False(File.Exists(In("backup", Packages.Update("old"))));
            Assert.Contains("Unable to load file", File.ReadAllText(In("install.log")));
            Assert.False(File.Exists(In("installindex.xml")));
        }

        [Fact]
        public void DamagedPackageIsLoggedAndTheOtherPackagesStillInstall()
        {
            Directory.CreateDirectory(In("source"));
            File.WriteAllText(In("source", "damaged.module"), "not a zip file");
            File.WriteAllBytes(In("source", "foo.module"), Module("1"));

            Run();

            Assert.NotNull(Index().SelectSingleNode("/moduleindex/module[@id='calnera.foo' and @installlocation='foo']"));
            Assert.Equal("foo 1", File.ReadAllText(In("plugins", "foo", "Foo.dll")));
            Assert.Contains("error extracting file: " + In("source", "damaged.module"), File.ReadAllText(In("install.log")));
        }
    }
}
