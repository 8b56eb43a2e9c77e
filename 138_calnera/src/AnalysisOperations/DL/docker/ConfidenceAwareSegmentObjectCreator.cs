/*
 * Extends object creation so that a mask tagged with a Confidence yields an object whose tags come
 * from the mask's class names, and records that confidence against the created object for later
 * lookup.
 */
#region using

using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.objectstore;
using calnera.objectstore.regionmask;

using _CC = System.Collections.Concurrent;
using _C = System.Collections.Generic;

#endregion using

namespace AnalysisOperations.DL.docker
{
	class ConfidenceAwareSegmentObjectCreator : SegmentObjectCreator
	{
		public _CC.ConcurrentDictionary<StorageObject, Confidence> ObjectConfidenceMap = new _CC.ConcurrentDictionary<StorageObject, Confidence>();

		public _C.Dictionary<string, ObjectTag> ClassObjectTagMap { get; set; }

		protected override StorageObject TransformToObject(SegmentationInput request, RegionMask3D mask, int frame)
		{
			var o = base.TransformToObject(request, mask, frame);

			if (mask.Tag is Confidence confidence)
			{
				if (confidence.Tags != null && confidence.Tags.Length > 0)
				{
					var tags = new _C.List<ObjectTag>();
					foreach (var t in confidence.Tags)
					{
						// ClassObjectTagMap must be set before a tagged mask arrives; unknown
						// class names are skipped, so no match leaves an empty tag list.
						if (ClassObjectTagMap.TryGetValue(t, out var tag))
						{
							tags.Add(tag);
						}
					}

					o.Tags = tags;
				}

				// Keyed by the created object; the concurrent map tolerates calls from several
				// threads.
				ObjectConfidenceMap[o] = confidence;
			}

			return o;
		}
	}
}
