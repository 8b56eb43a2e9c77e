/*
 * Packs a pipeline XML, together with the files its operation settings point to, into a zip
 * archive with the .zpipeline extension, and unpacks such archives to disk. Save copies each
 * referenced file or folder into an "operation-N\" entry, rewrites that operation's JSON settings
 * property to a "zpipeline:" path inside the archive, writes pipeline.spec listing these rewrites,
 * and then stores the edited XML as pipeline.xml. Extraction reverses this: entries are written
 * under a target folder, pipeline.xml is renamed to "<name>.pipeline", and each spec path is
 * turned back into an absolute path in that folder. Server extraction uses a per-guid cache
 * subfolder and stamps the guid and source path onto the XML root.
 */
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Xml;

namespace calnera.analysis.core
{
    public class PipelineZip
    {
        private const string SpecFileName = "pipeline.spec";
        private const string PipelineXML = "pipeline.xml";

        private const string TokenForRelativePath = "zpipeline:";

        private const string ZPipelineExt = ".zpipeline";
        private const string PipelineExt = ".pipeline";

        private const string OriginalGuid = "originalGuid";
        private const string OriginalPath = "originalPath";

        private const string CacheDirectory = "AnalysisCore.zpipeline_cache";

        /// <summary>
        /// pipelineContent must be XML whose root element is "pipeline" with version, created and
        /// modified attributes, because CreateSpec reads all three; the settings are edited in this
        /// in-memory XML before it is written.
        /// </summary>
        public void Save(string filename, string pipelineContent, string pipelineDescription, OperationExportInfo[] operationsExportInfos, CancellationToken token)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, loading the XML does not fetch external DTDs or entities.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(pipelineContent);

