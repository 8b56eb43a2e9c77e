/*
 * Keeps one shared registry of transformation descriptors, grouped by category and keyed by id.
 * Registry creates the instance on its first call. Entries come from doInitialize, which finds
 * each extension registered under "datatransformation" and lets each provider add its descriptors
 * through registerDataTransformation. Lookups call checkInit before reading the registry.
 */
using calnera.browser.runtime;
using calnera.browser.util;
using calnera.ImageAbstraction;

namespace calnera.data.transformation;

internal class DataTransformationRegistryImpl : LazyRefInitialized, DataTransformationRegistry
{
    private static DataTransformationRegistry? s_instance = null;
    
    private RefCategoryRegistry<string, string, DataTransformationDescriptor>? m_registry;

    /// <summary>
    /// Every call after the first returns the same instance.
    /// </summary>
    public static DataTransformationRegistry Registry()
    {
        if (s_instance == null)
        {
            s_instance = new DataTransformationRegistryImpl();
        }
        return s_instance;
    }
    
    public DataTransformationRegistryImpl()
    {
        m_registry = new RefCategoryRegistry<string, string, DataTransformationDescriptor>();
    }

    protected override void doInitialize(IProgressMonitor monitor)
    {
        ExtensionHelper.InitExtensions<IDataTransformationProvider>("datatransformation", provider =>
        {
            provider.registerDataTransformation(this);
        });        
    }
    
    bool DataTransformationRegistry.registerDataTransformation(DataTransformationDescriptor transformation)
    {
        // Category and id are both taken from the descriptor, and the result is whatever the
        // underlying registry reports for the registration.
        return m_registry.registerElement(transformation.Category, transformation.Id, transformation);
    }
    
    ~DataTransformationRegistryImpl()
    {
        // The finalizer empties the underlying registry.
        dispose();
    }
    
    protected bool unregisterDataTransformation(string id)
    {
        checkInit();
        // Removes an entry by id alone, without naming its category.
        return m_registry.unregisterElement(id);
    }    
    
    protected void dispose()
    {
        m_registry.clear();
    }

    DataTransformationDescriptor? DataTransformationRegistry.getTransformation(string id)
    {
        checkInit();
        return m_registry.getElement(id);
    }

    ICollection<DataTransformationDescriptor> DataTransformationRegistry.getAllTransformations()
    {
        checkInit();
        return m_registry.getAllElements();
    }

    ICollection<string> DataTransformationRegistry.getTransformationCategories()
    {
        checkInit();
        return m_registry.getAllCategories();
    }

    ICollection<DataTransformationDescriptor> DataTransformationRegistry.getTransformationsForCategory(string category)
    {
        checkInit();
        return m_registry.getAllElements(category);
    }
}
