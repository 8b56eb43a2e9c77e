/*
 * Holds child names as an array and exposes them as a single comma-joined string with its own
 * ordering.
 */
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using System;
using System.Linq;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record ChildrenNamesFeature : IFeature, IComparable {
	public string[] ChildrenNamesValues { get; init; }

	/// <summary>
	/// The values are joined with ", ", so ["a", "b"] reads "a, b". ChildrenNamesValues must be set
	/// before this is read.
	/// </summary>
	[UnitlessFeatureMember("Children Names", 0, ValueDataType.String)]
	public string ChildrenNames => string.Join(", ", ChildrenNamesValues);

	public int CompareTo(object obj) {
		// This is a reference check, because obj is typed object. Any obj that is not a
		// ChildrenNamesFeature fails the cast below.
		if (this == obj) return 0;
		if (obj == null) return 1;
		var other = (ChildrenNamesFeature)obj;
		// An empty list sorts before a non-empty one.
		if (ChildrenNamesValues.Count() == 0 && other.ChildrenNamesValues.Count() != 0) return -1;
		if (other.ChildrenNamesValues.Count() == 0 && ChildrenNamesValues.Count() != 0) return 1;
		// Elements are compared pairwise up to the shorter length. Element i of other is compared
		// against element i of this, so this ["b"] against other ["a"] returns a negative value.
		// Equal prefixes of different lengths return 0, so ["a"] and ["a", "b"] compare as equal.
		for (int i = 0; i < other.ChildrenNamesValues.Count() && i < ChildrenNamesValues.Count(); i++) {
			int compareTo = other.ChildrenNamesValues[i].CompareTo(ChildrenNamesValues[i]);
			if (compareTo != 0) return compareTo;
		}

		return 0;
	}
}
