/*
 * Runs a trained object classifier over the input objects, writing a per-object confidence feature
 * and class tags to the output storage or into a preview. Configure must run first: it rebuilds
 * m_classTagMap and m_operationTagIdentifier, which RunCore and GetPreview both read. Both paths
 * build an ObjectClassificationRunner from the same configuration and tag map and differ only in
 * the publisher: a storage publisher for full runs, a preview publisher limited to the requested
 * bounds. Each full run records an undo list so that Reset can remove the confidence values again.
 * The configuration is saved and loaded as a sibling "classifier" XML element.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.preview;
using calnera.ImageAbstraction;
using calnera.machinelearning.core;
using calnera.machinelearning.core.oc;
using calnera.objectstore;
using calnera.objectstore.features;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;


namespace calnera.analysis.classifier {

    [Operation("calnera.analysis.volume.ObjectClassification",
        Name = "Machine Learning Object Classifier",
        CategoryId = "operation.category.volume",
        HelpId = 1069)]
    public class ObjectClassificationOperation : ObjectSourceOperationBase,
        IPreviewAwareOperation,
        IFeatureValueReferenceOperation,
        IFeatureOperation
    {
        /// <summary>
        /// Same string as the id in the Operation attribute above.
        /// </summary>
        public const string ObjectClassificationOperationID = "calnera.analysis.volume.ObjectClassification";

        protected override ObjectOperationType OperationType => ObjectOperationType.ObjectModification;

        private readonly IAnalysisMeshing m_meshing = AnalysisCore.Meshing;
        private readonly ILogger m_logger = AnalysisCore.LoggerFactory.CreateLogger<ObjectClassificationOperation>();

        private ObjectClassificationConfiguration m_configuration = new ObjectClassificationConfiguration();

        /// <summary>
        /// Maps each configured class to the tag group built for it in Configure. It is cleared at
        /// the start of every Configure, so classes removed from the configuration do not stay.
        /// </summary>
        private Dictionary<IObjectClass, ObjectTagIdentifier> m_classTagMap = new Dictionary<IObjectClass, ObjectTagIdentifier>();

        /// <summary>
        /// Object ids from the latest full run. InternalRevert removes the confidence values of
        /// exactly these ids.
        /// </summary>
        private List<long> m_undoInfo = new List<long>();
        /// <summary>
        /// Tag group named after the adapter. It stays null until Configure gets past its checks,
        /// and RunCore and GetPreview both dereference it.
        /// </summary>
        private ObjectTagIdentifier m_operationTagIdentifier = null;

        public ObjectClassificationConfiguration Configuration {
            get => m_configuration;
            set {
                // Assigning an equal value returns here, so outputs are not cleared and no change
                // is raised.
                if (m_configuration == value) return;
                m_configuration = value;
                //clear outputs (members could have been deleted in the training set)
                OutputPorts[0].ClearOutputs(true);
                OnPropertyChanged(nameof(Configuration));
                // With no pipeline attached, only the property change is raised.
                Adapter.Pipeline?.NotifyOperationOutputsChanged(Adapter);
            }
        }


        public ObjectClassificationOperation(OperationDescriptor descriptor) : base(descriptor) {
            Configuration = m_configuration;
            CreateInputPort("Volumes", StorageType.Object);
            CreateOutputPort("Classified", StorageType.Object);
        }

        /// <summary>
        /// The tag map is cleared before any check, so a failed Configure leaves no stale classes
        /// behind. The training check runs before the base result is looked at, so an untrained
        /// configuration always reports the training error.
        /// </summary>
        public override OperationResult Configure() {
            m_classTagMap.Clear();

            OperationResult result = base.Configure();
            if (!Configuration.IsTrained) {
                return OperationResult.Error("No object classification training has been selected/created yet.");
            }

            if (result.IsError) {
                return result;
            }
            var channelNum = Pipeline.GetResultStorageScopeDescription().Channels;
            // A ChannelCount of 0 skips this check. For example, a 3-channel training set fails on
            // a 2-channel image set.
            if (Configuration.ChannelCount > 0 && Configuration.ChannelCount != channelNum) {
                return OperationResult.Error("Incompatible number of channels between training data and current imageset.");
            }

            //output sets
            var outputObjectTypes = GetOutputObjectTypes();
            // The array is empty when the input tags and the training share no object type.
            if (outputObjectTypes.Length == 0) {
                return OperationResult.Error("Training isn't compatible with input selection");
            }

            ObjectTagIdentifierBuilder builder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);
            // Created first, so it becomes ObjectTags[0], the tag whose name GetPreview reads.
            m_operationTagIdentifier = builder.AddNew(Adapter.Name, outputObjectTypes, NoneColorModes, ColorMode.CUSTOM, Color.Cyan, false, true);
            foreach (var oClass in Configuration.Classes) {
                // Each class gets its own group, using the class's ARGB colour and active flag.
                var classTagGroup = builder.AddNew(oClass.Name, outputObjectTypes, CustomColorModes, ColorMode.CUSTOM, Color.FromArgb(oClass.Color), true, oClass.IsActive);
                m_classTagMap[oClass] = classTagGroup;
            }
            OutputPorts[0].Extent.ObjectTags = builder.ToArray();
            return result;
        }

        /// <summary>
        /// Reads the "classifier" element from the parent node, the same place SaveSettings appends
        /// it. A missing or empty element keeps the current configuration. An element that fails to
        /// deserialize throws. The field is set directly, so outputs are not cleared and no change
        /// is raised.
        /// </summary>
        public override void LoadSettings(XmlElement element, SerializationContext context) {
            var classifierNode = element.ParentNode.SelectSingleNode("classifier") as XmlElement;
            if (!String.IsNullOrEmpty(classifierNode?.InnerText)) {
                // modern serialized format
                var loadedConfiguration = ObjectClassificationSerializer.DeserializeConfiguration(classifierNode);
                if (loadedConfiguration == null) {
                    throw new SerializationException("Failed to deserialize object classification configuration from pipeline XML.");
                }
                m_configuration = loadedConfiguration;
            }
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler) {
            throw new NotSupportedException("This operation does not support loading JSON settings");
        }

        /// <summary>
        /// Only a trained configuration is written. An untrained one leaves no element, and loading
        /// then keeps the default.
        /// </summary>
        public override void SaveSettings(XmlElement element, SerializationContext context) {
            if (Configuration.IsTrained) {
                var classifierNode = element.OwnerDocument.CreateElement("classifier");
                ObjectClassificationSerializer.SerializeConfiguration(classifierNode, Configuration);
                element.ParentNode.AppendChild(classifierNode);
            }
        }

        public override bool SupportsObjectNamePattern() {
            return false;
        }

        /// <summary>
        /// Confidence values are removed before base.Reset runs.
        /// </summary>
        public override void Reset(bool revertChanges, bool saveChanges, IProgressMonitor monitor) {
            if (revertChanges) {
                InternalRevert();
            }
            base.Reset(revertChanges, saveChanges, monitor);
        }

        private void InternalRevert() {
            if (m_undoInfo == null) {
                return;
            }
            var outputStorage = GetOutputStorage<ObjectStorage>(0);
            using (var objectStoreCommands = AnalysisCore.Site.GetObjectStoreFactory(outputStorage.Document, true).CreateCommands()) {

                // The feature id is built the same way as in RunCore. If Configuration.Name
                // changes between the run and the revert, a different feature is targeted.
                var probHelper = new StoredFeatureHelper(objectStoreCommands, ProbabilityFeature.Id + ".Confidence " + Configuration.Name.Trim());
                probHelper.RemoveFeatureValue(0, m_undoInfo);
            }

        }

        /// <summary>
        /// Checks storage, then makes sure the confidence feature exists on the input document. It
        /// then runs the classifier through a storage publisher and keeps the runner's undo list.
        /// </summary>
        protected override OperationResult RunCore(IProgressMonitor monitor) {
            var outputStorage = GetOutputStorage<ObjectStorage>(0);
            var outputPort = OutputPorts[0];
            var inputPort = InputPorts[0];
            if (outputStorage == null) {
                return OperationResult.Error("Invalid storage configuration");
            }
            var inputStorage = GetInputStorage<ObjectStorage>(0);
            if (inputStorage == null) {
                return OperationResult.Error("Object Classification failed");
            }

            // add stored feature
            var feature = FeatureRegistry.Instance.GetFeatureDescriptor(ProbabilityFeature.Id + ".Confidence " + Configuration.Name.Trim()) as StoredFeatureDescriptor;
            if (feature == null) {
                feature = ProbabilityFeature.CreateFeature("Confidence " + Configuration.Name.Trim());
            }

            //make sure features/channel(s) are properly initialized
            AnalysisCore.Site.AddStoredFeature(inputStorage.Document, feature, true);

            // The publisher is initialized before the run, and Finish is called in the finally
            // block even when the runner throws.
            ObjectClassificationStoragePublisher publisher = new ObjectClassificationStoragePublisher(outputStorage, feature);
            publisher.Initialize();
            try {
                // Turns each class's tag group into the colour and name the runner needs. A null
                // group stays null.
                var tagInfo = m_classTagMap.ToDictionary(
                    map => map.Key,
                    map => map.Value == null ? null : new TagInfo { color = map.Value.CustomColor.ToArgb(), name = map.Value.Name }
                );
                var featureContextFactory = FeatureContextFactory.GetFactory(inputStorage.Document, true);
                var objectStoreFactory = AnalysisCore.Site.GetObjectStoreFactory(inputStorage.Document, true);
                ObjectClassificationRunner runner = new ObjectClassificationRunner(
                    featureContextFactory, objectStoreFactory, inputStorage.ScopeID, Configuration, publisher);
                // Null bounds and ObjectParts.None make this a full run, unlike the bounded
                // preview run.
                runner.RunCore(null, ObjectParts.None, inputPort.GetObjectTags(), tagInfo, m_operationTagIdentifier.Name, monitor);

                // Replaces the list from any earlier run, so only the latest run can be reverted.
                m_undoInfo = runner.UndoInfo;
                return OperationResult.Ok();
            }
            finally {
                publisher.Finish();
            }
        }

        /// <summary>
        /// Has a single layer, and GetPreview takes its id through Last().
        /// </summary>
        PreviewLayerDescription[] IPreviewAwareOperation.PreviewLayers() {
            return new PreviewLayerDescription[] {
                new PreviewLayerDescription {
                    Id = "result",
                    Name = "Result",
                    Description = "Result after classification",
                    Type = PreviewLayerType.Segments
                }
            };
        }

        /// <summary>
        /// Returns an empty result when there is no input storage. Otherwise it runs the same
        /// classifier as RunCore, but only inside the preview bounds, and publishes into the
        /// result.
        /// </summary>
        PreviewResult IPreviewAwareOperation.GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor) {
            var outputPort = OutputPorts[0];
            var previewLayers = (this as IPreviewAwareOperation).PreviewLayers();
            // The last argument is true when only a 2D preview is requested.
            var result = new PreviewResult(previewLayers, previewRequest.ObjectBounds, PreviewType.ObjectToObject, !previewRequest.Provide3DPreview);
            var inputStorage = GetInputStorage<ObjectStorage>(0);
            if (inputStorage == null) {
                return result;
            }
            var operationResult = OperationResult.Canceled();
            // This is the operation's own tag from Configure. It is null when no output tags have
            // been set.
            var objectTagName = GetPrimaryOutputPort().Extent?.ObjectTags?.FirstOrDefault()?.Name;

            var previewPublisher = new ObjectClassificationPreviewPublisher(m_meshing, inputStorage, previewRequest.ObjectBounds, result, objectTagName, result.LayerDescriptions.Last().Id, previewRequest.Provide3DPreview);
            previewPublisher.Initialize();
            try {
                var outputPort2 = OutputPorts[0];
                var inputPort = InputPorts[0];

                // classified objects are published to preview result
                var tagInfo = m_classTagMap.ToDictionary(
                    map => map.Key,
                    map => map.Value == null ? null : new TagInfo { color = map.Value.CustomColor.ToArgb(), name = map.Value.Name }
                );
                var featureContextFactory = FeatureContextFactory.GetFactory(inputStorage.Document, true);
                var objectStoreFactory = AnalysisCore.Site.GetObjectStoreFactory(inputStorage.Document, true);
                ObjectClassificationRunner runner = new ObjectClassificationRunner(
                    featureContextFactory, objectStoreFactory, inputStorage.ScopeID, Configuration, previewPublisher);
                // Limits the run to the preview bounds and requests ObjectParts.Bounds.
                runner.RunCore(previewRequest.PreviewBounds.ToSelection().Bounds, ObjectParts.Bounds, inputPort.GetObjectTags(), tagInfo, m_operationTagIdentifier.Name, monitor);
                operationResult = OperationResult.Ok();
            }
            finally {
                previewPublisher.Finish();
            }
            if (!operationResult.IsOk) {
                return null;
            }
            return result;
        }

        bool IPreviewAwareOperation.HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings) {
            warnings = null;
            return false;
        }

        bool IPreviewAwareOperation.RequiresAdditionalPlanesFor2DPreview => false;

        bool IPreviewAwareOperation.SupportsPreviewScaling => false;

        bool IPreviewAwareOperation.FiltersParts => false;

        bool IPreviewAwareOperation.SupportsPreviewRecoloring => false;

#pragma warning disable CS0067
        public event EventHandler SupportsPreviewAccuracyChanged;
#pragma warning restore CS0067

        InputPort IPreviewAwareOperation.GetPreviewInputPort() {
            return GetPrimaryInputPort();
        }

        /// <summary>
        /// Takes ids from the training bundle. A feature without a descriptor yields a null id, and
        /// a missing bundle yields an empty sequence.
        /// </summary>
        public IEnumerable<string> GetFeatureIds() {
            return m_configuration?.Bundle?.Features?.Select(feature => feature.FeatureDescriptor?.Id) ?? Array.Empty<string>();
        }

        /// <summary>
        /// Skips features without a descriptor and pairs each id with its value index.
        /// </summary>
        public IEnumerable<FeatureValueReference> GetFeatureReferences() {
            return m_configuration?.Bundle?.Features?.Where(feature => feature.FeatureDescriptor != null)
                .Select(feature => new FeatureValueReference(feature.FeatureDescriptor.Id, feature.ValueIndex)) ?? Array.Empty<FeatureValueReference>();
        }

        /// <summary>
        /// Rewrites the id and descriptor only of features whose current id appears in
        /// featureMapping; all others stay unchanged. A change is raised either way.
        /// </summary>
        void IFeatureOperation.UpdateFeatures(Dictionary<string, string> featureMapping) {
            if (m_configuration?.Bundle?.Features != null) {
                foreach (var feature in m_configuration.Bundle.Features.Where(feat => feat.FeatureDescriptor != null)) {
                    if (featureMapping.TryGetValue(feature.FeatureDescriptor?.Id, out var mappedId)) {
                        feature.Id = mappedId;
                        feature.FeatureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(mappedId);
                    }
                }
            }
            OnPropertyChanged(nameof(Configuration));
        }

        /// <summary>
        /// With no input tags, every object type in the training is used. Otherwise only the types
        /// shared by the input tags and the training are used. For example, input {1,2} and
        /// training {2,3} give {2}, and an empty result makes Configure fail.
        /// </summary>
        protected override int[] GetOutputObjectTypes(int index = 0) {
            if (InputPorts[0].ObjectTags == null || InputPorts[0].ObjectTags.Length == 0) {
                return Configuration.Bundle.ObjectTypes();
            }
            var inputObjectTypes = StorageFactory.GetObjectTagIdentifiers(InputPorts[0], InputPorts[0].ObjectTags)
                .Where(objTag => objTag != null)
                .SelectMany(objTag => objTag.ObjectTypes)
                .Distinct()
                .ToArray();
            return inputObjectTypes.Intersect(Configuration.Bundle.ObjectTypes()).ToArray();
        }
    }
}
