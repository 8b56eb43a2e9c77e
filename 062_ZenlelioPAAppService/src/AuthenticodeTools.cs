/*
 * Checks a file's Authenticode signature through WinTrust's WinVerifyTrust with the action GUID
 * held in the local variable. The private overload builds the file-info and trust-data structures,
 * copies the GUID and trust data into HGlobal blocks owned by UnmanagedPointer, and returns the
 * raw status. IsTrusted reduces that status to a bool.
 */
using System;
using System.Runtime.InteropServices;

internal static class AuthenticodeTools
{
	[DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
	private static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

	private static uint WinVerifyTrust(string fileName)
	{
		Guid wintrust_action_generic_verify_v2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
		uint result = 0;
		using (WINTRUST_FILE_INFO wintrust_file_info = new WINTRUST_FILE_INFO(fileName, System.Guid.Empty))
		using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(System.Guid))), AllocMethod.HGlobal))
		using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
		{
			WINTRUST_DATA wintrust_data = new WINTRUST_DATA(wintrust_file_info);
			IntPtr pGuid = (IntPtr)guidPtr;
			IntPtr pWVTData = (IntPtr)wvtDataPtr;

			Marshal.StructureToPtr(wintrust_action_generic_verify_v2, pGuid, true);
			Marshal.StructureToPtr(wintrust_data, pWVTData, true);

			// A zero window handle gives the call no parent window.
			result = WinVerifyTrust(IntPtr.Zero, pGuid, pWVTData);
		}

		return result;
	}

	public static bool IsTrusted(string fileName)
	{
		// Only a zero status counts as trusted, so every error code reads as untrusted.
		return WinVerifyTrust(fileName) == (uint)0;
	}
}
