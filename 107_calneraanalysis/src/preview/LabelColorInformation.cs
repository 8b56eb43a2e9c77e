using System.Collections.Concurrent;

namespace calnera.analysis.preview
{
    /// <summary>
    /// This must be returned as an additional information object from these operations.
    /// - Segment Combination
    /// - Segment Division 
    /// - Segment Refinement Operation
    /// - Simple Thresholding
    /// </summary>
    public class LabelColorInformation
    {
        /// <summary>
        /// Keyed by label value and holding a colour as int; the concurrent map lets parallel
        /// workers add labels.
        /// </summary>
        public ConcurrentDictionary<long, int> LabelColors = new ConcurrentDictionary<long, int>();
    }
}
