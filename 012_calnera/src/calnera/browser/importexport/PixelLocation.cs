/*
 * Base for pixel positions given by X, Y, Z, T, scope and channels, plus custom parameters.
 */
namespace calnera.browser.importexport
{
    public abstract class PixelLocation : DefinitionElement
    {
        protected PixelLocation(ImportExportDefinition definition) :
            base(definition)
        {
            Custom = new Parameters();
            // The default channel list holds a single channel, 0.
            Channels = new int[1];
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int T { get; set; }
        public int[] Channels { get; set; }
        public int Scope { get; set; }
        public Parameters Custom { get; set; }
    }
}
