using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record IdsFeature : IFeature
{
	/// <summary>
	/// Ids and GetHashCode read this array, and Compare uses it as the sort key.
	/// </summary>
	public long[] IdsValues { get; init; }

	/// <summary>
	/// The only value of this feature: the ids joined into a single string such as "3, 7, 9".
	/// </summary>
	[UnitlessFeatureMember(0, ValueDataType.String)]
	public string Ids => string.Join(", ", IdsValues);

	/// <summary>
	/// This feature has no numeric members, so every index is out of range.
	/// </summary>
	public long? GetInt64Value(int index) => throw new ArgumentOutOfRangeException(nameof(index));
	public double GetDoubleValue(int index) => throw new ArgumentOutOfRangeException(nameof(index));

	public string GetStringValue(int index) => index switch
	{
		0 => Ids,
		_ => throw new ArgumentOutOfRangeException(nameof(index)),
	};
}

/// <summary>
/// Comparer class to compare <see cref="IdsFeature"/>.
/// Required when the distinct blob values are requested from the SDK. If this comparer is not registered, the native does not recognize the blob genertad by the SDK.
/// </summary>
public class IdsFeatureComparer : IComparer<IFeature>, IEqualityComparer<IFeature>
{
	/// <summary>
	/// Orders lexicographically by id, then by length. For example, [1,2] comes before [1,3], and
	/// [1,2] comes before [1,2,0].
	/// </summary>
	public int Compare(IFeature? a, IFeature? b)
	{
		var left = a as IdsFeature;
		var right = b as IdsFeature;

		// Compare null references
		if (left == right)
		{
			// This covers both being null, or the same instance. Any feature that is not an
			// IdsFeature is treated as null.
			return 0;
		}
		if (left is null)
		{
			return -1;
		}
		if (right is null)
		{
			return 1;
		}

		var leftIds = left.IdsValues;
		var rightIds = right.IdsValues;

		var length = Math.Min(leftIds.Length, rightIds.Length);

		// First compare overlapping values
		for (int i = 0; i < length; ++i)
		{
			var cmp = leftIds[i].CompareTo(rightIds[i]);
			if (cmp != 0)
			{
				return cmp;
			}
		}

		// Compare length of blob arrays
		return leftIds.Length.CompareTo(rightIds.Length);
	}

	/// <summary>
	/// Equality follows Compare, so features with the same ids in the same order are equal.
	/// </summary>
	public bool Equals(IFeature? x, IFeature? y) => Compare(x, y) == 0;

	public int GetHashCode(IFeature obj)
	{
		if (obj is not IdsFeature idsFeature)
		{
			// Non-IdsFeature values all hash alike, which matches Compare treating them as equal.
			return 0;
		}

		var hash = new HashCode();
		// A null array hashes like an empty one.
		foreach (var id in idsFeature.IdsValues ?? Array.Empty<long>())
		{
			hash.Add(id);
		}

		return hash.ToHashCode();
	}
}
