/*
 * Three save choices: continue with saving, continue without saving, or cancel.
 */
namespace calnera.analysisui.viewpanel
{
    internal enum SavePipelineOptions
    {
        ContinueSave,
        ContinueNoSave,
        Cancel
    }
}
