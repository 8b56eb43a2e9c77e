/*
 * Abstract base of the segmentation labelers. It holds the settings object that subclasses create
 * and caches the processing properties derived from them for a given pixel size and type.
 * Subclasses must implement Run. The other hooks here either do nothing or, for Prepare and
 * PrepareFrame, just complete the monitor and report success. Any setter that changes settings
 * must call CleanProcessingPropertiesBuffer so the next ProcessingProperties call rebuilds the
 * cached value.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preferences;
using calnera.analysis.preview;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.analysis.segmentation.labelers
{
    public abstract class Labeler : BaseProcessingStep
    {
        /// <summary>
        /// Set by subclass constructors; subclass properties cast it to their own concrete settings
        /// type.
        /// </summary>
        protected IProcessingSettings m_settings;

        #region processing properties

        /// <summary>
        /// Records the pixel size and type the cached properties were built for, and whether
        /// settings changed since.
        /// </summary>
        ProcessingPropertiesBufferingState m_processingPropertiesState = new ProcessingPropertiesBufferingState();
        ProcessingProperties m_processingProperties;

        protected Labeler() : base() { }

        public abstract OperationResult Run(LabelerRequest request, IProgressMonitor monitor);

        protected void CleanProcessingPropertiesBuffer()
        {
            m_processingPropertiesState.SettingsChanged();
        }

        public virtual ConnectivityType Connectivity
        {
            // Settings without connectivity support fall back to the analysis preferences; the
            // nullable cast carries a null through to the ?? operator.
            get { return (ConnectivityType?)(m_settings as IConnectedSegmentationSettings)?.Connectivity ?? AnalysisPreferences.Get().Connectivity; }
            set
            {
                // Settings that don't implement IConnectedSegmentationSettings silently ignore the
                // new value.
                if (!(m_settings is IConnectedSegmentationSettings settings))
                    return;

                var newconnectivity = (calnera.processing.settings.ConnectivityType)value;
                // The value is cast to the settings' connectivity type, and only a real change
                // invalidates the cache.
                if (settings.Connectivity != newconnectivity)
                {
                    settings.Connectivity = newconnectivity;
                    m_processingPropertiesState.SettingsChanged();
                }
            }
        }

        public virtual PreviewLayerDescription[] PreviewLayerDescriptions
        {
            get
            {
                return new PreviewLayerDescription[]
                {
                    new PreviewLayerDescription()
                    {
                        Id = "Result",
                        Name = "Result",
                        Description = "shows the segments that are going to be created.",
                        Type = PreviewLayerType.Segments
                    }
                };
            }
        }

        public ProcessingProperties ProcessingProperties(PixelSize pixelSize, PixelType pixelType)
        {
            // Rebuilds only when the pixel size or type differs from the last build or settings
            // changed since. For example, two calls with the same size and type compute once, but
            // a Connectivity change between them forces a second computation.
            if (!m_processingPropertiesState.IsUpToDate(pixelSize, pixelType))
            {
                m_processingProperties = ProcessingPropertiesCore(pixelSize, pixelType);
                m_processingPropertiesState.Update(pixelSize, pixelType);
            }

            return m_processingProperties;
        }

        /// <summary>
        /// Default properties: a default KernelSize, 3D support, and a minimum size of 1 per
        /// dimension. The overall voxel size is the pixel's byte size plus 4, e.g. 6 for a two-byte
        /// pixel type; the extra 4 bytes match one uint label per voxel.
        /// </summary>
        protected virtual ProcessingProperties ProcessingPropertiesCore(PixelSize pixelSize, PixelType pixelType)
        {
            return new ProcessingProperties
            {
                Kernel = new KernelSize(),
                Supports3D = true,
                MinimumResolutionForDimension = 1,
                MaximumVoxelSizeDuringProcessing = 4,
                OverallVoxelSizeDuringProcessing = pixelType.Info().SizeInBytes + 4
            };
        }
        #endregion processing properties

        #region work amount

        /// <summary>
        /// Ignores the storage and defers to the extent-only overload that subclasses override per
        /// step.
        /// </summary>
        public virtual double RequiredWorkAmount(VoxelStorage input, Extent extent, int step = 0)
        {
            return RequiredWorkAmount(extent, step);
        }
        #endregion work amount

        #region preparation

        public virtual OperationResult Prepare(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels,
            ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // The default preparation has no work, so the monitor is completed at once.
            monitor.Done();
            return OperationResult.Ok();
        }
        #endregion preparation

        #region frame preparation

        public virtual OperationResult PrepareFrame(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels,
            int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            monitor.Done();
            return OperationResult.Ok();
        }
        #endregion frame preparation

        #region initialization

        public virtual void Initialize(PixelSize pixelSize, PixelType pixelType)
        {
            //nothing to do
        }

        public virtual void Release()
        {
            //nothing to do
        }

        public virtual void FreeAdditionalLabelInformation(object additionalLabelingInformation)
        {
            //nothing to do
        }

        public virtual void FinishFrame(ChannelIdentifierWithComponent[] channels, int frame)
        {
            //nothing to do
        }

        public virtual void Finish(ChannelIdentifierWithComponent[] channels)
        {
            //nothing to do
        }
        #endregion initialization
    }
}
