using System;
using System.Runtime.InteropServices;

/// <summary>
/// The WINTRUST_DATA block WinVerifyTrust reads: verify one file (its WINTRUST_FILE_INFO is copied
/// to a native buffer that Dispose frees), no UI, no revocation check.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct WINTRUST_DATA : IDisposable
{
	public UInt32 cbStruct;
	public IntPtr pPolicyCallbackData;
	public IntPtr pSIPClientData;
	public UiChoice dwUIChoice;
	public RevocationCheckFlags fdwRevocationChecks;
	public UnionChoice dwUnionChoice;
	public IntPtr pInfoStruct;
	public StateAction dwStateAction;
	public IntPtr hWVTStateData;
	public IntPtr pwszURLReference;
	public TrustProviderFlags dwProvFlags;
	public UIContext dwUIContext;

	public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
	{
		cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
		pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
		Marshal.StructureToPtr(fileInfo, pInfoStruct, false);
		dwUnionChoice = UnionChoice.File;
		pPolicyCallbackData = IntPtr.Zero;
		pSIPClientData = IntPtr.Zero;
		dwUIChoice = UiChoice.NoUI;
		fdwRevocationChecks = RevocationCheckFlags.None;
		dwStateAction = StateAction.Ignore;
		hWVTStateData = IntPtr.Zero;
		pwszURLReference = IntPtr.Zero;
		dwProvFlags = TrustProviderFlags.Safer;
		dwUIContext = UIContext.Execute;
	}

	public void Dispose()
	{
		if (pInfoStruct != IntPtr.Zero)
		{
			Marshal.DestroyStructure(pInfoStruct, typeof(WINTRUST_FILE_INFO));
			Marshal.FreeHGlobal(pInfoStruct);
			pInfoStruct = IntPtr.Zero;
		}
	}
}
