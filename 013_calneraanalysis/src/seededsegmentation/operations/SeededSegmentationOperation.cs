using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.utils;
using calnera.analysis.preview;
using calnera.analysis.regiongrowing;
using calnera.analysis.seededsegmentation.regiongrowing;
using calnera.analysis.seededsegmentation.seeding;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.publishers;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;
using NullErrorHandler = calnera.ImageAbstraction.NullErrorHandler;
using NullProgressMonitor = calnera.ImageAbstraction.NullProgressMonitor;

namespace calnera.analysis.seededsegmentation.operations;

[Operation("calnera.analysis.segmentation.SeededRegionGrowing", Name = "Seeded Region Growing",
	CategoryId = "operation.category.segmentation", HelpId = 1045)]
public class SeededSegmentationOperation : SegmentationOperationBase, IPreviewAwareOperation, IRegionGrowingOperation
{
	private SRGSettings m_settings;
	private const int DefaultMaximumDistance = 255;

	private ObjectTagIdentifier m_resultTag;
	private ObjectTagIdentifier m_seedTag;

	#region Ctor

	public SeededSegmentationOperation(OperationDescriptor descriptor)
		: base(descriptor)
	{
		CreateInputPort("Image2", StorageType.Memory);
		m_settings = SRGSettings.CreateDefault();
	}

	#endregion Ctor

	#region Parameter
	[Scriptable] public SeedingType SeedingMethod
	{
		get { return m_settings.SeedingMethod; }
		set
		{
			if (SeedingMethod != value)
			{
				m_settings.SeedingMethod = value;
				OnPropertyChanged(nameof(SeedingMethod));
			}
		}
	}

	[Scriptable] public InputId SeedingChannel
	{
		get => InputPorts[0].Channels?.FirstOrDefault();
		set { if (SeedingChannel != value) { InputPorts[0].SetConnection(value); } }
	}

	[Scriptable] public double SeedDetection
	{
		get => SplitSensitivityConverter.ToSplitSensitivity(m_settings.SeedDetection);
		set
		{
			if (SeedDetection != value)
			{
				double threshold = SplitSensitivityConverter.ToLevel(value);
				m_settings.SeedDetection = threshold;
				OnPropertyChanged(nameof(SeedDetection));
			}
		}
	}
	
	[Scriptable] public bool SizeFilterActive
	{
		get { return m_settings.SizeFilterActive; }
		set
		{
			if (SizeFilterActive != value)
			{
				m_settings.SizeFilterActive = value;
				OnPropertyChanged(nameof(SizeFilterActive));
			}
		}
	}

	[Scriptable] public UnitRangeSetting SizeFilter
	{
		get { return m_settings.SizeFilter; }
		set
		{
			if (SizeFilter != value)
			{
				m_settings.SizeFilter = value;
				OnPropertyChanged(nameof(SizeFilter));
			}
		}
	}

	[Scriptable] public RegionGrowingType RGMethod
	{
		get { return m_settings.RGMethod; }
		set
		{
			if (RGMethod != value)
			{
				m_settings.RGMethod = value;
				OnPropertyChanged(nameof(RGMethod));
			}
		}
	}

	/// <summary>The second input port feeds the region growing.</summary>
	public InputPort RGInputPort => InputPorts[1];

	[Scriptable] public InputId RGChannel
	{
		get => InputPorts[1].Channels?.FirstOrDefault();
		set { if (RGChannel != value) { InputPorts[1].SetConnection(value); } }
	}

	[Scriptable] public bool MaskSeeds
	{
		get { return m_settings.MaskSeeds; }
		set
		{
			if (MaskSeeds != value)
			{
				m_settings.MaskSeeds = value;
				OnPropertyChanged(nameof(MaskSeeds));
			}
		}
	}

	[Scriptable] public double MaximumDistance
	{
		get { return m_settings.MaximumDistance; }
		set
		{
			if (MaximumDistance != value)
			{
				m_settings.MaximumDistance = value;
				OnPropertyChanged(nameof(MaximumDistance));
			}
		}
	}
	
	[Scriptable] public double Threshold
	{
		get { return m_settings.Threshold; }
		set
		{
			if (Threshold != value)
			{
				m_settings.Threshold = value;
				OnPropertyChanged(nameof(Threshold));
			}
		}
	}
	
