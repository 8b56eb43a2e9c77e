/*
 * Shared base of input and output locators: it names an image by Identifier and ResourcePath and
 * can select a media handler by id with extra parameters.
 */
using calnera.MediaHandler;

namespace calnera.browser.importexport
{
    public abstract class ImageLocator : DefinitionElement
    {
        protected ImageLocator(ImportExportDefinition definition) :
            base(definition)
        {
        }

        public string Identifier { get; set; }
        public string ResourcePath { get; set; }
        public string MediaHandlerId { get; set; }
        public Parameters MediaHandlerParameter { get; set; }
    }
}
