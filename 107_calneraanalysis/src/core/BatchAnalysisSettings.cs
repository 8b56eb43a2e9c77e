/*
 * Holds the settings for a batch analysis: the items, the pipeline source and user-editable
 * operation parameters whose values are templates with $(Name) placeholders. GetParameter uses
 * reflection to collect each operation property marked with BatchAnalysisAttribute, keeping its
 * current value as the template. For each item, ApplyParameter expands every template against that
 * item's file, folder, image set, region, the analysis folder and the custom Properties. It then
 * writes the resulting string to the named property of the matching operation. Its signature
 * matches BatchAnalysisItem.ApplyParametersToPipeline, so it can serve as that callback.
 */
namespace calnera.analysis.core
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Reflection;

    using calnera.analysis.design;
    using calnera.analysis.impl;
    using calnera.analysis.preferences;
    using calnera.ImageAbstraction;

    /// <summary>
    /// Region of one item; the plane and frame ranges go into SelectionBounds together with Bounds,
    /// which is rebuilt from X, Y, Width and Height on every read.
    /// </summary>
    public class BatchAnalysisRoi
    {
        public long Id;
        public int FirstPlane;
        public int LastPlane;
        public int FirstFrame;
        public int LastFrame;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public string Name = String.Empty;

        public Rectangle Bounds
        {
            get
            {
                return new Rectangle(X, Y, Width, Height);
            }
        }
    };

    /// <summary>
    /// Names used inside $(...) in templates; Scope contains a space, so its placeholder is written
    /// $(Image Set).
    /// </summary>
    public class KnownParameterPlaceholder
    {
        public static String AnalysisFolder = "AnalysisFolder";
        public static String Document = "Document";
        public static String Folder = "Folder";
        public static String Scope = "Image Set";
        public static String Region = "Region";

        /// <summary>
        /// Filled once from the field values when the type is initialized.
        /// </summary>
        public static String[] All = {AnalysisFolder, Document, Folder, Scope, Region};
    }

    public class BatchAnalysisParameter
    {
        public required String OperationId { get; init; }

        public required String OperationTypeId { get; init; }

        public required String OperationName { get; init; }

        public required String ParameterName { get; init; }

        /// <summary>
        /// Settable because it starts as the property name and is replaced by the DisplayName
        /// attribute when one is present.
        /// </summary>
        public required String ParameterDisplayName { get; set; }

        /// <summary>
        /// The ToString text of the property's value at collection time, or null when that value
        /// was null.
        /// </summary>
        public String? TemplateValue { get; set; }

        public String? Value { get; set; }

        public required OperationCategory Category { get; init; }

        public static List<BatchAnalysisParameter> GetParameter(Pipeline pipeline)
        {
            List<BatchAnalysisParameter> batchAnalysisParameter = new List<BatchAnalysisParameter>();

            foreach (var item in pipeline.Items)
            {
                Operation op = item.Operation;
                OperationCategory category = op.Descriptor.Category;
                // Operations that are not VoxelResultOperation are treated as creating a new image
                // set, so their OutputImageSetName, if marked, is listed.
                VoxelResultMode resultMode = op is VoxelResultOperation resultOp ? resultOp.Mode : VoxelResultMode.NewImageSet;
                // True when a voxel operation writes to a new document or a result operation's
                // mode is NewDocument; only then is OutputFilePath offered for voxel operations.
                bool createNewDocument = (op is IVoxelOperation voxelOp && voxelOp.OutputMode == VoxelOperationOutputMode.NewDocument) || resultMode == VoxelResultMode.NewDocument;
                bool createNewImageSet = resultMode == VoxelResultMode.NewImageSet;
                bool isVoxelOperation = (op is IVoxelOperation || op is VoxelResultOperation);

                // Looks at public properties, and the attribute check also accepts
                // BatchAnalysisAttribute inherited from base declarations.
                foreach (var op_prop in op.GetType().GetProperties())
                {
                    if (Attribute.IsDefined(op_prop, typeof(BatchAnalysisAttribute), true))
                    {     
                        // Unless a new document will be created,
                        // we ignore the OutputFilePath property,
                        // since it is not user changable, but
                        // set by the analysis pipeline.
                        if (isVoxelOperation && op_prop.Name == "OutputFilePath" && !createNewDocument) continue;

                        // Unless a new image set will be created,
                        // we ignore the OutputImageSetName property,
                        // since it is not user changable, but
                        // set by the analysis pipeline.
                        if (op_prop.Name == "OutputImageSetName" && !createNewImageSet) continue;

                        BatchAnalysisParameter tmpParam = new BatchAnalysisParameter()
                        {
                            OperationId = item.Identifier,
                            OperationTypeId = item.OperationDescriptor.Identifier,
                            OperationName = item.Name,
                            ParameterName = op_prop.Name,
                            ParameterDisplayName = op_prop.Name,
                            Category = category
                        };

                        object? tmpObj = op_prop.GetValue(op, null);
                        tmpParam.TemplateValue = tmpObj != null ? tmpObj.ToString() : null;

                        DisplayNameAttribute? displayNameAttr = op_prop.GetCustomAttribute<DisplayNameAttribute>();
                        if (displayNameAttr != null)
                        {
                            tmpParam.ParameterDisplayName = displayNameAttr.DisplayName;
                        }
                        
                        batchAnalysisParameter.Add(tmpParam);
                    }
                }
            }

            return batchAnalysisParameter;
        }
    }
    
    public class BatchAnalysisSettings
    {
        /// <summary>
        /// Starts empty, so an unconfigured batch has no items.
        /// </summary>
        public BatchAnalysisItem[] Items { get; set; } = new BatchAnalysisItem[0];

        /// <summary>
        /// Custom placeholders: each key K is replaced in templates wherever $(K) appears; the
        /// dictionary is fixed but its contents can be changed.
        /// </summary>
        public Dictionary<String, String> Properties
        {
            get
            {
                return m_properties;
            }
        }

        public List<BatchAnalysisParameter> Parameter
        {
            get
            {
                return m_parameter;
            }
        }
    
        public String? PipelineFilename { get; set;}

        public String? PipelineXml { get; set;}

        public String? AnalysisFolder { get; set;}

        public Boolean CombineCSVFiles { get; set; }

        public String? CSVFilename { get; set; }

        public Int64? PipelineId { get; set; }

        private readonly Dictionary<String, String> m_properties = new Dictionary<string, string>();
        private readonly List<BatchAnalysisParameter> m_parameter = new List<BatchAnalysisParameter>();

        /// <summary>
        /// Recomputes every Value for this item first, then sets it by reflection; a parameter
        /// whose property no longer exists on the operation is skipped, and since Value is a
        /// string, a property of another type makes SetValue throw.
        /// </summary>
        public void ApplyParameter(Pipeline pipeline, BatchAnalysisItem item)
        {
            PreviewParameter(item);

            foreach (BatchAnalysisParameter para in m_parameter)
            {
                Operation op = pipeline.GetOperation(para.OperationId).Operation;
                PropertyInfo? prop = op.GetType().GetProperty(para.ParameterName);
                prop?.SetValue(op, para.Value, null);
            }
        }

        public void PreviewParameter(BatchAnalysisItem item)
        {
            foreach (var p in m_parameter)
            {
                ProcessParameter(p, item);
            }
        }

        public void ProcessParameter(BatchAnalysisParameter batchParameter, BatchAnalysisItem item)
        {
            // A null template expands to an empty string.
            String templateValue = batchParameter.TemplateValue ?? string.Empty;
            
                   
            // For "C:\data\run1.ims", Document becomes "run1" and Folder becomes "C:\data"; these
            // two are not sanitized.
            String filenameCorePartPlaceholder = Path.GetFileNameWithoutExtension(item.Filename);
            String filename = Path.GetDirectoryName(item.Filename);

            // Image set and region names may hold characters that are invalid in file names, so
            // those characters are replaced; with no region the placeholder expands to nothing.
            String imageSetPlaceholder = ReplaceInvalidCharacters(item.ScopeName);
            String regionPlaceholder = ReplaceInvalidCharacters(item.Roi == null ? string.Empty : item.Roi.Name);

            // Built-in placeholders are expanded before custom ones, so a custom property named
            // like a built-in never matches; a null replacement, such as an unset AnalysisFolder,
            // removes the placeholder.
            templateValue = templateValue.Replace("$(" + KnownParameterPlaceholder.Document + ")", filenameCorePartPlaceholder);
            templateValue = templateValue.Replace("$(" + KnownParameterPlaceholder.Folder + ")", filename);
            templateValue = templateValue.Replace("$(" + KnownParameterPlaceholder.Scope + ")", imageSetPlaceholder);
            templateValue = templateValue.Replace("$(" + KnownParameterPlaceholder.Region + ")", regionPlaceholder);
            templateValue = templateValue.Replace("$(" + KnownParameterPlaceholder.AnalysisFolder + ")", AnalysisFolder);

            // Runs over the text already expanded, so $(K) inside an inserted file or image set
            // name is expanded as well.
            foreach (KeyValuePair<String, String> kvp in m_properties)
            {
                templateValue = templateValue.Replace("$(" + kvp.Key + ")", kvp.Value);
            }

            batchParameter.Value = templateValue;
        }

        /// <summary>
        /// Replaces each invalid file-name character with '_', e.g. "A/B" becomes "A_B"; the input
        /// instance is returned when nothing changes.
        /// </summary>
        private static String ReplaceInvalidCharacters(String filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return string.Empty;
            }
            char[] buf = filename.ToCharArray();
            char[] invalidCharacters = System.IO.Path.GetInvalidFileNameChars();
            Boolean haveInvalidCharacters = false;

            for (int i = 0; i < buf.Length; i++)
            {
                if (Array.IndexOf(invalidCharacters, buf[i]) >= 0)
                {
                    buf[i] = '_';
                    haveInvalidCharacters = true;
                }
            }

            if (haveInvalidCharacters)
            {
                return new String(buf);
            }
            else
            {
                return filename;
            }
        }
    }
}
