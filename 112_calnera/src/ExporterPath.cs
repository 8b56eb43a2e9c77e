using System;
using System.IO;

/// <summary>
/// The target the exporter dialogs propose: the folder of the last export (else the user's
/// documents) with the proposed file name.
/// </summary>
public static class ExporterPath
{
    private static string s_lastFolder;

    public static string Get(string proposedFileName)
    {
        string folder = s_lastFolder;
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        return Path.Combine(folder, Path.GetFileName(proposedFileName ?? string.Empty));
    }

    /// <summary>Remembers the folder of the chosen target for the next export.</summary>
    public static void Set(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
            return;
        try
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(folder))
                s_lastFolder = folder;
        }
        catch (ArgumentException)
        {
            // a malformed path is not remembered
        }
        catch (NotSupportedException)
        {
        }
    }
}
