/*
 * Describes one export column as a feature id plus a value index, and fills in its descriptor and
 * display unit before export. Resolve completes a set of columns from the feature registry. The
 * converters map to and from FeatureValueReference by id and index only.
 */
using System.Linq;

using calnera.units;
using calnera.objectstore.features;
using System.Collections.Generic;

namespace calnera.objectstore.excelexport
{
    public class ExportFeature
    {

        public string Id;

        public int Value;

        public UnitItem Unit;

        public IFeatureDescriptor<IFeature> Descriptor;


        /// <summary>
        /// Compares Id and Value only, so Unit and Descriptor are ignored. Two nulls count as
        /// equal, and a single null as unequal.
        /// </summary>
        public static bool Same(ExportFeature a, ExportFeature b)
        {
            if (a == null || b == null) return (a == null && b == null);
            return
                a.Id == b.Id &&
                a.Value == b.Value;
        }


        /// <summary>
        /// Changes the given objects in place. A Unit already set is kept, and unitless measures
        /// get no unit. Features whose Id the registry cannot resolve are dropped from the returned
        /// array.
        /// </summary>
        public static ExportFeature[] Resolve(IEnumerable<ExportFeature> exportFeatures)
        {
            foreach (var exportFeature in exportFeatures)
            {
                if (exportFeature.Descriptor == null)
                {
                    exportFeature.Descriptor = FeatureRegistry.Instance.GetFeatureDescriptor(exportFeature.Id);
                }
            }

            foreach (var exportFeature in exportFeatures.Where(c => c.Unit == null && c.Descriptor != null))
            {
                var measure = exportFeature.Descriptor.GetValueMeasure<IFeature>(exportFeature.Value);
                if (measure != null && measure != KnownMeasureInfos.Unitless)
                {
                    exportFeature.Unit = measure.DefaultUnit;
                }
            }

            return exportFeatures.Where(f => f.Descriptor != null).ToArray();
        }


        /// <summary>
        /// Converts the export feature to a <see cref="FeatureValueReference"/>.
        /// </summary>
        public static FeatureValueReference ToReference(ExportFeature exportFeature)
        {
            return new FeatureValueReference(exportFeature.Id, exportFeature.Value);
        }


        /// <summary>
        /// Converts a <see cref="FeatureValueReference"/> to an export feature.
        /// </summary>
        public static ExportFeature FromReference(FeatureValueReference featureValueReference)
        {
            // Descriptor and Unit stay null here, so pass the result through Resolve before
            // exporting it.
            return new ExportFeature() { Id = featureValueReference.FeatureId,  Value = featureValueReference.ValueIndex };
        }
    }
}
