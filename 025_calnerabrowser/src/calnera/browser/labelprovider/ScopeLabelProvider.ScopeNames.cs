using System.Linq;

namespace calnera.browser.labelprovider
{
    public static partial class ScopeLabelProvider
    {
        /// <summary>The labels of the document's image sets, in the document's order.</summary>
        public static string[] GetAllScopeNames(Document document, bool includeMissing)
        {
            return GetAllScopeDescriptors(document, includeMissing).Select(d => d.ScopeName).ToArray();
        }
    }
}
