/*
 * Rewrites a project XML document in place so that operations stored under retired type ids, or
 * with retired settings, load as their current counterparts. Upgrade wraps the error handler in a
 * SerializationContext at SerializationContext.Latest, and Run applies each migration in a fixed
 * sequence. Each migration finds operation elements by type id through MigrationUtils, usually
 * sets a new type-id attribute, parses the JSON held in the settings child, then rewrites or
 * replaces it and reports a warning. Parse or conversion failures are caught per operation, so
 * processing goes on with the next one; most passes empty the settings text and report an error.
 * The filter passes turn legacy parameters into physical sizes using a pixel size read lazily from
 * the document. The multiply pass can split one operation into several and then remap channel ids
 * across the document.
 */
using System;
using System.Collections.Generic;
using calnera.ImageAbstraction;
using calnera.analysis.core;
using calnera.analysis.xml.migrations;
using Newtonsoft.Json.Linq;
using System.Xml;

namespace calnera.analysis.xml.upgrades;

/// <summary>
/// Has no fields. Every pass works only on the document and context it is given, and caches such as
/// the pixel size live in locals for the length of one pass.
/// </summary>
public class DeprecatedUpgrade
{
    /// <summary>
    /// A throwaway instance runs all passes against the given document, which is modified in place.
    /// Nothing is returned, so callers learn about changed operations only through the warnings and
    /// errors that the passes send via the context built around errorHandler.
    /// </summary>
    public static void Upgrade(XmlDocument document, IErrorHandler errorHandler)
    {
        var operation = new DeprecatedUpgrade();
        // One context at SerializationContext.Latest is shared by every pass, so all messages from
        // one upgrade go to the same handler.
        operation.Run(document, new SerializationContext(SerializationContext.Latest, errorHandler));
    }

    /// <summary>
    /// The passes run in this fixed order, and each scans for its own type id. The two filter
    /// passes that share calnera.analysis.filter.Intensity split those operations between them by
    /// FilterId; see MigrateFilterOperation.
    /// </summary>
    private void Run(XmlDocument document, SerializationContext serializationContext)
    {
        MigrateBackgroundCorrection(document, serializationContext);
        MigrateBlobFinder(document, serializationContext);
        MigrateDistances(document, serializationContext);
        MigrateFilterOperation(document, serializationContext);
        MigrateImportAnnotation(document, serializationContext);
        MigrateIntensityThresholdOperation(document, serializationContext);
        MigrateCellposeOperation(document, serializationContext);
        MigrateSelection(document, serializationContext);
        MigrateTracking(document, serializationContext);
    }

    /// <summary>
    /// This is a pure rename. Settings are left untouched, and every matching operation is renamed
    /// and warned about, even if it has no settings child.
    /// </summary>
    private void MigrateBackgroundCorrection(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        var oldOperations = MigrationUtils.GetOperationsByTypeId(xmlDocument,
            "calnera.analysis.voxel.BackgroundCorrectionDeprecated");
        foreach (var operation in oldOperations)
        {
            operation.SetAttribute("type-id", "calnera.analysis.voxel.BackgroundCorrection");
            MigrationUtils.OperationWarning(serializationContext, operation,
                "The calculation of internal operation parameters has been updated to increase the accuracy " +
                "and stability of the operation. Results may differ.");
        }
    }

