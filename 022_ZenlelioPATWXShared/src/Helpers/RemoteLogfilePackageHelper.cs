using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using NLog;
using ZipFile = System.IO.Compression.ZipFile;

namespace Zenlelio.PA.TWX.Shared.Helpers
{
    public class RemoteLogfilePackageHelper
    {
        private static readonly ILogger Log = LogManager.GetLogger("RemoteLogfilePackageHelper");
        /// <summary>
        /// Re-zips the archive into segments of at most chunkSize bytes and returns every file in
        /// the fresh temp folder, i.e. all segments.
        /// </summary>
        public static List<string> SplitZipFile(string zipFile, int chunkSize)
        {
            Log.Debug("splitting zip file: {File}", zipFile);

            LogfileFilterHelper.CreateTempDirDirectoryIfNotExists();
            string tempPath = Path.Combine(Path.GetTempPath(), "ZenlelioLogs");

            // create folder
            string baseDir = DateTime.Now.Ticks.ToString();
            string tempDir = Path.Combine(tempPath, baseDir);
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }


            // extract zip file
            string extractedZipFolder = Path.Combine(tempDir, "extracted_intermediate");
            // Extraction goes to a subfolder so it can be removed before listing, leaving only the
            // segment files in tempDir.
            ZipFile.ExtractToDirectory(zipFile, extractedZipFolder);

            // save zip again
            string filename = new FileInfo(zipFile).Name;
            string zippath = Path.Combine(tempDir, filename);
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                zip.AddDirectory(extractedZipFolder);
                zip.Comment = "Remote Service Logfile Package";
                zip.MaxOutputSegmentSize = chunkSize;
                // Zip64 is forced so large packages and segmented output are written in one
                // consistent format.
                zip.UseZip64WhenSaving = Zip64Option.Always;
                zip.Save(zippath);
            }

            Directory.Delete(extractedZipFolder, true);
            return Directory.GetFiles(tempDir).ToList();
        }
    }
}
