/*
 * Declares drop modes, plane orientations, and a struct that pairs a channel and sample index with
 * a PickingSample.
 */
using calnera.eve.Rendering;

namespace calnera.eveviewer.tools {
	internal enum DropMode {
		Marker = 0,
		Fixed = 1,
		Dynamic = 2
	}

	internal enum PlaneOrientation {
		X = 0,
		Y = 1,
		Z = 2
	}

	internal struct ExtendedPickingSample {
		public int Channel;
		public int SampleIndex;
		public PickingSample PickingSample;
	}
}
