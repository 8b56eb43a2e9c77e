/*
 * Combines an input block with a reference block through a registered channel math processor, and
 * can first average several reference blocks into one with a registered average processor.
 * Settings start as a sum with a constant of 1.0 and automatic rescaling, and the setting
 * properties change them. PrepareFrame must come before Initialize for its extrema to apply, and
 * Initialize must come before Aggregate, Run and RunPreview, which use the processors it creates.
 * Release finishes the processors and returns their thread limits. Without a reference block, the
 * output is filled with a constant derived from the rescale settings.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.preferences;
using calnera.analysis.preview;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using System;
using System.Linq;

namespace calnera.analysis.binaryImageToImage.filters
{
    public class PlaneFrameMathFilter : ImageFilter
    {
        #region Members

        protected ProcessingObjectDescriptor m_calculationProcessorHandler;
        protected ProcessingObjectDescriptor m_avgProcessorHandler;

        protected calnera.processing.BinaryImageToImageFilter m_calculationProcessor = null;
        protected MultaryImageToImageFilter m_avgProcessor = null;

        protected ChannelMathSettings m_settings;
        /// <summary>
        /// Value ranges set by PrepareFrame. When non-empty, Initialize builds one settings entry
        /// per range.
        /// </summary>
        protected Extrema[] m_extrema;
        protected ThreadLimit m_calculationProcessorThreadLimit = ThreadLimit.None;
        protected ThreadLimit m_avgProcessorThreadLimit = ThreadLimit.None;

        #endregion

        #region Properties

        /// <summary>
        /// Default read from the analysis preferences when the filter is constructed.
        /// </summary>
        public bool MaintainColorRange { get; set; } = AnalysisPreferences.Get().VoxelOperationsMaintainColorRange;

        #endregion

        #region Constructor

        public PlaneFrameMathFilter()
        {
            // These rescale bounds of 0 and 255 stay in m_settings, and FillValue uses them in
            // automatic mode even when extrema supply other bounds.
            m_settings = new ChannelMathSettings()
            {
                Input2Type = InputType.Constant,
                Constant = 1.0,
                CalculationType = CalculationType.Sum,
                RescaleType = RescaleType.Automatically,
                RescaleOffset = 0.0,
                RescaleFactor = 1.0,
                RescaleMinimum = 0,
                RescaleMaximum = 255
            };

            // Get the processor that shall be used
            m_calculationProcessorHandler = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(BinaryImageToImageIdentifiers.ChannelMathFilterID);
            if (m_calculationProcessorHandler == null)
            {
                throw new Exception("Necessary processor could not be loaded");
            }

            // Get the processor that shall be used
            m_avgProcessorHandler = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(MultaryImageToImageIdentifiers.AvgFilterID);
            if (m_avgProcessorHandler == null)
            {
                throw new Exception("Necessary processor could not be loaded");
            }
        }

        #endregion

        #region Setting Properties

        /// <summary>
        /// Each setting property calls CleanProcessingPropertiesBuffer only when the value actually
        /// changes; assigning the current value does nothing.
        /// </summary>
        public CalculationType CalculationType
        {
            get => m_settings.CalculationType;

            set
            {
                if (CalculationType != value)
                {
                    m_settings.CalculationType = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public RescaleType RescaleType
        {
            get => m_settings.RescaleType;

            set
            {
                if (RescaleType != value)
                {
                    m_settings.RescaleType = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double RescaleFactor
        {
            get => m_settings.RescaleFactor;

            set
            {
                if (RescaleFactor != value)
                {
                    m_settings.RescaleFactor = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double RescaleOffset
        {
            get => m_settings.RescaleOffset;

            set
            {
                if (RescaleOffset != value)
                {
                    m_settings.RescaleOffset = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        #endregion

        #region ImageFilter implementation

        /// <summary>
        /// MaintainColorRange overrides the rescale type. Otherwise automatic rescaling maximizes
        /// the range, and any other rescale type gives Custom.
        /// </summary>
        public override ColorRangeAdaptationMode ColorRangeAdaptation
        {
            get
            {
                if (MaintainColorRange)
                {
                    return ColorRangeAdaptationMode.None;
                }
                else if (RescaleType == RescaleType.Automatically)
                {
                    return ColorRangeAdaptationMode.Maximized;
                }
                return ColorRangeAdaptationMode.Custom;
            }
        }

        /// <summary>
        /// A single preview layer, Result, whose type is Z when the color range is kept and
        /// Contrast otherwise.
        /// </summary>
        public override PreviewLayerDescription[] PreviewLayerDescriptions =>
            new PreviewLayerDescription[]
            {
                new PreviewLayerDescription()
                {
                    Id = "Result",
                    Type = MaintainColorRange ? PreviewLayerType.Z : PreviewLayerType.Contrast,
                    Description = "shows the image after calculation.",
                    Name = "Result"
                },
            };

        /// <summary>
        /// Merges the needs of both processors: the kernel comes from the math processor, the
        /// larger maximum voxel size and minimum resolution are kept, and the overall voxel sizes
        /// are summed because both processors are held at once. 3D is reported as unsupported.
        /// </summary>
        protected override ProcessingProperties ProcessingPropertiesCore(PixelSize pixelSize, PixelType pixelType)
        {
            ProcessingProperties binaryProperties = m_calculationProcessorHandler.DetermineProperties(m_settings, pixelSize, pixelType);
            ProcessingProperties multaryProperties = m_avgProcessorHandler.DetermineProperties(ProcessingSettings.Empty, pixelSize, pixelType);

            return new ProcessingProperties()
            {
                Kernel = binaryProperties.Kernel,
                MaximumVoxelSizeDuringProcessing = Math.Max(binaryProperties.MaximumVoxelSizeDuringProcessing, multaryProperties.MaximumVoxelSizeDuringProcessing),
                MinimumResolutionForDimension = Math.Max(binaryProperties.MinimumResolutionForDimension, multaryProperties.MinimumResolutionForDimension),
                OverallVoxelSizeDuringProcessing = binaryProperties.OverallVoxelSizeDuringProcessing + multaryProperties.OverallVoxelSizeDuringProcessing,
                Supports3D = false
            };
        }

        /// <summary>
        /// Both processors are limited from the same available thread count. Each extrema entry
        /// copies m_settings and swaps in its Minimum and Maximum as rescale bounds, so two extrema
        /// give the math processor two settings entries.
        /// </summary>
        public virtual void Initialize(PixelSize pixelSize, PixelType pixelType)
        {
            int numberOfThreads = GetAvailableNumberOfThreads();
            m_calculationProcessorThreadLimit = m_calculationProcessorHandler.LimitNumberOfThreads(numberOfThreads);
            m_avgProcessorThreadLimit = m_avgProcessorHandler.LimitNumberOfThreads(numberOfThreads);

            ChannelMathSettings[] settings = new[] { m_settings };

            if (m_extrema != null && m_extrema.Length > 0)
            {
                settings = m_extrema.Select(e => new ChannelMathSettings()
                {
                    CalculationType = m_settings.CalculationType,
                    Constant = m_settings.Constant,
                    Input2Type = m_settings.Input2Type,
                    RescaleType = m_settings.RescaleType,
                    RescaleFactor = m_settings.RescaleFactor,
                    RescaleOffset = m_settings.RescaleOffset,
                    RescaleMinimum = e.Minimum,
                    RescaleMaximum = e.Maximum
                }).ToArray();
            }

            // A processor that cannot be cast to the expected filter type causes a throw. The
            // thread limits taken above stay held until Release.
            m_calculationProcessor = m_calculationProcessorHandler.CreateInstance(settings) as calnera.processing.BinaryImageToImageFilter;
            if (m_calculationProcessor == null)
            {
                throw new Exception("Necessary processor could not be loaded");
            }

            m_avgProcessor = m_avgProcessorHandler.CreateInstance(new[] { ProcessingSettings.Empty }) as MultaryImageToImageFilter;
            if (m_avgProcessor == null)
            {
                throw new Exception("Necessary processor could not be loaded");
            }

            m_calculationProcessor.Initialize(pixelSize, pixelType);
            m_avgProcessor.Initialize(pixelSize, pixelType);
        }

        /// <summary>
        /// Only stores the extrema; they take effect at the next Initialize.
        /// </summary>
        public void PrepareFrame(Extrema[] extrema)
        {
            m_extrema = extrema;
        }

        /// <summary>
        /// Divide adds 1 to the offset before scaling. ByFactor with factor 2 and offset 3 gives 6
        /// for Sum and 8 for Divide. In automatic mode Float32 gets the bare offset, while integer
        /// types map it from the 0 to 255 bounds onto the type's full range: Gray8 with Sum and
        /// offset 10 gives 10/255*255 = 10, and Gray16 with Divide and offset 0 gives 1/255*65535 =
        /// 257. Other pixel types throw.
        /// </summary>
        private double FillValue(PixelType pixelType) => RescaleType switch
        {
            RescaleType.None => CalculationType != CalculationType.Divide ? RescaleOffset : 1 + RescaleOffset,
            RescaleType.ByFactor => CalculationType != CalculationType.Divide ? RescaleFactor * RescaleOffset : (1 + RescaleOffset) * RescaleFactor,
            RescaleType.Automatically => pixelType == PixelType.Float32 ? RescaleOffset : ((CalculationType == CalculationType.Divide ? 1 + RescaleOffset : RescaleOffset) - m_settings.RescaleMinimum) / (m_settings.RescaleMaximum - m_settings.RescaleMinimum) * pixelType switch
            {
                PixelType.Gray8 => 255,
                PixelType.Gray16 => 65535,
                PixelType.Gray32 => (double)uint.MaxValue,
                _ => throw new NotImplementedException($"Unknown PixelType {pixelType}"),
            },
            _ => throw new NotImplementedException($"Unknown RescaleType {RescaleType}")
        };

        /// <summary>
        /// With no references or only one, nothing is averaged and aggregatedReference is left
        /// untouched. Otherwise every reference is fed to the average processor, which writes its
        /// result into aggregatedReference. Progress counts one unit per reference plus one for
        /// that final write, and cancellation is checked only at the end.
        /// </summary>
        public OperationResult Aggregate(ProcessingBlock[] references, ProcessingBlock aggregatedReference, IProgressMonitor monitor)
        {
            if (references == null || references.Length <= 1)
            {
                monitor.Done();
                return OperationResult.Ok();
            }
            monitor.BeginTask(references.Length + 1);
            m_avgProcessor.BeginProcessing(aggregatedReference.Bounds);

            foreach (var reference in references)
            {
                m_avgProcessor.ProcessBlock(reference, new SubProgressMonitor(monitor, 1));
            }

            m_avgProcessor.EndProcessing(aggregatedReference, new SubProgressMonitor(monitor, 1));
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
            return OperationResult.Ok();
        }

        /// <summary>
        /// A null reference fills the output with FillValue for the input's pixel type instead of
        /// calling the math processor.
        /// </summary>
        public OperationResult Run(ProcessingBlock inputBlock, ProcessingBlock reference, ProcessingBlock outputBlock, IProgressMonitor monitor)
        {
            if (reference == null)
            {
                outputBlock.FillBlock(FillValue(inputBlock.Type));
                monitor.Done();
                return OperationResult.Ok();
            }

            m_calculationProcessor.ProcessBlock(inputBlock, reference, outputBlock, monitor);
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
            return OperationResult.Ok();
        }

        /// <summary>
        /// Works like Run but writes intermediate steps into a preview block, and the fill value is
        /// narrowed to float.
        /// </summary>
        public OperationResult RunPreview(ProcessingBlock inputBlock, ProcessingBlock reference, IntermediateBlock outputBlock, SubProgressMonitor monitor)
        {
            if (reference == null)
            {
                outputBlock.FillBlock((float)FillValue(inputBlock.Type));
                monitor.Done();
                return OperationResult.Ok();
            }

            m_calculationProcessor.ProcessBlockWithIntermediateSteps(inputBlock, reference, outputBlock, monitor);
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
            return OperationResult.Ok();
        }

        /// <summary>
        /// Finishes and drops each processor that exists and returns both thread limits. Initialize
        /// must be called again before the filter is used further.
        /// </summary>
        public virtual void Release()
        {
            if (m_calculationProcessor != null)
            {
                m_calculationProcessor.Finish();
                m_calculationProcessor = null;
            }

            if (m_avgProcessor != null)
            {
                m_avgProcessor.Finish();
                m_avgProcessor = null;
            }

            m_calculationProcessorHandler.ReleaseNumberOfThreadsLimit(m_calculationProcessorThreadLimit);
            m_avgProcessorHandler.ReleaseNumberOfThreadsLimit(m_avgProcessorThreadLimit);
            m_calculationProcessorThreadLimit = ThreadLimit.None;
            m_avgProcessorThreadLimit = ThreadLimit.None;
        }

        #endregion
    }
}
