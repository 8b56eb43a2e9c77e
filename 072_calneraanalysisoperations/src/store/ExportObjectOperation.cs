/*
 * Defines an analysis operation that writes features of the objects arriving on its single input
 * port to a spreadsheet or text file. All settings live in one ExportObjectSettings object. The
 * scriptable properties read and write that object, and it is saved and loaded as JSON. Configure
 * rejects duplicate input tags and features the registry does not know, then adds the result of
 * the path check. Run collects the matching object ids from the object store and hands them, with
 * the chosen mode and features, to an export job.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.excelexport;
using calnera.objectstore.features;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

#endregion

#pragma warning disable CA1416 // Validate platform compatibility

namespace calnera.analysisoperations.store
{
    [Operation("calnera.analysis.store.ExportObjectFeatures", Name="Export Object Features", CategoryId="operation.category.export", HelpId = 1048)]
    public class ExportObjectOperation : Operation, IFeatureValueReferenceOperation, IFeatureOperation
    {
        /// <summary>
        /// Backing store for every setting. LoadJsonSettings replaces it as a whole, so any
        /// reference to the previous instance goes stale.
        /// </summary>
        private ExportObjectSettings m_settings;

        /// <summary>
        /// Extensions passed to the path check in Configure: the Excel XML exporter's own
        /// extension, plus .csv and .txt.
        /// </summary>
        private readonly string[] m_validExtensions = [ExcelExport.Exporter.ExcelXmlExporter.Extension, ".csv", ".txt"];

        public ExportObjectOperation(OperationDescriptor descriptor)
            : base(descriptor)
        {
            // A new operation starts with the default export feature set. Settings built by the
            // LoadJsonSettings factory leave Features and Details null instead.
            m_settings = new ExportObjectSettings();
            m_settings.Features = KnownFeatures.DefaultExportFeatures;
            // The only input port; Run reads it as input storage 0.
            CreateInputPort("Objects", StorageType.Objects);
        }

        [Scriptable]
        [BatchAnalysis()]
        public string FilePath
        {
            get { return m_settings.FilePath; }
            set
            {
                // Raises the change notification only when the path actually differs.
                if (m_settings.FilePath != value)
                {
                    m_settings.FilePath = value;
                    OnPropertyChanged(nameof(FilePath));
                }
            }
        }

        [Scriptable]
        public ObjectExportMode Mode
        {
            get { return m_settings.Mode; }
            set
            {
                if (m_settings.Mode != value)
                {
                    m_settings.Mode = value;
                    OnPropertyChanged(nameof(Mode));
                }
            }
        }

        public FeatureValueReference[] Features
        {
            // Callers never get null here, although the backing field can be null after settings
            // are loaded.
            get { return m_settings.Features ?? Array.Empty<FeatureValueReference>(); }
            set
            {
                // Arrays are compared by reference, so assigning the same instance after editing
                // its items raises no notification. Null is stored as an empty array.
                if (m_settings.Features != value)
                {
                    m_settings.Features = value ?? Array.Empty<FeatureValueReference>();
                    OnPropertyChanged(nameof(Features));
                }
            }
        }

        public FeatureValueReference[] Details
        {
            get { return m_settings.Details ?? Array.Empty<FeatureValueReference>(); }
            set
            {
                if (m_settings.Details != value)
                {
                    m_settings.Details = value ?? Array.Empty<FeatureValueReference>();
                    OnPropertyChanged(nameof(Details));
                }
            }
        }

        [Scriptable]
        public string[] SelectedFeatures
        {
            get
            {
                // FeaturesToString maps a null field to an empty array and drops references whose
                // feature is not registered.
                return FeatureStringConverter.FeaturesToString(m_settings.Features);
            }
            set
            {
                // Goes through the Features setter so the change notification fires. An unknown
                // name throws ArgumentException from the converter.
                Features = FeatureStringConverter.StringToFeatures(value);
            }
        }

        [Scriptable]
        public string[] SelectedDetails
        {
            get
            {
                return FeatureStringConverter.FeaturesToString(m_settings.Details);
            }
            set
            {
                // Same path as SelectedFeatures, ending in the Details notification.
                Details = FeatureStringConverter.StringToFeatures(value);
            }
        }

        public override OperationResult Configure()
        {
            var result = base.Configure();

            if (result.IsError)
                return result;

            // A distinct count below the total means some tag appears twice. For tags [A, A, B]
            // that is 2 < 3, so configuration fails.
            if (GetPrimaryInputPort().ObjectTags.Distinct().Count() < GetPrimaryInputPort().ObjectTags.Count())
                return OperationResult.Error("Duplicate inputs.");

            // Every main and detail feature must have a registered descriptor.
            if (Features.Where(feat => FeatureRegistry.Instance.GetFeatureDescriptor(feat.FeatureId) == null).Any())
                return OperationResult.Error("Feature missing.");

            if (Details.Where(feat => FeatureRegistry.Instance.GetFeatureDescriptor(feat.FeatureId) == null).Any())
                return OperationResult.Error("Feature missing.");

            // Earlier failures return at once. The path check's result is combined with the base
            // result rather than replacing it.
            result += FilePathValidator.ValidatePath(FilePath, m_validExtensions);

            return result;
        }

        public override OperationResult Run(IProgressMonitor monitor)
        {
            try
            {
                var input = GetInputStorage<ObjectStorage>(0);

                long[] objectIds;
                // Ids are copied into an array so the store can be disposed before the export
                // begins.
                using (var objectStore = AnalysisCore.Site.GetObjectStoreFactory(input.Document, true).CreateStore())
                {
                    var selection = new FindObjectIdSelection
                    {
                        ScopeId = input.ScopeID,
                        Tags = GetPrimaryInputPort().GetObjectTags()
                    };

                    objectIds = ObjectStoreHelper.FindObjectIds(objectStore, selection).ToArray();
                }

                // If any input tag lists object type 40, the job gets type id 40; otherwise it
                // gets 30.
                bool hasTracks = GetPrimaryInputPort().GetObjectTagIdentifiers().Any(tag => tag.ObjectTypes.Contains(40));
                var job = new ObjectExportJobHelper
                {
                    ReportType = Mode.AsReportType(),
                    Image = input.Scope,
                    ObjectIds = objectIds,
                    ObjectTypeId = hasTracks ? 40 : 30,
                    MainFeatures = Features.Select(ExportFeature.FromReference).ToArray(),
                    DetailFeatures = Details.Select(ExportFeature.FromReference).ToArray(),
                    FileFormat = ExcelExport.ExportSettings.GetFormatFromFilename(FilePath),
                    FileName = FilePath
                };
                // The feature context lives only for the export call and is disposed afterwards,
                // including when RunExport throws.
                using (var featureContext = FeatureContextFactory.ForDocument(input.Document, true, Array.Empty<IFeatureDescriptor<IFeature>>()))
                {
                    job.RunExport(featureContext, monitor);
                }

                // Cancellation is read after the export returns, so a canceled run reports
                // Canceled rather than Ok.
                return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Ok();
            }
            catch (DirectoryNotFoundException)
            {
                // Only a missing directory becomes an error result; any other exception propagates
                // out of Run.
                return OperationResult.Error("The export directory does not exist.");
            }
            
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // Replaces the whole settings object without raising any property change notification.
            m_settings = LoadJsonSettings<ExportObjectSettings>(json, errorHandler, () => new ExportObjectSettings());
        }

        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            // Because of the StringEnumConverter on the field, Mode is written by member name.
            // Renaming an enum member therefore changes how saved settings read back.
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }

        public IEnumerable<string> GetFeatureIds()
        {
            // A missing list counts as empty.
            var main       = m_settings.Features ?? Array.Empty<FeatureValueReference>();
            var detail     = m_settings.Details ?? Array.Empty<FeatureValueReference>();
            
            // The returned list is a snapshot, so later edits to the settings do not change it.
            return main
                .Union(detail)
                .Select(x => x.FeatureId)
                .ToList();
        }

        public IEnumerable<FeatureValueReference> GetFeatureReferences()
        {
            var main       = m_settings.Features ?? Array.Empty<FeatureValueReference>();
            var detail     = m_settings.Details ?? Array.Empty<FeatureValueReference>();
            
            return main
                .Union(detail)
                .Select(x => new FeatureValueReference(x.FeatureId, x.ValueIndex))
                .ToHashSet();
        }


        /// <summary>
        /// Renames the features of the operation.
        /// </summary>
        /// <param name="featureMapping">Is a dictionary that has the operation specific feature IDs as key and the new feature ID as value</param>
        void IFeatureOperation.UpdateFeatures(Dictionary<string, string> featureMapping)
        {
            // Renames in place by mutating each FeatureValueReference. Ids absent from the mapping
            // stay unchanged.
            if (m_settings.Features != null)
            {
                foreach (var featureValue in m_settings.Features)
                {
                    if (featureMapping.TryGetValue(featureValue.FeatureId, out var newId))
                        featureValue.FeatureId = newId;
                }
            }
            if (m_settings.Details != null)
            {
                foreach (var featureValue in m_settings.Details)
                {
                    if (featureMapping.TryGetValue(featureValue.FeatureId, out var newId))
                        featureValue.FeatureId = newId;
                }
            }

            // Only the Features notification is raised, even when only Details were renamed.
            OnPropertyChanged(nameof(Features));
        }
    }

    [Obfuscation(Exclude = true)]
    public class ExportObjectSettings
    {
        /// <summary>
        /// These public fields are what JsonConvert writes and reads, so renaming them changes the
        /// saved JSON keys.
        /// </summary>
        public string FilePath;
        public FeatureValueReference[] Features;
        public FeatureValueReference[] Details;
        [JsonConverter(typeof(StringEnumConverter))]
        public ObjectExportMode Mode;
    }

    internal static class ObjectExportModeExtension
    {
        /// <summary>
        /// Maps each export mode to the report type the export job uses.
        /// </summary>
        public static ReportTypes AsReportType(this ObjectExportMode mode)
        {
            switch (mode)
            {
                case ObjectExportMode.MasterDetails:
                    return ReportTypes.MasterDetails;
                case ObjectExportMode.MasterSingleDetails:
                    return ReportTypes.MasterSingleDetails;
                case ObjectExportMode.Tracks:
                    return ReportTypes.Track;
                case ObjectExportMode.TracksInSeconds:
                    return ReportTypes.TrackInSeconds;
                case ObjectExportMode.SingleTable:
                    return ReportTypes.Simple;
                case ObjectExportMode.SingleTableWidthSummary:
                    return ReportTypes.SimpleWithSummary;
                case ObjectExportMode.SummaryOnly:
                    return ReportTypes.SummaryOnly;
            }

            // Any mode without a case falls back to the default ReportTypes value rather than
            // throwing.
            return default(ReportTypes);
        }
    }
}
#pragma warning restore CA1416 // Validate platform compatibility
