namespace BrowserControls.WindowsFileDialogs
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Text;

  // Declarations of the Windows shell's common item dialog (Vista and later, shell32) as the
  // WinFileDialog wrappers use them. Methods the wrappers never call keep their vtable slot with
  // plain IntPtr parameters.

  internal enum HRESULT : uint
  {
    S_OK = 0x00000000,
    ERROR_CANCELLED = 0x800704C7
  }

  [Flags]
  internal enum FOS : uint
  {
    FOS_NOVALIDATE = 0x00000100,
    FOS_SHAREAWARE = 0x00004000
  }

  internal enum SIGDN : uint
  {
    FILESYSPATH = 0x80058000
  }

  /// <summary>
  /// String ids in comdlg32.dll's string table.
  /// </summary>
  internal enum ComDlgResourceId
  {
    OpenButton = 370,
    ReadOnly = 427
  }

  [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
  internal struct COMDLG_FILTERSPEC
  {
    [MarshalAs( UnmanagedType.LPWStr )]
    public string pszName;
    [MarshalAs( UnmanagedType.LPWStr )]
    public string pszSpec;
  }

  [ComImport, Guid( "43826d1e-e718-42ee-bc55-a1e261c37bfe" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
  internal interface IShellItem
  {
    void BindToHandler( IntPtr pbc, [In] ref Guid bhid, [In] ref Guid riid, out IntPtr ppv );
    void GetParent( [MarshalAs( UnmanagedType.Interface )] out IShellItem ppsi );
    void GetDisplayName( [In] SIGDN sigdnName, [MarshalAs( UnmanagedType.LPWStr )] out string ppszName );
    void GetAttributes( [In] uint sfgaoMask, out uint psfgaoAttribs );
    void Compare( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi, [In] uint hint, out int piOrder );
  }

  [ComImport, Guid( "b63ea76d-1f85-456f-a19c-48159efa858b" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
  internal interface IShellItemArray
  {
    void BindToHandler( IntPtr pbc, [In] ref Guid rbhid, [In] ref Guid riid, out IntPtr ppvOut );
    void GetPropertyStore( [In] int flags, [In] ref Guid riid, out IntPtr ppv );
    void GetPropertyDescriptionList( IntPtr keyType, [In] ref Guid riid, out IntPtr ppv );
    void GetAttributes( [In] int dwAttribFlags, [In] uint sfgaoMask, out uint psfgaoAttribs );
    void GetCount( out uint pdwNumItems );
    void GetItemAt( [In] uint dwIndex, [MarshalAs( UnmanagedType.Interface )] out IShellItem ppsi );
    void EnumItems( out IntPtr ppenumShellItems );
  }

  [ComImport, Guid( "42f85136-db7e-439c-85f1-e4075d135fc8" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
  internal interface IFileDialog
  {
    [PreserveSig]
    HRESULT Show( [In] IntPtr parent );
    void SetFileTypes( [In] uint cFileTypes, [In, MarshalAs( UnmanagedType.LPArray )] COMDLG_FILTERSPEC[] rgFilterSpec );
    void SetFileTypeIndex( [In] uint iFileType );
    void GetFileTypeIndex( out uint piFileType );
    void Advise( IntPtr pfde, out uint pdwCookie );
    void Unadvise( [In] uint dwCookie );
    void SetOptions( [In] FOS fos );
    void GetOptions( out FOS pfos );
    void SetDefaultFolder( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi );
    void SetFolder( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi );
    void GetFolder( [MarshalAs( UnmanagedType.Interface )] out IShellItem ppsi );
    void GetCurrentSelection( [MarshalAs( UnmanagedType.Interface )] out IShellItem ppsi );
    void SetFileName( [In, MarshalAs( UnmanagedType.LPWStr )] string pszName );
    void GetFileName( [MarshalAs( UnmanagedType.LPWStr )] out string pszName );
    void SetTitle( [In, MarshalAs( UnmanagedType.LPWStr )] string pszTitle );
    void SetOkButtonLabel( [In, MarshalAs( UnmanagedType.LPWStr )] string pszText );
    void SetFileNameLabel( [In, MarshalAs( UnmanagedType.LPWStr )] string pszLabel );
    void GetResult( [MarshalAs( UnmanagedType.Interface )] out IShellItem ppsi );
    void AddPlace( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi, int fdap );
    void SetDefaultExtension( [In, MarshalAs( UnmanagedType.LPWStr )] string pszDefaultExtension );
    void Close( [MarshalAs( UnmanagedType.Error )] int hr );
    void SetClientGuid( [In] ref Guid guid );
    void ClearClientData();
    void SetFilter( IntPtr pFilter );
  }

  [ComImport, Guid( "d57c7288-d4ad-4768-be02-9d969532d960" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
  internal interface IFileOpenDialog : IFileDialog
  {
    [PreserveSig]
    new HRESULT Show( [In] IntPtr parent );
    new void SetFileTypes( [In] uint cFileTypes, [In, MarshalAs( UnmanagedType.LPArray )] COMDLG_FILTERSPEC[] rgFilterSpec );
    new void SetFileTypeIndex( [In] uint iFileType );
    new void GetFileTypeIndex( out uint piFileType );
    new void Advise( IntPtr pfde, out uint pdwCookie );
    new void Unadvise( [In] uint dwCookie );
    new void SetOptions( [In] FOS fos );
    new void GetOptions( out FOS pfos );
    new void SetDefaultFolder( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi );
    new void SetFolder( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi );
    new void GetFolder( [MarshalAs( UnmanagedType.Interface )] out IShellItem ppsi );
    new void GetCurrentSelection( [MarshalAs( UnmanagedType.Interface )] out IShellItem ppsi );
    new void SetFileName( [In, MarshalAs( UnmanagedType.LPWStr )] string pszName );
    new void GetFileName( [MarshalAs( UnmanagedType.LPWStr )] out string pszName );
    new void SetTitle( [In, MarshalAs( UnmanagedType.LPWStr )] string pszTitle );
    new void SetOkButtonLabel( [In, MarshalAs( UnmanagedType.LPWStr )] string pszText );
    new void SetFileNameLabel( [In, MarshalAs( UnmanagedType.LPWStr )] string pszLabel );
    new void GetResult( [MarshalAs( UnmanagedType.Interface )] out IShellItem ppsi );
    new void AddPlace( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi, int fdap );
    new void SetDefaultExtension( [In, MarshalAs( UnmanagedType.LPWStr )] string pszDefaultExtension );
    new void Close( [MarshalAs( UnmanagedType.Error )] int hr );
    new void SetClientGuid( [In] ref Guid guid );
    new void ClearClientData();
    new void SetFilter( IntPtr pFilter );
    void GetResults( [MarshalAs( UnmanagedType.Interface )] out IShellItemArray ppenum );
    void GetSelectedItems( [MarshalAs( UnmanagedType.Interface )] out IShellItemArray ppsai );
  }

  [ComImport, Guid( "84bccd23-5fde-4cdb-aea4-af64b83d78ab" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
  internal interface IFileSaveDialog : IFileDialog
  {
    [PreserveSig]
    new HRESULT Show( [In] IntPtr parent );
    new void SetFileTypes( [In] uint cFileTypes, [In, MarshalAs( UnmanagedType.LPArray )] COMDLG_FILTERSPEC[] rgFilterSpec );
    new void SetFileTypeIndex( [In] uint iFileType );
    new void GetFileTypeIndex( out uint piFileType );
    new void Advise( IntPtr pfde, out uint pdwCookie );
    new void Unadvise( [In] uint dwCookie );
    new void SetOptions( [In] FOS fos );
    new void GetOptions( out FOS pfos );
    new void SetDefaultFolder( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi );
    new void SetFolder( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi );
    new void GetFolder( [MarshalAs( UnmanagedType.Interface )] out IShellItem ppsi );
    new void GetCurrentSelection( [MarshalAs( UnmanagedType.Interface )] out IShellItem ppsi );
    new void SetFileName( [In, MarshalAs( UnmanagedType.LPWStr )] string pszName );
    new void GetFileName( [MarshalAs( UnmanagedType.LPWStr )] out string pszName );
    new void SetTitle( [In, MarshalAs( UnmanagedType.LPWStr )] string pszTitle );
    new void SetOkButtonLabel( [In, MarshalAs( UnmanagedType.LPWStr )] string pszText );
    new void SetFileNameLabel( [In, MarshalAs( UnmanagedType.LPWStr )] string pszLabel );
    new void GetResult( [MarshalAs( UnmanagedType.Interface )] out IShellItem ppsi );
    new void AddPlace( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi, int fdap );
    new void SetDefaultExtension( [In, MarshalAs( UnmanagedType.LPWStr )] string pszDefaultExtension );
    new void Close( [MarshalAs( UnmanagedType.Error )] int hr );
    new void SetClientGuid( [In] ref Guid guid );
    new void ClearClientData();
    new void SetFilter( IntPtr pFilter );
    void SetSaveAsItem( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi );
    void SetProperties( IntPtr pStore );
    void SetCollectedProperties( IntPtr pList, [In] int fAppendDefault );
    void GetProperties( out IntPtr ppStore );
    void ApplyProperties( [In, MarshalAs( UnmanagedType.Interface )] IShellItem psi, IntPtr pStore, [In] IntPtr hwnd, IntPtr pSink );
  }

  [ComImport, Guid( "e6fdd21a-163f-4975-9c8c-a69f1ba37034" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
  internal interface IFileDialogCustomize
  {
    void EnableOpenDropDown( [In] int dwIDCtl );
    void AddMenu( [In] int dwIDCtl, [In, MarshalAs( UnmanagedType.LPWStr )] string pszLabel );
    void AddPushButton( [In] int dwIDCtl, [In, MarshalAs( UnmanagedType.LPWStr )] string pszLabel );
    void AddComboBox( [In] int dwIDCtl );
    void AddRadioButtonList( [In] int dwIDCtl );
    void AddCheckButton( [In] int dwIDCtl, [In, MarshalAs( UnmanagedType.LPWStr )] string pszLabel, [In] bool bChecked );
    void AddEditBox( [In] int dwIDCtl, [In, MarshalAs( UnmanagedType.LPWStr )] string pszText );
    void AddSeparator( [In] int dwIDCtl );
    void AddText( [In] int dwIDCtl, [In, MarshalAs( UnmanagedType.LPWStr )] string pszText );
    void SetControlLabel( [In] int dwIDCtl, [In, MarshalAs( UnmanagedType.LPWStr )] string pszLabel );
    void GetControlState( [In] int dwIDCtl, out int pdwState );
    void SetControlState( [In] int dwIDCtl, [In] int dwState );
    void GetEditBoxText( [In] int dwIDCtl, out IntPtr ppszText );
    void SetEditBoxText( [In] int dwIDCtl, [In, MarshalAs( UnmanagedType.LPWStr )] string pszText );
    void GetCheckButtonState( [In] int dwIDCtl, out bool pbChecked );
    void SetCheckButtonState( [In] int dwIDCtl, [In] bool bChecked );
    void AddControlItem( [In] int dwIDCtl, [In] int dwIDItem, [In, MarshalAs( UnmanagedType.LPWStr )] string pszLabel );
    void RemoveControlItem( [In] int dwIDCtl, [In] int dwIDItem );
    void RemoveAllControlItems( [In] int dwIDCtl );
    void GetControlItemState( [In] int dwIDCtl, [In] int dwIDItem, out int pdwState );
    void SetControlItemState( [In] int dwIDCtl, [In] int dwIDItem, [In] int dwState );
    void GetSelectedControlItem( [In] int dwIDCtl, out int pdwIDItem );
    void SetSelectedControlItem( [In] int dwIDCtl, [In] int dwIDItem );
    void StartVisualGroup( [In] int dwIDCtl, [In, MarshalAs( UnmanagedType.LPWStr )] string pszLabel );
    void EndVisualGroup();
    void MakeProminent( [In] int dwIDCtl );
  }

  // The shell's FileOpenDialog coclass.
  [ComImport, ClassInterface( ClassInterfaceType.None ), TypeLibType( TypeLibTypeFlags.FCanCreate ), Guid( "DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7" )]
  internal class FileOpenDialogWrapper
  {
  }

  // The shell's FileSaveDialog coclass.
  [ComImport, ClassInterface( ClassInterfaceType.None ), TypeLibType( TypeLibTypeFlags.FCanCreate ), Guid( "C0B4E2F3-BA21-4773-8DBA-335EC946EB8B" )]
  internal class FileSaveDialogWrapper
  {
  }

  internal static class NativeMethods
  {
    [DllImport( "kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
    public static extern IntPtr LoadLibrary( string lpFileName );

    [DllImport( "kernel32.dll", SetLastError = true )]
    [return: MarshalAs( UnmanagedType.Bool )]
    public static extern bool FreeLibrary( IntPtr hModule );

    [DllImport( "user32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
    public static extern int LoadString( IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax );

    [DllImport( "shell32.dll", CharSet = CharSet.Unicode )]
    public static extern HRESULT SHCreateItemFromParsingName(
      [MarshalAs( UnmanagedType.LPWStr )] string pszPath,
      IntPtr pbc,
      ref Guid riid,
      [MarshalAs( UnmanagedType.Interface )] out object ppv );
  }
}
