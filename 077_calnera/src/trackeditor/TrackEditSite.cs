using System.Collections.Generic;
using calnera.ImageAbstraction;
using calnera.browser;

namespace calnera.trackeditor {
    /// <summary>
    /// Gives the track editor the document, image, selection and edit capabilities it works
    /// against.
    /// </summary>
    public interface ITrackEditSite {
        /// <summary>
        /// How can the backend be modified.
        /// </summary>
        TrackEditSupport EditSupport { get; }

        /// <summary>
        /// Free spot track (?)
        /// </summary>
        FreeSpotTrack FreeSpotTrack { get; }

        /// <summary>
        /// Selection of track UIs
        /// </summary>
        ITrackEditSelection Selection { get; }

        /// <summary>
        /// Tags of spots to edit
        /// </summary>
        string[] FilterTags { get; }

        /// <summary>
        /// Current document
        /// </summary>
        Document Document { get; }

        /// <summary>
        /// Image data belonging to current document
        /// </summary>
        IImage5D Image { get; }

        /// <summary>
        /// Use normal or analysis object tree
        /// </summary>
        bool UseAnalysis { get; }
    }

    /// <summary>
    /// Only bulk replacement and clearing of the selection are needed by the editor.
    /// </summary>
    public interface ITrackEditSelection {
        void SetRange(IEnumerable<long> collection);
        void Clear();
    }
}
