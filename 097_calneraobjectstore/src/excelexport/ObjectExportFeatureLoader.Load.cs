using System.Linq;
using calnera.objectstore.features;

namespace calnera.objectstore.excelexport
{
    internal partial class ObjectExportFeatureLoader
    {
        /// <summary>
        /// A loader for the given objects and export columns (resolved by the caller): each
        /// descriptor is loaded once per object, each column reads its value index of it and keeps
        /// the statistics of its numeric values.
        /// </summary>
        public ObjectExportFeatureLoader(IFeatureContext featureContext, long[] objectIds, ExportFeature[] features)
            : base(featureContext)
        {
            m_objectIds = objectIds;
            m_features = features;
            m_featureDescriptors = features.Where(f => f.Descriptor != null).Select(f => f.Descriptor).Distinct().ToArray();
            m_columnLookup = features.Select(f => f.Descriptor != null ? System.Array.IndexOf(m_featureDescriptors, f.Descriptor) : -1).ToArray();
            m_statistics = features.Select(f => f.Descriptor != null ? new FeatureStatistics(f.Descriptor, f.Value) : null).ToArray();
            FeatureContext.SetRequiredParts(m_featureDescriptors);
        }
    }
}
