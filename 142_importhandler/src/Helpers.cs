/*
 * Static import helpers: checking whether a reader exists for a file, letting the user pick files
 * or a folder while remembering the last source directory, building the file dialog filter from
 * registered content types, and choosing a unique .sis target path. The dialog helpers return an
 * empty array or an empty string when the user cancels or the dialog throws.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Linq;

using System.Windows.Forms;

using calnera.MediaHandler;
using calnera.browser;
using calnera.browser.importexport;
using calnera.browser.runtime;

using static calnera.Browser;


namespace importhandler
{
    public static class Helpers
    {
        public static bool isFileTypeSupportedImport(string fileName)
        {
            return ImportExportCore.MediaHandlerRegistry.HasReader(fileName);
        }

        public static string[] getFilesToImportDialog()
        {
            OpenFileDialog openDlg = new OpenFileDialog();
            string lastPath = LocationService.GetLastKnownPath(KnownPaths.ImportSourcePath);
            openDlg.InitialDirectory = lastPath;
            openDlg.Filter = GetFiltersAndFormatsString();
            openDlg.RestoreDirectory = true;
            openDlg.Multiselect = true;
            openDlg.Title = "Import images";

            try {
                if (openDlg.ShowDialog() == DialogResult.OK) {
                    // FileName is the first selected file, and its directory becomes the next
                    // starting directory.
                    LocationService.SetKnownPath(KnownPaths.ImportSourcePath, Path.GetDirectoryName(openDlg.FileName));
                    return openDlg.FileNames;
                }
            }
            catch (Exception) { }

            return Array.Empty<string>();
        }

        public static string getFolderToImportDialog()
        {
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            folderDlg.SelectedPath = LocationService.GetLastKnownPath(KnownPaths.ImportSourcePath);
            folderDlg.Description = "Import folder";

            try {
                if (folderDlg.ShowDialog() == DialogResult.OK) {
                    LocationService.SetKnownPath(KnownPaths.ImportSourcePath, Path.GetDirectoryName(folderDlg.SelectedPath));
                    return folderDlg.SelectedPath;
                }
            }
            catch (Exception) { }

            return "";
        }

        public static string GetFiltersAndFormatsString()
        {
            // generic
            IList<ContentType> contentTypes = calnera.browser.importexport.ImportExportCore.MediaHandlerRegistry.GetAllContentTypes(true);
            var exts = new List<string>();
            string result = "";
            // Only content types with a reader are listed. With two types A (*.a) and B (*.b), the
            // result is "All supported Files (*.a;*.b)|*.a;*.b|A (*.a)|*.a|B (*.b)|*.b|All Files
            // (*.*)|*.*". This is the alternating label and pattern form that
            // OpenFileDialog.Filter expects.
            foreach (ContentType ct in contentTypes) {
                if (!ct.HasReader)
                    continue;

                string name = ct.Name;
                string ext = ct.Extensions;

                result += "|" + name + " (" + ext + ")|" + ext;
                exts.Add(ext);
            }
            string exts2 = String.Join(";", exts);
            string all = "All supported Files (" + exts2 + ")|" + exts2;

            string s = all + result + "|All Files (*.*)|*.*";
            return s;
        }

        static public string CreateTargetSisFilename(string fileToImport)
        {
            // A null input falls back to the name "import"; if deriving the name throws,
            // "import.sis" is used.
            if (fileToImport == null)
                fileToImport = "import";

            // take name of import file and set path either to source dir or last known target dir
            string targetFilename;
            try {
                targetFilename = Path.GetFileNameWithoutExtension(fileToImport) + ".sis";
            }
            catch (Exception) {
                targetFilename = "import.sis";
            }

            string importDir = null;

            // this stuff is dependend on the Global Prefs
            if (Preferences.UseSourceDirectory) {
                // Path.GetDirectoryName can return an empty string for a bare name; that case falls
                // back to WorkingPath below.
                importDir = Path.GetDirectoryName(fileToImport);
            }
      
            else {
                // Without the source-directory preference, the last remembered import target
                // directory is used.
                importDir = LocationService.GetLastKnownPath(KnownPaths.ImportTargetPath);
            }
          

            if (string.IsNullOrEmpty(importDir))
                importDir = LocationService.WorkingPath;

            // For C:\data\scan.tif with the source-directory preference, this gives
            // C:\data\scan.sis before it goes to CreateUniqueFilename.
            string filename = importDir + Path.DirectorySeparatorChar + targetFilename;

            try {
                filename = LocationService.CreateUniqueFilename(filename);
            }
            catch (Exception) {
                // If no unique name can be made, a fixed import.sis in the process's current
                // directory is returned.
                filename = Environment.CurrentDirectory + Path.DirectorySeparatorChar + "import.sis";
            }
            return filename;
        }
    }
}
