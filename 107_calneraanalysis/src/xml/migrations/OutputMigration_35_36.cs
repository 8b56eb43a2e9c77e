/*
 * Upgrades a pipeline from 3.5 to 3.6. Every operation whose settings carry CustomNames gets its
 * outputs element rebuilt from those names. After that, each spot detection or blob finder
 * operation is renamed to the deprecated blob finder type, and its XML settings are flattened into
 * a single JSON object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using calnera.analysis.core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.xml.migrations
{
  internal class OutputMigration_35_36 : PipelineMigration
  {
    public OutputMigration_35_36() : base(SerializationContext.Version3_5) { }

    public override void Run(XmlDocument document, SerializationContext serializationContext, out Version newVersion)
    {
      PerformInputMigration(document, serializationContext);
      newVersion = SerializationContext.Version3_6;
    }

    private void PerformInputMigration(XmlDocument xmlDocument, SerializationContext context)
    {
      foreach (var operation in xmlDocument.SelectNodes("pipeline/operations/operation").OfType<XmlElement>())
      {
        UpdateOperation(operation);
      }

      UpdateBlobFinder(xmlDocument, context);
    }

    private void UpdateOperation(XmlElement operation)
    {
      if (operation.SelectSingleNode("settings") is not XmlElement settingsElement)
        return;

      // Operations without usable CustomNames keep their outputs as they are.
      if (!settingsElement.TryGetNonEmptyString("CustomNames", out var customNames))
        return;

      // For CustomNames {"a":"Red"}, the outputs text becomes
      // [{"Channels":[{"v":1,"p":"a","n":"Red","a":true}]}].
      var customNamesDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(customNames);
      var outputsElement = operation.SelectSingleNode("outputs");
      if (outputsElement == null)
      {
        // A missing outputs element is created; an existing one has its whole content replaced.
        outputsElement = operation.OwnerDocument.CreateNode(XmlNodeType.Element, "outputs", "");
        operation.AppendChild(outputsElement);
      }

      // Each CustomNames entry becomes one channel with v=1, p=key, n=value, a=true. Keys and
      // values are inserted as JSON string literals.
      outputsElement.InnerText = "[{\"Channels\":[" + string.Join(",", customNamesDictionary.Select(entry =>
      $"{{\"v\":1,\"p\":{JsonConvert.ToString(entry.Key)},\"n\":{JsonConvert.ToString(entry.Value)},\"a\":true}}").ToArray()) + "]}]";
    }

    private void UpdateBlobFinder(XmlDocument xmlDocument, SerializationContext context)
    {
      foreach (XmlElement node in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.SpotDetection' or @type-id='calnera.analysis.segmentation.BlobFinder']"))
      {
        // The type is renamed even when the operation has no settings element.
        node.SetAttribute("type-id", "calnera.analysis.segmentation.BlobFinderDeprecated");

        if (node.SelectSingleNode("settings") is not XmlElement settings)
          continue;

        // Child elements are read into this object first, because assigning InnerText at the end
        // replaces all of them with the JSON text.
        JObject newData = [];
        if (settings.SelectSingleNode("labeler") is XmlElement labeler)
        {
          var data = JObject.Parse(labeler.InnerText);
          newData["Connectivity"] = ConvertConnectivity((int?)data["Connectivity"]);
          newData["Diameter"] = data["Diameter"];
          newData["Level"] = data["Level"];
          newData["Threshold"] = data["Threshold"];
          newData["UseExponentialNormalization"] = false;

          // Local normalization is chosen only when the preparation attribute parses as true; a
          // missing or any other value gives global normalization.
          if (bool.TryParse(labeler.GetAttribute("preparation"), out bool local) && local)
          {
            newData["Normalization"] = "FirstTimePointLocal";
          }
          else
          {
            newData["Normalization"] = "FirstTimePointGlobal";
          }

          if ((bool?)data["UseLegacyMode"] == true)
          {
            context.CurrentComponent = node.GetAttribute("name");
            context.Warning("The algorithms to detect blobs have changed. The resulting blobs may differ in number and shape.");
          }
        }

        if (settings.SelectSingleNode("creator") is XmlElement creator)
        {
          // These attribute strings are stored as they are, and as an empty string when the
          // attribute is absent.
          newData["AllowHoles"] = creator.GetAttribute("useholes");
        }

        if (settings.SelectSingleNode("strategy") is XmlElement strategy)
        {
          newData["PerformPlaneWise"] = strategy.GetAttribute("planewise");
        }

        // The name pattern falls back from object-name-pattern to annotation-name and then to a
        // fixed default.
        var pattern = settings.GetAttribute("object-name-pattern");
        if (string.IsNullOrWhiteSpace(pattern))
        {
          pattern = settings.GetAttribute("annotation-name");
        }
        if (string.IsNullOrWhiteSpace(pattern))
        {
          pattern = "$t #$I ($o)";
        }
        newData["ObjectNamePattern"] = pattern;

        settings.InnerText = newData.ToString();
      }
    }

    private static JToken ConvertConnectivity(int? connectivity)
    {
      // Connectivity values 0, 1 and 2 map to Face, FullXY and Full; null or any other value falls
      // back to FullXY.
      if (connectivity.HasValue)
      {
        switch (connectivity.Value)
        {
          case 0:
            return "Face";
          case 1:
            return "FullXY";
          case 2:
            return "Full";
        }
      }

      return "FullXY";
    }
  }
}
