/*
 * Decides, for each object, whether it touches the border of a "frame" region and what share of
 * that frame it covers. The frame is the union of all objects carrying the parameter's FrameTag in
 * the same scope at the object's first time point. It is built by LoadFrame and kept in a
 * per-context cache under this descriptor's Id, together with its extracted border and voxel
 * count. CreateInstance then intersects the object's mask with the cached frame and border.
 */
using System.Threading;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

public class IsFrameTouchedFeatureDescriptor : FeatureDescriptor<IsFrameTouchedFeature>, ICustomFeatureDescriptor<IsFrameTouchedFeature> {
	private IsFrameTouchedFeatureParameter m_parameter;
	/// <summary>
	/// Holds one frame at a time, keyed by scope and time point, plus the values derived from it.
	/// </summary>
	private class FrameCache {
	    public ScopeID ScopeId;
	    public int TimePoint;
	    public RegionMask3D Frame;
	    public RegionMask3D Border;
	    public long VoxelCount;
	}

	/// <summary>
	/// The parameter supplies the frame tag and the planewise flag for all later calls.
	/// </summary>
	internal IsFrameTouchedFeatureDescriptor(string id, string name, IsFrameTouchedFeatureParameter parameter)
			: base(id, name) {
		m_parameter = parameter;
	}

	public string FrameTag { get { return m_parameter.FrameTag; } }

	public bool PerformPlanewise { get { return m_parameter.PerformPlanewise; } }

	public override ObjectParts GetRequiredParts() => ObjectParts.Sizes | ObjectParts.Geometry | ObjectParts.Bounds;

	CustomFeatureParameter ICustomFeatureDescriptor<IsFrameTouchedFeature>.Parameter { get { return m_parameter; } }

	/// <summary>
	/// Renaming is a no-op, matching CanRename returning false.
	/// </summary>
	public void Rename(string name) { }

	public bool CanRename { get { return false; } }

	public string FactoryID { get { return "calnera.analysis.features.is-frame-touched"; } }


	public override IsFrameTouchedFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token) {
		// Objects that fail to load or are not StorageObjects give no feature.
		if (context.GetObject(objectId) is not StorageObject storageObject) return null;

		var mask = storageObject.GetRegionMask();
		// An empty or missing mask, or cancellation, gives no feature.
		if (mask is null || mask.IsEmpty || token.IsCancellationRequested) return null;

		var frameCache = this.LoadFrame(context, storageObject.ScopeID, storageObject.Bounds.T1, token);
		if (frameCache is null || token.IsCancellationRequested) return null;

		var intersection = RegionMaskOperations3D.Intersection(frameCache.Frame, mask);
		// No overlap with the frame yields false and 0.0 without reading VoxelCount.
		if (intersection.IsEmpty)
			return new IsFrameTouchedFeature() { IsFrameTouchedValue = false, PercentageOfFrame = 0.0 };
		else
			return new IsFrameTouchedFeature() {
				IsFrameTouchedValue = RegionMaskOperations3D.Intersect(frameCache.Border, mask),
				PercentageOfFrame = (double)intersection.GetVoxelCount() / frameCache.VoxelCount
			};
	}

	private FrameCache LoadFrame(IFeatureContext context, ScopeID scopeId, int timepoint, CancellationToken token) {
		// The entry is keyed by Id, so it holds only one scope and time point. Objects alternating
		// between time points rebuild the frame each time. The initial scope -1 makes the first
		// call miss.
		var frameCache = context.GetOrAdd(Id, () => new FrameCache {
			ScopeId = new ScopeID(-1)
		});

		if (frameCache.ScopeId == scopeId && frameCache.TimePoint == timepoint)
			return frameCache;

		RegionMask3D frame = new RegionMask3D(); ;

		// If the tag is absent, the frame stays empty and is still cached. Every object in that
		// scope and time point then gets false and 0.0.
		long? tagId = context.GetCommands().FindTag(FrameTag, scopeId);
		if (tagId != null) {
			Selection sel = new Selection();
			sel.SetScope(scopeId);
			sel.SetTagIds(new long[] { tagId.Value });
			// Bounds are limited to the single time point, so only tagged objects at that frame
			// are merged.
			sel.SetBounds(new SelectionBounds() { T1 = timepoint, T2 = timepoint });
			sel.SetParts(ObjectParts.Geometry | ObjectParts.Bounds);

			foreach (var obj in context.GetStore().LoadObjects(sel)) {
				frame = RegionMaskOperations3D.Union(frame, obj.GetRegionMask());
				if (token.IsCancellationRequested)
					return null;
			}
		}

		var border = RegionMaskOperations3D.ExtractBorder(frame, PerformPlanewise, token);
		// A cancelled load returns before any cache field is written, so the previous frame and
		// its key stay intact.
		if (token.IsCancellationRequested)
			return null;

		// The key fields are written together with the frame, border and count, so a later cache
		// hit always returns values built for that key.
		frameCache.ScopeId = scopeId;
		frameCache.TimePoint = timepoint;
		frameCache.Frame = frame;
		frameCache.Border = border;
		frameCache.VoxelCount = frame.GetVoxelCount();

		return frameCache;
	}
}
