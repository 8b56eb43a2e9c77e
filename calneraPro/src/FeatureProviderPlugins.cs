using calnera.browser.runtime;
using calnera.objectstore.featureprovider;

namespace calneraPro
{
    /// <summary>The object features of the object store (measurements, tracks) for the feature registry.</summary>
    [PluginFeature("calnera.objectstore.featureprovider", "Object features", PluginVendorData.AppId_DeveloperCopy, "objectstore.features")]
    public class ObjectStoreFeatureProviderPlugin : ObjectStoreFeatureProvider
    {
    }

    /// <summary>The CZI metadata features of objects for the feature registry.</summary>
    [PluginFeature("calnera.objectstore.featureprovider.czi", "CZI object features", PluginVendorData.AppId_DeveloperCopy, "objectstore.features")]
    public class ObjectStoreCZIFeatureProviderPlugin : ObjectStoreCZIFeatureProvider
    {
    }
}
