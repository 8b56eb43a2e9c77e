/*
 * Track holds an id, display text and an array of sections. Assigning Sections makes the virtual
 * OnSectionsChanged recompute StartFrame, EndFrame and RowCount. FreeSpotTrack overrides that
 * step. It indexes each section's first spot by frame so that GetSpots can return them, records
 * the busiest frame in MaxCount, and raises TrackChanged. Changing spots or rows inside the
 * existing array does not recompute anything until Sections is assigned again.
 */
using calnera.objectstore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#region Track
namespace calnera.trackeditor
{
    public class Track : IComparable<Track>
    {
        #region Members
        public Track(long id) {
            this.Id = id;
        }

        public long Id { get; private set; }

        public string Text { get; set; }

        public int RowCount { get; protected set; }

        private Section[] m_sections;
        /// <summary>
        /// The setter runs OnSectionsChanged on every assignment, even when the same array is
        /// assigned again.
        /// </summary>
        public Section[] Sections {
            get { return m_sections; }
            set {
                m_sections = value;
                this.OnSectionsChanged();
            }
        }

        public TrackCenterType CenterType { get; set; }

        public int CenterChannel { get; set; }

        #endregion

        #region Init
        public int StartFrame { get; protected set; } = -1;
        public int EndFrame { get; protected set; } = -1;

        #endregion

        #region Sections
        /// <summary>
        /// Finds the (first) section with the specified id.
        /// </summary>
        public Section FindSection(long sectionId) {
            // Sections must have been assigned before calling this, because LINQ throws on a null
            // source.
            return m_sections.FirstOrDefault((x) => x.Id == sectionId);
        }

        /// <summary>
        /// Finds the (first) section containing the specified spot.
        /// </summary>
        public Section FindSection(Spot spot) {
            // Contains uses Spot.Equals, so a spot matches by Id and not by reference.
            return m_sections.FirstOrDefault((x) => x.Spots != null && x.Spots.Contains(spot));
        }

        /// <summary>
        /// Called when the sections have been changed.
        /// </summary>
        protected virtual void OnSectionsChanged() {
            this.StartFrame = -1;
            this.EndFrame = -1;
            this.RowCount = 0;

            if (m_sections == null || m_sections.Length == 0)
                return;

            int row = -1;
            // Starting from int.MaxValue lets the first section that has spots set StartFrame
            // through Math.Min.
            this.StartFrame = int.MaxValue;

            // determine min and max frame as well as row count 
            foreach (var section in m_sections) {
                // RowCount is the highest Row plus one, and sections without spots still count.
                // For example, rows 0 and 2 give a RowCount of 3.
                row = Math.Max(row, section.Row);

                var sections = section.Spots;
                if (sections != null && sections.Length > 0) {
                    this.StartFrame = Math.Min(this.StartFrame, sections[0].Frame);
                    this.EndFrame = Math.Max(this.EndFrame, sections[sections.Length - 1].Frame);
                }
            }

            // If no section has any spots, EndFrame is still -1, so StartFrame is reset from
            // int.MaxValue back to -1.
            if(EndFrame == -1)
                this.StartFrame = -1;

            this.RowCount = row + 1;
		}
        #endregion

        public virtual object LayoutData {
            get { return null; }
        }

        public virtual bool IsFreeSpotTrack {
            get { return false; }
        }

        public string DebugInfo {
            get {
                StringBuilder debugInfo = new StringBuilder();
                debugInfo.AppendLine("Track:" + this.ToString());
                // For each section this writes its summary line, then tab-indented lines listing
                // its merges and its branches separated by ';'.
                foreach (var section in this.Sections) {
                    debugInfo.AppendLine(section.ToString());
                    debugInfo.Append("\tMerges:");
                    debugInfo.Append(string.Join(";", section.Merges.Select(x => x.ToString())));
                    debugInfo.AppendLine();
                    debugInfo.Append("\tBranches:");
                    debugInfo.Append(string.Join(";", section.Branches.Select(x => x.ToString())));
                    debugInfo.AppendLine();
                }
                return debugInfo.ToString();
            }
        }

