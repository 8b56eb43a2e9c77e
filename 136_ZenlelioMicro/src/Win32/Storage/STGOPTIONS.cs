/*
 * Declares the Win32 STGFMT values and STGOPTIONS struct, kept sequential so fields marshal in
 * native order.
 */
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Win32.Storage;
internal enum STGFMT
{
	STGFMT_ANY = 4,
	STGFMT_DOCFILE = 5,
	STGFMT_FILE = 3,
	STGFMT_STORAGE = 0
}

[StructLayout(LayoutKind.Sequential)]
internal struct STGOPTIONS
{
	public ushort usVersion;
	public ushort reserved;
	public uint ulSectorSize;
	public nint pwcsTemplateFile;
}
