/*
 * Supplies the context that track-edit helpers work in: document, image, analysis flag and filter
 * tags, plus an ObjectTrackEditSupport bound to this site and one FreeSpotTrack that
 * TrackEditOperation reuses as a scratch track. Selection changes are ignored.
 */
using System;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objecttrackeditor.trackeditormodel;
using calnera.trackeditor;
using System.Collections.Generic;

namespace calnera.objecttrackeditor.tools
{
    class TrackEditSite : ITrackEditSite
    {
        private ObjectTrackEditSupport m_editSuppot;
        private FreeSpotTrack m_freeSpotTrack = new FreeSpotTrack();
        private ITrackEditSelection m_selection = new NullTrackEditSelection();

        public TrackEditSite(Document document, IImage5D image, Boolean useAnalysis, string[] filterTags, int trackCount)
        {
            // These properties are assigned before ObjectTrackEditSupport receives this, so they
            // are already set when it is constructed.
            Document = document;
            Image = image;
            UseAnalysis = useAnalysis;
            FilterTags = filterTags;
            m_editSuppot = new ObjectTrackEditSupport(this);
            m_editSuppot.InitTrackCount(trackCount);
        }

        public TrackEditSupport EditSupport
        {
            get
            {
                return m_editSuppot;
            }
        }
        public FreeSpotTrack FreeSpotTrack
        {
            get
            {
                return m_freeSpotTrack;
            }
        }
        public ITrackEditSelection Selection
        {
            get
            {
                return m_selection;
            }
        }

        public string[] FilterTags { get; private set; }
        public Document Document { get; private set; }
        public IImage5D Image { get; private set; }
        public bool UseAnalysis { get; private set; }

        #region ---- inner classes ----

        /// <summary>
        /// Null object: Clear and SetRange do nothing, so selection updates made through this site
        /// have no visible effect.
        /// </summary>
        private class NullTrackEditSelection : ITrackEditSelection
        {
            public void Clear() { }
            public void SetRange(IEnumerable<long> collection) { }
        }

        #endregion
    }
}
