/*
 * Holds a handle to a native module so that string resources can be read from it by numeric id.
 * The constructor loads the module, LoadString copies one string into a buffer, and Dispose(true)
 * frees the module again.
 */
namespace BrowserControls.WindowsFileDialogs
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.InteropServices;
  using System.Text;

  // Used to load a string resource from user32.dll
  internal class NativeResourceReader : IDisposable
  {
    public NativeResourceReader( string module )
    {
      dllHandle = NativeMethods.LoadLibrary( module );
    }

    public string LoadString( uint id )
    {
      var buffer = new StringBuilder( 1000 );

      int result = NativeMethods.LoadString( dllHandle, id, buffer, buffer.Capacity + 1 );

      // A zero return means no characters were copied, and this is reported as a Win32Exception
      // built from the last Win32 error code.
      if ( result == 0 )
      {
        throw new Win32Exception( Marshal.GetLastWin32Error() );
      }

      return buffer.ToString();
    }

    protected virtual void Dispose( bool disposing )
    {
      if ( disposing )
      {
        // The module is freed only on the explicit Dispose path.
        NativeMethods.FreeLibrary( dllHandle );
      }
    }

    [SuppressMessage("Microsoft.Usage","CA2213:DisposableFieldsShouldBeDisposed",MessageId="nativeResourceLoader",Justification="It doesn't need Dispose")]
    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    private IntPtr dllHandle;
  }
}
