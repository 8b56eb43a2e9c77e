/*
 * Destination position in an output image, tied to the OutputImageLocator that receives the
 * pixels.
 */
namespace calnera.browser.importexport
{
    public class OutputPixelLocation : PixelLocation
    {
        public OutputPixelLocation(ImportExportDefinition definition) :
            base(definition)
        {}

        public OutputImageLocator ImageLocator { get; set; }
    }
}
