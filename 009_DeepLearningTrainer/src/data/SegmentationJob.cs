using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.operations.dl;
using calnera.analysis.preview;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.mergers;
using calnera.analysis.segmentation.mergers.validators;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.utils;
using calnera.browser;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.processing.settings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Color = System.Windows.Media.Color;
using Point = calnera.processing.settings.Point;

namespace DeepLearningTrainer.data
{
    /// <summary>
    /// Class for running the segmentation preview in a job (and thus asynchronously).
    /// </summary>
    class SegmentationJob : Job
    {
        /// <summary>
        /// The class representing the result of the preview calculation.
        /// </summary>
        PreviewResult m_previewResult;

        /// <summary>
        /// The family associated with the preview calculation.
        /// </summary>
        readonly object m_family;

        /// <summary>
        /// The settings for the preview calculation.
        /// </summary>
        SegmentationPreviewSettings m_settings;

        /// <summary>
        /// The meshing object used for splitting/closing.
        /// </summary>
        readonly IAnalysisMeshing meshing = AnalysisCore.Meshing;

        /// <summary>
        /// List of errors.
        /// </summary>
        readonly List<string> m_errors = new();

        /// <summary>
        /// List of warnings.
        /// </summary>
        readonly List<string> m_warnings = new();

        /// <summary>
        /// Creates a new <see cref="SegmentationJob"/> instance.
        /// </summary>
        /// <param name="settings">Settings for the preview calculation.</param>
        /// <param name="previewFamily">The associated preview family instance.</param>
        internal SegmentationJob( SegmentationPreviewSettings settings, object previewFamily )
        {
            // The settings object is kept by reference; run later overwrites its
            // ViewerDataLocation with the padded rectangle.
            m_settings = settings;
            m_family = previewFamily;
            // Takes a write lock on the source document in the constructor, which runs on the WPF
            // thread, so the lock is held before the job starts in the background.
            AcquireDocumentLock(settings.Document, writeAccess: true);    // WPF thread
        }

        /// <summary>
        /// Gets a list of errors that occurred at preview calculation.
        /// </summary>
        internal IList<string> Errors => m_errors;

        /// <summary>
        /// Gets a list of warnings that occurred at preview calculation.
        /// </summary>
        internal IList<string> Warnings => m_warnings;

        /// <summary>
        /// Gets the preview calculation results.
        /// </summary>
        internal PreviewResult PreviewResult => m_previewResult;

        /// <inheritdoc/>
        public override bool belongsTo( object family)
        {
            // Reference comparison: only the exact family object passed to the constructor
            // matches, so jobs can be grouped or cancelled per preview request.
            return family == m_family;
        }

