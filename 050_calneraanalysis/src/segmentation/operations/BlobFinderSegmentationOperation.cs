/*
 * Wires the Blob Finder segmentation into the operation framework. Every scriptable parameter
 * reads and writes straight through to one shared BlobFinderLabeler, so the labeler is where
 * parameter state lives. Settings are stored as JSON through BlobFinderSegmentationSettings:
 * SaveSettings fills it from the labeler, object creator and strategy, and LoadJsonSettings copies
 * it back. Configure checks the diameter against pixel size, checks both percentages and checks an
 * estimated block count before a run. RunCore clears the labeler's buffer and then runs the base
 * segmentation. The two concrete operations differ only in the normalization their constructors
 * put on the labeler.
 */
using System;
using System.Reflection;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preferences;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing.execution;
using calnera.units;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysis.segmentation.operations
{
    /// <summary>
    /// Plain data record written to and read from JSON. Enum fields are stored by member name
    /// through StringEnumConverter, so renaming an enum member changes what saved settings can be
    /// read back.
    /// </summary>
    [Obfuscation]
    internal class BlobFinderSegmentationSettings
    {
        /// <summary>
        /// Blob diameter in micrometers, which is how DiameterUnitValue interprets it.
        /// </summary>
        public double Diameter;
        /// <summary>
        /// Raw labeler level. The operation shows it to users only as SplitSensitivity, converted
        /// through SplitSensitivityConverter.
        /// </summary>
        public double Level;
        public double Threshold;
        [JsonConverter(typeof (StringEnumConverter))]
        public BlobFinderNormalization Normalization;
        public double Minimum;
        public double Maximum;
        public bool PerformPlaneWise;
        [JsonConverter(typeof (StringEnumConverter))]
        public ConnectivityType Connectivity;
        public bool AllowHoles;
        public string ObjectNamePattern;
        public bool UseExponentialNormalization;

        /// <summary>
        /// Fallback values used when JSON settings are loaded. Connectivity, hole handling and the
        /// name pattern come from AnalysisPreferences at the time of the call. The numeric values
        /// and the exponential, global normalization are fixed.
        /// </summary>
        public static BlobFinderSegmentationSettings CreateDefault()
        {
            var preferences = AnalysisPreferences.Get();
            return new BlobFinderSegmentationSettings
            {
                Diameter = 8,
                Level = 0.04,
                Threshold = 0.2,
                Normalization = BlobFinderNormalization.FirstTimePointGlobal,
                Minimum = 0,
                Maximum = 255,
                PerformPlaneWise = false,
                Connectivity = preferences.Connectivity,
                AllowHoles = preferences.AllowHoles,
                UseExponentialNormalization = true,
                ObjectNamePattern = preferences.ObjectNamePattern
            };
        }
    }

    /// <summary>
    ///     This blob finder is deprecated since it uses the non-exponential normalization.
    /// </summary>
    [Operation(DeprecatedId, Name = "Blob Finder", CategoryId = "operation.category.segmentation", HelpId = 1035,
        IsDeprecatedOperation = true)]
    public class DeprecatedBlobFinderSegmentationOperation : BlobFinderSegmentationOperationBase, IDeprecatedOperation
    {
        public const string DeprecatedId = "calnera.analysis.segmentation.BlobFinderDeprecated";

        /// <summary>
        /// Runs after the base constructor has created the BlobFinderLabeler, so the cast finds it.
        /// LoadJsonSettings later overwrites both values with whatever was saved.
        /// </summary>
        public DeprecatedBlobFinderSegmentationOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            var labeler = Labeler as BlobFinderLabeler;
            labeler.UseExponentialNormalization = false;
            labeler.Normalization = BlobFinderNormalization.FirstTimePointLocal;
        }

        /// <summary>
        ///     Operations that are no longer supported or may have been superseeded by newer
        ///     versions should return 'true' here so that the displayed warning
        ///     points the user to the information that the website calls 'Deprecated Operations'.
        /// </summary>
        public bool IsUnsupported
        {
            get { return false; }
        }

        /// <summary>
        ///     Operations that are still supported, but are replaced by newer operations
        ///     should set this flag to true so that a warning is displayed. The new operation(s)
        ///     should be listed in the warning message, but since additional information can be found
        ///     in the website, we refer to it.
        /// </summary>
        public bool IsDeprecated
        {
            // Reads the live labeler state. After loading settings that use exponential, non-local
            // normalization, this operation no longer reports itself as deprecated and gets no
            // warning.
            get { return !UseExponentialNormalization || Normalization == BlobFinderNormalization.FirstTimePointLocal; }
        }

        /// <summary>
        /// The deprecation warning is appended only when the base Configure reported OK, so it is
        /// never added on top of an error.
        /// </summary>
        public override OperationResult Configure()
        {
            var result = base.Configure();
            if (result.IsOk && IsDeprecated)
            {
                result += OperationResult.Warning(DeprecatedWarning);
            }
            return result;
        }
    }


    /// <summary>
    ///     This operation can be used to segment objects with the Blob Finder algorithm.
    ///     Here, normalization has been improved, compared to the old operation that is now deprecated.
    ///     Find more details about the workflow in the respective help topic.
    /// </summary>
    [Operation(Id, Name = "Blob Finder", CategoryId = "operation.category.segmentation", HelpId = 1035)]
    public class BlobFinderSegmentationOperation : BlobFinderSegmentationOperationBase
    {
        /// <summary>
        /// Only exponential normalization is forced here. The normalization mode stays as the
        /// labeler has it until settings are loaded.
        /// </summary>
        public BlobFinderSegmentationOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            var labeler = Labeler as BlobFinderLabeler;
            labeler.UseExponentialNormalization = true;
        }
    }

    public class BlobFinderSegmentationOperationBase : SegmentationOperation
    {
        public const string Id = "calnera.analysis.segmentation.BlobFinder";
        /// <summary>
        /// Upper diameter bound in pixels: Configure allows at most this many times the smallest
        /// pixel size. Because the field is static, changing it affects every instance.
        /// </summary>
        public static int MaxKernelSize = 160;

        /// <summary>
        /// A plane-wise run needs only the previewed plane. A 3D run also needs neighbouring planes
        /// for a 2D preview.
        /// </summary>
        public override bool RequiresAdditionalPlanesFor2DPreview
        {
            get { return !PerformPlaneWise; }
        }

        /// <summary>
        /// All parameter properties below forward to the labeler created here, and subclasses cast
        /// Labeler back to BlobFinderLabeler on that basis.
        /// </summary>
        protected BlobFinderSegmentationOperationBase(OperationDescriptor descriptor) : base(descriptor)
        {
            Labeler = new BlobFinderLabeler();
            Strategy = new MultiThreadedStrategy();
        }

        public override bool PerformPlaneWise
        {
            get { return base.PerformPlaneWise; }
            set
            {
                // Switching plane-wise mode makes the labeler's buffered data stale, so the buffer
                // is dropped before the new value is stored. Setting the same value keeps the
                // buffer.
                if (PerformPlaneWise != value)
                {
                    (Labeler as BlobFinderLabeler).ClearBuffer();
                    base.PerformPlaneWise = value;
                }
            }
        }

        [Scriptable]
        public override InputId Channel
        {
            get { return base.Channel; }
            set
            {
                // A channel change drops the buffer for the same reason as a plane-wise change.
                if (Channel != value)
                {
                    (Labeler as BlobFinderLabeler).ClearBuffer();
                    base.Channel = value;
                }
            }
        }

        [Scriptable(Name = "Diameter")]
        public UnitValue DiameterUnitValue
        {
            // Unit-aware view of Diameter for scripting. The stored double is read as micrometers,
            // and the setter keeps only the numeric value of the unit setting.
            get { return Length.Micrometers(Diameter).AsUnitValue(); }
            set { Diameter = value.AsUnitSetting().Value; }
        }

        public double Diameter
        {
            get { return (Labeler as BlobFinderLabeler).Diameter; }
            set
            {
                if (Diameter != value)
                {
                    (Labeler as BlobFinderLabeler).Diameter = value;
                    OnPropertyChanged(nameof(Diameter));
                }
            }
        }

        [Scriptable(Name = "Probability threshold")]
        public double ThresholdAsPercentage
        {
            // Scripts work in percent: 20 becomes Threshold 0.2, which Configure requires to lie
            // within 0..1.
            get { return Threshold*100; }
            set { Threshold = value/100; }
        }

        public double Threshold
        {
            get { return (Labeler as BlobFinderLabeler).Threshold; }
            set
            {
                if (Threshold != value)
                {
                    (Labeler as BlobFinderLabeler).Threshold = value;
                    OnPropertyChanged(nameof(Threshold));
                }
            }
        }

        [Scriptable(Name = "SplitSensitivity")]
        public double SplitSensitivityAsPercentage
        {
            get { return SplitSensitivity*100; }
            set { SplitSensitivity = value/100; }
        }

        public double SplitSensitivity
        {
            // The labeler stores a level. SplitSensitivityConverter maps it to a 0..1 sensitivity
            // using 100 and back again, so the setter stores a converted level, not the
            // sensitivity itself.
            get { return SplitSensitivityConverter.ToSplitSensitivity((Labeler as BlobFinderLabeler).Level, 100); }
            set
            {
                if (SplitSensitivity != value)
                {
                    var level = SplitSensitivityConverter.ToLevel(value, 100);
                    (Labeler as BlobFinderLabeler).Level = level;
                    OnPropertyChanged(nameof(SplitSensitivity));
                }
            }
        }

        [Scriptable]
        public BlobFinderNormalization Normalization
        {
            get { return (Labeler as BlobFinderLabeler).Normalization; }
            set
            {
                if (Normalization != value)
                {
                    (Labeler as BlobFinderLabeler).Normalization = value;
                    OnPropertyChanged(nameof(Normalization));
                }
            }
        }

        public bool UseExponentialNormalization
        {
            get { return (Labeler as BlobFinderLabeler).UseExponentialNormalization; }
            set
            {
                if (UseExponentialNormalization != value)
                {
                    (Labeler as BlobFinderLabeler).UseExponentialNormalization = value;
                    OnPropertyChanged(nameof(UseExponentialNormalization));
                }
            }
        }

        [Scriptable]
        public double NormalizationMinimum
        {
            get { return (Labeler as BlobFinderLabeler).Minimum; }
            set
            {
                if (NormalizationMinimum != value)
                {
                    (Labeler as BlobFinderLabeler).Minimum = value;
                    OnPropertyChanged(nameof(NormalizationMinimum));
                }
            }
        }

        [Scriptable]
        public double NormalizationMaximum
        {
            get { return (Labeler as BlobFinderLabeler).Maximum; }
            set
            {
                if (NormalizationMaximum != value)
                {
                    (Labeler as BlobFinderLabeler).Maximum = value;
                    OnPropertyChanged(nameof(NormalizationMaximum));
                }
            }
        }

        public void ClearBuffer()
        {
            (Labeler as BlobFinderLabeler).ClearBuffer();
        }

        /// <summary>
        /// Loads through the base helper with CreateDefault as the fallback, then assigns each
        /// field directly to the labeler, creator and strategy. Because the setters are bypassed,
        /// no OnPropertyChanged is raised. Strategy.PerformPlaneWise is written instead of the
        /// overridden property, so that property's ClearBuffer does not run.
        /// </summary>
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            var result = LoadJsonSettings(json, errorHandler, BlobFinderSegmentationSettings.CreateDefault);
            var labeler = Labeler as BlobFinderLabeler;
            labeler.Connectivity = result.Connectivity;
            labeler.Diameter = result.Diameter;
            labeler.Level = result.Level;
            labeler.Maximum = result.Maximum;
            labeler.Minimum = result.Minimum;
            labeler.Normalization = result.Normalization;
            labeler.Threshold = result.Threshold;
            labeler.UseExponentialNormalization = result.UseExponentialNormalization;
            ObjectCreator.AllowHoles = result.AllowHoles;
            Strategy.PerformPlaneWise = result.PerformPlaneWise;
            m_objectNamePattern = result.ObjectNamePattern;
        }

        /// <summary>
        /// Mirror of LoadJsonSettings. The fields written here must match the ones read there,
        /// because the JSON in the element's inner text is the only stored form.
        /// </summary>
        public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
        {
            var labeler = Labeler as BlobFinderLabeler;
            var settings = new BlobFinderSegmentationSettings
            {
                Connectivity = labeler.Connectivity,
                Diameter = labeler.Diameter,
                Level = labeler.Level,
                Maximum = labeler.Maximum,
                Minimum = labeler.Minimum,
                Normalization = labeler.Normalization,
                Threshold = labeler.Threshold,
                UseExponentialNormalization = labeler.UseExponentialNormalization,
                AllowHoles = ObjectCreator.AllowHoles,
                PerformPlaneWise = Strategy.PerformPlaneWise,
                ObjectNamePattern = m_objectNamePattern
            };
            element.InnerText = JsonConvert.SerializeObject(settings);
        }

        public override OperationResult Configure()
        {
            var result = base.Configure();
            if (result.IsError)
            {
                return result;
            }
            // Only the first input port is checked. A disconnected port and a port without an
            // extent give the same error.
            var inputPort = InputPorts[0];
            if (!inputPort.IsConnected)
            {
                return OperationResult.Error("no input data");
            }
            var extent = inputPort.Extent;
            if (extent == null)
            {
                return OperationResult.Error("no input data");
            }
            // The smallest voxel edge sets both diameter limits, and Z counts only for 3D runs.
            // Example: a pixel size of 0.5 x 0.5 x 2 µm in 3D gives a minimum of 0.5 µm and a
            // maximum of 160 x 0.5 = 80 µm.
            double minimumPixelSize = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
            if (ExecutesIn3D(extent))
            {
                minimumPixelSize = Math.Min(minimumPixelSize, extent.PixelSize.Z);
            }

            double minimalDiameter = minimumPixelSize;
            double maximalDiameter = MaxKernelSize*minimalDiameter;

            if (Diameter > maximalDiameter)
            {
                return OperationResult.Error(
                    $"The diameter has to be equal to or less than {Length.Micrometers(maximalDiameter).AsUnitValue().StringValue}");
            }
            if (Diameter < minimalDiameter)
            {
                return OperationResult.Error(
                    $"The diameter has to be at least {Length.Micrometers(minimalDiameter).AsUnitValue().StringValue}");
            }
            // Both values are checked as fractions, which is 0..100 % in the scripted percentage
            // properties.
            if (SplitSensitivity < 0 || SplitSensitivity > 1)
            {
                return OperationResult.Error("Split sensitivity has to be between 0 and 100 %.");
            }
            if (Threshold < 0 || Threshold > 1)
            {
                return OperationResult.Error("Threshold has to be between 0 and 100 %.");
            }
            // Fails when the estimated minimum block count is more than half the cropped voxel
            // volume, that is, fewer than two voxels per block on average. The message reports
            // this as a memory shortage.
            if (EstimateBlockCount(extent).MinimumBlockCount > extent.CroppedBounds.Volume/2)
            {
                return OperationResult.Error(
                    "Not enough memory available. Lower the diameter or use scaling in the InputRoI.");
            }
            return result;
        }

        /// <summary>
        /// Builds a temporary SegmentationRequest from the current components to get processing
        /// properties. It widens the kernel by the merger's minimal overlap and asks RegionSplitter
        /// how the cropped region would split across the available processors, in 2D or 3D.
        /// </summary>
        private BlockCount EstimateBlockCount(Extent workingExtent)
        {
            var request = new SegmentationRequest
            {
                Labeler = Labeler,
                Creator = ObjectCreator,
                Merger = ObjectMerger,
                Filter = ObjectFilter,
                Publisher = ObjectPublisher
            };
            ProcessingProperties processingProperties = request.ProcessingProperties(workingExtent);
            // The 2D estimate is used when plane-wise is on, when the components cannot process
            // 3D, or when the extent is not a volume.
            bool is2D = PerformPlaneWise || !processingProperties.Supports3D || !workingExtent.IsVolume;
            var properties = new ProcessingProperties(processingProperties);
            int minimalOverlap = request.Merger.GetMinimalOverlap(workingExtent, request.Input.InputVoxelStorage);
            // The overlap is added on both sides of each axis: a 17-voxel kernel with an overlap
            // of 3 becomes 23.
            properties.Kernel = new KernelSize(properties.Kernel.SizeX + 2*minimalOverlap,
                properties.Kernel.SizeY + 2*minimalOverlap, properties.Kernel.SizeZ + 2*minimalOverlap);
            ImageRegion requestRegion = workingExtent.ToImageRegion();
            if (is2D)
            {
                return RegionSplitter.EstimateBlockCount(workingExtent.CroppedBounds.SizeX,
                    workingExtent.CroppedBounds.SizeY, properties,
                    Memory.AvailableProcessors());
            }
            return RegionSplitter.EstimateBlockCount(workingExtent.CroppedBounds.SizeX,
                workingExtent.CroppedBounds.SizeY, workingExtent.CroppedBounds.SizeZ, properties,
                Memory.AvailableProcessors());
        }

        /// <summary>
        /// The buffer is cleared at the start of every run, so a run never reuses data buffered by
        /// an earlier run.
        /// </summary>
        protected override OperationResult RunCore(IProgressMonitor monitor)
        {
            (Labeler as BlobFinderLabeler).ClearBuffer();
            return base.RunCore(monitor);
        }
    }
}