	[Scriptable] public bool LowContrastBorders
	{
		get { return m_settings.LowContrastBorders; }
		set
		{
			if (LowContrastBorders != value)
			{
				m_settings.LowContrastBorders = value;
				OnPropertyChanged(nameof(LowContrastBorders));
			}
		}
	}
	
	[Scriptable] public override ConnectivityType Connectivity
	{
		get => m_settings.Connectivity;
		set
		{
			if (Connectivity != value)
			{
				m_settings.Connectivity = value;
				OnPropertyChanged(nameof(Connectivity));
				RaiseGeneralSegmentationSettingsChanged();
			}
		}
	}
	
	[Scriptable] public override bool PerformPlaneWise
	{
		get { return m_settings.PerformPlaneWise; }
		set
		{
			if (PerformPlaneWise != value)
			{
				m_settings.PerformPlaneWise = value;
				OnPropertyChanged(nameof(PerformPlaneWise));
				RaisePlaneWiseSettingsChanged();
				SupportsPreviewAccuracyChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	[Scriptable] public override bool AllowHoles
	{
		get { return m_settings.AllowHoles; }
		set
		{
			if (AllowHoles != value)
			{
				m_settings.AllowHoles = value;
				OnPropertyChanged(nameof(AllowHoles));
				RaiseGeneralSegmentationSettingsChanged();
			}
		}
	}

	#endregion

	protected override ObjectOperationType OperationType => ObjectOperationType.Segmentation;

	#region Events
	public event EventHandler SupportsPreviewAccuracyChanged;
	#endregion Events

	#region IPreviewAwareOperation
	public bool RequiresAdditionalPlanesFor2DPreview => !PerformPlaneWise;
	public bool SupportsPreviewScaling => true;
	public bool FiltersParts => false;
	bool IPreviewAwareOperation.SupportsPreviewRecoloring => true;

	public virtual bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings)
	{
		warnings = null;
		return false;
	}

	#endregion IPreviewAwareOperation

	#region Settings

	public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
	{
		m_settings = LoadJsonSettings<SRGSettings>(json, errorHandler, SRGSettings.CreateDefault);
		m_objectNamePattern = m_settings.ObjectNamePattern;
	}

	public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
	{
		m_settings.ObjectNamePattern = m_objectNamePattern;
		element.InnerText = JsonConvert.SerializeObject(m_settings);
	}

	public override OperationResult Configure()
	{
		m_resultTag = null;
		m_seedTag = null;

		var result = base.Configure();
		if (result.IsError)
		{
			return result;
		}

		var outputExtent = OutputPorts[0].Extent;
		if (outputExtent == null)
		{
			return OperationResult.Error("Invalid pipeline configuration.");
		}

		var outputType = GetOutputObjectTypes();

		var builder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);
		m_resultTag = builder.AddNew(Adapter.Name, outputType, SourceColorModes, ColorMode.Random, Color.Cyan, false, true);
		m_seedTag = builder.AddNew(Adapter.Name + " Seeds", outputType, SourceColorModes, ColorMode.Random, Color.Cyan, true, false);
		outputExtent.ObjectTags = builder.ToArray();

		var port = InputPorts[0];
		if (!port.IsConnected)
		{
			return OperationResult.Error("no input data");
		}

		var extent = port.Extent;
		if (extent == null)
		{
			return OperationResult.Error("no input data");
		}

		var channels = GetNecessaryChannels();

		if (channels == null || channels.Count() == 0)
		{
			return OperationResult.Error("Invalid channel selection.");
		}

		if (m_settings.SizeFilterActive)
		{
			if (m_settings.SizeFilter.LowerValue >= m_settings.SizeFilter.UpperValue)
			{
				return OperationResult.Error("Minimum size has to be less than maximum size.");
			}
			if (m_settings.SizeFilter.LowerValue < 0)
			{
				return OperationResult.Error("Minimum size has to be at least 0.");
			}
		}

		if (m_settings.SeedDetection < 0)
		{
			return OperationResult.Error("Seed Detection has to be equal to or larger than 0 %.");
		}
		if (m_settings.SeedDetection > 1)
		{
			return OperationResult.Error("Seed Detection has to be equal to or lower than 100 %.");
		}
		// The smallest pixel edge is taken from X and Y, and Z joins only when the run is 3D, so
		// plane-wise runs are not limited by a coarse Z spacing.
		var voxelOutline = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
		if (ExecutesIn3D(extent))
		{
			voxelOutline = Math.Min(voxelOutline, extent.PixelSize.Z);
		}
		// Upper limit on the distance is 255 voxels of the smallest pixel edge, e.g. a 0.2 µm
		// smallest edge allows at most 255 * 0.2 = 51 µm; the lower limit is one such voxel edge.
		var maxDist = DefaultMaximumDistance * voxelOutline;
		if (m_settings.MaximumDistance > maxDist)
		{
			return OperationResult.Error("Max. distance has to be equal to or less than " + calnera.units.Length.Micrometers(maxDist).AsUnitValue().StringValue);
		}
		if (m_settings.MaximumDistance < voxelOutline)
		{
			return OperationResult.Error("Max. distance has to be at least " + calnera.units.Length.Micrometers(voxelOutline).AsUnitValue().StringValue);
		}

		return result;
	}

	#endregion Settings

	#region Run

	protected override OperationResult RunCore(IProgressMonitor monitor)
	{
		var channels = GetNecessaryChannels();
		if (channels == null || channels.Count() == 0) { return OperationResult.Error("No channels to filter selected."); }

		var inputVoxelStorage = StorageFactory.GetInputVoxelStorage(InputPorts[0], channels);
		var validationResult = AnalysisValidation.CheckInputStorage(inputVoxelStorage);
		if (validationResult.IsError) return validationResult;

		var inputObjectStorage = StorageFactory.CreateObjectStorage(inputVoxelStorage, inputVoxelStorage.Extent);

		var outputObjectStorage = GetOutputStorage<ObjectStorage>(0);

		var data = new RegionGrowingInput
		{
			InputVoxelStorage = inputVoxelStorage,
			InputObjectStorage = inputObjectStorage,
			OutputObjectStorage = inputObjectStorage,
			WorkingExtent = InputPorts[0].Extent.Clone()
		};

		try
		{
			validationResult = AnalysisValidation.CheckChannels(data.InputVoxelStorage, channels);
			if (validationResult.IsError) return validationResult;
			validationResult = AnalysisValidation.CheckOutputStorage(outputObjectStorage);
			if (validationResult.IsError) return validationResult;

			PrepareRun(out var seeding, out var regionGrowing, out var creator, out var publisher);

			var seedingWork = seeding.RequiredWorkAmount(data.WorkingExtent, 0);
			var regionGrowingWork = regionGrowing.RequiredWorkAmount(data.WorkingExtent, 0);
			var workPerPosition = 0.03 + seedingWork + regionGrowingWork;

			var cb = data.WorkingExtent.CroppedBounds;
			var outputPosition = outputObjectStorage.Extent.CroppedBounds;

			// Total work is one frame's cost per time point; each frame spends 0.03 on publishing
			// and hole closing (0.005 + 0.01 + 0.005 + 0.01) plus the seeding and region-growing
			// shares.
			monitor.BeginTask("Segmenting", data.WorkingExtent.CroppedBounds.SizeT * workPerPosition);
			// The output time index advances in step with the input time index, so output frame T1
			// + k receives input frame cb.T1 + k even when the two bounds start at different T.
			for (int t = cb.T1; t <= cb.T2; t++, outputPosition.T1++)
			{
				try
				{
					publisher.BeginFrame(outputObjectStorage, outputPosition.T1, new SubProgressMonitor(monitor, 0.005));
					data.WorkingExtent.CroppedBounds = data.WorkingExtent.CroppedBounds.SetT(t);
					// Seeding and region growing write into the temporary input object storage;
					// only finalized objects go into the output storage, so the target is switched
					// back after each publish step.
					data.OutputObjectStorage = inputObjectStorage;

					var result = seeding.Run(data, new SubProgressMonitor(monitor, seedingWork));
					if (!result.IsOk)
					{
						return result;
					}
					
					// A frame with no seeds skips region growing and publishing, but BeginFrame
					// and FinishFrame still run so the frame is opened and closed in the output.
					if (seeding.Results.Count() > 0)
					{
						// Seeds are published under their own tag before region growing; the tag
						// override is reset afterwards so the grown regions keep the default
						// result tag.
						if (m_seedTag != null)
						{
							data.OutputObjectStorage = outputObjectStorage;
							creator.Finalize(data, t, seeding.Results.ToList(), out var seedStorageObjects, new SubProgressMonitor(monitor, 0.0));
							if (monitor.IsCanceled)
							{
								return OperationResult.Canceled();
							}
							publisher.OverrideObjectTag = m_seedTag;
							publisher.Process(seedStorageObjects, new List<StorageObject>(), outputObjectStorage, new SubProgressMonitor(monitor, 0.0));
							data.OutputObjectStorage = inputObjectStorage;
							publisher.OverrideObjectTag = null;
						}

						result = regionGrowing.Run(data, seeding.Results, new SubProgressMonitor(monitor, regionGrowingWork));
						if (!result.IsOk)
						{
							return result;
						}
						
						creator.CloseHoles(regionGrowing.Results.ToList(), out var closedResults, new SubProgressMonitor(monitor, 0.01));
						if (monitor.IsCanceled) { return OperationResult.Canceled(); }

						data.OutputObjectStorage = outputObjectStorage;
						creator.Finalize(data, t, closedResults, out var storageObjects, new SubProgressMonitor(monitor, 0.005));
						if (monitor.IsCanceled) { return OperationResult.Canceled(); }

						publisher.Process(storageObjects, new List<StorageObject>(), outputObjectStorage, new SubProgressMonitor(monitor, 0.01));
					}
					
					publisher.FinishFrame(outputObjectStorage, outputPosition.T1, new SubProgressMonitor(monitor, 0.0));

					if (monitor.IsCanceled)
					{
						return OperationResult.Canceled();
					}
				}
				finally
				{
					seeding.Clear();
					regionGrowing.Clear();
				}
			}

			return OperationResult.Ok();
		}
		finally
		{
			inputVoxelStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
			inputObjectStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
		}
	}

	/// <summary>
	/// Builds fresh seeding, region-growing, creator and publisher instances from the current
	/// settings; seeding reads input port 0 and region growing reads input port 1.
	/// </summary>
	private void PrepareRun(out ISeeding seeding, out IRegionGrowing regionGrowing, out ObjectCreator creator, out ObjectStoragePublisher publisher)
	{
		seeding = new RGSeeding(InputPorts[0], m_settings);
		regionGrowing = new WatershedBasedRegionGrowing(InputPorts[1], m_settings);
		creator = new SegmentObjectCreator();
		creator.AllowHoles = m_settings.AllowHoles;
		publisher = new ObjectStoragePublisher();
	}
	#endregion Run

	#region IPreviewAwareOperation
	public InputPort GetPreviewInputPort()
	{
		return GetPrimaryInputPort();
	}

	public PreviewLayerDescription[] PreviewLayers()
	{
		PrepareRun(out var seeding, out var regionGrowing, out _, out _);
		return PreviewUtils.JoinDescriptions(
			new[]
			{
				PreviewLayerDescription.ChangeLastLayerToSegmentation(seeding.PreviewLayers),
				PreviewLayerDescription.ChangeLastLayerToSegmentation(regionGrowing.PreviewLayers)
			}, new[] { "Seeding.", "RegionGrowing." }, new[] { "Seeding ", "Region Growing " });
	}

	public PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor)
	{
		var logger = Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger(AnalysisCore.LoggerFactory, GetType());
		// No preview is produced before the pipeline is validated, or once the operation is past
		// that state, or while the seeding input is unconnected.
		if (Adapter == null || Adapter.State > OperationState.Validated || Pipeline == null || !InputPorts[0].IsConnected)
		{
			return null;
		}

		var channels = GetNecessaryChannels()?.ToArray();
		if (channels == null) return null;

		var result = OperationResult.Ok();
		VoxelStorage inputStorage = null;
		ObjectStorage outputStorage = null;
		try
		{
			try
			{
				inputStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(InputPorts[0],
					channels);
				if (AnalysisValidation.CheckInputStorage(inputStorage).IsError)
				{
					return PreviewResult.MissingChannelInput(this);
				}

				if (AnalysisValidation.CheckChannels(inputStorage, channels).IsError)
				{
					return PreviewResult.MissingChannelInput(this);
				}
			}
			catch
			{
				return PreviewResult.MissingChannelInput(this);
			}

			PrepareRun(out var seeding, out var regionGrowing, out var creator, out var publisher);
			
			PreviewUtils.CreateZoomedPreviewInput(inputStorage, previewRequest, out var zoomedStorage,
				out var zoomedExtent);

			// Do not use pre-existing meshes
			outputStorage = StorageFactory.CreateObjectStorage((VoxelStorage)zoomedStorage, zoomedStorage.Extent);

			var previewResults = new[] {
				new PreviewResult(PreviewLayerDescription.ChangeLastLayerToSegmentation(seeding.PreviewLayers), zoomedExtent, PreviewType.Preview2D, !previewRequest.Provide3DPreview),
				new PreviewResult(PreviewLayerDescription.ChangeLastLayerToSegmentation(regionGrowing.PreviewLayers), zoomedExtent, PreviewType.Preview2D, !previewRequest.Provide3DPreview) };

			var initialStorageBounds = zoomedExtent.CroppedBounds;

			if (!previewRequest.Provide3DPreview)
			{
				// add additional planes if necessary
				var seedOverlap = seeding.GetOverlapInZ(zoomedStorage.Extent.PixelSize, zoomedStorage.Extent.PixelType);
				var rgOverlap = regionGrowing.GetOverlapInZ(zoomedStorage.Extent.PixelSize, zoomedStorage.Extent.PixelType);
				// In a 2D preview of a 3D run, extra planes above and below are added so seeding
				// and growing see their Z neighbourhood; the larger of the two overlaps is scaled
				// by the requested Z accuracy.
				var additionalPlanesInZ =
					PerformPlaneWise || previewRequest.Provide3DPreview ? 0 : (int)(Math.Max(seedOverlap, rgOverlap) * previewRequest.AccuracyInZ);
				var idealZRangeMin = zoomedExtent.CroppedBounds.Z1 - additionalPlanesInZ;
				var idealZRangeMax = zoomedExtent.CroppedBounds.Z2 + additionalPlanesInZ;
				var usableBounds = zoomedStorage.GetUsableDataBoundsForChannels(channels);
				// If the widened Z range does not touch the usable data at all, no preview is
				// possible.
				if (idealZRangeMax < usableBounds.Z1 || usableBounds.Z2 < idealZRangeMin)
				{
					// No possibility to match the desired number of planes
					return null;
				}

				// The widened Z range is clipped to the usable data so the storage never reads
				// planes that are not present.
				usableBounds.Z1 = Math.Max(idealZRangeMin, usableBounds.Z1);
				usableBounds.Z2 = Math.Min(idealZRangeMax, usableBounds.Z2);
				zoomedStorage.MaxUsableBounds = usableBounds;
				
				// Only seeding works on the widened bounds; region growing keeps the original
				// zoomed bounds.
				initialStorageBounds.Z1 -= additionalPlanesInZ;
				initialStorageBounds.Z2 += additionalPlanesInZ;
			}

			var bounds = PreviewUtils.GetBoundsToPreview(zoomedStorage, channels);
			Bounds4D seedingBoundsToProcess = default, regionGrowingBoundsToProcess = default;

			// Both stages must intersect the previewable data and be small enough to calculate;
			// otherwise the empty preview layers are still returned.
			if (Bounds4D.Intersects(bounds, initialStorageBounds, ref seedingBoundsToProcess) && PreviewUtils.SafeToCalculate(seedingBoundsToProcess, previewResults[0]) &&
			    Bounds4D.Intersects(bounds, zoomedExtent.CroppedBounds, ref regionGrowingBoundsToProcess) &&
			    PreviewUtils.SafeToCalculate(regionGrowingBoundsToProcess, previewResults[1]))
			{
				var previewOutputExtent = zoomedExtent.Clone();
				previewOutputExtent.CroppedBounds = seedingBoundsToProcess;

				var data = new RegionGrowingInput
				{
					InputVoxelStorage = zoomedStorage,
					InputObjectStorage = outputStorage,
					OutputObjectStorage = outputStorage,
					WorkingExtent = previewOutputExtent,
					CalculatePreview = true,
					StorePreviewVoxelData = !previewRequest.Provide3DPreview
				};

				monitor.BeginTask("Calculating Preview", 1);

				try
				{
					data.PreviewResult = previewResults[0];
					result = seeding.Run(data,
						new SubProgressMonitor(monitor, 0.3));
					if (!result.IsOk) { return null; }

					result = PublishPreviewResults(
						previewRequest, m_seedTag?.Name, inputStorage.Extent.FindChannel(SeedingChannel), data, creator, seeding.Results,
						seeding.FilteredResults, new SubProgressMonitor(monitor, 0.1));
					if (!result.IsOk) { return null; }

					// With no seeds the region-growing layers stay empty, as in the full run.
					if (seeding.Results.Count() > 0)
					{
						previewOutputExtent.CroppedBounds = regionGrowingBoundsToProcess;
						data.PreviewResult = previewResults[1];
						result = regionGrowing.Run(data, seeding.Results,
							new SubProgressMonitor(monitor, 0.5));
						if (!result.IsOk) { return null; }

						creator.CloseHoles(regionGrowing.Results.ToList(), out var closedResults,
							new SubProgressMonitor(monitor, 0.01));

						result = PublishPreviewResults(
							previewRequest, m_resultTag?.Name, inputStorage.Extent.FindChannel(RGChannel), data, creator, closedResults,
							regionGrowing.FilteredResults, new SubProgressMonitor(monitor, 0.1));
						if (!result.IsOk) { return null; }
					}
				}
				finally
				{
					seeding.Clear();
					regionGrowing.Clear();
				}
			}

			return PreviewUtils.JoinResults(previewResults, new[] { "Seeding." , "RegionGrowing."}, new[] { "Seeding ", "Region Growing " });
		}
		catch (Exception ex)
		{
			logger.LogError(AnalysisEventIds.OperationsRegionGrowing_SeededSegmentationPreviewFailed, ex, "SeededSegmentation Preview failed.");
			return null;
		}
		finally
		{
			inputStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
			outputStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
		}
	}

