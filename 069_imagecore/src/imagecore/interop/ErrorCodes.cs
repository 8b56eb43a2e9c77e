/*
 * Integer error codes grouped by value range. The 1000s cover file write and read, 1100s SIS
 * headers, 1200s tile directories, 1300s COL files, 1400 tile reads, 1500s snapshots, and 1600s
 * tile data and JPEG. The 1700s cover metadata and 2000s generic file opening. CUSTOM_START marks
 * where codes beyond this set begin.
 */
namespace imagecore.interop
{
	public static class ErrorCodes
	{
		public const int FILE_WRITE_ERROR = 1001;
		public const int FILE_READ_ERROR = 1011;
		public const int SIS_HEADER_MISSING = 1101;
		public const int SIS_HEADER_DEFECT = 1102;
		public const int SIS_VERSION_TOO_NEW = 1103;
		public const int SIS_HEADER_INCOMPLETE = 1104;
		public const int SIS_VERSION_TOO_OLD = 1105;
		public const int SIS_TILEDIR_MISSING = 1201;
		public const int SIS_TILEDIR_DEFECT = 1202;
		public const int COL_FILE_OPEN_ERROR = 1301;
		public const int COL_FILE_DEFECT = 1302;
		public const int COL_FILE_TOO_NEW = 1303;
		public const int COL_FILE_OBSOLETE = 1304;
		public const int COL_FILE_INVALID_SCOPE_SETTINGS = 1305;
		public const int TILE_READ_ERROR = 1401;
		public const int SNAPSHOT_VERSION_TOO_NEW = 1501;
		public const int SNAPSHOT_INFO_MISSING = 1502;
		public const int SIS_TILEDATA_MISSING = 1601;
		public const int SIS_TILEDATA_OVERLAPPING = 1602;
		public const int SNAPSHOT_TILES_CORRUPT = 1603;
		public const int SIS_TILEDATA_JPEG_ERROR = 1651;
		public const int METADATA_VERSION_TOO_NEW = 1701;
		public const int METADATA_FILE_CORRUPT = 1702;
		public const int METADATA_AUDIT_TRAIL = 1703;
		public const int GENERIC_FILE_OPEN_ERROR = 2000;
		public const int FILE_NOT_FOUND = 2001;
		public const int CUSTOM_START = 10000;
	}
}