    private void MigrateBlobFinder(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        var blobFinderOperations = MigrationUtils.GetOperationsByTypeId(xmlDocument,
            "calnera.analysis.segmentation.BlobFinderDeprecated");
        // Each matching operation is renamed before its settings are looked at. An operation
        // without a settings child is only renamed and gets no warning.
        foreach (var operation in blobFinderOperations)
        {
            operation.SetAttribute("type-id", "calnera.analysis.segmentation.BlobFinder");
            var settingsElement = operation.SelectSingleNode("settings");
            if (settingsElement != null)
            {
                try
                {
                    var settings = JObject.Parse(settingsElement.InnerText);
                    // Exponential normalization is forced on for every migrated blob finder,
                    // whatever value was stored.
                    settings["UseExponentialNormalization"] = true;
                    // Only FirstTimePointLocal is remapped. A missing Normalization key casts to
                    // null, which compares unequal, so other or absent values are kept.
                    if ((string)settings["Normalization"]! == "FirstTimePointLocal")
                        settings["Normalization"] = "FirstTimePointGlobal";
                    // The rewritten JSON replaces the element text only after every edit has
                    // succeeded.
                    settingsElement.InnerText = settings.ToString();
                    MigrationUtils.OperationWarning(serializationContext, operation,
                        "The algorithms to detect blobs have changed. The resulting blobs may differ in number and shape.");
                }
                catch
                {
                    // Any exception while parsing or editing lands here. The settings text is
                    // emptied so the operation uses defaults, while the type-id rename done before
                    // the try stays in place.
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }

    private void MigrateDistances(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        var oldOperations = MigrationUtils.GetOperationsByTypeId(xmlDocument,
            "calnera.analysis.volume.DistanceFilter");
        foreach (var operation in oldOperations)
        {
            // The type id moves from DistanceFilter to Distances whether or not the settings
            // parse.
            operation.SetAttribute("type-id", "calnera.analysis.volume.Distances");
            var settingsElement = operation.SelectSingleNode("settings");
            if (settingsElement != null)
            {
                try
                {
                    var settings = JObject.Parse(settingsElement.InnerText);
                    // The new keys are filled before the old ones are removed below, because
                    // removing first would leave nothing to copy. Example: {SubjectShape: A,
                    // ReferenceShape: B, FeatureId: f, StoreFeature: true} ends as {SourceShape:
                    // A, TargetShape: B, DistanceFeatureId: f, StoreDistances: true}.
                    settings["SourceShape"] = settings["SubjectShape"];
                    settings["TargetShape"] = settings["ReferenceShape"];
                    settings["DistanceFeatureId"] = settings["FeatureId"];
                    settings["StoreDistances"] = settings["StoreFeature"];
                    // The grouping keys LimitToClosest, AddReferenceToGroup, Metric and
                    // CreateGroups are dropped with no replacement. JObject.Remove on a missing
                    // key returns false, so absent keys do no harm.
                    settings.Remove("LimitToClosest");
                    settings.Remove("AddReferenceToGroup");
                    settings.Remove("Metric");
                    settings.Remove("CreateGroups");
                    // The old key names go last, only after their values were copied to the new
                    // names above.
                    settings.Remove("SubjectShape");
                    settings.Remove("ReferenceShape");
                    settings.Remove("FeatureId");
                    settings.Remove("StoreFeature");
                    settingsElement.InnerText = settings.ToString();
                    MigrationUtils.OperationWarning(serializationContext, operation,
                        "Grouping has been removed from distances.");
                }
                catch
                {
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }

    private void MigrateImportAnnotation(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        var oldOperations = MigrationUtils.GetOperationsByTypeId(xmlDocument,
            "calnera.analysis.store.ImportAnnotation");
        foreach (var operation in oldOperations)
        {
            // The type id moves from the store namespace to the import namespace along with the
            // new operation name.
            operation.SetAttribute("type-id", "calnera.analysis.import.ImportDocumentObjects");
            var settingsElement = operation.SelectSingleNode("settings");
            if (settingsElement != null)
            {
                try
                {
                    var settings = JObject.Parse(settingsElement.InnerText);
                    // All three tag keys are dropped without carrying their values into any new
                    // key, so the tags to load must be set again on the migrated operation. Remove
                    // ignores keys that are absent.
                    settings.Remove("TagsForOutput");
                    settings.Remove("CopyTags");
                    settings.Remove("TagsToRemove");
                    settingsElement.InnerText = settings.ToString();
                    MigrationUtils.OperationWarning(
                        serializationContext, operation, "The tag handling during import has been changed. The tags to load have to be defined explicitly.");
                }
                catch
                {
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }

    private void MigrateIntensityThresholdOperation(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        var migrateOperations = MigrationUtils.GetOperationsByTypeId(
            xmlDocument,
            "calnera.analysis.segmentation.DeprecatedIntensityThreshold");
        // This first loop only renames. The settings are handled in the scan below, which then
        // sees both the renamed operations and those already stored under the current id.
        foreach (var migrateOperation in migrateOperations)
        {
            var operationTypeID = "calnera.analysis.segmentation.IntensityThreshold";
            migrateOperation.SetAttribute("type-id", operationTypeID);
        }

        // This scans the current type id, so operations already saved under it are normalized too,
        // not only the renamed ones.
        var operations = MigrationUtils.GetOperationsByTypeId(
            xmlDocument,
            "calnera.analysis.segmentation.IntensityThreshold");
        foreach (var operation in operations)
        {
            var settingsElement = operation.SelectSingleNode("settings");
            if (settingsElement != null)
            {
                try
                {
                    var settings = JObject.Parse(settingsElement.InnerText);
                    // Both flags read as false when missing or null. A value that Value<bool?>
                    // cannot convert throws, which sends the operation to the catch block.
                    var checkConnectivityLast = settings["CheckConnectivityLast"]?.Value<bool?>() ?? false;
                    var allowHoles = settings["AllowHoles"]?.Value<bool?>() ?? false;
                    // CheckConnectivityLast is set to true unconditionally, so the settings text
                    // is rewritten for every operation, even when the flag was already true.
                    settings["CheckConnectivityLast"] = true;
                    settingsElement.InnerText = settings.ToString();
                    // The warning fires only when both AllowHoles and CheckConnectivityLast were
                    // false before. If either was true, the rewrite happens without a message.
                    if (!allowHoles && !checkConnectivityLast)
                        MigrationUtils.OperationWarning(serializationContext, operation, "Connectivity is now checked after performing morphological operations" +
                                                                                         " such as fill holes to generate more comprehensible results.");
                }
                catch
                {
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }

    private void MigrateCellposeOperation(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        var migrateOperations = MigrationUtils.GetOperationsByTypeId(
            xmlDocument,
            "calnera.analysis.segmentation.DeprecatedCellposeSegmentationOperation");
        // This uses the same rename-then-rescan pattern as the intensity threshold pass, so the
        // loop below covers renamed and already-current cellpose operations alike.
        foreach (var migrateOperation in migrateOperations)
        {
            var operationTypeID = "calnera.analysis.segmentation.CellposeSegmentationOperation";
            migrateOperation.SetAttribute("type-id", operationTypeID);
        }

        var operations = MigrationUtils.GetOperationsByTypeId(
            xmlDocument,
            "calnera.analysis.segmentation.CellposeSegmentationOperation");
        foreach (var operation in operations)
        {
            var settingsElement = operation.SelectSingleNode("settings");
            if (settingsElement != null)
            {
                try
                {
                    var settings = JObject.Parse(settingsElement.InnerText);
                    // A missing or null UseOptimizedBorderOverlap counts as false.
                    var useOverlap = settings["UseOptimizedBorderOverlap"]?.Value<bool?>() ?? false;
                    settings["UseOptimizedBorderOverlap"] = true;
                    settingsElement.InnerText = settings.ToString();
                    // The warning goes only to operations that did not already use the optimized
                    // overlap, because for them the setting has just been switched on.
                    if (!useOverlap)
                        MigrationUtils.OperationWarning(serializationContext, operation, "Optimized border overlap is used for tiling and merging of cellpose results.");
                }
                catch
                {
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }

    private void MigrateSelection(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        // There is no rename here. The type id stays calnera.analysis.selection, and only the
        // settings may change.
        var operations = MigrationUtils.GetOperationsByTypeId(
            xmlDocument, "calnera.analysis.selection");
        foreach (var operation in operations)
        {
            var settingsElement = operation.SelectSingleNode("settings");
            if (settingsElement != null)
            {
                try
                {
                    var settings = JObject.Parse(settingsElement.InnerText);
                    // Only a literal true LegacyMode triggers the change. False, null or missing
                    // leaves the stored settings text untouched and gives no warning, because
                    // nothing is written back in that case.
                    if (settings["LegacyMode"]?.Value<bool?>() == true)
                    {
                        // The key is removed rather than set to false.
                        settings.Remove("LegacyMode");
                        settingsElement.InnerText = settings.ToString();
                        MigrationUtils.OperationWarning(serializationContext, operation,
                            "A bug regarding the scaling has been fixed. Results may differ.");
                    }
                }
                catch
                {
                    // Unparsable settings are emptied here, even though this pass would otherwise
                    // leave them alone.
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }

    private void MigrateTracking(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        var oldOperations = MigrationUtils.GetOperationsByTypeId(xmlDocument,
            "calnera.analysis.tracking.AssignmentTracker");
        foreach (var operation in oldOperations)
        {
            // Each assignment tracker is renamed to Tracking before its settings are parsed, so
            // the rename survives a parse failure.
            operation.SetAttribute("type-id", "calnera.analysis.tracking.Tracking");
            var settingsElement = operation.SelectSingleNode("settings");
            if (settingsElement != null)
            {
                try
                {
                    var settings = JObject.Parse(settingsElement.InnerText);
                    // UseBoundingBoxForFeatures is dropped with no substitute. Every renamed
                    // tracker whose settings parse gets the warning.
                    settings.Remove("UseBoundingBoxForFeatures");
                    settingsElement.InnerText = settings.ToString();
                    MigrationUtils.OperationWarning(serializationContext, operation,
                        "The center calculation has changed. Results may differ.");
                }
                catch
                {
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }

    #region Filter Operation

    /// <summary>
    /// These six passes cover the retired calnera.analysis.filter.* type ids, and each turns one
    /// legacy filter family into a voxel operation. MigrateFilterIntensity and
    /// MigrateFilterMultiply both scan calnera.analysis.filter.Intensity. The first skips entries
    /// whose FilterId is MultiplyFilter and leaves their type id unchanged, so the second still
    /// finds them.
    /// </summary>
    private void MigrateFilterOperation(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        MigrateFilterBackgroundCorrection(xmlDocument, serializationContext);
        MigrateFilterDenoising(xmlDocument, serializationContext);
        MigrateFilterEdgeDetection(xmlDocument, serializationContext);
        MigrateFilterIntensity(xmlDocument, serializationContext);
        MigrateFilterMorphology(xmlDocument, serializationContext);
        MigrateFilterMultiply(xmlDocument, serializationContext);
    }

    private void MigrateFilterBackgroundCorrection(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        // The pixel size is read from the document only when a case needs it, and is then cached
        // for the rest of the pass. A failed read throws inside the try and sends that operation
        // to the catch block, and the next operation tries again.
        PixelSize? pixelSize = null;

        // The legacy type id contains a space and must match exactly.
        var oldOperations = MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.filter.Background Correction");
        foreach (var operation in oldOperations)
        {
            // The rename happens before parsing, so operations whose settings fail to parse still
            // end up as the new BackgroundCorrection, with empty settings.
            operation.SetAttribute("type-id", "calnera.analysis.voxel.BackgroundCorrection");
            if (operation.SelectSingleNode("settings") is XmlElement settingsElement)
            {
                try
                {
                    var settings = JObject.Parse(settingsElement.InnerText);
                    // A missing Properties key gives a null array here. That only throws in the
                    // cases that index into it.
                    var properties = (JArray)settings["Properties"]!;
                    // The settings are rebuilt from scratch. Only the keys set below reach the new
                    // operation, so FilterId and Properties are dropped.
                    var newProperties = new JObject();
                    var filterId = (string)settings["FilterId"]!;
                    switch (filterId)
                    {
                        case "calnera.itkbridge.filters.AdaptiveBackgroundSubtractFilter":
                            {
                                if (!pixelSize.HasValue)
                                    pixelSize = MigrationUtils.ExtractPixelSize(xmlDocument);
                                // The stored value is scaled by twice the smaller lateral pixel
                                // size. Example: pixel size 0.5 by 0.4 and stored value 5 give
                                // BlurDiameter 0.4 * 2.0 * 5 = 4.
                                var smallestSpatial = Math.Min(pixelSize.Value.X, pixelSize.Value.Y);
                                newProperties["CorrectionMethod"] = "Automatic";
                                newProperties["BlurDiameter"] = smallestSpatial * 2.0 * ToDouble(properties[0]);
                                newProperties["ConstantInput"] = false;
                                break;
                            }
                        case "calnera.itkbridge.filters.BackgroundSubtractFilter":
                            {
                                newProperties["CorrectionMethod"] = "Manual";
                                newProperties["Threshold"] = ToDouble(properties[0]);
                                newProperties["ConstantInput"] = true;
                                break;
                            }
                        case "calnera.itkbridge.filters.ThresholdBackgroundSubtractFilter":
                            {
                                newProperties["CorrectionMethod"] = "Automatic";
                                // The stored mode string goes through TranslateThresholder, so "1"
                                // becomes Li and an unrecognised code becomes Otsu.
                                newProperties["Thresholder"] = TranslateThresholder((string)properties[0]!);
                                newProperties["ConstantInput"] = true;
                                break;
                            }
                        // An unknown FilterId adds no method-specific keys. The common keys below
                        // are still written and the warning is still given.
                        default:
                            break;
                    }
                    // Output handling is carried over as stored under the same three key names.
                    newProperties["OutputMode"] = settings["OutputMode"];
                    newProperties["OutputFilePath"] = settings["OutputFilePath"];
                    newProperties["CreateNewChannels"] = settings["CreateNewChannels"];
                    // The remaining keys are fixed values applied to every migrated operation,
                    // whatever the legacy filter was.
                    newProperties["MaintainColorRange"] = true;
                    newProperties["PreparationRange"] = "Plane";
                    newProperties["SubtractionType"] = "PreserveBright";
                    newProperties["BackgroundCorrectionAveragingMode"] = "SinglePlane";
                    settingsElement.InnerText = newProperties.ToString();
                    MigrationUtils.OperationWarning(serializationContext, operation,
                        "The operation has been replaced by a new tiling invariant and pixel size aware version. " +
                        "Results may differ.");
                }
                catch
                {
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }

    private void MigrateFilterDenoising(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        // The pixel size is cached across the loop, as in the background correction pass.
        PixelSize? pixelSize = null;

        var oldOperations = MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.filter.Denoising");
        foreach (var operation in oldOperations)
        {
            operation.SetAttribute("type-id", "calnera.analysis.voxel.Denoising");
            if (operation.SelectSingleNode("settings") is XmlElement settingsElement)
            {
                try
                {
                    // Here the pixel size is fetched for every operation, before parsing. A
                    // document without a readable pixel size therefore sends each denoising
                    // operation to the catch block after its rename.
                    if (!pixelSize.HasValue)
                        pixelSize = MigrationUtils.ExtractPixelSize(xmlDocument);
                    var smallestSpatial = Math.Min(pixelSize.Value.X, pixelSize.Value.Y);
                    // New operation is "Z Aware". Old one was not. Preserve that result.
                    pixelSize = new PixelSize(pixelSize.Value.X, pixelSize.Value.Y, pixelSize.Value.X);
                    // The Z replacement just above stays in the cached value, so later operations
                    // reuse it. Repeating the replacement changes nothing, because X and Y are
                    // kept.
                    var settings = JObject.Parse(settingsElement.InnerText);
                    var properties = (JArray)settings["Properties"]!;
                    var newProperties = new JObject();
                    // Plane-wise processing is forced for every migrated denoising operation.
                    newProperties["PerformPlaneWise"] = true;
                    newProperties["OutputMode"] = settings["OutputMode"];
                    newProperties["OutputFilePath"] = settings["OutputFilePath"];
                    newProperties["CreateNewChannels"] = settings["CreateNewChannels"];
                    // An unknown FilterId matches no case and leaves only the four common keys,
                    // with no Method.
                    switch ((string)settings["FilterId"]!)
                    {
                        case "calnera.itkbridge.filters.MeanFilter":
                            {
                                newProperties["Method"] = "Mean";
                                // Example: pixel size 0.25 by 0.3 and stored value 4 give Diameter
                                // 0.25 * 2 * 4 = 2. The median, Gaussian and restoration cases use
                                // the same formula.
                                newProperties["Diameter"] = smallestSpatial * 2 * ToDouble(properties[0]);
                                break;
                            }
                        case "calnera.itkbridge.filters.MedianFilter":
                            {
                                newProperties["Method"] = "Median";
                                newProperties["Diameter"] = smallestSpatial * 2 * ToDouble(properties[0]);
                                break;
                            }
                        case "calnera.itkbridge.filters.BilateralFilter":
                            {
                                newProperties["Method"] = "Bilateral";
                                // Bilateral passes smallest * (2 * r - 1), together with the
                                // Z-adjusted pixel size, to LegacyDiameterToDiameterOverSigma. For
                                // example, smallest 0.5 and r = 3 pass 0.5 * 5 = 2.5.
                                newProperties["Diameter"] = MigrationUtils.LegacyDiameterToDiameterOverSigma(
                                    smallestSpatial * (2 * ToDouble(properties[0]) - 1), pixelSize.Value);
                                // The second legacy property is copied unscaled as IntensityRange.
                                newProperties["IntensityRange"] = ToDouble(properties[1]);
                                break;
                            }
                        case "calnera.itkbridge.filters.DiscreteGaussianFilter":
                            {
                                newProperties["Method"] = "DiscreteGaussian";
                                newProperties["Diameter"] = smallestSpatial * 2 * ToDouble(properties[0]);
                                break;
                            }
                        // Three legacy filter ids collapse into the single CurvatureFlow method
                        // and share one conversion.
                        case "calnera.itkbridge.filters.CurvatureFlowFilter":
                        case "calnera.itkbridge.filters.GradientAnisotropicDiffusionFilter":
                        case "calnera.itkbridge.filters.CurvatureAnisotropicDiffusionFilter":
                            {
                                newProperties["Method"] = "CurvatureFlow";
                                newProperties["Diameter"] = smallestSpatial * 2 * ToDouble(properties[0]);
                                // TimeStep is eight times the stored value, so 0.0625 becomes 0.5.
                                // The RestorationFilter case below copies its time step unscaled.
                                newProperties["TimeStep"] = 8.0 * ToDouble(properties[1]);
                                break;
                            }
                        case "calnera.itkbridge.filters.RestorationFilter":
                            {
                                newProperties["Method"] = "ParticleEnhancement";
                                newProperties["Diameter"] = smallestSpatial * 2 * ToDouble(properties[0]);
                                newProperties["TimeStep"] = ToDouble(properties[1]);
                                break;
                            }
                    }
                    settingsElement.InnerText = newProperties.ToString();
                    MigrationUtils.OperationWarning(serializationContext, operation,
                        "The operation has been replaced by a new tiling invariant and pixel size aware version. " +
                        "Results may differ.");
                }
                catch
                {
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }

    private void MigrateFilterEdgeDetection(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        PixelSize? pixelSize = null;
        PixelType pixelType = (PixelType)(-1);
        // The legacy type id contains a space and is matched literally.
        var oldOperations = MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.filter.Edge Detection");
        foreach (var operation in oldOperations)
        {
            // Operations without a settings element are skipped entirely here and keep their
            // legacy type id. The denoising and background passes, by contrast, rename first.
            if (operation.SelectSingleNode("settings") is XmlElement settingsElement)
            {
                try
                {
                    var settings = JObject.Parse(settingsElement.InnerText);
                    // Automatic Canny just provided the thresholds which we do automatically anyway
                    if ((string)settings["FilterId"]! == "calnera.itkbridge.filters.AutomaticCannyFilter")
                        continue;
                    // The rename comes only after the FilterId check above, and operations stopped
                    // by its continue keep their legacy type id and settings. A parse failure
                    // before this line also keeps the legacy id, while the catch block still
                    // empties the settings.
                    operation.SetAttribute("type-id", "calnera.analysis.voxel.EdgeDetection");
                    // The pixel size is cached for the pass and read only once a non-skipped
                    // operation needs it.
                    if (!pixelSize.HasValue)
                        pixelSize = MigrationUtils.ExtractPixelSize(xmlDocument);
                    var smallestSpatial = Math.Min(pixelSize.Value.X, pixelSize.Value.Y);
                    // New operation is "Z Aware". Old one was not. Preserve that result.
                    pixelSize = new PixelSize(pixelSize.Value.X, pixelSize.Value.Y, pixelSize.Value.X);
                    var properties = (JArray)settings["Properties"]!;
                    // This flag chooses between the two warning texts at the end.
                    bool warnAboutLegacyDetection = false;
                    var newProperties = new JObject();
                    // Plane-wise processing is forced, as in the denoising pass.
                    newProperties["PerformPlaneWise"] = true;
                    // New operation preserves the color range. Old one did not. Preserve that result.
                    newProperties["MaintainColorRange"] = true;
                    newProperties["OutputMode"] = settings["OutputMode"];
                    newProperties["OutputFilePath"] = settings["OutputFilePath"];
                    newProperties["CreateNewChannels"] = settings["CreateNewChannels"];
                    switch ((string)settings["FilterId"]!)
                    {
                        case "calnera.itkbridge.filters.CannyFilter":
                            newProperties["Method"] = "Canny";
                            newProperties["Diameter"] = MigrationUtils.LegacyDiameterToDiameterOverSigma(
                                smallestSpatial * (2 * ToDouble(properties[0]) - 1), pixelSize.Value);
                            // Both Canny thresholds are copied unscaled from the second and third
                            // legacy properties.
                            newProperties["LowerThreshold"] = ToDouble(properties[1]);
                            newProperties["UpperThreshold"] = ToDouble(properties[2]);
                            break;
                        case "calnera.itkbridge.filters.AutomaticCannyFilter":
                            {
                                if (pixelType == (PixelType)(-1))
                                    pixelType = MigrationUtils.ExtractPixelType(xmlDocument);
                                newProperties["Method"] = "Canny";
                                newProperties["Diameter"] = MigrationUtils.LegacyDiameterToDiameterOverSigma(
                                    smallestSpatial * (2 * ToDouble(properties[0]) - 1), pixelSize.Value);
                                var ti = pixelType.Info();
                                double lowerThreshold = ToDouble(properties[2]) / 0.66;
                                double upperThreshold = ToDouble(properties[3]) / 1.33;
                                switch (ti.ComponentType)
                                {
                                    case PixelType.ComponentUint8:
                                        lowerThreshold *= 38.25;
                                        upperThreshold *= 76.5;
                                        break;
                                    case PixelType.ComponentUint16:
                                        lowerThreshold *= 9830.25;
                                        upperThreshold *= 19660.5;
                                        break;
                                    case PixelType.ComponentUint32:
                                        lowerThreshold *= 644245094.25;
                                        upperThreshold *= 1288490188.5;
                                        break;
                                    case PixelType.ComponentFloat64:
                                        lowerThreshold = 0.15;
                                        upperThreshold = 0.3;
                                        break;
                                }
                                newProperties["LowerThreshold"] = lowerThreshold;
                                newProperties["UpperThreshold"] = upperThreshold;
                                warnAboutLegacyDetection = true;
                                break;
                            }
                        // GradientMagnitude carries over only the diameter, converted like the
                        // Canny case.
                        case "calnera.itkbridge.filters.GradientMagnitudeRecursiveGaussianFilter":
                            newProperties["Method"] = "GradientMagnitude";
                            newProperties["Diameter"] = MigrationUtils.LegacyDiameterToDiameterOverSigma(
                                smallestSpatial * (2 * ToDouble(properties[0]) - 1), pixelSize.Value);
                            break;
                        // Sobel carries no parameters over, and its Properties are ignored.
                        case "calnera.itkbridge.filters.SobelFilter":
                            newProperties["Method"] = "Sobel";
                            break;
                    }
                    settingsElement.InnerText = newProperties.ToString();
                    // The first branch uses the text for a removed filter mapped to its best fit,
                    // and the second the usual replacement text.
                    if (warnAboutLegacyDetection)
                    {
                        MigrationUtils.OperationWarning(serializationContext, operation,
                            "The operation has been removed, the best fit is used. " +
                            "Results may differ.");
                    }
                    else
                    {
                        MigrationUtils.OperationWarning(serializationContext, operation,
                            "The operation has been replaced by a new tiling invariant and pixel size aware version. " +
                            "Results may differ.");
                    }
                }
                catch
                {
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }

    private void MigrateFilterIntensity(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        PixelSize? pixelSize = null;

        var oldOperations = MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.filter.Intensity");
        foreach (var operation in oldOperations)
        {
            // Operations without settings keep their legacy type id here, because every rename
            // happens inside the switch.
            if (operation.SelectSingleNode("settings") is XmlElement settingsElement)
            {
                try
                {
                    var settings = JObject.Parse(settingsElement.InnerText);
                    var properties = (JArray)settings["Properties"]!;
                    var newProperties = new JObject();
                    // The common keys are set before the switch, for every case, whether it then
                    // maps to Invert, Normalization or Threshold.
                    newProperties["MaintainColorRange"] = true;
                    newProperties["PreparationRange"] = "TimePoint";
                    newProperties["PerformPlaneWise"] = true;
                    newProperties["OutputMode"] = settings["OutputMode"];
                    newProperties["OutputFilePath"] = settings["OutputFilePath"];
                    newProperties["CreateNewChannels"] = settings["CreateNewChannels"];
                    switch ((string)settings["FilterId"]!)
                    {
                        case "calnera.itkbridge.filters.InvertFilter":
                            operation.SetAttribute("type-id", "calnera.analysis.voxel.Invert");
                            // No special settings due to range preservation.
                            break;
                        case "calnera.itkbridge.filters.AdaptiveHistogramEqualizationFilter":
                            if (!pixelSize.HasValue)
                                pixelSize = MigrationUtils.ExtractPixelSize(xmlDocument);
                            var smallestSpatial = Math.Min(pixelSize.Value.X, pixelSize.Value.Y);
                            operation.SetAttribute("type-id", "calnera.analysis.voxel.Normalization");
                            newProperties["Method"] = "AdaptiveHistogram";
                            // Example: smallest pixel size 0.2 and stored value 10 give Diameter
                            // 0.2 * 2.0 * 10 = 4.
                            newProperties["Diameter"] = smallestSpatial * 2.0 * ToDouble(properties[0]);
                            newProperties["Contrast"] = ToDouble(properties[1]);
                            // Sharpness inverts the stored value, so 0.3 becomes 0.7.
                            newProperties["Sharpness"] = 1.0 - ToDouble(properties[2]);
                            break;
                        case "calnera.itkbridge.filters.SigmoidFilter":
                            operation.SetAttribute("type-id", "calnera.analysis.voxel.Normalization");
                            newProperties["Method"] = "Sigmoid";
                            newProperties["Difference"] = ToDouble(properties[0]);
                            newProperties["Mean"] = ToDouble(properties[1]);
                            break;
                        case "calnera.itkbridge.filters.NormalizeFilter":
                            operation.SetAttribute("type-id", "calnera.analysis.voxel.Normalization");
                            newProperties["Method"] = "Simple";
                            break;
                        case "calnera.itkbridge.filters.LocalThresholdFilter":
                            if (!pixelSize.HasValue)
                                pixelSize = MigrationUtils.ExtractPixelSize(xmlDocument);
                            // smallestSpatial was declared in the AdaptiveHistogram section.
                            // Switch sections share one scope, so this line only assigns it.
                            smallestSpatial = Math.Min(pixelSize.Value.X, pixelSize.Value.Y);
                            operation.SetAttribute("type-id", "calnera.analysis.voxel.Threshold");
                            newProperties["Method"] = "MeanVarianceLocal";
                            newProperties["Diameter"] = smallestSpatial * 2.0 * ToDouble(properties[0]);
                            // Thinning maps the stored value linearly: -1 gives 0, 0 gives 0.5 and
                            // 1 gives 1.
                            newProperties["Thinning"] = 0.5 * (ToDouble(properties[1]) + 1.0);
                            newProperties["LocalThreshold"] = ToDouble(properties[2]);
                            // ToBool turns a null token into false. An index past the end of the
                            // array throws, though, and sends the operation to the catch block.
                            newProperties["Binarize"] = ToBool(properties[3]);
                            newProperties["BrightObjects"] = true;
                            break;
                        case "calnera.itkbridge.filters.ThresholdFilter":
                            operation.SetAttribute("type-id", "calnera.analysis.voxel.Threshold");
                            newProperties["Method"] = "Range";
                            newProperties["Binarize"] = ToBool(properties[0]);
                            newProperties["LowerThreshold"] = ToDouble(properties[1]);
                            newProperties["UpperThreshold"] = ToDouble(properties[2]);
                            break;
                        case "calnera.itkbridge.filters.AutomaticThresholdFilter":
                            operation.SetAttribute("type-id", "calnera.analysis.voxel.Threshold");
                            newProperties["Method"] = "Auto";
                            newProperties["Binarize"] = ToBool(properties[0]);
                            // Codes 1, 2 and 4 pick Li, Otsu and Yen, and any other value,
                            // including null, picks Huang. This differs from TranslateThresholder,
                            // which maps 0 to Huang and falls back to Otsu.
                            switch ((string)properties[1]!)
                            {
                                case "1":
                                    newProperties["ThresholdType"] = "Li";
                                    break;
                                case "2":
                                    newProperties["ThresholdType"] = "Otsu";
                                    break;
                                case "4":
                                    newProperties["ThresholdType"] = "Yen";
                                    break;
                                default:
                                    newProperties["ThresholdType"] = "Huang";
                                    break;
                            }
                            newProperties["BrightObjects"] = ToBool(properties[2]);
                            break;
                        // The continue inside the switch moves on to the next operation of the
                        // foreach. MultiplyFilter entries therefore keep both their legacy type id
                        // and their settings for MigrateFilterMultiply.
                        case "calnera.itkbridge.filters.MultiplyFilter":
                            // Special handling that results in multiple operations
                            continue;
                    }
                    settingsElement.InnerText = newProperties.ToString();
                    MigrationUtils.OperationWarning(serializationContext, operation,
                        "The operation has been replaced by a new tiling invariant and pixel size aware version. " +
                        "Results may differ.");
                }
                catch
                {
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }

    private void MigrateFilterMorphology(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        PixelSize? pixelSize = null;

        var oldOperations = MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.filter.Morphology");
        foreach (var operation in oldOperations)
        {
            if (operation.SelectSingleNode("settings") is XmlElement settingsElement)
            {
                try
                {
                    var settings = JObject.Parse(settingsElement.InnerText);
                    // We cannot match to our operations, but only a single filter used it.
                    if ((string)settings["FilterId"]! == "calnera.itkbridge.filters.GrayscaleFillHoleFilter")
                        continue;
                    // GrayscaleFillHoleFilter operations stopped at the continue above and keep
                    // their legacy type id and settings. All others are renamed here, after a
                    // successful parse.
                    operation.SetAttribute("type-id", "calnera.analysis.voxel.Morphology");
                    // Every case below needs the pixel size, so it is fetched for any non-skipped
                    // operation and then cached.
                    if (!pixelSize.HasValue)
                        pixelSize = MigrationUtils.ExtractPixelSize(xmlDocument);
                    var properties = (JArray)settings["Properties"]!;
                    var newProperties = new JObject();
                    newProperties["PerformPlaneWise"] = true;
                    newProperties["OutputMode"] = settings["OutputMode"];
                    newProperties["OutputFilePath"] = settings["OutputFilePath"];
                    newProperties["CreateNewChannels"] = settings["CreateNewChannels"];
                    switch ((string)settings["FilterId"]!)
                    {
                        case "calnera.itkbridge.filters.WhiteTopHatTransformFilter":
                            newProperties["Method"] = "PreserveBright";
                            // The first property picks the structuring element: true gives Box,
                            // while false or null gives Ball.
                            newProperties["Shape"] = ToBool(properties[0]) ? "Box" : "Ball";
                            // Radius is the smaller of the two scaled lateral radii. Example:
                            // pixel size 0.5 by 0.25 with stored radii 4 and 6 gives min(2.0, 1.5)
                            // = 1.5. The next three cases use the same formula.
                            newProperties["Radius"] = Math.Min(pixelSize.Value.X * ToDouble(properties[1]),
                                                               pixelSize.Value.Y * ToDouble(properties[2]));
                            break;
                        case "calnera.itkbridge.filters.BlackTopHatTransformFilter":
                            newProperties["Method"] = "PreserveDark";
                            newProperties["Shape"] = ToBool(properties[0]) ? "Box" : "Ball";
                            newProperties["Radius"] = Math.Min(pixelSize.Value.X * ToDouble(properties[1]),
                                                               pixelSize.Value.Y * ToDouble(properties[2]));
                            break;
                        case "calnera.itkbridge.filters.BeucherGradientFilter":
                            newProperties["Method"] = "BeucherGradient";
                            newProperties["Shape"] = ToBool(properties[0]) ? "Box" : "Ball";
                            newProperties["Radius"] = Math.Min(pixelSize.Value.X * ToDouble(properties[1]),
                                                               pixelSize.Value.Y * ToDouble(properties[2]));
                            break;
                        case "calnera.itkbridge.filters.SelfComplementaryTopHatTransformFilter":
                            newProperties["Method"] = "PreserveDarkAndBright";
                            newProperties["Shape"] = ToBool(properties[0]) ? "Box" : "Ball";
                            newProperties["Radius"] = Math.Min(pixelSize.Value.X * ToDouble(properties[1]),
                                                               pixelSize.Value.Y * ToDouble(properties[2]));
                            break;
                        case "calnera.itkbridge.filters.MorphologyFilter":
                            // Codes 1 to 3 map to Dilation, Opening and Closing. Any other value,
                            // including null, gives Erosion.
                            switch((string)properties[0]!)
                            {
                                case "1":
                                    newProperties["Method"] = "Dilation";
                                    break;
                                case "2":
                                    newProperties["Method"] = "Opening";
                                    break;
                                case "3":
                                    newProperties["Method"] = "Closing";
                                    break;
                                default:
                                    newProperties["Method"] = "Erosion";
                                    break;
                            }
                            newProperties["Shape"] = "Ball";
                            // Here a single stored radius is scaled by the smaller pixel size, so
                            // 0.5 by 0.25 with 4 gives 1.0. The shape is always Ball.
                            newProperties["Radius"] = Math.Min(pixelSize.Value.X, pixelSize.Value.Y) * ToDouble(properties[1]);
                            break;
                    }
                    settingsElement.InnerText = newProperties.ToString();
                    MigrationUtils.OperationWarning(serializationContext, operation,
                        "The operation has been replaced by a new tiling invariant and pixel size aware version. " +
                        "Results may differ.");
                }
                catch
                {
                    settingsElement.InnerText = string.Empty;
                    MigrationUtils.OperationError(serializationContext, operation,
                        "The settings could not be loaded, using defaults.");
                }
            }
        }
    }
    
    private void MigrateFilterMultiply(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
        // These locals are shared across the whole pass by ref. The two sets go to every
        // CreateOperationClone call, and the id mapping is created on first need by
        // GetOutputAsJArrayString.
        ISet<string>? referencedInputs = null, referencedOutputs = null;
        IDictionary<string, string>? outputChannelIdMapping = null;
        // This is the same legacy type id as in MigrateFilterIntensity. Only entries whose
        // FilterId is still MultiplyFilter are handled here.
        var oldOperations = MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.filter.Intensity");
        foreach (var operation in oldOperations)
        {
            var settings = operation.SelectSingleNode("settings") as XmlElement;
            var inputs = operation.SelectSingleNode("inputs");
            var outputs = operation.SelectSingleNode("outputs");
            // An operation needs both settings and inputs. Outputs are optional and are created
            // below if a split needs them.
            if (settings != null && inputs != null)
            {
                try
                {
                    var parsedSettings = JObject.Parse(settings.InnerText);
                    // Any other FilterId is skipped with its settings unchanged.
                    if ((string)parsedSettings["FilterId"]! != "calnera.itkbridge.filters.MultiplyFilter")
                        continue;
                    var properties = (JArray)parsedSettings["Properties"]!;
                    var newProperties = new JObject();
                    // The factor from the first property becomes a constant ImageMath multiply
                    // without rescaling: RescaleType None, RescaleFactor 1 and RescaleOffset 0.
                    newProperties["CalculationsMode"] = "Constant";
                    newProperties["CalculationType"] = "Multiply";
                    newProperties["Constant"] = ToDouble(properties[0]);
                    newProperties["Reference"] = "Relative";
                    newProperties["ReferenceOffset"] = 0;
                    newProperties["RescaleType"] = "None";
                    newProperties["RescaleOffset"] = 0;
                    newProperties["RescaleFactor"] = 1;
                    newProperties["MaintainColorRange"] = true;
                    newProperties["OutputMode"] = parsedSettings["OutputMode"];
                    newProperties["OutputFilePath"] = parsedSettings["OutputFilePath"];
                    newProperties["CreateNewChannels"] = parsedSettings["CreateNewChannels"];
                    // The type and settings are rewritten before the channel split. A failure
                    // after this point reaches the catch block with both already changed.
                    operation.SetAttribute("type-id", "calnera.analysis.voxel.ImageMath");
                    settings.InnerText = newProperties.ToString();
                    // Inputs and outputs hold a JSON array whose first entry carries a Channels
                    // array, and only that first entry is read. A Channels value that is not an
                    // array gives null, which throws at the Count check below.
                    var inputChannels = JArray.Parse(inputs.InnerText)[0]["Channels"] as JArray;
                    var outputChannels = outputs != null
                        ? JArray.Parse(outputs.InnerText)[0]["Channels"] as JArray
                        : null;
                    // With a single input channel the operation stays single and its inputs and
                    // outputs keep their stored text. Example with three input channels a, b and
                    // c: the original keeps a, and two clones placed right after it take b and c
                    // in that order.
                    if (inputChannels!.Count > 1)
                    {
                        // We need to create more operations, one for each remaining input channel.
                        inputs.InnerText = GetInputAsJArrayString(inputChannels, 0);
                        // An operation with no outputs element gets an empty one appended, so
                        // there is somewhere to write its rebuilt outputs. This happens before any
                        // clone is made.
                        if (outputs == null)
                        {
                            outputs = xmlDocument.CreateNode(XmlNodeType.Element, "outputs", "");
                            operation.AppendChild(outputs);
                        }
                        // For index 0 the old and new ids both come from the original operation,
                        // so no mapping entry is added.
                        outputs.InnerText = GetOutputAsJArrayString(outputChannels, operation, operation, inputChannels, 0, ref outputChannelIdMapping);
                        // Each clone is inserted after the previous one, which keeps the clones in
                        // channel order directly behind the original.
                        var lastClone = operation;
                        for (var i = 1; i < inputChannels.Count; i++)
                        {
                            // The clone is made from the already rewritten operation, so it is
                            // built from its ImageMath type id and settings. Its inputs and
                            // outputs are then replaced with channel i.
                            var newOperation = MigrationUtils.CreateOperationClone(xmlDocument, operation, ref referencedInputs, ref referencedOutputs);
                            var newInputs = newOperation.SelectSingleNode("inputs");
                            var newOutputs = newOperation.SelectSingleNode("outputs");
                            newInputs!.InnerText = GetInputAsJArrayString(inputChannels, i);
                            // The original operation is passed as the source of the old id, so
                            // output i of the original maps to output 0 of this clone.
                            newOutputs!.InnerText = GetOutputAsJArrayString(outputChannels, operation, newOperation, inputChannels, i, ref outputChannelIdMapping);
                            operation.ParentNode!.InsertAfter(newOperation, lastClone);
                            lastClone = newOperation;
                        }
                    }
                    MigrationUtils.OperationWarning(serializationContext, operation,
                        "The operation has been replaced by a new version. " +
                        "Results may differ.");
                }
                catch
                {
                    // Unlike the other passes, this catch block leaves the settings text as it
                    // stands, and its message does not mention defaults.
                    MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded.");
                }
            }
        }
        // Remapping runs once, after all operations, and only when some output id actually moved.
        // The whole document and the collected mapping go to MigrationUtils.RemapInputChannels.
        if (outputChannelIdMapping != null)
        {
            MigrationUtils.RemapInputChannels(xmlDocument, outputChannelIdMapping);
        }
    }

    /// <summary>
    /// Builds the inputs JSON for one channel as [{"Channels": [inputChannels[index]]}]. An index
    /// past the end of the array throws.
    /// </summary>
    private string GetInputAsJArrayString(JArray inputChannels, int index)
    {
        var inputChildren = new JArray();
        inputChildren.Add(inputChannels[index]);
        var inputChildrenEntry = new JObject();
        inputChildrenEntry["Channels"] = inputChildren;
        return new JArray() { inputChildrenEntry }.ToString();
    }

    /// <summary>
    /// Returns the outputs JSON for channel index as owned by newOperation and records how the
    /// legacy output id changes. Example: original id 7 and clone id 12 at index 2 map 7.0.2 to
    /// 12.0.0. For the original at index 0, 7.0.0 equals itself and nothing is recorded.
    /// </summary>
    private string GetOutputAsJArrayString(JArray? outputChannels, XmlElement oldOperation, XmlElement newOperation,
        JArray inputChannels, int index, ref IDictionary<string, string>? outputChannelIdMapping)
    {
        var oldId = $"{oldOperation.GetAttribute("id")}.0.{index}";
        var newId = $"{newOperation.GetAttribute("id")}.0.0";
        if (oldId != newId)
        {
            // The mapping is created at the first differing id, so a null mapping afterwards means
            // nothing needs remapping. A repeated old id overwrites its earlier entry.
            outputChannelIdMapping ??= new Dictionary<string, string>();
            outputChannelIdMapping[oldId] = newId;
        }
        var outputChildren = new JArray();
        // Without stored outputs, a channel entry is built from the input channel with keys v, id,
        // p, n and a. p is taken from the input channel's id and n from the operation's name
        // attribute.
        if (outputChannels == null)
        {
            var channel = inputChannels[index];
            var replacement = new JObject();
            replacement["v"] = 1;
            replacement["id"] = newId;
            replacement["p"] = channel["id"];
            replacement["n"] = newOperation.GetAttribute("name");
            replacement["a"] = true;
            outputChildren.Add(replacement);
        }
        else
        {
            // The stored output entry is edited in place, so the outputChannels array passed in
            // keeps the new id. An index past the stored outputs throws, which ends up in the
            // caller's catch block.
            outputChannels[index]["id"] = newId;
            outputChildren.Add(outputChannels[index]);
        }
        var outputChildrenEntry = new JObject();
        outputChildrenEntry["Channels"] = outputChildren;
        return new JArray() { outputChildrenEntry }.ToString();
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Null or missing tokens give defaultValue. A value that Value&lt;bool?&gt; cannot convert
    /// throws, which the calling migration's catch block handles.
    /// </summary>
    private bool ToBool(JToken? value, bool defaultValue = false)
    {
        return value?.Value<bool?>() ?? defaultValue;
    }

    /// <summary>
    /// Missing or null tokens read as 0.0, so a null size parameter yields 0 in the formulas above.
    /// For example, the mean filter case then gets Diameter 0.
    /// </summary>
    private double ToDouble(JToken? value)
    {
        return value?.Value<double?>() ?? 0.0;
    }

    /// <summary>
    /// Maps legacy threshold mode codes: "0" gives Huang, "1" Li and "4" Yen. Every other string,
    /// including "2" and null, gives Otsu.
    /// </summary>
    private string TranslateThresholder(string mode)
    {
        switch(mode)
        {
            case "0":
                return "Huang";
            case "1":
                return "Li";
            case "4":
                return "Yen";
            default:
                return "Otsu";
        }
    }

    #endregion
}
