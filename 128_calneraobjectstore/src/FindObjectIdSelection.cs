using calnera.objectstore.geometry;
using calnera.objectstore.internals;

namespace calnera.objectstore
{
    /// <summary>
    /// Same as Selection but only for searching/quering the Ids, 
    /// used to optimize the time for counting etc.
    /// Key differences:
    /// - No parts
    /// - No Ids
    /// </summary>
    public record FindObjectIdSelection
    {
        public ScopeID? ScopeId { get; set; }
        public bool RequireChildren { get; set; }
        public int[] ObjectTypes { get; set; }
        public TagSelectionMode TagMode { get; set; }
        public string[] Tags { get; set; }
        public long[] ParentIds { get; set; }

        /// <summary>
        /// Optional region corners; a null side leaves that side of the region open. T is a single
        /// time point rather than a range.
        /// </summary>
        public int? X1 { get; set; }
        public int? X2 { get; set; }
        public int? Y1 { get; set; }
        public int? Y2 { get; set; }
        public int? Z1 { get; set; }
        public int? Z2 { get; set; }
        public int? T { get; set; }
    }
}
