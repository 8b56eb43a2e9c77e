using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace calnera.ImageAbstraction.Czi.Tiling;

// Creates tiles by computing the Cartesian product of partitioning the width and height independently.
internal class CartesianProductTilingStrategy
{
	private readonly Func<int, IEnumerable<int>> partitionX;
	private readonly Func<int, IEnumerable<int>> partitionY;

	/// <param name="sizePartitioner">
	/// This function partitions a dimension of size s into a sequence of positive integers whose sum is s.
	/// The sum of that sequence must be exactly equal to <c>s</c>.
	/// Otherwise, this tiling strategy will throw an exception upon trying to create tiles.
	/// </param>
	public CartesianProductTilingStrategy([DisallowNull] Func<int, IEnumerable<int>> sizePartitioner)
		: this(sizePartitioner, sizePartitioner)
	{ }

	/// <param name="partitionX">
	/// This function partitions the width of size s into a sequence of positive integers whose sum is s.
	/// The sum of that sequence must be exactly equal to <c>s</c>.
	/// Otherwise, this tiling strategy will throw an exception upon trying to create tiles.
	/// </param>
	/// <param name="partitionY">
	/// This function partitions the height of size s into a sequence of positive integers whose sum is s.
	/// The sum of that sequence must be exactly equal to <c>s</c>.
	/// Otherwise, this tiling strategy will throw an exception upon trying to create tiles.
	/// </param>
	public CartesianProductTilingStrategy([NotNull] Func<int, IEnumerable<int>> partitionX, [NotNull] Func<int, IEnumerable<int>> partitionY)
	{
		ArgumentNullException.ThrowIfNull(partitionX, nameof(partitionX));
		ArgumentNullException.ThrowIfNull(partitionY, nameof(partitionY));
		this.partitionX = partitionX;
		this.partitionY = partitionY;
	}

	/// <summary>
	/// Tiles come row by row: Y outer, X inner, and every row reuses the same X sizes. For example,
	/// area (0,0,10,5) with X sizes {4,4,2} and Y sizes {5} gives widths 4, 4, 2 at x 0, 4, 8.
	/// </summary>
	public IEnumerable<Int32Rect> CreateTiles(Int32Rect area)
	{
		// Checked is lazy, so partition errors surface only during enumeration. sizesX is
		// enumerated again for each row, calling partitionX each time.
		IEnumerable<int> sizesX = Checked(partitionX, area.Width);
		IEnumerable<int> sizesY = Checked(partitionY, area.Height);
		int offsetY = area.Y;
		// A zero width or height gives an empty partition and therefore no tiles.
		foreach (int sizeY in sizesY)
		{
			int offsetX = area.X;
			foreach (int sizeX in sizesX)
			{
				yield return new Int32Rect(offsetX, offsetY, sizeX, sizeY);
				offsetX += sizeX;
			}
			offsetY += sizeY;
		}
		yield break;
	}

	/// <summary>
	/// Returns an enumerator that enumerates the result of applying <paramref name="partitioner"/> to <paramref name="size"/>
	/// while ensuring that the result is a valid partition of <paramref name="size"/>.
	/// </summary>
	/// <param name="partitioner">
	/// This function partitions a dimension of size <paramref name="size"/> into a sequence of positive integers whose sum is <paramref name="size"/>.
	/// The sum of that sequence must be exactly equal to <paramref name="size"/>.
	/// Otherwise, an exception is thrown while enumerating the result of this method.
	/// </param>
	/// <exception cref="InvalidOperationException">
	/// If the partitioner returns <c>null</c> or if the result of it is not a sequence of positive integers
	/// whose sum is <paramref name="size"/>.
	/// </exception>
	private static IEnumerable<int> Checked(Func<int, IEnumerable<int>> partitioner, int size)
	{
		var sizes = partitioner(size);
		if (sizes is null)
		{
			throw new InvalidOperationException("The partitioner returned null.");
		}

		// A long sum keeps many large sizes from overflowing before the comparison.
		long sum = 0;
		foreach (var i in sizes)
		{
			if (i <= 0)
			{
				throw new InvalidOperationException("The partitioner returned a sequence containing a non-positive element.");
			}
			sum += i;
			// Sizes are yielded before the total is known, so callers may already hold tiles when
			// the sum check throws.
			yield return i;
		}

		if (sum != size)
		{
			throw new InvalidOperationException("The sum of the sizes returned from the partitioner does not add up to the total size.");
		}
	}
}
