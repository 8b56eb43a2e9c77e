/*
 * Flags pipelines that need the 4.3 reader. An operation qualifies in any of these cases: any
 * output tag colors by component; it is the spine tracer; an ONNX reconstruction or DL
 * segmentation operation sets Normalization to anything other than "FullRange"; a Cellpose
 * operation sets a quantile other than 0.01 or 0.99; or it references a feature member listed in
 * the three tables. The checks run in that order, and the first match returns true. An operation
 * that matches none of them falls through to the feature tables.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using calnera.analysis.core;
using calnera.objectstore.features;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.xml.readversions
{
    internal class ReadVersionExtractor_4_3 : ReadVersionExtractorBase
    {
        /// <summary>
        /// Keys are exact feature ids, compared case-sensitively by the default string comparer. A
        /// null set marks every member of that feature as new, while a set limits the match to the
        /// listed member names.
        /// </summary>
        private static Dictionary<string, ISet<string>> NewObjectFeatures = new Dictionary<string, ISet<string>>
        {
            { "calnera.analysis.feature.tracked.speed-advanced", new HashSet<string>{ "SDX", "SDY", "SDZ", "SDSpeed", "SDAcceleration" } },
            { "calnera.analysis.features.bounding-box-pixel-local", null },
            { "calnera.analysis.features.bounding-box-world-local", null },
            { "calnera.analysis.features.bounding-rect", new HashSet<string>{ "CenterX", "CenterY", "CenterZ", "AreaXY", "Volume" } },
            { "calnera.analysis.features.crofton-without-holes", null },
            { "calnera.analysis.features.crofton", null },
            { "calnera.analysis.features.cross-section-area", null },
            { "calnera.analysis.features.czi.center-stage.bounding-box-pixel", null },
            { "calnera.analysis.features.czi.center-stage.geometric-bounding-box-pixel", null },
            { "calnera.analysis.features.czi.metadata.image", null },
            { "calnera.analysis.features.equivalent-ellipse-pixel", null },
            { "calnera.analysis.features.equivalent-ellipse", null },
            { "calnera.analysis.features.feret-projected-pixel", null },
            { "calnera.analysis.features.feret-projected", null },
            { "calnera.analysis.features.first-parent-id", null },
            { "calnera.analysis.features.geometric-centroid-local", null },
            { "calnera.analysis.features.holes-projected", null },
            { "calnera.analysis.features.holes", new HashSet<string>{ "Percentage" } },
            { "calnera.analysis.features.oriented-bounding-box-3d", new HashSet<string>{ "Volume" } },
            { "calnera.analysis.features.projected-properties-pixel-without-holes", null },
            { "calnera.analysis.features.projected-properties-pixel", null },
            { "calnera.analysis.features.projected-properties-without-holes", new HashSet<string>{ "VoxelCount" } },
            { "calnera.analysis.features.projected-properties", new HashSet<string>{ "VoxelCount" } },
            { "calnera.analysis.features.scanline-stats-local", null },
            { "calnera.analysis.features.scanline-stats", null },
            { "calnera.analysis.features.scope", new HashSet<string>{ "PixelSizeX", "PixelSizeY", "PixelSizeZ" } },
            { "calnera.analysis.features.track.cell-cylce", new HashSet<string>{ "SDTime", "DisplacementSDX", "DisplacementSDY", "DisplacementSDZ", "DisplacementSDTotal" } },
            { "calnera.analysis.features.track.displacement", new HashSet<string>{ "SDX", "SDY", "SDZ", "SDTotal" } },
            { "calnera.analysis.features.track.speed", new HashSet<string>{ "SD" } },
            { "calnera.analysis.features.tracked.displacement-advanced", new HashSet<string>{ "SDX", "SDY", "SDZ", "SDTotal", "SDTime" } },
            { "calnera.analysis.features.tracked.displacement-backwards-advanced", new HashSet<string>{ "SDX", "SDY", "SDZ", "SDTotal", "SDTimeSinceTrackStart" } },
            { "calnera.analysis.features.tracked.displacement-forwards-advanced", new HashSet<string>{ "SDX", "SDY", "SDZ", "SDTotal", "SDTimeToTrackEnd" } },
            { "calnera.analysis.features.trail-bounding-rect", new HashSet<string>{ "CenterX", "CenterY", "CenterZ", "AreaXY", "Volume" } },
        };

        /// <summary>
        /// Patterns are tested against feature ids with an unanchored IsMatch. Each trailing group
        /// is optional, so the prefix alone is enough to match. A bracketed id such as the
        /// spine-count prefix followed by "[...]" matches just as the plain id does. Only
        /// spine-count and structure restrict the match to named members.
        /// </summary>
        private static Dictionary<System.Text.RegularExpressions.Regex, ISet<string>> NewParametrizedObjectFeatures
            = new Dictionary<System.Text.RegularExpressions.Regex, ISet<string>>
            {
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.compactness(.*)?"), null },
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.convex-(.*)?"), null },
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.fiber-length-projected(.*)?"), null },
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.geometric-bounding-box-(.*)?"), null },
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.inner-(.*)?"), null },
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.least-squared-fit-(.*)?"), null },
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.neuron\\.spine-count(\\[.*\\])?"), new HashSet<string>{ "SpinesSD" } },
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.neuron\\.spine-geometric-head-statistics(\\[.*\\])?"), null },
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.neuron\\.spine-head-statistics(\\[.*\\])?"), null },
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.neuron\\.spine-length(\\[.*\\])?"), null },
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.neuron\\.spine-neck-statistics(\\[.*\\])?"), null },
                { new System.Text.RegularExpressions.Regex("calnera\\.analysis\\.features\\.neuron\\.structure(\\[.*\\])?"), new HashSet<string>{ "LengthSD", "PathLengthSD", "TortuositySD", "BranchPointsSD", "LeavesSD", "BranchLengthSD", "BranchLevelSD", "BranchDepthSD", "SectionCountSD", "SectionLengthSD", "SectionDiameterSD", "TerminalSectionLengthSD" } },
            };

        /// <summary>
        /// These keys are compared against the FactoryID of custom feature descriptors, not against
        /// the feature's own id.
        /// </summary>
        private static Dictionary<string, ISet<string>> NewFactoryBasedObjectFeatures = new Dictionary<string, ISet<string>>
            {
                { "calnera.analysis.features.intensities", new HashSet<string>{ "Range", "SumSquares" } },
                { "calnera.analysis.features.symmetry2d", null },
                { "calnera.analysis.features.is-frame-touched", null },
            };

        public ReadVersionExtractor_4_3()
            : base(SerializationContext.Version4_3)
        { }

        protected override bool RequiresReadVersion(OperationAdapter adapter, XmlElement pipelineElement)
        {
            // check output tags which use color mode by component
            if (adapter.Operation.OutputPorts != null)
            {
                // A null OutputPorts skips this check, and ports whose ObjectTags is null are
                // passed over. A single by-component tag on any port is enough.
                if (adapter.Operation.OutputPorts
                    .Where(port => port.ObjectTags != null)
                    .SelectMany(port => port.ObjectTags)
                    .Any(tag => tag.ColorMode == ColorMode.BYCOMPONENT))
                {
                    return true;
                }
            }

            // check operations with different serialisation
            switch (adapter.OperationDescriptor.Identifier)
            {
                case "calnera.analysis.volume.SpineTracer":
                    return true;
                case "calnera.analysis.voxel.DLReconstructionOnnxVoxelOperation":
                case "calnera.analysis.segmentation.DLSegmentationOperation":
                    // Settings are looked up by the adapter's Identifier, while the switch uses
                    // the descriptor identifier. An absent Normalization sets no requirement, and
                    // any other value, for example "Percentile", returns true.
                    var settingsOnnx = GetOperationSettings(pipelineElement, adapter.Identifier);
                    if (settingsOnnx["Normalization"] != null && settingsOnnx["Normalization"].ToString() != "FullRange")
                        return true;
                    break;
                case "calnera.analysis.segmentation.CellposeSegmentationOperation":
                    var settings = GetOperationSettings(pipelineElement, adapter.Identifier);
                    // A missing quantile casts to null and counts as unchanged. LowerQuantile 0.02
                    // returns true. LowerQuantile 0.01 with no UpperQuantile breaks out to the
                    // feature check.
                    if (((double?)settings["LowerQuantile"] != null && (double?)settings["LowerQuantile"] != 0.01)
                     || ((double?)settings["UpperQuantile"] != null && (double?)settings["UpperQuantile"] != 0.99))
                        return true;
                    break;
            }

            // check using of new features
            if (ContainsFeature(adapter.Operation, NewObjectFeatures, NewParametrizedObjectFeatures, NewFactoryBasedObjectFeatures))
                return true;

            return false;
        }
    }
}
