/*
 * Mirrors WinTrust's native file-info structure: cbStruct holds its own marshaled size, and the
 * path is marshaled as a platform string. A non-empty subject GUID is copied into HGlobal memory
 * that Dispose frees. Guid.Empty leaves the pointer zero, so nothing is allocated or freed.
 */
using System;
using System.Runtime.InteropServices;

internal struct WINTRUST_FILE_INFO : IDisposable
{
	public UInt32 cbStruct;
	[MarshalAs(UnmanagedType.LPTStr)]
	public string pcwszFilePath;
	public IntPtr hFile;
	public IntPtr pgKnownSubject;

	public WINTRUST_FILE_INFO(string fileName, Guid subject)
	{
		cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
		pcwszFilePath = fileName;

		if (subject != Guid.Empty)
		{
			pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
			Marshal.StructureToPtr(subject, pgKnownSubject, true);
		}
		else
		{
			pgKnownSubject = IntPtr.Zero;
		}
		hFile = IntPtr.Zero;
	}

	public void Dispose()
	{
		Dispose(true);
	}

	private void Dispose(bool disposing)
	{
		if (pgKnownSubject != IntPtr.Zero)
		{
			Marshal.DestroyStructure(this.pgKnownSubject, typeof(Guid));
			Marshal.FreeHGlobal(this.pgKnownSubject);
		}
	}
}
