using System.Runtime.CompilerServices;

namespace calnera.ImageAbstraction.Czi.Tiling;

// Creates non-empty tiles that do not exceed the given maximum size by computing the Cartesian product of partitioning the width and height independently
internal sealed class MaxSizeFixedSizeTilingStrategy : CartesianProductTilingStrategy, IEquatable<MaxSizeFixedSizeTilingStrategy>
{
	public MaxSizeFixedSizeTilingStrategy(int maxWidth, int maxHeight)
		: base(
			sizeX => Partition(maxWidth, sizeX),
			sizeY => Partition(maxHeight, sizeY))
	{
		ArgumentOutOfRangeException.ThrowIfLessThan(maxWidth, 1);
		ArgumentOutOfRangeException.ThrowIfLessThan(maxHeight, 1);
		MaxWidth = maxWidth;
		MaxHeight = maxHeight;
	}

	public int MaxHeight { get; }

	public int MaxWidth { get; }

	public override string ToString()
		=> FormattableString.Invariant($"{GetType().Name}({MaxWidth}, {MaxHeight})");

	public bool Equals(MaxSizeFixedSizeTilingStrategy other)
		=> ReferenceEquals(other, this)
		|| (other is not null && MaxHeight == other.MaxHeight && MaxWidth == other.MaxWidth);

	public override bool Equals(object obj)
		=> Equals(obj as MaxSizeFixedSizeTilingStrategy);

	public override int GetHashCode()
		=> HashCode.Combine(GetType(), MaxHeight, MaxWidth);

	// creates a non-empty partition whose pieces do not exceed the given maximum size
	public static IEnumerable<int> Partition(int maxLinearTileSize, int size)
	{
		// prevent division by zero in the else case
		if (size == 0)
		{
			// NOTE: We want to be able to return an empty sequence.
			// This is to avoid an exception in CartesianProductTilingStrategy.CreateTiles(...).
			return [];
		}

		// Dividing as double keeps the ceiling from being lost to integer division.
		double sizeAsDouble = (double)size;
		// compute the minimal number of tiles of maximum size needed to cover <paramref name="size"/>
		var numPartitions = checked((int)(Math.Ceiling(sizeAsDouble / maxLinearTileSize)));
		// compute the minimal fixed size for tiles for a partition of order numPartitions
		var result = checked((int)(Math.Ceiling(sizeAsDouble / numPartitions)));

		// Since result is at most maxLinearTileSize, no piece exceeds the maximum, and at most
		// numPartitions pieces come out.
		return FixedSizeTilingStrategy.Partition(result, size);
	}
}
