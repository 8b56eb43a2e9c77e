/*
 * Upgrades a serialized analysis pipeline from version 3.4 to 3.5 by rewriting each operation
 * element in the XML document. Run performs the steps in a fixed order. First it writes JSON input
 * descriptions into each operation's inputs element. Next it splits compartment operations that
 * have several top-level nodes. Then it appends outputs elements, and finally it patches the
 * labeler settings JSON of one segmentation type. The order matters: the split step parses the
 * JSON inputs written by the input step, and the output step must see the cloned part operations
 * and the retyped merge operation. The field shared between the input step and the split step
 * records which compartment elements need splitting and the sizes of their parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using calnera.analysis.core;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.xml.migrations;

/// <summary>
///  Add input/output info to pipeline and migrate ML settings.
/// </summary>
internal class InputMigration_34_35 : PipelineMigration
{
   /// <summary>
   /// Filled by TransformCompartmentsOperation during the input step and consumed by
   /// PerformCompartmentSplits. It maps each compartment operation element to the number of
   /// flattened nodes in each part, in node order.
   /// </summary>
   private readonly Dictionary<XmlElement, int[]> m_compartmentOperationsToSplit = new();

   /// <summary>
   /// Declares 3.4 as the only source version this migration handles.
   /// </summary>
   public InputMigration_34_35()
      : base([SerializationContext.Version3_4])
   { }

   public override void Run(XmlDocument document, SerializationContext serializationContext, out Version newVersion)
   {
      // The input step must run first. It replaces the inputs/port child elements with JSON text,
      // and the later steps read that JSON rather than the port elements.
      PerformInputMigration(document, serializationContext);

      if (m_compartmentOperationsToSplit.Any())
      {
         // Splitting comes before the output step, so that the output step also gives each cloned
         // part operation, and the retyped original, an outputs element.
         PerformCompartmentSplits(document);
      }

      PerformOutputMigration(document, serializationContext);

      // The labeler change reads nothing that the earlier steps write, so its position in the
      // sequence only affects the order of the edits.
      MigrateML(document, serializationContext);

      newVersion = SerializationContext.Version3_5;
   }

   private void MigrateML(XmlDocument xmlDocument, SerializationContext context)
   {
      // Matches only the nested labeler/settings element of that one segmentation type. Its text
      // must be a JSON object, or JObject.Parse throws.
      var mlSettingsNodes = xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.Ilastik']/settings/labeler/settings");

      foreach(XmlElement mlElement in mlSettingsNodes)
      {
         var json = JObject.Parse(mlElement.InnerText);
         // Assigning through the indexer adds the property or overwrites an existing value.
         json["Connectivity"] = 0;  // 0 => Face

         // JObject.ToString writes indented JSON, so the element text is reformatted as well as
         // changed.
         mlElement.InnerText = json.ToString();         
      }
   }

   /// <summary>
   /// For each operation, picks where its channel or object-tag inputs live in the old layout,
   /// based on the type-id, and feeds them to a fresh builder. The builder's text then replaces the
   /// contents of the inputs element. A type-id that is not listed reaches the write step with
   /// nothing added to its builder.
   /// </summary>
   private void PerformInputMigration(XmlDocument xmlDocument, SerializationContext context)
   {
      foreach (var operation in xmlDocument.SelectNodes("pipeline/operations/operation").OfType<XmlElement>())
      {
         // A new builder per operation keeps inputs from one operation out of the next.
         var builder = new InputSettingsBuilder();

         // Set before any context call for this operation, so the AddChannels, AddObjectTags and
         // Error calls made for it run with its id as the current component.
         context.CurrentComponent = operation.GetAttribute("id");
         var typeId = operation.GetAttribute("type-id");
         switch (typeId)
         {
            case "calnera.analysis.filter.Background Correction":
            case "calnera.analysis.filter.Denoising":
            case "calnera.analysis.filter.Intensity":
            case "calnera.analysis.filter.Edge Detection":
            case "calnera.analysis.filter.Enhancement":
            case "calnera.analysis.filter.Morphology":
            case "calnera.analysis.voxel.LocalThreshold":
            case "calnera.analysis.volume.AnnotationMaskOperation":
               // The settings text is parsed as JSON here, and the value of its Channels property
               // is used as text.
               builder.AddChannels(context, GetXpathJsonParameter(operation, "settings", "Channels"), true);
               break;
            case "calnera.analysis.voxel.Morphology":
            case "calnera.analysis.voxel.DenoisingFilter":
            case "calnera.analysis.voxel.ShapeDetection":
            case "calnera.analysis.voxel.Denoising":
            case "calnera.analysis.voxel.Threshold":
            case "calnera.analysis.voxel.RestrictedDistanceMap":
            case "calnera.analysis.voxel.EdgeDetection":
            case "calnera.analysis.voxel.Normalization":
            case "calnera.analysis.voxel.Invert":
            case "calnera.analysis.voxel.MembraneEnhancement":
            case "calnera.analysis.voxel.MembraneDetection":
            case "calnera.analysis.voxel.RestorationFilter":
            case "calnera.analysis.voxel.ObjectnessMeasureFilter":
               // channels and channelrange can be empty
               var channels = GetXpathInnerText(operation, "settings/@channels");
               // Falls back through four sources in order: the channels attribute, the
               // channelrange attribute, the JSON Channels property, then the JSON ChannelRange
               // property. If all four are empty, null is passed on.
               if (string.IsNullOrEmpty(channels))
               {
                  channels = GetXpathInnerText(operation, "settings/@channelrange");
                  if (string.IsNullOrEmpty(channels))
                  {
                     channels = GetXpathJsonParameter(operation, "settings", "Channels");
                     if (string.IsNullOrEmpty(channels))
                     {
                        channels = GetXpathJsonParameter(operation, "settings", "ChannelRange");
                     }
                  }
               }
               builder.AddChannels(context, channels, true);
               break;
            case "calnera.analysis.voxel.BackgroundCorrection":
               builder.AddChannels(context, GetXpathInnerText(operation, "settings/@channels"), true);
               break;
            case "calnera.analysis.filter.Ilastik":
               builder.AddChannels(context, GetXpathInnerText(operation, "settings/@filterchannel"), true);
               break;

            case "calnera.analysis.voxel.ImageMath":
               // Reads the settings attribute of the settings element as JSON. A JSON integer 0
               // becomes the text "0".
               var calculationsMode = GetXpathJsonParameter(operation, "settings/@settings", "CalculationsMode"); // 0 => ONE_CHANNEL
               builder.AddChannels(context, GetXpathInnerText(operation, "settings/@channels"), true);
               var addToInput = calculationsMode == "0";
               // The second channel set is always passed. Its third argument is true only when the
               // calculations mode text is exactly "0".
               builder.AddChannels(context, GetXpathInnerText(operation, "settings/@channels2"), addToInput);
               break;

            case "calnera.analysis.voxelresult":
               builder.AddChannels(context, GetXpathInnerText(operation, "settings/@channels"), true);
               break;

            case "calnera.analysis.segmentation.SimpleWatershed":
            case "calnera.analysis.segmentation.MembraneWatershed":
            case "calnera.analysis.segmentation.LabelImage":
            case "calnera.analysis.segmentation.BlobFinder":
            case "calnera.analysis.segmentation.AutoThreshold":
            case "calnera.analysis.segmentation.DualThreshold":
            case "calnera.analysis.segmentation.SpotDetection":
            case "calnera.analysis.segmentation.IntensityThreshold":
               // Prefers the labeler channel attribute and otherwise uses the Channel property of
               // the binarizer's JSON text.
               var intensityChannel = GetXpathInnerText(operation, "settings/labeler/@channel");
               if (string.IsNullOrEmpty(intensityChannel))
               {
                  intensityChannel = GetXpathJsonParameter(operation, "settings/binarizer", "Channel");
               }
               builder.AddChannels(context, intensityChannel, true);
               break;

            case "calnera.analysis.segmentation.Ilastik":
               var mlIntensityChannel =
                  GetXpathInnerText(operation, "settings/labeler/@channels");
               // Same fallback as the segmentation group above, but it reads the plural channels
               // attribute and the JSON under binarizer/settings.
               if (string.IsNullOrEmpty(mlIntensityChannel))
               {
                  mlIntensityChannel =
                     GetXpathJsonParameter(operation, "settings/binarizer/settings", "Channel");
               }
               builder.AddChannels(context, mlIntensityChannel, true);
               break;

            case "calnera.analysis.segmentation.SeededRegionGrowing":
               // Both labelers are added. Each yields null if its attribute is missing or empty.
               builder.AddChannels(context, GetXpathInnerText(operation, "settings/seeding/labeler/@channel"), true);
               builder.AddChannels(context, GetXpathInnerText(operation, "settings/regiongrowing/labeler/@channel"), true);
               break;

            case "calnera.analysis.volume.ObjectSplit":
            case "calnera.analysis.volume.FeatureFilter":
            case "calnera.analysis.track.FeatureFilter":
            case "calnera.analysis.volume.TouchingEdgeFilter":
            case "calnera.analysis.volume.VolumeModification":
            case "calnera.analysis.store.ExportLabelImages":
            case "calnera.analysis.store.ExportAnnotation":
            case "calnera.analysis.store.VolumeMeshExport":
               // Uses only the first inputs/port element. Extra ports are ignored for these types.
               builder.AddObjectTags(context, GetObjectTags(operation, 0), true);
               break;

            case "calnera.analysis.GroupTracksByFeature":
            case "calnera.analysis.GroupSegmentsByFeature":
               // The grouping, merging, compartment and store cases pass the builder to helpers.
               // Those helpers may log an error and add nothing.
               TransformGroupByFeatureOperation(operation, builder, context);
               break;

            case "calnera.analysis.segmentation.RegionGrowing":
               builder.AddObjectTags(context, GetObjectTags(operation, 0), true);
               builder.AddChannels(context, GetXpathInnerText(operation, "settings/regiongrowing/labeler/@channel"), true);
               break;

            case "calnera.analysis.tracking.AssignmentTracker":
               builder.AddObjectTags(context, GetObjectTags(operation, 0), true);
               builder.AddObjectTags(context, GetObjectTags(operation, 1), false);
               break;

            case "calnera.analysis.volume.ObjectMath":
               builder.AddObjectTags(context, GetObjectTags(operation, 0), true);
               // The second port's flag comes from the JSON text. Newtonsoft renders a JSON true
               // as "True", which is why the comparison ignores case.
               builder.AddObjectTags(
                  context,
                  GetObjectTags(operation, 1),
                  string.Equals(GetXpathJsonParameter(operation, "settings/modifier", "NeedsSecondInput"), "true", StringComparison.OrdinalIgnoreCase));
               break;

            case "calnera.analysis.volume.DistanceFilter":
               builder.AddObjectTags(context, GetObjectTags(operation, 0), true);
               builder.AddObjectTags(context, GetObjectTags(operation, 1), true);
               break;

            case "calnera.analysis.volume.VolumeMergeOperation":
            case "calnera.analysis.volume.TrackMergeOperation":
               TransformMergingOperation(operation, builder, context);
               break;

            case "calnera.analysis.track.TrackGrouping":
            case "calnera.analysis.volume.SegmentGrouping":
               TransformGroupingOperation(operation, builder, context);
               break;

            case "calnera.analysis.volume.Compartmentalization":
               TransformCompartmentsOperation(operation, builder, context);
               break;

            case "calnera.analysis.store.StoreAnnotation":
               TransformStoreObjectsOperation(xmlDocument, operation, builder, context);
               break;

            // continue skips the write below, so these operations keep their inputs element
            // exactly as it was.
            case "calnera.analysis.selection":
            case "calnera.analysis.endOfPipeline":
               continue;
         };

         // Only an existing inputs element is rewritten. Setting InnerText removes its port child
         // elements, which is why all reads of inputs/port happen earlier in this iteration.
         var inputsNode = operation.SelectSingleNode("inputs");
         if (inputsNode != null)
            inputsNode.InnerText = builder.ToString();
      }
   }

   /// <summary>
   /// Adds an outputs element to the operation types that produce objects. Other types get none. It
   /// runs after splitting, so the cloned part operations, which keep the compartment type-id, are
   /// covered. So is the original operation, now retyped as a merge.
   /// </summary>
   private void PerformOutputMigration(XmlDocument xmlDocument, SerializationContext context)
   {
      foreach (var operation in xmlDocument.SelectNodes("pipeline/operations/operation").OfType<XmlElement>())
      {
         context.CurrentComponent = operation.GetAttribute("id");
         var typeId = operation.GetAttribute("type-id");
         switch (typeId)
         {
            case "calnera.analysis.segmentation.AutoThreshold":
            case "calnera.analysis.segmentation.DualThreshold":
            case "calnera.analysis.segmentation.SpotDetection":
            case "calnera.analysis.segmentation.RegionGrowing":
            case "calnera.analysis.volume.TrackMergeOperation":
            case "calnera.analysis.tracking.AssignmentTracker":
            case "calnera.analysis.segmentation.IntensityThreshold":
            case "calnera.analysis.segmentation.LabelImage":
            case "calnera.analysis.segmentation.BlobFinder":
            case "calnera.analysis.segmentation.MembraneWatershed":
            case "calnera.analysis.segmentation.SimpleWatershed":
            case "calnera.analysis.segmentation.Ilastik":
            case "calnera.analysis.GroupTracksByFeature":
            case "calnera.analysis.segmentation.SeededRegionGrowing":
            case "calnera.analysis.volume.TouchingEdgeFilter":
            case "calnera.analysis.volume.VolumeModification":
            case "calnera.analysis.volume.ObjectSplit":
            case "calnera.analysis.volume.Compartmentalization":
            case "calnera.analysis.volume.VolumeMergeOperation":
            case "calnera.analysis.GroupSegmentsByFeature":
            case "calnera.analysis.volume.SegmentGrouping":
            case "calnera.analysis.volume.ObjectMath":
            case "calnera.analysis.volume.DistanceFilter":
            case "calnera.analysis.track.TrackGrouping":
               // Object-producing types get a single output port.
               UpdateOutput(xmlDocument, operation, context);
               break;
            case "calnera.analysis.volume.FeatureFilter":
            case "calnera.analysis.track.FeatureFilter":
               // Filter types get an accepted port and a rejected port.
               UpdateFilterOutput(xmlDocument, operation, context);
               break;
         }
      }
   }

   /// <summary>
   /// Builds one ObjectTags entry with the id "&lt;operation id&gt;.0.0". This is the same id form
   /// that the input helpers build from operation-ref and port-index, so downstream references
   /// match. For example, id op3 named Nuclei yields id "op3.0.0" with n "Nuclei".
   /// </summary>
   private static void UpdateOutput(XmlDocument document, XmlElement operation, SerializationContext context)
   {
      var settings = operation.SelectSingleNode("settings") as XmlElement;
      if (settings is null)
      {
         context.Error("Missing settings.");
         return;
      }

      var opName = operation.GetAttribute("id");
      var name = operation.GetAttribute("name");
      var colorMode = settings.GetAttribute("color-mode");
      // Missing or empty color-mode defaults to 2. The cm value is written unquoted, so the
      // attribute text becomes a bare JSON token.
      if (string.IsNullOrEmpty(colorMode))
         colorMode = "2";
      var color = settings.GetAttribute("color");
      if (string.IsNullOrEmpty(color))
         color = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.Cyan);

      // The element is appended after the existing children. Any outputs element already present
      // is left in place alongside it.
      var outputs = document.CreateElement("outputs");
      // Single output port "<id>.0.0". The name is inserted as a JSON string literal; the color is
      // inserted without JSON escaping.
      outputs.InnerText =
         $"[{{\"ObjectTags\":[{{\"v\":1,\"id\":\"{opName}.0.0\",\"p\":null,\"n\":{JsonConvert.ToString(name)},\"a\":true,\"cm\":{colorMode},\"c\":\"{color}\"}}]}}]";
      operation.AppendChild(outputs);
   }

   /// <summary>
   /// Like UpdateOutput, but it writes two entries. Port .0.0 carries the accepted objects with the
   /// stored color. Port .0.1 is named "not " plus the operation name, uses cm 0 and a fixed color,
   /// and is active only when the rejected output was enabled.
   /// </summary>
   private static void UpdateFilterOutput(XmlDocument document, XmlElement operation, SerializationContext context)
   {
      var settings = operation.SelectSingleNode("settings") as XmlElement;
      if (settings is null)
      {
         context.Error("Missing settings.");
         return;
      }

      var opName = operation.GetAttribute("id");
      var name = operation.GetAttribute("name");
      var colorMode = settings.GetAttribute("color-mode");
      if (string.IsNullOrEmpty(colorMode))
         colorMode = "2";
      var colorAccepted = settings.GetAttribute("color");
      if (string.IsNullOrEmpty(colorAccepted))
         colorAccepted = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.Cyan);
      // output2Active stays "false" unless notOutputActive parses as true. bool.TryParse ignores
      // case, so "True" also turns it on. Unparsable text leaves it off.
      var output2Active = "false";
      var outputRejectedActive = settings.GetAttribute("notOutputActive");
      if (!string.IsNullOrEmpty(outputRejectedActive) &&
          bool.TryParse(outputRejectedActive, out var notOutputActive) && notOutputActive)
      {
         output2Active = "true";
      }

      var outputs = document.CreateElement("outputs");
      outputs.InnerText =
         $"[{{\"ObjectTags\":[" +
         $"{{\"v\":1,\"id\":\"{opName}.0.0\",\"p\":null,\"n\":{JsonConvert.ToString(name)},\"a\":true,\"cm\":{colorMode},\"c\":\"{colorAccepted}\"}}," +
         $"{{\"v\":1,\"id\":\"{opName}.0.1\",\"p\":null,\"n\":{JsonConvert.ToString("not " + name)},\"a\":{output2Active},\"cm\":0,\"c\":\"Cyan\"}}" +
         $"]}}]";
      operation.AppendChild(outputs);
   }

   /// <summary>
   /// Object tags from the first port are added before the settings check, so the inputs are
   /// written even without settings.
   /// </summary>
   private static void TransformGroupByFeatureOperation(
      XmlElement operation,
      InputSettingsBuilder builder,
      SerializationContext context)
   {
      builder.AddObjectTags(context, GetObjectTags(operation, 0), true);

      var settings = operation.SelectSingleNode("settings");
      if (settings == null)
         return;

      // The settings text must be a JSON object. Both flags are forced to fixed values whatever
      // was stored.
      var setting = JObject.Parse(settings.InnerText);
      setting["AssignGroupTags"] = false;
      setting["CreateGroups"] = true;
      settings.InnerText = setting.ToString();
   }

   /// <summary>
   /// Reads the Ports array from the JSON settings and turns each entry into an object-tag
   /// reference. Missing settings text or a missing or non-array Ports property logs "Missing
   /// input." and adds nothing.
   /// </summary>
   private static void TransformGroupingOperation(
      XmlElement operation,
      InputSettingsBuilder builder,
      SerializationContext context)
   {
      var segGroupSettingsText = operation.SelectSingleNode("settings")?.InnerText;
      if (string.IsNullOrEmpty(segGroupSettingsText))
      {
         context.Error("Missing input.");
         return;
      }

      var segGroupSettings = JObject.Parse(segGroupSettingsText);
      if (segGroupSettings.Property("Ports")?.Value is not JArray inputs)
      {
         context.Error("Missing input.");
         return;
      }

      var inputArray = new List<string>();
      // Every element of Ports must be a JSON object, or the cast in the foreach throws.
      foreach (JObject input in inputs)
      {
         var opcode = (string)input.Property("Operation")?.Value;
         var port = (string)input.Property("Port")?.Value;
         if (!string.IsNullOrEmpty(opcode) && !string.IsNullOrEmpty(port))
         {
            // An entry with Operation "op2" and Port "1" becomes {"v":1,"id":"op2.0.1"}. Entries
            // missing either value are dropped without an error.
            inputArray.Add($"{{\"v\":1,\"id\":\"{opcode}.0.{port}\"}}");
         }
      }

      // With no usable entries this passes "[]" rather than null.
      var javaScript = "[" + string.Join(",", inputArray) + "]";
      builder.AddObjectTags(context, javaScript, true);
   }

   /// <summary>
   /// Unlike GetObjectTags, this takes every inputs/port element in document order, so a merge
   /// keeps all of its sources.
   /// </summary>
   private static void TransformMergingOperation(
      XmlElement operation,
      InputSettingsBuilder builder,
      SerializationContext context)
   {
      // Must run before the inputs element is rewritten in PerformInputMigration, since that
      // rewrite removes these port elements.
      var ports = operation.SelectNodes("inputs/port");
      if (ports == null)
      {
         context.Error("Missing input.");
         return;
      }

      var inputArray = new List<string>();
      // Ports missing either attribute are skipped, so the output array can be shorter than the
      // port list.
      foreach (XmlElement port in ports)
      {
         var opref = port.GetAttribute("operation-ref");
         var portindex = port.GetAttribute("port-index");
         if (!string.IsNullOrEmpty(opref) && !string.IsNullOrEmpty(portindex))
         {
            inputArray.Add($"{{\"v\":1,\"id\":\"{opref}.0.{portindex}\"}}");
         }
      }

      var javaScript = "[" + string.Join(",", inputArray) + "]";
      builder.AddObjectTags(context, javaScript, true);
   }

   /// <summary>
   /// Converts the nested compartment tree in the JSON settings to the 2.0 settings layout. The
   /// tree is flattened depth first into parallel lists of object tags, levels and output names.
   /// NodeLevels and NodeSettings are written back, and the operation is marked for splitting when
   /// it has more than one top-level node.
   /// </summary>
   private void TransformCompartmentsOperation(XmlElement operation, InputSettingsBuilder builder, SerializationContext context)
   {
      var settingsText = (operation.SelectSingleNode("settings") as XmlElement)?.InnerText;
      if (string.IsNullOrEmpty(settingsText))
      {
         context.Error("Missing input.");
         return;
      }

      var settings = JObject.Parse(settingsText);
      if (settings.Property("Nodes")?.Value is not JArray nodes)
      {
         context.Error("Missing input.");
         return;
      }

      var overlapTokens = settings.Property("Overlap")?.Value;
      // A missing Overlap counts as 0.
      var overlap = overlapTokens is null ? 0.0 : overlapTokens.Value<double>();

      var strings = new List<string>();
      var levels = new List<int>();
      var outputNames = new List<string>();
      var filteredOutputNames = new List<string>();
      // Top-level nodes are level 1. Because the walk is depth first, each node's descendants come
      // right after it, and the four lists stay the same length.
      RecursiveGatherNodes(nodes, string.Empty, 1, strings, levels, outputNames, filteredOutputNames);
      // Written after the walk, which also adds an ObjectTag property to each gathered node inside
      // this same settings object, so those additions are saved too.
      settings["NodeLevels"] = new JArray(levels.ToArray());
      var nodeSettings = new JArray();
      for (var i = 0; i < outputNames.Count; ++i)
      {
         // One entry per flattened node. Overlap 1.0 or more gives Modes 1, and anything lower,
         // such as 0.5, gives Modes 3.
         var json = new JObject
         {
            ["Modes"] = overlap >= 1 ? 1 : 3, // NodeSubtractionMode::OVERLAPPING : NodeSubtractionMode::NONE
            ["Overlap"] = overlap,
            ["OutputName"] = outputNames[i],
            ["FilteredOutputForParentName"] = filteredOutputNames[i]
         };

         nodeSettings.Add(json);
      }
      settings["NodeSettings"] = nodeSettings;
      settingsText = settings.ToString();

      // The element is known to exist here, because an empty settings text returned earlier.
      var settingsNode = operation.SelectSingleNode("settings");
      settingsNode.InnerText = settingsText;
      var settingsElement = settingsNode as XmlElement;
      settingsElement.SetAttribute("version", "2.0");

      // The input tags follow the flattened node order, so tag i, NodeLevels[i] and
      // NodeSettings[i] all describe the same node.
      builder.AddObjectTags(context, "[" + string.Join(",", strings.ToArray()) + "]", true);

      // check if compartment splits are necessary
      var outputCount = levels.Count(level => level == 1); // how many outputs on level 1?
      // Example: levels [1,2,2,1,2] have two top-level nodes. The loop skips the first entry. The
      // two 2s bring the size to 3, the next 1 stores 3 and resets the size to 1, and the last 2
      // brings it to 2. That 2 is stored after the loop, giving the sizes [3,2].
      if (outputCount > 1)
      {
         var sizes = new List<int>();
         var size = 1;
         foreach (var level in levels.Skip(1)) // skip the first one, because it will start the first sub op not end it
         {
            if (level == 1) // new sub op
            {
               sizes.Add(size);
               size = 1;
            }
            else // in sub op
            {
               ++size;
            }
         }
         sizes.Add(size); // last one won't reset
         // Each size covers one top-level node plus all of its descendants. With only one
         // top-level node, nothing is recorded and the operation stays whole.
         m_compartmentOperationsToSplit[operation] = sizes.ToArray();
      }

      // Nodes missing Operation or Port are skipped together with their whole subtree, since the
      // recursion sits inside the check.
      void RecursiveGatherNodes(JArray _nodes, string parentName, int _level, List<string> _strings, List<int> _levels, List<string> _outputNames, List<string> _filteredOutputNames)
      {
         foreach (JObject node in _nodes)
         {
            var opcode = (string)node.Property("Operation")?.Value;
            var port = (string)node.Property("Port")?.Value;
            if (!string.IsNullOrEmpty(opcode) && !string.IsNullOrEmpty(port))
            {
               var objectTag = new JObject { { "v", 1 }, { "id", $"{opcode}.0.{port}" } };
               // JObject.Add throws if the node already has an ObjectTag property.
               node.Add("ObjectTag", objectTag);
               _strings.Add(objectTag.ToString());
               _levels.Add(_level);

               // A missing Name is treated as an empty string rather than null.
               var name = (string)node.Property("Name")?.Value ?? string.Empty;
               string nodeName;
               // Top-level nodes use their plain name for both lists. For a child B of top-level
               // A, the output name is "B in A" and the filtered name is "A with B". A grandchild
               // C of B then gets "C in B in A" and "B in A with C".
               if (string.IsNullOrEmpty(parentName))
               {
                  _outputNames.Add(name);
                  _filteredOutputNames.Add(name);
                  // Each node's composed name is passed only to its own children, so siblings all
                  // see the parent name that was passed in.
                  nodeName = name;
               }
               else
               {
                  _filteredOutputNames.Add(parentName + " with " + name);
                  nodeName = name + " in " + parentName;
                  _outputNames.Add(nodeName);
               }

               // Children that are missing or not an array end the descent at this node.
               if ((node.Property("Children")?.Value as JArray) is JArray children)
                  RecursiveGatherNodes(children, nodeName, _level + 1, _strings, _levels, _outputNames, _filteredOutputNames);
            }
         }
      }
   }

   /// <summary>
   /// For each recorded compartment operation, inserts one deep clone per part before the original.
   /// Each clone keeps only its slice of tags, levels and node settings. The original is then
   /// turned into a merge over the parts' first output ports. The original keeps its full settings.
   /// </summary>
   private void PerformCompartmentSplits(XmlDocument document)
   {
      var operations = document.SelectSingleNode("pipeline/operations");

      foreach (var kv in m_compartmentOperationsToSplit)
      {
         // The key is still the live element in the document, so edits to it and insertions before
         // it change the pipeline directly.
         var operation = kv.Key; // existing operation with settings
         var opcode = operation.GetAttribute("id");
         var name = operation.GetAttribute("name");

         var inputs = operation.SelectSingleNode("inputs");
         // Expects the inputs text to be a JSON array whose first element holds an ObjectTags
         // array, the shape written during the input step.
         var objectTags = (JArray.Parse(inputs.InnerText)[0][@"ObjectTags"]) as JArray;

         var settings = JObject.Parse(operation.SelectSingleNode("settings").InnerText);  // complete settings
         // These lists are index-aligned with the object tags, so the same Skip and Take ranges
         // select matching entries from all three.
         var nodeLevels = settings["NodeLevels"] as JArray;
         var nodeSettings = settings["NodeSettings"] as JArray;

         // create all the new operations
         var refs = new List<string>();
         // With sizes [3,2], Part1 gets entries 0 to 2 and Part2 gets entries 3 and 4.
         var partNumber = 1;
         var index = 0;
         foreach (var size in kv.Value)
         {
            // The clone is made before the output step runs, so it has no outputs element yet. The
            // output step adds one based on its compartment type-id.
            var newOperationNode = operation.CloneNode(true); // clone the full op
            var newOperation = newOperationNode as XmlElement;

            var newInputs = newOperationNode.SelectSingleNode("inputs");
            var newSettingsNode = newOperationNode.SelectSingleNode("settings");
            var newSettings = JObject.Parse(newSettingsNode.InnerText); // get the settings
            // The id "<id>.PartN" later yields the output id "<id>.PartN.0.0", which matches the
            // reference added to refs below.
            var newOpCode = $"{opcode}.Part{partNumber}";

            // adapt the id and the name
            newOperation.SetAttribute("id", newOpCode);
            newOperation.SetAttribute("name", $"{name} Part {partNumber}");

            // adjust the object and input tags
            var newObjectTags = new JArray(objectTags.Skip(index).Take(size));
            // The clone's inputs are replaced outright with its slice, wrapped in the same
            // single-element array shape.
            newInputs.InnerText = "[{\"ObjectTags\":" + newObjectTags.ToString() + "}]";
            newSettings["NodeLevels"] = new JArray(nodeLevels.Skip(index).Take(size));
            newSettings["NodeSettings"] = new JArray(nodeSettings.Skip(index).Take(size));
            newSettingsNode.InnerText = newSettings.ToString(); // set it back

            // Each insertion goes directly before the original and therefore after the earlier
            // parts, so the parts keep their numeric order.
            operations.InsertBefore(newOperationNode, operation); // before each full op

            refs.Add("{\"v\":1,\"id\":\"" + newOpCode + ".0.0\"}");
            ++partNumber;
            index += size;
         }

         // new merge settings
         operation.SetAttribute("type-id", "calnera.analysis.volume.VolumeMergeOperation");
         // The original keeps its id, so anything that referenced it now reads the merged result
         // of its parts.
         inputs.InnerText = "[{\"ObjectTags\":[" + string.Join(",", refs) + "] }]";
      }
   }

   /// <summary>
   /// Collects sources from the PortConnectionInformation array in the JSON settings. An entry
   /// counts only when Connected is true, OperationRef and PortIndex are non-empty, and the
   /// referenced id belongs to an operation in the document.
   /// </summary>
   private static void TransformStoreObjectsOperation(XmlDocument xmlDocument, XmlElement operation, InputSettingsBuilder builder, SerializationContext context)
   {
      var segGroupSettingsText = operation.SelectSingleNode("settings")?.InnerText;
      if (string.IsNullOrEmpty(segGroupSettingsText))
      {
         context.Error("Missing input.");
         return;
      }

      var segGroupSettings = JObject.Parse(segGroupSettingsText);
      if (segGroupSettings.Property("PortConnectionInformation")?.Value is not JArray inputs)
      {
         context.Error("Missing input.");
         return;
      }

      // Built from the ids present during the input step, before any split parts exist.
      var allOperations = new HashSet<string>(
          xmlDocument.SelectNodes("pipeline/operations/operation").OfType<XmlElement>().Select(op => op.GetAttribute("id")));

      var inputArray = new List<string>();
      foreach (JObject input in inputs)
      {
         // {"IsGlobalType":false,"ObjectType":"calnera.analysis.volume.Data","Connected":false,"OperationRef":null,"MetaPortIndex":0,
         // "PortIndex":0,"Name":"Volume data","Description":"","Id":"calnera.analysis.volume.Data","IsLocalPort":false,"IsMetaPort":true}

         var connected = input.Property("Connected")?.Value;
         var opcode = (string)input.Property("OperationRef")?.Value;
         var port = (string)input.Property("PortIndex")?.Value;
         // Connected must be a JSON boolean for the cast. A null OperationRef, as in unconnected
         // entries, fails the empty-string test.
         if (connected != null &&  (bool)connected && !string.IsNullOrEmpty(opcode) && !string.IsNullOrEmpty(port) &&
             allOperations.Contains(opcode))
         {
            inputArray.Add($"{{\"v\":1,\"id\":\"{opcode}.0.{port}\"}}");
         }
      }

      // With no qualifying entries this passes "[]".
      var javaScript = "[" + string.Join(",", inputArray) + "]";
      builder.AddObjectTags(context, javaScript, true);
   }

   // Utilities

   private static string GetObjectTags(XmlElement operation, int portIndex)
   {
      // XPath positions start at 1, so portIndex 0 selects the first port element.
      var port = operation.SelectSingleNode($"inputs/port[{portIndex + 1}]") as XmlElement;
      if (port == null)
         return null;

      var opref = port.GetAttribute("operation-ref");
      var index = port.GetAttribute("port-index");
      if (string.IsNullOrEmpty(opref) || string.IsNullOrEmpty(index))
         return null;

      // operation-ref "op7" with port-index "2" yields [{"v":1,"id":"op7.0.2"}]. A missing port or
      // either empty attribute gives null instead.
      return $"[{{\"v\":1,\"id\":\"{opref}.0.{index}\"}}]";
   }

   /// <summary>
   /// Normalizes both a missing node and empty text to null, so callers test one case.
   /// </summary>
   private static string GetXpathInnerText(XmlElement operation, string xPath)
   {
      var result = operation.SelectSingleNode(xPath)?.InnerText;
      if (string.IsNullOrEmpty(result))
         return null;

      return result;
   }

   /// <summary>
   /// Returns null when the node is missing or empty, or when the JSON has no such property. Text
   /// that is present but is not a JSON object makes JObject.Parse throw.
   /// </summary>
   private static string GetXpathJsonParameter(XmlElement operation, string xPath, string jsonParameter)
   {
      var innerText = GetXpathInnerText(operation, xPath);
      if (string.IsNullOrEmpty(innerText))
         return null;

      var json = JObject.Parse(innerText);
      var property = json.Property(jsonParameter);
      if (property == null)
         return null;

      // JToken.ToString renders strings unquoted, 0 as "0" and true as "True".
      return property.Value.ToString();
   }
}
