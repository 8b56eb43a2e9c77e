/*
 * Builds a FrameFeature from an object's time bounds, using document time stamps when a document
 * scope exists and raw frame indices otherwise.
 */
using System.Threading;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

public class FrameFeatureDescriptor : FeatureDescriptor<FrameFeature> {
	public const string ID = "calnera.analysis.features.frame";

	public FrameFeatureDescriptor()
		: base(ID, "Time Point") {
	}

	public override FrameFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token) {
		var obj = context.GetObject(objectId);
		if (obj is null) return null;

		var b = obj.Bounds;
		double t1;
		double t2;

		var doc = context.GetDocumentScope(obj);
		if (doc is not null) {
			t1 = doc.GetTime(b.T1).TotalSeconds;
			// The end time is taken at T2 + 1, the frame after the last one, so the duration
			// covers the whole last frame.
			t2 = doc.GetTime(b.T2 + 1).TotalSeconds;
		}
		else {
			t1 = b.T1;
			// Without a document, frame indices stand in for times. Bounds T1 = 0 and T2 = 4 give
			// start 0, end 5 and duration 5.
			t2 = b.T2 + 1;
		}

		// The frame numbers are shifted by one, so bounds 0..4 are reported as First 1 and Last 5.
		return new FrameFeature {
			T1 = b.T1 + 1,
			T2 = b.T2 + 1,
			StartTime = t1,
			EndTime = t2,
		};
	}

	public override ObjectParts GetRequiredParts() => ObjectParts.Sizes | ObjectParts.Bounds;
}
