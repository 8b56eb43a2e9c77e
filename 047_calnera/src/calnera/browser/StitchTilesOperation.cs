/*
 * Helpers for a tile-stitching operation, built around the completion handler for an import job.
 * When an import finishes, importJobFinished looks up the open documents for the definition's
 * first input and first output. It then copies the source's acquisition metadata onto the last
 * image of the output container. Both documents are locked and their metadata stores opened inside
 * one try block, so a failure midway is logged rather than propagated. The finally block disposes
 * the stores, releases the locks and signals the output document as changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using imagecore.metadata;
using static calnera.Browser;
using calnera.ImageAbstraction;
using calnera.browser.importexport;
// using MSLogger = imagecore.msNative.Utils.MSLogger; (not in this code base; not used here)
using calnera.browser.jobs.SJobManager;
using BrowserControls.Gallery;
using ImportExportCore.Properties;
using ImportExportCore.PropertyEditors;

using gal = calnera.browser.gallery;
using ct = System.ComponentModel.Container;
using drs = System.Diagnostics;
using grp = System.Drawing;
using grpd = System.Drawing.Drawing2D;
using res = calnera.browser.addins.MenuResources;
namespace calnera.browser
{
    class StitchTilesOperation
    {
        /// <summary>
        /// Same contract as CreateMappingsJob.toArray: arraySize consecutive values starting at
        /// firstValue, and an empty array for a non-positive size.
        /// </summary>
        static private int[] ToArray(int firstValue, int arraySize)
        {
            if (arraySize <= 0)
                return new int[0];
            int x;
            int[] array = new int[arraySize];
            for (x = 0; x < arraySize; x++)
                array[x] = x + firstValue;
            return array;
        }



        /// <summary>
        /// Returns the scope's position in its image stack, found by reference comparison, or
        /// uint.MaxValue when the stack does not list it.
        /// </summary>
        private static uint GetScopeIndex(ScopeBasePtr scope)
        {
            var stack = scope.ImageStack;
            var count = stack.ScopeCount;
            int i;
            for (i = 0; i < count; ++i)
            {
                if (stack.GetScopeAt(i) == scope)
                    break;
            }

            if (i < count)
                return (uint)i;

            return uint.MaxValue;
        }



        /// <summary>
        /// Any job that is not an ImportExportJob is ignored. Nothing is copied when no open
        /// document matches the first input path, although a canceled job still has its source
        /// document kept before the copy starts.
        /// </summary>
        private static void importJobFinished(calnera.browser.jobs.Job job)
        {
            var importJob = job as ImportExportJob;
            if (importJob != null)
            {
                Document srcDoc = null;
                DocumentLock srcDocLock = null;
                DocumentLock dstDocLock = null;



                var inputLocator = importJob.Definition.Inputs[0];
                srcDoc = DocumentHandler.getDocumentForFile(inputLocator.ResourcePath, false);
                if (srcDoc != null)
                {
                    // A canceled job keeps the source document by disabling its auto-delete setting.
                    if (importJob.Result == calnera.browser.jobs.JobResult.Canceled)
                        DocumentHandler.SetAutoDeleteAfterClose(srcDoc, DeleteDocumentMode.ADelete_Never);


                    IMetadataStore srcStore = null;
                    IMetadataStore dstStore = null;
                    try
                    {
                        srcStore = srcDoc.CreateMetadataStore();
                        srcDocLock = new DocumentLock(srcDoc);
                        srcDocLock.Acquire();

                        var srcContainer = srcDoc.ImageContainer;

                        var outputLocator = importJob.Definition.Outputs[0];
                        var outputDoc = DocumentHandler.getDocumentForFile(outputLocator.ResourcePath, false);
                        if (outputDoc != null)
                        {
                            String id;
                            dstDocLock = new DocumentLock(outputDoc);
                            dstDocLock.Acquire();

                            dstStore = outputDoc.CreateMetadataStore();

                            var dstContainer = outputDoc.ImageContainer;
                            // The metadata is attached to the last image in the destination
                            // container, so this relies on the imported scope having been appended
                            // at the end.
                            id = dstContainer.GetImageAt(dstContainer.ImageCount - 1).Id;
                            MetadataQuery query = new MetadataQuery();
                            query.ScopeId = srcContainer.DefaultImage.Id;
                            query.Name = "AcquisitionMetadata";
                            // Only entries named AcquisitionMetadata on the source's default image
                            // are requested, with their type, name and buffer parts.
                            query.Parts = MetadataEntryParts.Type | MetadataEntryParts.Name | MetadataEntryParts.Buffer;

                            var entries = srcStore.Query(query, -1);
                            // Copy all acquisition metadata for the new scopes
                            for (int i = 0; i < entries.Length; ++i)
                            {
                                var entry = entries[i];
                                // Each entry gets a fresh region scoped to the destination image
                                // id before it is added, replacing whatever region it carried from
                                // the source.
                                entry.Region = new MetadataRegion();
                                entry.Region.ScopeId = id;
                                dstStore.AddMetadata(entry);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string logMessage = "cannot copy scope metadata";
                        Microsoft.Extensions.Logging.Log4NetCompatibility.Error(typeof(StitchTilesOperation), logMessage, ex);
                    }
                    finally
                    {
                        if (srcStore != null)
                            srcStore.Dispose();
                        if (dstStore != null)
                            dstStore.Dispose();

                        if (srcDocLock != null)
                            srcDocLock.Release();
                        if (dstDocLock != null)
                        {
                            // The destination is marked changed while its lock is still held, and
                            // only when that lock was created, which happens only when an output
                            // document was found.
                            dstDocLock.Document.fireDirtyStateChanged(EventArgs.Empty);
                            dstDocLock.Release();
                        }
                    }
                }
            }
        }   // importJobFinished


    } // class StitchTilesOperation
} // namespace calnera.browser
