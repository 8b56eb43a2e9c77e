/*
 * Upgrades a serialized pipeline XML document from the 3.6 layout to the 4.0 layout, editing it in
 * place. Run calls a fixed series of private passes on the same document. Each pass selects
 * operation elements under pipeline/operations by their type-id attribute. It then renames that
 * type-id, rewrites the JSON text in the operation's settings or outputs child, or does both. The
 * passes for background correction, grouping by feature, distances and region growing catch any
 * exception and blank that settings text. The tracking, feature-filter and split passes do not
 * catch, so bad JSON there escapes Run and leaves the document partly migrated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using calnera.analysis.core;
using Newtonsoft.Json.Linq;
using calnera.objectstore;

namespace calnera.analysis.xml.migrations
{
    /// <summary>
    /// A pipeline migration step: the constructor hands Version3_6 to the base, and Run reports
    /// Version4_0 through its out parameter once every pass has returned.
    /// </summary>
    class Migration_36_40 : PipelineMigration
    {
        #region Transform Methods

        #region Background Correction

        /// <summary>
        /// Renames every BackgroundCorrection operation to BackgroundCorrectionDeprecated and
        /// rebuilds its settings. JSON values come from the old settings text; the remaining values
        /// come from attributes on the settings element. The rename happens before parsing, so a
        /// node whose settings fail to convert keeps the new type-id with empty settings.
        /// </summary>
        private void MigrateBC( XmlDocument xmlDocument, SerializationContext serializationContext )
        {
            var nodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id='calnera.analysis.voxel.BackgroundCorrection']" );

            foreach( XmlElement node in nodes )
            {
                // Edit the node 
                node.SetAttribute( "type-id", "calnera.analysis.voxel.BackgroundCorrectionDeprecated" );

                // A node without a settings child is renamed but otherwise left alone.
                XmlElement settingElement = node.SelectSingleNode( "settings" ) as XmlElement;
                if( settingElement != null )
                {
                    try
                    {
                        JObject settings = new JObject();

                        // The old JSON is only read from; the new object starts empty, so any old
                        // key not copied below is dropped.
                        JObject old = JObject.Parse( settingElement.InnerText );

                        // The nullable casts turn a missing key into null, so a missing Sigma or
                        // CustomValue becomes 1.
                        settings[ "BlurDiameter" ] = (double?)old[ "Sigma" ] ?? 1;
                        settings[ "ImageSet" ] = old[ "ScopeId" ];
                        settings[ "Threshold" ] = (double?)old[ "CustomValue" ] ?? 1;

                        // Both values come from the same BackgroundSource number with different
                        // defaults. Example: BackgroundSource 2 gives Thresholder Li and averaging
                        // mode MeanOverFrames. A missing key gives Otsu and SinglePlane.
                        settings[ "Thresholder" ] = TranslateThresholder( (int?)old[ "BackgroundSource" ] ?? 0 );
                        settings[ "BackgroundCorrectionAveragingMode" ] = TranslateBackgroundSource( (int?)old[ "BackgroundSource" ] ?? 3 );

                        // GetAttribute returns an empty string for a missing attribute, which hits
                        // default and leaves CorrectionMethod and ConstantInput unset.
                        switch( settingElement.GetAttribute( "background-extractor" ) )
                        {
                            case "calnera.analysis.voxel.background.MeanUniformBackgroundExtractionMethod":
                                settings[ "CorrectionMethod" ] = "Automatic";
                                // Overwrites the Thresholder chosen above from BackgroundSource.
                                settings[ "Thresholder" ] = "Mean";
                                settings[ "ConstantInput" ] = true;
                                break;
                            case "calnera.analysis.voxel.background.ManualUniformBackgroundExtractionMethod":
                                settings[ "CorrectionMethod" ] = "Manual";
                                settings[ "ConstantInput" ] = true;
                                break;
                            case "calnera.analysis.voxel.background.HistogramBasedUniformBackgroundExtractionMethod":
                                settings[ "CorrectionMethod" ] = "Automatic";
                                settings[ "ConstantInput" ] = true;
                                break;
                            case "calnera.analysis.voxel.background.ManualVaryingBackgroundExtractionMethod":
                                settings[ "CorrectionMethod" ] = "Manual";
                                settings[ "ConstantInput" ] = false;
                                break;
                            case "calnera.analysis.voxel.background.AggregatingVaryingBackgroundExtractionMethod":
                            case "calnera.analysis.voxel.background.SmoothedAggregatingVaryingBackgroundExtractionMethod":
                                settings[ "ConstantInput" ] = false;
                                settings[ "CorrectionMethod" ] = "Automatic";
                                break;
                            default:
                                break;
                        }

                        // Missing or non-boolean attribute text falls back to the default passed
                        // to ParseBool. Empty subtraction-type or OutputMode text maps to
                        // PreserveBright and TempDocument through the translators' default
                        // branches.
                        settings[ "MaintainColorRange" ] = ParseBool( settingElement.GetAttribute( "maintain-color-range" ), true );
                        settings[ "SubtractionType" ] = TranslateSubtractionType( settingElement.GetAttribute( "subtraction-type" ) );
                        settings[ "OutputMode" ] = TranslateOutputMode( settingElement.GetAttribute( "OutputMode" ) );
                        settings[ "OutputFile" ] = settingElement.GetAttribute( "OutputFile" );
                        settings[ "CreateNewChannels" ] = ParseBool( settingElement.GetAttribute( "CreateNewChannels" ), false );
                        settings[ "ChannelNamePattern" ] = settingElement.GetAttribute( "NewChannelNamePattern" );

                        // The JSON text is replaced only after every key is built; an exception
                        // before this point goes to the catch instead.
                        settingElement.InnerText = settings.ToString();
                    }
                    catch
                    {
                        // Any exception, such as invalid JSON or a failed cast, leaves the
                        // settings text empty rather than stopping the migration.
                        settingElement.InnerText = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the BackgroundSource number to a thresholder name. A value of 0, a missing value,
        /// or anything outside 1..3 gives Otsu.
        /// </summary>
        private string TranslateThresholder( int thresholder )
        {
            switch( thresholder )
            {
                case 1:
                    return "Huang";
                case 2:
                    return "Li";
                case 3:
                    return "Yen";
                default:
                    return "Otsu";
            }
        }

        /// <summary>
        /// Maps the same number to an averaging mode. 3 gives SinglePlane; anything outside 1..3,
        /// including 0, gives MeanOverPlanesAndFrames. MigrateBC passes 3 when the key is missing.
        /// </summary>
        private string TranslateBackgroundSource( int source )
        {
            switch( source )
            {
                case 1:
                    return "MeanOverPlanes";
                case 2:
                    return "MeanOverFrames";
                case 3:
                    return "SinglePlane";
                default:
                    return "MeanOverPlanesAndFrames";
            }
        }

        /// <summary>
        /// Works on attribute text, so the cases are the strings "1" and "2". An empty or unknown
        /// string gives PreserveBright.
        /// </summary>
        private string TranslateSubtractionType( string type )
        {
            switch( type )
            {
                case "1":
                    return "PreserveDark";
                case "2":
                    return "PreserveBrightAndDark";
                default:
                    return "PreserveBright";
            }
        }

        /// <summary>
        /// Maps output-mode text to a name. "1", an empty string and any unlisted value all give
        /// TempDocument.
        /// </summary>
        private static string TranslateOutputMode( string mode )
        {
            switch( mode )
            {
                case "0":
                    return "None";
                case "2":
                    return "NewScope";
                case "3":
                    return "Replace";
                case "4":
                    return "NewDocument";
                case "5":
                    return "NewChannels";
                default:
                    return "TempDocument";
            }
        }

        /// <summary>
        /// bool.TryParse accepts true or false regardless of letter case; null, empty or any other
        /// text returns defaultValue.
        /// </summary>
        private static bool ParseBool( string value, bool defaultValue )
        {
            if( bool.TryParse( value, out var parsed ) )
            {
                return parsed;
            }

            return defaultValue;
        }

        #endregion Background Correction

        #region Group Segments By Feature

        /// <summary>
        /// Selects segment group-by-feature operations and hands them to the shared rewrite, which
        /// turns them into the generic GroupObjectsByFeature type.
        /// </summary>
        private void MigrateSegmentGroupByFeatureOperation( XmlDocument xmlDocument )
        {
            var filterNodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id=\"calnera.analysis.GroupSegmentsByFeature\"]" );
            MigrateGroupByFeatureSettings( filterNodes );
        }

        #endregion

        #region Group Tracks By Feature

        /// <summary>
        /// Same as the segment variant. Both variants end with SelectedObjectTypes 0, so the new
        /// settings do not record whether the source grouped segments or tracks.
        /// </summary>
        private void MigrateTrackGroupByFeatureOperation( XmlDocument xmlDocument )
        {
            var filterNodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id=\"calnera.analysis.GroupTracksByFeature\"]" );
            MigrateGroupByFeatureSettings( filterNodes );
        }

        #endregion

        #region Group By Feature Settings

        /// <summary>
        /// Converts each node to GroupObjectsByFeature and copies a fixed list of keys from the old
        /// settings. Keys not listed are dropped.
        /// </summary>
        private void MigrateGroupByFeatureSettings( XmlNodeList filterNodes )
        {
            foreach( XmlElement node in filterNodes.OfType<XmlElement>() )
            {
                // A missing settings child makes the InnerText read below throw. The catch then
                // skips blanking because settingsNode is null, and the node keeps its old type-id.
                var settingsNode = node.SelectSingleNode( "settings" );

                try
                {
                    JObject settings = JObject.Parse( settingsNode.InnerText );

                    // The type-id changes only after the old JSON has parsed, so unparsable
                    // settings leave the old type-id with blank settings.
                    node.SetAttribute( "type-id", "calnera.analysis.GroupObjectsByFeature" );

                    JObject newSettings = new JObject();
                    // Set to 0 for segment and track sources alike.
                    newSettings[ "SelectedObjectTypes" ] = 0;
                    newSettings[ "GroupingDefinitions" ] = settings[ "GroupingDefinitions" ];
                    newSettings[ "Feature" ] = settings[ "Feature" ];
                    newSettings[ "AssignGroupTags" ] = settings[ "AssignGroupTags" ];
                    newSettings[ "CreateGroups" ] = settings[ "CreateGroups" ];
                    newSettings[ "CreateEmptyGroups" ] = settings[ "CreateEmptyGroups" ];
                    newSettings[ "AllowGapsBetweenGroups" ] = settings[ "AllowGapsBetweenGroups" ];
                    newSettings[ "OneGroupPerDiscreteValue" ] = settings[ "OneGroupPerDiscreteValue" ];
                    newSettings[ "FeatureValueIndex" ] = settings[ "FeatureValueIndex" ];
                    settingsNode.InnerText = newSettings.ToString();
                }
                catch
                {
                    if( settingsNode != null ) settingsNode.InnerText = string.Empty;
                }
            }
        }

        #endregion

        #region Distances Operation

        /// <summary>
        /// Converts DistanceFilter operations whose CreateGroups is false into Distances
        /// operations. Operations with CreateGroups true are left untouched by this pass.
        /// </summary>
        private void MigrateDistancesOperation( XmlDocument xmlDocument, SerializationContext serializationContext )
        {
            var nodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id=\"calnera.analysis.volume.DistanceFilter\"]" );

            foreach( XmlElement node in nodes.OfType<XmlElement>() )
            {
                var settingsNode = node.SelectSingleNode( "settings" );
                // The operation's name becomes the distance feature name in the new settings.
                // GetAttribute gives an empty string when name is absent.
                string distParameterName = node.GetAttribute( "name" );

                try
                {
                    JObject settings = JObject.Parse( settingsNode.InnerText );
                    // The direct bool cast throws when CreateGroups is missing or null. The catch
                    // then blanks the settings without renaming the node.
                    if( (bool)settings[ "CreateGroups" ] == false )
                    {
                        node.SetAttribute( "type-id", "calnera.analysis.volume.Distances" );

                        JObject newSettings = new JObject();

                        // Example: LimitToClosest true with ExportMatrix false gives true; with
                        // ExportMatrix true the result is false. Both casts throw if their key is
                        // missing.
                        bool onlyClosestTarget = (bool)settings[ "LimitToClosest" ] && (bool)settings[ "ExportMatrix" ] == false;
                        newSettings[ "OnlyClosestTarget" ] = onlyClosestTarget;
                        // The new limit-to-N option starts disabled, with 3 stored as its count.
                        newSettings[ "SetLimitForTargets" ] = false;
                        newSettings[ "NClosestTargets" ] = 3;

                        newSettings[ "DistanceFeatureId" ] = settings[ "FeatureId" ];
                        newSettings[ "ExportMatrix" ] = settings[ "ExportMatrix" ];
                        newSettings[ "ExportMatrixFilename" ] = settings[ "ExportMatrixFilename" ];

                        // A missing FilterMode reads as 0, which gives None. Numbers outside 0..7
                        // match no case and leave FilterMode unset.
                        switch( (int?)settings[ "FilterMode" ] ?? default( int ) )
                        {
                            case 0:
                                newSettings[ "FilterMode" ] = "None";
                                break;
                            case 1:
                                newSettings[ "FilterMode" ] = "GreatherThan";
                                break;
                            case 2:
                                newSettings[ "FilterMode" ] = "GreaterEqualThan";
                                break;
                            case 3:
                                newSettings[ "FilterMode" ] = "EqualTo";
                                break;
                            case 4:
                                newSettings[ "FilterMode" ] = "LessEqualThan";
                                break;
                            case 5:
                                newSettings[ "FilterMode" ] = "LessThan";
                                break;
                            case 6:
                                newSettings[ "FilterMode" ] = "InRange";
                                break;
                            case 7:
                                newSettings[ "FilterMode" ] = "NotInRange";
                                break;
                        }

                        newSettings[ "MaxDistance" ] = settings[ "MaxDistance" ];
                        newSettings[ "MinDistance" ] = settings[ "MinDistance" ];

                        // Same pattern as FilterMode: a missing value means 0, which gives None,
                        // and numbers outside 0..2 leave Relation unset.
                        switch( (int?)settings[ "Relation" ] ?? default( int ) )
                        {
                            case 0:
                                newSettings[ "Relation" ] = "None";
                                break;
                            case 1:
                                newSettings[ "Relation" ] = "Parent";
                                break;
                            case 2:
                                newSettings[ "Relation" ] = "Sibling";
                                break;
                        }

                        // Old key names map to new ones: SubjectShape to SourceShape, StoreFeature
                        // to StoreDistances, and ReferenceShape to TargetShape.
                        newSettings[ "SourceShape" ] = settings[ "SubjectShape" ];
                        newSettings[ "StoreDistances" ] = settings[ "StoreFeature" ];
                        newSettings[ "StoreStatistics" ] = false; // Not needed in old filter
                        newSettings[ "DistancesFeatureName" ] = distParameterName;
                        newSettings[ "TargetShape" ] = settings[ "ReferenceShape" ];
                        settingsNode.InnerText = newSettings.ToString();
                    }
                }
                catch
                {
                    // Covers parse failures and missing required keys. The node keeps its old
                    // type-id when the rename had not yet happened.
                    if( settingsNode != null ) settingsNode.InnerText = string.Empty;
                }
            }
        }

        #endregion

        #region SRG

        /// <summary>
        /// Flattens SeededRegionGrowing settings from attributes and the nested seeding and
        /// regiongrowing elements into one JSON object. The type-id is not changed.
        /// </summary>
        private void MigrateSRG( XmlDocument xmlDocument, SerializationContext serializationContext )
        {
            // One JObject is shared by all nodes. Each successful pass reassigns every key it
            // writes before serializing, so one node's values do not carry into another node's
            // output.
            var settings = new JObject();

            var nodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id='calnera.analysis.segmentation.SeededRegionGrowing']" );

            foreach( XmlNode node in nodes )
            {
                var settingsNode = node.SelectSingleNode( "settings" );

                if( settingsNode != null )
                {
                    try
                    {
                        // Object name pattern
                        string objectNamePattern = settingsNode.Attributes[ "object-name-pattern" ]?.Value;

                        // Get RG type
                        var regionGrowingId = settingsNode.Attributes[ "regionGrowingId" ]?.Value;
                        // An unknown or missing seedingId falls back to NucleusBased, the same as
                        // intensity seeding.
                        var seedingId = settingsNode.Attributes[ "seedingId" ]?.Value;

                        switch( seedingId )
                        {
                            case "calnera.analysis.segmentation.seeding.intensityseeding":
                                settings[ "SeedingMethod" ] = "NucleusBased";
                                break;
                            case "calnera.analysis.segmentation.seeding.membraneseeding":
                                settings[ "SeedingMethod" ] = "MembraneBased";
                                break;
                            default:
                                settings[ "SeedingMethod" ] = "NucleusBased";
                                break;
                        }

                        // The seeding element, its labeler and filter children, and its strategy
                        // child are all required. If any is missing, using it throws and the catch
                        // blanks the settings.
                        var seedingNode = settingsNode.SelectSingleNode( "seeding" );

                        // Seeding
                        var labelerNode = seedingNode.SelectSingleNode( "labeler" );
                        var labeler = JObject.Parse( labelerNode.InnerText );
                        var filterNode = seedingNode.SelectSingleNode( "filter" );

                        // Perform plane-wise
                        var strategyNode = seedingNode.SelectSingleNode( "strategy" );
                        // A missing or non-boolean planewise attribute leaves the out variable
                        // false.
                        bool.TryParse( strategyNode.Attributes[ "planewise" ]?.Value, out var performPlaneWise );
                        settings[ "PerformPlaneWise" ] = performPlaneWise;

                        // Use holes
                        var creatorNode = settingsNode.SelectSingleNode( "creator" );
                        // The creator element is optional; without it or its useholes attribute,
                        // UseHoles is false.
                        bool.TryParse( creatorNode?.Attributes[ "useholes" ]?.Value, out var useHoles );
                        settings[ "UseHoles" ] = useHoles;

                        settings[ "Connectivity" ] = labeler[ "Connectivity" ];
                        settings[ "SeedDetection" ] = labeler[ "SeedDetection" ];

                        var filter = JObject.Parse( filterNode.InnerText );
                        settings[ "SizeFilterActive"] = filter[ "Active" ];
                        settings[ "SizeFilter" ] = filter[ "Size" ];

                        // Region growing
                        if( regionGrowingId == "calnera.analysis.segmentation.regiongrowing.seededwatershedregiongrowing" )
                        {
                            // Only the seeded membrane watershed id selects MembraneBasedWatershed
                            // and turns MaskSeeds off. Any other id, including a missing one,
                            // gives Watershed with MaskSeeds on.
                            settings[ "RGMethod" ] = "Watershed";
                            settings[ "MaskSeeds" ] = true;
                        }
                        else if( regionGrowingId == "calnera.analysis.segmentation.regiongrowing.seededmembranewatershedregiongrowing" )
                        {
                            settings[ "RGMethod" ] = "MembraneBasedWatershed";
                            settings[ "MaskSeeds" ] = false;
                        }
                        else
                        {
                            settings[ "RGMethod" ] = "Watershed";
                            settings[ "MaskSeeds" ] = true;
                        }

                        // The regiongrowing element and its labeler are also required. Their JSON
                        // supplies the distance, threshold and contrast values.
                        var region = settingsNode.SelectSingleNode( "regiongrowing" );
                        var regionLabeler = JObject.Parse( region.SelectSingleNode( "labeler" ).InnerText );

                        // Maximum distance
                        settings[ "MaximumDistance" ] = regionLabeler[ "MaximumDistance" ];

                        // Threshold
                        settings[ "Threshold" ] = regionLabeler[ "Threshold" ] ?? 0;

                        // Low contrast
                        settings[ "LowContrastBorders" ] = regionLabeler[ "LowContrastBorders" ] ?? false;

                        // A null, empty or whitespace pattern is replaced by the default pattern.
                        if( string.IsNullOrWhiteSpace( objectNamePattern ) )
                        {
                            objectNamePattern = "$t #$I ($o)";
                        }
                        settings[ "ObjectNamePattern" ] = objectNamePattern;

                        settingsNode.InnerText = settings.ToString();
                    }
                    catch
                    {
                        // Any failure, including a missing required child element or invalid JSON,
                        // leaves this node's settings empty; the loop goes on with the next node.
                        settingsNode.InnerText = string.Empty;
                    }
                }
            }
        }

        #endregion

        #region RG

        /// <summary>
        /// Same flattening as MigrateSRG for plain RegionGrowing nodes, but without any seeding
        /// values. The planewise flag comes from the strategy child of regiongrowing rather than of
        /// seeding.
        /// </summary>
        private void MigrateRG( XmlDocument xmlDocument, SerializationContext serializationContext )
        {
            // Shared across nodes as in MigrateSRG; every key is reassigned on each successful
            // pass.
            JObject settings = new JObject();

            // Detect nodes
            var nodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id='calnera.analysis.segmentation.RegionGrowing']" );

            foreach( XmlNode node in nodes )
            {
                var settingsNode = node.SelectSingleNode( "settings" );

                if( settingsNode != null )
                {
                    try
                    {
                        // Object name pattern
                        string objectNamePattern = settingsNode.Attributes[ "object-name-pattern" ]?.Value;

                        // Get RG type
                        var regionGrowingId = settingsNode.Attributes[ "regionGrowingId" ]?.Value;

                        // These ids differ from those checked in MigrateSRG. An unknown or missing
                        // id falls back to Watershed with MaskSeeds on.
                        if( regionGrowingId == "calnera.analysis.segmentation.regiongrowing.watershedregiongrowing" )
                        {
                            settings[ "RGMethod" ] = "Watershed";
                            settings[ "MaskSeeds" ] = true;
                        }
                        else if( regionGrowingId == "calnera.analysis.segmentation.regiongrowing.watershedmembraneregiongrowing" )
                        {
                            settings[ "RGMethod" ] = "MembraneBasedWatershed";
                            settings[ "MaskSeeds" ] = false;
                        }
                        else
                        {
                            settings[ "RGMethod" ] = "Watershed";
                            settings[ "MaskSeeds" ] = true;
                        }

                        // A missing regiongrowing, labeler or strategy element throws, and the
                        // catch blanks the settings.
                        var region = settingsNode.SelectSingleNode( "regiongrowing" );
                        var labeler = JObject.Parse( region.SelectSingleNode( "labeler" ).InnerText );

                        settings[ "Connectivity" ] = labeler[ "Connectivity" ];

                        // Perform plane-wise
                        var strategyNode = region.SelectSingleNode( "strategy" );
                        bool.TryParse( strategyNode.Attributes[ "planewise" ]?.Value, out var performPlaneWise );
                        settings[ "PerformPlaneWise" ] = performPlaneWise;

                        // Use holes
                        var creatorNode = settingsNode.SelectSingleNode( "creator" );
                        bool.TryParse( creatorNode?.Attributes[ "useholes" ]?.Value, out var useHoles );
                        settings[ "UseHoles" ] = useHoles;

                        // Maximum distance
                        settings[ "MaximumDistance" ] = labeler[ "MaximumDistance" ];

                        // Threshold
                        settings[ "Threshold" ] = labeler[ "Threshold" ] ?? 0;

                        // Low contrast
                        settings[ "LowContrastBorders" ] = labeler[ "LowContrastBorders" ] ?? false;

                        if( string.IsNullOrWhiteSpace( objectNamePattern ) )
                        {
                            objectNamePattern = "$t #$I ($o)";
                        }
                        settings[ "ObjectNamePattern" ] = objectNamePattern;

                        settingsNode.InnerText = settings.ToString();
                    }
                    catch
                    {
                        settingsNode.InnerText = string.Empty;
                    }
                }
            }
        }

        #endregion

        #region SegmentGrouping

        /// <summary>
        /// Migrates operation:
        /// - calnera.analysis.volume.SegmentGrouping
        /// </summary>
        private void MigrateSegmentGrouping( XmlDocument xmlDocument )
        {
            var nodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id=\"calnera.analysis.volume.SegmentGrouping\"]" );

            // Only the type-id is rewritten; the settings and outputs are kept as stored.
            foreach( var node in nodes.OfType<XmlElement>() )
            {
                // Edit the type
                node.SetAttribute( "type-id", "calnera.analysis.volume.ObjectGrouping" );
            }
        }

        #endregion SegmentGrouping

        #region TrackGrouping

        /// <summary>
        /// Migrates operation:
        /// - calnera.analysis.track.TrackGrouping
        /// </summary>
        private void MigrateTrackGrouping( XmlDocument xmlDocument )
        {
            var nodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id=\"calnera.analysis.track.TrackGrouping\"]" );

            // Track groupings get the same ObjectGrouping type-id as segment groupings, with
            // settings untouched.
            foreach( var node in nodes.OfType<XmlElement>() )
            {
                // Edit the type
                node.SetAttribute( "type-id", "calnera.analysis.volume.ObjectGrouping" );
            }
        }

        #endregion TrackGrouping

        #region CombineSegmentOutputOperation

        /// <summary>
        /// Migrates operation:
        /// - calnera.analysis.volume.VolumeMergeOperation
        /// </summary>
        private void MigrateCombineSegmentOutputOperation( XmlDocument xmlDocument )
        {
            var nodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id=\"calnera.analysis.volume.VolumeMergeOperation\"]" );

            // Segment merge operations become CombineOutputs with their settings untouched.
            foreach( var node in nodes.OfType<XmlElement>() )
            {
                // Edit the type
                node.SetAttribute( "type-id", "calnera.analysis.volume.CombineOutputs" );
            }
        }

        #endregion CombineSegmentOutputOperation

        #region CombineTrackOutputOperation

        /// <summary>
        /// Migrates operation:
        /// - calnera.analysis.volume.TrackMergeOperation
        /// </summary>
        private void MigrateCombineTrackOutputOperation( XmlDocument xmlDocument )
        {
            var nodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id=\"calnera.analysis.volume.TrackMergeOperation\"]" );

            // Track merge operations get the same CombineOutputs type-id as segment merges, with
            // settings untouched.
            foreach( var node in nodes.OfType<XmlElement>() )
            {
                // Edit the type
                node.SetAttribute( "type-id", "calnera.analysis.volume.CombineOutputs" );
            }
        }

        #endregion CombineTrackOutputOperation

        #region TrackFeatureFilterOperation 

        /// <summary>
        /// Migrates operations:
        /// - calnera.analysis.track.FeatureFilter
        /// - calnera.analysis.volume.FeatureFilter
        /// </summary>
        private void MigrateTrackFeatureFilterOperation( XmlDocument xmlDocument )
        {
            // Renaming track filters first lets the second query below pick up both former track
            // filters and existing volume filters in a single pass.
            var nodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id=\"calnera.analysis.track.FeatureFilter\"]" );

            foreach( var node in nodes.OfType<XmlElement>() )
            {
                // Edit the type
                node.SetAttribute( "type-id", "calnera.analysis.volume.FeatureFilter" );
            }

            nodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id=\"calnera.analysis.volume.FeatureFilter\"]" );

            foreach( var node in nodes.OfType<XmlElement>() )
            {
                // Add dummy filter if the filter mode is always pass
                var settingsNode = node.SelectSingleNode( "settings" );

                // There is no try/catch here: a missing settings child or invalid JSON throws out
                // of Run.
                var settings = JObject.Parse( settingsNode.InnerText );

                var filterParts = settings[ "FilterParts" ].ToJArray();

                if( filterParts == null )
                {
                    filterParts = new JArray();
                }

                // Ensures a single always-pass part (Mode 3) sits at index 0: the first existing
                // one, or a dummy when none exists. Example: parts [A mode 1, B mode 3, C mode 3]
                // become [B, A], and C is dropped.
                JToken alwaysPassPart = null;

                var alwaysPassParts = new List<JToken>();

                // find always pass parts
                foreach( var part in filterParts )
                {
                    // A part without Mode counts as 0, so it is not treated as always-pass.
                    if( ( (int?)part[ "Mode" ] ?? 0 ) == 3 )
                    {
                        if( alwaysPassPart == null )
                        {
                            alwaysPassPart = part;
                        }

                        alwaysPassParts.Add( part );
                    }
                }

                // remove all always pass parts
                foreach( var alwaysPassPartOld in alwaysPassParts )
                {
                    // Removal happens in a separate loop so the array is not modified while the
                    // loop above enumerates it.
                    filterParts.Remove( alwaysPassPartOld );
                }

                if( alwaysPassPart == null )
                {
                    // Create dummy filter
                    alwaysPassPart = new JObject();
                    // The dummy uses Mode 3, Comparison 3 and CompareValue1 0, applied to the type
                    // feature at value index 0.
                    alwaysPassPart[ "Mode" ] = 3;
                    alwaysPassPart[ "Comparison" ] = 3;
                    alwaysPassPart[ "CompareValue1" ] = 0;
                    var typeIdFeature = new JObject();
                    typeIdFeature[ "FeatureId" ] = "calnera.analysis.features.type";
                    typeIdFeature[ "ValueIndex" ] = 0;
                    alwaysPassPart[ "Feature1" ] = typeIdFeature;
                }

                // Insert always pass to position 0
                filterParts.Insert( 0, alwaysPassPart );

                settingsNode.InnerText = settings.ToString();
            }
        }

        #endregion TrackFeatureFilterOperation

        #region SplitOperation

        /// <summary>
        /// Gives each ObjectSplit output tag with color mode 0 a fixed color (mode 2) from a
        /// palette. It records a warning for each operation whose outputs changed.
        /// </summary>
        private void MigrateSplitOperation( XmlDocument xmlDocument, SerializationContext serializationContext )
        {
            // The palette index advances once per ObjectSplit node that has an outputs child, not
            // once per tag. So every tag recolored within one operation gets the same color.
            // Example: the first such node uses ocolors[0] and the second ocolors[1]. Once i
            // reaches the palette length, the modulo wraps it back to ocolors[0].
            int i = 0;
            // Built lazily on the first tag that needs a color, so documents without such tags
            // never request the palette.
            Color[] ocolors = null;
            var nodess = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id='calnera.analysis.volume.ObjectSplit']" );
            foreach( XmlElement node in nodess )
            {
                var oNode = node.SelectSingleNode( "outputs" );
                if( oNode != null )
                {
                    bool changed = false;
                    var jOuts = JArray.Parse( oNode.InnerText );
                    foreach( var jOut in jOuts )
                    {
                        var jOTags = jOut[ "ObjectTags" ].ToJArray();
                        if( jOTags != null )
                        {
                            foreach( var jOTag in jOTags )
                            {
                                // A missing cm reads as null, which does not equal 0, so such tags
                                // are left as they are.
                                if( (int?)jOTag[ "cm" ] == 0 )
                                {
                                    if( ocolors == null )
                                    {
                                        ocolors = ExperimentObjectColors.GetDialogColors( 30 );
                                    }
                                    jOTag[ "cm" ] = 2;
                                    // ColorTranslator.ToHtml stores the color as text, either a
                                    // known color name or #RRGGBB.
                                    jOTag[ "c" ] = ColorTranslator.ToHtml( ocolors[ i % ocolors.Length ] );
                                    changed = true;
                                }
                            }
                        }

                    }
                    // Only changed nodes get their outputs reserialized and a warning. The warning
                    // is attributed to the node's name through CurrentComponent.
                    if( changed )
                    {
                        oNode.InnerText = jOuts.ToString();
                        serializationContext.CurrentComponent = node.GetAttribute( "name" );
                        serializationContext.Warning( "Coloring has been changed. Original coloring is not available anymore." );
                    }
                    i++;
                }
            }
        }

        #endregion SplitOperation

        #region TrackingOperation

        /// <summary>
        /// Updates AssignmentTracker settings in place, keeping the old keys, and can retag the
        /// outputs. There is no try/catch, so invalid settings or outputs JSON throws out of Run.
        /// </summary>
        private void MigrateTrackingOperation( XmlDocument xmlDocument, SerializationContext serializationContext )
        {
            var nodes = xmlDocument.SelectNodes( "pipeline/operations/operation[@type-id='calnera.analysis.tracking.AssignmentTracker']" );

            foreach( XmlNode node in nodes )
            {
                var settingsNode = node.SelectSingleNode( "settings" );

                if( settingsNode != null )
                {
                    // Deprecated name
                    string annotationName = settingsNode.Attributes[ "annotation-name" ]?.Value;

                    // Object name pattern
                    string objectNamePattern = annotationName ?? settingsNode.Attributes[ "object-name-pattern" ]?.Value ?? "$t #$I ($o)";

                    // The pattern above prefers annotation-name over object-name-pattern. The
                    // default is used only when both attributes are absent, so an empty value is
                    // kept, unlike in MigrateSRG and MigrateRG.
                    var settings = JObject.Parse( settingsNode.InnerText );
                    settings[ "UseBoundingBoxForFeatures" ] = true;
                    settings[ "ObjectNamePattern" ] = objectNamePattern;
                    // Old numeric Centroid and Motion values become names; the two helpers below
                    // define the fallbacks.
                    settings[ "Centroid" ] = TransformCentroidToString( settings[ "Centroid" ] );
                    settings[ "Motion" ] = TransformMotionToString( settings[ "Motion" ] );

                    // Settings are written back before the outputs step, so they stay converted
                    // even if parsing the outputs throws afterwards.
                    settingsNode.InnerText = settings.ToString();

                    // A missing or null ColorSegmentsByTrack gives a null here, and no retagging
                    // happens.
                    var colorSegments = (bool?)settings[ "ColorSegmentsByTrack" ];

                    // Retag since only Objects handle the tagging now
                    var outputsNode = node.SelectSingleNode( "outputs" );
                    if( outputsNode != null && colorSegments.HasValue && colorSegments.Value )
                    {
                        var jOuts = JArray.Parse( outputsNode.InnerText );
                        foreach( var jO in jOuts )
                        {
                            var jOTags = jO[ "ObjectTags" ].ToJArray();
                            if( jOTags != null )
                            {
                                foreach( var jOTag in jOTags )
                                {
                                    var jTid = (string)jOTag[ "id" ];
                                    // Only tag ids ending in .1.0 or .1.2 switch to cm 5; all
                                    // other tags keep their mode.
                                    if( !string.IsNullOrEmpty( jTid ) && (jTid.EndsWith( ".1.0" ) || jTid.EndsWith( ".1.2" )) )
                                    {
                                        jOTag[ "cm" ] = 5; // random
                                    }
                                }
                            }
                        }
                        outputsNode.InnerText = jOuts.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// 1 gives Geometric and 2 gives Intensity. Null, any other number, or a value whose
        /// integer conversion throws gives Bounds.
        /// </summary>
        private JToken TransformCentroidToString( JToken centroid )
        {
            try
            {
                var type = ( int? )centroid;
                switch( type )
                {
                    case 1: return (JToken)"Geometric";
                    case 2: return (JToken)"Intensity";
                }
            }
            catch
            {
                //This means that it should be Bounds/Bounding Box
            }
            return (JToken)"Bounds";
        }

        /// <summary>
        /// 1 gives LinearRegression and 2 gives ConalAngle. Null, any other number, or a value
        /// whose integer conversion throws gives BrownianMotion.
        /// </summary>
        private JToken TransformMotionToString( JToken motion )
        {
            try
            {
                var type = ( int? )motion;
                switch( type )
                {
                    case 1: return (JToken)"LinearRegression";
                    case 2: return (JToken)"ConalAngle";
                }
            }
            catch
            {
            }
            return (JToken)"BrownianMotion";
        }

        #endregion TrackingOperation

        #endregion Transform Methods

        public Migration_36_40() :
            base(
                SerializationContext.Version3_6
                )
        {
        }

        /// <summary>
        /// Every pass works on the same document, and each later pass sees the type-ids renamed by
        /// earlier ones. newVersion is assigned only after the last pass, so an exception from an
        /// unguarded pass leaves the document partly migrated.
        /// </summary>
        public override void Run( XmlDocument xmlDocument, SerializationContext serializationContext, out Version newVersion )
        {
            MigrateSRG( xmlDocument, serializationContext );

            MigrateRG( xmlDocument, serializationContext );

            MigrateDistancesOperation( xmlDocument, serializationContext ); // before ObjectGrouping

            MigrateBC( xmlDocument, serializationContext );

            MigrateTrackingOperation( xmlDocument, serializationContext );
            MigrateTrackGrouping( xmlDocument );
            MigrateSegmentGrouping( xmlDocument );
            MigrateSegmentGroupByFeatureOperation( xmlDocument );
            MigrateTrackGroupByFeatureOperation( xmlDocument );

            MigrateCombineSegmentOutputOperation( xmlDocument );
            MigrateCombineTrackOutputOperation( xmlDocument );

            MigrateTrackFeatureFilterOperation( xmlDocument );

            MigrateSplitOperation( xmlDocument, serializationContext );

            newVersion = SerializationContext.Version4_0;
        }
    }
}
