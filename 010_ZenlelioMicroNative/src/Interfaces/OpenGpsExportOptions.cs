namespace Zenlelio.Micro.Native.Interfaces
{
  using System;

  /// <summary>Options associated with exporting an OpenGPS file.</summary>
  public class OpenGpsExportOptions
  {
    /// <summary>Gets or sets a value indicating whether to use 4 or 8 byte integers/doubles.</summary>
    /// <value>
    ///   <c>true</c> if using four-byte values; otherwise <c>false</c>.</value>
    public bool UseBinary { get; set; }

    /// <summary>Gets or sets the report progress delegate. Return true to continue exporting; false to cancel the process.</summary>
    /// <value>The report progress delegate.</value>
    public Func<double, bool> ReportProgress { get; set; }
  }
}
