namespace calnera.ImageAbstraction
{
	/// <summary>
	/// The pixel readers and writers of an image, made by the image itself (its
	/// IPixelAccessorFactory); with a metric, each read or write is timed and counted.
	/// </summary>
	public static class PixelAccessor
	{
		public static IPixelReader2D Get2D(this IImage5D image, IReaderWriterMetric metric = null)
		{
			IPixelReader2D reader = ((IPixelAccessorFactory)image).GetReader();
			return metric == null ? reader : new PixelReader2DWithMetric(reader, metric);
		}

		public static IPixelWriter2D GetWriter2D(this IImage5D image, IReaderWriterMetric metric = null)
		{
			IPixelWriter2D writer = ((IPixelAccessorFactory)image).GetWriter();
			return metric == null ? writer : new PixelWriter2DWithMetric(writer, metric);
		}

		public static IPixelReaderRGB GetRGB(this IImage5D image)
		{
			return ((IPixelAccessorFactory)image).GetReaderRgb();
		}
	}
}
