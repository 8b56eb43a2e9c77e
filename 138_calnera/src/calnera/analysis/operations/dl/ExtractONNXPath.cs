/*
 * Opens a model file as a zip archive and copies each entry whose name ends in ".model" to a fresh
 * temporary file, returning that file's path.
 */
using System.IO.Compression;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.operations.dl;

using System;
using System.IO;

internal class ExtractONNXPath
{
    public static string Run(string modelPath)
    {
        string tempFilePath = null;
        try
        {
            using var stream = File.OpenRead(modelPath);
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read);

            foreach (var entry in archive.Entries)
            {
                // With several matching entries, each one is extracted, and only the last path is
                // returned.
                if (entry.FullName.EndsWith(".model"))
                {
                    tempFilePath = Path.ChangeExtension(Path.GetTempFileName(), ".model");
                    entry.ExtractToFile(tempFilePath, true);
                }
            }
        }
        catch (Exception ex)
        {
            AnalysisCore.LoggerFactory.CreateLogger<IDLONNXOperation>().LogError(AnalysisEventIds.OperationsDL_ExtractModelFailed, ex, "Extracting model from archive failed.");
        }

        // Null when no entry matches or the archive cannot be opened.
        return tempFilePath;
    }
}
