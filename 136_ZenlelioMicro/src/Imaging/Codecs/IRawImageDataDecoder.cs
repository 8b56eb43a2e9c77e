namespace Zenlelio.Micro.Imaging.Codecs
{
	/// <summary>
    /// Defines a raw image data decoder service.
    /// </summary>
    public interface IRawImageDataDecoder
	{
		/// <summary>
		/// Creates a sub block specific decoder parameter set.
		/// </summary>
		/// <returns></returns>
		IDecoderParameters CreateDecoderParameters();

		/// <summary>
		/// Decodes the data.
		/// </summary>
		/// <param name="subBlock">The sub block.</param>
		/// <param name="readAttachment">The read callback for optional attachment pixel data.</param>
		/// <param name="compression">The data compression mode.</param>
		void DecodeData(ImageSubBlock subBlock, IReadAttachment readAttachment, ZisRawCompression compression);
	}
}
