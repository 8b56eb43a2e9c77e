using System.Collections.Generic;
using System.Linq;
using calnera.browser.runtime;
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
    /// <summary>
    /// Serves the filter descriptors the plug-ins contribute under the extension point
    /// <see cref="ExtensionPointId"/>: an extension object that is a descriptor or a collection of
    /// descriptors.
    /// </summary>
    public class FilterRegistry : IFilterRegistry
    {
        public const string ExtensionPointId = "calnera.browser.filter";

        private readonly IExtensionRegistry m_registry;

        private List<IFilterDescriptor> m_filters;

        public FilterRegistry(IExtensionRegistry registry)
        {
            m_registry = registry;
        }

        private List<IFilterDescriptor> Filters
        {
            get
            {
                if (m_filters == null)
                {
                    var filters = new List<IFilterDescriptor>();
                    foreach (object extension in m_registry.getExtensionPoint(ExtensionPointId).getExtensions())
                    {
                        if (extension is IFilterDescriptor descriptor)
                            filters.Add(descriptor);
                        else if (extension is IEnumerable<IFilterDescriptor> descriptors)
                            filters.AddRange(descriptors.Where(d => d != null));
                    }
                    m_filters = filters;
                }
                return m_filters;
            }
        }

        public ICollection<IFilterDescriptor> getAllFilter(PixelType pixelType)
        {
            return Filters.Where(f => f.getPixelTypeSupport() != null && f.getPixelTypeSupport()[pixelType] != PixelTypeSupportLevel.Unsupported).ToList();
        }

        public IFilterDescriptor getFilter(string id)
        {
            return Filters.FirstOrDefault(f => f.getId() == id);
        }

        public ICollection<string> getFilterCategories()
        {
            return Filters.Select(f => f.getCategory()).Where(c => c != null).Distinct().ToList();
        }

        public ICollection<IFilterDescriptor> getFilterForCategory(string category)
        {
            return Filters.Where(f => f.getCategory() == category).ToList();
        }
    }
}
