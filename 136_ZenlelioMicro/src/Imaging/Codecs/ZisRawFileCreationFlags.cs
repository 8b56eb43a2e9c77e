using System;

namespace Zenlelio.Micro.Imaging.Codecs
{
	/// <summary>
	/// Defines ZIS RAW file creation flags.
	/// </summary>
	[Flags]
	public enum ZisRawFileCreationFlags
	{
		/// <summary>
		/// No extended flag
		/// </summary>
		None = 0,

		/// <summary>
		/// If file exists, truncate the file to zero bytes.
		/// </summary>
		Truncate = (1 << 0),

		/// <summary>
		/// File should be opened in read mode.
		/// </summary>
		ReadOnly = (1 << 1),

		/// <summary>
		/// Synchronize multiple process write-access
		/// </summary>
		CrossProcessSynchronized = (1 << 2),

		/// <summary>
		/// Use memory mapping (default on 64 bits machines, x64)
		/// </summary>
		UseFileMapping = (1 << 3),

        /// <summary>
        /// Write/Update only the master file part regardless of any existing slave files.
        /// Hence, the file is a standard (not a multi file part) raw file afterwards.
        /// </summary>
        UseMasterFileOnly = (1 << 4),

		/// <summary>
		/// Data to file is written in sync, otherwise the file is immediately updated. (default on 32 bits machines, x86)
		/// </summary>
		UseWriteThroughFileMode = (1 << 5),

        /// <summary>
        /// The sub block data are memory mapped after appending with sub block instance reference.
        /// </summary>
        MemoryMapSubBlockDataAfterAppend = (1 << 6),

        /// <summary>
        /// The file is opened in reopen mode. Any raw file segments other than the certain sequence are ignored and will be deleted with final file closing!
        /// </summary>
        IsReopenMode = (1 << 7),

        /// <summary>
        /// Use the system's page-file for pixel data and metadata (memory mapping).
        /// </summary>
        UseSystemPagingFile = (1 << 8),

        /// <summary>
        /// Copy the system's page-file content when (first) saving to disk (ignored if page-file is not used).
        /// </summary>
        CopySystemPagingFileToDiskFile = (1 << 9),

        /// <summary>
        /// The file is opened in incremental reopen mode. Any raw file segments other than the certain sequence are ignored and will be deleted with final file closing!
        /// </summary>
        IsIncrementalReopenMode = (1 << 10),

        /// <summary>
        /// The file is mapped under a name every process finds (only with the system page file).
        /// </summary>
        MapGlobally = (1 << 11),
        
        /// <summary>
        /// Use ring buffer technique.
        /// </summary>
        ExperimentalUseUnbufferedRingBufferWriter = (1 << 12),

        /// <summary>
        /// A file part is mapped as a whole (only with the system page file).
        /// </summary>
        MapWholeFilePart = (1 << 13)
	}
}
