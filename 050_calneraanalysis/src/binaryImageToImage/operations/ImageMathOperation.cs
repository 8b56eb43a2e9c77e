/*
 * Runs pixel arithmetic on voxel data, either between each selected channel and a second channel
 * or a constant, or between each plane or time point and a reference plane, time point or average
 * taken from the same channel. All settings live in one CalculationsSettings object. Property
 * setters write to it and call UpdateFilter, which keeps Filter in step: a
 * ChannelMathImageToImageFilter for Channel and Constant modes, a PlaneFrameMathFilter for
 * TimePoint and Plane modes. The overridden hooks check the configuration, size the working
 * extent, and build a BinaryImageToImageProcessor or PlaneFrameProcessor that is then pointed at
 * each channel pair. When the color range is not kept and rescaling is not automatic,
 * CreateImageProcessor leaves a MinMaxGatherer in m_minMaxGatherer, which SetColorRangeToCustom
 * reads and then releases.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.ImageAbstraction;
using calnera.analysis.binaryImageToImage.filters;
using calnera.analysis.binaryImageToImage.processing;
using calnera.processing.settings;
using System.Runtime.CompilerServices;
using System.Xml;
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace calnera.analysis.binaryImageToImage.operations
{
	[Operation(ImageMathOperation.Id, Name = "Image Math", CategoryId = "operation.category.voxel", HelpId = 1077)]
	public class ImageMathOperation : ImageOperation<ImageFilter>
	{
		public const string Id = "calnera.analysis.voxel.ImageMath";

		public const int MaxNumberOfReferences = 32;

		/// <summary>
		/// Holds every value behind the scriptable properties except the secondary channel.
		/// LoadJsonSettings replaces the whole object, SaveSettings serializes it, and UpdateFilter
		/// copies it into the active filter.
		/// </summary>
		private CalculationsSettings m_settings;

		public override bool PerformPlaneWise
		{
			// Always plane-wise, and the setter ignores assignments, so callers cannot turn
			// plane-wise processing off; the constructor also forces the strategy flag to true.
			get { return true; }
			set {}
		}

		public override bool CreateNewChannels
		{
			get { return m_settings.CreateNewChannels; }
			set
			{
				// Comparing through the getter and returning early avoids raising PropertyChanged
				// when nothing changed.
				if (CreateNewChannels != value)
				{
					m_settings.CreateNewChannels = value;
					OnPropertyChanged("CreateNewChannels");
				}
			} 
		}

		public override VoxelOperationOutputMode OutputMode
		{
			get { return m_settings.OutputMode; }
			set
			{
				if (OutputMode != value)
				{
					m_settings.OutputMode = value;
					OnPropertyChanged("OutputMode");
				}
			}
		}

		public override string OutputFilePath
		{
			get { return m_settings.OutputFilePath; }
			set
			{
				if (OutputFilePath != value)
				{
					m_settings.OutputFilePath = value;
					OnPropertyChanged("OutputFilePath");
				}
			}
		}


		[Scriptable(Name = "Mode")]
		public CalculationMode CalculationMode
		{
			get { return m_settings.CalculationMode; }
			set
			{
				// UpdateFilter runs before the notification, so listeners already see the new
				// filter and the new required state of the second port. Switching between the
				// Channel/Constant and TimePoint/Plane families swaps the Filter instance.
				if (CalculationMode == value) return;
				m_settings.CalculationMode = value;
				UpdateFilter();
				OnPropertyChanged("CalculationMode");
			}
		}

		[Scriptable(Name = "Action")]
		public CalculationType CalculationType
		{
			get { return m_settings.CalculationType; }
			set
			{
				if (CalculationType == value) return;
				m_settings.CalculationType = value;
				UpdateFilter();
				OnPropertyChanged("CalculationType");
			}
		}

		[Scriptable(Name = "Secondary Channel")]
		public InputId SecondaryChannel
		{
			get
			{
				// The secondary channel is the first channel connected to the second input port,
				// which the constructor creates as "Image2"; it is null when that port reports no
				// channels.
				var channelIds = this.InputPorts[1].Channels;
				return channelIds == null ? null : channelIds.FirstOrDefault();
			}
			set
			{
				if (SecondaryChannel == value) return;
				// The value goes onto the port connection, not into m_settings, and the filter is
				// not rebuilt.
				InputPorts[1].SetConnection(value);
			}
		}

		[Scriptable(Name = "Constant")]
		public double Constant
		{
			get { return m_settings.Constant; }
			set
			{
				if (Constant == value) return;
				m_settings.Constant = value;
				UpdateFilter();
				OnPropertyChanged("Constant");
			}
		}

		[Scriptable]
		public ReferenceType Reference
		{
			get { return m_settings.Reference; }
			set
			{
				// Reference and ReferenceOffset do not call UpdateFilter because neither filter
				// carries them; they are read only in Configure, the preview warnings and when the
				// PlaneFrameProcessor is built.
				if(Reference == value) return;
				m_settings.Reference = value;
				OnPropertyChanged("Reference");
			}
		}

		[Scriptable]
		public int ReferenceOffset
		{
			get { return m_settings.ReferenceOffset; }
			set
			{
				if (ReferenceOffset == value) return;
				m_settings.ReferenceOffset = value;
				OnPropertyChanged("ReferenceOffset");
			}
		}

		[Scriptable]
		public RescaleType RescaleType
		{
			get { return m_settings.RescaleType; }
			set
			{
				if (RescaleType == value) return;
				m_settings.RescaleType = value;
				UpdateFilter();
				OnPropertyChanged("RescaleType");
			}
		}

		[Scriptable]
		public double RescaleOffset
		{
			get { return m_settings.RescaleOffset; }
			set
			{
				if (RescaleOffset == value) return;
				m_settings.RescaleOffset = value;
				UpdateFilter();
				OnPropertyChanged("RescaleOffset");
			}
		}

		[Scriptable]
		public double RescaleFactor
		{
			get { return m_settings.RescaleFactor; }
			set
			{
				if (RescaleFactor == value) return;
				m_settings.RescaleFactor = value;
				UpdateFilter();
				OnPropertyChanged("RescaleFactor");
			}
		}

		[Scriptable]
		public bool MaintainColorRange
		{
			get { return m_settings.MaintainColorRange; }
			set
			{
				if (MaintainColorRange == value) return;
				m_settings.MaintainColorRange = value;
				UpdateFilter();
				OnPropertyChanged("MaintainColorRange");
			}
		}

		public ImageMathOperation(OperationDescriptor descriptor) : base(descriptor)
		{
			// This becomes InputPorts[1], which UpdateFilter, SecondaryChannel and
			// GetAllRequiredInputChannels address by index. It therefore has to exist before
			// UpdateFilter runs.
			var port2 = CreateInputPort("Image2", StorageType.Voxel);
			port2.SupportsMultiComponentChannels = true;

			// m_settings must be assigned before UpdateFilter, which reads every filter value from
			// it.
			m_settings = CalculationsSettings.CreateDefault();
			Strategy.PerformPlaneWise = true;
			UpdateFilter();
		}

		#region Overrides of DisplayOperation

		public override string ChannelNamePattern
		{
			get { return RenameChannelsTransform.OperationNamePattern; }
		}

		public override bool CanPerformIn3D
		{
			get { return false; }
		}

		public override bool RequiresAdditionalPlanesFor2DPreview
		{
			get { return false; }
		}

		protected override bool UsePreviewCropping
		{
			get { return false; }
		}

		#region Overrides of ImageOperation

		public override bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings)
		{
			// Only the plane and time point modes can produce an empty preview from reference
			// placement, so the other modes report nothing.
			if (CalculationMode == CalculationMode.Channel || CalculationMode == CalculationMode.Constant)
			{
				warnings = null;
				return false;
			}

			var warningList = new List<string>();
			// Starts from the primary port's cropped bounds and narrows them to the bounds that
			// actually hold data when a preview storage can be opened. Any failure keeps the
			// cropped bounds, and the storage is closed in every case.
			var bounds = this.GetPrimaryInputPort().Extent.CroppedBounds;
			VoxelStorage voxelStorage = null;
			try
			{
				var channels = GetAllRequiredInputChannels();
				voxelStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(GetPrimaryInputPort(), channels, false);
				bounds = voxelStorage.GetUsableDataBoundsForChannels(channels);
			}
			catch
			{
				// eat
			}
			finally
			{
				voxelStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
			}

			var mathOverTime = CalculationMode == CalculationMode.TimePoint;
			switch (Reference)
			{
				case ReferenceType.Absolute:
					var referenceDim = mathOverTime ? bounds.SizeT : bounds.SizeZ;
					if (ReferenceOffset <= 0 || ReferenceOffset > referenceDim + 1)
					{
						warningList.Add($"Reference {(mathOverTime ? "time point" : "plane")} is outside of available bounds. The output is empty.");	
					}
					else if (CalculationType == CalculationType.Subtract || CalculationType == CalculationType.AbsoluteDifference)
					{
						if (mathOverTime)
						{
							// The absolute offset is 1-based from the start of the data range. For
							// example, with T1 = 4 and ReferenceOffset = 3, the reference is time
							// point 6. Subtracting a time point from itself gives zero, so a
							// preview showing exactly that time point is empty.
							int referencePlane = bounds.T1 + (ReferenceOffset - 1); 
							if (previewRequest.PreviewBounds.T1 == referencePlane && previewRequest.PreviewBounds.T2 == referencePlane)
							{
								warningList.Add($"Reference time point is shown. The output is empty.");	
							}
						}
						else //plane offset
						{
							int referencePlane = bounds.Z1 + (ReferenceOffset - 1); 
							if (previewRequest.PreviewBounds.Z1 == referencePlane && previewRequest.PreviewBounds.Z2 == referencePlane)
							{
								warningList.Add($"Reference plane is shown. The output is empty.");	
							}
						}
					}
					break;
				case ReferenceType.Relative:
					// The preview range is shifted back by the offset to find the reference range;
					// a negative offset shifts forward. For example, with preview Z1 = Z2 = 2,
					// offset 5 and data Z1 = 0, the reference is plane -3. That lies before the
					// range, so a warning is added.
					var fromZ = (mathOverTime ? previewRequest.PreviewBounds.T1 : previewRequest.PreviewBounds.Z1) - ReferenceOffset;
					var toZ = (mathOverTime ? previewRequest.PreviewBounds.T2 : previewRequest.PreviewBounds.Z2) - ReferenceOffset;
					var rangeStart = mathOverTime ? bounds.T1 : bounds.Z1;
					var rangeEnd = mathOverTime ? bounds.T2 : bounds.Z2;
					if (toZ < rangeStart || fromZ > rangeEnd)
					{
						warningList.Add($"Reference {(mathOverTime ? "time point" : "plane")} is outside of available bounds. The output is empty.");	
					}
					break;
				// Averaging references raise no preview warnings here.
				case ReferenceType.MovingAverage:
				case ReferenceType.AbsoluteAverage:
					break;
			}

			warnings = warningList.ToArray();
			return warningList.Count > 0;
		}

		#endregion

		#endregion

		/// <summary>
		/// The second port is required only when a channel supplies the second operand. An existing
		/// filter of the right type is reused, so a change within one mode family only updates
		/// values, while a change of family installs a new filter.
		/// </summary>
		protected void UpdateFilter()
		{
			//set input visibility
			InputPorts[1].MustBeConnected = CalculationMode == CalculationMode.Channel;

			switch (CalculationMode)
			{
				case CalculationMode.Channel:
				case CalculationMode.Constant:
					var filter = Filter as ChannelMathImageToImageFilter;
					if (filter == null) Filter = filter = new ChannelMathImageToImageFilter();

					filter.CalculationType = m_settings.CalculationType;
					filter.Constant = m_settings.Constant;
					// Constant and Channel modes share one filter; Input2Type tells it whether the
					// second operand comes from image data or from Constant.
					filter.Input2Type = CalculationMode == CalculationMode.Channel ? InputType.Data : InputType.Constant;
					filter.RescaleType = m_settings.RescaleType;
					filter.RescaleFactor = m_settings.RescaleFactor;
					filter.RescaleOffset = m_settings.RescaleOffset;

					filter.MaintainColorRange = m_settings.MaintainColorRange;
					break;
				case CalculationMode.TimePoint:
				case CalculationMode.Plane:
					var planeFrameFilter = Filter as PlaneFrameMathFilter;
					if (planeFrameFilter == null) Filter = planeFrameFilter = new PlaneFrameMathFilter();

					planeFrameFilter.CalculationType = m_settings.CalculationType;

					planeFrameFilter.RescaleType = m_settings.RescaleType;
					planeFrameFilter.RescaleFactor = m_settings.RescaleFactor;
					planeFrameFilter.RescaleOffset = m_settings.RescaleOffset;

					planeFrameFilter.MaintainColorRange = m_settings.MaintainColorRange;
					break;
				default:
					// Modes outside the four handled cases throw, and the same guard is repeated
					// in every mode switch below.
					throw new NotImplementedException("Unknown calculation mode: " + CalculationMode);
			}
		}

		public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
		{
			// No property setters run when settings are loaded, so the filter has to be
			// synchronised explicitly afterwards. The factory supplies the defaults when the JSON
			// cannot be used.
			m_settings = LoadJsonSettings(json, errorHandler, CalculationsSettings.CreateDefault);
			UpdateFilter();
		}

		public override void SaveSettings(XmlElement element, SerializationContext context)
		{
			// The JSON written here as inner text is the form that LoadJsonSettings reads back.
			element.InnerText = JsonConvert.SerializeObject(m_settings);
		}

		#region Overrides of ImageOperation

		/// <summary>
		/// Returns at the first finding, in this order: base error, missing input, zero rescale
		/// factor, constant-mode checks, reference checks, and finally the division rounding check.
		/// Later problems stay hidden until earlier ones are resolved.
		/// </summary>
		public override OperationResult Configure()
		{
			var result = base.Configure();
			if (result.IsError)
			{
				return result;
			}

			var extent = GetPrimaryInputPort()?.Extent;
			if (extent == null)
			{
				return OperationResult.Error("Missing input");
			}

			if (RescaleType == RescaleType.ByFactor && RescaleFactor == 0.0)
			{
				return OperationResult.Warning("Rescaling with a factor of 0 will lead to an empty output.");
			}

			if (CalculationMode == CalculationMode.Constant)
			{
				switch (CalculationType)
				{
					case CalculationType.Divide:
						if (Constant == 0.0)
						{
							return OperationResult.Warning("Division by 0 will lead to an empty output.");
						}
						break;
					case CalculationType.Subtract:
						if (Constant == 0.0)
						{
							return OperationResult.Warning("Subtracting 0 will not change the data.");
						}
						break;
					case CalculationType.Sum:
						if (Constant == 0.0)
						{
							return OperationResult.Warning("Adding 0 will not change the data.");
						}
						break;
					case CalculationType.Multiply:
						if (Constant == 0.0)
						{
							return OperationResult.Warning("Multiplication with 0 will lead to an empty output.");
						}
						break;
					case CalculationType.Minimum:
						// Bgr96Float is excluded, so a zero minimum only warns for the other pixel
						// types.
						if (Constant == 0.0 && extent.PixelType != PixelType.Bgr96Float)
						{
							return OperationResult.Warning("A minimum with 0 will lead to an empty output.");
						}
						break;
					case CalculationType.Maximum:
						var maxConstant = double.PositiveInfinity;
						// The limit comes from the component type. For example, Gray8 caps at 255,
						// so a constant of 300 makes the maximum exceed any stored value. Other
						// component types leave the limit at infinity and never warn.
						switch (extent.PixelType.Info().ComponentType)
						{
							case PixelType.Gray8:
								maxConstant = byte.MaxValue;
								break;
							case PixelType.Gray16:
								maxConstant = ushort.MaxValue;
								break;
							case PixelType.Gray32:
								maxConstant = uint.MaxValue;
								break;
						}
						if (Constant > maxConstant)
						{
							return OperationResult.Warning($"A maximum with {Constant} will lead to an empty output.");
						}
						break;
				}

				// Even when no constant check fires, integer division without rescaling still gets
				// its rounding warning.
				return CheckDivisionScaling(result);
			}

			if (CalculationMode == CalculationMode.Channel)
			{
				return CheckDivisionScaling(result);
			}

			//time point and plane offset
			var bounds = GetPrimaryInputPort().Extent.CroppedBounds;
			VoxelStorage voxelStorage = null;
			try
			{
				var channels = GetAllRequiredInputChannels();
				voxelStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(GetPrimaryInputPort(), channels, false);
				bounds = voxelStorage.GetUsableDataBoundsForChannels(channels);
			}
			catch
			{
				// eat
			}
			finally
			{
				voxelStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
			}

			var mathOverTime = CalculationMode == CalculationMode.TimePoint;
			// The reference dimension is the number of time points for TimePoint mode and the
			// number of planes for Plane mode; the offset is compared against it below.
			var referenceDim = mathOverTime ? bounds.SizeT : bounds.SizeZ;

			var offset = ReferenceOffset;
			switch (Reference)
			{
				case ReferenceType.Absolute:
					if (offset < 1)
					{
						return OperationResult.Error($"Reference {(mathOverTime ? "time point" : "plane")} is outside of available bounds. The output will be empty.");	
					}
					offset--;
					break;
				case ReferenceType.Relative:
					if (offset == 0)
					{
						return OperationResult.Warning($"{(mathOverTime ? "Time Point" : "Plane")} offset has to be different than 0. The output will be empty.");
					}
					// Only the size of a relative shift matters for the bounds test. For example,
					// offset -12 with SizeZ = 10 gives 12, which reaches the check below and
					// warns.
					offset = Math.Abs(offset);
					break;
				case ReferenceType.MovingAverage:
				case ReferenceType.AbsoluteAverage:
					// For the averaging references the offset is the number of planes or time
					// points averaged. For example, 5 with SizeT = 3 triggers the averaging
					// warning below.
					if (offset <= 0)
					{
						return OperationResult.Error($"Average calculation needs at least {1} {(mathOverTime ? "time points" : "planes")}. The output will be empty.");
					}
					break;
			}

			if (Reference == ReferenceType.Absolute)
			{
				offset--;
			}

			if (offset >= referenceDim)
			{
				switch (Reference)
				{
					case ReferenceType.Absolute:
						return OperationResult.Warning($"Reference {(mathOverTime ? "time point" : "plane")} is outside of available bounds. The output will be empty.");
					case ReferenceType.Relative:
						return OperationResult.Warning($"{(mathOverTime ? "Time Point" : "Plane")} offset is larger than available bounds. The output will be empty.");
					case ReferenceType.MovingAverage:
					case ReferenceType.AbsoluteAverage:
						return OperationResult.Warning($"Average calculation needs at least {offset} {(mathOverTime ? "time points" : "planes")}.");
				}
			}

			return CheckDivisionScaling(result);
		}

		/// <summary>
		/// Only integer pixel types are checked, Bgr96Float being treated as the fractional one.
		/// Dividing without rescaling there loses the fraction, so a warning replaces the fallback;
		/// in every other case the fallback result passes through unchanged.
		/// </summary>
		protected OperationResult CheckDivisionScaling(OperationResult fallbackResult)
		{
			if (GetPrimaryInputPort().Extent.PixelType == PixelType.Bgr96Float)
			{
				return fallbackResult;
			}

			if (CalculationType != CalculationType.Divide)
			{
				return fallbackResult;
			}

			if (RescaleType == RescaleType.None)
			{
				return OperationResult.Warning("Integer based pixel types do not support positions after the decimal point.\nConsider using a rescaling type different than none to counter rounding issues.");
			}

			return fallbackResult;
		}

		protected override ChannelIdentifier[] GetAllRequiredInputChannels()
		{
			// A null result means there are no channels to process: either none are selected, or
			// the filter needs a second operand and none is connected.
			if (Channels == null || Channels.Length == 0)
			{
				return null;
			}

			var binaryFilter = Filter as BinaryImageToImageFilter;
			if (binaryFilter != null && binaryFilter.NeedsSecondInput)
			{
				//there  has to be a second channel to have any data at all
				if (SecondaryChannel == null) return null;

				// only process the required channels, this avoids doing work when there will be no output on either channel
				return StorageFactory.GetChannelIdentifiers(this.InputPorts[0], Channels.Union(new[] { SecondaryChannel })).ToArray();
			}
			return StorageFactory.GetChannelIdentifiers(InputPorts[0], Channels).ToArray();
		}

		/// <summary>
		/// Each run builds a new processor from the current Filter and settings.
		/// </summary>
		protected override IProcessor CreateImageProcessor(VoxelStorage inputStorage, VoxelStorage outputStorage)
		{
			switch (CalculationMode)
			{
				case CalculationMode.Channel:
				case CalculationMode.Constant:
					var binaryProcessor = new BinaryImageToImageProcessor()
					{
						Filter = this.Filter as BinaryImageToImageFilter,
						InputStorage = inputStorage,
						OutputStorage = outputStorage,
						Input2Channel = inputStorage.Extent.Channels.FirstOrDefault(ch => ch.Id == SecondaryChannel?.Id),
					};
					if (!MaintainColorRange && RescaleType != RescaleType.Automatically)
					{
						// The gatherer is kept in the field so that SetColorRangeToCustom can
						// apply the gathered range to the output channels after processing.
						binaryProcessor.MinMaxGatherer = m_minMaxGatherer = new MinMaxGatherer(inputStorage.Extent);
					}
					return binaryProcessor;
				case CalculationMode.TimePoint:
				case CalculationMode.Plane:
					var extent = inputStorage.Extent;
					var mathOverTime = CalculationMode == CalculationMode.TimePoint;
					var planeFrameProcessor = new PlaneFrameProcessor()
					{
						Reference = Reference,
						MathOverTime = mathOverTime,
						ReferenceOffset = ReferenceOffset,
						Dim1 = mathOverTime ? extent.CroppedBounds.T1 : extent.CroppedBounds.Z1,
						Dim2 = mathOverTime ? extent.CroppedBounds.T2 : extent.CroppedBounds.Z2,

						Filter = this.Filter as PlaneFrameMathFilter,
						InputStorage = inputStorage,
						OutputStorage = outputStorage,
					};
					if (!MaintainColorRange && RescaleType != RescaleType.Automatically)
					{
						planeFrameProcessor.MinMaxGatherer = m_minMaxGatherer = new MinMaxGatherer(inputStorage.Extent);
					}
					return planeFrameProcessor;
				default:
					throw new NotImplementedException("Unknown calculation mode: " + CalculationMode);
			}
		}

		/// <summary>
		/// Preview processors get no output storage and no MinMaxGatherer, so previews never feed
		/// the custom color range.
		/// </summary>
		protected override IProcessor CreatePreviewImageProcessor(VoxelStorage inputStorage, PreviewResult previewResult)
		{
			switch (CalculationMode)
			{
				case CalculationMode.Channel:
				case CalculationMode.Constant:
					return new BinaryImageToImageProcessor()
					{
						Filter = this.Filter as BinaryImageToImageFilter,
						InputStorage = inputStorage,
						Input2Channel = inputStorage.Extent.Channels.FirstOrDefault(ch => ch.Id == SecondaryChannel?.Id),
						CalculatePreview = true,
						PreviewResult = previewResult,
					};
				case CalculationMode.TimePoint:
				case CalculationMode.Plane:
					// The range comes from the preview result's extent, so references are placed
					// within the previewed bounds rather than the full input.
					var extent = previewResult.Extent;
					var mathOverTime = CalculationMode == CalculationMode.TimePoint;
					return new PlaneFrameProcessor()
					{
						Reference = Reference,
						MathOverTime = mathOverTime,
						ReferenceOffset = ReferenceOffset,
						Dim1 = mathOverTime ? extent.CroppedBounds.T1 : extent.CroppedBounds.Z1,
						Dim2 = mathOverTime ? extent.CroppedBounds.T2 : extent.CroppedBounds.Z2,

						Filter = this.Filter as PlaneFrameMathFilter,
						InputStorage = inputStorage,
						CalculatePreview = true,
						PreviewResult = previewResult,
					};
				default:
					throw new NotImplementedException("Unknown calculation mode: " + CalculationMode);
			}
		}

		protected override Extent InitWorkingExtent(VoxelStorage inputStorage)
		{
			switch (CalculationMode)
			{
				case CalculationMode.Channel:
				case CalculationMode.Constant:
					return inputStorage.Extent;

				case CalculationMode.TimePoint:
				case CalculationMode.Plane:
					// The input extent is cloned so that it stays untouched. The stepping axis is
					// then collapsed to its first index; for example, Z 3..9 becomes 3..3.
					var extent = inputStorage.Extent.Clone();
					if (CalculationMode == CalculationMode.TimePoint)
					{
						extent.CroppedBounds = extent.CroppedBounds.SetT(extent.CroppedBounds.T1);
					}
					else
					{
						extent.CroppedBounds = extent.CroppedBounds.SetZ(extent.CroppedBounds.Z1);
					}
					return extent;

				default:
					throw new NotImplementedException("Unknown calculation mode: " + CalculationMode);
			}
		}

		protected override bool InitPreviewWorkingBounds(VoxelStorage inputStorage, Extent previewExtent, out Bounds4D workingBounds)
		{
			switch (CalculationMode)
			{
				case CalculationMode.Channel:
				case CalculationMode.Constant:
					// When a second channel is involved, the preview is limited to where that
					// channel has data; no overlap returns false, meaning there is nothing to
					// preview.
					if ((Filter as ChannelMathImageToImageFilter).NeedsSecondInput)
					{
						var secondaryChannel = inputStorage.Extent.Channels.FirstOrDefault(ch => ch.Id == SecondaryChannel.Id);
						return Bounds4D.Intersects(inputStorage.GetUsableDataBoundsForChannel(secondaryChannel), previewExtent.CroppedBounds, out workingBounds);
					}

					workingBounds = previewExtent.CroppedBounds;
					return true;

				case CalculationMode.TimePoint:
				case CalculationMode.Plane:
					// The usable data bounds of the processed channels must overlap the preview.
					// The result is then collapsed on the stepping axis, as in InitWorkingExtent.
					var toProcessChannels = Channels.Select(chRef => inputStorage.Extent.Channels.FirstOrDefault(ch=> ch.Id == chRef.Id)).ToArray();
					if (!Bounds4D.Intersects(inputStorage.GetUsableDataBoundsForChannels(toProcessChannels), previewExtent.CroppedBounds, out workingBounds))
					{
						return false;
					}

					if (CalculationMode == CalculationMode.TimePoint)
					{
						workingBounds = workingBounds.SetT(workingBounds.T1);
					}
					else
					{
						workingBounds = workingBounds.SetZ(workingBounds.Z1);
					}
					return true;

				default:
					throw new NotImplementedException("Unknown calculation mode: " + CalculationMode);
			}
		}

		/// <summary>
		/// The processor built earlier is reused and pointed at each input and output channel pair
		/// in turn.
		/// </summary>
		protected override void UpdateProcessor(IProcessor processor, ChannelIdentifier inputChannel, ChannelIdentifier outputChannel)
		{
			switch (CalculationMode)
			{
				case CalculationMode.Channel:
				case CalculationMode.Constant:
					(processor as BinaryImageToImageProcessor).Input1Channel = inputChannel;
					(processor as BinaryImageToImageProcessor).OutputChannel = outputChannel;
					break;
				case CalculationMode.TimePoint:
				case CalculationMode.Plane:
					(processor as PlaneFrameProcessor).InputChannel = inputChannel;
					(processor as PlaneFrameProcessor).OutputChannel = outputChannel;
					break;
				default:
					throw new NotImplementedException("Unknown calculation mode: " + CalculationMode);
			}
		}

		/// <summary>
		/// Set only by CreateImageProcessor, and cleared once SetColorRangeToCustom has consumed
		/// it.
		/// </summary>
		protected MinMaxGatherer m_minMaxGatherer;

		protected override void SetColorRangeToCustom(ChannelIdentifier[] outputChannels)
		{
			if (m_minMaxGatherer == null) return;

			var outputStorage = GetOutputStorage<VoxelStorage>(0);
			foreach (var outChannel in outputChannels)
			{
				var setting = outputStorage.GetChannelSettings(outChannel);
				var minMax = m_minMaxGatherer.GetMinMaxForChannel(outChannel);
				// A range is applied only for non-compound pixel types, using the first
				// component's bounds. A flat result such as minimum 0 and maximum 0 leaves the
				// channel's existing settings as they are.
				if (!outChannel.PixelType.Info().IsCompound && minMax != null && minMax[0].Minimum < minMax[0].Maximum)
				{
					setting.SetRange(minMax[0].Minimum, minMax[0].Maximum);
					outputStorage.SetChannelSettings(outChannel, setting);
				}
			}
			// The gatherer is released and the field cleared, so a later run without a new
			// gatherer returns early instead of reusing these values.
			m_minMaxGatherer.Release();
			m_minMaxGatherer = null;
		}
		#endregion
	}
}
