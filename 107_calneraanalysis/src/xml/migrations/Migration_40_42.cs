/*
 * Upgrades a serialized analysis pipeline in place, from the layout registered as Version4_0 to
 * the one reported as Version4_2. Run calls one private migrator per operation family. Each
 * migrator finds operation elements by type-id through MigrationUtils and sometimes rewrites that
 * type-id. It then reads the old XML attributes, child elements or JSON text and replaces the
 * settings element's content with JSON whose enum integers the small Translate helpers turn into
 * names. A settings block that cannot be read is cleared and reported as an error on its
 * operation. Migrators for operations that can compute in 3D OR into a shared requiresPlanewise
 * flag, which Run combines with the selection's single-plane result to decide on one final
 * warning.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.xml.migrations
{
  /// <summary>
  /// Holds no fields, so all state lives in locals of Run and in the ref and out parameters it
  /// hands to the migrators; nothing carries over between two calls of Run.
  /// </summary>
  class Migration_40_42 : PipelineMigration
  {
    /// <summary>
    /// Passes Version4_0 to the base class, the counterpart of the Version4_2 that Run writes to
    /// newVersion.
    /// </summary>
    public Migration_40_42() : base(SerializationContext.Version4_0)
    {
    }

    /// <summary>
    /// Changes xmlDocument in place. Each migrator catches its own parse failures per operation, so
    /// one damaged operation is reported and skipped without stopping the others. newVersion is set
    /// to Version4_2 once the last migrator has returned.
    /// </summary>
    public override void Run(XmlDocument xmlDocument, SerializationContext serializationContext, out Version newVersion)
    {
      // Becomes true once any migrated operation is found to compute in 3D rather than plane by
      // plane. The migrators only OR into this ref value, so none of them can clear it again.
      bool requiresPlanewise = false;

      // Runs first because its out value, together with requiresPlanewise, gates the warning at
      // the end. When there are several selection operations, the value left by the last
      // successful one is what Run sees.
      MigrateSelection(xmlDocument, serializationContext, out var selectionRunsOnSinglePlane);

      // Image-to-image operations. Several of these migrators rename legacy type-ids, and each
      // pass only sees the type-ids it queries itself at the moment it runs.
      Migrate2DFilter(xmlDocument, serializationContext);
      MigrateBackgroundCorrection(xmlDocument, serializationContext);
      MigrateDenoising(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateDLReconstruction(xmlDocument, serializationContext);
      MigrateEdgeDetection(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateImageMath(xmlDocument, serializationContext);
      MigrateInvert(xmlDocument, serializationContext);
      MigrateMatlablVoxel(xmlDocument, serializationContext);
      MigrateMembraneEnhancement(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateMLFilter(xmlDocument, serializationContext);
      MigrateMorphology(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateNormalization(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateObjectMask(xmlDocument, serializationContext);
      MigrateObjectnessMeasure(xmlDocument, serializationContext, ref requiresPlanewise);
      MigratePythonVoxel(xmlDocument, serializationContext);
      MigrateRestrictedDistanceMap(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateThreshold(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateVoxelResult(xmlDocument, serializationContext);

      // Segmentation operations. BlobFinder only inspects its settings to feed requiresPlanewise
      // and rewrites nothing.
      MigrateBlobFinder(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateDLSegmentation(xmlDocument, serializationContext);
      MigrateImport(xmlDocument, serializationContext);
      MigrateLabelImageThresholdSegmenter(xmlDocument, serializationContext);
      MigrateMachineLearningSegmenter(xmlDocument, serializationContext);
      MigrateMatlabSegmentation(xmlDocument, serializationContext);
      MigrateMembraneWatershedSegmenter(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateNeuronTracer(xmlDocument, serializationContext);
      MigratePythonSegmentation(xmlDocument, serializationContext);
      MigrateRGBThresholdSegmenter(xmlDocument, serializationContext);
      MigrateSeededRegionGrowing(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateSimpleWatershedSegmenter(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateThresholdSegmenter(xmlDocument, serializationContext, ref requiresPlanewise);

      // Operations on existing objects. Of this group only RegionGrowing contributes to
      // requiresPlanewise.
      MigrateDistances(xmlDocument, serializationContext);
      MigrateFeatureFilter(xmlDocument, serializationContext);
      MigrateGroupByFeature(xmlDocument, serializationContext);
      MigrateGroupObjects(xmlDocument, serializationContext);
      MigrateMachineLearningClassification(xmlDocument, serializationContext);
      MigrateNeuronTracerFromCellBody(xmlDocument, serializationContext);
      MigrateObjectMath(xmlDocument, serializationContext);
      MigrateObjectModification(xmlDocument, serializationContext);
      MigratePythonModification(xmlDocument, serializationContext);
      MigrateRegionGrowing(xmlDocument, serializationContext, ref requiresPlanewise);
      MigrateSplitObjects(xmlDocument, serializationContext);
      MigrateTracking(xmlDocument, serializationContext);

      // Export and store operations. ExportFeatures and StoreObjects also rename their type-ids;
      // the other two keep theirs.
      MigrateExportFeatures(xmlDocument, serializationContext);
      MigrateExportLabelImage(xmlDocument, serializationContext);
      MigrateExportMesh(xmlDocument, serializationContext);
      MigrateStoreObjects(xmlDocument, serializationContext);

      // Both conditions are needed. First, the selection resolves to a single plane without
      // cropping and without a current-time-point or current-image-set hint. Second, at least one
      // operation was found running in 3D. Either one alone raises no warning.
      if (selectionRunsOnSinglePlane && requiresPlanewise)
      {
        const string warning = "All operations have been updated to calculate a correct 3D result when executed for a single plane. If the old behavior is required consider using the \"perform plane wise\" option of the different operations or the \"crop input data\" option of the Input ROI.";
        // Leaves CurrentComponent set to the selection type-id after the warning has been raised.
        serializationContext.CurrentComponent = "calnera.analysis.selection";
        serializationContext.Warning(warning);
      }

      // Set even when individual operations failed to migrate; those failures are recorded as
      // errors in serializationContext instead of stopping the upgrade.
      newVersion = SerializationContext.Version4_2;
    }
    
    /// <summary>
    /// Builds a fresh JSON object from attributes of the settings element. Attributes stay on the
    /// element itself but are not carried into the JSON unless listed here. This migrator has no
    /// try/catch of its own.
    /// </summary>
    private void MigrateVoxelResult(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      // Only exact matches of the voxelresult type-id are visited; the type-id is kept as it is.
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxelresult"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          JObject jSetting = new JObject();
          // Attribute names differ from the JSON keys: mode, useForAnnotations, autochannels,
          // filename and scopename. ParseBool receives false as fallback for UseAsObjectTarget and
          // true for AutoChannels. UseCustomChannelNames has no old counterpart and is always
          // written as false.
          jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("mode"));
          jSetting["UseAsObjectTarget"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("useForAnnotations"), false);
          jSetting["AutoChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("autochannels"), true);
          jSetting["UseCustomChannelNames"] = false;
          jSetting["OutputFilePath"] = settingsNode.GetAttribute("filename");
          jSetting["OutputImageSetName"] = settingsNode.GetAttribute("scopename");
          // Assigning InnerText replaces every child node of the settings element with a single
          // text node holding the JSON. This is why later migrators read their strategy, filter or
          // labeler children before they write.
          settingsNode.InnerText = jSetting.ToString();
        }
      }
    }

    /// <summary>
    /// Handles two import type-ids with the same logic and renames neither. ExtractNamePattern is
    /// given an empty default, so a non-empty result can only come from a stored attribute. That
    /// triggers the warning, and the pattern is not written into the JSON.
    /// </summary>
    private void MigrateImport(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.store.ImportAnnotation"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          if (!string.IsNullOrEmpty(ExtractNamePattern(settingsNode, string.Empty)))
          {
            MigrationUtils.OperationWarning(serializationContext, operation, "Object name pattern is not supported anymore.");
          }

          try
          {
            // The key copy only happens when at least one of the two old keys exists. Otherwise
            // the settings text is not rewritten at all and stays exactly as loaded.
            var jSettings = JObject.Parse(settingsNode.InnerText);
            if (jSettings.ContainsKey("ExternalFile") || jSettings.ContainsKey("ExternalScope"))
            {
              // An absent source key reads as null and is stored as a JSON null under the new
              // name. Json.NET copies a token that already has a parent, so the old keys keep
              // their values next to the new ones.
              jSettings["ObjectFilePath"] = jSettings["ExternalFile"];
              jSettings["ObjectScopeId"] = jSettings["ExternalScope"];

              settingsNode.InnerText = jSettings.ToString();
            }
          }
          catch
          {
            // A parse failure clears the settings and reports an error whose text announces
            // defaults. The name-pattern warning may already have been raised for the same
            // operation before this point.
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }

      // Same steps as the loop above for the second import type-id; a change to one loop has to be
      // repeated in the other.
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.import.ImportDocumentObjects"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          if (!string.IsNullOrEmpty(ExtractNamePattern(settingsNode, string.Empty)))
          {
            MigrationUtils.OperationWarning(serializationContext, operation, "Object name pattern is not supported anymore.");
          }

          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);
            if (jSettings.ContainsKey("ExternalFile") || jSettings.ContainsKey("ExternalScope"))
            {
              jSettings["ObjectFilePath"] = jSettings["ExternalFile"];
              jSettings["ObjectScopeId"] = jSettings["ExternalScope"];

              settingsNode.InnerText = jSettings.ToString();
            }
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// The rename to ExportObjectFeatures happens before the settings are looked at. So it stands
    /// even when there is no settings element or its JSON cannot be parsed.
    /// </summary>
    private void MigrateExportFeatures(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.store.ExportAnnotation"))
      {
        operation.SetAttribute("type-id", "calnera.analysis.store.ExportObjectFeatures");

        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);
            // File is copied to FilePath. An absent File becomes a JSON null rather than a missing
            // key.
            jSettings["FilePath"] = jSettings["File"];

            // The integer Mode is replaced in place by its name. A missing Mode reads as 0 and
            // becomes SingleTable; a stored 3 becomes MasterDetails.
            jSettings["Mode"] = TranslateObjectExportMode(jSettings["Mode"]?.ToObject<int>() ?? 0);

            settingsNode.InnerText = jSettings.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Maps the stored export mode to its name. Any value outside 1 to 6, negative ones included,
    /// falls through to SingleTable. Example: 5 gives SingleTableWidthSummary and 6 gives
    /// SummaryOnly.
    /// </summary>
    private string TranslateObjectExportMode(int mode)
    {
      switch (mode)
      {
        case 1:
          return "Tracks";
        case 2:
          return "TracksInSeconds";
        case 3:
          return "MasterDetails";
        case 4:
          return "MasterSingleDetails";
        case 5:
          return "SingleTableWidthSummary";
        case 6:
          return "SummaryOnly";
        case 0:
        default:
          return "SingleTable";
      }
    }

    /// <summary>
    /// Keeps the existing JSON and its type-id, adds FilePath copied from FileName and turns
    /// ConversionMode into a name.
    /// </summary>
    private void MigrateExportLabelImage(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.store.ExportLabelImages"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);
            
            jSettings["FilePath"] = jSettings["FileName"];

            // A missing ConversionMode reads as 0 and gives LabeledImage.
            jSettings["ConversionMode"] = TranslateLabelConversionMode(jSettings["ConversionMode"]?.ToObject<int>() ?? 0);

            settingsNode.InnerText = jSettings.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Only 1 maps to MaskImage; 0, a missing value and any other integer give LabeledImage.
    /// </summary>
    private string TranslateLabelConversionMode(int mode)
    {
      switch (mode)
      {
        case 1:
          return "MaskImage";
        case 0:
        default:
          return "LabeledImage";
      }
    }

    /// <summary>
    /// As in its siblings, settings that cannot be read are reset to defaults and reported.
    /// </summary>
    private void MigrateExportMesh(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      // The nested Settings object becomes the whole new settings document. Keys that exist only
      // on the outer object are dropped, except ObjectFile, which is copied in as FilePath.
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.store.VolumeMeshExport"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);

            var jSubSettings = jSettings["Settings"];
            // A missing or empty Settings object is replaced by defaults: custom tolerance off,
            // tolerance 0.1, 4 smoothing iterations, no split by time point. SurfaceQuality is
            // then absent and falls back to 4, which gives High.
            if (jSubSettings == null || !jSubSettings.HasValues)
            {
              jSubSettings = new JObject();
              jSubSettings["UseCustomErrorTolerance"] = false;
              jSubSettings["ErrorTolerance"] = 0.1f;
              jSubSettings["SmoothingIterations"] = 4;
              jSubSettings["SplitByTimepoint"] = false;
            }

            // Example: a stored 5 or 6 becomes VeryHigh, a stored 3 becomes Medium, and a missing
            // value becomes High.
            jSubSettings["SurfaceQuality"] = TranslateSurfaceQuality(jSubSettings["SurfaceQuality"]?.ToObject<int>() ?? 4);

            // ObjectFile lives on the outer object, so it has to be copied across before the inner
            // object is serialised on its own.
            jSubSettings["FilePath"] = jSettings["ObjectFile"];

            settingsNode.InnerText = jSubSettings.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Levels 5 and 6 collapse into VeryHigh. 4, 0 and any unlisted value give High, so the mapping
    /// loses the difference between the two top levels.
    /// </summary>
    private string TranslateSurfaceQuality(int quality)
    {
      switch (quality)
      {
        case 1:
          return "VeryLow";
        case 2:
          return "Low";
        case 3:
          return "Medium";
        case 5:
        case 6:
          return "VeryHigh";
        case 4:
        default:
          return "High";
      }
    }

    /// <summary>
    /// Renames StoreAnnotation to StoreObjects unconditionally. It then applies the same
    /// ExternalFile and ExternalScope copy as the import migration, and settings without those keys
    /// are not rewritten.
    /// </summary>
    private void MigrateStoreObjects(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.store.StoreAnnotation"))
      {
        operation.SetAttribute("type-id", "calnera.analysis.store.StoreObjects");

        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);
            if (jSettings.ContainsKey("ExternalFile") || jSettings.ContainsKey("ExternalScope"))
            {
              jSettings["ObjectFilePath"] = jSettings["ExternalFile"];
              jSettings["ObjectScopeId"] = jSettings["ExternalScope"];

              settingsNode.InnerText = jSettings.ToString();
            }
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// The prefix query also returns other filter.* type-ids, such as filter.MatlabVoxelFilter and
    /// filter.Ilastik, which have their own migrators. The switch restricts this pass to seven
    /// category ids and silently skips every other id.
    /// </summary>
    private void Migrate2DFilter(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeIdPrefix(xmlDocument, "calnera.analysis.filter."))
      {
        switch (operation.GetAttribute("type-id"))
        {
          case "calnera.analysis.filter.Background Correction":
          case "calnera.analysis.filter.Denoising":
          case "calnera.analysis.filter.Intensity":
          case "calnera.analysis.filter.Edge Detection":
          case "calnera.analysis.filter.Enhancement":
          case "calnera.analysis.filter.Morphology":
          case "calnera.analysis.filter.Other":
            if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
            {
              try
              {
                // Unlike most voxel migrators, this one keeps the existing JSON. It only adds
                // three output fields taken from attributes of the settings element.
                var jSettings = JObject.Parse(settingsNode.InnerText);

                jSettings["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
                jSettings["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
                // CreateNewChannels gets false as its ParseBool fallback, as in every other
                // migrator that writes it.
                jSettings["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

                settingsNode.InnerText = jSettings.ToString();
              }
              catch
              {
                settingsNode.InnerText = string.Empty;
                MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
              }
            }
            break;
        }
      }
    }

    /// <summary>
    /// Uses a prefix match, so every type-id that begins with
    /// calnera.analysis.voxel.BackgroundCorrection is migrated, not only an exact match.
    /// </summary>
    private void MigrateBackgroundCorrection(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeIdPrefix(xmlDocument, "calnera.analysis.voxel.BackgroundCorrection"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);

            // Old keys are copied under new names and kept. PreparationAmount falls back to
            // TimePoint and MorphologyOperation to PreserveBright. OutputFile, ImageSet,
            // Thresholder and SubtractionType become JSON null when absent.
            jSettings["PreparationRange"] = jSettings["PreparationAmount"] ?? "TimePoint";
            jSettings["OutputFilePath"] = jSettings["OutputFile"];
            jSettings["ImageSetStrId"] = jSettings["ImageSet"];
            jSettings["ThresholdType"] = jSettings["Thresholder"];
            jSettings["MorphologyMethod"] = jSettings["MorphologyOperation"] ?? "PreserveBright";
            jSettings["SubtractionMethod"] = jSettings["SubtractionType"];
            // In C#, ?? binds tighter than ?:, so this reads (UseSphereAsShape ?? true) ? Sphere :
            // Box. A missing flag therefore gives Sphere, and only an explicit false gives Box.
            jSettings["MorphologyShape"] = jSettings["UseSphereAsShape"]?.ToObject<bool>() ?? true ? "Sphere" : "Box";

            settingsNode.InnerText = jSettings.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Three passes: existing Denoising operations first, then DenoisingFilter and
    /// RestorationFilter operations, which are renamed to Denoising as they are migrated. The plain
    /// pass finishes before either rename starts, so renamed operations are not visited by it in
    /// the same call. Every successful pass builds new JSON from the old filter JSON plus
    /// attributes and ORs its 3D state into requiresPlanewise.
    /// </summary>
    private void MigrateDenoising(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      // Filled at most once per call and shared by both renaming passes. It is only looked up when
      // such an operation has a filter whose JSON parses.
      PixelSize? pixelSize = null;

      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.Denoising"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          // Read before the settings are overwritten, because the InnerText assignment later
          // removes these child elements.
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          // Operations without a filter child are left completely unchanged, neither migrated nor
          // reported.
          if (filterNode != null)
          {
            try
            {
              var jFilter = JObject.Parse(filterNode.InnerText);

              JObject jSetting = new JObject();
              // Method comes from the algorithmId attribute; a missing or unknown id maps to
              // DiscreteGaussian.
              jSetting["Method"] = TranslateDenoisingAlgorithm(settingsNode.GetAttribute("algorithmId"));
              // Uses false as ParseBool's fallback when the strategy element or its planewise
              // attribute is absent. An unmarked operation is then recorded as 3D and raises
              // requiresPlanewise.
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["Diameter"] = jFilter["Diameter"]?.ToObject<double>() ?? 5;
              jSetting["IntensityRange"] = jFilter["IntensityRange"]?.ToObject<double>() ?? 10;
              // Lambda becomes Strength (default 1) and TimeStep becomes StrengthPercentage
              // (default 1). Diameter defaults to 5, IntensityRange to 10 and Rank to 0.5.
              jSetting["Strength"] = jFilter["Lambda"]?.ToObject<double>() ?? 1;
              jSetting["Rank"] = jFilter["Rank"]?.ToObject<double>() ?? 0.5;
              jSetting["StrengthPercentage"] = jFilter["TimeStep"]?.ToObject<double>() ?? 1;
              jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
              jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
              jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

              settingsNode.InnerText = jSetting.ToString();

              // PerformPlaneWise was just written from a bool, so this cast always has a boolean
              // to read; the flag can only be raised here.
              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"];
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }

      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.DenoisingFilter"))
      {
        // Renaming first means the type-id changes even for operations whose filter is missing or
        // whose JSON cannot be parsed.
        operation.SetAttribute("type-id", "calnera.analysis.voxel.Denoising");
        
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          if (filterNode != null)
          {
            // A malformed filter here resets the settings to defaults.
            try
            {
              var jFilter = JObject.Parse(filterNode.InnerText);

              // One-time lookup, shared with the RestorationFilter pass below.
              if (!pixelSize.HasValue)
              {
                pixelSize = MigrationUtils.ExtractPixelSize(xmlDocument);
              }

              JObject jSetting = new JObject();
              jSetting["Method"] = TranslateDenoisingAlgorithm(settingsNode.GetAttribute("algorithmId"));
              // Kept in a local because the CurvatureFlow conversion below uses it to choose the
              // iteration count.
              bool planewise = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["PerformPlaneWise"] = planewise;
              jSetting["Diameter"] = jFilter["Diameter"]?.ToObject<double>() ?? 5;
              jSetting["IntensityRange"] = jFilter["IntensityRange"]?.ToObject<double>() ?? 10;
              jSetting["Strength"] = jFilter["Lambda"]?.ToObject<double>() ?? 1;
              jSetting["Rank"] = jFilter["Rank"]?.ToObject<double>() ?? 0.5;
              jSetting["StrengthPercentage"] = jFilter["TimeStep"]?.ToObject<double>() ?? 1;
              jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
              jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
              jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

              // Legacy mode converts the old diameter and strength values into the new
              // parameterisation. A missing UseLegacyMode counts as false and keeps the raw values
              // copied above.
              if (jFilter["UseLegacyMode"]?.ToObject<bool>() ?? false)
              {
                // Only three algorithm ids have a conversion. For Bilateral, Mean and
                // ParticleEnhancement, legacy mode only produces the warning below.
                switch (settingsNode.GetAttribute("algorithmId"))
                {
                  case "calnera.analysis.imagetoimage.denoising.DiscreteGaussian":
                    {
                      // Runs only when Diameter is stored; otherwise the default 5 set above
                      // stays. The conversion is done by MigrationUtils from the diameter and the
                      // document pixel size.
                      if (jFilter["Diameter"]?.ToObject<double?>() is double diameter)
                      {
                        jSetting["Diameter"] = MigrationUtils.LegacyDiameterToDiameterOverSigma(diameter, pixelSize.Value);
                      }
                    }
                    break;
                  case "calnera.analysis.imagetoimage.denoising.CurvatureFlow":
                    {
                      // Two iterations when the operation ran plane by plane and three in 3D; the
                      // count feeds the strength formula below.
                      var iteration = planewise ? 2 : 3;
                      if (jFilter["Diameter"]?.ToObject<double?>() is double diameter)
                      {
                        // Worked example with X and Minimum both 0.5 and a stored diameter of 3:
                        // the ratio is 1 and 3 / 0.5 + 1 = 7, whose ceiling is 7. Then 1 * 7 + 1 =
                        // 8 and Max(1, 8) / 2 + 1 = 5, so base10 is 5 and the new Diameter is 5 *
                        // 2 * 0.5 = 5.
                        double pixelSizeMinimum = pixelSize.Value.Minimum;
                        double pixelSizeRatioXZ = pixelSizeMinimum / pixelSize.Value.X;
                        double base10 = Math.Max(1, pixelSizeRatioXZ * Math.Ceiling(diameter / pixelSizeMinimum + 1) + 1) / 2 + 1;

                        jSetting["Diameter"] = base10 * 2 * pixelSizeMinimum;
                      }

                      if (jFilter["TimeStep"]?.ToObject<double?>() is double timeStep)
                      {
                        // Example: TimeStep 0.125 gives 0.1 + 0.003 = 0.103. In 3D that is 0.103 *
                        // 8 * 2 = 1.648; plane-wise it is 0.103 * 4 * 2 = 0.824.
                        jSetting["StrengthPercentage"] = (0.1 + timeStep * 0.024d) * Math.Pow(2, iteration) * 2;
                      }
                    }
                    break;
                  case "calnera.analysis.imagetoimage.denoising.Median":
                    {
                      if (jFilter["Diameter"]?.ToObject<double?>() is double diameter)
                      {
                        // Median uses the radius-based helper, where DiscreteGaussian uses the
                        // sigma-based one.
                        jSetting["Diameter"] = MigrationUtils.LegacyDiameterToDiameterOverRadius(diameter, pixelSize.Value);
                      }
                    }
                    break;
                }

                // Raised for every legacy-mode operation of this pass, whether or not its
                // algorithm had a conversion case.
                MigrationUtils.OperationWarning(serializationContext, operation, "The calculation of internal operation parameters has been updated to increase the accuracy and stability of the operation. Results may differ.");
              }

              // Written after the legacy adjustments, so the converted values rather than the raw
              // ones end up in the settings.
              settingsNode.InnerText = jSetting.ToString();

              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"];
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }

      // RestorationFilter operations are also renamed to Denoising and get the same field mapping
      // as the pass above. Legacy mode here converts no values.
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.RestorationFilter"))
      {
        operation.SetAttribute("type-id", "calnera.analysis.voxel.Denoising");
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          if (filterNode != null)
          {
            // As with the previous pass, a parse failure here resets the settings to defaults.
            try
            {
              var jFilter = JObject.Parse(filterNode.InnerText);

              if (!pixelSize.HasValue)
              {
                pixelSize = MigrationUtils.ExtractPixelSize(xmlDocument);
              }

              JObject jSetting = new JObject();
              jSetting["Method"] = TranslateDenoisingAlgorithm(settingsNode.GetAttribute("algorithmId"));
              var planewise = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["PerformPlaneWise"] = planewise;
              jSetting["Diameter"] = jFilter["Diameter"]?.ToObject<double>() ?? 5;
              jSetting["IntensityRange"] = jFilter["IntensityRange"]?.ToObject<double>() ?? 10;
              jSetting["Strength"] = jFilter["Lambda"]?.ToObject<double>() ?? 1;
              jSetting["Rank"] = jFilter["Rank"]?.ToObject<double>() ?? 0.5;
              jSetting["StrengthPercentage"] = jFilter["TimeStep"]?.ToObject<double>() ?? 1;
              jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
              jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
              jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

              // No conversion branch here: the raw filter values copied above are kept, and only
              // the warning marks the change.
              if (jFilter["UseLegacyMode"]?.ToObject<bool>() ?? false)
              {
                MigrationUtils.OperationWarning(serializationContext, operation, "The calculation of internal operation parameters has been updated to increase the accuracy and stability of the operation. Results may differ.");
              }

              settingsNode.InnerText = jSetting.ToString();

              // Raises the shared flag for every restoration filter that was not marked
              // plane-wise.
              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"];
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Keeps the existing JSON, copies Model to ModelFilePath and adds the output fields from
    /// attributes of the settings element; the type-id stays.
    /// </summary>
    private void MigrateDLReconstruction(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.DLReconstructionOnnxVoxelOperation"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);
            jSettings["ModelFilePath"] = jSettings["Model"];
            jSettings["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
            jSettings["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
            jSettings["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);
            settingsNode.InnerText = jSettings.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Same shape as the denoising pass: new JSON from the filter JSON plus the strategy and
    /// settings attributes. Operations without a filter child are left untouched.
    /// </summary>
    private void MigrateEdgeDetection(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.EdgeDetection"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          if (filterNode != null)
          {
            try
            {
              var jFilter = JObject.Parse(filterNode.InnerText);

              JObject jSetting = new JObject();
              // A missing or unknown algorithmId gives GradientMagnitude.
              jSetting["Method"] = TranslateEdgeDetectionAlgorithm(settingsNode.GetAttribute("algorithmId"));
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["Diameter"] = jFilter["Diameter"]?.ToObject<double>() ?? 5;
              // LowerThreshold and UpperThreshold default to 10 and 20 and Diameter to 5 when the
              // filter JSON lacks them.
              jSetting["LowerThreshold"] = jFilter["LowerThreshold"]?.ToObject<double>() ?? 10;
              jSetting["UpperThreshold"] = jFilter["UpperThreshold"]?.ToObject<double>() ?? 20;
              // MaintainColorRange is an attribute of the filter element, not a JSON key, and gets
              // true as its fallback.
              jSetting["MaintainColorRange"] = MigrationUtils.ParseBool(filterNode.GetAttribute("maintaincolorrange"), true);
              jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
              jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
              jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

              settingsNode.InnerText = jSetting.ToString();

              // Every edge detection that is not plane-wise raises the shared flag, whatever its
              // method.
              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"];
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// The source JSON is the value of a settings attribute on the settings element, not its text.
    /// The four enum integers are turned into names in place, each missing one reading as 0, and
    /// the output fields are added from attributes.
    /// </summary>
    private void MigrateImageMath(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.ImageMath"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.GetAttribute("settings"));

            // Reads the CalculationsMode key and writes CalculationMode. A stored 2 gives
            // TimePoint, and a missing key gives Channel.
            jSetting["CalculationMode"] = TranslateCalculationMode(jSetting["CalculationsMode"]?.ToObject<int>()??0);
            jSetting["CalculationType"] = TranslateCalculationType(jSetting["CalculationType"]?.ToObject<int>() ?? 0);
            jSetting["Reference"] = TranslateReferenceType(jSetting["Reference"]?.ToObject<int>() ?? 0);
            // A missing RescaleType reads as 0 and gives None; 2 gives Automatically.
            jSetting["RescaleType"] = TranslateRescaleType(jSetting["RescaleType"]?.ToObject<int>() ?? 0);

            jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
            jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
            jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// No JSON is read: a new object is built from the planewise, maintaincolorrange and output
    /// attributes alone. The filter element only has to exist, and operations without one are left
    /// untouched. This pass does not touch requiresPlanewise.
    /// </summary>
    private void MigrateInvert(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.Invert"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          if (filterNode != null)
          {
            try
            {
              JObject jSetting = new JObject();
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["MaintainColorRange"] = MigrationUtils.ParseBool(filterNode.GetAttribute("maintaincolorrange"), true);
              jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
              jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
              jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

              settingsNode.InnerText = jSetting.ToString();
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds only OutputMode and OutputFilePath to the existing JSON; no CreateNewChannels key is
    /// written for this type.
    /// </summary>
    private void MigrateMatlablVoxel(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.filter.MatlabVoxelFilter"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);
            jSettings["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
            jSettings["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
            settingsNode.InnerText = jSettings.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// The first loop renames MembraneEnhancement to MembraneDetection. It looks at the filter JSON
    /// only to warn about legacy mode and ignores parse failures. The second loop runs afterwards,
    /// so it migrates renamed operations together with those that already had the MembraneDetection
    /// id.
    /// </summary>
    private void MigrateMembraneEnhancement(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.MembraneEnhancement"))
      {
        operation.SetAttribute("type-id", "calnera.analysis.voxel.MembraneDetection");
        // Unlike the second loop, this looks the filter up by path and accepts any node type,
        // because it only reads the text.
        if (operation.SelectSingleNode("settings/filter") is XmlNode filterNode)
        {
          try
          {
            var jFilter = JObject.Parse(filterNode.InnerText);
            
            if(jFilter["UseLegacyMode"]?.ToObject<bool>() ?? false)
            {
              MigrationUtils.OperationWarning(serializationContext, operation, "The calculation of internal operation parameters has been updated to increase the accuracy and stability of the operation. Results may differ.");
            }
          }
          catch { }
        }
      }
      // This query runs after the renames above, so its result includes operations that had the
      // old id.
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.MembraneDetection"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          // Operations without a filter child skip the migration and keep their old content.
          if (filterNode != null)
          {
            try
            {
              var jFilter = JObject.Parse(settingsNode.InnerText);

              JObject jSetting = new JObject();
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              // MaxGapSize and MembraneWidth default to 1 when absent.
              jSetting["MaxGapSize"] = jFilter["MaxGapSize"]?.ToObject<double>() ?? 1;
              jSetting["MembraneWidth"] = jFilter["MembraneWidth"]?.ToObject<double>() ?? 1;
              jSetting["MaintainColorRange"] = MigrationUtils.ParseBool(filterNode.GetAttribute("maintaincolorrange"), true);
              jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
              jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
              jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

              settingsNode.InnerText = jSetting.ToString();

              // Raises the shared flag for every membrane detection that is not plane-wise.
              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"];
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// The machinelearning child is renamed to classifier, marked with ilastikImport false and
    /// appended to the operation element. There it sits outside settings and survives the InnerText
    /// assignment below.
    /// </summary>
    private void MigrateMLFilter(XmlDocument xmlDocument, SerializationContext context)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.filter.Ilastik"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var machineLearningNode = settingsNode.SelectSingleNode("machinelearning") as XmlElement;
            if (machineLearningNode != null)
            {
              var classifierNode = MigrationUtils.RenameNode(machineLearningNode, "classifier");
              classifierNode.SetAttribute("ilastikImport", "false");
              operation.AppendChild(classifierNode);
            }

            JObject jSetting = new JObject();
            // ExportClass falls back to -1. ComputationMethod is VIGRA when the
            // featureComputeMethod attribute is missing or empty, because GetAttribute returns an
            // empty string for a missing attribute.
            jSetting["ExportClass"] = MigrationUtils.ParseInt(settingsNode.GetAttribute("exportclass"), -1);
            jSetting["ComputationMethod"] = settingsNode.GetAttribute("featureComputeMethod") == string.Empty ? "VIGRA" : settingsNode.GetAttribute("featureComputeMethod");
            jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
            jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
            jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(context, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Filter and Shape integers from the filter JSON are turned into names. A stored Filter of 3
    /// becomes Closing and Shape 1 becomes Box. Missing values give Erosion and Sphere, and Radius
    /// defaults to 4.
    /// </summary>
    private void MigrateMorphology(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.Morphology"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          if (filterNode != null)
          {
            try
            {
              var jFilter = JObject.Parse(filterNode.InnerText);

              JObject jSetting = new JObject();
              jSetting["Method"] = TranslateMorphologyFilter(jFilter["Filter"]?.ToObject<int>() ?? 0);
              jSetting["Shape"] = TranslateMorphologyShape(jFilter["Shape"]?.ToObject<int>() ?? 0);
              jSetting["Radius"] = jFilter["Radius"]?.ToObject<double>() ?? 4;
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
              jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
              jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

              settingsNode.InnerText = jSetting.ToString();

              // Every morphology filter that is not plane-wise raises the shared flag.
              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"];
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Method comes from algorithmId. The Sigmoid id lives under intensity rather than
    /// normalization but still maps into this operation. The numeric settings keep their names with
    /// defaults, and failures report Could not migrate settings rather than the message used
    /// elsewhere.
    /// </summary>
    private void MigrateNormalization(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.Normalization"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          if (filterNode != null)
          {
            try
            {
              var jFilter = JObject.Parse(filterNode.InnerText);

              JObject jSetting = new JObject();
              jSetting["Method"] = TranslateNormalizationAlgorithm(settingsNode.GetAttribute("algorithmId"));
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              // NumberOfVariancesToMaintain is read as an integer with default 2. The other
              // numeric keys are read as doubles, for example Mean 127 and Difference 30.
              jSetting["NumberOfVariancesToMaintain"] = jFilter["NumberOfVariancesToMaintain"]?.ToObject<int>() ?? 2;
              jSetting["LowerQuantile"] = jFilter["LowerQuantile"]?.ToObject<double>() ?? 0.05;
              jSetting["UpperQuantile"] = jFilter["UpperQuantile"]?.ToObject<double>() ?? 0.95;
              jSetting["MaintainOutliers"] = jFilter["MaintainOutliers"]?.ToObject<bool>() ?? false;
              jSetting["Contrast"] = jFilter["Contrast"]?.ToObject<double>() ?? 0;
              jSetting["Diameter"] = jFilter["Diameter"]?.ToObject<double>() ?? 5;
              jSetting["Sharpness"] = jFilter["Sharpness"]?.ToObject<double>() ?? 0;
              jSetting["Mean"] = jFilter["Mean"]?.ToObject<double>() ?? 127;
              jSetting["Difference"] = jFilter["Difference"]?.ToObject<double>() ?? 30;
              // PreparationRange comes from the filter element's preparation attribute and falls
              // back to TimePoint when that is empty.
              jSetting["PreparationRange"] = MigrationUtils.DefaultIfEmpty(filterNode.GetAttribute("preparation"), "TimePoint");
              jSetting["MaintainColorRange"] = MigrationUtils.ParseBool(filterNode.GetAttribute("maintaincolorrange"), true);
              jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
              jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
              jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

              settingsNode.InnerText = jSetting.ToString();

              // Only AdaptiveHistogram and Advanced count toward requiresPlanewise. A 3D Simple,
              // MeanVariance, PercentileBased or Sigmoid normalization does not raise the flag.
              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"] 
                              && (((string)jSetting["Method"] == "AdaptiveHistogram") || ((string)jSetting["Method"] == "Advanced"));
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "Could not migrate settings.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Renames AnnotationMaskOperation to ObjectMaskOperation, keeps the JSON and adds the output
    /// fields. When either external key exists, ExternalFile and ExternalScope are copied to the
    /// new object keys.
    /// </summary>
    private void MigrateObjectMask(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.AnnotationMaskOperation"))
      {
        operation.SetAttribute("type-id", "calnera.analysis.volume.ObjectMaskOperation");
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);

            jSettings["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
            jSettings["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
            jSettings["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

            // Unlike the import migration, the text is rewritten even without external keys,
            // because the output fields were added first.
            if (jSettings.ContainsKey("ExternalFile") || jSettings.ContainsKey("ExternalScope"))
            {
              jSettings["ObjectFilePath"] = jSettings["ExternalFile"];
              jSettings["ObjectScopeId"] = jSettings["ExternalScope"];
            }

            settingsNode.InnerText = jSettings.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Mirrors the membrane migration. The first loop renames ObjectnessMeasureFilter to
    /// ShapeDetection and warns about legacy mode; the second migrates every ShapeDetection
    /// operation, renamed ones included.
    /// </summary>
    private void MigrateObjectnessMeasure(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.ObjectnessMeasureFilter"))
      {
        operation.SetAttribute("type-id", "calnera.analysis.voxel.ShapeDetection");
        if (operation.SelectSingleNode("settings/filter") is XmlNode filterNode)
        {
          try
          {
            var jFilter = JObject.Parse(filterNode.InnerText);

            if (jFilter["UseLegacyMode"]?.ToObject<bool>() ?? false)
            {
              MigrationUtils.OperationWarning(serializationContext, operation, "The calculation of internal operation parameters has been updated to increase the accuracy and stability of the operation. Results may differ.");
            }
          }
          catch { }
        }
      }
      // Queried after the renames above, so operations that carried the old id are migrated here
      // too.
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.ShapeDetection"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          if (filterNode != null)
          {
            try
            {
              var jFilter = JObject.Parse(settingsNode.InnerText);

              JObject jSetting = new JObject();
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              // Gamma becomes Sensitivity (5), MinSigma and MaxSigma become MinObjectSize and
              // MaxObjectSize (5 and 10), and NumSigmaSteps becomes NumIterations (10). Alpha and
              // Beta default to 0.75.
              jSetting["Alpha"] = jFilter["Alpha"]?.ToObject<double>() ?? 0.75;
              jSetting["Beta"] = jFilter["Beta"]?.ToObject<double>() ?? 0.75;
              jSetting["Sensitivity"] = jFilter["Gamma"]?.ToObject<double>() ?? 5;
              jSetting["MinObjectSize"] = jFilter["MinSigma"]?.ToObject<double>() ?? 5;
              jSetting["MaxObjectSize"] = jFilter["MaxSigma"]?.ToObject<double>() ?? 10;
              jSetting["NumIterations"] = jFilter["NumSigmaSteps"]?.ToObject<int>() ?? 10;
              jSetting["UseLogarithmicSteps"] = jFilter["UseLogarithmicStepMethod"]?.ToObject<bool>() ?? true;
              // ObjectDimension defaults to 1, which TranslateObjectShape turns into Filaments; a
              // stored 2 gives Sheets.
              jSetting["ObjectShape"] = TranslateObjectShape(jFilter["ObjectDimension"]?.ToObject<int>() ?? 1);
              jSetting["BrightObjects"] = jFilter["BrightObjects"]?.ToObject<bool>() ?? true;
              jSetting["InvertMask"] = jFilter["InvertMask"]?.ToObject<bool>() ?? false;
              jSetting["MaskInput"] = jFilter["MaskInput"]?.ToObject<bool>() ?? false;
              jSetting["MaskThreshold"] = jFilter["MaskThreshold"]?.ToObject<double>() ?? 0.1;
              jSetting["MaintainColorRange"] = MigrationUtils.ParseBool(filterNode.GetAttribute("maintaincolorrange"), true);
              jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
              jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
              jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

              settingsNode.InnerText = jSetting.ToString();

              // Every shape detection that is not plane-wise raises the shared flag.
              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"];
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Copies ScripFileName to ScripFilePath and adds the output fields; the rest of the JSON
    /// passes through unchanged and the type-id stays.
    /// </summary>
    private void MigratePythonVoxel(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.PythonVoxelScriptingOperation"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);
            
            jSettings["ScripFilePath"] = jSettings["ScripFileName"];

            jSettings["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
            jSettings["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
            jSettings["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

            settingsNode.InnerText = jSettings.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// BackgroundThreshold becomes Threshold (default 128). MaxDistance defaults to 127 and
    /// InsideIsPositive to false; the strategy element supplies the plane-wise flag.
    /// </summary>
    private void MigrateRestrictedDistanceMap(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.RestrictedDistanceMap"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          if (filterNode != null)
          {
            try
            {
              var jFilter = JObject.Parse(filterNode.InnerText);

              JObject jSetting = new JObject();
              jSetting["MaxDistance"] = jFilter["MaxDistance"]?.ToObject<double>() ?? 127;
              jSetting["Threshold"] = jFilter["BackgroundThreshold"]?.ToObject<double>() ?? 128;
              jSetting["InsideIsPositive"] = jFilter["InsideIsPositive"]?.ToObject<bool>() ?? false;
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
              jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
              jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

              settingsNode.InnerText = jSetting.ToString();

              // Raises the shared flag for every distance map that is not plane-wise.
              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"];
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Two passes. Existing Threshold operations get a new JSON object built from their filter
    /// JSON. Then LocalThreshold operations are renamed to Threshold and rebuilt from their own
    /// keys. The rename happens after the first pass has finished, so renamed operations are not
    /// migrated twice.
    /// </summary>
    private void MigrateThreshold(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.Threshold"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          if (filterNode != null)
          {
            try
            {
              var jFilter = JObject.Parse(filterNode.InnerText);

              JObject jSetting = new JObject();
              // A missing or unknown algorithmId gives Simple.
              jSetting["Method"] = TranslateThresholdAlgorithm(settingsNode.GetAttribute("algorithmId"));
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["ThresholdType"] = TranslateThresholdType(jFilter["ThresholdType"]?.ToObject<int>() ?? 0);
              // Prefers the old Above key, then the BrightObjects key, and is true when both are
              // missing. Reading Above as bool? lets an explicit JSON null fall through to the
              // next source.
              jSetting["BrightObjects"] = jFilter["Above"]?.ToObject<bool?>() ?? jFilter["BrightObjects"]?.ToObject<bool>() ?? true;
              jSetting["Binarize"] = jFilter["Binarize"]?.ToObject<bool?>() ?? false;
              // Thinning rescales DenoisingFactor as (f + 1) / 2. A missing factor gives 0.5, a
              // factor of 0.2 gives 0.6 and -1 gives 0.
              jSetting["Thinning"] = ((jFilter["DenoisingFactor"]?.ToObject<double>() ?? 0) + 1) / 2;
              jSetting["Diameter"] = jFilter["Diameter"]?.ToObject<double>() ?? 3;
              // MinimumSignalStrength becomes LocalThreshold. Further down, MinimumThreshold and
              // MaximumThreshold become LowerThreshold and UpperThreshold with defaults 127 and
              // 255.
              jSetting["LocalThreshold"] = jFilter["MinimumSignalStrength"]?.ToObject<double>() ?? 0;
              jSetting["Quantile"] = jFilter["Quantile"]?.ToObject<double>() ?? 0.5;
              jSetting["LowerQuantile"] = jFilter["LowerQuantile"]?.ToObject<double>() ?? 0.5;
              jSetting["UpperQuantile"] = jFilter["UpperQuantile"]?.ToObject<double>() ?? 1.0;
              jSetting["Threshold"] = jFilter["Threshold"]?.ToObject<double>() ?? 127;
              jSetting["LowerThreshold"] = jFilter["MinimumThreshold"]?.ToObject<double>() ?? 127;
              jSetting["UpperThreshold"] = jFilter["MaximumThreshold"]?.ToObject<double>() ?? 255;
              jSetting["PreparationRange"] = MigrationUtils.DefaultIfEmpty(filterNode.GetAttribute("preparation"), "TimePoint");
              jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
              jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
              jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);

              settingsNode.InnerText = jSetting.ToString();
              
              // Only MeanLocal and MeanVarianceLocal count toward requiresPlanewise when run in
              // 3D; other threshold methods never raise it.
              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"] 
                              && (((string)jSetting["Method"] == "MeanLocal") || ((string)jSetting["Method"] == "MeanVarianceLocal"));
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
      
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.LocalThreshold"))
      {
        // The rename comes before the settings check, so it applies even when settings are
        // missing.
        operation.SetAttribute("type-id", "calnera.analysis.voxel.Threshold");
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            // use3D defaults to true, so a missing or unparsable attribute yields PerformPlaneWise
            // false. bool.TryParse accepts true or false in any letter case.
            bool use3D = true;
            if (bool.TryParse(settingsNode.GetAttribute("use3D"), out var val))
            {
              use3D = val;
            }

            // For this type the JSON is the text of the settings element itself, not of a filter
            // child.
            var jFilter = JObject.Parse(settingsNode.InnerText);

            bool? binary = jFilter["Binary"]?.ToObject<bool?>();
            double? diameter = jFilter["Diameter"]?.ToObject<double?>();
            double? offset = jFilter["Offset"]?.ToObject<double?>();
            double? k = jFilter["K"]?.ToObject<double?>();

            JObject jSetting = new JObject();
            // Always rebuilt as MeanVarianceLocal with bright objects. The remaining threshold
            // fields get the same defaults as the Threshold pass, and this pass does not feed
            // requiresPlanewise.
            jSetting["Method"] = "MeanVarianceLocal";
            jSetting["PerformPlaneWise"] = !use3D;
            jSetting["Binarize"] = binary ?? false;
            jSetting["BrightObjects"] = true;
            // K maps to Thinning through (K + 1) / 2; a missing K is taken as -0.1, which gives
            // 0.45. Diameter falls back to 8, and Offset, stored as LocalThreshold, falls back to
            // 100.
            jSetting["Thinning"] = ((k ?? -0.1) + 1) / 2;
            jSetting["Diameter"] = diameter ?? 8.0;
            jSetting["LocalThreshold"] = offset ?? 100;
            jSetting["OutputMode"] = MigrationUtils.TranslateOutputMode(settingsNode.GetAttribute("OutputMode"));
            jSetting["OutputFilePath"] = settingsNode.GetAttribute("OutputFile");
            jSetting["CreateNewChannels"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("CreateNewChannels"), false);
            jSetting["ThresholdType"] = "Otsu";
            jSetting["Quantile"] = 0.5;
            jSetting["LowerQuantile"] = 0.5;
            jSetting["UpperQuantile"] = 1.0;
            jSetting["Threshold"] = 127;
            jSetting["LowerThreshold"] = 127;
            jSetting["UpperThreshold"] = 255;
            jSetting["PreparationRange"] = "TimePoint";

            settingsNode.InnerText = jSetting.ToString();

            // The deprecation warning is raised for every LocalThreshold that migrates, whichever
            // keys it had.
            MigrationUtils.OperationWarning(serializationContext, operation, "Some settings are deprecated and not supported anymore.");
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Maps the old algorithm id to a method name. An empty or unknown id gives DiscreteGaussian,
    /// the same result as its own id.
    /// </summary>
    private string TranslateDenoisingAlgorithm(string id)
    {
      switch (id)
      {
        case "calnera.analysis.imagetoimage.denoising.Bilateral":
          return "Bilateral";
        case "calnera.analysis.imagetoimage.denoising.CurvatureFlow":
          return "CurvatureFlow";
        case "calnera.analysis.imagetoimage.denoising.Mean":
          return "Mean";
        case "calnera.analysis.imagetoimage.denoising.Median":
          return "Median";
        case "calnera.analysis.imagetoimage.denoising.ParticleEnhancement":
          return "ParticleEnhancement";
        case "calnera.analysis.imagetoimage.denoising.DiscreteGaussian":
        default:
          return "DiscreteGaussian";
      }
    }

    /// <summary>
    /// Unknown or empty ids give GradientMagnitude.
    /// </summary>
    private string TranslateEdgeDetectionAlgorithm(string id)
    {
      switch (id)
      {
        case "calnera.analysis.imagetoimage.edgedetection.Canny":
          return "Canny";
        case "calnera.analysis.imagetoimage.edgedetection.Sobel":
          return "Sobel";
        case "calnera.analysis.imagetoimage.edgedetection.GradientMagnitude":
        default:
          return "GradientMagnitude";
      }
    }

    /// <summary>
    /// 3 gives Plane. 0 and any value outside 1 to 3 give Channel.
    /// </summary>
    private string TranslateCalculationMode(int mode)
    {
      switch (mode)
      {
        case 1:
          return "Constant";
        case 2:
          return "TimePoint";
        case 3:
          return "Plane";
        case 0:
        default:
          return "Channel";
      }
    }

    /// <summary>
    /// Maps 0 to 7 onto the arithmetic names; 0 and anything out of range give Sum. Example: 7
    /// gives AbsoluteDifference and 4 gives Average.
    /// </summary>
    private string TranslateCalculationType(int type)
    {
      switch (type)
      {
        case 1:
          return "Subtract";
        case 2:
          return "Divide";
        case 3:
          return "Multiply";
        case 4:
          return "Average";
        case 5:
          return "Minimum";
        case 6:
          return "Maximum";
        case 7:
          return "AbsoluteDifference";
        case 0:
        default:
          return "Sum";
      }
    }

    /// <summary>
    /// 1 to 3 map to MovingAverage, Absolute and AbsoluteAverage; everything else gives Relative.
    /// </summary>
    private string TranslateReferenceType(int type)
    {
      switch (type)
      {
        case 1:
          return "MovingAverage";
        case 2:
          return "Absolute";
        case 3:
          return "AbsoluteAverage";
        case 0:
        default:
          return "Relative";
      }
    }

    /// <summary>
    /// 0 and out-of-range values give Spheres. The shape migrator passes 1 as its fallback, so
    /// there a missing ObjectDimension gives Filaments.
    /// </summary>
    private string TranslateObjectShape(int type)
    {
      switch (type)
      {
        case 1:
          return "Filaments";
        case 2:
          return "Sheets";
        case 0:
        default:
          return "Spheres";
      }
    }

    /// <summary>
    /// Out-of-range values give None; 1 gives ByFactor.
    /// </summary>
    private string TranslateRescaleType(int type)
    {
      switch (type)
      {
        case 1:
          return "ByFactor";
        case 2:
          return "Automatically";
        case 0:
        default:
          return "None";
      }
    }

    /// <summary>
    /// Eight filters; 0 and unknown values give Erosion. Example: 6 gives PreserveDarkAndBright and
    /// 7 gives BeucherGradient.
    /// </summary>
    private string TranslateMorphologyFilter(int filter)
    {
      switch (filter)
      {
        case 1:
          return "Dilation";
        case 2:
          return "Opening";
        case 3:
          return "Closing";
        case 4:
          return "PreserveBright";
        case 5:
          return "PreserveDark";
        case 6:
          return "PreserveDarkAndBright";
        case 7:
          return "BeucherGradient";
        case 0:
        default:
          return "Erosion";
      }
    }

    /// <summary>
    /// Only 1 gives Box; everything else gives Sphere.
    /// </summary>
    private string TranslateMorphologyShape(int shape)
    {
      switch (shape)
      {
        case 1:
          return "Box";
        case 0:
        default:
          return "Sphere";
      }
    }

    /// <summary>
    /// The first case matches the id exactly as written there. Ids not listed fall to Simple.
    /// </summary>
    private string TranslateNormalizationAlgorithm(string id)
    {
      switch (id)
      {
        case "calnera.analysis.imagetoimage.normalization.AdapativeHistogram":
          return "AdaptiveHistogram";
        case "calnera.analysis.imagetoimage.normalization.Advanced":
          return "Advanced";
        case "calnera.analysis.imagetoimage.normalization.MeanVariance":
          return "MeanVariance";
        case "calnera.analysis.imagetoimage.normalization.PercentileBased":
          return "PercentileBased";
        case "calnera.analysis.imagetoimage.intensity.Sigmoid":
          return "Sigmoid";
        case "calnera.analysis.imagetoimage.normalization.Simple":
        default:
          return "Simple";
      }
    }

    /// <summary>
    /// Threshold ids from the imagetoimage namespace; ids not listed fall to Simple.
    /// </summary>
    private string TranslateThresholdAlgorithm(string id)
    {
      switch (id)
      {
        case "calnera.analysis.imagetoimage.threshold.Range":
          return "Range";
        case "calnera.analysis.imagetoimage.threshold.Quantile":
          return "Quantile";
        case "calnera.analysis.imagetoimage.threshold.QuantileRange":
          return "QuantileRange";
        case "calnera.analysis.imagetoimage.threshold.Auto":
          return "Auto";
        case "calnera.analysis.imagetoimage.threshold.MeanLocal":
          return "MeanLocal";
        case "calnera.analysis.imagetoimage.threshold.MeanVarianceLocal":
          return "MeanVarianceLocal";
        case "calnera.analysis.imagetoimage.threshold.Simple":
        default:
          return "Simple";
      }
    }

    /// <summary>
    /// 1 to 3 give Huang, Li and Yen; 0 and unknown values give Otsu.
    /// </summary>
    private string TranslateThresholdType(int type)
    {
      switch (type)
      {
        case 1:
          return "Huang";
        case 2:
          return "Li";
        case 3:
          return "Yen";
        case 0:
        default:
          return "Otsu";
      }
    }

    /// <summary>
    /// Looks at both the deprecated and the current BlobFinder type-id but rewrites nothing; it
    /// only reads PerformPlaneWise. A missing or non-boolean value makes the cast throw, and the
    /// empty catch leaves the flag and the settings unchanged.
    /// </summary>
    private void MigrateBlobFinder(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach(XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.BlobFinderDeprecated"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);

            requiresPlanewise |= !(bool)jSettings["PerformPlaneWise"];
          }
          catch
          {
          }
        }
      }
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.BlobFinder"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);

            requiresPlanewise |= !(bool)jSettings["PerformPlaneWise"];
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Keeps the JSON and copies Model and UseHoles to ModelFilePath and AllowHoles. It sets
    /// ModelId to the empty Guid and takes the name pattern from the settings attributes, using the
    /// default pattern.
    /// </summary>
    private void MigrateDLSegmentation(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.DLSegmentationOperation"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);

            // A missing ModelType gives ONNXSemantic; 1 and 2 give the two container types.
            jSettings["ModelType"] = TranslateDLModelType(jSettings["ModelType"]?.ToObject<int>() ?? 0);
            jSettings["ModelFilePath"] = jSettings["Model"];
            jSettings["ModelId"] = Guid.Empty;
            jSettings["AllowHoles"] = jSettings["UseHoles"];
            jSettings["ObjectNamePattern"] = ExtractNamePattern(settingsNode);
            // Connectivity is replaced in place: 0 or missing gives Face, 1 FullXY and 2 Full.
            jSettings["Connectivity"] = TranslateConnectivity(jSettings["Connectivity"]?.ToObject<int>() ?? 0);

            settingsNode.InnerText = jSettings.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// The labeler JSON becomes the whole settings document. The name pattern, the connectivity
    /// name, the plane-wise flag from the strategy element and AllowHoles from the creator's
    /// useholes attribute are added. Operations without a labeler child are left unchanged, and
    /// this segmenter does not feed requiresPlanewise.
    /// </summary>
    private void MigrateLabelImageThresholdSegmenter(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.LabelImage"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var creatorNode = settingsNode.SelectSingleNode("creator") as XmlElement;
          var labelerNode = settingsNode.SelectSingleNode("labeler") as XmlElement;

          if (labelerNode != null)
          {
            try
            {
              var jSetting = JObject.Parse(labelerNode.InnerText);

              jSetting["ObjectNamePattern"] = ExtractNamePattern(settingsNode);
              jSetting["Connectivity"] = TranslateConnectivity(jSetting["Connectivity"]?.ToObject<int>() ?? 0);
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["AllowHoles"] = MigrationUtils.ParseBool(creatorNode?.GetAttribute("useholes"), false);

              settingsNode.InnerText = jSetting.ToString();
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds only ObjectNamePattern; the JSON is otherwise kept as loaded.
    /// </summary>
    private void MigrateMatlabSegmentation(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.MatlabSegmentation"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);
            jSettings["ObjectNamePattern"] = ExtractNamePattern(settingsNode);

            settingsNode.InnerText = jSettings.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Needs both the labeler and the filter child; if either is missing, the operation is left as
    /// it was. The labeler JSON is the base, and MaximumObjectSize is taken over from the filter
    /// JSON.
    /// </summary>
    private void MigrateMembraneWatershedSegmenter(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.MembraneWatershed"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var creatorNode = settingsNode.SelectSingleNode("creator") as XmlElement;
          var labelerNode = settingsNode.SelectSingleNode("labeler") as XmlElement;
          var filterNode = settingsNode.SelectSingleNode("filter") as XmlElement;

          if (labelerNode != null && filterNode != null)
          {
            try
            {
              var jSetting = JObject.Parse(labelerNode.InnerText);
              var jFilter = JObject.Parse(filterNode.InnerText);

              jSetting["ObjectNamePattern"] = ExtractNamePattern(settingsNode);
              jSetting["Connectivity"] = TranslateConnectivity(jSetting["Connectivity"]?.ToObject<int>() ?? 0);
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["AllowHoles"] = MigrationUtils.ParseBool(creatorNode?.GetAttribute("useholes"), false);
              jSetting["MaximumObjectSize"] = jFilter["MaximumObjectSize"];

              settingsNode.InnerText = jSetting.ToString();

              // Every membrane watershed that is not plane-wise raises the shared flag.
              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"];
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Migrates only when the labeler element has a settings child. The machinelearning element is
    /// looked up under the labeler, renamed to classifier and appended to the operation, so it
    /// survives the InnerText assignment. It gets no ilastikImport attribute.
    /// </summary>
    private void MigrateMachineLearningSegmenter(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.Ilastik"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          // The creator is looked up one level deeper, at creator/creator.
          var creatorNode = settingsNode.SelectSingleNode("creator/creator") as XmlElement;
          var labelerNode = settingsNode.SelectSingleNode("labeler") as XmlElement;

          if (labelerNode?.SelectSingleNode("settings") is XmlElement)
          {
            try
            {
              var machineLearningNode = labelerNode.SelectSingleNode("machinelearning") as XmlElement;
              if (machineLearningNode != null)
              {
                var classifierNode = MigrationUtils.RenameNode(machineLearningNode, "classifier");
                operation.AppendChild(classifierNode);
              }

              JObject jSetting = new JObject();

              // featureComputeMethod is read from the labeler element; an empty or missing value
              // gives VIGRA.
              jSetting["ComputationMethod"] = labelerNode.GetAttribute("featureComputeMethod") == string.Empty ? "VIGRA" : labelerNode.GetAttribute("featureComputeMethod");
              jSetting["ObjectNamePattern"] = ExtractNamePattern(settingsNode);
              jSetting["Connectivity"] = TranslateConnectivity(jSetting["Connectivity"]?.ToObject<int>() ?? 0);
              // AllowHoles gets true as its fallback here, where the other segmenters use false.
              jSetting["AllowHoles"] = MigrationUtils.ParseBool(creatorNode?.GetAttribute("useholes"), true);

              settingsNode.InnerText = jSetting.ToString();
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    private void MigratePythonSegmentation(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.PythonSegmentationScriptingOperation"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);
            jSettings["ScripFilePath"] = jSettings["ScripFileName"];
            jSettings["ObjectNamePattern"] = ExtractNamePattern(settingsNode);

            settingsNode.InnerText = jSettings.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Same steps as the label-image migration: the labeler JSON is the base, plus name pattern,
    /// connectivity, plane-wise flag and holes. It does not feed requiresPlanewise.
    /// </summary>
    private void MigrateRGBThresholdSegmenter(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.RGBThreshold"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var creatorNode = settingsNode.SelectSingleNode("creator") as XmlElement;
          var labelerNode = settingsNode.SelectSingleNode("labeler") as XmlElement;

          if (labelerNode != null)
          {
            try
            {
              var jSetting = JObject.Parse(labelerNode.InnerText);

              jSetting["ObjectNamePattern"] = ExtractNamePattern(settingsNode);
              jSetting["Connectivity"] = TranslateConnectivity(jSetting["Connectivity"]?.ToObject<int>() ?? 0);
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["AllowHoles"] = MigrationUtils.ParseBool(creatorNode?.GetAttribute("useholes"), false);

              settingsNode.InnerText = jSetting.ToString();
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Keeps the JSON and copies UseHoles to AllowHoles. PerformPlaneWise is read from the existing
    /// JSON after the new text is written. If it is not a boolean, the cast throws and the catch
    /// clears the settings and reports an error.
    /// </summary>
    private void MigrateSeededRegionGrowing(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.SeededRegionGrowing"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSettings = JObject.Parse(settingsNode.InnerText);
            jSettings["AllowHoles"] = jSettings["UseHoles"];

            settingsNode.InnerText = jSettings.ToString();

            requiresPlanewise |= !(bool)jSettings["PerformPlaneWise"];
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Uses the labeler JSON as the base. The old Bright key is copied to BrightObjects, and the
    /// plane-wise flag from the strategy element feeds requiresPlanewise.
    /// </summary>
    private void MigrateSimpleWatershedSegmenter(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.SimpleWatershed"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var creatorNode = settingsNode.SelectSingleNode("creator") as XmlElement;
          var labelerNode = settingsNode.SelectSingleNode("labeler") as XmlElement;

          if (labelerNode != null)
          {
            try
            {
              var jSetting = JObject.Parse(labelerNode.InnerText);

              jSetting["BrightObjects"] = jSetting["Bright"];
              jSetting["ObjectNamePattern"] = ExtractNamePattern(settingsNode);
              jSetting["Connectivity"] = TranslateConnectivity(jSetting["Connectivity"]?.ToObject<int>() ?? 0);
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["AllowHoles"] = MigrationUtils.ParseBool(creatorNode?.GetAttribute("useholes"), false);

              settingsNode.InnerText = jSetting.ToString();

              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"];
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// First renames AutoThreshold to IntensityThreshold and warns about legacy mode, ignoring
    /// parse errors. Then a second query, which already sees the new ids, migrates every
    /// IntensityThreshold.
    /// </summary>
    private void MigrateThresholdSegmenter(XmlDocument xmlDocument, SerializationContext serializationContext, ref Boolean requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.AutoThreshold"))
      {
        operation.SetAttribute("type-id", "calnera.analysis.segmentation.IntensityThreshold");
        {
          var labelerNode = operation.SelectSingleNode("settings/labeler");
          if (labelerNode != null)
          {
            try
            {
              var jFilter = JObject.Parse(labelerNode.InnerText);
              if (jFilter["UseLegacyMode"]?.ToObject<bool>() ?? false)
              {
                MigrationUtils.OperationWarning(serializationContext, operation, "The calculation of internal operation parameters has been updated to increase the accuracy and stability of the operation. Results may differ.");
              }
            }
            catch { }
          }
        }
      }
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.IntensityThreshold"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var strategyNode = settingsNode.SelectSingleNode("strategy") as XmlElement;
          var creatorNode = settingsNode.SelectSingleNode("creator") as XmlElement;
          // filter0 and filter1 are optional children of the filter element; only the labeler is
          // required.
          var filter0Node = settingsNode.SelectSingleNode("filter/filter0");
          var filter1Node = settingsNode.SelectSingleNode("filter/filter1");
          var labelerNode = settingsNode.SelectSingleNode("labeler") as XmlElement;

          if (labelerNode != null)
          {
            try
            {
              var jThreshold = JObject.Parse(labelerNode.InnerText);
              // When a filter child is absent, an empty object takes its place, so every key read
              // from it takes its default.
              var jFilter0 = filter0Node != null ? JObject.Parse(filter0Node.InnerText) : new JObject();
              var jFilter1 = filter1Node != null ? JObject.Parse(filter1Node.InnerText) : new JObject();

              JObject jSetting = new JObject();
              // The algorithm comes from the labelerid attribute of the settings element and is
              // mapped by the segmentation-specific translator.
              jSetting["Method"] = TranslateThresholdSegmentationAlgorithm(settingsNode.GetAttribute("labelerid"));
              jSetting["ObjectNamePattern"] = ExtractNamePattern(settingsNode);
              jSetting["Connectivity"] = TranslateConnectivity(jThreshold["Connectivity"]?.ToObject<int>() ?? 0);
              jSetting["PerformPlaneWise"] = MigrationUtils.ParseBool(strategyNode?.GetAttribute("planewise"), false);
              jSetting["AllowHoles"] = MigrationUtils.ParseBool(creatorNode?.GetAttribute("useholes"), false);
              jSetting["ThresholdType"] = TranslateThresholdType(jThreshold["ThresholdType"]?.ToObject<int>() ?? 0);
              jSetting["BrightObjects"] = jThreshold["Above"]?.ToObject<bool?>() ?? jThreshold["BrightObjects"]?.ToObject<bool>() ?? true;
              jSetting["Thinning"] = ((jThreshold["DenoisingFactor"]?.ToObject<double>() ?? 0) + 1) / 2;
              jSetting["Diameter"] = jThreshold["Diameter"]?.ToObject<double>() ?? 3;
              jSetting["LocalThreshold"] = jThreshold["MinimumSignalStrength"]?.ToObject<double>() ?? 0;
              jSetting["Quantile"] = jThreshold["Quantile"]?.ToObject<double>() ?? 0.5;
              jSetting["LowerQuantile"] = jThreshold["LowerQuantile"]?.ToObject<double>() ?? 0.5;
              jSetting["UpperQuantile"] = jThreshold["UpperQuantile"]?.ToObject<double>() ?? 1.0;
              jSetting["Threshold"] = jThreshold["Threshold"]?.ToObject<double>() ?? 127;
              jSetting["LowerThreshold"] = jThreshold["MinimumThreshold"]?.ToObject<double>() ?? 127;
              jSetting["UpperThreshold"] = jThreshold["MaximumThreshold"]?.ToObject<double>() ?? 255;
              jSetting["PreparationRange"] = MigrationUtils.DefaultIfEmpty(labelerNode.GetAttribute("preparation"), "TimePoint");
              // filter0 supplies the core threshold (FilterActive, and Threshold with default
              // 192), and filter1 supplies the size filter (Active and Size). A missing Size gets
              // a new default size filter object.
              jSetting["CoreThresholdFilterActive"] = jFilter0["FilterActive"]?.ToObject<bool>() ?? false;
              jSetting["CoreThreshold"] = jFilter0["Threshold"]?.ToObject<double>() ?? 192;
              jSetting["SizeFilterActive"] = jFilter1["Active"]?.ToObject<bool>() ?? false;
              jSetting["SizeFilter"] = jFilter1["Size"] ?? CreateSizeFilter();

              settingsNode.InnerText = jSetting.ToString();

              // As in the voxel threshold pass, only MeanLocal and MeanVarianceLocal in 3D count
              // toward requiresPlanewise.
              requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"]
                               && (((string)jSetting["Method"] == "MeanLocal") || ((string)jSetting["Method"] == "MeanVarianceLocal"));
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Copies three keys to their new names and keeps the originals; absent sources become JSON
    /// null under the new name.
    /// </summary>
    private void MigrateNeuronTracer(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.NeuronTracer"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            jSetting["TubularitySensitivity"] = jSetting["Tubularity"];
            jSetting["MaxSimplificationError"] = jSetting["SimplificationThreshold"];
            jSetting["KeepOnlyTracesWithCellBody"] = jSetting["KeepOnlyTracesWithSoma"];

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Prefers the object-name-pattern attribute, then annotation-name, then defaultPattern.
    /// GetAttribute returns an empty string for a missing attribute, so an empty attribute counts
    /// as missing. With string.Empty as the default, callers can tell whether any pattern was
    /// stored.
    /// </summary>
    private string ExtractNamePattern(XmlElement settingsNode, string defaultPattern = "$t #$I ($o)")
    {
      string namePattern = settingsNode.GetAttribute("object-name-pattern");
      if (string.IsNullOrEmpty(namePattern))
      {
        namePattern = settingsNode.GetAttribute("annotation-name");
      }

      if (string.IsNullOrEmpty(namePattern))
      {
        namePattern = defaultPattern;
      }
      return namePattern;
    }

    /// <summary>
    /// Same method names as the voxel threshold translator, but matched against the
    /// segmentation.intensity.threshold ids; unknown ids give Simple.
    /// </summary>
    private string TranslateThresholdSegmentationAlgorithm(string id)
    {
      switch (id)
      {
        case "calnera.analysis.segmentation.intensity.threshold.Range":
          return "Range";
        case "calnera.analysis.segmentation.intensity.threshold.Quantile":
          return "Quantile";
        case "calnera.analysis.segmentation.intensity.threshold.QuantileRange":
          return "QuantileRange";
        case "calnera.analysis.segmentation.intensity.threshold.Auto":
          return "Auto";
        case "calnera.analysis.segmentation.intensity.threshold.MeanLocal":
          return "MeanLocal";
        case "calnera.analysis.segmentation.intensity.threshold.MeanVarianceLocal":
          return "MeanVarianceLocal";
        case "calnera.analysis.segmentation.intensity.threshold.Simple":
        default:
          return "Simple";
      }
    }

    /// <summary>
    /// 1 gives FullXY and 2 gives Full; 0, missing and any other value give Face.
    /// </summary>
    private string TranslateConnectivity(int connectivity)
    {
      switch (connectivity)
      {
        case 1:
          return "FullXY";
        case 2:
          return "Full";
        case 0:
        default:
          return "Face";
      }
    }

    /// <summary>
    /// 1 gives ContainerSemantic and 2 ContainerInstance; anything else gives ONNXSemantic.
    /// </summary>
    private string TranslateDLModelType(int modelType)
    {
      switch (modelType)
      {
        case 1:
          return "ContainerSemantic";
        case 2:
          return "ContainerInstance";
        case 0:
        default:
          return "ONNXSemantic";
      }
    }

    /// <summary>
    /// Returns a new object on every call, so no two operations share one default size filter
    /// token. Type is written as the integer 1.
    /// </summary>
    private JObject CreateSizeFilter()
    {
      return new JObject()
      {
        ["LowerValue"] = 0.0,
        ["UpperValue"] = 100.0,
        ["Type"] = 1,
      };
    }

    /// <summary>
    /// Converts each selection operation's JSON. Zoom becomes Scaling, the Bounds rectangle string
    /// and the plane and frame lists become one inclusive X/Y/Z/T bounds object, and the enum
    /// integers become names. Through runsOnSinglePlane it reports whether the selection covers one
    /// plane without cropping and without a current time point or image set hint.
    /// </summary>
    private void MigrateSelection(XmlDocument xmlDocument, SerializationContext serializationContext, out bool runsOnSinglePlane)
    {
      // False unless a selection migrates successfully. Each successful selection overwrites the
      // value, and a failing one leaves the previous value in place.
      runsOnSinglePlane = false;

      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.selection"))
      {
        var settingsNode = operation.SelectSingleNode("settings");
        try
        {
          var jSettings = JObject.Parse(settingsNode.InnerText);

          // A missing zoom, or one that is zero or negative, becomes 1.
          var zoom = jSettings["Zoom"]?.ToObject<double?>()??1;
          if (zoom <= 0)
            zoom = 1;
          jSettings["Scaling"] = zoom;
          // The flag is inverted: ZoomXYOnly true means scaling leaves Z out, and a missing value
          // means Z is included.
          jSettings["ScalingIncludeZ"] = !(jSettings["ZoomXYOnly"]?.ToObject<bool>() ?? false);

          int left2d = 0, right2d = 0, top = 0, bottom = 0, z1 = 0, z2 = 0, t1 = 0, t2 = 0;
          System.Drawing.RectangleConverter rectConverter = new System.Drawing.RectangleConverter();

          // Bounds is required and is parsed by the invariant RectangleConverter as x, y, width,
          // height. A missing key throws and lands in the catch.
          var bounds = (Rectangle)rectConverter.ConvertFromInvariantString(jSettings["Bounds"].ToObject<string>());
          left2d = bounds.Left;
          // Right and Bottom of a Rectangle are exclusive, so one is subtracted to get inclusive
          // bounds. Example: 10, 20, 100, 50 gives X 10 to 109 and Y 20 to 69.
          right2d = bounds.Right - 1;
          top = bounds.Top;
          bottom = bounds.Bottom - 1;

          // An empty or missing plane list leaves Z at 0 to 0, which counts as a single plane
          // below.
          string translatedZ = jSettings["Planes"]?.ToObject<string>();
          if (!string.IsNullOrEmpty(translatedZ))
          {
            var z = ChannelRangeConverter.FromOneBasedString(translatedZ);
            if (z.Length > 0)
            {
              // The first and last parsed entries become the range. A count that differs from the
              // span means gaps: entries 0, 1, 2, 4 give 0 to 4. That span of 5 against 4 entries
              // raises the warning, and the enclosing range is kept.
              z1 = z[0];
              z2 = z[z.Length - 1];

              if (z.Length != z2 - z1 + 1)
              {
                MigrationUtils.OperationWarning(serializationContext, operation, "Gaps in plane selection are not supported anymore. Enclosing range will be used instead.");
              }
            }
          }

          // Frames follow the same rule as planes: enclosing range, warning on gaps, and 0 to 0
          // when the list is empty.
          string translatedT = jSettings["Frames"]?.ToObject<string>();
          if (!string.IsNullOrEmpty(translatedT))
          {
            var t = ChannelRangeConverter.FromOneBasedString(translatedT);
            if (t.Length > 0)
            {
              t1 = t[0];
              t2 = t[t.Length - 1];
              if (t.Length != t2 - t1 + 1)
              {
                MigrationUtils.OperationWarning(serializationContext, operation, "Gaps in time point selection are not supported anymore. Enclosing range will be used instead.");
              }
            }
          }

          // The new bounds object replaces the old Bounds string under the same key.
          var jBounds = new JObject();
          jBounds["X1"] = left2d;
          jBounds["X2"] = right2d;
          jBounds["Y1"] = top;
          jBounds["Y2"] = bottom;
          jBounds["Z1"] = z1;
          jBounds["Z2"] = z2;
          jBounds["T1"] = t1;
          jBounds["T2"] = t2;
          jSettings["Bounds"] = jBounds;
          // A missing CropToBounds counts as false.
          jSettings["CropInputData"] = jSettings["CropToBounds"]?.ToObject<bool>()??false;

          // Document and ScopeID are copied to FilePath and ImageSetId; the old keys stay.
          jSettings["FilePath"] = jSettings["Document"];
          jSettings["ImageSetId"] = jSettings["ScopeID"];

          jSettings["SelectionHint"] = TranslateSelectionHint(jSettings["SelectionHint"]?.ToObject<int>() ?? 0);
          // A missing PixelType reads as -1 and therefore maps to Invalid; a stored 0 would give
          // UInt8.
          jSettings["PixelType"] = TranslatePixelType(jSettings["PixelType"]?.ToObject<int>() ?? -1);

          settingsNode.InnerText = jSettings.ToString();

          // A single plane needs Z1 equal to Z2, cropping off, and a hint other than
          // CurrentTimePoint and CurrentImageSet. A plane list with one entry, CurrentView and no
          // cropping counts; the same selection with CropInputData true does not.
          runsOnSinglePlane = (z1 == z2) && !(bool)jSettings["CropInputData"] &&
                              (string)jSettings["SelectionHint"] != "CurrentTimePoint" &&
                              (string)jSettings["SelectionHint"] != "CurrentImageSet";
        }
        catch
        {
          settingsNode.InnerText = string.Empty;
          MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
        }
      }
    }

    /// <summary>
    /// 4 and 5 both give Custom; 0 and unknown values give CurrentView.
    /// </summary>
    private string TranslateSelectionHint(int value)
    {
      switch (value)
      {
        case 1:
          return "CurrentPlane";
        case 2:
          return "CurrentTimePoint";
        case 3:
          return "CurrentImageSet";
        case 4:
        case 5:
          return "Custom";
        case 0:
        default:
          return "CurrentView";
      }
    }

    /// <summary>
    /// Only 0 to 3 are valid. -1, used when the value is missing, and any other value give Invalid.
    /// </summary>
    private string TranslatePixelType(int pixelType)
    {
      switch (pixelType)
      {
        case 0:
          return "UInt8";
        case 1:
          return "UInt16";
        case 2:
          return "UInt32";
        case 3:
          return "Float32";
        default:
          return "Invalid";
      }
    }

    /// <summary>
    /// Two type-ids. DistanceFilter copies ExportMatrixFilename to FilePath and also names its
    /// FilterMode and Relation integers. Distances only gets the FilePath copy.
    /// </summary>
    private void MigrateDistances(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.DistanceFilter"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            jSetting["FilePath"] = jSetting["ExportMatrixFilename"];
            // Missing FilterMode and Relation read as 0, giving None for both.
            jSetting["FilterMode"] = TranslateDistanceFilterMode(jSetting["FilterMode"]?.ToObject<int>() ?? 0);
            jSetting["Relation"] = TranslateSubjectReferenceRelation(jSetting["Relation"]?.ToObject<int>() ?? 0);

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }

      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.Distances"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            jSetting["FilePath"] = jSetting["ExportMatrixFilename"];

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// 1 to 7 map to comparison names, with 6 and 7 the range modes; 0 and other values give None.
    /// </summary>
    private string TranslateDistanceFilterMode(int mode)
    {
      switch (mode)
      {
        case 1:
          return "GreatherThan";
        case 2:
          return "GreaterEqualThan";
        case 3:
          return "EqualTo";
        case 4:
          return "LessEqualThan";
        case 5:
          return "LessThan";
        case 6:
          return "InRange";
        case 7:
          return "NotInRange";
        case 0:
        default:
          return "None";
      }
    }

    /// <summary>
    /// 1 gives Parent and 2 Sibling; everything else gives None.
    /// </summary>
    private string TranslateSubjectReferenceRelation(int relation)
    {
      switch (relation)
      {
        case 1:
          return "Parent";
        case 2:
          return "Sibling";
        case 0:
        default:
          return "None";
      }
    }

    /// <summary>
    /// Each entry of FilterParts is changed in place, so the edits are part of jSetting when it is
    /// serialised. A missing Mode gives SingleFeature and a missing Comparison gives None.
    /// </summary>
    private void MigrateFeatureFilter(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.FeatureFilter"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            foreach (var filterPart in jSetting["FilterParts"].ToJArray())
            {
              filterPart["Mode"] = TranslateFeatureFilterMode(filterPart["Mode"]?.ToObject<int>() ?? 0);
              filterPart["Comparison"] = TranslateComparisonMode(filterPart["Comparison"]?.ToObject<int>() ?? 0);
            }

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    private string TranslateFeatureFilterMode(int mode)
    {
      switch (mode)
      {
        case 1:
          return "Ratio";
        case 2:
          return "Tag";
        case 3:
          return "Type";
        case 0:
        default:
          return "SingleFeature";
      }
    }

    /// <summary>
    /// Returns a JToken through the implicit string conversion, with the same mapping as the
    /// distance filter mode.
    /// </summary>
    private JToken TranslateComparisonMode(int mode)
    {
      switch (mode)
      {
        case 1:
          return "GreatherThan";
        case 2:
          return "GreaterEqualThan";
        case 3:
          return "EqualTo";
        case 4:
          return "LessEqualThan";
        case 5:
          return "LessThan";
        case 6:
          return "InRange";
        case 7:
          return "NotInRange";
        case 0:
        default:
          return "None";
      }
    }

    /// <summary>
    /// Renames the type-id into the volume namespace. It then replaces the Feature object by a
    /// descriptor holding its Id as FeatureId and the top-level FeatureValueIndex as ValueIndex.
    /// </summary>
    private void MigrateGroupByFeature(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.GroupObjectsByFeature"))
      {
        operation.SetAttribute("type-id", "calnera.analysis.volume.GroupObjectsByFeature");
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            // Migrate FeatureDescriptor
            var jFeature = jSetting["Feature"];

            // An empty Feature is kept as it is; only a Feature with values is converted. A
            // missing Feature key leaves jFeature null, so this access throws into the catch.
            if (jFeature.HasValues)
            {
              JObject jFeatureDescriptor = new JObject();

              jFeatureDescriptor["FeatureId"] = jFeature["Id"];
              jFeatureDescriptor["ValueIndex"] = jSetting["FeatureValueIndex"];

              jSetting["Feature"] = jFeatureDescriptor;
            }

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// GroupPerInput is copied to CreateAGroupPerInput, with false when absent.
    /// CreateAGroupPerTimePoint comes from an attribute of the settings element, not from the JSON.
    /// </summary>
    private void MigrateGroupObjects(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.ObjectGrouping"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            jSetting["CreateAGroupPerInput"] = jSetting["GroupPerInput"] ?? false;
            jSetting["CreateAGroupPerTimePoint"] = MigrationUtils.ParseBool(settingsNode.GetAttribute("createAGroupPerTimePoint"), false);

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Moves oc_configuration out of the settings as a classifier element on the operation, then
    /// empties the settings text. Operations without that child are left alone.
    /// </summary>
    private void MigrateMachineLearningClassification(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.ObjectClassification"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var ocNode = settingsNode?.SelectSingleNode("oc_configuration") as XmlElement;

          if (ocNode != null)
          {
            try
            {
              var classifierNode = MigrationUtils.RenameNode(ocNode, "classifier");
              operation.AppendChild(classifierNode);

              // The classifier has already been appended to the operation, so emptying the
              // settings text does not remove it.
              settingsNode.InnerText = string.Empty;
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Same three key copies as the neuron tracer segmentation migrator; keep both in step.
    /// </summary>
    private void MigrateNeuronTracerFromCellBody(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.NeuronTracerFromCellBody"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            jSetting["TubularitySensitivity"] = jSetting["Tubularity"];
            jSetting["MaxSimplificationError"] = jSetting["SimplificationThreshold"];
            jSetting["KeepOnlyTracesWithCellBody"] = jSetting["KeepOnlyTracesWithSoma"];

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// The modifier child's JSON becomes the whole settings document. ModificationType is read and
    /// written back as a name under Modification, with 0 or missing giving Subtract. Operations
    /// without a modifier are untouched.
    /// </summary>
    private void MigrateObjectMath(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.ObjectMath"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var modifierNode = settingsNode?.SelectSingleNode("modifier") as XmlElement;
          if (settingsNode != null && modifierNode != null)
          {
            try
            {
              var jSetting = JObject.Parse(modifierNode.InnerText);

              jSetting["Modification"] = TranslateMathModification(jSetting["ModificationType"]?.ToObject<int>() ?? 0);
              // This default pattern differs from the one the segmenters fall back to.
              jSetting["ObjectNamePattern"] = ExtractNamePattern(settingsNode, "$n ($o)");

              settingsNode.InnerText = jSetting.ToString();
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// 1 gives Intersect and 2 Merge; anything else gives Subtract.
    /// </summary>
    private string TranslateMathModification(int modification)
    {
      switch (modification)
      {
        case 1:
          return "Intersect";
        case 2:
          return "Merge";
        case 0:
        default:
          return "Subtract";
      }
    }

    /// <summary>
    /// Renames VolumeModification to volume.Morphology. It reads the integer Modification key into
    /// a Method name and always sets Shape to Box; the old key stays.
    /// </summary>
    private void MigrateObjectModification(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.VolumeModification"))
      {
        operation.SetAttribute("type-id", "calnera.analysis.volume.Morphology");
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            // A missing Modification reads as 0 and gives FillInclusions; a stored 2 gives
            // Dilation.
            jSetting["Method"] = TranslateModification(jSetting["Modification"]?.ToObject<int>() ?? 0);
            jSetting["Shape"] = "Box";
            jSetting["ObjectNamePattern"] = ExtractNamePattern(settingsNode, "$n ($o)");

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// 1 to 5 give ExtractInclusions, Dilation, Erosion, Closing and Opening; 0 and unknown values
    /// give FillInclusions.
    /// </summary>
    private string TranslateModification(int modification)
    {
      switch (modification)
      {
        case 1:
          return "ExtractInclusions";
        case 2:
          return "Dilation";
        case 3:
          return "Erosion";
        case 4:
          return "Closing";
        case 5:
          return "Opening";
        case 0:
        default:
          return "FillInclusions";
      }
    }

    /// <summary>
    /// Copies ScripFileName to ScripFilePath and sets the name pattern. The default passed is the
    /// same one ExtractNamePattern would use without an argument.
    /// </summary>
    private void MigratePythonModification(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.PythonSegmentModificationScriptingOperation"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            jSetting["ScripFilePath"] = jSetting["ScripFileName"];
            jSetting["ObjectNamePattern"] = ExtractNamePattern(settingsNode, "$t #$I ($o)");

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Same steps as seeded region growing: UseHoles is copied to AllowHoles, and the existing
    /// PerformPlaneWise must be a boolean, or the catch clears the settings that were just written.
    /// </summary>
    private void MigrateRegionGrowing(XmlDocument xmlDocument, SerializationContext serializationContext, ref bool requiresPlanewise)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.RegionGrowing"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            jSetting["AllowHoles"] = jSetting["UseHoles"];

            settingsNode.InnerText = jSetting.ToString();

            requiresPlanewise |= !(bool)jSetting["PerformPlaneWise"];
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    /// <summary>
    /// Like the object-math migration, the modifier JSON replaces the settings with only the name
    /// pattern added. Operations without a modifier child are untouched.
    /// </summary>
    private void MigrateSplitObjects(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.ObjectSplit"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          var modifierNode = settingsNode?.SelectSingleNode("modifier") as XmlElement;

          if (settingsNode != null && modifierNode != null)
          {
            try
            {
              var jSetting = JObject.Parse(modifierNode.InnerText);

              jSetting["ObjectNamePattern"] = ExtractNamePattern(settingsNode, "$n ($o)");

              settingsNode.InnerText = jSetting.ToString();
            }
            catch
            {
              settingsNode.InnerText = string.Empty;
              MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Both tracker type-ids get the same copies: merge keys become fusion keys, split keys become
    /// division keys, MaxFrameGap becomes MaxTimeGap, plus the motion keys and DoDeleteZeroTracks.
    /// Old keys stay, and absent ones become JSON null under the new name.
    /// </summary>
    private void MigrateTracking(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.tracking.Tracking"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            jSetting["MotionType"] = jSetting["Motion"];
            jSetting["ComputeMaxDistance"] = jSetting["UseAutomaticMaxDistance"];
            jSetting["MaxTimePoints"] = jSetting["MotionTimePoints"];
            jSetting["AllowFusions"] = jSetting["AllowMerges"];
            jSetting["AllowDivisions"] = jSetting["AllowSplits"];
            jSetting["MinFusionTime"] = jSetting["MinMergedTime"];
            jSetting["LimitFusions"] = jSetting["LimitMerges"];
            jSetting["MaxFusions"] = jSetting["MaxMerges"];
            jSetting["LimitDivisions"] = jSetting["LimitSplits"];
            jSetting["MaxDivisions"] = jSetting["MaxSplits"];
            jSetting["MaxTimeGap"] = jSetting["MaxFrameGap"];

            jSetting["DeleteZeroTracks"] = jSetting["DoDeleteZeroTracks"];

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }

      // Second tracker id; keep these copies in step with the loop above.
      foreach (XmlElement operation in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.tracking.AssignmentTracker"))
      {
        if (operation.SelectSingleNode("settings") is XmlElement settingsNode)
        {
          try
          {
            var jSetting = JObject.Parse(settingsNode.InnerText);

            jSetting["MotionType"] = jSetting["Motion"];
            jSetting["ComputeMaxDistance"] = jSetting["UseAutomaticMaxDistance"];
            jSetting["MaxTimePoints"] = jSetting["MotionTimePoints"];
            jSetting["AllowFusions"] = jSetting["AllowMerges"];
            jSetting["AllowDivisions"] = jSetting["AllowSplits"];
            jSetting["MinFusionTime"] = jSetting["MinMergedTime"];
            jSetting["LimitFusions"] = jSetting["LimitMerges"];
            jSetting["MaxFusions"] = jSetting["MaxMerges"];
            jSetting["LimitDivisions"] = jSetting["LimitSplits"];
            jSetting["MaxDivisions"] = jSetting["MaxSplits"];
            jSetting["MaxTimeGap"] = jSetting["MaxFrameGap"];

            jSetting["DeleteZeroTracks"] = jSetting["DoDeleteZeroTracks"];

            settingsNode.InnerText = jSetting.ToString();
          }
          catch
          {
            settingsNode.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, operation, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }
  }
}
