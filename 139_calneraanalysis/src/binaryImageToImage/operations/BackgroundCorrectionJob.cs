/*
 * Carries out background correction as a scheduled job. SetInputOutput stores the settings and
 * output storage and takes document locks. Run then builds two processors, one from the chosen
 * method settings and one set up to copy, and walks the channel settings, pointing the matching
 * processor at each input and output channel pair. Corrected channels also get a color range
 * command built from the gathered min/max, kept in ColorMappingCommands for the command's undo and
 * redo. A small progress event argument type and a scheduling rule that conflicts only with its
 * own kind complete the file.
 */
using calnera.analysis.binaryImageToImage.operations;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.strategies;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.imageToImage.processing;
// using calnera.analysis.operation.service.support.factory; (no such namespace; nothing of it is used here)
using calnera.analysis.preview;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.processing.data;
// using Buffer = calnera.analysis.core.Buffer; (no such type; Buffer is not used here)
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.binaryImageToImage.operations
{
    /// <summary>
    /// Its public fields are set through SetInputOutput before scheduling. ColorMappingCommands is
    /// filled during run and read afterwards by the command's undo and redo.
    /// </summary>
    public class BackgroundCorrectionJob : Job
    {
        public BackgroundSubtractionDialogSettings Settings       ;
        public VoxelStorage                        Output         ;
        public bool                                SaveDocument   ;
        public List<ColorCommand>                  ColorMappingCommands { get; set; }

        public BackgroundCorrectionJob()
        {
            ColorMappingCommands = new List<ColorCommand>();
            Name = "Background Correction";
        }

        /// <summary>
        /// Stores both values even when null, but takes locks only when settings, input and output
        /// are all present. The output document gets its own lock only when it differs from the
        /// input document, as in a new-file run.
        /// </summary>
        public void SetInputOutput(BackgroundSubtractionDialogSettings settings, VoxelStorage output)
        {
            Settings = settings;
            Output   = output;
            if (Settings == null) return;
            if (Settings.Input == null) return;
            if (Output == null) return;
            AcquireDocumentLock((Document)Settings.Input.Document, false);
            
            if (Output.Document != Settings.Input.Document)
            {
                AcquireDocumentLock((Document)Output.Document, false);
            }
        }

        /// <summary>
        /// Fails at once without settings or input. The monitor gets one unit per channel setting,
        /// and each processed channel consumes one unit through a SubProgressMonitor.
        /// </summary>
        public override JobResult run(IProgressMonitor monitor)
        {
            if (Settings == null) return JobResult.JOB_FAILED;
            if (Settings.Input == null) return JobResult.JOB_FAILED;

            // processor 1 subtracts the background
            BackgroundCorrectionOperation.CreateProcessor
            (
                Settings.MethodSettings, 
                false, 
                Settings.Input.Document.FilePath, 
                Settings.Input,
                Output, 
                null,
                out IProcessor processor,
                out ImageFilter filter,
                out MinMaxGatherer gatherer
            );
            // processor 2 copies the image channel
            BackgroundCorrectionOperation.CreateProcessor
            (
                GetCopyChannelSettings(),
                false,
                Settings.Input.Document.FilePath, 
                Settings.Input,
                Output, 
                null,
                out IProcessor copyProcessor,
                out filter,
                out MinMaxGatherer copyGatherer
            );
            
            
            // Both processors share one cloned input extent, which is passed to Init, Run and
            // Release alike.
            var inputExtent = Settings.Input.Extent.Clone();
            var strategy = new Strategy();
            var result = OperationResult.Ok();

            monitor.BeginTask("Background Correction", Settings.Channels.Count);
            try
            {
                result += processor.Init(inputExtent, new NullProgressMonitor(monitor));
                if (!result.IsOk) return JobResult.JOB_FAILED;
                result += copyProcessor.Init(inputExtent, new NullProgressMonitor(monitor));
                if (!result.IsOk) return JobResult.JOB_FAILED;

                // Cleared so that running the job again does not keep commands from an earlier
                // run.
                ColorMappingCommands.Clear();
                for (var i = 0; i < Settings.Channels.Count; ++i)
                {
                    var outputChannel = Settings.Channels[i].OutputChannel;
                    var inputChannel  = Settings.Channels[i].InputChannel;
                    // find channel identifier
                    ChannelIdentifier channelId = null;
                    // Looks up the output channel identifier by index. A setting whose
                    // OutputChannel matches no output channel index is neither corrected nor
                    // copied.
                    for (int j = 0; j < Output.Extent.Channels.Length; j++)
                    {
                        if (Output.Extent.Channels[j].ChannelIndex == outputChannel)
                        {
                            channelId = Output.Extent.Channels[j];
                            break;
                        }
                    }
                    if (channelId != null)
                    {
                        if (Settings.Channels[i].Action == ChannelAction.Correct)
                        {
                            // background correction
                            UpdateProcessor(
                                processor,
                                Settings.Input.Extent.Channels[inputChannel], 
                                channelId);
                            // Results accumulate across channels, and the check after each channel
                            // stops at the first failure.
                            result += strategy.Run(processor, inputExtent, ProcessingFlags.None,
                                new SubProgressMonitor(monitor, 1));

                            // create color command for min max adjustment
                            if (gatherer != null)
                            {
                                // The gathered min/max of the corrected channel becomes its
                                // display range. The command stays out of history and is kept only
                                // if it executes, so the owning command can undo and redo it.
                                ColorCommand colorCommand = new ColorCommand((Document)Output.Document, Output.Scope,
                                    channelId.ChannelIndex);

                                // If the gatherer has no entry for the channel, the
                                // null-conditional chain leaves RangeMin and RangeMax null.
                                colorCommand.RangeMin = gatherer.GetMinMaxForChannel(channelId)?.FirstOrDefault()
                                    ?.Minimum;
                                colorCommand.RangeMax = gatherer.GetMinMaxForChannel(channelId)?.FirstOrDefault()
                                    ?.Maximum;
                                
                                colorCommand.PutIntoHistory = false;
                                if (colorCommand.canExecute())
                                {
                                    if (colorCommand.execute())
                                    {
                                        ColorMappingCommands.Add(colorCommand);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // copy channel
                            UpdateProcessor(
                                copyProcessor,
                                Settings.Input.Extent.Channels[inputChannel], 
                                channelId);
                            result += strategy.Run(copyProcessor, inputExtent, ProcessingFlags.None,
                                new SubProgressMonitor(monitor, 1));
                        }

                        // Stops after a failing channel or on cancellation; the finally block
                        // still releases both processors.
                        if (!result.IsOk) return JobResult.JOB_FAILED;
                        if (monitor.IsCanceled) return JobResult.JOB_CANCELED;
                    }
                }
            }
            finally
            {
                // Release is told whether the accumulated result failed.
                processor.Release(inputExtent, !result.IsOk, monitor);
                copyProcessor.Release(inputExtent, !result.IsOk, monitor);
            }
            
            if (monitor.IsCanceled) return JobResult.JOB_CANCELED;
            monitor.Done();
            return JobResult.JOB_FINISHED;
        }

        /// <summary>
        /// Manual correction with a constant threshold of 0 and the color range maintained; run
        /// builds its copy processor from these settings for channels that are not corrected.
        /// </summary>
        private BackgroundCorrectionSettings GetCopyChannelSettings()
        {
            var settings = new BackgroundCorrectionSettings
            {
                 CorrectionMethod   = ImageCorrectionMethod.Manual,
                 Threshold          = 0,
                 ConstantInput      = true,
                 MaintainColorRange = true,
            };
            return settings;
        }

        /// <summary>
        /// Retargets a processor to one channel pair before each run. A processor that is not an
        /// IImageToImageProcessor is left unchanged.
        /// </summary>
        private void UpdateProcessor(IProcessor processor, ChannelIdentifier inputChannel, ChannelIdentifier outputChannel)
        {
            if (processor is IImageToImageProcessor converter)
            {
                converter.InputChannel = inputChannel;
                converter.OutputChannel = outputChannel;
            }
        }
    }

    public class ProgressEventArgs : System.EventArgs
    {
        public int Percentage;

        public ProgressEventArgs(int percentage)
        {
            Percentage = percentage;
        }
    }
    
    /// <summary>
    /// Reports a conflict only with another rule of this same type and with no other rule.
    /// </summary>
    internal class BackgroundCorrectionPreviewJobSchedulingRule : ISchedulingRule
    {
        public BackgroundCorrectionPreviewJobSchedulingRule() {}

        public bool isConflicting(ISchedulingRule rule)
        {
            if (rule is BackgroundCorrectionPreviewJobSchedulingRule) return true;

            return false;
        }
    }
}
