using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// One range filter entry, matched back to its filter by Id; Start and End are stored as given,
    /// with no ordering enforced here.
    /// </summary>
    public record SmlmPersistableFilterElement
    {
        /// <summary> Gets or sets whether the filter is active or inactive </summary>
        public bool IsActive { get; set; }

        /// <summary> Gets or sets the start of the filter </summary>
        public double Start { get; set; }

        /// <summary> Gets or sets the end of the filter </summary>
        public double End { get; set; }

        /// <summary> Gets or sets the Id of the filter </summary>
        public String Id { get; set; }
    }
}
