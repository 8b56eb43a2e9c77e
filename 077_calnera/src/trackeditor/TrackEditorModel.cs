/*
 * TrackEditorModel is the abstract source of tracks, frame counts, names and colours for the
 * editor, while the base class owns the Selection and the change events. While
 * BeginSelectionUpdate calls outnumber EndSelectionUpdate calls, SelectionChanged is held back,
 * and the outermost EndSelectionUpdate raises it once. Callers must pair Begin and End for that to
 * hold.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using calnera.objectstore;
using calnera.objectstore.styles;
// using calnera.Units; (not in this code base; nothing of it is used here)

#region TrackEditorModel
namespace calnera.trackeditor
{
	public abstract class TrackEditorModel : ITrackEditSite
	{
		public TrackEditorModel() {
			m_selectionUpdateCount = 0;
			// The selection receives this model as its owner.
			Selection = new Selection(this);
		}

		private int m_selectionUpdateCount;

		#region Properties
		public abstract int TrackCount { get; }
		public abstract int FrameCount { get; }
		public abstract int CurrentFrame { get; set; }

        public abstract TrackCenterType CenterType { get; }
        public abstract int CenterChannel { get; }

        public abstract IDictionary<long, StyleColor> GetColors(long[] trackIds, long[] spotIds);
		#endregion

        public abstract Track GetTrack(int index);
        /// <summary>
        /// This returns the track only when exactly one track's Id is in the selection set. It
        /// returns null when there is no selection, when no track matches, or as soon as a second
        /// track matches.
        /// </summary>
        public Track GetSingleSelectedTrack() {
            if (this.Selection is null || this.Selection.Count == 0)
                return null;

            var trackIds = Selection.ToSet();
            Track selectedTrack = null;
            for (int i = 0; i < TrackCount; i++) {
                var track = GetTrack(i);
                if (trackIds.Contains(track.Id)) {
                    if (selectedTrack is not null)
                        return null;

                    selectedTrack = track;
                }
            }
            return selectedTrack;
        }
        public abstract string GetName(long id);
        public abstract int IndexOfTrack(Track track);        

        public abstract FreeSpotTrack FreeSpotTrack { get; }

		public Selection Selection { get; private set; }
        /// <summary>
        /// The explicit interface member exposes the same Selection instance.
        /// </summary>
        ITrackEditSelection ITrackEditSite.Selection { get { return Selection; } }

        public abstract string[] FilterTags { get; }

        public TrackEditSupport EditSupport { get; protected set; }

        public abstract calnera.browser.Document Document { get; }
		
		public abstract calnera.ImageAbstraction.IImage5D Image { get; }

		public abstract bool UseAnalysis { get; }

		public abstract TrackEditorPosition ActiveSpot { get; set; }

		#region Events
		public event System.EventHandler ModelChanged;
		public event System.EventHandler SelectionChanged;
		public event System.EventHandler SectionSpotSelectionChanged;

		protected void OnModelChanged(System.EventArgs e) {
			ModelChanged?.Invoke(this, e);
		}

		internal void RaiseSelectionChanged() {
			// Raises made during a batch are dropped and not counted, but EndSelectionUpdate
			// raises a single event when the batch ends. For example, Begin, two changes and End
			// give one event.
			if(m_selectionUpdateCount==0)
				SelectionChanged?.Invoke(this, System.EventArgs.Empty);
		}

		internal void RaiseSectionSpotSelectionChanged() {
			// This event is not affected by the update counter.
			SectionSpotSelectionChanged?.Invoke(this, System.EventArgs.Empty);
		}
		internal void BeginSelectionUpdate() {
			m_selectionUpdateCount++;
		}
		internal void  EndSelectionUpdate() {
			// Nested batches only notify when the outermost End brings the counter back to zero.
			m_selectionUpdateCount--;
			if (m_selectionUpdateCount == 0) {
				SelectionChanged?.Invoke(this, System.EventArgs.Empty);
			}
		}

		#endregion
	}
}
#endregion
