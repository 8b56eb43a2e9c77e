/*
 * Keeps one process-wide catalog of processing object descriptors, keyed by id. The instance is
 * built on the first call to Registry(). Its constructor fills the dictionary from the local
 * provider first and the ITK provider second. Lookups then read that dictionary by id or by
 * category.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.processing;

public class ProcessingRegistry
{
    private static ProcessingRegistry? instance;
    private readonly Dictionary<string, ProcessingObjectDescriptor> m_registry;

    /// <summary>
    /// Builds the shared instance on the first call and returns that same instance on every later
    /// call.
    /// </summary>
    public static ProcessingRegistry Registry()
    {
        if (instance == null)
        {
            instance = new ProcessingRegistry();
        }

        return instance;
    }

    public ILogger Logger { get; private set; } = NullLogger.Instance;

    private ProcessingRegistry()
    {
        m_registry = new Dictionary<string, ProcessingObjectDescriptor>();
        // The local provider registers first. If both providers use the same id, the local
        // descriptor is kept, because TryAdd never replaces an existing entry.
        new ProcessingProvider().RegisterProcessingObjects(this);
        new itk.ItkProcessingObjectProvider().RegisterProcessingObjects(this);
    }


    /// <summary>
    /// Returns false and leaves the existing descriptor in place when the id is already registered.
    /// </summary>
    public bool RegisterProcessingObjectDescriptor(ProcessingObjectDescriptor descriptor) =>
        m_registry.TryAdd(descriptor.Id, descriptor);


    public ProcessingObjectDescriptor? GetProcessingObjectDescriptor(string id)
    {
        if (m_registry.TryGetValue(id, out var value))
        {
            return value;
        }

        return null;
    }

    public IEnumerable<ProcessingObjectDescriptor> GetAllProcessingObjectDescriptor() => m_registry.Values;

    /// <summary>
    /// Each category appears once, however many descriptors share it.
    /// </summary>
    public IEnumerable<string> GetProcessingObjectCategories() => m_registry.Values.Select(x => x.Category).Distinct();

    public IEnumerable<ProcessingObjectDescriptor> GetProcessingObjectDescriptorsForCategory(string category) =>
        m_registry.Values.Where(x => x.Category == category);

    public void UseLogger(ILogger logger)
    {
        Logger = logger ?? NullLogger.Instance;
    }
}
