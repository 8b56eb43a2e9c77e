/*
 * Flags pipelines that need the 4.6 reader. A selection operation with a compound pixel type
 * decides this before any item is examined. Otherwise the base walk tests each item. Threshold,
 * DL, ONNX, Cellpose and Distances operations qualify depending on their settings, both Scikit
 * operations qualify always, and any operation referencing a componentintensities-factory feature
 * qualifies.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using calnera.analysis.core;
using Newtonsoft.Json.Linq;
using calnera.analysis.segmentation;
using calnera.objectstore.features;
using calnera.ImageAbstraction;

namespace calnera.analysis.xml.readversions
{
    internal class ReadVersionExtractor_4_6 : ReadVersionExtractorBase
    {
        private static readonly Dictionary<string, ISet<string>> NewFactoryBasedObjectFeatures = new Dictionary<string, ISet<string>>
        {
            { "calnera.analysis.features.componentintensities", null }
        };

        public ReadVersionExtractor_4_6()
            : base(SerializationContext.Version4_6)
        { }

        /// <summary>
        /// A compound selection pixel type returns 4.6 without looking at the items. A null
        /// selection operation falls back to the per-item walk.
        /// </summary>
        public override Version GetVersion(Pipeline pipeline, XmlElement pipelineElement)
        {
            var selectionOperation = Compatibility.GetSelectionOperation(pipeline);
            if (selectionOperation != null && selectionOperation.PixelType.Info().IsCompound)
            {
                return SerializationContext.Version4_6;
            }
            return base.GetVersion(pipeline, pipelineElement);
        }

        protected override bool RequiresReadVersion(OperationAdapter adapter, XmlElement pipelineElement)
        {
            switch (adapter.OperationDescriptor.Identifier)
            {
                case "calnera.analysis.voxel.Threshold":
                case "calnera.analysis.segmentation.DeprecatedIntensityThreshold":
                case "calnera.analysis.segmentation.IntensityThreshold":
                    var settings = GetOperationSettings(pipelineElement, adapter.Identifier);
                    // Casting a missing key to string gives null, so "Auto" only matches when
                    // Method is present.
                    var method = (string)settings["Method"];
                    var type = (string)settings["ThresholdType"];
                    if (method == "Auto" && (type == "MaximumPeak" || type == "Triangle" || type == "IsoData" || type == "ThreeSigma"))
                        return true;
                    // Any array counts, even [false,false], as does a boolean true. A false or
                    // missing value does not count.
                    if (settings["InvertedThresholds"]?.Type == JTokenType.Array || (bool?)settings["InvertedThresholds"] == true)
                        return true;
                    // A threshold written as a JSON object qualifies, while a plain number does
                    // not.
                    if (settings["Threshold"]?.Type == JTokenType.Object)
                        return true;
                    if (settings["LowerThreshold"]?.Type == JTokenType.Object)
                        return true;
                    if (settings["UpperThreshold"]?.Type == JTokenType.Object)
                        return true;
                    break;
                case "calnera.analysis.segmentation.Scikit":
                case "calnera.analysis.filter.Scikit":
                    return true;
                case "calnera.analysis.segmentation.DLSegmentationOperation":
                    var settingsDL = GetOperationSettings(pipelineElement, adapter.Identifier);
                    var labelingMethod = (string)settingsDL["LabelingMethod"];
                    // The presence of MinOverlapZ is enough, whatever its value.
                    var hasMinOverlap = settingsDL.ContainsKey("MinOverlapZ");

                    if ((labelingMethod != null && labelingMethod != "Auto") || hasMinOverlap)
                        return true;
                    break;
                case "calnera.analysis.voxel.DLReconstructionOnnxVoxelOperation":
                    var settingsOnnx = GetOperationSettings(pipelineElement, adapter.Identifier);
                    if (settingsOnnx.ContainsKey("MinOverlapZ"))
                        return true;                    
                    break;
                case "calnera.analysis.segmentation.CellposeSegmentationOperation":
                    var settingsCellpose = GetOperationSettings(pipelineElement, adapter.Identifier);
                    // Only a present ExpectedDiameter is read. For example, 25 returns true, and
                    // 30 breaks out to the feature check.
                    if (settingsCellpose.ContainsKey("ExpectedDiameter") && (int)settingsCellpose["ExpectedDiameter"] != 30)
                        return true;
                    break;
                case "calnera.analysis.volume.Distances":
                    var settingsDistances = GetOperationSettings(pipelineElement, adapter.Identifier);
                    var filterSelector = (string)settingsDistances["FilterMode"];
                    var filterSources = settingsDistances["FilterSources"]?.Value<bool?>() ?? false;
                    // A FilterMode other than empty or "None" qualifies only while FilterSources
                    // is false or missing. Setting FilterSources to true keeps that operation from
                    // requiring 4.6.
                    if (!String.IsNullOrEmpty(filterSelector) && filterSelector != "None" && !filterSources)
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
