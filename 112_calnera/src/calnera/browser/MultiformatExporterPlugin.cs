namespace calnera.browser;

/// <summary>
/// Contributes the multiformat exporter (JPG, TIFF, BMP, PNG files) to the program's exporters
/// (extension point "exporters").
/// </summary>
public class MultiformatExporterPlugin : calnera.browser.runtime.IPlugin, IExporterProvider
{
  public object getExtensionObject(string extensionPointId)
  {
    return this;
  }

  public void registerExporter(ExporterRegistry registry)
  {
    MultiformatExporter exporter = new MultiformatExporter();
    exporter.Label       = "Multiformat Exporter";
    exporter.Category    = null;
    exporter.Description = "Exports the current image set, plane or region to JPG, TIFF, BMP or PNG files.";
    registry.registerExporter(exporter);
  }
}