        /// <summary>
        /// Runs the segmentation preview routine.
        /// </summary>
        /// <param name="monitor">Progress monitor that tracks the preview calculation.</param>
        /// <returns>The job result (completed, canceled or error).</returns>
        public override JobResult run(IProgressMonitor monitor)
        {
            // Ten units in total: one is reported after setup and the remaining nine are handed to
            // the segmentation strategy's sub-monitor.
            monitor.BeginTask(10);

            // Declared outside the try so the finally block can close whichever storages were
            // created, even when an early return or exception happens.
            VoxelStorage inputVoxelStorage = null;
            ObjectStorage outputObjectStorage = null;
            try
            {
                // Without a source image set there is nothing to read, so the job stops before any
                // storage is created.
                if (m_settings.SourceImageset == null)
                {
                    m_errors.Add("Invalid image stack");
                    return JobResult.ERROR;
                }

                // creating input voxel storage
                inputVoxelStorage = StorageFactory.CreateReadonlyVoxelStorage(m_settings.Document, m_settings.SourceImageset);
                var ext = inputVoxelStorage.Extent;
                // Cropping and channel changes are made on a clone; the original extent is still
                // passed whole to the object storage and publisher.
                Extent workingExtent = ext.Clone();

                if (monitor.IsCanceled)
                    return JobResult.CANCELED;

                Rectangle roi = m_settings.ViewerDataLocation;
                // Pads the visible region by 10 pixels on each side so objects at the view border
                // are segmented with context; e.g. (100,50,200,80) becomes (90,40,220,100).
                Rectangle viewerDataLocation = new Rectangle(roi.X - 10, roi.Y - 10, roi.Width + 20, roi.Height + 20);
                // Clipping to the frame keeps the padded region inside the image; if the view lies
                // fully outside, Intersect leaves an empty rectangle.
                viewerDataLocation.Intersect(m_settings.SourceImageset.GetFrameRectangle(m_settings.Timepoint));
                m_settings.ViewerDataLocation = viewerDataLocation;

                if (monitor.IsCanceled)
                    return JobResult.CANCELED;

                // Restricts the work to the padded view on one plane and one timepoint, so the
                // preview only covers what is on screen.
                workingExtent.CroppedBounds = new Bounds4D(m_settings.ViewerDataLocation, m_settings.Plane, m_settings.Plane, m_settings.Timepoint, m_settings.Timepoint);
                // The input storage and the working extent are given the same channel set so the
                // labeler reads exactly the channels listed in InputChannels.
                inputVoxelStorage.Extent.Channels = workingExtent.Channels = ChannelIdentifierBuilder.FromImageSet(null, m_settings.SourceImageset, m_settings.Channels, true);

                if (monitor.IsCanceled)
                    return JobResult.CANCELED;

                m_previewResult = new(m_settings.PreviewLayers, workingExtent, PreviewType.ImageToObject, true);

                // creating voxel storage for segmentation results
                outputObjectStorage = StorageFactory.CreateObjectStorage(inputVoxelStorage, ext, false);

                if (monitor.IsCanceled)
                    return JobResult.CANCELED;

                SegmentationInput input = new()
                {
                    InputVoxelStorage = inputVoxelStorage,   //voxel storage to segment
                    InputChannels = workingExtent.Channels.Select(ch => new ChannelIdentifierWithComponent(ch)).ToArray(), //Array with all channels in which should be segmented
                    OutputObjectStorage = outputObjectStorage,   //voxel storage to store the segmentation results
                    WorkingExtent = workingExtent,   //the bounds/extent in which segmentation should be done
                    CalculatePreview = true,  //Set true to produce a color labeled image as output (e.g. for segmentation preview), else set false
                    StorePreviewVoxelData = true, //Stored the labeled 2D image (result of preview production when CalculatePreview = true) in memory. This parameter is true when user select "View preview in 2D" explicitly
                    PreviewResult = this.m_previewResult//preview result where preview image will be stored in
                };

                // Uses the first preview layer's id, so PreviewLayers must contain at least one
                // entry.
                PreviewObjectPublisher publisher = new(meshing, input.OutputObjectStorage, ext, input.PreviewResult, "Preview", m_settings.PreviewLayers[0].Id, false);

                if (monitor.IsCanceled)
                    return JobResult.CANCELED;

                //Define the classes for segmetation
                List<ObjectTagIdentifier> tags = new();
                // Tag order follows the class order in the settings, and the same array is given
                // to both labeler and object creator so labels map to the same classes.
                foreach (var clazz in m_settings.Classes)
                {
                    tags.Add(new ObjectTagIdentifier(clazz.Name, ColorMode.CUSTOM, System.Drawing.Color.FromArgb(clazz.Color.A, clazz.Color.R, clazz.Color.G, clazz.Color.B)));
                }

                if (monitor.IsCanceled)
                    return JobResult.CANCELED;

                // Getting the model config
                var modelMetadata = ModelMetaData.Load(m_settings.OnnxModel);

                if (modelMetadata == null)
                {
                    m_errors.Add("Could not load metadata.");
                    return JobResult.ERROR;
                }

                if (monitor.IsCanceled)
                    return JobResult.CANCELED;

                // Initialize the Laberler class
                var labeler = new DLSegmentationLabeler
                {
                    Settings = new DLSegmentationSettings
                    {
                        ModelFilePath = m_settings.OnnxModel,
                        MinOverlapX = modelMetadata.MinOverlap?.X ?? 10,
                        MinOverlapY = modelMetadata.MinOverlap?.Y ?? 10,
                        MinValue = 0.0f,
                        MaxValue = 1.0f,
                        CustomizeSettings = false
                    },

                    InferenceInfo = new ValidatedDLONNXInferenceInfo
                    {
                        ONNXModelMetadata = modelMetadata,
                        CustomNumOfBatch = 1,
                        ExtremaCache = new ExtremaCacheHandler(),
                    },
                    Classes = new[] { tags.ToArray() }
                };

                // Leaves two processors free for the UI and other work but never goes below one
                // thread; e.g. 8 processors give 6 threads, 2 give 1.
                var maxThreads = Math.Max(1, Memory.AvailableProcessors() - 2);
                labeler.MaximumNumberOfThreads = maxThreads;                
                var strategy = new FixedSizeStrategy
                {
                    MaximumNumberOfThreads = maxThreads,
                    ModelExpectedBlockSize = modelMetadata.InputShape,
                    ModelExpectedOverlap = new Point
                    {
                        X = modelMetadata.MinOverlap?.X ?? 10,
                        Y = modelMetadata.MinOverlap?.Y ?? 10,
                        Z = modelMetadata.MinOverlap?.Z ?? 0
                    },
                    PerformPlaneWise = true // Tiling with 3D would take much longer
                };

                if (monitor.IsCanceled)
                    return JobResult.CANCELED;                

                // Define the segmentation flow with help of these classes
                SegmentationRequest segReq = new()
                {
                    Input = input,
                    Labeler = labeler,
                    Creator = new MultiClassObjectCreator
                    {
                        Classes = new[] { tags.ToArray() },
                        AllowHoles = true
                    },
                    Merger = new TouchingObjectMerger
                    {
                        Validator = new ClassBasedMergingValidator()
                    },
                    Filter = new ObjectFilter(),
                    Publisher = publisher
                };

                if (monitor.IsCanceled)
                    return JobResult.CANCELED;

                monitor.Worked();

                // Added before the run, so this warning is reported even when segmentation later
                // fails.
                m_warnings.Add("Preview is calculated for the latest trained model in this training.");


                // Run the segmentation
                var result = strategy.Run(segReq, ProcessingFlags.Preview, new SubProgressMonitor(monitor, 9, SubProgressMonitorStyles.None));
                if (result.IsError)
                {
                    m_errors.Add(result.Message);
                    return JobResult.ERROR;
                }
                if (result.HasWarning)
                {
                    m_warnings.Add(result.Message);
                }

                // Checked after the run because the labeler only knows whether its session uses
                // the GPU once it has executed.
                if (!labeler.IsGPUSession)
                {
                    m_warnings.Add("GPU acceleration is not active (see “Preferences > Analysis > Machine Learning”). The preview calculation may be slow!");
                }

                if (monitor.IsCanceled)
                    return JobResult.CANCELED;
            }
            catch (Exception ex)
            {
                // Any exception is reported as a job error through the message list instead of
                // being rethrown.
                m_errors.Add(ex.Message);
                return JobResult.ERROR;
            }
            finally
            {
                // A null error handler is passed so failures while closing do not replace the
                // job's actual result.
                inputVoxelStorage?.Close(new NullErrorHandler(), false, false, null);
                outputObjectStorage?.Close(new NullErrorHandler(), false, false, null);
            }

            // Cancellation can arrive after the last check inside the try, so it is tested once
            // more before reporting completion.
            return monitor.IsCanceled ? JobResult.CANCELED : JobResult.COMPLETE;
        }
    }

    class SegmentationPreviewSettings
    {
        public calnera.browser.Document Document { get; set; }
        public IImage5D SourceImageset { get; set; }
        public string OnnxModel { get; set; }
        public int[] Channels { get; set; }
        public int Plane { get; set; }
        public int Timepoint { get; set; }
        public Rectangle ViewerDataLocation { get; set; }
        public calnera.analysis.preview.PreviewLayerDescription[] PreviewLayers { get; set; }
        public PreviewClassInfo[] Classes { get; set; }
        public float PreviewOpacity { get; set; }
    }

    class PreviewClassInfo
    {
        public string Name { get; }
        public Color Color { get; }

        public PreviewClassInfo(string name, Color color)
        {
            Name = name;
            Color = color;
        }
    }

    class PreviewClassViewModel
    {
        public string Name { get; }
        public TrainerClassViewModel Class { get; }

        public PreviewClassViewModel(string name, TrainerClassViewModel clazz)
        {
            Name = name;
            Class = clazz;
        }
    }
}
