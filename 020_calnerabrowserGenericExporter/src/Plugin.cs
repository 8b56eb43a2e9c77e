/*
 * Registers two exporters with the host: a TIFF exporter offering OME TIFF and TIFF RGB, and a CZI
 * exporter that keeps its settings under its own preferences node.
 */
using calnera.browser.GenericExporter;


using calnera.ImageExport;

namespace calnera.browser.GenericExporter
{
    public class Plugin : calnera.browser.runtime.IPlugin, IExporterProvider
    {
        /// <summary>
        /// Implementation of interface <see cref="calnera.browser.runtime.IPlugin"/>
        /// </summary>
        public object getExtensionObject(string extensionPointId)
        {
            // The same instance serves every extension point id.
            return this;
        }

        public void registerExporter(ExporterRegistry registry)
        {
            GenericExporter exporter = new GenericExporter();
            
            exporter.Label = "TIFF Exporter";
            exporter.Category = null;
            exporter.Description = "Exports the current image set to TIFF and OME TIFF.";
            // The help id is passed on to the dialog's help command.
            exporter.ContextHelpId = 3202;

            exporter.FileFormats = new FileFormat[] { FileFormat.OME_TIFF, FileFormat.TIFF_RGB };

            registry.registerExporter(exporter);

            // The variable is reused, so the CziExporter instance is configured through the base
            // type's properties.
            exporter = new CziExporter();

            exporter.Label = "CZI Exporter";
            exporter.Category = null;
            exporter.Description = "Exports the current image set as CZI.";
            exporter.ContextHelpId = 3203;

            exporter.FileFormats = new FileFormat[] { FileFormat.CZI };

            registry.registerExporter(exporter);
        }
    }
}
