/*
 * Describes one scope of an output, which OutputImageLocator.GetScope finds by IEDIndex or by
 * Identifier; NonAutoColorChannels starts as an empty list.
 */
using System.Collections.Generic;

namespace calnera.browser.importexport
{
    public class IEDScope : CommonScopeAttributes
    {
        public string Identifier;
        public string Name;
        public int IEDIndex;
        public int SISIndex;
        internal List<int> NonAutoColorChannels = new List<int>();

        public IEDScope(ImportExportDefinition definition) :
            base(definition)
        {
        }
    }
}
