/*
 * Loads strings from the comdlg32.dll resource table. All lookups share one native reader held in
 * a static field.
 */
namespace BrowserControls.WindowsFileDialogs
{
  using System.Diagnostics.CodeAnalysis;

  internal static class ComDlgResources
  {
    public static string LoadString( ComDlgResourceId id )
    {
      // The enum value is cast and used directly as the numeric resource id; a failed load
      // surfaces as the reader's Win32Exception.
      return resourceReader.LoadString( (uint)id );
    }

    // Justification is that it doesn't need to be disposed...
    [SuppressMessage( "Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "nativeResourceLoader", Justification = "It doesn't need Dispose")]
    private static NativeResourceReader resourceReader = new NativeResourceReader( "comdlg32.dll" );
  }
}
