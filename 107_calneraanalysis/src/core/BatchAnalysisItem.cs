/*
 * Describes one document and image set to run a batch pipeline on, and points the pipeline's
 * leading selection operation at that target. AdaptPipeline asks the site for the document
 * matching Filename and locks it. It then finds the image set by ScopeId and fills the selection
 * settings from Roi when one is set, or otherwise from the image set's own scope. Finally it
 * passes the pipeline to the ApplyParametersToPipeline callback, so per-item parameters are
 * applied after the selection is in place.
 */
namespace calnera.analysis.core
{
    using System;
    using System.Linq;
    using ImageAbstraction;
    using impl;

    /// <summary>
    /// Encapsulates an image set processing task.
    /// </summary>
    public class BatchAnalysisItem : IBatchAnalysisItem
    {
        /// <summary>
        /// Read from AnalysisCore.Site once, when the item is constructed, and used for every later
        /// document lookup and lock.
        /// </summary>
        readonly IAnalysisSite site = AnalysisCore.Site;

        /// <summary>
        /// Document file name.
        /// </summary>
        public String Filename { get; }
        
        /// <summary>
        /// Scope id of the image to operate on.
        /// </summary>
        public String ScopeId { get; }

        /// <summary>
        /// Scope name of the image to operate on.
        /// </summary>
        public String ScopeName { get; }
        
        /// <summary>
        /// Method to be called to apply parameter to the pipeline.
        /// </summary>
        public Action<Pipeline, BatchAnalysisItem>? ApplyParametersToPipeline { get; set; }

        /// <summary>
        /// Object to process.
        /// </summary>
        public BatchAnalysisRoi? Roi { get; set; }

        public BatchAnalysisItem(String filename, String scopeId, String scopeName)
        {
            Filename = filename;
            ScopeId = scopeId;
            ScopeName = scopeName;
        }

        public void AdaptPipeline(Pipeline pipeline)
        {
            var document = GetCurrentDocument();

            if (document == null)
            {
                throw new Exception("No document found for the specified filename: " + Filename);
            }

            using (site.AcquireDocumentLock(document, "Adapt run"))
            {
                IImage5D image5d = GetImage5D(document);

                // Only the first pipeline item is examined; an empty pipeline also gives null here
                // and aborts the adaptation.
                var op = pipeline.Items.FirstOrDefault()?.Operation as SelectionOperation;
                if (op == null)
                {
                    throw new Exception("Pipeline has no selection operation!");
                }

                // The settings are changed and then assigned back to op.Settings after
                // SwitchToScope, so the operation gets their final state.
                var settings = op.Settings;
                settings.FilePath = Filename;
                settings.ImageSetId = image5d.Id;
                if (Roi != null)
                {
                    var theRoi = Roi;
                    // With a region, the bounds and the plane and frame ranges come from the Roi,
                    // and the channel selection is left as it was.
                    settings.Bounds = new SelectionBounds(theRoi.Bounds, theRoi.FirstPlane, theRoi.LastPlane, theRoi.FirstFrame, theRoi.LastFrame);
                }
                else
                {
                    // UpdateFromScope resets the settings to the whole image set; the channel
                    // selection is saved first and restored afterwards.
                    var channelIndizies = settings.Channels;
                    settings.UpdateFromScope(image5d);
                    settings.Channels = channelIndizies;    // Keep user selected channels
                }

                settings.SwitchToScope(image5d);
                op.Settings = settings;

                // Runs while the document lock is still held; when no callback is set, nothing
                // beyond the selection is changed.
                ApplyParametersToPipeline?.Invoke(pipeline, this);
            }
        }

        public String ItemDescription
        {
            get
            {
                return $"Filename: {Filename}, Image Set: {ScopeName}";
            }
        }

        public IDocument? GetCurrentDocument()
        {
            // Returns null when the site has no document for Filename; AdaptPipeline turns that
            // into an exception.
            return site.GetDocumentForFile(Filename, false);
        }

        /// <summary>
        /// Throws for a null document or for a ScopeId the document's image container does not
        /// return, so callers get a usable image set or an exception.
        /// </summary>
        IImage5D GetImage5D(IDocument currentDocument)
        {
            if (currentDocument == null)
            {
                string diag = $"Filename: {Filename}";
                throw new Exception("Unable to open document." + diag);
            }

            IImage5D scope = (currentDocument.ImageContainer!).GetImage(ScopeId);
            if (scope == null)
            {
                string diag = $"Filename: {Filename}, Image Set: {ScopeId}";
                throw new Exception("Unable to open image set in document. " + diag);
            }
            return scope;
        }
    }
}
