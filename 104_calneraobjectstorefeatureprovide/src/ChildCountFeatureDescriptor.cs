/*
 * Counts an object's children through the store commands and wraps the count in a
 * ChildCountFeature. It needs no loaded object parts.
 */
using System.Linq;
using System.Threading;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

public class ChildCountFeatureDescriptor : FeatureDescriptor<ChildCountFeature> {
	public const string ID = "calnera.analysis.features.childcount";

	public ChildCountFeatureDescriptor()
		: base(ID, "# Children") {
	}

	public override string Group => "Attributes";

	/// <summary>Creates the ChildCount feature. Number of child objects.</summary>
	public override ChildCountFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token) {
		// The count comes from the commands, not from a loaded object, which is why
		// GetRequiredParts is None. Count() enumerates the whole id sequence.
		int count = context.GetCommands().GetChildrenIds(objectId).Count();
		return new ChildCountFeature { Count = count };
	}

	public override ObjectParts GetRequiredParts() => ObjectParts.None;

	/// <summary>
	/// Only the four listed type ids are supported. Every other value returns false.
	/// </summary>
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
}
