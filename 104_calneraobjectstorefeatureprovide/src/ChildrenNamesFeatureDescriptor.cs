/*
 * Looks up an object's child ids, sorts them, fetches their names in one batch, and stores the
 * names in a ChildrenNamesFeature. Only the listed object type ids are supported, and no object
 * parts are needed.
 */
using System;
using System.Linq;
using System.Threading;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

public class ChildrenNamesFeatureDescriptor : FeatureDescriptor<ChildrenNamesFeature> {
	public const string ID = "calnera.analysis.features.children-names";

	public ChildrenNamesFeatureDescriptor()
		: base(ID, "Children Names") {
	}

	public override string Group => "Attributes";

	/// <summary>Creates the ChildrenNames feature</summary>
	public override ChildrenNamesFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token) {
		IObjectStoreCommands commands = context.GetCommands();
		long[] ids = commands.GetChildrenIds(objectId).ToArray();
		// Sorting first means names are requested in ascending child-id order, so the list follows
		// id order rather than alphabetical order.
		Array.Sort(ids);
		var names = commands.GetObjectNames(ids).ToArray();
		return new ChildrenNamesFeature { ChildrenNamesValues = names };
	}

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

	public override ObjectParts GetRequiredParts() => ObjectParts.None;
}
