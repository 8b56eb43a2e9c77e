using System;
using System.IO;
using System.Drawing;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.utils;
using calnera.analysis.preview;
using calnera.analysis.preferences;
using calnera.ImageAbstraction;
using calnera.units;
// using calnera.analysis.volume; // a namespace this code base lacks; nothing of it is used
using calnera.objectstore;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
// using calnera.objectstore.serialization.shapeindex; // a namespace this code base lacks; nothing of it is used
using System.Linq;
using System.Collections.Generic;
// using calnera.analysis.values; // a namespace this code base lacks; nothing of it is used
using System.Collections;
using calnera.objectstore.geometry;
// using calnera.objectstore.serialization.shape2d; // a namespace this code base lacks; nothing of it is used
// using AnalysisSegmentationProvider; // a namespace this code base lacks; nothing of it is used
using System.Threading.Tasks;
using calnera.analysis.segmentation;
// using calnera.analysis.segmentation.dl; // a namespace this code base lacks; nothing of it is used
// using calnera.analysis.abstractdata; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.segmentation.publishers;
// using calnera.analysis.segmentation.dl.ort; // a namespace this code base lacks; nothing of it is used
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
// using calnera.analysis.segmentation.dl.deepd3; // a namespace this code base lacks; nothing of it is used
using System.Collections.Concurrent;
using calnera.analysis.tracing;
using calnera.objectstore.regionmask;

namespace calnera.analysis.tracing.spineTracer
{
    /// <summary>
    /// Detects spines for given neurons in a ObjectSource.
    /// </summary>
    [Operation(Id, Name = "Spine Tracer", CategoryId = "operation.category.volume", HelpId = 1074)]
    public class SpineTracer : ObjectSourceOperationBase, IPreviewAwareOperation
    {
        public const string Id = "calnera.analysis.volume.SpineTracer";

		private SpineTracerSettings m_settings;
        private string m_deepD3ModelPath;

        public const int MaxSpineLengthInVoxels = 128;
        public const string SpineTracerPreviewResult = "SpineTracer.Result";
        public const string SpinePathPreviewResult = "SpineTracer.SpinePath";
        public const string TracesInputPortMessage = "Select neuron or neurite traces of a preceding operation, e.g. \"Neuron Tracer\" or \"Import Document Objects\" to be associated with spines.";
        public const string SpinesInputPortMessage = "Select spines of a preceding operation, e.g. \"Blob Finder\" or \"Import Document Objects\" to be associated with traces.";
        public const double MaxExpectedPixelSize = 1.0; // 1um
        private readonly IAnalysisMeshing meshing = AnalysisCore.Meshing;

        public SpineTracer(OperationDescriptor descriptor) : base(descriptor)
        {
            m_settings = SpineTracerSettings.CreateDefault();
            m_objectNamePattern = m_settings.ObjectNamePattern;
            CreateInputPort("Traces", StorageType.Objects);
            CreateInputPort("SpineImage", StorageType.Voxels);
            CreateInputPort("Spines", StorageType.Objects);
            CreateInputPort("ProbabilityMap", StorageType.Voxels);
            CreateOutputPort("Traces", StorageType.Objects);

            InputPorts[0].SupportedObjectTypes = new int[] { 50 };
            InputPorts[2].SupportedObjectTypes = new int[] { 30, 10 };
            UpdatePortSettings();
        }

        /// <summary>
        /// Ports not required by the current method are marked optional and disconnected. A stale
        /// spine or probability-map connection therefore cannot feed a run or a preview.
        /// </summary>
        public void UpdatePortSettings()
        {
            InputPorts[2].MustBeConnected = RequiresSpineObjectInput();
            InputPorts[3].MustBeConnected = RequiresProbabilityMapInput();

            if (!InputPorts[2].MustBeConnected)
            {
                // Passing an empty InputId array clears the connection.
                InputPorts[2].SetConnection(new InputId[0], true);
            }

            if (!InputPorts[3].MustBeConnected)
            {
                InputPorts[3].SetConnection(new InputId[0], true);
            }
        }

        protected override ObjectOperationType OperationType
        {
            get
            {
                return ObjectOperationType.ObjectSource;
            }
        }

