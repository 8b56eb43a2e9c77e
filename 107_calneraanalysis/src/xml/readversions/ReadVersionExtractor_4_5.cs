/*
 * Flags pipelines that need the 4.5 reader. AggregateFeatures always qualifies. Any other
 * operation qualifies if it references a feature listed by exact id here, or a feature made by the
 * math factory. No id patterns apply, because an empty pattern table is passed.
 */
using calnera.analysis.core;
using calnera.analysis.segmentation;
using calnera.objectstore.features;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace calnera.analysis.xml.readversions
{
    internal class ReadVersionExtractor_4_5 : ReadVersionExtractorBase
    {
        /// <summary>
        /// Every feature here counts in full except polyline-angles, where only the SegmentAngles
        /// member is new.
        /// </summary>
        private static readonly Dictionary<string, ISet<string>> NewObjectFeatures = new Dictionary<string, ISet<string>>
        {
            { "calnera.analysis.features.inner-disk-without-holes", null },
            { "calnera.analysis.features.inner-disk-pixel-without-holes", null },
            { "calnera.analysis.features.inner-sphere-without-holes", null },
            { "calnera.analysis.features.inner-sphere-pixel-without-holes", null },
            { "calnera.analysis.features.feret.max", null },
            { "calnera.analysis.features.polyline-angles", new HashSet<string>{ "SegmentAngles" } },
        };

        /// <summary>
        /// Matched against the FactoryID of custom descriptors, so every feature the math factory
        /// produces counts.
        /// </summary>
        private static readonly Dictionary<string, ISet<string>> NewFactoryBasedObjectFeatures = new Dictionary<string, ISet<string>>
        {
            { "calnera.objectstore.features.math", null },
        };

        public ReadVersionExtractor_4_5()
            : base(SerializationContext.Version4_5)
        { }

        protected override bool RequiresReadVersion(OperationAdapter adapter, XmlElement pipelineElement)
        {
            // check operations with different serialisation
            if (adapter.OperationDescriptor.Identifier == "calnera.analysis.store.AggregateFeatures")
                return true;

            // check using of new features
            if (ContainsFeature(adapter.Operation, NewObjectFeatures, new Dictionary<System.Text.RegularExpressions.Regex, ISet<string>>(), NewFactoryBasedObjectFeatures))
                return true;

            return false;
        }
    }
}
