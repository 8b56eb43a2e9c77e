/*
 * Exports a region of the current image stack into a new stack, using a dialog and a background
 * job. run wraps getParametersAndExport, which checks for a document, a stack view model and a
 * scope. It then builds a starting region from the first selected object's bounds, or from the
 * view's bounds, and shows the dialog. On OK, the size check runs and a stack description is
 * built. The result document is created and handed to performExport, which copies channel
 * settings. process then schedules a job whose finish handler reports errors. m_stackInfo is
 * filled by the dialog and shared by reference through every later step.
 */
namespace sisstackexporter
{
    using calnera;
    using calnera.browser;
    using calnera.browser.commands;
    using calnera.browser.jobs;
    using static calnera.BrowserUI;
    using calnera.ImageAbstraction;
    using calnera.objectstore;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    internal partial class SisStackExporter : Exporter
    {
        /// <summary>
        /// Filled by the dialog's getExportInfo on each confirmed export and reused across runs.
        /// The locals info, inf and region, and the info parameters, all refer to this same object,
        /// so changes made through them land here.
        /// </summary>
        private sisstackexportercs.StackDataInfo m_stackInfo;

        public SisStackExporter()
        {
            m_stackInfo = new sisstackexportercs.StackDataInfo();
        }

        /// <summary>
        /// Every exception from the export path surfaces as one error box that shows its message,
        /// including the ones thrown on purpose for missing data or failed size checks. The boolean
        /// result of getParametersAndExport is discarded.
        /// </summary>
        public override void run(ViewerContext viewerContext)
        {
            try
            {
                this.getParametersAndExport(viewerContext);
            }
            catch (Exception ex)
            {
                string caption = "Error";
                MessageBox.Show(
                    "There was an Error in the export process: " + ex.Message,
                    caption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns false for a null context or a cancelled dialog, and true once the job is
        /// scheduled; every other failure is thrown for run to display.
        /// </summary>
        private Boolean getParametersAndExport(ViewerContext viewerContext)
        {
            if (viewerContext == null)
                return false;

            Document doc = viewerContext.getDocument();
            if (doc == null)
            {
                throw new Exception("There is no document available.");
            }

            StackViewModel sm = viewerContext.getViewModel() as StackViewModel;
            if (sm == null)
            {
                throw new Exception("There is no stack view model available.");
            }

            IImage5D sourceScope = sm.getScope();
            if (sourceScope == null)
            {
                throw new Exception("There is no scope available.");
            }

            sisstackexportercs.ExportRegion cb = new sisstackexportercs.ExportRegion();
            bool bIsObjectBounds = false;

            long objID;
            // Only the first selected object is considered; with an empty selection the view
            // bounds below are used.
            if (sm.getViewSelection().GetFirst() is { } objID2)
            {
                objID = objID2;
                var docStoreFactory = calnera.objectstore.commands.DocumentObjectStore.GetStore(sm.getDocument(), false);
                using (var store = docStoreFactory.CreateStore())
                {
                    ObjectBounds bounds = store.GetBounds(objID);
                    // If the store holds no bounds for the object, bIsObjectBounds stays false and
                    // the view fallback applies.
                    if (bounds != null)
                    {
                        cb.MinX = bounds.X1;
                        cb.MaxX = bounds.X2;
                        cb.MinY = bounds.Y1;
                        cb.MaxY = bounds.Y2;
                        cb.MinZ = bounds.Z1;
                        cb.MaxZ = bounds.Z2;
                        cb.MinT = bounds.T1;
                        cb.MaxT = bounds.T2;
                        bIsObjectBounds = true;
                    }
                }
            }

            // Scope is assigned to cb only in this fallback; performExport later sets the scope on
            // the exported region in both cases.
            if (!bIsObjectBounds)
            {
                cb.SetBounds2D(sm.getStackBounds());
                // Tick and plane limits are cast to Int32 to fit the region fields.
                cb.MinT = (Int32)sm.getTickMin();
                cb.MaxT = (Int32)sm.getTickMax();
                cb.MinZ = (Int32)sm.getPlaneMin();
                cb.MaxZ = (Int32)sm.getPlaneMax();
                cb.Scope = sourceScope;
            }

            // The 2D rectangle is passed through RectUtil.Normalize and written back before the
            // dialog sees it.
            Rectangle roi = cb.GetBounds2D();
            RectUtil.Normalize(ref roi);
            cb.SetBounds2D(roi);

            // Create export dialog
            calnera.browser.SisStackExporterDialog dlg = new calnera.browser.SisStackExporterDialog(sourceScope.PixelType);

            dlg.setViewerContext(viewerContext);
            // The flag tells the dialog whether the starting region came from a selected object.
            dlg.setStartRegion(cb, bIsObjectBounds);

            // Modal; the export continues only after the dialog closes with OK.
            dlg.ShowDialog();

            if (dlg.DialogResult == DialogResult.OK)
            {
                IImageContainer sourceStack = doc.ImageContainer;
                if (sourceStack == null)
                {
                    throw new Exception("There is no input stack available.");
                }

                if (dlg.getExportInfo(m_stackInfo, viewerContext) == false)
                {
                    throw new Exception("Can not obtain the stack informations!");
                }

                sisstackexportercs.StackDataInfo info = m_stackInfo;
                // Result codes: 0 is fine, 1 is too little disk, 2 is too little RAM, and 3 (null
                // info) falls to the default case.
                int memstate = checkSize(info.fileName, info);
                switch (memstate)
                {
                    case 0:

                        DocumentReference ptarget = new DocumentReference();
                        ViewerContextReference wnd = new ViewerContextReference();

                        // inf is the same object as m_stackInfo. For JPEG a non-Int8 pixel type is
                        // switched to Int8 with 3 destination channels, and eResultPixelType below
                        // picks that up.
                        if (m_stackInfo.compression == ImageStackPtr.CompressionJpeg)
                        {
                            sisstackexportercs.StackDataInfo inf = m_stackInfo;
                            if (inf.pixeltype != PixelType.Int8)
                            {
                                inf.pixeltype = PixelType.Int8;
                                m_stackInfo.destChannels = 3;
                            }

                        }

                        PixelType eResultPixelType = m_stackInfo.pixeltype;
                        ScopeDescription newsd = new ScopeDescription();
                        newsd.PixelType = eResultPixelType;
                        Rectangle roi2 = m_stackInfo.region.GetBounds2D();
                        // Only the 2D bounds are scaled by the zoom factor; frames, planes and
                        // channels come straight from the export info.
                        RectUtil.Zoom(ref roi2, m_stackInfo.zoomfactor);
                        newsd.Bounds = roi2;
                        newsd.Frames = m_stackInfo.ticks;
                        newsd.Planes = m_stackInfo.planes;
                        newsd.Channels = m_stackInfo.destChannels;

                        StackDescription sSD = new StackDescription();
                        sSD.Scopes.Add(newsd);

                        sSD.Compression = m_stackInfo.compression;

                        // When the result is to be shown, the new-stack command creates the
                        // document through ptarget and wnd; otherwise the document handler creates
                        // it directly.
                        if (dlg.getShowExportResult())
                        {

                            Command cmd = CommandFactory.getNewStackCommand(ptarget, wnd, m_stackInfo.fileName, sSD);
                            if (Browser.ExecuteCommand(cmd) == false)
                            {
                                throw new Exception("Can not create new image stack! (Error in new stack command.)");
                            }

                            // ptarget is filled in by the executed command.
                            m_stackInfo.result_document = ((DocumentReference)ptarget).Document;

                        }
                        else
                        {

                            Document doc2 = Browser.DocumentHandler.createDocument(m_stackInfo.fileName, sSD);
                            m_stackInfo.result_document = doc2;
                            if (m_stackInfo.result_document == null)
                            {
                                throw new Exception("Can not create result document.");
                            }
                        }

                        IImageContainer ic = m_stackInfo.result_document.ImageContainer;
                        if (ic == null)
                        {
                            throw new Exception("Can not create result image stack.");
                        }

                        // The annotation flag must be set before performExport passes the info on
                        // to the job.
                        m_stackInfo.CopyObjects = dlg.getExportExportAnnotations();

                        sisstackexportercs.StackDataInfo region = m_stackInfo;
                        if (!performExport(viewerContext, sourceStack, ic, region, dlg.getShowExportResult()))
                        {
                            throw new Exception("An error occurred while export operation.");
                        }

                        GC.KeepAlive(this);
                        return true;

                    case 1:

                        throw new Exception("There is not enough free disk space to perform the export operation.");

                    case 2:

                        throw new Exception("There is not enough free main memory (RAM) space to perform the export operation.");

                    default:

                        throw new Exception("Unknown Memory State! Can not perform the export operation");

                }
            }

            return false;

        }

        private bool performExport(
            ViewerContext viewerContext,
            IImageContainer sourceStack,
            IImageContainer targetStack,
            sisstackexportercs.StackDataInfo region,
            Boolean show_result)
        {
            // The source image count is stored on the info; a source with no images aborts the
            // export.
            Int32 scopeNum = sourceStack.ImageCount;
            region.scopeNum = scopeNum;

            if (scopeNum == 0)
            {
                GC.KeepAlive(this);
                return false;
            }

            StackViewModel sm = viewerContext.getViewModel() as StackViewModel;
            if (sm == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            IImage5D sourceScope = sm.getScope();
            // Overrides the region's scope with the view's current scope, whichever way the region
            // was built.
            region.region.Scope = sourceScope;

            // Only the first image of the new container receives pixel size, channel settings and
            // data.
            IImage5D targetImage = targetStack.GetImageAt(0);
            targetImage.SetPixelSize(sourceScope.PixelSize);

            // Channel settings are copied unless this is a JPEG export from a non-Int8 source,
            // where the target was forced to 3 Int8 channels.
            if (((region.compression != ImageStackPtr.CompressionJpeg) || sourceScope.PixelType == PixelType.Int8))
            {
                // When channel counts differ, only visible channels are copied, packed into
                // consecutive target slots. With 4 source channels where only 1 and 3 are visible,
                // target channels 0 and 1 get the settings of source channels 1 and 3.
                Boolean useShown = sourceScope.Bounds.SizeC != targetImage.Bounds.SizeC;
                UInt32 channelNo = 0;

                for (UInt32 ch = 0; ch < sourceScope.Bounds.SizeC; ch++)
                {
                    if (!useShown || sm.isChannelVisible(ch))
                    {
                        targetImage.SetChannelSettings((Int32)(channelNo++), sourceScope.GetChannelSettings((Int32)ch));
                    }
                }
            }

            GC.KeepAlive(this);
            return this.process(viewerContext, sourceScope, targetImage, region, show_result);
        }

        private Boolean process(
            ViewerContext viewerContext,
            IImage5D sourceScope,
            IImage5D targetScope,
            sisstackexportercs.StackDataInfo info,
            Boolean show_result)
        {
            if (sourceScope == null)
            {
                MessageBox.Show(
                    "Base image set not available.",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);

                GC.KeepAlive(this);
                return false;
            }

            if (targetScope == null)
            {
                MessageBox.Show(
                    "Result image set not available.",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);

                GC.KeepAlive(this);
                return false;
            }

            if (info == null)
            {
                MessageBox.Show(
                    "Region not available.",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);

                GC.KeepAlive(this);
                return false;
            }

            try
            {
                sisstackexportercs.StackExporterJob job = null;

                // A hidden result uses the active viewer's document as the job's document; a shown
                // result uses the passed context's document.
                if (show_result == false)
                {
                    job = new sisstackexportercs.StackExporterJob(
                        BrowserUI.ViewerManager.getActiveViewerContext().getDocument(),
                        sourceScope,
                        targetScope,
                        info,
                        false);
                }
                else
                {
                    job = new sisstackexportercs.StackExporterJob(
                        viewerContext.getDocument(),
                        sourceScope,
                        targetScope,
                        info,
                        false);
                }

                job.Name = "SIS Stack Exporter";

                // catching event...
                job.JobFinished += new JobFinishedEventHandler(this.handleJobFinished);

                // start job
                Browser.JobManager.schedule(job);
            }
            catch (Exception)
            {
                // Failures while creating or scheduling the job only return false, which
                // getParametersAndExport turns into a generic export error.
                return false;
            }

            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Inserts str before the last dot, or appends it if there is no dot. "a.b.tif" with "_1"
        /// gives "a.b_1.tif", and "stack" gives "stack_1".
        /// </summary>
        private String InsertStringBeforePoint(String filename, String str)
        {
            Int32 pos = filename.LastIndexOf(".");
            if (pos >= 0)
                filename = filename.Insert(pos, str);
            else
                filename = filename + str;

            GC.KeepAlive(this);
            return filename;
        }

        private Int32 checkSize(
            String filename,
            sisstackexportercs.StackDataInfo info)
        {
            if (info == null)
                return 3;

            // The element count is built in long, starting from a long width, so it cannot
            // overflow Int32. For example, 2048 x 2048 x 100 planes x 10 ticks x 3 channels gives
            // 12,582,912,000, which is passed to the disk check.
            long pxxy = (long)info.width * info.height;
            long pxxyz = info.planes * pxxy;
            long pxxyzt = info.ticks * pxxyz;
            long pxxyztc = info.destChannels * pxxyzt;

            if (!checkDiskSize(filename, pxxyztc))
                return 1;

            // The RAM check uses a fixed 1,048,576 regardless of the stack's dimensions.
            if (!checkRamSize(1024 * 1024))
                return 2;

            return 0;
        }

        /// <summary>
        /// called on reporting finish...
        /// </summary>
        /// <param name="job"></param>
        private void handleJobFinished(Job job)
        {
            // Only an error result shows a message; every other job result finishes silently.
            if (job.Result == JobResult.JOB_RESULT_ERROR)
            {
                MessageBox.Show(
                    "There was an Error in the export process!",
                    "Error",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            GC.KeepAlive(this);
        }
    }
}
