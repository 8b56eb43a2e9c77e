/*
 * Upgrades a saved pipeline from version 4.2 to 4.3 by rewriting JSON stored in operation settings
 * and in the document's features node. Run applies four steps in a fixed order and then reports
 * 4.3. The three settings steps parse each matching operation's settings, edit keys and write the
 * JSON back. When processing fails, they empty the settings and record an operation error. The
 * distances step first gathers the names of statistics features from Distances operations and only
 * then edits the stored feature definitions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using calnera.analysis.core;

using calnera.objectstore.features;

using calnera.units;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.xml.migrations
{
  public class Migration_42_43 : PipelineMigration
  {
    public Migration_42_43() : base(SerializationContext.Version4_2) { }

    public override void Run(XmlDocument xmlDocument, SerializationContext serializationContext, out Version newVersion)
    {
      MigrateDLReconstruction(xmlDocument, serializationContext);
      MigrateDLSegmentation(xmlDocument, serializationContext);
      MigrateCellpose(xmlDocument, serializationContext);
      MigrateDistancesFeature(xmlDocument, serializationContext);

      newVersion = SerializationContext.Version4_3;
    }

    private void MigrateDistancesFeature(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      List<string> statisticsNamesToUpgrade = new List<string>();

      foreach (var node in MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.Distances"))
      {
        if (node.SelectSingleNode("settings") is XmlElement settings)
        {
          try
          {
            JObject parameters = JObject.Parse(settings.InnerText);
            // Only operations that store statistics contribute a name; a missing or empty
            // StatisticsFeatureName falls back to the name derived by GetDefaultStatisticsName.
            if ((bool?)parameters["StoreStatistics"] == true)
            {
              string? statisticsName = (string?)parameters["StatisticsFeatureName"];
              if (string.IsNullOrEmpty(statisticsName))
              {
                statisticsName = GetDefaultStatisticsName(node, parameters);
              }
                  
              statisticsNamesToUpgrade.Add(statisticsName);
            }
          }
          catch
          {
            // A bad settings text is reported against its operation, and the loop continues with
            // the next one.
            MigrationUtils.OperationError(serializationContext, node, "Distances features could not be extracted.");
          }
        }
      }

      // When there are no statistics to upgrade, the features node is left untouched.
      if (statisticsNamesToUpgrade.Count == 0)
      {
        return;
      }

      XmlNode? featuresNode = xmlDocument.DocumentElement.SelectSingleNode("features");
      if (featuresNode is not null)
      {
        try
        {
          VersionedFeatureInfo? features = null;

          using (var reader = new JsonTextReader(new StringReader(featuresNode.InnerText)))
          {
            var token = JToken.ReadFrom(reader);
            // Features may be stored as a bare array, which is wrapped in a versioned object
            // marked 3.0, or already as a versioned object; either way they are written back in
            // the versioned form.
            if (token.Type == JTokenType.Array)
            {
              features = new VersionedFeatureInfo
              {
                Version = "3.0"
              };
              features.Features = token.ToObject<FeatureInfo[]>();
            }
            else
            {
              features = token.ToObject<VersionedFeatureInfo>();
            }
          }

          if (features?.Features is not null)
          {
            foreach (var featureToUpgrade in statisticsNamesToUpgrade)
            {
              var feature = features.Features.FirstOrDefault(feature => feature.Name == featureToUpgrade);
              if (feature is not null)
              {
                // Only the first feature with a matching name is changed, and only the quoted
                // token "Std" inside its parameter string becomes "SD".
                feature.Parameter = feature.Parameter.Replace("\"Std\"", "\"SD\"");
              }
            }

            // The node is rewritten only after every name has been handled, so a failure above
            // leaves it as it was and records a document-level error.
            featuresNode.InnerText = JsonConvert.SerializeObject(features);
          }
        }
        catch
        {
          serializationContext.Error("Distances features could not be updated.");
        }
      }
    }

    private string GetDefaultStatisticsName(XmlElement node, JObject settings)
    {
      bool nearestActive = (bool?)settings["SetLimitForTargets"] == true;
      string name = node.GetAttribute("name");
      string statisticSuffix = "-Statistics-";
      int nearestCount = (int?)settings["NClosestTargets"] ?? 3;

      // For a node named Dist with SetLimitForTargets true and no NClosestTargets, this yields
      // "Dist-Statistics-3"; with the limit off, it yields "Dist-Statistics-all".
      return nearestActive ? name + statisticSuffix + nearestCount : name + statisticSuffix + "all";
    }
    private void MigrateDLReconstruction(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      var nodes = MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.voxel.DLReconstructionOnnxVoxelOperation");
      foreach (var node in nodes)
      {
        if (node.SelectSingleNode("settings") is XmlElement settings)
        {
          try
          {
            JObject parameters = JObject.Parse(settings.InnerText);

            // Existing normalization values are overwritten, not merged, so every reconstruction
            // operation ends up with full-range normalization from 0 to 255.
            parameters["Normalization"] = "FullRange";
            parameters["MinNormalization"] = 0.0;
            parameters["MaxNormalization"] = 255.0;
            settings.InnerText = parameters.ToString();
          }
          catch
          {
            settings.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, node, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    private void MigrateDLSegmentation(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      var nodes = MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.DLSegmentationOperation");
      foreach (var node in nodes)
      {
        if (node.SelectSingleNode("settings") is XmlElement settings)
        {
          try
          {
            JObject parameters = JObject.Parse(settings.InnerText);

            // Applies the same forced full-range normalization from 0 to 255 as for reconstruction
            // operations.
            parameters["Normalization"] = "FullRange";
            parameters["MinNormalization"] = 0.0;
            parameters["MaxNormalization"] = 255.0;
            settings.InnerText = parameters.ToString();
          }
          catch
          {
            settings.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, node, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }

    private void MigrateCellpose(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      var nodes = MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.CellposeSegmentationOperation");
      foreach (var node in nodes)
      {
        if (node.SelectSingleNode("settings") is XmlElement settings)
        {
          try
          {
            var parameters = JObject.Parse(settings.InnerText);

            // Existing quantiles are kept and only missing ones get 0.01 and 0.99; a value that
            // cannot be read as a number throws into the catch.
            parameters["LowerQuantile"] = (double?)parameters["LowerQuantile"] ?? 0.01;
            parameters["UpperQuantile"] = (double?)parameters["UpperQuantile"] ?? 0.99;
            settings.InnerText = parameters.ToString();
          }
          catch
          {
            settings.InnerText = string.Empty;
            MigrationUtils.OperationError(serializationContext, node, "The settings could not be loaded, using defaults.");
          }
        }
      }
    }
  }
}
