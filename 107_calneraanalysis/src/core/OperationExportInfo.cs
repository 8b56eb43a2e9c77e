/*
 * Scans a pipeline XML for operations whose settings point to an external script or model file, so
 * those files can be located. GetInfo walks each pipeline/operations/operation element in document
 * order with a 1-based index. GetOperationExportInfo matches each element's type-id against a
 * fixed table, parses the settings element's text as JSON, and splits the path stored under the
 * table's property name into file name and folder. Operations not in the table are skipped but
 * still advance the index.
 */
namespace calnera.analysis.core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;

    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Pairs an operation type id with the JSON settings key that holds its file path, and says
    /// whether the file's whole folder is needed.
    /// </summary>
    public class OperationPropertyInfo
    {
        public string Id { get; set; }
        public string PropertyName { get; set; }
        public bool IsEntireFolderNeeded { get; set; }

        public OperationPropertyInfo(string id, string propertyName, bool enableEntireFolder)
        {
            Id = id;
            PropertyName = propertyName;
            IsEntireFolderNeeded = enableEntireFolder;
        }
    }

    public class OperationExportInfo
    {
        public string OperationId { get; set; }
        public int OperationIndex { get; set; }
        public string OperationName { get; set; }
        public string PropertyName { get; set; }
        public string FileName { get; set; }
        public string Folder { get; set; }
        /// <summary>
        /// HasEntireFolder and RelativePath are not filled by GetOperationExportInfo.
        /// </summary>
        public bool HasEntireFolder { get; set; }

        public bool IsEntireFolderNeeded { get; set; }

        public String RelativePath { get; set; }

        /// <summary>
        /// Ids must stay distinct: SingleOrDefault below throws if two entries match one type-id.
        /// </summary>
        private static OperationPropertyInfo[] SpacialOperationInfoList = new OperationPropertyInfo[]
        {
            new OperationPropertyInfo("calnera.analysis.voxel.PythonVoxelScriptingOperation", "ScripFilePath", true),
            new OperationPropertyInfo("calnera.analysis.segmentation.PythonSegmentationScriptingOperation", "ScripFilePath", true),
            new OperationPropertyInfo("calnera.analysis.volume.PythonSegmentModificationScriptingOperation", "ScripFilePath", true),
            new OperationPropertyInfo("calnera.analysis.voxel.DLReconstructionOnnxVoxelOperation", "ModelFilePath", false),
            new OperationPropertyInfo("calnera.analysis.segmentation.DLSegmentationOperation", "ModelFilePath", false),
            new OperationPropertyInfo("calnera.analysis.segmentation.CellposeSegmentationOperation", "ModelFilePath", false),
            new OperationPropertyInfo("calnera.analysis.segmentation.Scikit", "ModelFilePath", false),
            new OperationPropertyInfo("calnera.analysis.filter.Scikit", "ModelFilePath", false)
        };

        internal static OperationExportInfo GetOperationExportInfo(XmlElement node, int index)
        {
            // Unlisted operation types fall through and return null, which GetInfo drops.
            OperationPropertyInfo? propOpInfo = SpacialOperationInfoList.SingleOrDefault(el => el.Id == node.GetAttribute("type-id"));

            if (propOpInfo != null)
            {
                XmlNode settings = node.SelectSingleNode("settings")!;
                if (settings != null)
                {
                    try
                    {
                        // The settings text must be a JSON object; if the key is missing, both
                        // FileName and Folder end up null.
                        JObject json = JObject.Parse(settings.InnerText);

                        // For a stored path "C:\scripts\seg.py", FileName is "seg.py" and Folder
                        // is "C:\scripts".
                        String fileName = Path.GetFileName((string)json[propOpInfo.PropertyName]);

                        OperationExportInfo info = new OperationExportInfo()
                        {
                            OperationIndex = index,
                            OperationName = node.GetAttribute("name"),
                            FileName = fileName,

                            Folder = Path.GetDirectoryName((string)json[propOpInfo.PropertyName]),
                            PropertyName = propOpInfo.PropertyName,
                            OperationId = node.GetAttribute("id"),
                            IsEntireFolderNeeded = propOpInfo.IsEntireFolderNeeded,
                        };

                        return info;
                    }
                    catch (Exception e)
                    {
                        // Any parse or cast failure resurfaces as a plain Exception carrying only
                        // the original message.
                        throw new Exception(e.Message);
                    }
                }
            }

            return null;
        }

        public static OperationExportInfo[] GetInfo(string pipeline)
        {
            int operationId = 1;
            XmlDocument xmlDoc = new XmlDocument();
            // Without a resolver, no external entities or DTDs are fetched while the XML loads.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(pipeline);
            var list = new List<OperationExportInfo>();
            // The index counts every operation element from 1, so matches in the second and fourth
            // operations get OperationIndex 2 and 4.
            foreach (XmlElement node in xmlDoc.SelectNodes("pipeline/operations/operation"))
            {
                var info = GetOperationExportInfo(node, operationId);
                if (info != null)
                {
                    list.Add(info);
                }
                operationId++;
            }
            return list.ToArray();

        }
    }
}
