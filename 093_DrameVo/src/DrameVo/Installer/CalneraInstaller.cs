/*
 * Installs plugin packages. Module and fragment archives are unpacked into per-package folders,
 * and the XML descriptor each one carries is merged into an index document on disk.
 * InstallPathInfo supplies every folder and file path. PluginInstaller.Run loads the index,
 * unpacks any update bundles from the update folder into the source folder, installs the modules
 * and then the fragments found there, and saves the index only when something changed. A package
 * is reinstalled only when its file is newer than the time recorded for it in the index, and
 * failures are logged or recorded on per-package events instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using FileInfo = System.IO.FileInfo;

namespace DrameVo.Installer
{
    /// <summary>
    /// Holds every path the installer reads or writes, each starting from the matching Default
    /// property.
    /// </summary>
    public class InstallPathInfo
    {
        /// <summary>
        /// Reading this property creates the plugins folder if it is missing, and so do the root
        /// install and backup properties for their folders.
        /// </summary>
        public static string DefaultSourceDirectory
        {
            get
            {
                string directory = Application.StartupPath + Path.DirectorySeparatorChar + "plugins" + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        /// <summary>
        /// Only builds the path, so unlike the other defaults the updates folder is not created
        /// here.
        /// </summary>
        public static string DefaultUpdateDirectory
        {
            get
            {
                var appData = Vision4dAppInfo.GetAppData(System.Windows.Forms.Application.StartupPath);
                return Path.Combine(appData, "updates");
            }
        }

        public static string DefaultRootInstallDirectory
        {
            get
            {
                string directory = Application.StartupPath + Path.DirectorySeparatorChar + "plugins" + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        public static string DefaultBackupDirectory
        {
            get
            {
                string directory = Application.StartupPath + Path.DirectorySeparatorChar + "backup" + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        public static string DefaultExternalDllDirectory
        {
            get { return Application.StartupPath; }
        }

        public static string DefaultInstallIndexFile
        {
            get { return Application.StartupPath + Path.DirectorySeparatorChar + "installindex.xml"; }
        }

        public static string DefaultLoggingFile
        {
            get { return Application.StartupPath + Path.DirectorySeparatorChar + "install.log"; }
        }


        /// <summary>
        /// The field initializers read the Default properties when an instance is built, so
        /// constructing an InstallPathInfo already creates the plugins and backup folders.
        /// </summary>
        public string SourceDirectory = DefaultSourceDirectory;
        public string UpdateDirectory = DefaultUpdateDirectory;
        public string RootInstallDirectory = DefaultRootInstallDirectory;
        public string BackupDirectory = DefaultBackupDirectory;

        public string ExternalDllDirectory = DefaultExternalDllDirectory;
        public string InstallIndexFile = DefaultInstallIndexFile;

        public string InstallLoggingFile = DefaultLoggingFile;
    }

    /// <summary>
    /// Owns the install logger opened in its constructor. Dispose closes it, so Run must be called
    /// before disposing.
    /// </summary>
    public class PluginInstaller : IDisposable
    {
        readonly InstallPathInfo m_installPathInfo;
        readonly InstallLogger m_installLogger;

        /// <summary>
        /// The search patterns also serve as extensions. Dropping the leading '*' gives ".module"
        /// or ".fragment" for the update-bundle filter.
        /// </summary>
        const string SEARCH_PATTERN_FRAGMENT      = "*.fragment";
        const string SEARCH_PATTERN_MODULE        = "*.module";
        const string SEARCH_PATTERN_ARIVISUPDATE  = "*.arivisupdate";
        const string FILE_EXTENSION_EXTDLL        = ".extdll";
        const string FILE_NAME_FRAGMENT_XML       = "fragment.xml";
        const string FILE_NAME_MODULE_XML         = "library.xml";
        const string FILE_NAME_APP_CONFIG         = "vision4d.app.config";
        
        const string ERROR_INSTALL_FILE           = "error extracting file: ";
        const string ERROR_INSTALL_EXTDLL         = "error installing external dlls for: ";
        const string ERROR_INSTALL_APPCONFIG      = "error adding app.config settings for: ";
        const string MODULE_ELEMENT               = "module";
        const string FRAGMENT_ELEMENT             = "fragment";
        const string ELEMENT_MODULEINDEX          = "moduleindex";
        const string ATTR_INSTALL_TIME            = "installtime";
        const string ATTR_INSTALL_LOCATION        = "installlocation";


        public PluginInstaller(InstallPathInfo installPathInfo)
        {
            m_installLogger = new InstallLogger(installPathInfo.InstallLoggingFile);
            m_installPathInfo = installPathInfo;
        }

        /// <summary>
        /// Returns the index document whether or not it was saved. A null reporter is replaced, so
        /// callers may pass none.
        /// </summary>
        public XmlDocument Run(IProgressReporter progressReporter)
        {
            if (progressReporter == null)
                progressReporter = new NullProgressReporter();
            
            var moduleIndexDocument = new XmlDocument();
            try
            {
                if (File.Exists(m_installPathInfo.InstallIndexFile))
                    moduleIndexDocument.Load(m_installPathInfo.InstallIndexFile);
                else
                    moduleIndexDocument.AppendChild(moduleIndexDocument.CreateElement(ELEMENT_MODULEINDEX));
            }
            catch (Exception ex)
            {
                // An unreadable or malformed index is logged and replaced by an empty moduleindex
                // root, so every package then counts as new and is reinstalled.
                m_installLogger.Log(new InstallErrorEvent(ex));
                moduleIndexDocument = new XmlDocument();
                moduleIndexDocument.AppendChild(moduleIndexDocument.CreateElement(ELEMENT_MODULEINDEX));
            }

            // Update bundles are handled first so that the module and fragment files they unpack
            // into the source folder are picked up in this same run.
            foreach (var calneraUpdateFile in InternalFindFiles(m_installPathInfo.UpdateDirectory, SEARCH_PATTERN_ARIVISUPDATE))
                ExtractCalneraUpdate(calneraUpdateFile, progressReporter);

            var modules = FindModules(m_installPathInfo.SourceDirectory);
            var fragments = FindFragments(m_installPathInfo.SourceDirectory);

            // InstallModules/InstallFragments must not short-circuit each other: the index
            // document must contain the result of both installers.
            var modulesInstalled = InstallModules(moduleIndexDocument, modules, progressReporter);
            var fragmentsInstalled = InstallFragments(moduleIndexDocument, fragments, progressReporter);
            // Nothing is written when no package was installed, and the index file is left
            // untouched.
            if (modulesInstalled || fragmentsInstalled)
            {
                try
                {
                    moduleIndexDocument.Save(m_installPathInfo.InstallIndexFile);
                }
                catch (Exception ex)
                {
                    // A failed save is only logged. The returned document still holds the new
                    // entries, but the next run loads the old file and so reinstalls those
                    // packages.
                    m_installLogger.Log(new InstallErrorEvent(ex));
                }
            }

            return moduleIndexDocument;
        }

        /// <summary>
        /// Returns true when at least one module descriptor was merged into the index.
        /// </summary>
        bool InstallModules(XmlDocument indexDocument, List<InstallFileInfo> modules, IProgressReporter progressReporter)
        {
            bool result = false;
            var idMap = this.GetIdMap(indexDocument, MODULE_ELEMENT);
            var timeMap = this.GetTimestamps(indexDocument, MODULE_ELEMENT);

            foreach (var file in modules)
            {
                DateTime installTime;
                // timeMap is keyed by install location, the package name without extension. For
                // example, an index time of 10:00 UTC and a file written at 09:30 UTC skips the
                // package, while a file written at 10:05 is reinstalled. A package missing from
                // the map is always installed.
                if (timeMap.TryGetValue(file.FileNameNoExt, out installTime))
                {
                    if (installTime >= file.LastWriteTimeUtc)
                        continue;
                }

                progressReporter.Task = "installing module: " + file.FileNameNoExt;
                var installEvent = new ModuleInstalledEvent(file.FileName);
                // install module
                var pluginKeyName = this.InstallModule(file, installEvent);
                var document = new XmlDocument();
                try
                {
                    document.Load(pluginKeyName);
                }
                catch (Exception)
                {
                    // When the descriptor cannot be loaded, the failure is logged and the index
                    // keeps its old entry, so the package is tried again on the next run.
                    installEvent.AddError("Unable to load file: " + pluginKeyName);
                    m_installLogger.Log(installEvent);
                    continue;
                }
                // The extracted descriptor is deleted once it is loaded, because its content now
                // lives in the index.
                DeleteFile(pluginKeyName);
                var id = document.DocumentElement.GetAttribute("id");
                XmlElement existingNode;
                // Entries are matched by their id attribute, so a package that reuses another
                // package's id replaces that entry.
                if (idMap.TryGetValue(id, out existingNode))
                {
                    result = true;
                    indexDocument.DocumentElement.RemoveChild(existingNode);
                }

                var newNode = indexDocument.ImportNode(document.DocumentElement, true) as XmlElement;
                newNode.SetAttribute(ATTR_INSTALL_LOCATION, file.FileNameNoExt); // store the module library-name
                // The package file's write time is stored in round-trip format, which
                // GetTimestamps parses back for the skip test above.
                newNode.SetAttribute(ATTR_INSTALL_TIME, file.LastWriteTimeUtc.ToString("o"));
                indexDocument.DocumentElement.AppendChild(newNode);
                result = true;
                // Updating idMap lets a later package in the same run that has the same id replace
                // the node just added.
                idMap[id] = newNode;
                m_installLogger.Log(installEvent);
            }
            return result;
        }

        /// <summary>
        /// Runs the same steps as InstallModules, but for fragment elements and with fragment.xml
        /// as the descriptor.
        /// </summary>
        bool InstallFragments(XmlDocument indexDocument, List<InstallFileInfo> fragments, IProgressReporter progressReporter)
        {
            bool result = false;
            var idMap = this.GetIdMap(indexDocument, FRAGMENT_ELEMENT);
            var timeMap = this.GetTimestamps(indexDocument, FRAGMENT_ELEMENT);

            foreach (var file in fragments)
            {
                DateTime installTime;
                if (timeMap.TryGetValue(file.FileNameNoExt, out installTime))
                {
                    if (installTime >= file.LastWriteTimeUtc)
                        continue;
                }

                progressReporter.Task = "installing fragment: " + file.FileNameNoExt;
                var installEvent = new FragmentInstalledEvent(file.FileName);
                // install fragment
                var configurationFile = this.InstallFragment(file, installEvent);
                var document = new XmlDocument();
                try
                {
                    document.Load(configurationFile);
                }
                catch (Exception)
                {
                    installEvent.AddError("Unable to load file: " + configurationFile);
                    m_installLogger.Log(installEvent);
                    continue;
                }
                DeleteFile(configurationFile);
                var id = document.DocumentElement.GetAttribute("id");
                XmlElement existingNode;
                if (idMap.TryGetValue(id, out existingNode))
                {
                    result = true;
                    indexDocument.DocumentElement.RemoveChild(existingNode);
                }
                var newNode = indexDocument.ImportNode(document.DocumentElement, true) as XmlElement;
                newNode.SetAttribute(ATTR_INSTALL_LOCATION, file.FileNameNoExt); // store the Fragment library-name
                newNode.SetAttribute(ATTR_INSTALL_TIME, file.LastWriteTimeUtc.ToString("o"));
                indexDocument.DocumentElement.AppendChild(newNode);
                result = true;
                idMap[id] = newNode;
                m_installLogger.Log(installEvent);
            }
            return result;
        }

        List<InstallFileInfo> FindFragments(string path)
        {
            return InternalFindFiles(path, SEARCH_PATTERN_FRAGMENT);
        }

        List<InstallFileInfo> FindModules(string path)
        {
            return InternalFindFiles(path, SEARCH_PATTERN_MODULE);
        }

        /// <summary>
        /// The descriptor path is built from InstallDir, which ExtractFile assigns before
        /// extracting.
        /// </summary>
        string InstallModule(InstallFileInfo fileInfo, ModuleInstalledEvent installEvent)
        {
            this.ExtractFile(fileInfo, installEvent);
            return fileInfo.InstallDir.FullName + Path.DirectorySeparatorChar + FILE_NAME_MODULE_XML;
        }

        string InstallFragment(InstallFileInfo fileInfo, FragmentInstalledEvent installEvent)
        {
            this.ExtractFile(fileInfo, installEvent);
            return fileInfo.InstallDir.FullName + Path.DirectorySeparatorChar + FILE_NAME_FRAGMENT_XML;
        }

        /// <summary>
        /// Moves a processed file into the backup folder. An earlier copy with the same name is
        /// deleted first because a move onto an existing file fails. Every error is ignored, and
        /// the file then stays where it was.
        /// </summary>
        void BackupFile(InstallFileInfo fileInfo)
        {
            var info = new FileInfo(fileInfo.FileName);
            var target = m_installPathInfo.BackupDirectory + Path.DirectorySeparatorChar + info.Name;
            try
            {
                Directory.CreateDirectory(m_installPathInfo.BackupDirectory);
                File.Delete(target);
                info.MoveTo(target);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Errors are swallowed, so a descriptor that cannot be deleted stays in the install
        /// folder.
        /// </summary>
        void DeleteFile(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A missing folder gives an empty list, and an exception while listing returns the files
        /// gathered up to that point.
        /// </summary>
        List<InstallFileInfo> InternalFindFiles(string searchPath, string searchPattern)
        {
            var result = new List<InstallFileInfo>();
            if (!Directory.Exists(searchPath))
                return result; // empty

            try
            {
                foreach (var file in Directory.GetFiles(searchPath, searchPattern))
                    result.Add(new InstallFileInfo(file));
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// A bundle that fails manifest validation is left in place, and only its error text is
        /// sent to the reporter.
        /// </summary>
        void ExtractCalneraUpdate(InstallFileInfo calneraUpdateFile, IProgressReporter progressReporter)
        {
            var manifest = new CalneraUpdateManifest(calneraUpdateFile.FileName);
            var validation = manifest.Validate();

            if (!validation.IsValid)
            {
                progressReporter.Task = validation.Error;
                return;
            }

            progressReporter.Task = "Extracting " + calneraUpdateFile.FileName;
            // This helper has no handlers attached, so an entry that fails is skipped without any
            // report and extraction goes on.
            var zipHelper = new ZipHelper();
            try
            {
                zipHelper.ExtractZip(
                    calneraUpdateFile.FileName,
                    m_installPathInfo.SourceDirectory,
                    delegate(string entry)
                    {
                        // Only entries ending in .module or .fragment, in any letter case, are
                        // unpacked into the source folder; everything else in the bundle is
                        // skipped.
                        return entry.EndsWith(SEARCH_PATTERN_MODULE.Remove(0, 1), StringComparison.OrdinalIgnoreCase) || entry.EndsWith(SEARCH_PATTERN_FRAGMENT.Remove(0, 1), StringComparison.OrdinalIgnoreCase);
                    });

                // Moving the bundle to backup after a successful extraction stops the next run
                // from unpacking it again. If an exception occurs, the bundle stays and is tried
                // again.
                BackupFile(calneraUpdateFile);
            }
            catch (Exception ex)
            {
                progressReporter.Task = string.Format("Could not extract {0}. Error: {1}", calneraUpdateFile.FileName, ex.Message);
            }
        }

        /// <summary>
        /// Errors are recorded on installEvent rather than thrown, including a failed zip header
        /// check.
        /// </summary>
        void ExtractFile(InstallFileInfo fileInfo, InstallEvent installEvent)
        {
            // create installation directory
            try
            {
                // Each package gets a folder named after its file under the root install folder,
                // and an existing folder is reused.
                fileInfo.InstallDir = new DirectoryInfo(m_installPathInfo.RootInstallDirectory + Path.DirectorySeparatorChar + fileInfo.FileNameNoExt);
                fileInfo.InstallDir.Create();
            }
            catch (Exception ex)
            {
                installEvent.AddError("unable to create directory", ex);
                return;
            }

            // just to check if the package has at least a valid zip header
            try
            {
                // Opening the archive once catches a corrupt or non-zip file before any entry is
                // written.
                using (var stream = new FileStream(fileInfo.FileName, FileMode.Open))
                using (new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Read)) { }
            }
            catch (Exception ex)
            {
                installEvent.AddError(ERROR_INSTALL_FILE + fileInfo.FileName, ex);
                return;
            }

            // extract
            var zipHelper = new ZipHelper();
            // The handlers stay attached for the later external-dll extraction, so its entries are
            // reported on the same event.
            zipHelper.FileCompleted += installEvent.OnCompletedFile;
            zipHelper.FileFailure += installEvent.OnFileFailure;

            try
            {
                // Per-entry failures are handled inside ExtractZip through FileFailure. This catch
                // only sees failures such as being unable to open the archive.
                zipHelper.ExtractZip(fileInfo.FileName, fileInfo.InstallDir.FullName);
            }
            catch (Exception)
            {
                installEvent.AddError(ERROR_INSTALL_FILE + fileInfo.FileName);
                return;
            }

            // extract external libraries (extend path)
            var extDllFile = fileInfo.FileNameNoExt + FILE_EXTENSION_EXTDLL;
            // A nested archive named after the package with the .extdll extension is unpacked into
            // the external dll folder, which is the application start folder by default, and is
            // then deleted.
            var externalDllPath = fileInfo.InstallDir.FullName + Path.DirectorySeparatorChar + extDllFile;
            FileInfo info = new FileInfo(externalDllPath);
            try
            {
                if (info.Exists)
                {
                    zipHelper.ExtractZip(externalDllPath, m_installPathInfo.ExternalDllDirectory);
                    info.Delete(); // remove archive-file
                }
            }
            catch (Exception)
            {
                installEvent.AddError(ERROR_INSTALL_EXTDLL + fileInfo.FileName);
                // continue even in case of an error -> module will try to load it
            }

            // add app.config settings to vision4d.app.config file of installation directory
            try
            {
                // Runs after extraction so that an app config shipped inside the package is
                // present to merge. A merge failure is recorded and the install still completes.
                string appConfigPath = Path.Combine(fileInfo.InstallDir.FullName, FILE_NAME_APP_CONFIG);
                if (File.Exists(appConfigPath))
                    AppConfigUtil.MergeConfig(appConfigPath);
            }
            catch (Exception)
            {
                installEvent.AddError(ERROR_INSTALL_APPCONFIG + fileInfo.FileName);
            }
        }


        /// <summary>
        /// Maps the id attribute to its element for every element with this tag anywhere under the
        /// root. When ids repeat, the last element wins.
        /// </summary>
        Dictionary<string, XmlElement> GetIdMap(XmlDocument indexDocument, string tagName)
        {
            var result = new Dictionary<string, XmlElement>();
            
            var elements = indexDocument.DocumentElement.GetElementsByTagName(tagName);
            foreach (XmlElement element in elements)
                result[element.GetAttribute("id")] = element;

            return result;
        }

        /// <summary>
        /// Elements whose install time is missing or unparsable are left out, so their packages
        /// count as never installed. RoundtripKind keeps a UTC time as UTC, so it compares
        /// correctly with LastWriteTimeUtc.
        /// </summary>
        Dictionary<string, DateTime> GetTimestamps(XmlDocument indexDocument, string tagName)
        {
            var result = new Dictionary<string, DateTime>();

            var elements = indexDocument.DocumentElement.GetElementsByTagName(tagName);
            foreach (XmlElement element in elements)
            {
                DateTime dateTime;
                if (DateTime.TryParseExact(element.GetAttribute(ATTR_INSTALL_TIME), "o", null, System.Globalization.DateTimeStyles.RoundtripKind, out dateTime))
                    result[element.GetAttribute(ATTR_INSTALL_LOCATION)] = dateTime;
            }

            return result;
        }

        #region IDispose

        /// <summary>
        /// Closing is repeat-safe because the logger clears its writer.
        /// </summary>
        public void Dispose()
        {
            m_installLogger.Close();
        }
        #endregion
    }

    /// <summary>
    /// Discards task text and always reads back empty, standing in when Run receives no reporter.
    /// </summary>
    internal class NullProgressReporter : IProgressReporter
    {
        public string Task { get { return string.Empty; } set { } }
    }
}