            try
            {
                // OpenOrCreate with Update mode edits an existing archive at this path in place;
                // entries with the same names are deleted and recreated, and the stream is opened
                // exclusively.
                FileMode fileMode = FileMode.OpenOrCreate;
                FileAccess access = FileAccess.ReadWrite;
                FileShare share = FileShare.None;

                using (FileStream fileStream = new FileStream(filename, fileMode, access, share))
                {
                    // Cancellation closes the stream, so the pending archive writes throw and the
                    // catch block below sees IsCancellationRequested.
                    token.Register(fileStream.Close);

                    using (ZipArchive archive = new ZipArchive(fileStream, ZipArchiveMode.Update))
                    {
                        foreach (OperationExportInfo exportinfo in operationsExportInfos)
                        {
                            // Operation entries must be created before the spec, because
                            // CreateOpEntry sets each info's RelativePath that CreateSpec copies
                            // into pipeline.spec.
                            CreateOpEntry(archive, filename, exportinfo, xmlDocument);
                        }

                        // The pipeline name is the archive file name without extension, e.g.
                        // "C:\p\cells.zpipeline" gives "cells".
                        string fn = Path.GetFileNameWithoutExtension(filename);
                        CreateSpec(archive, fn, xmlDocument, pipelineDescription, operationsExportInfos);

                        // Removing the old entry first keeps Update mode from leaving two
                        // pipeline.xml entries in the archive.
                        if (archive.GetEntry(PipelineXML) != null)
                        {
                            archive.GetEntry(PipelineXML)!.Delete();
                        }

                        using (StreamWriter writer = new StreamWriter(archive.CreateEntry(PipelineXML).Open()))
                        {
                            writer.Write(xmlDocument.InnerXml);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On cancellation the partly written archive is deleted and the error is rethrown
                // as OperationCanceledException with the original as inner exception; other errors
                // propagate unchanged and leave the file in place.
                if (token.IsCancellationRequested)
                {
                    File.Delete(filename);
                    throw new OperationCanceledException("Export has been canceled", ex, token);
                }
                else
                {
                    throw;
                }
            }
        }

        private void CreateSpec(ZipArchive archive, string filename, XmlDocument xmlDocument, string pipelineDescription, OperationExportInfo[] opsInfo)
        {
            List<PipelineZipSpecEntry> entries = new List<PipelineZipSpecEntry>();

            foreach (OperationExportInfo exportInfo in opsInfo)
            {
                // Uses the same FileName filter as CreateOpEntry, so only operations whose files
                // were copied into the archive are listed.
                if (!string.IsNullOrEmpty(exportInfo.FileName))
                {
                    entries.Add(new PipelineZipSpecEntry
                    {
                        id = exportInfo.OperationId,
                        property = exportInfo.PropertyName,
                        path = exportInfo.RelativePath
                    });
                }
            }

            // The three attributes are dereferenced directly, so a root without version, created
            // or modified throws NullReferenceException.
            XmlNode node = xmlDocument.SelectSingleNode("pipeline")!;

            PipelineZipSpec spec = new PipelineZipSpec
            {
                application = PipelineXml.GetProductName(),
                version = node.Attributes!["version"]!.Value,
                created = node.Attributes["created"]!.Value,
                modified = node.Attributes["modified"]!.Value,
                name = filename,
                description = pipelineDescription,
                operations = entries.ToArray()
            };

            if (archive.GetEntry(SpecFileName) != null)
            {
                archive.GetEntry(SpecFileName)!.Delete();
            }

            using (var writer = new StreamWriter(archive.CreateEntry(SpecFileName).Open()))
            {
                writer.WriteLine(JsonConvert.SerializeObject(spec, Newtonsoft.Json.Formatting.Indented));
            }
        }

        /// <summary>
        /// Each operation gets a directory entry named after its index, e.g. OperationIndex 2 gives
        /// "operation-2\".
        /// </summary>
        private void CreateOpEntry(ZipArchive archive, string zipFile, OperationExportInfo operationExportInfo, XmlDocument xmlDocument)
        {
            int opIndex = operationExportInfo.OperationIndex;

            if (string.IsNullOrEmpty(operationExportInfo.FileName))
            {
                return;
            }

            string file = Path.Combine(operationExportInfo.Folder, operationExportInfo.FileName);
            bool withFolder = operationExportInfo.HasEntireFolder;

            ZipArchiveEntry folderOrFile = archive.CreateEntry($"operation-{opIndex}\\");

            // With HasEntireFolder the whole directory that holds the file is copied recursively;
            // otherwise only the file itself.
            if (withFolder)
            {
                string folder = Path.GetDirectoryName(file)!;

                CopyFolderContent(archive, folder, zipFile, folderOrFile);
            }
            else
            {
                // Concatenating a ZipArchiveEntry uses its FullName, so this yields e.g.
                // "operation-2\model.dat".
                string name = folderOrFile + Path.GetFileName(file);

                if (archive.GetEntry(name) != null)
                {
                    archive.GetEntry(name)!.Delete();
                }

                archive.CreateEntryFromFile(file, name);
            }

            // The stored path is the token plus the entry path, e.g.
            // "zpipeline:operation-2\model.dat"; in the folder case it still names the file at the
            // top of the copied folder.
            string replacedPath = TokenForRelativePath + folderOrFile.FullName + Path.GetFileName(file);
            ReplaceAbsolutePath(xmlDocument, operationExportInfo, replacedPath);
        }

        private void ReplaceAbsolutePath(XmlDocument xmlDocument, OperationExportInfo operationExportInfo, string relativePath)
        {
            // Selects the settings element of the operation whose id attribute matches; when there
            // is none, nothing changes and RelativePath keeps its previous value.
            XmlNode settingsNode = xmlDocument.SelectSingleNode("pipeline/operations/operation[@id=\"" + operationExportInfo.OperationId + "\"]/settings")!;

            if (settingsNode != null)
            {
                try
                {
                    JObject configurationFile = JObject.Parse(settingsNode.InnerText);
                    // Only the single property named by PropertyName is overwritten; the other
                    // settings keys stay as they were.
                    configurationFile[operationExportInfo.PropertyName] = relativePath;
                    settingsNode.InnerText = configurationFile.ToString();

                    operationExportInfo.RelativePath = relativePath;
                }
                catch
                {
                    // Settings that are not valid JSON are replaced by an object holding only the
                    // archive path, and RelativePath is set as well.
                    JObject configurationFile = new JObject();
                    configurationFile[operationExportInfo.PropertyName] = relativePath;
                    settingsNode.InnerText = configurationFile.ToString();

                    operationExportInfo.RelativePath = relativePath;
                }
            }
        }

        /// <summary>
        /// Adds this directory's files under the given entry, then creates a "name\" entry for each
        /// subdirectory and recurses into it.
        /// </summary>
        private void CopyFolderContent(ZipArchive archive, string directory, string zipFile, ZipArchiveEntry folderOrFile)
        {
            string[] files = Directory.GetFiles(directory);
            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                // The archive being written is skipped when it lies inside the copied folder, so
                // it is not added into itself; the match is an exact string comparison of paths.
                if (file == zipFile)
                {
                    continue;
                }

                string name = folderOrFile + fileName;

                if (archive.GetEntry(name) != null)
                {
                    archive.GetEntry(name)!.Delete();
                }

                archive.CreateEntryFromFile(file, name);
            }

            string[] directories = Directory.GetDirectories(directory);
            foreach (string dir in directories)
            {
                ZipArchiveEntry entry = archive.CreateEntry(folderOrFile + Path.GetFileName(dir) + "\\");
                CopyFolderContent(archive, dir, zipFile, entry);
            }
        }

        /// <summary>
        /// Any exception from opening or reading the archive is passed to the optional error
        /// handler and turned into false.
        /// </summary>
        public static bool IsValid(string pipelineFile, IErrorHandler? errorHandler)
        {
            try
            {
                return IsValidCore(pipelineFile);
            }
            catch (Exception ex)
            {
                errorHandler?.HandleError(new ErrorDescription("There was an error loading the pipeline.\r\nDetails: " + ex.Message));
            }
            return false;
        }

        public static bool IsValidCore(string pipelineFile)
        {
            string pipelineExt = System.IO.Path.GetExtension(pipelineFile);

            // The extension check is an exact, case-sensitive match, so "a.ZPIPELINE" returns
            // false without the file being opened.
            if (pipelineExt == ZPipelineExt)
            {
                using ZipArchive archive = ZipFile.OpenRead(pipelineFile);

                foreach (ZipArchiveEntry zippedEntry in archive.Entries)
                {
                    // Any entry whose name ends with "pipeline.spec" makes the archive valid, at
                    // whatever depth it sits.
                    if (zippedEntry.FullName.EndsWith(SpecFileName))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool Extract(string pipelineFile, string targetFolder, out string xmlFile, bool overwrite = true)
        {
            string pipelineName = System.IO.Path.GetFileNameWithoutExtension(pipelineFile);
            // The XML lands next to the extracted entries, e.g. "cells.zpipeline" with target
            // "C:\t" gives "C:\t\cells.pipeline".
            xmlFile = System.IO.Path.Combine(targetFolder, pipelineName + PipelineExt);

            return UnzipPipeline(pipelineFile, targetFolder, xmlFile, overwrite);
        }

        public static void TryExtractFromServer(string zpipelineFile, string guid, out string extractedXmlFile, bool overwrite = true, string? targetFolder = null)
        {
            if (!IsValidCore(zpipelineFile))
            {
                // A file that is not a valid zpipeline is handed back unchanged as the XML path,
                // so plain pipeline files pass straight through.
                extractedXmlFile = zpipelineFile;
                return;
            }

            if (string.IsNullOrEmpty(guid))
            {
                throw new Exception("Guid string cannot be null or empty.");
            }

            // The cache root is read from the application setting named by CacheDirectory, and it
            // must name an existing directory.
            targetFolder = ConfigurationManager.AppSettings.Get(CacheDirectory);
            if (string.IsNullOrEmpty(targetFolder) || !Directory.Exists(targetFolder))
            {
                throw new Exception("The cache folder to extract the zpipeline cannot be null or empty and must be valid.");
            }

            // Encode the zpipeline in a subfolder of the cache folder with the guid as name
            // example: C:\ProgramData\calnera Pro.1\AnalysisService.zpipeline_cache\722800f6-522b-4158-87ec-fcfd28f4baff
            targetFolder = Path.Combine(targetFolder!, guid);

            extractedXmlFile = Path.Combine(targetFolder!, guid + PipelineExt);
            // A pipeline already extracted for this guid is reused as it is, without reading the
            // archive again or applying overwrite.
            if (File.Exists(extractedXmlFile))
            {
                // already extracted
                return;
            }

            _ = UnzipPipeline(zpipelineFile, targetFolder, extractedXmlFile, overwrite, guid);
        }

        private static bool UnzipPipeline(string pipelineFile, string folder, string xmlFile, bool overwrite = true, string? guid = null)
        {
            // The name comes from xmlFile, so the renamed pipeline.xml is written exactly to
            // xmlFile, which is loaded next.
            string pipelineName = System.IO.Path.GetFileNameWithoutExtension(xmlFile);
            Extract2Directory(pipelineFile, folder, pipelineName, overwrite);

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(xmlFile);

            if (!string.IsNullOrEmpty(guid))
            {
                // add attributes for jobs that have been loaded from the server
                AddServerInfo(xmlDocument, guid, pipelineFile);
            }

            // Paths are restored after the server attributes are added, and the XML is then saved
            // over the extracted file.
            ReplaceRelativePath(xmlDocument, folder);
            xmlDocument.Save(xmlFile);

            return true;
        }

        /// <summary>
        /// Both values are null when the root lacks the attributes, as for pipelines not loaded
        /// through TryExtractFromServer.
        /// </summary>
        public static void GetServerInfo(string xmlFile, out string? guid, out string? originalPath)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(xmlFile);

            XmlElement rootNode = xmlDocument.DocumentElement!;

            guid = rootNode.Attributes[OriginalGuid]?.Value;
            originalPath = rootNode.Attributes[OriginalPath]?.Value;
        }

        public static void AddServerInfo(XmlDocument doc, string guid, string pipelineFile)
        {
            XmlElement rootNode = doc.DocumentElement!;

            rootNode.SetAttribute(OriginalGuid, guid);
            rootNode.SetAttribute(OriginalPath, pipelineFile);
        }

        private static void ReplaceRelativePath(XmlDocument doc, string folder)
        {
            // pipeline.spec is read from the root of the target folder, where an archive-root
            // entry is extracted.
            string specJson = File.ReadAllText(Path.Combine(folder, SpecFileName));

            PipelineZipSpec spec = JsonConvert.DeserializeObject<PipelineZipSpec>(specJson)!;

            foreach (PipelineZipSpecEntry entry in spec.operations)
            {
                // Strips the 10-character "zpipeline:" token and roots the rest in the folder,
                // e.g. "zpipeline:operation-2\model.dat" becomes "<folder>\operation-2\model.dat".
                string newPath = Path.Combine(folder, entry.path.Remove(0, TokenForRelativePath.Length));

                //restore non-relative path in xml file
                XmlNode settingsNode = doc.SelectSingleNode("pipeline/operations/operation[@id=\"" + entry.id + "\"]/settings")!;

                if (settingsNode != null)
                {
                    // Unlike Save, settings that are not valid JSON are not caught here, so the
                    // exception propagates.
                    JObject configurationFile = JObject.Parse(settingsNode.InnerText);
                    configurationFile[entry.property] = newPath;
                    settingsNode.InnerText = configurationFile.ToString();
                }
            }
        }

        private static void Extract2Directory(string zipFile, string folder, string pipelineName, bool overwrite)
        {
            using ZipArchive archive = ZipFile.OpenRead(zipFile);

            // The normalised root ends with a separator so that the prefix test below matches only
            // paths inside the folder.
            string rootPath = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;

            foreach (ZipArchiveEntry zippedEntry in archive.Entries)
            {
                // Every occurrence of "pipeline.xml" in the entry name is replaced, e.g.
                // "pipeline.xml" becomes "cells.pipeline".
                string modifiedName = zippedEntry.FullName.EndsWith(PipelineXML) ? zippedEntry.FullName.Replace(PipelineXML, pipelineName + PipelineExt) : zippedEntry.FullName;
                string filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, modifiedName));
                // Entries that resolve outside the target folder, such as names with "..\", are
                // skipped.
                if (!filePath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Directory entries have an empty Name and are not written; their folders appear
                // as parents of extracted files.
                if (!string.IsNullOrEmpty(zippedEntry.Name))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath)!);
                    zippedEntry.ExtractToFile(filePath, overwrite);
                }
            }
        }
    }
}
