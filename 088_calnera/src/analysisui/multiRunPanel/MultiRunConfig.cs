/*
 * Keeps a pending multi-run (the chosen image set ids, the pipeline id and an optional image type)
 * in a document's user data under one fixed key. GetMultiRunConfig reads it back and returns null
 * for a null document. SetMultiRunConfig stores it, or removes the entry when given null, and
 * returns false only when the document is null.
 */
using calnera.browser;
using calnera.browser.util;

namespace calnera.analysisui.multiRunPanel
{
    /// <summary>
    /// Describes a multi-run of a pipeline to be executed on multiple image sets.
    /// </summary>
    public class MultiRunConfig( string[] selectedImageSetIds, long pipelineId, WellImageType selectedImageType = null )
    {
        private static readonly string UserDataKey = "analysis.ui.multiRun";
        /// <summary>
        /// A null id array becomes an empty one, so callers can loop over it without a null check.
        /// </summary>
        public string[] SelectedImageSetIds { get; } = selectedImageSetIds ?? [];
        public long PipelineId { get; } = pipelineId;
        public WellImageType SelectedImageType { get; } = selectedImageType;
        public ViewerContext OpenInViewerContext { get; set; }
        public static MultiRunConfig GetMultiRunConfig( Document document )
        {
            if ( document == null )
            {
                return null;
            }

            // The return value of GetData is ignored, so this returns whatever the out variable
            // holds.
            document.UserData.GetData<MultiRunConfig>( UserDataKey, out MultiRunConfig multiRunConfig );
            return multiRunConfig;
        }

        public static bool SetMultiRunConfig( Document document, MultiRunConfig multiRunConfig )
        {
            if ( document == null )
            {
                return false;
            }

            if ( multiRunConfig == null )
            {
                document.UserData.RemoveData( UserDataKey );
            }
            else
            {
                document.UserData.SetData( UserDataKey, multiRunConfig );
            }
            return true;
        }
    }
}
