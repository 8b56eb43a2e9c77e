/*
 * Flags pipelines that need the 4.4 reader. Five operation identifiers always qualify.
 * IntensityThreshold, ObjectMath and Morphology qualify depending on values read from their JSON
 * settings. Any operation also qualifies if it references a feature built by the persistent
 * factory listed here. The exact-id and pattern tables are passed empty, so only the factory
 * lookup and dependency recursion can match.
 */
using System.Collections.Generic;
using System.Xml;
using calnera.analysis.core;
using calnera.objectstore.features;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.xml.readversions
{
    internal class ReadVersionExtractor_4_4 : ReadVersionExtractorBase
    {
        private static Dictionary<string, ISet<string>> NewFactoryBasedObjectFeatures = new Dictionary<string, ISet<string>>
        {
            { "calnera.objectstore.features.persistent.2", null },
        };

        public ReadVersionExtractor_4_4()
            : base(SerializationContext.Version4_4)
        { }

        protected override bool RequiresReadVersion(OperationAdapter adapter, XmlElement pipelineElement)
        {
            switch (adapter.OperationDescriptor.Identifier)
            {
                case "calnera.analysis.measureFrame.CreateMeasureFrame":
                case "calnera.analysis.segmentation.DeprecatedCellposeSegmentationOperation":
                case "calnera.analysis.segmentation.DeprecatedIntensityThreshold":
                case "calnera.analysis.store.PersistentFeatures":
                case "calnera.analysis.volume.TraceToSegmentOperation":
                    return true;
                case "calnera.analysis.segmentation.IntensityThreshold":
                    var settings = GetOperationSettings(pipelineElement, adapter.Identifier);
                    // SelectToken follows the dotted path into the nested object. A missing
                    // parent, a missing flag or a null value all read as false.
                    var hasPreMorphology = settings.SelectToken("PreMorphology.Active")?.Value<bool?>() ?? false;
                    var hasPostMorphology = settings.SelectToken("PostMorphology.Active")?.Value<bool?>() ?? false;
                    var checkConnectivityLast = settings["CheckConnectivityLast"]?.Value<bool?>();
                    var allowHoles = settings["AllowHoles"]?.Value<bool?>();
                    var inclusionFilling = settings["InclusionFilling"]?.Value<string>();
                    var method = settings["Method"]?.Value<string>();

                    if (hasPreMorphology || hasPostMorphology)
                        return true;

                    // A missing AllowHoles compares unequal to false, so the hole clause cannot
                    // fire. With AllowHoles false, a missing InclusionFilling reads as null, which
                    // differs from "All" and returns true, as does "Largest". The InvertedRange
                    // method returns true on its own.
                    if ((allowHoles == false && (checkConnectivityLast == true || inclusionFilling != "All")) || method == "InvertedRange")
                        return true;
                    break;
                case "calnera.analysis.volume.ObjectMath":
                    var settingsOM = GetOperationSettings(pipelineElement, adapter.Identifier);
                    if (settingsOM["MergeOnlyOverlappingObjects"]?.Value<bool?>() ?? false)
                        return true;
                    break;
                case "calnera.analysis.volume.Morphology":
                    var settingsM = GetOperationSettings(pipelineElement, adapter.Identifier);
                    if (settingsM["MergeOverlappingObjects"]?.Value<bool?>() ?? false)
                        return true;
                    if (settingsM["Method"]?.Value<string>() == "Skeleton")
                        return true;
                    // An absent InclusionSizeFilter reads as null, which is not "All", so a
                    // Morphology without that key returns true.
                    if (settingsM["InclusionSizeFilter"]?.Value<string>() != "All")
                        return true;
                    if (settingsM["Shape"]?.Value<string>() == "Octagon")
                        return true;
                    break;
            }

            // check using of new features
            if (ContainsFeature(adapter.Operation, new Dictionary<string, ISet<string>>(), new Dictionary<System.Text.RegularExpressions.Regex, ISet<string>>(), NewFactoryBasedObjectFeatures))
                return true;

            return false;
        }
    }
}
