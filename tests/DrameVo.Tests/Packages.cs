using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace DrameVo.Tests
{
    /// <summary>Writes the zip packages the tests feed to the installer.</summary>
    static class Packages
    {
        /// <summary>Entries as name, content pairs; content is text or bytes.</summary>
        public static byte[] Zip(params object[] entries)
        {
            return ZipAt(DateTime.Now, entries);
        }

        public static byte[] ZipAt(DateTime time, params object[] entries)
        {
            using (var buffer = new MemoryStream())
            {
                using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
                    for (int i = 0; i < entries.Length; i += 2)
                    {
                        var data = entries[i + 1] as byte[] ?? Encoding.UTF8.GetBytes((string)entries[i + 1]);
                        var entry = zip.CreateEntry((string)entries[i]);
                        entry.LastWriteTime = time;
                        using (var stream = entry.Open())
                            stream.Write(data, 0, data.Length);
                    }
                return buffer.ToArray();
            }
        }

        /// <summary>The file name of an update bundle: the installer's own search pattern with its star replaced.</summary>
        public static string Update(string name)
        {
            var pattern = typeof(DrameVo.Installer.PluginInstaller)
                .GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Select(f => f.GetValue(null) as string).First(v => v != null && v.StartsWith("*.") && v.EndsWith("update"));
            return name + pattern.Substring(1);
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "drame-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
