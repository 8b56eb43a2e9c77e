/*
 * Reads and writes a default-graphics repository as a DefaultGraphics.config file in a folder the
 * caller gives. Loading resets the repository before looking for the file, so a missing file
 * leaves it reset.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    public static class DefaultGraphicsRepositoryExtensions
    {
        private static readonly ILogger Log = new Logger(typeof(DefaultGraphicsRepositoryExtensions));
        private const string DefaultFileName = "DefaultGraphics.config";

        public static void LoadConfigurationFile(
          this IDefaultGraphicsRepository self,
          string folder)
        {
            ArgumentNullException.ThrowIfNull(self);
            self.ResetAll();
            string str = Path.Combine(folder, DefaultFileName);
            if (!File.Exists(str))
                return;
            try
            {
                self.LoadFromXmlFile(str);
            }
            catch (XmlException ex)
            {
                // Only XmlException is caught and logged here; other exceptions, such as file
                // access errors, reach the caller.
                Log.Error("Cannot read file " + str + "!\r\n" + ex);
            }
        }

        public static void SaveConfigurationFile(this IDefaultGraphicsRepository self, string folder)
        {
            ArgumentNullException.ThrowIfNull(self);
            // This is the same path that loading reads, so the next load picks up a saved file.
            var file = Path.Combine(folder, DefaultFileName);
            self.SaveToXmlFile("DefaultGraphics", file);
        }
    }
}
