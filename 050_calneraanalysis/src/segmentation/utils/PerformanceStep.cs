/*
 * Names timed stages, with Total first. The Publishing sub-stages carry a Publishing_ prefix, and
 * the Writing sub-stages add a second suffix.
 */
namespace calnera.analysis.segmentation.utils
{
    public enum PerformanceStep
    {
        Total,
        Preparation,
        Loading,
        Segmentation,
        Extraction,
        Merging,
        Publishing,
        Publishing_Closing,
        Publishing_Filtering,	
        Publishing_Finalizing,	
        Publishing_Writing,	
        Publishing_Writing_Transform,	
        Publishing_Writing_Mesh,		
        Publishing_Writing_Store		
    }
}
