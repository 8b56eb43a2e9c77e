/*
 * Declares the COM IEnumSTATSTG enumerator by its IID for iterating STATSTG entries; Next is
 * PreserveSig, so it returns the HRESULT, while Skip, Reset and Clone throw on failure.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace Zenlelio.Micro.Win32.Storage;
[ComImport, Guid("0000000d-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IEnumSTATSTG
{
	[PreserveSig]
	int Next(
		[In, MarshalAs(UnmanagedType.U4)] int celt,
		out STATSTG pstg,
		[Out, MarshalAs(UnmanagedType.U4), Optional] out int pceltFetched);
	void Skip([In, MarshalAs(UnmanagedType.U4)] int celt);
	void Reset();
	[return: MarshalAs(UnmanagedType.Interface)]
	IEnumSTATSTG Clone();
}
