namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Compression names of image containers, as the image core names its codecs.
	/// </summary>
	public static class KnownImageCompressions
	{
		public const string None = "";
		public const string Gzip = "compression/gzip";
		public const string Jpeg = "compression/jpeg";
		public const string Zstd = "compression/zstd";
		public const string Rle = "compression/coreRLE";
	}
}
