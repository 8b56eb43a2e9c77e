/*
 * Collects an object's child ids from the store commands, sorts them, and exposes them as an
 * IdsFeature. A shared IdsFeatureComparer orders those features.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

public class ChildrenIdsFeatureDescriptor : FeatureDescriptor<IdsFeature> {
	public const string ID = "calnera.analysis.features.children-ids";

	public ChildrenIdsFeatureDescriptor()
		: base(ID, "Children Ids") {
	}

	public override string Group => "Attributes";

	/// <summary>Creates the ChildrenIds feature. Sorted ids of the child objects.</summary>
	public override IdsFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token) {
		long[] ids = context.GetCommands().GetChildrenIds(objectId).ToArray();
		// Sorting ascending makes the array independent of the order the store returns ids in, so
		// equal child sets give equal arrays.
		Array.Sort(ids);
		return new IdsFeature { IdsValues = ids };
	}

	public override ObjectParts GetRequiredParts() => ObjectParts.None;

	/// <summary>
	/// One comparer instance is kept in a field and returned for every valueIndex.
	/// </summary>
	public override IComparer<IFeature> GetComparer(int valueIndex) => comparer;

	public override bool IsObjectSupported(byte objectTypeID) {
		switch (objectTypeID) {
			case 30:
			case 40:
			case 50:
			case 60:
				return true;

			default:
				return false;
		}
	}

	/// <summary>
	/// Created once per descriptor and shared by all GetComparer calls.
	/// </summary>
	private readonly IComparer<IFeature> comparer = new IdsFeatureComparer();
}
