/*
 * Exports the current image set as a video. run hands off to job, which rejects a viewer without a
 * document or an image set with no time points, planes or channels, shows AviExporterDialog,
 * copies its choices into a VideoExportSettings and schedules an ExportJob on the document.
 * doExport turns those settings into an ExportBounds box in X, Y, plane and time, asks for
 * confirmation when that box holds a single frame, and passes everything to writeToAVIFile.
 * GetSupportedFormats fills the file-type lists, and checkDiskSize and checkFileExists are small
 * yes/no helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using calnera.ImageAbstraction;
using static calnera.Browser;
using calnera.objectstore.commands;
using calnera.objectstore;
using calnera.visionui;
using System.IO;
using calnera.browser.jobs;
// using calnera.Image.FileFormat; (not in this code base; nothing of it is used here)
using ffmpegwrapper;
using System.Runtime.ExceptionServices;
using System.Runtime;



namespace calnera.browser.avi_exporter
{
    partial class AviExporter : Exporter
    {
        public override void run(ViewerContext viewerContext)
        {
            job(viewerContext);
        }

        /// <summary>
        /// Returns FAILURE without touching the monitor when the context, document, file name or
        /// stack view model is missing or the region mode is unhandled, and ABORTED when the user
        /// declines a one-frame video.
        /// </summary>
        public JobResult doExport(VideoExportSettings settings, IProgressMonitor monitor)
        {
            ViewerContext viewerContext = settings.viewerContext;

            if (viewerContext == null) { return JobResult.FAILURE; }

            Document doc = viewerContext.getDocument();
            if (doc == null) { return JobResult.FAILURE; }

            if (string.IsNullOrEmpty(settings.Filename)) { return JobResult.FAILURE; }

            StackViewModel stackViewModel = viewerContext.getStackViewModel();
            if (stackViewModel == null) { return JobResult.FAILURE; }

            IImage5D scope = stackViewModel.getScope();
            ExportBounds videoBoundaries = new ExportBounds();
            // ExportBounds limits are inclusive, so each Rectangle Right or Bottom is reduced by
            // one: an image 512 pixels wide with Left 0 has Right 512 and gives X1 0, X2 511.
            switch (settings.selectedRegion)
            {
                case VideoExportSettings.SelectedRegions.Region_Visible:
                    {
                        bool fromSelection = false;
                        long? viewSelectionFirst = stackViewModel.getViewSelection().GetFirst();
                        // A selected object takes precedence over the view: its stored bounds in
                        // all four axes are copied, so the video covers just that object across
                        // its own planes and time points. If the id has no stored object, the view
                        // fallback below runs.
                        if (viewSelectionFirst != null)
                        {
                            ObjectViewSettings objectSettings = stackViewModel.ObjectSettings;
                            using (IObjectStoreCommands commands = DocumentObjectStore.GetStore(settings.viewerContext.getDocument(), objectSettings.UseAnalysis).CreateCommands())
                            {
                                StorageObject storageObject = commands.GetObject(viewSelectionFirst.Value);
                                if (storageObject != null)
                                {
                                    fromSelection = true;

                                    ObjectBounds bounds = storageObject.Bounds;

                                    videoBoundaries.X1 = bounds.X1;
                                    videoBoundaries.X2 = bounds.X2;
                                    videoBoundaries.Y1 = bounds.Y1;
                                    videoBoundaries.Y2 = bounds.Y2;
                                    videoBoundaries.Z1 = bounds.Z1;
                                    videoBoundaries.Z2 = bounds.Z2;
                                    videoBoundaries.T1 = bounds.T1;
                                    videoBoundaries.T2 = bounds.T2;
                                }
                            }
                        }

                        // The visible rectangle is in zoomed units; scaling by the inverse zoom
                        // factor brings it to image pixels, and the intersection clips any part of
                        // the view outside the image. Plane and time are pinned to the current
                        // ones, so this fallback always yields one frame and reaches the
                        // confirmation below.
                        if (fromSelection == false)
                        {
                            Rectangle viewBounds = stackViewModel.getViewBounds();
                            RectUtil.Zoom(ref viewBounds, 1.0 / stackViewModel.getZoomFactor());
                            Rectangle realBounds = scope.Bounds.Bounds2D;
                            viewBounds.Intersect(realBounds);

                            videoBoundaries.X1 = viewBounds.Left;
                            videoBoundaries.X2 = viewBounds.Right - 1;
                            videoBoundaries.Y1 = viewBounds.Top;
                            videoBoundaries.Y2 = viewBounds.Bottom - 1;
                            videoBoundaries.Z1 = (int)stackViewModel.getPlane();
                            videoBoundaries.Z2 = (int)stackViewModel.getPlane();
                            videoBoundaries.T1 = (int)stackViewModel.getTick();
                            videoBoundaries.T2 = (int)stackViewModel.getTick();
                        }
                        break;
                    }
                case VideoExportSettings.SelectedRegions.Region_XY:
                    {
                        // Whole image in XY, every plane from 0 to SizeZ - 1 and every time point.
                        Rectangle boundariesXY = scope.Bounds.Bounds2D;
                        videoBoundaries.X1 = boundariesXY.Left;
                        videoBoundaries.X2 = boundariesXY.Right - 1;
                        videoBoundaries.Y1 = boundariesXY.Top;
                        videoBoundaries.Y2 = boundariesXY.Bottom - 1;
                        videoBoundaries.Z1 = 0;
                        videoBoundaries.Z2 = scope.Bounds.SizeZ - 1;
                        videoBoundaries.T1 = 0;
                        videoBoundaries.T2 = scope.Bounds.SizeT - 1;
                        break;
                    }
                case VideoExportSettings.SelectedRegions.Region_XT:
                    {
                        // Whole image in XY at the current plane only, across every time point;
                        // for example SizeT 20 gives T1 0 and T2 19.
                        Rectangle boundariesXT = scope.Bounds.Bounds2D;
                        videoBoundaries.X1 = boundariesXT.Left;
                        videoBoundaries.X2 = boundariesXT.Right - 1;
                        videoBoundaries.Y1 = boundariesXT.Top;
                        videoBoundaries.Y2 = boundariesXT.Bottom - 1;
                        uint plane = stackViewModel.getPlane();
                        videoBoundaries.Z1 = (int)plane;
                        videoBoundaries.Z2 = (int)plane;
                        videoBoundaries.T1 = 0;
                        videoBoundaries.T2 = scope.Bounds.SizeT - 1;
                        break;
                    }
                default:
                    return JobResult.FAILURE;
            }

            videoBoundaries.Scope = scope;
            // Equal plane limits and equal time limits mean one frame; any answer other than Yes
            // ends the export as ABORTED before anything is written.
            if ((videoBoundaries.Z1 == videoBoundaries.Z2) && (videoBoundaries.T1 == videoBoundaries.T2))
            {
                // Only one frame
                string oneplane = "Your video will contain only one frame which may cause problems when viewing the exported video.\n\nDo you want to create the video anyway?";
                string caption = Product.GetApplicationName();
                if (MessageBox.Show(oneplane, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return JobResult.ABORTED;
                }
            }

            // Done is called on both outcomes of the write.
            if (!writeToAVIFile(doc, scope, settings, videoBoundaries, monitor))
            {
                monitor.Done();
                return JobResult.FAILURE;
            };
            monitor.Done();
            return JobResult.SUCCESS;
        }

        /// <summary>
        /// Both lists are cleared and filled in step, so index i of supportedFileFormats matches
        /// index i of the filter strings, with avi first. Each codec whose extension is not avi
        /// adds one pair, e.g. a codec named Codec A with extension mp4 adds mp4 and "Codec A
        /// (*.mp4)|*.mp4"; codecs sharing an extension each add their own pair. Always returns
        /// true.
        /// </summary>
        public bool GetSupportedFormats(IList<string> supportedFileFormats, IList<string> supportedFileFormatsDescription)
        {
            supportedFileFormats.Clear();
            supportedFileFormats.Add("avi");

            supportedFileFormatsDescription.Clear();
            supportedFileFormatsDescription.Add("AVI Video file (*.avi)|*.avi");

            List<VideoFormat> codecList = FFmpegWrapper.CreateVideoFormatList();
            if (codecList.Count > 0 )
            {
                foreach(VideoFormat vf in codecList)
                {
                    string extension = "avi";
                    if (vf.Codec.Extension != extension)
                    {
                        extension = vf.Codec.Extension;
                        supportedFileFormats.Add(extension);

                        string description = string.Format("{0} (*.{1})|*.{2}", vf.Codec.Name, extension, extension);
                        supportedFileFormatsDescription.Add(description);
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Returns false only when the drive holding path has free space at or below sizeToCheck,
        /// e.g. 100 bytes free and 100 needed gives false; a path with no root, such as a relative
        /// one, or any exception gives true.
        /// </summary>
        private bool checkDiskSize(string path, long sizeToCheck)
        {
            try
            {
                string root = Path.GetPathRoot(path);
                if (string.IsNullOrEmpty(root))
                {
                    return true;
                }
                DriveInfo di = new DriveInfo(root);
                bool retVal = di.TotalFreeSpace <= sizeToCheck ? false : true;
                GC.KeepAlive(this);
                return retVal;
            }
            catch (Exception)
            {
                return true;
            }
        }
        
        private void job(ViewerContext viewerContext)
        {
            if (viewerContext.getDocument() == null)
            {
                return;
            }

            IImage5D scope = viewerContext.getStackViewModel().getScope();
            // An image set with zero time points, planes or channels has nothing to render, so the
            // user is told and no dialog opens.
            if (scope == null || scope.Bounds.SizeT == 0 || scope.Bounds.SizeZ == 0 || scope.Bounds.SizeC == 0)
            {
                MessageBox.Show("The current image set does not contain any data and can not be exported.", "Movie Export");
                return;
            }

            // set default file name
            string filename = Path.GetFileNameWithoutExtension(viewerContext.getDocument().getFileName());

            // The suggested name is the document's file name without folder or extension, e.g.
            // run1 for run1.dat.
            AviExporterDialog dialog = new AviExporterDialog(this, filename);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The export does not run here: the settings capture the dialog's choices and the
                // viewer context, and the job is scheduled with a DocumentSchedulingRule on this
                // document and the AutoDelete flag.
                VideoExportSettings settings = new VideoExportSettings();
                settings.selectedRegion = dialog.getSelectedRegion();
                settings.CodecSettings = dialog.getSelectedVideoFormat();
                settings.viewerContext = viewerContext;
                settings.Filename = dialog.getFileName();
                settings.overlaySettings = dialog.getOverlaySettings();
                settings.FrameCount = 0;
                settings.selectedRegionAspectRatioMode = dialog.getSelectedRegionAspectMode();
                settings.UseChannelSplit = dialog.UseChannelSplit;
                settings.IncludeAllChannelsInChannelSplit = dialog.IncludeAllChannelsInChannelSplit;
                settings.DrawChannelSplitBorder = dialog.DrawChannelSplitBorder;

                Document document = viewerContext.getDocument();
                ExportJob job = new ExportJob(document, this, settings);
                job.Name = "Exporting video";
                job.Rule = new DocumentSchedulingRule(document);
                JobManager.schedule(job, JobSchedulingFlags.AutoDelete);
            }
        }

        /// <summary>
        /// Returns true only when the file exists and the user picks Cancel on the overwrite
        /// prompt; a missing file or OK returns false.
        /// </summary>
        private bool checkFileExists(string fileName) 
        {
            bool retVal = false;
            if (File.Exists(fileName))
            {
                string caption = "Warning", message;
                message = " already exists. Do you want to overwrite the file?";              

                if (MessageBox.Show("The file " + fileName + message, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) 
                {
                    // Cancelled by the user
                    retVal = true;                    
                }                 
            }
            return retVal;
        }
    }
}
