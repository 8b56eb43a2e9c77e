/*
 * Region of an input image to read, with a size and an optional transform. TransformRequired is
 * true for any non-null Transform, identity values included.
 */
namespace calnera.browser.importexport
{
    public class InputPixelRegion : PixelLocation
    {
        public InputPixelRegion(ImportExportDefinition definition) :
            base(definition)
        { }

        public InputImageLocator ImageLocator { get; set; }
        public double[] Transform { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public bool TransformRequired { get { return Transform != null; } }
    }
}
