namespace calnera.browser.avi_exporter
{
    /// <summary>
    /// Contributes the movie exporter to the program's exporters (extension point "exporters").
    /// </summary>
    public class Plugin : calnera.browser.runtime.IPlugin, IExporterProvider
    {
        public object getExtensionObject(string extensionPointId)
        {
            return this;
        }

        public void registerExporter(ExporterRegistry registry)
        {
            AviExporter exporter = new AviExporter();
            exporter.Label = "Movie Exporter";
            exporter.Category = null;
            exporter.Description = "Exports the current image set as a movie (AVI, MP4) or an image sequence.";
            registry.registerExporter(exporter);
        }
    }
}
