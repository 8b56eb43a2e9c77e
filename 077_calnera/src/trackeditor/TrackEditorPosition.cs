/*
 * TrackEditorPosition holds the result of a hit test: the point, which editor region it falls in,
 * and the track, frame, section and spot found there. GetClosestPosition turns that into a 3D
 * point, either an exact spot centre or one interpolated along ClosestSection. The two SpotEntry
 * methods package the hit as a track, section and spot triple.
 */
using calnera.objectstore.geometry;
using System.Drawing;

#region TrackEditorPosition
namespace calnera.trackeditor
{
    public class TrackEditorPosition
	{
        public Point Point { get; set; }
        public int TrackIndex { get; set; }
        public Track Track { get; set; }
        public int Frame { get; set; }

        public int TrackY { get; set; }
        /// <summary>
        /// SpotCenter is in client pixels, at the centre of the frame column and row.
        /// </summary>
        public Point SpotCenter { get; set; }
        public int TrackRow { get; set; }

        public Section Section { get; set; }
        public Section ClosestSection { get; set; }
        public Spot Spot { get; set; }
		
        public bool InTrackHeader { get; set; }
        public bool OnTrackHeaderBorder { get; set; }
        public bool InTrackEditor { get; set; }
        public bool InTimeline { get; set; }
        public bool InVerticalSplitter { get; set; }

        /// <summary>
        /// Returns null when there is no closest section or it has no spots. An exact spot hit
        /// returns that spot's centre.
        /// </summary>
        public Point3DD? GetClosestPosition() {
            if (this.ClosestSection == null || this.ClosestSection.Spots == null || this.ClosestSection.Spots.Length == 0)
                return null;

            if (this.Spot != null)
                return this.Spot.CenterPoint;

            double sx = 0;
            double sy = 0;
            double sz = 0;

            // At or before the first frame with merges, each merge's last spot is interpolated
            // toward this section's first spot and the results are averaged. For example, merge
            // ends (0,0,0) and (4,0,0) at frame 10, a first spot (2,2,0) at frame 14 and Frame 12
            // give (1,1,0) and (3,1,0), averaging to (2,1,0).
            if (this.Frame <= this.ClosestSection.FirstFrame) {
                if (this.ClosestSection.Merges == null || this.ClosestSection.Merges.Length == 0)
                    return this.ClosestSection.Spots[0].CenterPoint;

                // calculate average between all predecessor spots
                foreach (var merge in this.ClosestSection.Merges) {
                    // Each merge needs at least one spot here.
                    var mergeLast = merge.Spots[merge.Spots.Length - 1];
                    var mergeFirst = this.ClosestSection.Spots[0];
                    var mergeInterpolated = mergeLast.Interpolate(mergeFirst, this.Frame);

                    sx += mergeInterpolated.X;
                    sy += mergeInterpolated.Y;
                    sz += mergeInterpolated.Z;
                }

                return new Point3DD(sx / this.ClosestSection.Merges.Length, sy / this.ClosestSection.Merges.Length, sz / this.ClosestSection.Merges.Length);
            }
            else if (this.Frame >= this.ClosestSection.LastFrame) {
                // At or after the last frame the result is the last spot's centre, with no
                // extrapolation.
                return this.ClosestSection.Spots[this.ClosestSection.Spots.Length - 1].CenterPoint;
            }

            // This walks the frame-ordered spots, keeping the last one before Frame and
            // interpolating toward the first one after it. Equal frames are skipped, and null is
            // returned when no bracketing pair is found.
            Spot first = null;
            foreach (var spot in this.ClosestSection.Spots) {
                if (spot.Frame < this.Frame) {
                    first = spot;
                }
                else if (spot.Frame > this.Frame) {
                    if (first == null)
                        break;

                    return first.Interpolate(spot, this.Frame);
                }
            }

            return null;
		}

		public SpotEntry AsSpotEntry ()
		{
			// This uses the exact Section, which is null when no section contained the frame.
			return new SpotEntry () 
			{
				Section = this.Section,
				Spot = this.Spot,
				Track = this.Track,
			};
		}

		public SpotEntry AsClosestSpotEntry ()
		{
			// This uses ClosestSection, so it also covers gaps after merges.
			return new SpotEntry () 
			{
				Section = this.ClosestSection,
				Spot = this.Spot,
				Track = this.Track,
			};
		}

		public override string ToString() {
            // The flags are checked in order: timeline, splitter, header, editor. Frames are shown
            // one-based.
            if (InTimeline) {
                return string.Format("Time Point: {0}", Frame + 1);
            }
            else if (InVerticalSplitter) {
                return string.Empty;
            }
            else if (InTrackHeader) {
                if (this.Track == null)
                    return string.Empty;

                return string.Format("Track: {0}", Track.Text);
            }
            else if (InTrackEditor) {
                if (this.Track == null)
                    return string.Empty;

                if (this.Spot == null)
                    return string.Format("Track: {0}", Track.Text);

                return string.Format("Track: {0}, Segment at Time Point {1}", Track.Text, Spot.Frame + 1);
            }

            return string.Empty;
        }
    }
}
#endregion
