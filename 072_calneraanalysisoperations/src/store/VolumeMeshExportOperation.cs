/*
 * Exports surface meshes of the objects carrying the input port's tags to a .obj file through the
 * analysis meshing service. Its public properties read and write one settings object and raise a
 * change notification. That object is saved as JSON in an XML element's text and reloaded from
 * JSON, with defaults supplying any missing values. Configure rejects repeated input tags and
 * invalid paths before Run gathers the object IDs and passes them with the mesh options to the
 * export.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Xml;

using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.utils;

using calnera.ImageAbstraction;

using calnera.objectstore;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysisoperations.store
{
    [Operation("calnera.analysis.store.VolumeMeshExport",
        Name = "Export Surfaces",
        CategoryId = "operation.category.export",
        HelpId = 1049)]
    public class VolumeMeshExportOperation : Operation
    {
        [Scriptable]
        [BatchAnalysis]
        public string FilePath
        {
            get => m_settings.FilePath;
            set
            {
                m_settings.FilePath = value;
                OnPropertyChanged(nameof(FilePath));
            }
        }

        public bool UseMeshSimplification
        {
            get => m_settings.UseMeshSimplification;
            set
            {
                m_settings.UseMeshSimplification = value;
                OnPropertyChanged(nameof(UseMeshSimplification));
            }
        }

        [Scriptable]
        public int NumSmoothIterations
        {
            get => m_settings.SmoothingIterations;
            set
            {
                m_settings.SmoothingIterations = value;
                OnPropertyChanged(nameof(NumSmoothIterations));
            }
        }

        [Scriptable]
        public AnalysisMeshQuality MeshQuality
        {
            get => m_settings.SurfaceQuality;
            set
            {
                m_settings.SurfaceQuality = value;
                OnPropertyChanged(nameof(MeshQuality));
            }
        }

        [Scriptable]
        public bool SplitByTimepoint
        {
            get => m_settings.SplitByTimepoint;
            set
            {
                m_settings.SplitByTimepoint = value;
                OnPropertyChanged(nameof(SplitByTimepoint));
            }
        }

        /// <summary>
        /// Taken from AnalysisCore when the operation is built; Run returns an error if it is null.
        /// </summary>
        private readonly IAnalysisMeshing meshing = AnalysisCore.Meshing;
        private static readonly bool ParallelExtraction = true;
        /// <summary>
        /// Configure accepts only paths with these extensions.
        /// </summary>
        private string[] m_validExtensions = new string[] { ".obj" };
        private VolumeMeshExportSettings m_settings;

        public VolumeMeshExportOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            m_settings = VolumeMeshExportSettings.CreateDefault();

            CreateInputPort("Objects", StorageType.ObjectStorage);
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // Replaces the whole settings object, with CreateDefault supplying the fallback.
            m_settings = LoadJsonSettings(json, errorHandler, VolumeMeshExportSettings.CreateDefault);
        }

        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            // Settings are stored as JSON placed in the element's text.
            element.InnerText = Newtonsoft.Json.JsonConvert.SerializeObject(m_settings);
        }

        public override OperationResult Configure()
        {
            OperationResult result;
            result = base.Configure();
            if (result.IsError) { return result; }

            var inputIds = GetPrimaryInputPort().ObjectTags;
            var distinctCount = inputIds.Distinct().Count();
            var count = inputIds.Count();

            // Tags [A, B, A] give 2 distinct of 3, so the operation fails before the path is even
            // checked.
            if (distinctCount < count)
            {
                return OperationResult.Error("Duplicate inputs.");
            }

            // Path errors are added to the base result rather than replacing it.
            result += FilePathValidator.ValidatePath(FilePath, m_validExtensions);

            return result;
        }

        public override OperationResult Run(IProgressMonitor monitor)
        {
            ObjectStorage storage = GetInputStorage<ObjectStorage>(0);

            long[] objectIds;
            // The store is only kept open long enough to resolve object IDs; the export gets plain
            // IDs.
            using (var store = AnalysisCore.Site.GetObjectStoreFactory(storage.Document, true).CreateStore())
            {
                var selection = new FindObjectIdSelection
                {
                    ScopeId = storage.ScopeID,
                    Tags = InputPorts[0].GetObjectTags(),
                };

                // Objects matching any of the port's tags within the input scope are exported.
                objectIds = store.FindObjectIds(selection).ToArray();
            }

            var meshOptions = new AnalysisMeshOptions
            {
                SmoothingIterations = m_settings.SmoothingIterations,
                SurfaceQuality = m_settings.SurfaceQuality,
                UseMeshSimplification = m_settings.UseMeshSimplification,
            };

            var meshService = meshing;
            if (meshService == null)
            {
                return OperationResult.Error("Analysis meshing service not available.");
            }

            var directory = Path.GetDirectoryName(FilePath);
            // If the path has no directory part, GetDirectoryName returns an empty string or null,
            // which this check treats as missing.
            if (!Directory.Exists(directory))
            {
                return OperationResult.Error("The directory does not exist.");
            }

            if (!meshService.Export(m_settings.FilePath, storage.Document, storage.Scope, true, objectIds, meshOptions, m_settings.SplitByTimepoint, monitor))
            {
                return OperationResult.Error("An error occured.");
            }

            monitor.Done();

            // A canceled monitor gives a Canceled result even when the export call itself returned
            // true.
            return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Ok();
        }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    class VolumeMeshExportSettings
    {
        public string FilePath { get; set; }
        public bool SplitByTimepoint { get; set; }
        public int SmoothingIterations { get; set; }

        [System.Text.Json.Serialization.JsonConverter(typeof(StringEnumConverter))]
        public AnalysisMeshQuality SurfaceQuality { get; set; }
        public bool UseMeshSimplification { get; set; }
        /// <summary>
        /// Defaults are high quality, simplification on, four smoothing passes, a single file and
        /// no path, so Configure fails until a path is set.
        /// </summary>
        public static VolumeMeshExportSettings CreateDefault()
        {
            return new VolumeMeshExportSettings
            {
                FilePath = null,
                UseMeshSimplification = true,
                SmoothingIterations = 4,
                SurfaceQuality = AnalysisMeshQuality.High,
                SplitByTimepoint = false,
            };
        }
    }
}