	/// <summary>
	/// Finalizes the kept masks and the filtered masks separately so the preview can show both,
	/// then replaces the "Result" layers of the current preview result.
	/// </summary>
	public static OperationResult PublishPreviewResults(
		PreviewRequest previewRequest,
		string outputTag,
		ChannelIdentifier channel,
		SegmentationInput input,
		ObjectCreator creator,
		IEnumerable<RegionMask3D> masks,
		IEnumerable<RegionMask3D> filteredMasks,
		IProgressMonitor monitor)
	{
		// Objects are stamped with the first time point of the preview bounds.
		var result = creator.Finalize(input, previewRequest.PreviewBounds.T1, masks.ToList(),
			out var outputParts,
			new SubProgressMonitor(monitor, 0.5));
		if (monitor.IsCanceled)
		{
			return OperationResult.Canceled();
		}

		if (!result.IsOk)
		{
			return result;
		}

		result = creator.Finalize(input, previewRequest.PreviewBounds.T1, filteredMasks.ToList(),
			out var outputPartsFiltered,
			new SubProgressMonitor(monitor, 0.5));
		if (monitor.IsCanceled)
		{
			return OperationResult.Canceled();
		}

		if (!result.IsOk)
		{
			return result;
		}

		// Old "Result" layers are cleared first so repeated previews do not pile up layers.
		input.PreviewResult.ClearLayers("Result");
		var publisher = new PreviewObjectPublisher(AnalysisCore.Meshing, input.OutputObjectStorage,
			previewRequest.ObjectBounds, input.PreviewResult, outputTag, "Result",
			previewRequest.Provide3DPreview);
		result = publisher.Process(outputParts, outputPartsFiltered, input.OutputObjectStorage, new SubProgressMonitor(monitor, 0.5));
		if (!result.IsOk)
		{
			return result;
		}

		return monitor.Result();
	}

	#endregion IPreviewAwareOperation

	/// <summary>
	/// Union of the channels from both input ports; a channel used for both seeding and region
	/// growing appears only once.
	/// </summary>
	private ISet<ChannelIdentifier> GetNecessaryChannels()
	{
		HashSet<ChannelIdentifier> result = new();
		result.UnionWith(StorageFactory.GetChannelIdentifiers(InputPorts[0], InputPorts[0].Channels));
		result.UnionWith(StorageFactory.GetChannelIdentifiers(InputPorts[1], InputPorts[1].Channels));
		return result;
	}
}
