/*
 * Turns each filter category from the browser's filter registry into one registered analysis
 * operation. RegisterAll keeps only filters that have one source, one output and support for the
 * four checked pixel types, skips categories left empty, and builds a descriptor holding the
 * remaining list. The descriptor then creates FilterOperation instances preset to the first filter
 * in that list, and supplies fresh FilterAdapter lists for choosing among the others.
 */
using calnera.analysis.core;
using calnera.analysis;
using calnera.ImageAbstraction;
using static calnera.Browser;
using calnera.browser.filter;

using System;
using System.Collections.Generic;

namespace analysisoperations.filter2d
{
    /// <summary>
    /// One descriptor per filter category. Its identifier is "calnera.analysis.filter." plus the
    /// category name, and IsDeprecated and IsUnsupported compare against that identifier.
    /// </summary>
    public class FilterOperationDescriptor : OperationDescriptor
    {
        #region fields
        private string m_filterCategory = null;
        private List<IFilterDescriptor> m_filterList = null;
        #endregion fields

        #region methodss

        /// <summary>
        /// m_filterList has at least one entry here, because the constructor is private and
        /// RegisterAll never builds a descriptor for an empty list.
        /// </summary>
        public override Operation CreateInstance()
        {
            FilterOperation operation = new FilterOperation(this);
            operation.FilterAdapter = new FilterAdapter(m_filterList[0]);
            return operation;
        }

        /// <summary>
        /// Returns a new adapter for the first filter with that id, or null when none matches.
        /// </summary>
        public FilterAdapter CreateFilterAdapter(string filterId)
        {
            foreach (IFilterDescriptor adapter in m_filterList)
            {
                if (adapter.getId() == filterId)
                {
                    return new FilterAdapter(adapter);
                }
            }
            return null;
        }

        /// <summary>
        /// Each call builds new adapters, so property values are not shared between lists.
        /// </summary>
        public List<FilterAdapter> CreateAdapterList()
        {
            List<FilterAdapter> list = new List<FilterAdapter>(m_filterList.Count);
            foreach (IFilterDescriptor filter in m_filterList)
            {
                list.Add(new FilterAdapter(filter));
            }
            return list;
        }

        public string FilterCategory
        {
            get { return m_filterCategory; }
        }

        public static void RegisterAll(AnalysisExtensionRegistry registry)
        {
            IFilterRegistry filterRegistry = ExtensionRegistry.Filter;
            foreach (String filterCategory in filterRegistry.getFilterCategories())
            {
                // get filter
                List<IFilterDescriptor> validFilter = GetValidFilter(filterRegistry.getFilterForCategory(filterCategory));
                if (validFilter.Count <= 0)
                    continue;

                // instanciate operation descriptor
                FilterOperationDescriptor descriptor = new FilterOperationDescriptor(filterCategory, validFilter);
                registry.RegisterOperation(descriptor);
            }
        }
        #endregion methodss

        #region constructors / destructors
        /// <summary>
        /// The name is the category plus " Filter", for example "Denoising Filter". Known
        /// categories get a fixed help id. Enhancement also gives up hierarchical processing, which
        /// every other category gets. The Other category is renamed and given its own help id only
        /// when its single filter is the MATLAB one.
        /// </summary>
        private FilterOperationDescriptor(string filterCategory, List<IFilterDescriptor> filterList)
            : base("calnera.analysis.filter." + filterCategory)
        {
            m_filterCategory = filterCategory;
            m_filterList = filterList;
            m_name = filterCategory + " Filter";
            m_shortName = m_name;
            m_category = OperationCategory.VoxelOperations;
            m_scriptingSupport = new FilterOperationScriptingSupport(typeof(FilterOperation));

            bool enableHierarchical = true;

            // assign categories
            if (filterCategory == "Enhancement")
            {
                m_helpId = 3400;
                enableHierarchical = false;
            }
                
            else if (filterCategory == "Background Correction")
                m_helpId = 3401;
            else if (filterCategory == "Edge Detection")
                m_helpId = 3402;
            else if (filterCategory == "Intensity")
                m_helpId = 3403;
            else if (filterCategory == "Morphology")
                m_helpId = 3404;
            else if (filterCategory == "Denoising")
                m_helpId = 3405;
            else if (filterCategory == "Other" && filterList.Count == 1 && filterList[0].getId() == "matlabFilterId")
            {
                m_name = "MATLAB Filter (2D)";
                m_shortName = "MATLAB Filter (2D)";
                m_helpId = 1009;
            }
            
            if(enableHierarchical) m_usage |= OperationUsage.HierarchicalImageProcessing;
        }

        #endregion constructors / destructors

        #region helper

        /// <summary>
        /// Keeps a filter only if it has exactly one source and one output and none of Int8, Int16,
        /// Int32 or Float32 is Unsupported. A null collection, null entries or a missing support
        /// object are skipped rather than causing a failure.
        /// </summary>
        private static List<IFilterDescriptor> GetValidFilter(ICollection<IFilterDescriptor> collection)
        {
            var list = new List<IFilterDescriptor>();
            if (collection == null)
                return list;
            foreach (IFilterDescriptor filterDescriptor in collection)
            {
                if (filterDescriptor == null)
                    continue;
                if (filterDescriptor.getNumSources() != 1 || filterDescriptor.getNumOutputs() != 1)
                    continue;
                var support = filterDescriptor.getPixelTypeSupport();
                if (support == null)
                    continue;
                if (support.Int8 == PixelTypeSupportLevel.Unsupported || support.Int16 == PixelTypeSupportLevel.Unsupported || support.Int32 == PixelTypeSupportLevel.Unsupported || support.Float32 == PixelTypeSupportLevel.Unsupported)
                    continue;
                list.Add(filterDescriptor);
            }
            return list;
        }

        #endregion helper
    }
}
