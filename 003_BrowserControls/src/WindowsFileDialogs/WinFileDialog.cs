/*
 * Presents one file-dialog API over two back ends chosen by the derived class. When ClassicDialog
 * is non-null, ShowDialog and the properties use that Windows Forms dialog. Otherwise they drive
 * the COM IFileDialog returned by Dialog. ShowDialog turns the COM HRESULT into a DialogResult.
 * Title and Filter keep their values in fields because the COM interface has no getters for them.
 */
namespace BrowserControls.WindowsFileDialogs
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  // Provides a wrapper system.windows.forms.FileDialog for Windows Vista Common File Dialogs
  public abstract class WinFileDialog
  {
    internal abstract IFileDialog Dialog { get; }
    /// <summary>
    /// Every member checks this first, and a non-null value takes precedence over Dialog.
    /// </summary>
    protected internal abstract FileDialog ClassicDialog { get; }

    public DialogResult ShowDialog()
    {
      // Form.ActiveForm is null when no form of this application is active, and the dialog then
      // has no owner.
      return ShowDialog( Form.ActiveForm );
    }

    public DialogResult ShowDialog( IWin32Window owner )
    {
      if ( ClassicDialog != null )
      {
        return ClassicDialog.ShowDialog( owner );
      }

      // With a null owner the handle stays zero, so the COM dialog opens without an owner window.
      IntPtr ownerHandle = IntPtr.Zero;

      if ( owner != null )
      {
        ownerHandle = owner.Handle;
      }

      HRESULT result = Dialog.Show( ownerHandle );
      // S_OK maps to OK and ERROR_CANCELLED maps to Cancel; any other HRESULT is turned into its
      // matching .NET exception and thrown.
      if ( result == HRESULT.S_OK )
      {
        return DialogResult.OK;
      }
      else if ( result == HRESULT.ERROR_CANCELLED )
      {
        return DialogResult.Cancel;
      }
      else
      {
        throw Marshal.GetExceptionForHR( (int)result );
      }
    }

    [Category( "Behavior" )]
    [Description( "Specifies, whether or not the file dialog should display a warning message, if the selected file is not choosable because of access rights or share violations." )]
    public bool ValidateFileAccess
    {
      get
      {
        // On the classic path the getter always reports true and the setter ignores the value.
        if ( ClassicDialog != null )
        {
          return true;
        }

        FOS dlgOptions;
        Dialog.GetOptions( out dlgOptions );
        // FOS_NOVALIDATE is a single flag bit, so validation counts as on exactly when that bit is
        // clear.
        return ( dlgOptions & FOS.FOS_NOVALIDATE ) != FOS.FOS_NOVALIDATE;
      }

      set
      {
        // common FO_SHAREAWARE is available on Vista only, for XP and Win2K use NOVALIDATE option
        if ( ClassicDialog != null )
        {
          return;
        }

        FOS dlgOptions;
        // Reading the options first and changing only this bit keeps every other option flag as it
        // was.
        Dialog.GetOptions( out dlgOptions );
        if ( value )
        {
          dlgOptions &= ~FOS.FOS_NOVALIDATE;
        }
        else
        {
          dlgOptions |= FOS.FOS_NOVALIDATE;
        }

        Dialog.SetOptions( dlgOptions );
      }
    }

    [Category( "Data" )]
    [Description( "The name of the first selected file in the file dialog" )]
    public string FileName
    {
      get
      {
        if ( ClassicDialog != null )
        {
          return ClassicDialog.FileName;
        }
        // Any exception while fetching or naming the chosen item yields an empty string instead of
        // propagating.
        try
        {
          string fn = String.Empty;
          IShellItem item;
          Dialog.GetResult( out item );
          item.GetDisplayName( SIGDN.FILESYSPATH, out fn );
          return fn;
        }
        catch ( Exception )
        {
          return String.Empty;
        }
      }

      set
      {
        if ( ClassicDialog != null )
        {
          ClassicDialog.FileName = value;
          return;
        }
        Dialog.SetFileName( value );
      }
    }

    [Category( "Data" )]
    [Description( "The name of the selected files in the file dialog" )]
    public virtual string[] FileNames
    {
      get
      {
        if ( ClassicDialog != null )
        {
          return ClassicDialog.FileNames;
        }
        // The COM path always returns a one-element array holding FileName, which is empty when no
        // result could be read.
        return new[] { FileName };
      }
    }
    [Category( "Behavior" )]
    [Description( "The window title of the file dialog" )]
    public string InitialDirectory
    {
      set
      {
        if ( ClassicDialog != null )
        {
          ClassicDialog.InitialDirectory = value;
          return;
        }

        // GUID_IShellItem
        Guid guid = new Guid( "43826d1e-e718-42ee-bc55-a1e261c37bfe" );
        object ppv;

        // look for the directory
        HRESULT result = NativeMethods.SHCreateItemFromParsingName( value, IntPtr.Zero, ref guid, out ppv );

        // Any HRESULT other than S_OK, such as one for a path that cannot be parsed, throws before
        // the dialog is touched.
        if ( result != HRESULT.S_OK )
        {
          throw new Win32Exception( (int)result );
        }

        // just set it as default one for following file open/save operation
        Dialog.SetFolder( (IShellItem)ppv );
      }
    }

    [Category( "Appearance" )]
    [Description( "The window title of the file dialog" )]
    public string Title
    {
      get
      {
        if ( ClassicDialog != null )
        {
          return ClassicDialog.Title;
        }

        // unfortunately, there is no get for the title property, so simply return the field
        return title;
      }

      set
      {
        if ( ClassicDialog != null )
        {
          ClassicDialog.Title = value;
          return;
        }
        Dialog.SetTitle( value );
        // The value is cached after the COM call so that the getter can return it.
        title = value;
      }
    }

    // ******************************************************************
    [Category( "Behavior" )]
    [Description( "Specifies a filter for files, displayed in the file dialog." )]
    public string Filter
    {
      get
      {
        if ( ClassicDialog != null )
        {
          return ClassicDialog.Filter;
        }

        // unfortunately, there is no get for the filter property, so simply return the field
        return filter;
      }

      set
      {
        if ( ClassicDialog != null )
        {
          ClassicDialog.Filter = value;
          return;
        }

        // The Windows Forms format of alternating name and pattern is expected. For example
        // "Text|*.txt|All|*.*" splits into 4 parts and gives 2 specs, (Text, *.txt) and (All,
        // *.*).
        string[] parsedFilters = value.Split( '|' );
        uint numFilters = (uint)parsedFilters.Length / 2;

        // loop through our filters, and create a COMDLG_FILTERSPECS from them...
        if ( parsedFilters.Length % 2 != 0 )
        {
          // An odd count, such as the 3 parts of "Text|*.txt|All", leaves a name without a pattern
          // and is rejected before the dialog is changed.
          throw new ArgumentException( "Invalid filter string." );
        }

        COMDLG_FILTERSPEC[] specs = new COMDLG_FILTERSPEC[numFilters];

        for ( uint i = 0; i < numFilters; i++ )
        {
          // Spec i takes parts 2i and 2i+1, so the names and patterns stay paired.
          specs[i].pszName = parsedFilters[i * 2];
          specs[i].pszSpec = parsedFilters[i * 2 + 1];
        }

        Dialog.SetFileTypes( numFilters, specs );

        // unfortunately, there is no get for the filter property, so simply return the field
        filter = value;
      }
    }

    protected internal bool SupportsNewDialogs
    {
      get
      {
        // Win32NT with a major version above 5 means Vista or later; XP and Windows 2000 report
        // major version 5.
        return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major > 5;
      }
    }

    /// <summary>
    /// These back the getters that the COM interface lacks. Setters on the classic path do not
    /// update them.
    /// </summary>
    private string title = String.Empty;
    private string filter = String.Empty;
  }
}