        public override string ToString() {
            return string.Format("{{Id={0}, Text={1}}}", Id, Text);
        }

        /// <summary>
        /// A null track sorts first, and tracks are otherwise ordered by Id.
        /// </summary>
        public int CompareTo(Track other) {
            if (other == null)
                return 1;
            return this.Id.CompareTo(other.Id);
        }
    }

    public class FreeSpotTrack : Track
    {
        /// <summary>
        /// Every FreeSpotTrack uses Id -1.
        /// </summary>
        public FreeSpotTrack() : base(-1) {
            Text = "Free Segments";
        }

        public override object LayoutData {
            get { return "FreeSpot"; }
        }

        public override bool IsFreeSpotTrack {
            get { return true; }
        }

        public event EventHandler TrackChanged;

        public int MaxCount { get; private set; }

        /// <summary>
        /// Frames are stored relative to StartFrame. With StartFrame 5, frame 7 reads slot 2.
        /// Frames outside the range give an empty array, and frames inside it return the stored
        /// array itself.
        /// </summary>
        public Spot[] GetSpots(int frame) {
            if (this.m_spotsPerFrame == null)
                return [];

            int index = frame - StartFrame;
            if (index < 0 || index >= this.m_spotsPerFrame.Length)
                return [];

            return m_spotsPerFrame[index];
        }

        /// <summary>
        /// All derived state is cleared first, so an early return or an exception leaves an empty
        /// index and not stale data.
        /// </summary>
        protected override void OnSectionsChanged() {
            this.StartFrame = -1;
            this.EndFrame = -1;
            this.RowCount = 0;
            this.MaxCount = 0;
            this.m_spotsPerFrame = null;

            try {
                if (this.Sections == null || this.Sections.Length == 0)
                    return;

                this.StartFrame = int.MaxValue;

                foreach (var section in Sections) {
                    var sections = section.Spots;
                    if (sections != null && sections.Length > 0) {
                        this.StartFrame = Math.Min(this.StartFrame, sections[0].Frame);
                        // EndFrame also uses the first spot's frame, because only first spots are
                        // indexed. The range therefore spans the frames where sections start.
                        this.EndFrame = Math.Max(this.EndFrame, sections[0].Frame);
                    }
                }

                if (EndFrame == -1) {
                    this.StartFrame = -1;
                    return;
                }

                // There is one slot per frame, inclusive. Start frames 3 through 6 give 4 slots.
                var spotsPerFrame = new List<Spot>[this.EndFrame - this.StartFrame + 1];
                for (int i = 0; i < spotsPerFrame.Length; i++) {
                    spotsPerFrame[i] = new List<Spot>();
                }

                foreach (var section in Sections) {
                    var sectionSpots = section.Spots;
                    if (sectionSpots != null && sectionSpots.Length > 0) {
                        var spot = sectionSpots[0];
                        spotsPerFrame[spot.Frame - this.StartFrame].Add(spot);
                    }
                }

                this.m_spotsPerFrame = new Spot[spotsPerFrame.Length][];
                for (int i = 0; i < spotsPerFrame.Length; i++) {
                    this.m_spotsPerFrame[i] = spotsPerFrame[i].ToArray();
                    // MaxCount ends as the largest number of sections that start on the same
                    // frame.
                    this.MaxCount = Math.Max(MaxCount, this.m_spotsPerFrame[i].Length);
                }
            }
            finally {
                // This sits in finally, so listeners are notified after every recompute, including
                // early returns and exceptions.
                if (this.TrackChanged is not null)
                    TrackChanged(this, EventArgs.Empty);
            }
        }

        private Spot[][] m_spotsPerFrame;
    }
}
#endregion
