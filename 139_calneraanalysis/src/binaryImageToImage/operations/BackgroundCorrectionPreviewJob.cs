/*
 * Runs background correction on a zoomed preview image as a scheduled job, then builds two
 * composite bitmaps for a dialog: the corrected result and the estimated background. SetInput
 * stores the dialog settings and locks the input document. run then gets a processor and a preview
 * result from BackgroundCorrectionOperation, initializes the processor, and runs a Strategy once
 * per selected channel. Afterwards it reads each channel's "Result" and "Background" arrays back
 * from the preview result and colors each one with that channel's gradient. The channels are
 * merged into one image per kind by taking the per-pixel maximum, and the processor is released in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Processing; (no such namespace; nothing of it is used here)
using calnera.analysis.imageProcessing;
using calnera.analysis.imageToImage;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.strategies;
// using calnera.ImageAbstraction.Parameters.ModParameters; (no such namespace; nothing of it is used here)
// using calnera.ImageAbstraction.Parameters; (no such namespace; nothing of it is used here)
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.imageProcessing.utils;
// using Extensions; (no such namespace; nothing of it is used here)
using calnera.analysis.preview;

// using calnera.ImageAbstraction.Parameters.HierarchyParameters; (no such namespace; nothing of it is used here)
// using calnera.ImageAbstraction.Configuration; (no such namespace; nothing of it is used here)
// using calnera.Controls; (no such namespace; nothing of it is used here)
// using calnera.ImageAbstraction.Gradients; (no such namespace; nothing of it is used here)
using imagecore.interop;
using System.Drawing;
using calnera.analysis.imageToImage.processing;
namespace calnera.analysis.binaryImageToImage.operations
{
    // how to handle an own preview Image in the dialog box
    public class BackgroundCorrectionPreviewJob : calnera.browser.jobs.Job
    {
        /// <summary>
        /// Kept so Monitor_ProgressChanged can read the percentage of the monitor passed to run.
        /// </summary>
        IProgressMonitor m_monitor;
        /// <summary>
        /// Compared by reference in belongsTo.
        /// </summary>
        object m_family;

        /// <summary>
        /// Raised on every progress change of the running monitor, carrying its current percentage.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public System.Drawing.Bitmap BackgroundPreview { get; private set; }
        public System.Drawing.Bitmap ResultPreview { get; private set; }
        /// <summary>
        /// Holds one value per channel, added only when ConstantInput is set and the method is
        /// Automatic; each value is the first voxel of that channel's background data.
        /// </summary>
        public List<float> ThresholdsUsed { get; private set; }

        public BackgroundSubtractionDialogSettings Settings { get; set; }
        /// <summary>
        /// Set only when processor initialization reports an error.
        /// </summary>
        public string LastError { get; set; }

        public BackgroundCorrectionPreviewJob(object family)
        {
            m_family = family;
            // Each job instance gets its own BackgroundCorrectionPreviewJobSchedulingRule.
            Rule = new BackgroundCorrectionPreviewJobSchedulingRule();
        }

        public override bool belongsTo(object family)
        {
            // Because the parameter is object, == is reference equality, so only the exact object
            // given to the constructor matches.
            return (family == m_family);
        }

        /// <summary>
        /// With null settings or null Input no lock is taken, and run later returns Failed on the
        /// same checks.
        /// </summary>
        public void SetInput(BackgroundSubtractionDialogSettings settings)
        {
            Settings = settings;
            if (Settings == null)
                return;

            if (Settings.Input == null)
                return;

            AcquireDocumentLock((calnera.browser.Document)Settings.Input.Document, false);
        }

        public override calnera.browser.jobs.JobResult run(IProgressMonitor monitor)
        {
            if (Settings == null)
                return calnera.browser.jobs.JobResult.Failed;

            // Both storages are required; the extent is cloned from the zoomed input, so only the
            // preview-sized region is processed.
            if (Settings.Input == null || Settings.ZoomedInput == null)
                return calnera.browser.jobs.JobResult.Failed;

            Extent ext = Settings.ZoomedInput?.Extent.Clone();

            PreviewResult result;
            IProcessor processor;
            ImageFilter oFilter;
            MinMaxGatherer oMinMaxGatherer;

            // Besides result and processor, the factory returns a filter and a min/max gatherer
            // that this job does not use.
            BackgroundCorrectionOperation.CreateProcessorAndPreviewResult(Settings.MethodSettings, false, Settings.Input.Document.FilePath,
                Settings.ZoomedInput, null, out result, out processor,
                out oFilter, out oMinMaxGatherer);

            Strategy strategy = new Strategy();
            OperationResult opRes = OperationResult.Ok();

            m_monitor = monitor;
            monitor.ProgressChanged += Monitor_ProgressChanged;
            // One work unit for initialization plus one per channel, e.g. three channels give four
            // units.
            monitor.BeginTask("Background Correction", 1 + (Settings.Channels.Count));

            try
            {
                /* Prepare Initialization */
                opRes += processor.Init(ext, new NullProgressMonitor(monitor));

                if (!opRes.IsOk)
                {
                    LastError = opRes.Message;
                    return calnera.browser.jobs.JobResult.Failed;
                }

                // The same processor and extent are reused; only the input channel changes between
                // runs, and each channel's output is read back from result by channel id below.
                for (int i = 0; i < Settings.Channels.Count; ++i)
                {
                    /* Set Actual Channel in Processor/Filter */
                    UpdateProcessor(processor, Settings.Input.Extent.Channels[Settings.Channels[i].InputChannel]);

                    /* Run Strategy */

                    opRes += strategy.Run(processor, ext, ProcessingFlags.Preview, new SubProgressMonitor(monitor, 1.0));

                    // The first failing channel ends the job, and the finally block still releases
                    // the processor.
                    if (!opRes.IsOk)
                        return calnera.browser.jobs.JobResult.Failed;

                    if (monitor.IsCanceled)
                    {
                        return calnera.browser.jobs.JobResult.Cancelled;
                    }
                }

                /* Compose all layers */

                List<Tuple<float[,,], calnera.ImageAbstraction.ChannelSettings>> layers = new List<Tuple<float[,,], calnera.ImageAbstraction.ChannelSettings>>();
                List<Tuple<float[,,], calnera.ImageAbstraction.ChannelSettings>> layers1 = new List<Tuple<float[,,], calnera.ImageAbstraction.ChannelSettings>>();
                ThresholdsUsed = new List<float>();
                for (int i = 0; i < Settings.Channels.Count; ++i)
                {
                    // The lookup key is "." followed by the input channel index, e.g. channel 2
                    // gives ".2".
                    InputId id = new InputId("." + Settings.Channels[i].InputChannel.ToString(), null);
                    float[,,] rData = null;
                    float[,,] rData1 = null;
                    // If no data exists under a key, the array stays null.
                    result.TryGetData(id, "Result", out rData);
                    result.TryGetData(id, "Background", out rData1);

                    // The scope's display settings for the channel supply the gradient used to
                    // color it.
                    calnera.ImageAbstraction.ChannelSettings channel = Settings.Input.Scope.GetChannelSettings(Settings.Channels[i].InputChannel);

                    layers.Add(new Tuple<float[,,], calnera.ImageAbstraction.ChannelSettings>(rData, channel));
                    layers1.Add(new Tuple<float[,,], calnera.ImageAbstraction.ChannelSettings>(rData1, channel));

                    if (Settings.MethodSettings.ConstantInput && Settings.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Automatic)
                    {
                        ThresholdsUsed.Add(rData1[0, 0, 0]);
                    }
                        
                    // The composites are rebuilt after every channel, so each pass shows all
                    // channels processed so far and the last pass holds all of them.
                    ResultPreview = CreateBitMapFromLayers(layers);
                    BackgroundPreview = CreateBitMapFromLayers(layers1);
                    monitor.Worked();
                }
            }
            finally
            {
                // Runs on every exit from the try, including failure and cancel, and passes
                // whether the operations failed.
                processor.Release(ext, !opRes.IsOk, monitor);
            }

            // Cancellation is checked again after release, so a cancel during the last channel
            // still reports Cancelled.
            if (monitor.IsCanceled)
            {
                return calnera.browser.jobs.JobResult.Cancelled;
            }

            monitor.Done();
            return calnera.browser.jobs.JobResult.Succeeded;
        }

        /// <summary>
        /// Only image-to-image processors expose an input channel; any other processor is left
        /// unchanged.
        /// </summary>
        void UpdateProcessor(IProcessor processor, ChannelIdentifier inputChannel)
        {
            IImageToImageProcessor proc = processor as IImageToImageProcessor;
            if (proc != null)
            {
                proc.InputChannel = inputChannel;
            }
        }

        /// <summary>
        /// Size comes from the first layer: dimension 0 is width, dimension 1 is height, and only
        /// plane 0 of each layer is read. Returns null for a null or empty list.
        /// </summary>
        private static Bitmap CreateBitMapFromLayers(List<Tuple<float[,,], calnera.ImageAbstraction.ChannelSettings>> image)
        {
            if (image == null || image.Count == 0)
                return null;

            int width = image[0].Item1.GetLength(0);
            int height = image[0].Item1.GetLength(1);

            Bitmap bitmap = new Bitmap(width, height);

            // One row-major buffer (index y * width + x) is reused for every layer before it goes
            // to the gradient.
            float[] data = new float[width * height];

            List<System.Drawing.Bitmap> imagesPerChannel = new List<System.Drawing.Bitmap>();

            foreach (Tuple<float[,,], calnera.ImageAbstraction.ChannelSettings> tuple in image)
            {
                // A layer whose scaling or coloring throws is left out of the composite.
                try
                {
                    float minVal = float.MaxValue;
                    float maxVal = float.MinValue;

                    for (int x = 0; x < width; ++x)
                    {
                        for (int y = 0; y < height; ++y)
                        {
                            float c = tuple.Item1[x, y, 0];

                            if (c > maxVal)
                                maxVal = c;

                            if (c < minVal)
                                minVal = c;
                        }
                    }

                    for (int x = 0; x < width; ++x)
                    {
                        for (int y = 0; y < height; ++y)
                        {
                            // The minimum is subtracted, the result is divided by the maximum, and
                            // the value is clamped to 0..1; e.g. min 10, max 110 and value 60 give
                            // 50 / 110 ≈ 0.45.
                            data[y * width + x] = (float)Math.Max(0, Math.Min(1, (tuple.Item1[x, y, 0] - minVal) / (maxVal)));
                        }
                    }
                    imagesPerChannel.Add(tuple.Item2.Gradient.ToBitmap(data, new Size(width, height)));
                }
                catch
                {
                }
            }

            // Channels merge by the maximum of each color component, e.g. (200,0,0) and (0,150,0)
            // give (200,150,0); with no colored layers every pixel is black.
            for (int x = 0; x < width; ++x)
            {
                for (int y = 0; y < height; ++y)
                {
                    byte r = 0;
                    byte g = 0;
                    byte b = 0;

                    foreach (System.Drawing.Bitmap temp in imagesPerChannel)
                    {
                        System.Drawing.Color c = temp.GetPixel(x, y);

                        r = Math.Max(r, c.R);
                        g = Math.Max(g, c.G);
                        b = Math.Max(b, c.B);
                    }

                    bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb((int)r, (int)g, (int)b));
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Forwards the monitor's progress as this job's ProgressChanged event.
        /// </summary>
        private void Monitor_ProgressChanged(IProgressMonitor sender, ProgressChangedEventArgs e)
        {
            ProgressChanged?.Invoke(this, new ProgressEventArgs(m_monitor.Percentage));
        }
    }
}
