using System.Collections.Generic;
using calnera.visionui;

namespace calnera.eveviewer.geometry.objects
{
    /// <summary>
    /// Result of finding object ids in a given tag filter.
    /// </summary>
    class FindIdResult
    {
        /// <summary>
        /// Identifies the primary objects ids.
        /// </summary>
        public ICollection<long> Primary;

        /// <summary>
        /// Identifies the secondary object ids.
        ///
        /// <note>
        /// Only valid if `FindObjectIds` was called with `ObjectFilterMode.Merge`.
        ///
        /// Secondary objects are everything that's contained in the secondary filter selection but _not_ in the
        /// primary filter selection.
        /// </note>
        /// </summary>
        public ICollection<long> Secondary;

        /// <summary>
        /// Has more results.
        /// </summary>
        public bool HasMore;
    }
}
