/*
 * Reduces a pipeline to a SHA-256 fingerprint of the settings that affect computation. The
 * pipeline-object overload serializes the pipeline to XML and passes it to the string overload.
 * That overload walks the operations in document order and records each one's type id, the inner
 * text of its inputs and outputs, and its normalized JSON settings, then hashes the joined lines.
 * Normalization sorts top-level JSON properties and drops keys tied to the concrete image or
 * output location, so pipelines that differ only there hash alike. Export operations contribute
 * nothing, and nothing after the first AggregateFeatures operation is read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
    /// <summary>
    /// Helper for creating a hash code that identifies the configuration of an analysis pipeline.
    /// The focus is on code components relevant for avoiding recalculation of results
    /// (this explicitly excludes output file paths and custom descriptions).
    /// </summary>
    public static class PipelineConfigurationHash
    {
        /// <summary>
        /// Generates a hash code for the configuration of the given pipeline identifying the configuration
        /// (used, for example, to avoid redundant pipeline runs).
        /// </summary>
        /// <param name="pipeline">the pipeline to hash</param>
        /// <param name="errorHandler">file path error handler</param>
        /// <returns>the hash code</returns>
        public static string Create(Pipeline pipeline, IErrorHandler? errorHandler = null)
        {
            var pipelineXml = new PipelineXml();
            var settingsDocument = new XmlDocument();
            // Serialization problems go to the given handler, or to a fresh NullErrorHandler when
            // none is passed; the hash covers whatever Save wrote into the document.
            pipelineXml.Save(pipeline, settingsDocument, errorHandler ?? new NullErrorHandler());

            return Create(settingsDocument.OuterXml);
        }

        /// <summary>
        /// Generates a hash code for the configuration of the given pipeline XML identifying the settings of all
        /// operations (used, for example, to avoid redundant pipeline runs).
        /// </summary>
        /// <param name="serializedPipeline">an XML representation of a serialized pipeline</param>
        /// <returns>the hash code</returns>
        public static string Create(string serializedPipeline)
        {
            string settingsString;
            try
            {
                // Any failure here, such as malformed XML, leaves the settings string empty, so
                // every unreadable input yields one and the same hash.
                settingsString = CollectSettingsString(serializedPipeline);
            }
            catch
            {
                settingsString = string.Empty;
            }

            using var sha256 = SHA256.Create();
            var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(settingsString));
            // The hex is uppercase with two characters per byte, so the result is always 64
            // characters long.
            return Convert.ToHexString(hash);
        }

        // We ignore all settings of export operations, so all pipelines are equivalent that
        // differ in their export operations only. This allows us to run the pipeline and use
        // cached references as long as no semantically relevant changes have been made.
        /// <summary>
        /// Collects the settings of all non-export operations up to the first AggregateFeatures operation,
        /// combined in a string.
        /// </summary>
        private static string CollectSettingsString(string serializedPipeline)
        {
            // AggregateFeatures is taken out of the export set even when it is registered there,
            // so it is still hashed and, further down, ends the scan.
            var exportOperationIds = AnalysisCore.AnalysisExtensionRegistry.GetOperations(OperationCategory.ExportOperations)
                .Select(desc => desc.Identifier)
                .Except(["calnera.analysis.store.AggregateFeatures"])
                .ToHashSet();

            // A null resolver keeps LoadXml from fetching any external DTD or entity that the
            // input references.
            var document = new XmlDocument() { XmlResolver = null };
            document.LoadXml(serializedPipeline);
            // The path is relative to the document, so the root element must be named pipeline;
            // any other root gives an empty node list and an empty settings string.
            var operationNodes = document.SelectNodes("pipeline/operations/operation");
            if (operationNodes == null)
            {
                return string.Empty;
            }

            var hashBuilder = new StringBuilder();
            foreach (XmlElement operation in operationNodes)
            {
                var typeId = operation.GetAttribute("type-id");
                
                if (exportOperationIds.Contains(typeId))
                {
                    // ignore all settings of export operations
                    continue;
                }

                // Each part goes on its own line in operation order, so reordering operations or
                // rewiring ports changes the hash.
                hashBuilder.AppendLine(typeId);
                AppendNodeInnerText(operation, "inputs", hashBuilder);
                AppendNodeInnerText(operation, "outputs", hashBuilder);
                if (operation["settings"] is XmlElement settings)
                {
                    // InnerText joins the text of all descendants, so only text content is hashed,
                    // never attribute values.
                    var settingsString = settings.InnerText;
                    if (typeId == "calnera.analysis.selection")
                    {
                        settingsString = FilterSelectionSettings(settingsString);
                    }
                    else
                    {
                        settingsString = FilterGenericSettings(settingsString);
                    }

                    hashBuilder.AppendLine(settingsString);
                }

                // Hack to discard all subsequent (mostly irrelevant for pipeline execution)
                // operations after an AggregateFeatures operation
                if (typeId == "calnera.analysis.store.AggregateFeatures")
                {
                    break;
                }
            }

            return hashBuilder.ToString();
        }

        /// <summary>
        /// Appends the text of the first direct child element with the given tag name; a missing
        /// child adds no line at all, not even an empty one.
        /// </summary>
        private static void AppendNodeInnerText(XmlElement node, string tagName, StringBuilder builder)
        {
            if (node[tagName] is XmlElement element)
            {
                builder.AppendLine(element.InnerText);
            }
        }

        private static JObject TryParse(string jsonString)
        {
            // Null or empty settings become an empty object, which later serializes as {}.
            if (string.IsNullOrEmpty(jsonString))
            {
                return new JObject();
            }
            try
            {
                // Only top-level properties are sorted by name, so reordered keys hash the same
                // while nested objects keep their order; a JSON array or scalar makes Parse throw
                // and lands in the catch.
                return new JObject(JObject.Parse(jsonString).Properties().OrderBy(p => p.Name));
            }
            catch
            {
                // Callers treat null as "not a JSON object" and fall back to the raw settings text
                // unchanged.
                return null!;
            }
        }

        /// <summary>
        /// Adds deterministic ordering of the serialized settings of Selection operations and removes image metadata
        /// not configured by the user (for example, filename or document name).
        /// </summary>
        private static string FilterSelectionSettings(string settings)
        {
            var jObject = TryParse(settings);
            if (jObject == null)
            {
                return settings;
            }

            // remove config properties that are not user settable and do not contribute to distinguishing pipeline configurations
            jObject.Remove("Document");
            jObject.Remove("ScopeId");
            jObject.Remove("PixelSize");
            jObject.Remove("PixelType");
            jObject.Remove("Bounds");
            jObject.Remove("FullBounds");
            jObject.Remove("ImageSetId");
            jObject.Remove("FilePath");
            jObject.Remove("ImageType");
            jObject.Remove("ChannelCount");
            jObject.Remove("SelectionHint");

            // Compact formatting removes whitespace differences between settings that are
            // otherwise equal.
            return jObject.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static string FilterGenericSettings(string settings)
        {
            var jObject = TryParse(settings);
            if (jObject == null)
            {
                return settings;
            }

            // remove config properties that are not user settable and do not contribute to distinguishing pipeline configurations
            jObject.Remove("OutputFilePath");
            jObject.Remove("OutputImagesetName");
            jObject.Remove("OutputFilePath");
            // Removing an absent key does nothing, so operations without these properties are
            // unaffected.
            jObject.Remove("ObjectScopeId");

            return jObject.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
