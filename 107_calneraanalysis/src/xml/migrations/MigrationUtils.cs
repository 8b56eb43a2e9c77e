/*
 * Supports migrating pipeline XML documents in which each operation sits under
 * pipeline/operations/operation with type-id, id and name attributes and holds JSON text in its
 * settings, inputs and outputs child elements. Query helpers pick operations by type id, and
 * extraction helpers read pixel size and pixel type from the selection operations' settings.
 * Conversion helpers turn legacy sizes and output-mode codes into current values.
 * CreateOperationClone and RemapInputChannels together let a migration duplicate operations and
 * then repoint channel references. Warnings and errors go through SerializationContext after
 * CurrentComponent is set to the operation's name or type id.
 */
using calnera.analysis.impl;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.units;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace calnera.analysis.xml.migrations;

internal static class MigrationUtils
{
    /// <summary>
    /// The typeId is placed inside a double-quoted XPath literal, so only operations whose type-id
    /// equals it exactly are returned.
    /// </summary>
    public static IEnumerable<XmlElement> GetOperationsByTypeId(XmlDocument xmlDocument, string typeId) =>
        xmlDocument.SelectNodes($"pipeline/operations/operation[@type-id=\"{typeId}\"]")!.OfType<XmlElement>();

    /// <summary>
    /// Uses XPath starts-with, so a prefix such as "calnera.analysis." matches every operation
    /// whose type-id begins with that text.
    /// </summary>
    public static IEnumerable<XmlElement> GetOperationsByTypeIdPrefix(XmlDocument xmlDocument, string typeId) =>
        xmlDocument.SelectNodes($"pipeline/operations/operation[starts-with(@type-id, \"{typeId}\")]")!.OfType<XmlElement>();

    /// <summary>
    /// GetAttribute returns an empty string for a missing attribute, so an unnamed operation is
    /// identified by its type-id instead.
    /// </summary>
    private static string ExtractOperationIdentifier(XmlElement operationNode)
    {
        var identifier = operationNode.GetAttribute("name");
        if (string.IsNullOrEmpty(identifier))
            identifier = operationNode.GetAttribute("type-id");
        return identifier;
    }

    /// <summary>
    /// CurrentComponent is set before reporting so the message is attributed to this operation, and
    /// it stays set on the context afterwards.
    /// </summary>
    public static void OperationWarning(SerializationContext context, XmlElement operationNode, string warning)
    {
        context.CurrentComponent = ExtractOperationIdentifier(operationNode);
        context.Warning(warning);
    }

    public static void OperationError(SerializationContext context, XmlElement operationNode, string error)
    {
        context.CurrentComponent = ExtractOperationIdentifier(operationNode);
        context.Error(error);
    }

