namespace calnera.ImageAbstraction
{

	/// <summary>
	/// Pixel interface with operators.
	/// </summary>
	public interface IPixel<TSelf>
		where TSelf : unmanaged, IPixel<TSelf>
	{
		/// <summary>
		/// Pixel types implement these as static abstract members, so generic code can convert and
		/// blend them without boxing.
		/// </summary>
		double AverageGrayValue { get; }

		double MaxValue { get; }

		static abstract explicit operator TSelf(double value);

		static abstract explicit operator double(TSelf value);

		static abstract bool operator ==(TSelf pixel1, TSelf pixel2);

		static abstract bool operator !=(TSelf pixel1, TSelf pixel2);

		/// <summary>
		/// Combines pixels, each with its own weight, for example during interpolation.
		/// </summary>
		static abstract TSelf WeightedSum((TSelf pixel, double weight)[] values);
	}
}
