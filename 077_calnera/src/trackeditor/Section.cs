/*
 * Section is one run of spots on a single row of a track, linked to the sections that lead into it
 * (Merges) and the ones that follow it (Branches). Its frame range comes from its first and last
 * spot, with -1 when it has no spots. The extended range also covers the gap back to its
 * earliest-ending merge.
 */
using System.Collections.Generic;
using System.Linq;

#region Section
namespace calnera.trackeditor
{
    public class Section
    {
        #region Members
        public int Row { get; set; }
        public Spot[] Spots { get; set; }
        public Section[] Branches { get; set; }
        public Section[] Merges { get; set; }
        public long Id;
        #endregion

        public Section(long id) {
            this.Id = id;
            Spots = new Spot[0];
            Branches = new Section[0];
            Merges = new Section[0];
        }
        public Section(long id, IEnumerable<Spot> spots) {
            this.Id = id;
            Spots = spots.ToArray();
            Branches = new Section[0];
            Merges = new Section[0];
		}

		#region Properties
		/// <summary>
		/// Reads the frame of Spots[0], which is the smallest frame only when Spots is in ascending
		/// frame order.
		/// </summary>
		public int FirstFrame {
            get {
                if (Spots != null && Spots.Length > 0) {
                    return Spots[0].Frame;
                }

                return -1;
            }
        }

        public int LastFrame {
            get {
                if (Spots != null && Spots.Length > 0) {
                    return Spots[Spots.Length - 1].Frame;
                }

                return -1;
            }
        }

        public int ExtendedFirstFrame {
            get {
                if (Merges != null && Merges.Length > 0) {
                    // Starts one frame after the earliest-ending predecessor. For example, merges
                    // ending at frames 10 and 14 give 11, even if this section's own first spot is
                    // at frame 16.
                    return Merges.Min((merge) => merge.LastFrame) + 1;
                }

                return this.FirstFrame;
            }
        }
        #endregion

        #region Checks
        public bool ContainsFrame(int frame) {
            return this.FirstFrame <= frame && this.LastFrame >= frame;
        }

        /// <summary>
        /// Unlike ContainsFrame, this also matches frames in the gap between a merge's end and this
        /// section's first spot.
        /// </summary>
        public bool ExtendedContainsFrame(int frame) {
            return this.LastFrame >= frame && this.ExtendedFirstFrame <= frame;
        }

        /// <summary>
        /// This is an inclusive overlap test. A section covering frames 5-9 intersects 9-12 but not
        /// 10-12.
        /// </summary>
        public bool IntersectsWith(int startFrame, int endFrame) {
            return this.FirstFrame <= endFrame && this.LastFrame >= startFrame;
        }
		#endregion

		#region Support
		public override string ToString() {
            return string.Format("{{Id={0}, Frames={1}-{2}}}", this.Id, this.FirstFrame, this.LastFrame);
        }
        #endregion
    }
}
#endregion