    /// <summary>
    /// Walks selection operations in document order and returns the first PixelSize that has X, Y
    /// and Z all present. Settings that fail to parse are swallowed by the empty catch, and
    /// settings without PixelSize lead to the next operation. If nothing qualifies,
    /// PixelSize.Default is returned.
    /// </summary>
    public static PixelSize ExtractPixelSize(XmlDocument xmlDocument)
    {
        var selectionOps = xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.selection\"]")!.OfType<XmlElement>();
        foreach (var selectionOp in selectionOps)
        {
            var opSettingsNode = selectionOp.SelectSingleNode("settings");
            if (opSettingsNode is not null)
            {
                try
                {
                    JToken? scalingJToken = JObject.Parse(opSettingsNode.InnerText)["PixelSize"];
                    if (scalingJToken is null)
                        continue;

                    // A missing component casts to null, and then this operation is passed over.
                    double? x = (double?)scalingJToken["X"];
                    double? y = (double?)scalingJToken["Y"];
                    double? z = (double?)scalingJToken["Z"];
                    if (x is not null && y is not null && z is not null)
                        return new PixelSize(x ?? 0.0, y ?? 0.0, z ?? 0.0);
                }
                catch { }
            }
        }
        return PixelSize.Default;
    }

    /// <summary>
    /// Same scan as ExtractPixelSize, but an Undefined type is skipped so a later selection
    /// operation can still supply one. With no match, the enum's default value is returned.
    /// </summary>
    public static PixelType ExtractPixelType(XmlDocument xmlDocument)
    {
        var selectionOps = xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.selection\"]")!.OfType<XmlElement>();
        foreach (var selectionOp in selectionOps)
        {
            var opSettingsNode = selectionOp.SelectSingleNode("settings");
            if (opSettingsNode is not null)
            {
                try
                {
                    int? pixelTypeJToken = (int?)JObject.Parse(opSettingsNode.InnerText)["PixelType"];
                    if (pixelTypeJToken is null)
                        continue;

                    var pt = (PixelType)pixelTypeJToken;
                    if (pt != PixelType.Undefined)
                        return pt;
                }
                catch { }
            }
        }
        return default;
    }

    /// <summary>
    /// Works in units of the smallest pixel edge. Example: minimum 1.0 and size 12 give d_n = 2, so
    /// sigma_n = ((2 - 0.8) / 0.3 + 1) * 2 + 1 = 11, and the result is 11. Any size up to 3 *
    /// minimum returns the minimum itself.
    /// </summary>
    public static double LegacyDiameterToDiameterOverSigma(double size, PixelSize pixelSize)
    {
        var minPixelSize = pixelSize.Minimum;
        double d_n = size / (6.0 * minPixelSize);
        if (d_n <= 0.5)
            return minPixelSize;

        double sigma_n = ((d_n - 0.8) / 0.3 + 1.0) * 2.0 + 1.0;
        return sigma_n * minPixelSize;
    }

    public static double LegacyDiameterToDiameterOverRadius(double size, PixelSize pixelSize)
    {
        var minPixelSize = pixelSize.Minimum;
        // The cast truncates before the integer division. Example: size 10 and minimum 1.0 give
        // (int)9 / 2 = 4, so the result is 8. Max keeps the result at least twice the minimum
        // pixel size.
        int n = (int)(size / minPixelSize - 1) / 2;
        n = Math.Max(1, n);
        return n * 2.0 * minPixelSize;
    }

    /// <summary>
    /// Maps legacy numeric codes to VoxelResultMode member names. Any other string, including "1"
    /// and null, becomes TempDocument.
    /// </summary>
    public static string TranslateOutputMode(string mode) => mode switch
    {
        "0" => nameof(VoxelResultMode.Undefined),
        "2" => nameof(VoxelResultMode.NewImageSet),
        "3" => nameof(VoxelResultMode.Replace),
        "4" => nameof(VoxelResultMode.NewDocument),
        "5" => nameof(VoxelResultMode.NewChannels),
        _ => nameof(VoxelResultMode.TempDocument)
    };

    /// <summary>
    /// Null or unparsable text yields the supplied default.
    /// </summary>
    public static bool ParseBool(string value, bool defaultValue) => bool.TryParse(value, out bool result) ? result : defaultValue;

    public static int ParseInt(string value, int defaultValue) => int.TryParse(value, out var result) ? result : defaultValue;

    /// <summary>
    /// Both branches become a JToken through the implicit string conversion, and a null or empty
    /// value is replaced by the default.
    /// </summary>
    public static JToken DefaultIfEmpty(string value, string defaultValue) => string.IsNullOrEmpty(value) ? defaultValue : value;

    /// <summary>
    /// The two sets are shared caches for a series of clones. When usedIds is null, both sets are
    /// filled from every existing operation, and later calls with the same sets avoid repeated ids
    /// and names. The clone is returned without being inserted into the document.
    /// </summary>
    public static XmlElement CreateOperationClone(XmlDocument xmlDocument, XmlElement operationNode, ref ISet<string> usedIds, ref ISet<string> usedNames)
    {
        if (usedIds == null)
        {
            usedIds = new HashSet<string>();
            usedNames = new HashSet<string>();

            XmlNodeList existingOperations = xmlDocument.SelectNodes("pipeline/operations/operation")!;
            foreach (XmlElement existingOperation in existingOperations.OfType<XmlElement>())
            {
                usedIds.Add(existingOperation.GetAttribute("id"));
                usedNames.Add(existingOperation.GetAttribute("name"));
            }
        }

        // Clone the original operation
        var newOperation = operationNode.CloneNode(deep: true) as XmlElement;

        // Generate a new id
        var opId = newOperation!.GetAttribute("id");
        // The suffix counts up from 1. An operation with id "op7" gets "op7.1", or "op7.2" if that
        // id is taken.
        int newId = 1;
        while (true)
        {
            string newIdAsString = $"{opId}.{newId}";

            if (!usedIds.Contains(newIdAsString))
            {
                newOperation.SetAttribute("id", newIdAsString);
                usedIds.Add(newIdAsString);
                break;
            }

            newId++;
        }

        // Generate a new name
        var opName = newOperation.GetAttribute("name");
        // Name suffixes start at 2, so "Blur" becomes "Blur #2", then "Blur #3" if that name is
        // already used.
        int incrementalIndex = 2;
        while (true)
        {
            string newName = $"{opName} #{incrementalIndex}";

            if (!usedNames.Contains(newName))
            {
                newOperation.SetAttribute("name", newName);
                usedNames.Add(newName);
                break;
            }
            incrementalIndex++;
        }

        // Return the new XmlElement representing the operation
        return newOperation;
    }

    /// <summary>
    /// For every operation, each Channels entry in the inputs JSON has its "id" replaced through
    /// the mapping. An operation's outputs are rewritten only when its inputs changed, and there
    /// the "p" key is the one mapped. Operations without an inputs element are skipped.
    /// </summary>
    internal static void RemapInputChannels(XmlDocument xmlDocument, IDictionary<string, string> outputChannelIdMapping)
    {
        // Walk all operations
        foreach (XmlElement operationNode in xmlDocument.SelectNodes("pipeline/operations/operation")!.OfType<XmlElement>())
        {
            bool isModified = false;

            // Read the operations input id's
            var inputsNode = operationNode.SelectSingleNode("inputs");
            if (inputsNode is null)
                continue;

            var inputChannelsArray = JArray.Parse(inputsNode.InnerText);
            foreach (JToken inputGroup in inputChannelsArray)
            {
                if (inputGroup["Channels"] is not JArray inputChannelIds)
                    continue;

                foreach (JToken inputChannels in inputChannelIds)
                {
                    // Map the inputId to a new output id
                    if (outputChannelIdMapping.TryGetValue((string)inputChannels["id"], out string outputId))
                    {
                        inputChannels["id"] = outputId;
                        isModified = true;
                    }
                }
            }

            // Store serialized JSON settings back into the node
            if (isModified)
            {
                // Writing back only on change leaves untouched nodes with their original JSON
                // text.
                inputsNode.InnerText = inputChannelsArray.ToString();

                // Do the same as above for "outputs"
                isModified = false;
                var outputsNode = operationNode.SelectSingleNode("outputs");
                // This continue moves on to the next operation, because the inputs were already
                // saved.
                if (outputsNode is null)
                    continue;

                var outputChannelsArray = JArray.Parse(outputsNode.InnerText);
                foreach (JToken outputGroup in outputChannelsArray)
                {
                    if (outputGroup["Channels"] is not JArray outputChannelIds)
                        continue;

                    foreach (JToken outputChannels in outputChannelIds)
                    {
                        // Map the id to a new output id
                        if (outputChannelIdMapping.TryGetValue((string)outputChannels["p"], out string outputId))
                        {
                            outputChannels["p"] = outputId;
                            isModified = true;
                        }
                    }
                }

                // Store serialized JSON settings back into the node
                if (isModified)
                    outputsNode.InnerText = outputChannelsArray.ToString();
            }
        }
    }

    /// <summary>
    /// Builds a new element with the requested name and copies every attribute. Child elements are
    /// moved, not copied, so the original node loses them, while its text and comment children stay
    /// behind. The replacement is not attached to the tree; the caller must swap it in.
    /// </summary>
    internal static XmlElement RenameNode(XmlNode node, string newName)
    {
        var replacement = node.OwnerDocument!.CreateElement(newName);

        foreach (XmlAttribute attr in node.Attributes!)
            replacement.SetAttribute(attr.Name, attr.Value);

        // ToArray takes a snapshot first, because AppendChild removes each child from the original
        // node while the loop runs.
        foreach (var childNode in node.ChildNodes!.OfType<XmlElement>().ToArray()) // move child nodes to new node
            replacement.AppendChild(childNode);

        return replacement;
    }
}