        /// <summary>
        /// See <see cref="SpineTracingMethods" />.  
        /// </summary>
        [Scriptable]
        public SpineTracingMethods SpineTracingMethod
        {
            get => m_settings.SpineTracingMethod;
            set
            {
                if (value != m_settings.SpineTracingMethod)
                {
                    m_settings.SpineTracingMethod = value;
                    UpdatePortSettings();
                    OnPropertyChanged(nameof(SpineTracingMethod));
                    // Preview scaling depends on the method, so preview consumers are told to
                    // re-query it.
                    SupportsPreviewAccuracyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Minimum threshold a spine head must attain to count as real spine.<br/>
        /// Only required for <see cref="SpineTracingMethods.AIAssisted"/> and <see cref="SpineTracingMethods.UseProbabilityMap "/>.
        /// </summary>
        [Scriptable]
        public double HeadThreshold
        {
            get => m_settings.HeadThreshold;
            set
            {
                if (value != m_settings.HeadThreshold)
                {
                    m_settings.HeadThreshold = value;
                    OnPropertyChanged(nameof(HeadThreshold));
                }
            }
        }

        /// <summary>
        /// The maximum spine length in µm. Should be between about 1.5 and 10.<br/>
        /// Only required for <see cref="SpineTracingMethods.AIAssisted"/> and <see cref="SpineTracingMethods.UseProbabilityMap"/>.
        /// </summary>
        [Scriptable]
        public double MaxSpineLength
        {
            get => m_settings.MaxSpineLength;
            set
            {
                if (value != m_settings.MaxSpineLength)
                {
                    m_settings.MaxSpineLength = value;
                    OnPropertyChanged(nameof(MaxSpineLength));
                    // Listeners are notified that preview accuracy support may have changed,
                    // because the spine length affects preview calculations.
                    SupportsPreviewAccuracyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The overlap is a percentage value which governs skeleton merging. Take the values whose skeleton connected point has a distance smaller than the value.<br/>
        /// Only required for <see cref="SpineTracingMethods.AIAssisted"/> and <see cref="SpineTracingMethods.UseProbabilityMap"/>.
        /// </summary>
        [Scriptable]
        public double MaxOverlap
        {
            get => m_settings.MaxOverlap;
            set
            {
                if (value != m_settings.MaxOverlap)
                {
                    m_settings.MaxOverlap = value;
                    OnPropertyChanged(nameof(MaxOverlap));
                }
            }
        }

		/// <summary>
		/// Enable or disable the spine head filtering (dependent on size).<br/>
        /// Only required for <see cref="SpineTracingMethods.UseProbabilityMap "/>.
		/// </summary>
		/// <value>
		///     <c>true</c> if [head size filter active]; otherwise, <c>false</c>.
		/// </value>
		[Scriptable]
        public bool HeadSizeFilterActive
        {
            get => m_settings.HeadSizeFilterActive;
            set
            {
                if (value != m_settings.HeadSizeFilterActive)
                {
                    m_settings.HeadSizeFilterActive = value;
                    OnPropertyChanged(nameof(HeadSizeFilterActive));
                }
            }
        }

        /// <summary>
        /// Head size filter range (volume of spine head).<br/>
		/// Only required for <see cref="SpineTracingMethods.UseProbabilityMap"/> with <see cref="HeadSizeFilterActive"/> set to <c>true</c>.
        /// </summary>
        [Scriptable]
        public UnitRangeSetting HeadSizeFilterRange
        {
            get => m_settings.HeadSizeFilterRange;
            set
            {
                if (value != m_settings.HeadSizeFilterRange)
                {
                    m_settings.HeadSizeFilterRange = value;
                    OnPropertyChanged(nameof(HeadSizeFilterRange));
                }
            }
        }

        #region IPreviewAwareOperation Members

        public event EventHandler SupportsPreviewAccuracyChanged;

        public bool RequiresAdditionalPlanesFor2DPreview => true;

        /// <summary>
        /// When using the method to extract spines from spine segments we cannot use any scaling.
        /// When using spine probability map it is not necessary to scale the input data, because the result image will be scaled to source resolution automatically.
        /// </summary>
        public bool SupportsPreviewScaling
        {
            // Spine segments are object coordinates and cannot be matched to a zoomed image, so
            // scaling is only offered for the probability map.
            get => SpineTracingMethod == SpineTracingMethods.UseProbabilityMap;
        }

        /// <summary>
        /// We have custom <see cref="GetPreview(PreviewRequest, IProgressMonitor)">GetPreview</see> implementation, which just uses the given neurons.
        /// </summary>
        public bool SupportsPreviewRecoloring => true;

        public bool FiltersParts => false;

        /// <summary>
        /// This operation provides a custom preview.
        /// Preview input data (outline image and segmentation regions).
        /// </summary>
        /// <param name="previewRequest">Preview request container.</param>
        /// <param name="warnings">out parameter filled with one ore more warnings.</param>
        /// <returns>True if one ore more warnings are available, else false.</returns>
        public bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings)
        {
            warnings = null;
            return false;
        }

        /// <summary>
        /// Returns the default preview port.
        /// </summary>
        /// <returns>The <see cref="InputPort"/>.</returns>
        public InputPort GetPreviewInputPort()
        {
            return InputPorts[1];
        }

        public PreviewLayerDescription[] PreviewLayers()
        {
            return new List<PreviewLayerDescription>(2) 
            { 
                new PreviewLayerDescription
                {
                    Id = SpinePathPreviewResult,
                    Name = "Spines",
                    Description = "Preview only the detected spines.",
                    Type = PreviewLayerType.Blob
                },
                new PreviewLayerDescription
                {
                    Id = SpineTracerPreviewResult,
                    Name = "Result",
                    Description = "Preview the traces combined with the spines.",
                    Type = PreviewLayerType.Trace,
                },
            }.ToArray();
        }

        public PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor)
        {
            // No preview is made while the adapter state lies beyond Finished or without a
            // pipeline.
            if (Adapter == null || Adapter.State > OperationState.Finished || Pipeline == null)
                return null;

            if (!InputPorts[0].IsConnected || !InputPorts[1].IsConnected)
                return null;

            var objectExtent = InputPorts[0].Extent.Clone();
            objectExtent.CroppedBounds = Bounds4D.TransformToExtent(previewRequest.PreviewBounds, GetPreviewInputPort().Extent, objectExtent);

            VoxelStorage previewVoxelStorage = null;
            
			try
			{
                var channels = GetNecessaryChannels().ToArray();
                if(channels == null)
                {
                    return null;
                }

                try
                {
                    // Opening or validating the preview storage falls back to the missing-channel
                    // result on any failure. The finally block below closes the storage on every
                    // path.
                    previewVoxelStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(InputPorts[1], channels);							
					if (AnalysisValidation.CheckInputStorage(previewVoxelStorage).IsError)
						return PreviewResult.MissingChannelInput(this);

					if(AnalysisValidation.CheckChannels(previewVoxelStorage, channels).IsError)
						return PreviewResult.MissingChannelInput(this);
				}
				catch
                {
                    return PreviewResult.MissingChannelInput(this);
                }

                // minimize computational effort for 2D preview
                ZoomedVoxelStorage zoomedPreviewVoxelStorage;
                Extent extent;
                if (SupportsPreviewScaling)
                    PreviewUtils.CreateZoomedPreviewInput(previewVoxelStorage, previewRequest, out zoomedPreviewVoxelStorage, out extent);
                else
                    PreviewUtils.CreatePreviewInput(previewVoxelStorage, previewRequest, out zoomedPreviewVoxelStorage, out extent);

				var previewResult = new PreviewResult(PreviewLayers(), extent, PreviewType.ImageToObject, !previewRequest.Provide3DPreview);

				var sourceTraces = GetInputStorage<ObjectStorage>(0);
                if (sourceTraces == null)
                {
                    previewResult.Errors.Add("Missing traces input.");
                    return previewResult;
                }

                var roi = Bounds4D.TransformToExtent(previewResult.Extent.CroppedBounds, previewResult.Extent, previewRequest.ObjectBounds);

                var spineTracerInput = new SpineTracerInput
				{
					InputTracesObjectStorage = sourceTraces,
					InputTracesObjectTags = InputPorts[0].GetObjectTags(),
					OutputObjectStorage = sourceTraces,
					WorkingExtent = extent,
					WorkingObjectExtent = objectExtent,
					PreviewResult = previewResult,
                    CalculatePreview = true,
					PreviewObjectROI = roi,
                    Is3DPreview = previewRequest.Provide3DPreview,
                    InputChannels = InputPorts[1].Channels.Select(c => new ChannelIdentifierWithComponent(StorageFactory.GetChannelIdentifier(InputPorts[1], c), c.Component)).ToArray(),
					InputVoxelStorage = zoomedPreviewVoxelStorage
                };

                if (RequiresSpineObjectInput())
				{
                    if (!InputPorts[2].IsConnected)
                    {
                        return previewResult;
                    }

                    spineTracerInput.InputSpinesObjectStorage = GetInputStorage<ObjectStorage>(2);
                    spineTracerInput.InputSpinesObjectTags = InputPorts[2].GetObjectTags();
                    if (spineTracerInput.InputSpinesObjectStorage == null)
                    {
                        previewResult.Errors.Add("Missing spines segments input.");
                        return previewResult;
                    }
                }
                else if (RequiresProbabilityMapInput())
                {
                    if (!InputPorts[3].IsConnected)
                    {
                        return previewResult;
                    }

                    // The probability map is read from the same zoomed preview storage, which is
                    // opened with the union of image and map channels from GetNecessaryChannels.
                    spineTracerInput.ProbabilityMapVoxelStorage = zoomedPreviewVoxelStorage;
                    spineTracerInput.ProbabilityMapChannel = InputPorts[3].Channels.Select(c => new ChannelIdentifierWithComponent(StorageFactory.GetChannelIdentifier(InputPorts[3], c), c.Component)).FirstOrDefault();
					if (spineTracerInput.ProbabilityMapVoxelStorage == null)
					{
						previewResult.Errors.Add("Missing probability map input.");
						return previewResult;
					}
				}

                Bounds4D dataBounds = extent.CroppedBounds;
                if (!previewRequest.Provide3DPreview)
                {
                    // For a 2D preview, planes are added above and below the requested slice
                    // according to AccuracyInZ. Example: 40 planes with accuracy 0.1 add 4 planes
                    // on each side; accuracy 0 adds none and triggers the 2D-only warning below.
                    int zExpansion = (int)(extent.CompleteBounds.SizeZ * previewRequest.AccuracyInZ);
                    int possibleMinZ = dataBounds.Z1 - zExpansion;
                    int possibleMaxZ = dataBounds.Z2 + zExpansion;

                    var usableBounds = VoxelStorageUtil.GetUsableDataBoundsForChannels(zoomedPreviewVoxelStorage, channels);
                    // check if the preview bounds lies whithin the available data: we need to preview z = previewResult.Extent.CroppedBounds.Z1 as well
                    if (possibleMaxZ < usableBounds.Z1 || usableBounds.Z2 < possibleMinZ)
                        return previewResult;

                    usableBounds.Z1 = Math.Max(possibleMinZ, usableBounds.Z1);
                    usableBounds.Z2 = Math.Min(possibleMaxZ, usableBounds.Z2);

                    zoomedPreviewVoxelStorage.MaxUsableBounds = usableBounds;

                    // need an additional plane in each direction for calculation of skeleton
                    dataBounds.Z1 = dataBounds.Z1 - zExpansion;
                    dataBounds.Z2 = dataBounds.Z2 + zExpansion;
                }

                var toPreview = PreviewUtils.GetBoundsToPreview(zoomedPreviewVoxelStorage, channels);
                Bounds4D intersection;
				if (Bounds4D.Intersects(toPreview, dataBounds, out intersection))
				{
                    //Used for the progress monitor
                    var workingExtent = extent.Clone();
					workingExtent.CroppedBounds = intersection;
					spineTracerInput.WorkingExtent = workingExtent;

                    //objectbounds are different to voxelstorage
                    ApplyROI(spineTracerInput.WorkingExtent, spineTracerInput.WorkingObjectExtent);

					// publish preview result
					string outputTag = OutputPorts[0].Extent?.ObjectTags?.FirstOrDefault()?.Name;
                    var tracePublisher = new PreviewTracePublisher(meshing, spineTracerInput.OutputObjectStorage, previewRequest.ObjectBounds, spineTracerInput.PreviewResult, outputTag, SpineTracerPreviewResult);
                    // Runs the same core as a full run, but publishes into the preview result
                    // rather than the output storage.
                    RunCore(spineTracerInput, tracePublisher, monitor);
                }

				if(!previewRequest.Provide3DPreview && previewRequest.AccuracyInZ == 0)
                {
                    if(SpineTracingMethod == SpineTracingMethods.UseSpineSegments)
                    {
                        previewResult.Warnings.Add("The preview is calculated in 2D only. \nIf you don't see proper connections to the spine segments, drag the \"Performance\" slider more to the right.");
                    }
                    else
                    {
                        previewResult.Warnings.Add("The preview is calculated in 2D only. It will not be accurate regarding shape and connectivity.\nDrag the \"Performance\" slider to the right to use more planes for preview calculation.");
                    }
                }

                // The Spines layer is filled from the Result layer, so it only holds spines whose
                // traces were published.
                foreach (var o in previewResult.LayerObjects[SpineTracerPreviewResult])
					previewResult.LayerObjects[SpinePathPreviewResult].Add(ExtractSpinesForPreview(((TraceObject)o)));

				return previewResult;
            }
			catch (Exception ex)
			{
				var logger = AnalysisCore.LoggerFactory.CreateLogger(GetType());
				logger.LogError(AnalysisEventIds.OperationsTracing_SpineTracerPreviewFailed, ex, "Spine Tracer Preview failed.");
				return null;
			}
			finally
			{
				previewVoxelStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
			}
		}

		/// <summary>
		/// Builds a copy of the trace that holds only the spine components reached by
		/// connections, each extended by its connection path. This copy is used for the spine-only
		/// preview layer.
		/// </summary>
		private StorageObject ExtractSpinesForPreview(TraceObject trace)
		{
			var newTrace = new TraceObject
			{
				Id = trace.Id,
				Geometries = trace.Geometries,
				Bounds = trace.Bounds,
				ScopeID = trace.ScopeID,
				Tags = trace.Tags,
                Name = trace.Name
			};
			var tLayout = new TraceLayout();
			newTrace.Layout = tLayout;
			tLayout.Id = trace.Layout.Id;
			tLayout.TraceObject = newTrace;
			tLayout.Trace = new Trace(TraceType.Branch);

			var spineComps = new List<TraceComponent>();
            // get support points of connection edge and add it to the spine
            foreach (var connection in trace.Layout.Trace.ComponentConnections)
            {
                // in case of neurons the traces component is at endComponent
                // in case of neurites the traces component is at startComponent
                if (connection.EndComponent.Type == SemanticType.Spine)
                {
                    var usedSpines = new TraceComponent(connection.EndComponent.Id, connection.EndComponent.Type, 0, 0)
                    {
                        Nodes = (TraceNode[])connection.EndComponent.Nodes.Clone(),
                        Edges = (TraceEdge[])connection.EndComponent.Edges.Clone()
                    };

                    // Without supporting points the spine is added without a connecting edge. With
                    // them, the first point becomes a new start node and the remaining points
                    // become the edge's intermediate points.
                    if (connection.SupportingPoints.Length > 0)
                    {
                        // create the source node of the spine from the first support point
                        var startNodeOfSpine = new TraceNode(((TraceBase)connection.StartNode).Id, connection.SupportingPoints.First(), NodeType.Start, 0, 0);
                        // create edge from the source node to the first node of the spine
                        var connectingEdge = new TraceEdge(((TraceBase)connection).Id, startNodeOfSpine, connection.EndNode, false, connection.SupportingPoints.Skip(1).ToArray(), 0, 0);
                        // add everything to the new spine
                        usedSpines.Nodes = usedSpines.Nodes.Concat(new TraceNode[] { startNodeOfSpine }).ToArray();
                        usedSpines.Edges = usedSpines.Edges.Concat(new TraceEdge[] { connectingEdge }).ToArray();
                    }

                    spineComps.Add(usedSpines);
                }
            }

            tLayout.Trace.Components = spineComps.ToArray();
			return newTrace;
		}

        /// <summary>
        /// Maps the cropped bounds of source into target coordinates using the ratio of complete
        /// sizes per axis. Lower edges are rounded with the true flag and upper edges with false.
        /// The time range of target is kept.
        /// </summary>
        private void ApplyROI(Extent source, Extent target)
        {
            // restrict deepD3 output image to preview roi on x, y
            double sx = (double)target.CompleteBounds.SizeX / source.CompleteBounds.SizeX;
            double sy = (double)target.CompleteBounds.SizeY / source.CompleteBounds.SizeY;
            double sz = (double)target.CompleteBounds.SizeZ / source.CompleteBounds.SizeZ;
            target.CroppedBounds = new Bounds4D
            {
                X1 = RegionMaskOperations.Zoom(source.CroppedBounds.X1, source.CompleteBounds.X1, target.CompleteBounds.X1, sx, true),
                X2 = RegionMaskOperations.Zoom(source.CroppedBounds.X2, source.CompleteBounds.X1, target.CompleteBounds.X1, sx, false),
                Y1 = RegionMaskOperations.Zoom(source.CroppedBounds.Y1, source.CompleteBounds.Y1, target.CompleteBounds.Y1, sy, true),
                Y2 = RegionMaskOperations.Zoom(source.CroppedBounds.Y2, source.CompleteBounds.Y1, target.CompleteBounds.Y1, sy, false),
                Z1 = RegionMaskOperations.Zoom(source.CroppedBounds.Z1, source.CompleteBounds.Z1, target.CompleteBounds.Z1, sz, true),
                Z2 = RegionMaskOperations.Zoom(source.CroppedBounds.Z2, source.CompleteBounds.Z1, target.CompleteBounds.Z1, sz, false),
                T1 = target.CroppedBounds.T1,
                T2 = target.CroppedBounds.T2,
            };
        }

        #endregion

        public bool RequiresSpineObjectInput()
		{
            return m_settings.SpineTracingMethod == SpineTracingMethods.UseSpineSegments;
		}

        public bool RequiresProbabilityMapInput()
        {
            return m_settings.SpineTracingMethod == SpineTracingMethods.UseProbabilityMap;
        }

		/// <summary>
		/// Loading settings also restores the name pattern and port requirements, since both depend
		/// on the loaded method.
		/// </summary>
		public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
		{
			m_settings = LoadJsonSettings(json, errorHandler, () => SpineTracerSettings.CreateDefault());
			m_objectNamePattern = m_settings.ObjectNamePattern;

            UpdatePortSettings();
		}

		public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
		{
			// The current name pattern is copied into the settings before serializing, so edits
			// made through the base class are saved.
			m_settings.ObjectNamePattern = m_objectNamePattern;
			element.InnerText = JsonConvert.SerializeObject(m_settings);
		}

        #region Operation Members

        public override string NoValidInputMessage
        {
            get
            {
                var msg = DefaultNoValidInputMessage;
                if (InputPorts[0] == null || !IsPortConnectionValid(InputPorts[0]))
                {
                    msg += Environment.NewLine + TracingUtil.ApplyTextWrapping(TracesInputPortMessage);
                }

                if (SpineTracingMethod == SpineTracingMethods.UseSpineSegments)
                {
                    if (InputPorts[2] == null || !IsPortConnectionValid(InputPorts[2]))
                    {
                        msg += Environment.NewLine + TracingUtil.ApplyTextWrapping(SpinesInputPortMessage);
                    }
                }
                return msg;
            }
        }

		public override OperationResult Configure()
		{
            OperationResult result = base.Configure();
			if (result.IsError)
				return result;

            if (!InputPorts[0].IsConnected || InputPorts[0].Extent == null)
                return OperationResult.Error("No trace input");
            if (!InputPorts[1].IsConnected || InputPorts[1].Extent == null)
                return OperationResult.Error("No image input data");

            if (RequiresSpineObjectInput())
            {
                if (!InputPorts[2].IsConnected || InputPorts[2].Extent == null)
                {
                    return OperationResult.Error("No spine input");
                }
            }

            if (RequiresProbabilityMapInput())
            {
                if (!InputPorts[3].IsConnected || InputPorts[3].Extent == null)
                {
                    return OperationResult.Error("No probability map input");
                }
            }

            // The output carries a single new tag named after the operation, coloured per tag.
            var tagBuilder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);
            tagBuilder.AddNew(Name, GetOutputObjectTypes(), TracingColorModes, ColorMode.PerTag, Color.Cyan, false, true);

            OutputPorts[0].Extent.ObjectTags = tagBuilder.ToArray();

            var inputExtent = InputPorts[1].Extent;
            var minPixelSize = inputExtent.PixelSize.Minimum;
            var maxPixelSize = Math.Max(Math.Max(inputExtent.PixelSize.X, inputExtent.PixelSize.Y), inputExtent.PixelSize.Z);

            var minLength = MaxSpineLength;
            // The upper limit scales with the finest pixel size. Example: 128 voxels at 0.1 µm
            // allow at most 12.8 µm.
            var maxLength = MaxSpineLengthInVoxels * minPixelSize;

            if (MaxSpineLength > maxLength)
            {
                return OperationResult.Error("The max. spine length (" + Length.Micrometers(MaxSpineLength).AsUnitValue().StringValue + ") has to be equal to or less than " + Length.Micrometers(maxLength).AsUnitValue().StringValue + " on data with the current pixel size.");
            }

            // minLength holds the configured maximum spine length; a spine shorter than one pixel
            // cannot be resolved, so this is rejected.
            if (minLength < minPixelSize)
            {
                return OperationResult.Error("The max. spine length (" + Length.Micrometers(MaxSpineLength).AsUnitValue().StringValue + ") is smaller than the pixel size (" + Length.Micrometers(minPixelSize).AsUnitValue().StringValue + "). Adjust either the pixel size or the max. spine length.");
            }

            // validate spine parameter settings
            if (HeadThreshold < 0.0 || HeadThreshold > 1.0)
            {
                return OperationResult.Error("The threshold has to be within [0 - 100%].");
            }

            if (MaxOverlap < 0.0 || MaxOverlap > 1.0)
            {
                return OperationResult.Error("The max. overlap has to be within [0 - 100%].");
            }

            // validate AI assisted method requirements
            if (SpineTracingMethod == SpineTracingMethods.AIAssisted)
            {
				try
                {
                    // The model path is stored here and later handed to the extractor settings, so
                    // Configure must run before RunCore for the AI-assisted method. Any exception
                    // while resolving the path is reported as a missing model.
                    m_deepD3ModelPath = TracingUtil.GetDeepD3ModelPath();
                    if(!File.Exists(m_deepD3ModelPath))
                    {
						return OperationResult.Error("The deepD3 model used by AI-assisted method is missing.");
					}
				}
                catch
                {
					return OperationResult.Error("The deepD3 model used by AI-assisted method is missing.");
				}

                // warn the user that cpu usage might take a long time.
                var cudaPreferences = AnalysisCore.Preferences.GetPreferences<CudaPreferences>();
                if (!cudaPreferences.EffectiveUseCudaONNX())
                {
                    result += OperationResult.Warning("GPU acceleration is not active (see “Preferences - Machine Learning”). The computation may take a long time.");
                }
            }

            // The head size range is only checked when the filter is used; the spine-segment
            // method never applies it, matching the SpineHeadFilter setting passed to the
            // extractor.
            if(HeadSizeFilterActive && SpineTracingMethod != SpineTracingMethods.UseSpineSegments)
            {
                if(HeadSizeFilterRange.UpperValue <= HeadSizeFilterRange.LowerValue)
                {
					return OperationResult.Error("The upper value of the head size range should be greater than the lower value.");
				}
            }

            // A pixel size of 1 µm or more only produces a warning; the run is not blocked.
            if (maxPixelSize >= 1)
            {
                result += OperationResult.Warning("The results might not be correct. The pixel size of the data (" + Length.Micrometers(maxPixelSize).AsUnitValue().StringValue + ") seems unusual for neurons.\nPlease verify the pixel size (main menu 'Data > Pixel Size'). After changing the pixel size you have to re-run the pipeline.");
            }

            return result;
		}

		public override void CreateOutputStorages()
		{
			var port = OutputPorts[0];
            var storage = StorageFactory.CreateObjectStorage(Adapter, null, port.Extent);
            port.Storage = storage;
        }

        protected override int[] GetOutputObjectTypes(int index = 0)
		{
            return new int[] { 50 };
        }

		protected override OperationResult RunCore(IProgressMonitor monitor)
        {
            var input = new SpineTracerInput
			{
				InputTracesObjectStorage = GetInputStorage<ObjectStorage>(0),
				InputTracesObjectTags = InputPorts[0].GetObjectTags(),
				OutputObjectStorage = GetOutputStorage<ObjectStorage>(0),
				WorkingObjectExtent = InputPorts[0].Extent.Clone(),
                CalculatePreview = false
			};

			// The output storage must be opened before UpdateSettings is called on it; reusing an
			// earlier result storage with the pipeline id as filename depends on this.
			if (input.InputTracesObjectStorage == null)
				return OperationResult.Error("Missing input.");

			// If the document already has been analyzed with the same pipeline, the result storage has 
			// the pipeline id as filename, but a different data guid. Cool!
			// The result storage must be opened before storage "UpdateSettings" is called.
			if (input.OutputObjectStorage == null)
				return OperationResult.Error("Missing output.");
			// The output storage takes its naming from this operation in UpdateSettings, so the
			// pattern is set to "$n" for that call and restored right after. Published traces
			// therefore keep the full neuron name instead of a generated one.
			m_objectNamePattern = "$n"; //preserver whole name
			input.OutputObjectStorage.UpdateSettings(this);
			m_objectNamePattern = m_settings.ObjectNamePattern;

            // get input voxel storage for calculation of spine probabilities and head sizes
            input.InputVoxelStorage = GetInputStorage<VoxelStorage>(1);
            input.InputChannels = InputPorts[1].Channels.Select(c => new ChannelIdentifierWithComponent(StorageFactory.GetChannelIdentifier(InputPorts[1], c), c.Component)).ToArray();
            input.WorkingExtent = InputPorts[1].Extent.Clone();

            if (input.InputVoxelStorage == null)
                return OperationResult.Error("Missing input.");

            if (RequiresSpineObjectInput())
			{
                input.InputSpinesObjectStorage = GetInputStorage<ObjectStorage>(2);
                input.InputSpinesObjectTags = InputPorts[2].GetObjectTags();

                if (input.InputSpinesObjectStorage == null)
                {
                    return OperationResult.Error("Missing input.");
                }
            }
            else if (RequiresProbabilityMapInput())
            {
                input.ProbabilityMapVoxelStorage = GetInputStorage<VoxelStorage>(3);
                input.ProbabilityMapChannel = InputPorts[3].Channels.Select(c => new ChannelIdentifierWithComponent(StorageFactory.GetChannelIdentifier(InputPorts[3], c), c.Component)).FirstOrDefault();

                if (input.ProbabilityMapVoxelStorage == null)
                {
                    return OperationResult.Error("Missing probability map input.");
                }
            }

            return RunCore(input, new TracePublisher(), monitor);
        }

        /// <summary>
        /// In probability-map mode the image channels and the map channels are merged without
        /// duplicates, so one preview storage can serve both.
        /// </summary>
        private IEnumerable<ChannelIdentifier> GetNecessaryChannels()
        {
            if (RequiresProbabilityMapInput())
            {
                HashSet<ChannelIdentifier> channels = [];

                var voxelImageChannels = StorageFactory.GetChannelIdentifiers(InputPorts[1], InputPorts[1].Channels);
                channels.UnionWith(voxelImageChannels);

                if (InputPorts[3].IsConnected && InputPorts[3].Channels != null && InputPorts[3].Channels.Length > 0)
                {
                    var probChannel = StorageFactory.GetChannelIdentifiers(InputPorts[3], InputPorts[3].Channels);
                    channels.UnionWith(probChannel);
                }

                return channels.ToArray();
            }
            else
            {
                return StorageFactory.GetChannelIdentifiers(InputPorts[1], InputPorts[1].Channels);
            }
        }
    
        private OperationResult RunCore(SpineTracerInput input, ObjectPublisher tracePublisher, IProgressMonitor monitor)
        {
            UsageLogEntry?.AddSettings(new { SpineTracingMethod = m_settings.SpineTracingMethod.ToString() });

            // Each time point gets 5 progress units: 0.5 for collecting neurons, 4 for extraction,
            // 0.4 for publishing and 0.1 for finishing the frame. Frames without neurons report
            // all 5 at once, so the total still matches.
            monitor.BeginTask(input.WorkingObjectExtent.CroppedBounds.SizeT * 5);

            FindObjectIdSelection sel = new FindObjectIdSelection();
            sel.X1 = input.WorkingObjectExtent.CroppedBounds.X1;
            sel.X2 = input.WorkingObjectExtent.CroppedBounds.X2;
            sel.Y1 = input.WorkingObjectExtent.CroppedBounds.Y1;
            sel.Y2 = input.WorkingObjectExtent.CroppedBounds.Y2;
            sel.Z1 = input.WorkingObjectExtent.CroppedBounds.Z1;
            sel.Z2 = input.WorkingObjectExtent.CroppedBounds.Z2;
            sel.T = input.WorkingObjectExtent.CroppedBounds.T1;
			sel.ObjectTypes = new int[] { 50 };

            // search only objects that where previously created by the Neuron Tracer operation.
            sel.Tags = input.InputTracesObjectTags;
            // Restricts the search to objects of the connected pipeline result. Different object
            // storages can share a scope id, so the tags above are still needed to narrow the
            // match.
            sel.ScopeId = input.InputTracesObjectStorage.ScopeID;		// Only search in used pipeline results
			// note: different object storages from multiple data sources can have the same scope id 

			var pixelSize = input.OutputObjectStorage.Extent.PixelSize;
            ISpineExtractor extractor;
            switch (m_settings.SpineTracingMethod)
			{
                case SpineTracingMethods.UseSpineSegments:
                    extractor = new ExternalSpineExtractor();
                    break;
                case SpineTracingMethods.AIAssisted:
                    extractor = new DLSpineExtractor();
                    break;
                case SpineTracingMethods.UseProbabilityMap:
                    extractor = new ProbabilityMapSpineExtractor();
                    break;
                default:
					return OperationResult.Error("Unsupported spine tracing method.");
			}

			extractor.Settings = new SpineExtractionSettings
			{
				MaxSpineLength = m_settings.MaxSpineLength,
				MaxOverlap = m_settings.MaxOverlap,
				HeadThreshold = m_settings.HeadThreshold,
				ModelFilePath = m_deepD3ModelPath,
                ClassIndex = 0,
                SpineHeadFilter = m_settings.HeadSizeFilterActive && m_settings.SpineTracingMethod != SpineTracingMethods.UseSpineSegments ? m_settings.HeadSizeFilterRange : null
			};

            for (int t = input.WorkingObjectExtent.CroppedBounds.T1; t <= input.WorkingObjectExtent.CroppedBounds.T2; ++t)
			{
				// Make a single call for each time frame for better resource utilization.
				var a = new TraceEditSession("Analysis"); // the edit session holds nothing to dispose
				{
					a.Open((calnera.browser.Document)input.InputTracesObjectStorage.Document, calnera.browser.image.DocumentStorageType.Analysis, input.InputTracesObjectStorage.Scope);
					a.DisableHistory();

					var neurons = new List<NeuronEditSupport>();
					using (var objStore = input.InputTracesObjectStorage.Factory.CreateStore())
					{
						// The same selection object is reused for every frame; only T changes, so
						// the spatial bounds, tags and scope stay fixed for the whole run.
						sel.T = t;
                        foreach (long id in ObjectStoreHelper.FindObjectIds(objStore, sel))
							neurons.Add(a.GetNeuronEditSupport(id));
					}

					if (monitor.IsCanceled)
						return OperationResult.Canceled();

					// The trace edit session has all the neuron from a single time point.
					// Each neuron is a single (potentially branched) object. If we had a nuclei tracker, then we would 
					// also like to pass nuclei objects.
					if (neurons.Count == 0)
					{
						monitor.Worked(5);
						continue; // No objects for a given time frame.
					}

					monitor.Worked(0.5);

					tracePublisher.BeginFrame(input.OutputObjectStorage, t, new SubProgressMonitor(monitor));
					try
					{
                        // Converts the object time index to the voxel time index. The two extents
                        // can start at different T1 values, so t is shifted by the difference.
                        // Example: object T1 = 0, voxel T1 = 2 and t = 1 give globalT = 3.
                        int globalT= t + input.WorkingExtent.CroppedBounds.T1 - input.WorkingObjectExtent.CroppedBounds.T1;
						OperationResult extractResult = extractor.ExtractSpines(a, input, globalT, PreviewLayers(), new SubProgressMonitor(monitor, 4));
						if (!extractResult.IsOk)
							return extractResult;

						StorageObject[] neuronObjects = new StorageObject[neurons.Count];
						var options = new ParallelOptions()
						{
							CancellationToken = monitor.Token,
						};
						// Each iteration writes only its own slot of neuronObjects, so the array
						// needs no locking. Cancellation through monitor.Token surfaces as
						// OperationCanceledException and is turned into a canceled result below.
						Parallel.For(0, neurons.Count, options, i =>
						{
							var neuron = neurons[i]; // neurons have already trace edit support, no need to use convert

							// publish the neurons with the new spine traces in their branches.

							var trace = new TraceObject
							{
								Name = neuron.ObjectName,
								Layout = new TraceLayout
								{
									Trace = neuron.Trace.Trace
								}
							};

							// geometries not necessary for publishing
							trace.Bounds.T1 = t;
							trace.Bounds.T2 = t;
							trace.Geometries = new List<Geometry>(1)
							{
								new BoundingBoxGeometry(trace.Layout.GetBounds(pixelSize.X, pixelSize.Y, pixelSize.Z))
							};

							trace.UpdateBounds();

							// provide segments as children for better rendering
							trace.Children = neuron.Trace.Trace.GetReferenceObjectIds().Select(id => new SegmentObject { Id = id }).ToList<StorageObject>();

							neuronObjects[i] = trace;
						});

						extractResult += tracePublisher.Process(neuronObjects, new StorageObject[0], input.OutputObjectStorage, new SubProgressMonitor(monitor, 0.4));
						if (!extractResult.IsOk)
							return extractResult;
					}
					catch (OperationCanceledException)
					{
						return OperationResult.Canceled();
					}
					finally
					{
						// FinishFrame runs even when extraction fails or is canceled, so every
						// BeginFrame on the publisher is paired with a FinishFrame.
						tracePublisher.FinishFrame(input.OutputObjectStorage, t, new SubProgressMonitor(monitor, 0.1));
					}
				}
			}

            return OperationResult.Ok();

        }
		#endregion

	}

}
