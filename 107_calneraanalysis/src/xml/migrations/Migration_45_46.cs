/*
 * Upgrades pipeline settings from 4.5 to 4.6 as a behavior migration. Four steps edit the JSON
 * settings of Distances, deep-learning segmentation, Cellpose and intensity threshold operations.
 * base.Run is called last and supplies the new version. Except in the intensity threshold step, a
 * settings text that cannot be processed is emptied and reported as an operation error.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.preferences;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.xml.migrations
{
  public class Migration_45_46 : BehaviorMigration
  {
    public Migration_45_46() : base(SerializationContext.Version4_5, SerializationContext.Version4_6) { }

    public override void Run(XmlDocument xmlDocument, SerializationContext serializationContext, out Version newVersion)
    {
      MigrateCellpose(xmlDocument, serializationContext);
      MigrateDistances(xmlDocument, serializationContext);
      MigrateDLSegmentation(xmlDocument, serializationContext);
      MigrateIntensityThresholdSegmenter(xmlDocument, serializationContext);

      base.Run(xmlDocument, serializationContext, out newVersion);
    }

    private void MigrateDistances(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      var nodes = MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.volume.Distances");

      foreach (var node in nodes)
      {
        if (node.SelectSingleNode("settings") is XmlElement settings)
        {
          try
          {
            JObject parameters = JObject.Parse(settings.InnerText);
            // Every Distances operation is switched to source filtering, whatever it held before.
            parameters["FilterSources"] = true;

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

            // Existing labeling values are overwritten with automatic labeling at a 0.5 threshold.
            parameters["LabelingMethod"] = "Auto";
            parameters["LabelingThreshold"] = 0.5;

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
            var model = parameters["Model"].ToString();
            // Only CPSAM models keep their stored DiameterActive; every other model has it forced
            // on. A missing Model, or a missing DiameterActive on a CPSAM model, throws and ends
            // in emptied settings.
            parameters["DiameterActive"] = model == "CPSAM" ? (bool)parameters["DiameterActive"] : true;
            int diameter = 30;
            // Built-in models get a file path in the preferred model folder and a preset diameter
            // of 17 for nuclei and 30 otherwise; an external model reuses ExternalModelFilePath
            // and keeps 30.
            if (model != "external")
            {
              string modelPath = GetCellposeModelPath(model);
              parameters["ModelFilePath"] = modelPath;
              diameter = model == "nuclei" ? 17 : 30;
            }
            else
            {
              parameters["ModelFilePath"] = parameters["ExternalModelFilePath"];
            }
            parameters["ExpectedDiameter"] = diameter;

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

    private void MigrateIntensityThresholdSegmenter(XmlDocument xmlDocument, SerializationContext serializationContext)
    {
      // The deprecated and the current threshold operation types are migrated the same way.
      var nodes = MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.DeprecatedIntensityThreshold")
                                .Concat(MigrationUtils.GetOperationsByTypeId(xmlDocument, "calnera.analysis.segmentation.IntensityThreshold"));
      foreach (var node in nodes)
      {
        if (node.SelectSingleNode("settings") is XmlElement settings)
        {
          // Settings that fail here are left unchanged, and no error is recorded.
          try
          {
            var parameters = JObject.Parse(settings.InnerText);
            parameters["InvertedThresholds"] = false;
            // The inverted range method becomes a plain range with InvertedThresholds set; every
            // other method gets InvertedThresholds false.
            if ((string)parameters["Method"] == "InvertedRange")
            {
              parameters["Method"] = "Range";
              parameters["InvertedThresholds"] = true;

            }
            settings.InnerText = parameters.ToString();
          }
          catch
          {
          }
        }
      }
    }
    private string GetCellposeModelPath(string modelName)
    {
      string? directory = CellposePreferences.Get().CellposeModelDirectoryPath;
      try
      {
        // With folder "models" and model "cyto", this gives models/cyto.onnx; an empty folder or
        // name, or a path error, returns the bare model name.
        if (!string.IsNullOrEmpty(directory) && !string.IsNullOrEmpty(modelName))
        {
          string modelPath = Path.Combine(directory, modelName);
          return Path.ChangeExtension(modelPath, ".onnx");
        }
        else
        {
          return modelName;
        }
      }
      catch
      {
        return modelName;
      }
    }
  }
}
