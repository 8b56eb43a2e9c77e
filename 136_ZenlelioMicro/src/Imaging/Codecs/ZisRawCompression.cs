namespace Zenlelio.Micro.Imaging.Codecs
{
	/// <summary>
	/// Defines image compression modes.
	/// </summary>
	public enum ZisRawCompression
	{
		/// <summary>
		/// Uncompressed
		/// </summary>
		Uncompressed = 0,

		/// <summary>
		/// JPEG baseline compression
		/// </summary>
		JpgFile = 1,

		/// <summary>
		/// JPEG-XR compression
		/// </summary>
		JpegXrFile = 4,

        /// <summary>
        /// Zstandard code with no prefix.
        /// </summary>
        Zstd0 = 5,

        /// <summary>
        /// Zstandard code with prefix.
        /// </summary>
        Zstd1 = 6,

		/// <summary>
		///  AxioCam HR raw format
		/// </summary>
		AxioCamHRRawImage = 101,

		/// <summary>
		/// AxioCam HS raw format
		/// </summary>
		AxioCamHSRawImage = 102,

		/// <summary>
		/// AxioCam MR R3 raw format
		/// </summary>
		AxioCamMR3RawImage = 104,

		/// <summary>
		/// AxioCam NG raw format
		/// </summary>
		AxioCamNGRawImage = 105,

		/// <summary>
		/// The axio cam hr raw image graph.
		/// </summary>
		AxioCamHRRawImageGraph = 501,

		/// <summary>
		/// The axio cam hs raw image graph.
		/// </summary>
		AxioCamHSRawImageGraph = 502,

		/// <summary>
		/// The axio cam mr 3 raw image graph.
		/// </summary>
		AxioCamMR3RawImageGraph = 504,

		/// <summary>
		/// The axio cam ng raw image graph.
		/// </summary>
		AxioCamNGRawImageGraph = 505,

		/// <summary>
		/// Mil jpg encoded blob.
		/// </summary>
		MilJpg = 111,

        /// <summary>
        /// VivaTome raw data.
        /// </summary>
        VivaTomeRaw = 120,

        /// <summary>
        /// ApoTome raw data.
        /// </summary>
        ApoTomeRaw = 121,

		/// <summary>
		/// AxioScan black image
		/// </summary>
		BlackImage = 200,

		/// <summary>
		/// Dual camera processing
		/// </summary>
		DualCameraProcessing = 222,

		/// <summary>
		/// UME filter abstraction
		/// </summary>
		BasicCameraProcessing = 1000,

		/// <summary>
		/// UME filter abstraction
		/// </summary>
		BasicCamerFilterGraphProcessing = 1001
	}
}
