/*
 * Builds export jobs that copy every image of a source document into one new JPEG-compressed stack
 * file. The target path is the source path plus a fixed suffix, resolved against the working
 * directory when relative. The source is opened and a StackDataInfo covering each image's full
 * extent is derived; from these a stack description is built and a new-stack command run. The
 * resulting document is stored in every info, and one job per image is created that pairs source
 * image i with target image i. Failures are logged and return null.
 */
using System;
using System.IO;

using Microsoft.Extensions.Logging;

using calnera.browser;
using calnera.ImageAbstraction;

using static calnera.Browser;


namespace sisstackexportercs
{
    /// <summary>
    /// The StackExporter has only static methods.
    /// </summary>
    public class StackExporter
    {
        protected static ILogger Log
        {
            get { return LogManager.GetLogger<StackExporter>(); }
        }

        /// <summary>
        /// Describes a full-extent export of one image: all of x/y, every tick and plane and all
        /// channels, at zoom 1.
        /// </summary>
        private static StackDataInfo GetStackDataInfo(IImage5D scopeBase)
        {
            StackDataInfo info = new StackDataInfo();

            info.region.SetBounds2D(scopeBase.Bounds.Bounds2D);
            info.region.MinT = 0;
            info.region.MaxT = scopeBase.Bounds.SizeT - 1;
            info.region.MinZ = 0;
            info.region.MaxZ = scopeBase.Bounds.SizeZ - 1;
            info.region.Scope = scopeBase;

            info.destChannels = (int)scopeBase.Bounds.SizeC;
            info.compression = ImageStackPtr.CompressionJpeg;
            for (uint c = 0; c < (int)scopeBase.Bounds.SizeC; c++)
                info.sourceChannelSet.Add(c);

            info.zoomfactor = 1.0;

            PixelType pt = (PixelType)scopeBase.PixelType;

            info.pixeltype = pt;

            // JPEG compression is set unconditionally above, so a source whose pixels are not
            // 8-bit is exported as 8-bit with three destination channels; an 8-bit image keeps its
            // own channel count.
            if (info.compression == ImageStackPtr.CompressionJpeg
                && info.pixeltype != PixelType.UInt8)
            {
                info.pixeltype = PixelType.UInt8;

                info.destChannels = 3;
            }

            return info;
        }


        /// <summary>
        /// Creates a new JPEG compressed stack for the given file
        /// and one export job per image.
        /// </summary>
        /// <param name="fileToImport"></param>
        /// <returns>The export jobs, or null on error.</returns>
        public static StackExporterJob[] CreateStackExporterJobs(string fileToImport)
        {
            string filename = fileToImport + "_jpegcompr.sis";

            if (string.IsNullOrEmpty(filename))
            {
                Log.Error("Invalid filename");

                return null;
            }

            try
            {
                if (!Path.IsPathRooted(filename))
                    filename = LocationService.ResolveWorkingPath(filename);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);

                return null;
            }

            Document sourceDocument = DocumentHandler.getDocumentForFile(fileToImport, false);

            if (sourceDocument == null)
            {
                Log.Error("Unable to open file " + fileToImport);

                return null;
            }

            // One info per image, in image order; building the jobs below relies on this
            // index-for-index match with the target images.
            StackDataInfo[] scopes = new StackDataInfo[sourceDocument.ImageContainer.ImageCount];

            for (int i = 0; i < sourceDocument.ImageContainer.ImageCount; ++i)
            {
                var info = GetStackDataInfo(sourceDocument.ImageContainer.GetImageAt(i));
                info.fileName = filename;
                scopes[i] = info;
            }

            ScopeDescription[] descriptions = new ScopeDescription[scopes.Length];
            for (int i = 0; i < scopes.Length; i++)
            {
                StackDataInfo info = scopes[i];
                ScopeDescription desc = new ScopeDescription();
                desc.PixelType = info.pixeltype;
                var bounds = info.region.GetBounds2D();
                // The described size is the region scaled by the zoom factor, which is 1 for every
                // info built here.
                RectUtil.Zoom(ref bounds, info.zoomfactor);
                desc.Bounds = bounds;
                desc.Frames = info.ticks;
                desc.Planes = info.planes;
                desc.Channels = info.destChannels;
                desc.Id = info.scope_base.Id;
                desc.PixelSize = info.scope_base.PixelSize;
                desc.Name = info.scope_base.Name;
                descriptions[i] = desc;
            }

            StackDescription stack = new StackDescription();
            foreach (var desc in descriptions)
                stack.Scopes.Add(desc);
            // Compression and file name are taken from the first info; every info carries the same
            // values for both.
            stack.Compression = scopes[0].compression;

            DocumentReference docRef = new DocumentReference();
            if (!calnera.Browser.ExecuteCommand(CommandFactory.getNewStackCommand(docRef, scopes[0].fileName, stack)))
            {
                Log.Error("Can not create new image stack! (Error in new stack command.)");

                return null;
            }

            foreach (StackDataInfo info in scopes)
                info.result_document = docRef.Document;

            StackExporterJob[] jobs = new StackExporterJob[scopes.Length];
            // Only the first job runs the audit trail step, so the acquisition-finished event and
            // the save in StackExporterJob.run happen once for the shared target document rather
            // than once per image.
            bool skipAuditTrail = false;
            for (int i = 0; i < scopes.Length; i++)
            {
                jobs[i] = new StackExporterJob(sourceDocument, sourceDocument.ImageContainer.GetImageAt(i), docRef.Document.ImageContainer.GetImageAt(i), scopes[i], skipAuditTrail);
                skipAuditTrail = true;
            }

            return jobs;
        }
    }
}
