/*
 * Creates feature instances for objects, either many descriptors for one object or one descriptor
 * for many objects. The result array is parallel to the input array. A slot stays null when its
 * descriptor is null or its creation throws; the exception is logged and the rest still load.
 */
using Microsoft.Extensions.Logging;

using ObjectStore.Abstractions.SupportPoco;

using System;
using System.Threading;

namespace calnera.objectstore.features
{
    public static class FeatureLoader
    {
        public static IFeature[] Load(IFeatureContext context, long objectId, IFeatureDescriptor<IFeature>[] featureDescriptors, CancellationToken token)
        {
            var result = new IFeature[featureDescriptors.Length];

            for (int i = 0; i < featureDescriptors.Length; ++i)
            {
                var featureDescriptor = featureDescriptors[i];

                if (featureDescriptor != null)
                {
                    try
                    {
                        result[i] = featureDescriptor.CreateInstance(context, objectId, token);
                    }
                    catch (Exception ex)
                    {
                        LogLoadFeatureFailed(featureDescriptor, objectId, ex);
                    }
                }
            }

            return result;
        }

        public static IFeature[] Load(IFeatureContext context, long[] objectIds, IFeatureDescriptor<IFeature> featureDescriptor, CancellationToken token)
        {
            var result = new IFeature[objectIds.Length];

            // A null descriptor returns an all-null array as long as objectIds.
            if (featureDescriptor != null)
            {
                for (int i = 0; i < objectIds.Length; ++i)
                {
                    try
                    {
                        result[i] = featureDescriptor.CreateInstance(context, objectIds[i], token);
                    }
                    catch (Exception ex)
                    {
                        LogLoadFeatureFailed(featureDescriptor, objectIds[i], ex);
                    }
                }
            }

            return result;
        }

        private static void LogLoadFeatureFailed(IFeatureDescriptor<IFeature> featureDescriptor, long objectId, Exception ex)
        {
            // Goes through FeatureRegistry.Instance, which builds the registry if it has not been
            // built yet.
            var logger = FeatureRegistry.Instance.LoggerFactory.CreateLogger(typeof(FeatureLoader));
            logger.LogError(ObjectStoreEventIds.Features_LoadFeatureFailed,
                ex,
                "Error creating feature {featureId} for object {objectId}",
                featureDescriptor.Id,
                objectId
            );
        }
    }
}
