using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using calnera.browser.preferences;

namespace calnera.browser.runtime
{
    /// <summary>Ids of the folders the program remembers.</summary>
    public static class KnownPaths
    {
        public const string Configuration = "calnera.browser.configuration";
        public const string Results = "calnera.browser.results";
        public const string ImportSourcePath = "calnera.browser.importsource";
        public const string ImportTargetPath = "calnera.browser.importtarget";
    }

    /// <summary>
    /// The program's folders (program, user data, working folder) and the folders last used for
    /// each purpose, kept in the preferences.
    /// </summary>
    public interface ILocationService
    {
        string StartupPath { get; }
        string DataPath { get; }
        string WorkingPath { get; }

        string ResolveDataPath(string path);
        string ResolveWorkingPath(string path);
        string ResolveUniqueWorkingPath(string path);

        /// <summary>The path, or the first "name (n).ext" beside it that does not exist yet.</summary>
        string CreateUniqueFilename(string path);

        void SetKnownPath(string id, string path);

        /// <summary>The folder last used for the id; null if none.</summary>
        string GetLastKnownPath(string id);

        /// <summary>The folders used for the id, the last used first.</summary>
        string[] GetAllKnownPath(string id);

        bool UseDocumentPath(string id);
        void SetUseDocumentPath(string id, bool useDocumentPath);

        /// <summary>
        /// The document's folder where the id is set to use it (or nothing else is known), else
        /// the folder last used for the id.
        /// </summary>
        string GetLastKnownDocumentPath(Document document, string id);

        /// <summary>
        /// A file that does not exist yet, named after the document with the postfix and
        /// extension, in the folder <see cref="GetLastKnownDocumentPath"/> gives (else the working
        /// folder).
        /// </summary>
        string ResolveDocumentRelatedFilePath(Document document, string id, string extension, string postfix);
    }

    public class UserLocationService : ILocationService
    {
        private const string PreferencesId = "calnera.browser.locations";
        private const int MaxKnownPaths = 10;

        private readonly IPreferencesService m_preferences;

        public UserLocationService(IPreferencesService preferences, string startupPath, string dataPath, string workingPath)
        {
            m_preferences = preferences;
            StartupPath = startupPath;
            DataPath = dataPath;
            WorkingPath = workingPath;
        }

        public string StartupPath { get; }
        public string DataPath { get; }
        public string WorkingPath { get; }

        public string ResolveDataPath(string path) => Path.Combine(DataPath, path);

        public string ResolveWorkingPath(string path) => Path.Combine(WorkingPath, path);

        public string ResolveUniqueWorkingPath(string path) => CreateUniqueFilename(ResolveWorkingPath(path));

        public string CreateUniqueFilename(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
                return path;
            string directory = Path.GetDirectoryName(path) ?? string.Empty;
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            for (int i = 1; ; i++)
            {
                string candidate = Path.Combine(directory, name + " (" + i + ")" + extension);
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                    return candidate;
            }
        }

        private IPreferencesNode Node(string id) => m_preferences.getPreferences(PreferencesId).getPreferencesNode(id);

        public void SetKnownPath(string id, string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            List<string> paths = GetAllKnownPath(id).Where(p => !string.Equals(p, path, StringComparison.OrdinalIgnoreCase)).ToList();
            paths.Insert(0, path);
            Node(id).setStringArray("paths", paths.Take(MaxKnownPaths).ToArray());
        }

        public string GetLastKnownPath(string id) => GetAllKnownPath(id).FirstOrDefault();

        public string[] GetAllKnownPath(string id) => Node(id).getStringArray("paths", new string[0]);

        public bool UseDocumentPath(string id) => Node(id).getBoolean("useDocumentPath", false);

        public void SetUseDocumentPath(string id, bool useDocumentPath) => Node(id).setBoolean("useDocumentPath", useDocumentPath);

        public string GetLastKnownDocumentPath(Document document, string id)
        {
            string documentFolder = string.IsNullOrEmpty(document?.FilePath) ? null : Path.GetDirectoryName(document.FilePath);
            string known = GetLastKnownPath(id);
            if (documentFolder != null && (UseDocumentPath(id) || known == null))
                return documentFolder;
            return known;
        }

        public string ResolveDocumentRelatedFilePath(Document document, string id, string extension, string postfix)
        {
            string folder = GetLastKnownDocumentPath(document, id) ?? WorkingPath;
            string name = string.IsNullOrEmpty(document?.FilePath) ? "Untitled" : Path.GetFileNameWithoutExtension(document.FilePath);
            if (!string.IsNullOrEmpty(extension) && !extension.StartsWith("."))
                extension = "." + extension;
            return CreateUniqueFilename(Path.Combine(folder, name + postfix + extension));
        }
    }
}
