/*
 * Tiles an area into a grid of cells with a fixed width and height, except for the last column and
 * row, which take any smaller remainder. Width and height also define equality, the hash code and
 * the text form.
 */
using System.Text;

namespace calnera.ImageAbstraction.Czi.Tiling;

// Creates tiles by computing the Cartesian product of partitioning the width and height independently.
internal sealed class FixedSizeTilingStrategy : CartesianProductTilingStrategy, IEquatable<FixedSizeTilingStrategy>
{
	public FixedSizeTilingStrategy(int width, int height)
		: base(
			sizeX => Partition(width, sizeX),
			sizeY => Partition(height, sizeY))
	{
		ArgumentOutOfRangeException.ThrowIfLessThan(width, 1);
		ArgumentOutOfRangeException.ThrowIfLessThan(height, 1);
		Width = width;
		Height = height;
	}

	public int Height { get; }
	public int Width { get; }

	public override string ToString()
	{
		var sb = new StringBuilder();
		_ = sb.Append(GetType().Name);
		_ = sb.Append(" {Width: ").Append(Width);
		_ = sb.Append(", Height: ").Append(Height);
		_ = sb.Append('}');
		return sb.ToString();
	}

	public bool Equals(FixedSizeTilingStrategy other)
		=> ReferenceEquals(other, this)
		|| (other is not null && Height == other.Height && Width == other.Width);

	public override bool Equals(object obj)
		=> Equals(obj as FixedSizeTilingStrategy);

	public override int GetHashCode()
		=> HashCode.Combine(GetType(), Width, Height);

	// partition size into maximum tile width/height sized tiles or one smaller remainder tile if needed
	internal static IEnumerable<int> Partition(int fixedSize, int size)
	{
		if (fixedSize < 1)
		{
			throw new ArgumentOutOfRangeException(nameof(fixedSize));
		}

		if (size < 0)
		{
			throw new ArgumentOutOfRangeException(nameof(size));
		}

		// A zero size gives no pieces, so an empty area yields no tiles.
		if (size == 0)
		{
			yield break;
		}

		int remainder = size;
		// For fixedSize 4 and size 10 this yields 4, 4, then 2; for size 8 it yields 4, 4, because
		// the loop stops when the remainder equals fixedSize.
		while (remainder > fixedSize)
		{
			yield return fixedSize;
			remainder -= fixedSize;
		}
		yield return remainder;
	}
}
