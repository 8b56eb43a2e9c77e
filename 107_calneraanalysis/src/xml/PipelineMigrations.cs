/*
 * Upgrades a saved analysis pipeline, held as an XmlDocument, one serialization version at a time.
 * GetMigrations yields the steps in ascending order: seven delegate steps defined in this class
 * (2.10 up to 3.2), then migration objects from other classes up to 4.6. Each delegate step
 * mutates the document in place and returns the version it produces, which is the version the next
 * step in the list starts from. Most steps select operation elements by type-id with XPath, parse
 * the settings text as JSON, rewrite properties, and write the JSON back as text; others turn that
 * JSON into child elements and attributes. The SerializationContext collects Errors and Warnings,
 * and CurrentComponent is set to the operation's name before operation-specific messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.resources;
using calnera.analysis.xml.migrations;
using calnera.objectstore.features;


namespace calnera.analysis.xml
{
    /// <summary>
    /// Stateless holder of the migration chain; every member is static and works only on the
    /// XmlDocument and SerializationContext passed in.
    /// </summary>
    class PipelineMigrations
    {
        /// <summary>
        /// Lazy iterator, so each enumeration creates fresh migration instances. For each delegate
        /// entry, the version argument equals the version the previous delegate returns:
        /// TransformPipelineXml210 is registered at 2.10 and returns 2.11, and
        /// TransformPipelineXml211 is registered at 2.11. The chain therefore only works if the
        /// entries stay in this order.
        /// </summary>
        public static IEnumerable<IPipelineMigration> GetMigrations()
        {
            yield return new PipelineMigrationFunc(TransformPipelineXml210, SerializationContext.Version2_10);
            yield return new PipelineMigrationFunc(TransformPipelineXml211, SerializationContext.Version2_11);
            yield return new PipelineMigrationFunc(TransformPipelineXml2111, SerializationContext.Version2_11_1);
            yield return new PipelineMigrationFunc(TransformPipelineXml212, SerializationContext.Version2_12_5);
            yield return new PipelineMigrationFunc(TransformPipelineXml30, SerializationContext.Version3_0);
            yield return new PipelineMigrationFunc(TransformPipelineXml31, SerializationContext.Version3_1);
            // TransformPipelineXml32 returns 3.4 rather than 3.3, so the delegate chain hands over
            // directly to the 3.4→3.5 input migration below.
            yield return new PipelineMigrationFunc(TransformPipelineXml32, SerializationContext.Version3_2);

            // From 3.4 on, the steps are dedicated migration classes whose names carry their
            // source and target versions. Their conversion logic lives in those classes.
            yield return new InputMigration_34_35();
            yield return new OutputMigration_35_36();
            yield return new Migration_36_40();
            yield return new Migration_40_42();
            yield return new Migration_42_43();
            // BehaviorMigration receives its source and target versions explicitly and is reused
            // for two consecutive steps, 4.3→4.4 and 4.4→4.5.
            yield return new BehaviorMigration(SerializationContext.Version4_3, SerializationContext.Version4_4);
            yield return new BehaviorMigration(SerializationContext.Version4_4, SerializationContext.Version4_5);
            yield return new Migration_45_46();

        }

        /// <summary>
        /// Rewrites the whole document with an XSLT stylesheet stored as a string resource. The
        /// result is buffered as text and then reloaded into the same XmlDocument instance, so the
        /// caller keeps its reference while every node inside is replaced.
        /// </summary>
        private static Version TransformPipelineXml210(XmlDocument xmlDocument, SerializationContext context)
        {
            // The stylesheet comes from the Migration_210_211 resource string rather than a file,
            // so it always ships with the assembly.
            XmlReader reader = new XmlTextReader(new StringReader(Migrations.Migration_210_211));
            var writer = new StringWriter();
            XmlWriter writer1 = new XmlTextWriter(writer);

            var xslt = new XslCompiledTransform();
            xslt.Load(reader);
            // The transform reads from xmlDocument while it runs, so the output is written to a
            // separate StringWriter instead of into the document being read.
            xslt.Transform(xmlDocument, null, writer1, null);

            // LoadXml discards all existing child nodes, so any XmlNode obtained from this
            // document before this call no longer belongs to its tree. Later steps must re-select
            // their nodes.
            xmlDocument.LoadXml(writer.ToString());

            // Reported as an Error for every pipeline that passes through this step, whether or
            // not it used channels.
            context.Error("With 2.11 the analysis allows the user to specify the channels to be processed.");
            return SerializationContext.Version2_11;
        }

        /// <summary>
        /// Adds new-style feature references to five kinds of operations: volume and track
        /// FeatureFilter, volume and track RatioFeatureFilter, and ExportAnnotation. Each reference
        /// goes through FeatureVersionUpdater.TranslateFrom2_11To2_11_1, which receives a
        /// FeatureValueReference; afterwards its FeatureId and ValueIndex are read back into the
        /// JSON. Operations without a settings child are skipped. Old keys are left in place, so
        /// the JSON grows rather than being replaced.
        /// </summary>
        private static Version TransformPipelineXml211(XmlDocument xmlDocument, SerializationContext context)
        {
            // The attribute predicate in the XPath only matches elements, so casting each result
            // to XmlElement in the foreach is safe here.
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.volume.FeatureFilter\"]"))
            {
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");

                if (settingsElem != null)
                {
                    // JObject.Parse throws if the settings text is not a JSON object. The
                    // exception is not caught, so it aborts this whole step.
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    string featureId = (string)settingsObject["FeatureID"];
                    // The old key names are "FeatureID" (capital D) and "FeatureValueIndex". A
                    // missing or null index becomes 0.
                    int valueIndex = (int?)settingsObject["FeatureValueIndex"] ?? 0;
                    // A missing or empty feature id is replaced with the default volume feature at
                    // index 0. An Error is reported under the operation's name, so the user learns
                    // the filter now uses a different feature.
                    if (string.IsNullOrEmpty(featureId))
                    {
                        featureId = "calnera.analysis.features.volume";
                        valueIndex = 0;
                        context.CurrentComponent = operationElem.GetAttribute("name");
                        context.Error("Feature not found, using default one.");
                    }
                    FeatureValueReference featureValue = new FeatureValueReference(featureId, valueIndex);
                    // The code does not use a return value. Any remapping of the id or index has
                    // to show up in featureValue, which is read back on the next lines.
                    FeatureVersionUpdater.TranslateFrom2_11To2_11_1(featureValue);

                    // The new reference is nested under "Feature" with the keys "FeatureId" and
                    // "ValueIndex". For example, {"FeatureID":"f","FeatureValueIndex":2} gains
                    // "Feature":{"ValueIndex":2,"FeatureId":"f"} when the translation leaves it
                    // unchanged. The old top-level keys remain; the 2.11.1 step later reads only
                    // "Feature".
                    JObject newFeatureSettingsObject = new JObject();
                    newFeatureSettingsObject["ValueIndex"] = featureValue.ValueIndex;
                    newFeatureSettingsObject["FeatureId"] = featureValue.FeatureId;
                    settingsObject["Feature"] = newFeatureSettingsObject;

                    // JObject.ToString produces indented JSON. Setting InnerText replaces every
                    // child of settings with one text node, and the DOM escapes any XML-special
                    // characters.
                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            // Same conversion as the volume filter loop above. Here the fallback for a missing id
            // is the track-length feature, matching the track context.
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.track.FeatureFilter\"]"))
            {
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    string featureId = (string)settingsObject["FeatureID"];
                    int valueIndex = (int?)settingsObject["FeatureValueIndex"] ?? 0;
                    if (string.IsNullOrEmpty(featureId))
                    {
                        featureId = "calnera.analysis.features.track-length";
                        valueIndex = 0;
                        context.CurrentComponent = operationElem.GetAttribute("name");
                        context.Error("Feature not found, using default one.");
                    }
                    FeatureValueReference featureValue = new FeatureValueReference(featureId, valueIndex);
                    FeatureVersionUpdater.TranslateFrom2_11To2_11_1(featureValue);

                    JObject newFeatureSettingsObject = new JObject();
                    newFeatureSettingsObject["ValueIndex"] = featureValue.ValueIndex;
                    newFeatureSettingsObject["FeatureId"] = featureValue.FeatureId;
                    settingsObject["Feature"] = newFeatureSettingsObject;

                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            // Ratio filters hold two references, "Numerator" and "Denominator". Each is translated
            // on its own, and a missing side is skipped. Unlike the plain filters, there is no
            // fallback or Error for an empty id; the id goes to FeatureValueReference as read.
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.volume.RatioFeatureFilter\"]"))
            {
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                    // The JObject indexer returns null for a missing property, which is what the
                    // null check tests. Numerator must otherwise be a JSON object, because its
                    // keys are read by name below.
                    JToken numeratorObject = settingsObject["Numerator"];
                    if (numeratorObject != null)
                    {
                        string featureId = (string)numeratorObject["FeatureID"];
                        int valueIndex = (int?)numeratorObject["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(featureId, valueIndex);
                        FeatureVersionUpdater.TranslateFrom2_11To2_11_1(featureValue);

                        // Json.NET property names are case sensitive, so "FeatureId" is added
                        // beside the old "FeatureID" instead of overwriting it.
                        numeratorObject["FeatureId"] = featureValue.FeatureId;
                        numeratorObject["ValueIndex"] = featureValue.ValueIndex;
                    }

                    JToken denominatorObject = settingsObject["Denominator"];
                    if (denominatorObject != null)
                    {
                        string featureId = (string)denominatorObject["FeatureID"];
                        int valueIndex = (int?)denominatorObject["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(featureId, valueIndex);
                        FeatureVersionUpdater.TranslateFrom2_11To2_11_1(featureValue);

                        denominatorObject["FeatureId"] = featureValue.FeatureId;
                        denominatorObject["ValueIndex"] = featureValue.ValueIndex;
                    }

                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.track.RatioFeatureFilter\"]"))
            {
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                    JToken numeratorObject = settingsObject["Numerator"];
                    if (numeratorObject != null)
                    {
                        string featureId = (string)numeratorObject["FeatureID"];
                        int valueIndex = (int?)numeratorObject["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(featureId, valueIndex);
                        FeatureVersionUpdater.TranslateFrom2_11To2_11_1(featureValue);

                        numeratorObject["FeatureId"] = featureValue.FeatureId;
                        numeratorObject["ValueIndex"] = featureValue.ValueIndex;
                    }

                    JToken denominatorObject = settingsObject["Denominator"];
                    if (denominatorObject != null)
                    {
                        string featureId = (string)denominatorObject["FeatureID"];
                        int valueIndex = (int?)denominatorObject["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(featureId, valueIndex);
                        FeatureVersionUpdater.TranslateFrom2_11To2_11_1(featureValue);

                        denominatorObject["FeatureId"] = featureValue.FeatureId;
                        denominatorObject["ValueIndex"] = featureValue.ValueIndex;
                    }

                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            // ExportAnnotation lists its exported features in the "FeatureSelection" array. Every
            // entry is translated in place, and old "FeatureID" keys stay next to the added
            // "FeatureId".
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.store.ExportAnnotation\"]"))
            {
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                    // The array entries are the same token instances held by settingsObject.
                    // Assigning to token in the loop therefore changes settingsObject, which is
                    // then serialized back.
                    JArray features = settingsObject["FeatureSelection"].ToJArray();
                    if (features != null)
                    {
                        foreach (JToken token in features)
                        {
                            string featureId = (string)token["FeatureID"];
                            int valueIndex = (int?)token["ValueIndex"] ?? 0;
                            FeatureValueReference featureValue = new FeatureValueReference(featureId, valueIndex);
                            FeatureVersionUpdater.TranslateFrom2_11To2_11_1(featureValue);

                            token["ValueIndex"] = featureValue.ValueIndex;
                            token["FeatureId"] = featureValue.FeatureId;
                        }
                    }

                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            return SerializationContext.Version2_11_1;
        }

        /// <summary>
        /// Restructures several operation kinds for 2.12.5 in a fixed order. Selection hints are
        /// remapped, and all StoreAnnotation operations merge into the first one, which gets
        /// port-connection settings while colors move back onto the colored source operations.
        /// Feature filters move into a FilterParts array, and ratio filters fold into
        /// FeatureFilter. Threshold binarizers gain UseCoreThreshold, and the selection's channel
        /// range spreads to local operations that lack one. ExportAnnotation file settings are
        /// adjusted. The feature-filter and threshold passes run before the renaming passes, so
        /// renamed operations are converted exactly once.
        /// </summary>
        private static Version TransformPipelineXml2111(XmlDocument xmlDocument, SerializationContext context)
        {
            // OfType keeps only element nodes from the XPath result before the foreach casts them.
            foreach (XmlElement operationElem in System.Linq.Enumerable.OfType<XmlElement>(xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.selection\"]")))
            {
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                // No null check on settings here. Every selection operation must have a settings
                // child holding JSON, or this step throws.
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                    JToken selectionHint = settingsObject["SelectionHint"];
                if (selectionHint != null)
                {
                    // Only hint value 4 is remapped, to 5; every other hint value is kept. A
                    // missing hint leaves the JSON unchanged apart from reformatting on
                    // write-back.
                    if ((int?)selectionHint == 4)
                    {
                        settingsObject["SelectionHint"] = 5;
                    }
                }

                settingsElem.InnerText = settingsObject.ToString();
            }
             
            // Only the first StoreAnnotation in document order is picked. After this block it is
            // the single store operation left, and it holds the merged settings for all the
            // removed ones.
            XmlNode exportAnnotationOperationElem = xmlDocument.SelectSingleNode("pipeline/operations/operation[@type-id='calnera.analysis.store.StoreAnnotation']");
            if (exportAnnotationOperationElem != null)
            {
                // Default settings for the merged store: name and tag patterns "$n", and null tag
                // lists. portConnectionInfo is the same JArray instance placed in the object, so
                // entries added to it later appear in the JSON written back below.
                JObject pluginSettingsParameter = new JObject();
                JArray portConnectionInfo = new JArray();
                pluginSettingsParameter["PortConnectionInformation"] = portConnectionInfo;
                pluginSettingsParameter["NamePattern"] = "$n";
                pluginSettingsParameter["TagPattern"] = "$n";
                pluginSettingsParameter["TagsToDelete"] = null;
                pluginSettingsParameter["TagsToAdd"] = null;

                XmlNode settingsElem = exportAnnotationOperationElem.SelectSingleNode("settings");
                // A store without settings gets an empty settings element, so the merged JSON and
                // the version attribute have somewhere to go.
                if (settingsElem == null)
                {
                    settingsElem = xmlDocument.CreateNode(XmlNodeType.Element, "settings", "");
                    exportAnnotationOperationElem.AppendChild(settingsElem);
                }

                // first fill port connection information
                if (!string.IsNullOrWhiteSpace(settingsElem.InnerText))
                {
                    // Only NamePattern is carried over from the first store's old settings. Every
                    // other old property is lost when InnerText is overwritten after the merge.
                    JObject settings = JObject.Parse(settingsElem.InnerText);
                    pluginSettingsParameter["NamePattern"] = settings["NamePattern"];
                }

                // color settings
                foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[./settings[@color]]"))
                {
                    // Each operation whose settings carry a color attribute gets exactly one
                    // entry: PortIndex 0, its id as OperationRef, Connected false. The loop below
                    // marks entries as connected.
                    int portIndex = 0;
                    // Every colored operation must have an id attribute; Attributes["id"] is null
                    // otherwise and .Value throws.
                    string operationRef = operationElem.Attributes["id"].Value;
                    portConnectionInfo.Add(new JObject(
                        new JProperty("PortIndex", portIndex),
                        new JProperty("OperationRef", operationRef),
                        new JProperty("Connected", false)));
                }

                // now adjust the port connection information for what is actually in the pipeline
                XmlNodeList exportNodes = xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.store.StoreAnnotation']");
                // This iterates over every StoreAnnotation, including the first. Only the first
                // input port of each is considered.
                foreach (XmlNode export in exportNodes)
                {
                    XmlNode portElem = export.SelectSingleNode("inputs/port");
                    if (portElem != null) // should not be at the moment, but who knows?
                    {
                        // int.Parse throws a FormatException for a port-index that is not an
                        // integer. The whole step then fails.
                        int portIndex = int.Parse(portElem.Attributes["port-index"].Value);
                        string operationRef = portElem.Attributes["operation-ref"].Value;
                        // Marks the colored source that this store reads from. For example, a
                        // store reading port 2 of operation "7" turns {PortIndex 0, OperationRef
                        // "7", Connected false} into {PortIndex 2, OperationRef "7", Connected
                        // true}. A source without a color attribute has no entry, so nothing is
                        // added for it.
                        foreach (JToken token in portConnectionInfo)
                        {
                            if (((string)((JValue)token["OperationRef"]).Value == operationRef))
                            {
                                ((JValue)token["PortIndex"]).Value = portIndex;
                                ((JValue)token["Connected"]).Value = true;
                            }
                        }

                        // turn the inner settings (color, color mode) into real settings again
                        XmlNode settingsElement = export.SelectSingleNode("settings");
                        // The referenced operation must exist, because the next line dereferences
                        // it without a null check.
                        XmlNode operationElement = xmlDocument.SelectSingleNode(string.Format("pipeline/operations/operation[@id=\"{0}\"]", operationRef));
                        XmlNode operationSettings = operationElement.SelectSingleNode("settings");
                        if (settingsElement != null && operationSettings != null && !string.IsNullOrWhiteSpace(settingsElement.InnerText))
                        {
                            // 1 = volume, 2 = user, 3 = track
                            JObject settings = JObject.Parse(settingsElement.InnerText);
                            // UseRandomColors true gives color-mode 1, false gives 2; mode 3 is
                            // never produced here. The JSON must contain UseRandomColors, because
                            // the explicit bool cast does not accept a missing value.
                            int colorMode = (bool)settings["UseRandomColors"] ? 1 : 2;
                            string color = (string)settings["VolumeColor"];

                            // A type-id containing "track" in any letter case takes TrackColor
                            // instead of VolumeColor. The track FeatureFilter type id matches
                            // this, for example.
                            if (operationElement.Attributes["type-id"].Value.ToLower().Contains("track"))
                            {
                                color = (string)settings["TrackColor"];
                            }

                            // The color-mode attribute is created when missing and overwritten
                            // otherwise, so the store's choice always wins over what the source
                            // had.
                            if (operationSettings.Attributes["color-mode"] == null)
                            {
                                var newAttr = xmlDocument.CreateAttribute("color-mode");
                                newAttr.Value = colorMode.ToString();
                                operationSettings.Attributes.Append(newAttr);
                            }
                            else
                            {
                                operationSettings.Attributes["color-mode"].Value = colorMode.ToString();
                            }

                            // Wrapping the text in quotes turns it into a JSON string literal that
                            // Json.NET deserializes through the Color type's string conversion.
                            // ColorTranslator.ToHtml then writes it in HTML form: a known named
                            // color keeps its name, and others become "#RRGGBB".
                            Color colorResult = JsonConvert.DeserializeObject<Color>("\"" + color + "\"");
                            if (operationSettings.Attributes["color"] == null)
                            {
                                var newAttr = xmlDocument.CreateAttribute("color");
                                newAttr.Value = ColorTranslator.ToHtml(colorResult);
                                operationSettings.Attributes.Append(newAttr);
                            }
                            else
                            {
                                operationSettings.Attributes["color"].Value = ColorTranslator.ToHtml(colorResult);
                            }
                        }
                    }

                    // remove all store annotation object except the first, which will contain all of the settings
                    if(export != exportAnnotationOperationElem)
                    {
                        // Every store other than the one chosen above is removed from its parent,
                        // so its input port and settings survive only through the merged entries.
                        export.ParentNode.RemoveChild(export);
                    }
                }
                // The merged JSON replaces the first store's settings text completely.
                settingsElem.InnerText = pluginSettingsParameter.ToString();

                // Creating the attribute through CreateNode and setting it with SetNamedItem
                // replaces any existing "version" attribute. V_2_12_5 marks these settings as
                // already being in the new store format.
                var file = xmlDocument.CreateNode(XmlNodeType.Attribute, "version", "");
                file.Value = "V_2_12_5";
                settingsElem.Attributes.SetNamedItem(file);

                // The warning appears only when two or more store operations were found, meaning
                // some were merged.
                if (exportNodes.Count > 1)
                {
                    context.Warning("The way analysis objects are stored into the document has been changed.");
                }
            }

            // features
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.volume.FeatureFilter\"]"))
            {
                // Builds a single filter part from the old flat settings. For example,
                // {"Feature":{…},"Comparison":2,"CompareValue":5} becomes
                // {"FilterParts":[{"IsRatio":false,"Feature1":{…},"Feature2":null,"Comparison":2,"CompareValue1":5,"CompareValue2":1}]}.
                // Settings must exist here, since there is no null check.
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                JObject filterPart = new JObject();
                filterPart["IsRatio"] = false;
                filterPart["Feature1"] = settingsObject["Feature"];
                filterPart["Feature2"] = null;
                filterPart["Comparison"] = settingsObject["Comparison"];
                filterPart["CompareValue1"] = settingsObject["CompareValue"];
                // CompareValue2 defaults to 1 when the old settings have none.
                filterPart["CompareValue2"] = (double?)settingsObject["CompareValue2"] ?? 1;

                JArray filterParts = new JArray();
                filterParts.Add(filterPart);

                JObject newSettings = new JObject();
                newSettings["FilterParts"] = filterParts;
                // Only FilterParts is written, so old keys such as FeatureID, FeatureValueIndex
                // and the nested Feature object are dropped.
                settingsElem.InnerText = newSettings.ToString();
            }

            // tracking feature filter
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.track.FeatureFilter\"]"))
            {
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                JObject filterPart = new JObject();
                filterPart["IsRatio"] = false;
                filterPart["Feature1"] = settingsObject["Feature"];
                filterPart["Feature2"] = null;
                filterPart["Comparison"] = settingsObject["Comparison"];
                filterPart["CompareValue1"] = settingsObject["CompareValue"];
                filterPart["CompareValue2"] = (double?)settingsObject["CompareValue2"] ?? 1;

                JArray filterParts = new JArray();
                filterParts.Add(filterPart);

                JObject newSettings = new JObject();
                newSettings["FilterParts"] = filterParts;
                settingsElem.InnerText = newSettings.ToString();
            }

            // ratio feature filter
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.volume.RatioFeatureFilter\"]"))
            {
                // Renamed to the plain volume FeatureFilter after the FeatureFilter pass above has
                // run, so that pass does not touch it. Later steps see it as a FeatureFilter whose
                // part has IsRatio true.
                operationElem.Attributes["type-id"].Value = "calnera.analysis.volume.FeatureFilter";
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                JObject filterPart = new JObject();
                filterPart["IsRatio"] = true;
                filterPart["Feature1"] = settingsObject["Numerator"];
                filterPart["Feature2"] = settingsObject["Denominator"];
                filterPart["Comparison"] = settingsObject["Comparison"];
                filterPart["CompareValue1"] = settingsObject["CompareValue"];
                // Ratio filters had no second comparison value, so CompareValue2 is fixed at 1.0.
                filterPart["CompareValue2"] = 1.0;

                JArray filterParts = new JArray();
                filterParts.Add(filterPart);

                JObject newSettings = new JObject();
                newSettings["FilterParts"] = filterParts;
                settingsElem.InnerText = newSettings.ToString();
            }

            // ratio tracking feature filter
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.track.RatioFeatureFilter\"]"))
            {
                operationElem.Attributes["type-id"].Value = "calnera.analysis.track.FeatureFilter";
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                JObject filterPart = new JObject();
                filterPart["IsRatio"] = true;
                filterPart["Feature1"] = settingsObject["Numerator"];
                filterPart["Feature2"] = settingsObject["Denominator"];
                filterPart["Comparison"] = settingsObject["Comparison"];
                filterPart["CompareValue1"] = settingsObject["CompareValue"];
                filterPart["CompareValue2"] = 1.0;

                JArray filterParts = new JArray();
                filterParts.Add(filterPart);

                JObject newSettings = new JObject();
                newSettings["FilterParts"] = filterParts;
                settingsElem.InnerText = newSettings.ToString();
            }

            // threshold
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.segmentation.IntensityThreshold\"]"))
            {
                // Appends "UseCoreThreshold": false to the binarizer JSON of plain intensity
                // thresholds.
                ModifyThresholdSettings(operationElem, useCoreValue: false);
            }

            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.segmentation.DualThreshold\"]"))
            {
                // DualThreshold becomes IntensityThreshold only after the loop above, so it is
                // converted once, with UseCoreThreshold true. The 2.12 step later turns that flag
                // into an active core-threshold filter.
                operationElem.Attributes["type-id"].Value = "calnera.analysis.segmentation.IntensityThreshold";
                ModifyThresholdSettings(operationElem, useCoreValue: true);
            }

            // we need to update now the channels of local operations
            string thresholdChannels = string.Empty;
            // Stays 0 when the selection gives no channels; in that case it is not used, because
            // the whole channel block below is skipped.
            int firstThresholdChannel = 0;
            // Reads the settings of the first selection operation only. The null-conditional
            // operator yields null when there is no selection operation, and then no channels are
            // propagated.
            var selection = xmlDocument.SelectSingleNode("pipeline/operations/operation[@type-id='calnera.analysis.selection']")?.SelectSingleNode("settings"); ;
            if (selection != null)
            {
                var channelsProp = JObject.Parse(selection.InnerText).Property("Channels");
                if (channelsProp != null)
                {
                    // The first element of the converted array becomes the filter channel for the
                    // filter.Ilastik operations. The same array, turned into a string, becomes
                    // thresholdChannels for the JSON-based operations.
                    var converted = ChannelRangeConverter.FromOneBasedString((string)channelsProp.Value);
                    if (converted.Length > 0)
                    {
                        thresholdChannels = ChannelRangeConverter.ToZeroBasedString(converted);
                        firstThresholdChannel = converted[0];
                    }
                }
            }
            // if none were specified, we don't have to fix the local operations
            if (!string.IsNullOrWhiteSpace(thresholdChannels))
            {
                // annotation mask
                foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.volume.AnnotationMaskOperation']/settings"))
                {
                    // only if version is not given. this check allows the custom settings produced within this conversion
                    var elem = operationElem as XmlElement;
                    // Settings that already carry a version attribute are left alone. The
                    // attribute set on the next line marks converted settings, so they are not
                    // converted twice.
                    if (elem != null && !elem.HasAttribute("version"))
                    {
                        elem.SetAttribute("version", "V_2_11_1");
                        // The annotationids attribute text is inserted unquoted, so it has to be
                        // valid JSON on its own. For example, annotationids="[3,4]" gives
                        // {"AnnotationIds":[3,4],"Channels":"…"}. The channel string is inserted
                        // as a JSON string.
                        elem.InnerText = $"{{\"AnnotationIds\":{elem.GetAttribute("annotationids")},\"Channels\":\"{thresholdChannels}\"}}";
                    }
                }
                
                // filters
                foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[starts-with(@type-id, 'calnera.analysis.filter.')]"))
                {
                    // Filter.Ilastik operations keep the channel as a "filterchannel" attribute on
                    // settings. Every other filter gets a "Channels" property in its settings
                    // JSON. An existing value is kept in both cases.
                    var elem = operationElem.SelectSingleNode("settings") as XmlElement;
                    if (elem != null)
                    {
                        var typeId = operationElem.Attributes.GetNamedItem("type-id");
                        if (typeId != null && typeId.Value.Equals("calnera.analysis.filter.Ilastik"))
                        {
                            if (!elem.HasAttribute("filterchannel"))
                            {
                                elem.SetAttribute("filterchannel", firstThresholdChannel.ToString());
                            }
                        }
                        else
                        {
                            // Non-Ilastik filter settings must be JSON objects; JObject.Parse
                            // throws otherwise.
                            var obj = JObject.Parse(elem.InnerText);
                            if (obj.Property("Channels") == null)
                            {
                                obj.Add("Channels", thresholdChannels);
                                elem.InnerText = obj.ToString();
                            }
                        }
                    }
                }

                // staining: denoising
                foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.voxel.DenoisingFilter']/settings"))
                {
                    // Denoising filters take the channels under "Channels", while objectness
                    // filters below use "ChannelRange". The key names differ per operation and
                    // must match what later steps read.
                    var obj = JObject.Parse(operationElem.InnerText);
                    if (obj.Property("Channels") == null)
                    {
                        obj.Add("Channels", thresholdChannels);
                        operationElem.InnerText = obj.ToString();
                    }
                }

                // staining: Objectness
                foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.voxel.ObjectnessMeasureFilter']/settings"))
                {
                    var obj = JObject.Parse(operationElem.InnerText);
                    if (obj.Property("ChannelRange") == null)
                    {
                        obj.Add("ChannelRange", thresholdChannels);
                        operationElem.InnerText = obj.ToString();
                    }
                }
            }

            // Adjusts export settings. GroupByTrack is forced to false. For FileFormat 0, an "x"
            // is appended to a non-blank FileName; FileFormat 3 is changed to 0 without touching
            // the name. Other formats are kept as they are.
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.store.ExportAnnotation\"]"))
            {
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                    settingsObject["GroupByTrack"] = false;
                    int fileFormat = (int?)settingsObject["FileFormat"] ?? 0;
                    if (fileFormat == 0)
                    {
                        string filename = (string)settingsObject["FileName"];
                        if (!string.IsNullOrWhiteSpace(filename))
                        {
                            // "x" is appended whatever the name ends with: "results.xls" becomes
                            // "results.xlsx", and "results" becomes "resultsx".
                            settingsObject["FileName"] = $"{filename}x";
                        }
                        
                    }
                    else if(fileFormat == 3)
                    {
                        settingsObject["FileFormat"] = 0;
                    }

                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            return SerializationContext.Version2_12_5;
        }

        /// <summary>
        /// Brings 2.12.5 pipelines to 3.0. It renames filter ids inside filter settings and adds
        /// new settings to spot detection, assignment tracker and annotation mask operations.
        /// Objectness, RGB, auto, intensity and segmentation.Ilastik settings are rebuilt into
        /// labeler/strategy/creator/filter child elements. Touching-edge axes are duplicated,
        /// feature-filter parts get a Mode and translated feature ids, and export settings are
        /// rebuilt.
        /// </summary>
        private static Version TransformPipelineXml212(XmlDocument xmlDocument, SerializationContext context)
        {
            // Every filter except filter.Ilastik has its settings text rewritten by plain string
            // replacement. This affects every occurrence in the JSON, including inside values.
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[starts-with(@type-id, \"calnera.analysis.filter.\")]"))
            {
                var typeId = operationElem.Attributes.GetNamedItem("type-id");
                if (typeId == null || !typeId.Value.Equals("calnera.analysis.filter.Ilastik"))
                {
                    var elem = operationElem.SelectSingleNode("settings");
                    if (elem != null)
                    {
                        // For example, "calnera.itkbridge.MultiplyFilterDescriptor" becomes
                        // "calnera.itkbridge.filters.MultiplyFilter" after both replacements.
                        elem.InnerText = elem.InnerText.Replace("calnera.itkbridge", "calnera.itkbridge.filters");
                        elem.InnerText = elem.InnerText.Replace("MultiplyFilterDescriptor", "MultiplyFilter");

                            // bad replacement choosen. ("Adaptive Histogram Equalization" to "Unsharp Masking")
                            // this is a filter where there is no replacement yet. therefore we have to undo this by replacing its id
                            if (typeId != null && typeId.Value.Equals("calnera.analysis.filter.Enhancement"))
                            {
                                // Runs after the two replacements, so it sees the already renamed
                                // text. It applies only to Enhancement filters.
                                elem.InnerText = elem.InnerText.Replace(
                                    "UnsharpMaskingFilter", "AdaptiveHistogramEqualizationFilter");
                            }
                    }
                }
            }

            // add missing settings so that new spot detection can load this pipeline
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.SpotDetection']"))
            {
                // Spot detection keeps its JSON on a labeler element inside settings.
                var settingsElem = operationElem.SelectSingleNode("settings/labeler");
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                    var sizeParameter = new JObject();
                    sizeParameter["Value"] = settingsObject["Diameter"];
                    sizeParameter["Type"] = 0;

                    // The old Diameter goes into a Size object with Type 0. TransformPipelineXml31
                    // later reads this Size object to compute the new Diameter, so it must keep
                    // both Value and Type.
                    settingsObject["Size"] = sizeParameter;
                    settingsObject["Connectivity"] = 2;
                    settingsObject["NormalizePerFrame"] = false;

                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            // add missing settings so that new assignment tracker can load this pipeline
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.tracking.AssignmentTracker']"))
            {
                var settingsElem = operationElem.SelectSingleNode("settings");

                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                    // UseCentroid true becomes Centroid 1; false, missing or null becomes 0. A
                    // value that cannot be read as a bool makes the cast throw, which is caught
                    // and reported as a Warning, leaving Centroid at 0.
                    var buseCenter = false;
                    try
                    {
                        JToken useCentroid;
                        if (settingsObject.TryGetValue("UseCentroid", out useCentroid) && useCentroid != null)
                        {
                            if ((bool)useCentroid)
                            {
                                buseCenter = true;
                            }
                        }
                    }
                    catch
                    {
                        context.CurrentComponent = operationElem.GetAttribute("name");
                        context.Warning("Could not parse use centroid.");
                    }
                    // UseCentroid is removed whether or not it could be read, so only the integer
                    // Centroid remains.
                    settingsObject.Remove("UseCentroid");
                    settingsObject["Centroid"] = buseCenter ? 1 : 0;

                    // The tracker channel is set to 0 for every migrated tracker, overwriting any
                    // earlier value.
                    settingsObject["Channel"] = 0;

                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            // update objectness detetcion: strategy, kernel
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.voxel.ObjectnessMeasureFilter']"))
            {
                // Replaces the objectness JSON with two child elements: strategy, holding a
                // planewise flag, and filter, holding kernel parameters as JSON. The channel range
                // moves to a "channelrange" attribute.
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                    // use3d is deprecated, planewise is negated
                    var planewise = false;
                    bool use3D;
                    // A missing or unparsable use3D attribute leaves planewise false. use3D "True"
                    // gives planewise "False", and "False" gives "True".
                    if (bool.TryParse(settingsElem.GetAttribute("use3D"), out use3D))
                    {
                        planewise = !use3D;
                    }

                    // strategy
                    var strategyElem = xmlDocument.CreateElement("strategy");
                    strategyElem.SetAttribute("planewise", planewise.ToString());

                    // kernel
                    var filterElem = xmlDocument.CreateElement("filter");

                    JObject kernelParamObj = new JObject();
                    // Missing old values fall back to fixed defaults. Some keys are renamed:
                    // Structure→ObjectDimension, NumIterations→NumSigmaSteps,
                    // UseLogarithmicSteps→UseLogarithmicStepMethod.
                    kernelParamObj["Alpha"] = (double?)settingsObject["Alpha"] ?? 0.75;
                    kernelParamObj["Beta"] = (double?)settingsObject["Beta"] ?? 0.75;
                    kernelParamObj["Gamma"] = (double?)settingsObject["Gamma"] ?? 5;
                    kernelParamObj["ObjectDimension"] = (int?)settingsObject["Structure"] ?? 1;
                    // set to bright
                    kernelParamObj["BrightObjects"] = (bool?)settingsObject["BrightObjects"] ?? true;
                    kernelParamObj["MinSigma"] = (double?)settingsObject["MinSigma"] ?? 5;
                    kernelParamObj["MaxSigma"] = (double?)settingsObject["MaxSigma"] ?? 10;
                    kernelParamObj["NumSigmaSteps"] = (int?)settingsObject["NumIterations"] ?? 10;
                    kernelParamObj["UseLogarithmicStepMethod"] = (bool?)settingsObject["UseLogarithmicSteps"] ?? true;
                    kernelParamObj["MaskInput"] = (bool?)settingsObject["MaskInput"] ?? false;
                    kernelParamObj["InvertMask"] = false;
                    kernelParamObj["MaskThreshold"] = 0.0;

                    filterElem.InnerText = kernelParamObj.ToString();

                    // ChannelRange is the property the 2.11.1 step adds when the selection defines
                    // channels. Here it moves from JSON into an attribute.
                    settingsElem.SetAttribute("channelrange", (string)settingsObject["ChannelRange"]);

                    // Clearing InnerText removes the old JSON before the new elements are
                    // appended. settingsObject was parsed earlier, so its values are still
                    // available.
                    settingsElem.InnerText = string.Empty;
                    settingsElem.AppendChild(strategyElem);
                    settingsElem.AppendChild(filterElem);

                    context.CurrentComponent = operationElem.GetAttribute("name");
                    // Reported once per objectness operation.
                    context.Warning("The algorithm was updated to remove tiling artifacts. Results may differ.");
                }
            }

            // add missing settings so that the new parameter(s) are inferred to the false value
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.volume.AnnotationMaskOperation']"))
            {
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    // UseChildren is set to false on every annotation mask with settings,
                    // overwriting any value already there.
                    settingsObject["UseChildren"] = false;
                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            // The binarizer element is replaced by a labeler element that keeps the same JSON plus
            // Connectivity 1. Fixed strategy (planewise False) and creator (useholes False)
            // elements follow. ReplaceChild keeps the labeler at the binarizer's old position.
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.RGBThreshold']"))
            {
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    var binarizerElem = settingsElem.SelectSingleNode("binarizer");
                    if (binarizerElem != null)
                    {
                        JObject labelerSettingsObject = JObject.Parse(binarizerElem.InnerText);
                        labelerSettingsObject["Connectivity"] = 1;

                        var newLabelerElem = xmlDocument.CreateElement("labeler");
                        newLabelerElem.InnerText = labelerSettingsObject.ToString();

                        var strategyElem = xmlDocument.CreateElement("strategy");
                        strategyElem.SetAttribute("planewise", "False");

                        var creatorElem = xmlDocument.CreateElement("creator");
                        creatorElem.SetAttribute("useholes", "False");

                        settingsElem.ReplaceChild(newLabelerElem, binarizerElem);
                        settingsElem.AppendChild(strategyElem);
                        settingsElem.AppendChild(creatorElem);
                    }
                }
            }

            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.AutoThreshold']"))
            {
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    var binarizerElem = settingsElem.SelectSingleNode("binarizer");
                    if (binarizerElem != null)
                    {
                        JObject labelerSettingsObject = JObject.Parse(binarizerElem.InnerText);

                        // The channel moves from the JSON to a "channel" attribute on the labeler
                        // and is removed from the JSON. A missing channel becomes "0".
                        var channel = (int?)labelerSettingsObject["Channel"] ?? 0;
                        labelerSettingsObject["Connectivity"] = 1;
                        labelerSettingsObject.Remove("Channel");

                        var newLabelerElem = xmlDocument.CreateElement("labeler");
                        newLabelerElem.InnerText = labelerSettingsObject.ToString();
                        newLabelerElem.SetAttribute("channel", channel.ToString());

                        var strategyElem = xmlDocument.CreateElement("strategy");
                        strategyElem.SetAttribute("planewise", "False");

                        var creatorElem = xmlDocument.CreateElement("creator");
                        creatorElem.SetAttribute("useholes", "False");

                        settingsElem.ReplaceChild(newLabelerElem, binarizerElem);
                        settingsElem.AppendChild(strategyElem);
                        settingsElem.AppendChild(creatorElem);
                    }
                }
            }

            // Example:
            // {"Channel":1,"LowerThreshold":50,"UpperThreshold":200,"UseCoreThreshold":true,"CoreThreshold":90}
            // becomes labeler channel="1" with MinimumThreshold 50, MaximumThreshold 200,
            // Connectivity 1. A filter element {"Channel":1,"FilterActive":true,"Threshold":90} is
            // added. The old keys other than Channel stay in the labeler JSON.
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.IntensityThreshold']"))
            {
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    var binarizerElem = settingsElem.SelectSingleNode("binarizer");
                    if (binarizerElem != null)
                    {
                        JObject labelerSettingsObject = JObject.Parse(binarizerElem.InnerText);

                        var channel = (int?)labelerSettingsObject["Channel"] ?? 0;
                        // UseCoreThreshold was appended to every intensity binarizer by the 2.11.1
                        // step, so former DualThreshold operations get an active filter here.
                        var useCoreThreshold = (bool?)labelerSettingsObject["UseCoreThreshold"] ?? false;
                        var coreThreshold = (double?)labelerSettingsObject["CoreThreshold"] ?? 128;

                        // Defaults apply when a bound is missing: 128 for the minimum and 256 for
                        // the maximum, with 128 also used for the core threshold above.
                        labelerSettingsObject["MinimumThreshold"] = (double?)labelerSettingsObject["LowerThreshold"] ?? 128;
                        labelerSettingsObject["MaximumThreshold"] = (double?)labelerSettingsObject["UpperThreshold"] ?? 256;
                        labelerSettingsObject["Connectivity"] = 1;
                        labelerSettingsObject.Remove("Channel");

                        var newLabelerElem = xmlDocument.CreateElement("labeler");
                        newLabelerElem.InnerText = labelerSettingsObject.ToString();
                        newLabelerElem.SetAttribute("channel", channel.ToString());

                        var strategyElem = xmlDocument.CreateElement("strategy");
                        strategyElem.SetAttribute("planewise", "False");

                        var creatorElem = xmlDocument.CreateElement("creator");
                        creatorElem.SetAttribute("useholes", "False");

                        var filterElem = xmlDocument.CreateElement("filter");
                        JObject filterSettingsObject = new JObject();
                        filterSettingsObject["Channel"] = channel;
                        filterSettingsObject["FilterActive"] = useCoreThreshold;
                        filterSettingsObject["Threshold"] = coreThreshold;
                        filterElem.InnerText = filterSettingsObject.ToString();

                        settingsElem.ReplaceChild(newLabelerElem, binarizerElem);
                        settingsElem.AppendChild(strategyElem);
                        settingsElem.AppendChild(creatorElem);
                        settingsElem.AppendChild(filterElem);
                    }
                }
            }

            // Ilastik
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.Ilastik']"))
            {
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    var binarizerElem = settingsElem.SelectSingleNode("binarizer");
                    if (binarizerElem != null)
                    {
                        var segmenterSettingsElem = binarizerElem.SelectSingleNode("settings");
                        if (segmenterSettingsElem != null)
                        {
                            var classifierElement = binarizerElem.SelectSingleNode("classifier");
                            if (classifierElement != null)
                            {
                                JObject segmenterSettingsObject = JObject.Parse(segmenterSettingsElem.InnerText);
                                var channel = (int?)segmenterSettingsObject["Channel"] ?? 0;

                                var newLabelerElem = xmlDocument.CreateElement("labeler");   
                                newLabelerElem.SetAttribute("channel", channel.ToString());
                                // AppendChild moves a node that is already in the tree, so the
                                // settings and classifier elements leave the binarizer and go into
                                // the new labeler.
                                newLabelerElem.AppendChild(segmenterSettingsElem);
                                newLabelerElem.AppendChild(classifierElement);
                                
                                var strategyElem = xmlDocument.CreateElement("strategy");
                                // Unlike the other thresholds converted in this step, this
                                // strategy is planewise "True".
                                strategyElem.SetAttribute("planewise", "True");

                                var creatorElem = xmlDocument.CreateElement("creator");
                                creatorElem.SetAttribute("useholes", "False");

                                // By now the binarizer has lost its settings and classifier
                                // children. Replacing it puts the labeler at its position.
                                settingsElem.ReplaceChild(newLabelerElem, binarizerElem);
                                settingsElem.AppendChild(strategyElem);
                                settingsElem.AppendChild(creatorElem);
                            }
                        }
                    }
                }
            }

            // update topology operators
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.volume.TouchingEdgeFilter']"))
            {
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    // Only axes with a Min flag are copied. An axis without UseXMin, UseYMin or
                    // UseZMin keeps whatever Max value it had.
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                    // axii where set to be identical. now they need to be replicated here!
                    if (settingsObject.ContainsKey("UseXMin")) { settingsObject["UseXMax"] = settingsObject["UseXMin"]; }
                    if (settingsObject.ContainsKey("UseYMin")) { settingsObject["UseYMax"] = settingsObject["UseYMin"]; }
                    if (settingsObject.ContainsKey("UseZMin")) { settingsObject["UseZMax"] = settingsObject["UseZMin"]; }

                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            // features
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.volume.FeatureFilter\"]"))
            {
                // Works on the FilterParts array produced by the 2.11.1 step, which must be
                // present. Each part gains Mode (1 for ratio, 0 otherwise) and an empty
                // CompareString, and its feature references go through TranslateFrom2_12To3_0.
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                foreach (JToken token in settingsObject["FilterParts"].ToJArray())
                {
                    var hasRatio = (bool?)token["IsRatio"] ?? false;
                    token["Mode"] = hasRatio ? 1 : 0;
                    var feature1 = token["Feature1"];
                    // HasValues is false for a JSON null and for an empty object. The Feature2
                    // null written for non-ratio parts is therefore skipped.
                    if (feature1 != null && feature1.HasValues)
                    {
                        var id = (string)feature1["FeatureId"];
                        var vi = (int?)feature1["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(id, vi);
                        FeatureVersionUpdater.TranslateFrom2_12To3_0(featureValue);
                        feature1["FeatureId"] = featureValue.FeatureId;
                        feature1["ValueIndex"] = featureValue.ValueIndex;
                    }
                    var feature2 = token["Feature2"];
                    if (feature2 != null && feature2.HasValues)
                    {
                        var id = (string)feature2["FeatureId"];
                        var vi = (int?)feature2["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(id, vi);
                        FeatureVersionUpdater.TranslateFrom2_12To3_0(featureValue);
                        feature2["FeatureId"] = featureValue.FeatureId;
                        feature2["ValueIndex"] = featureValue.ValueIndex;
                    }
                    token["CompareString"] = string.Empty;
                }
                settingsElem.InnerText = settingsObject.ToString();
            }

            // feature filter tracking
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.track.FeatureFilter\"]"))
            {
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                foreach (JToken token in settingsObject["FilterParts"].ToJArray())
                {
                    var hasRatio = (bool?)token["IsRatio"] ?? false;
                    token["Mode"] = hasRatio ? 1 : 0;
                    var feature1 = token["Feature1"];
                    if (feature1 != null)
                    {
                        var id = (string)feature1["FeatureId"];
                        var vi = (int?)feature1["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(id, vi);
                        FeatureVersionUpdater.TranslateFrom2_12To3_0(featureValue);
                        feature1["FeatureId"] = featureValue.FeatureId;
                        feature1["ValueIndex"] = featureValue.ValueIndex;
                    }
                    var feature2 = token["Feature2"];
                    if (feature2 != null && feature2.HasValues)
                    {
                        var id = (string)feature2["FeatureId"];
                        var vi = (int?)feature2["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(id, vi);
                        FeatureVersionUpdater.TranslateFrom2_12To3_0(featureValue);
                        feature2["FeatureId"] = featureValue.FeatureId;
                        feature2["ValueIndex"] = featureValue.ValueIndex;
                    }
                    token["CompareString"] = string.Empty;
                }
                settingsElem.InnerText = settingsObject.ToString();
            }

            // The export settings are rebuilt with only four keys: File from FileName, Features,
            // an empty Details array, and Mode. GroupByTrack true becomes Mode 1, anything else 0.
            // After the 2.11.1 step has forced GroupByTrack false, this gives 0.
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.store.ExportAnnotation\"]"))
            {
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    JObject newSettings = new JObject();
                    newSettings["File"] = settingsObject["FileName"];
                    newSettings["Features"] = settingsObject["Features"];
                    newSettings["Details"] = new JArray();
                    newSettings["Mode"] = ((bool?)settingsObject["GroupByTrack"] ?? false) ? 1 : 0;
                    settingsElem.InnerText = newSettings.ToString();
                }
            }
            return SerializationContext.Version3_0;
        }

        /// <summary>
        /// Brings 3.0 pipelines to 3.1. Machine-learning settings move into a machinelearning
        /// element built by ConvertMLSettings_30_31. ColocFilter splits into DistanceFilter or
        /// Compartmentalization by its Measure. ImportAnnotation gains CopyTags, and tracker
        /// settings get a motion code and defaults. Annotation-mask UseTags is dropped, feature
        /// references in filters and exports are translated to 3.1, and StoreAnnotation gains
        /// PreserveAllTags.
        /// </summary>
        private static Version TransformPipelineXml30(XmlDocument xmlDocument, SerializationContext context)
        {
            // Classifiers loaded from an external file, marked by a classifier-path attribute,
            // cannot be carried over. Such settings are emptied and an Error names the file to
            // import again.
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.filter.Ilastik']"))
            {
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    var filename = settingsElem.GetAttribute("classifier-path");
                    if (!string.IsNullOrEmpty(filename))
                    {
                        settingsElem.RemoveAttribute("classifier-path");
                        // ChildNodes is a live list, so removing index 0 until the count reaches
                        // zero clears every child.
                        while (settingsElem.ChildNodes.Count > 0) { settingsElem.RemoveChild(settingsElem.ChildNodes[0]); }

                        context.CurrentComponent = operationElem.GetAttribute("name");
                        context.Error($"Loading of external file is not supported anymore. Use import from ilastik to reload \"{filename}\".");
                    }
                    else
                    {
                        // ConvertMLSettings_30_31 moves the features and random-forests children
                        // out of settingsElem into the new element, which is then appended back
                        // inside settingsElem. Other children stay where they were.
                        var newSettingsElem = ConvertMLSettings_30_31(settingsElem);
                        settingsElem.AppendChild(newSettingsElem);
                        // Every converted filter.Ilastik settings element gets exportclass "1".
                        settingsElem.SetAttribute("exportclass", "1");
                    }
                }
            }

            // simple segmentation (optional)
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.Ilastik']"))
            {
                // For segmentation, the labeler created by the 2.12 step holds a classifier
                // element and an optional settings element. The smoothing and threshold for the
                // thresholder come from that settings JSON.
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    var labelerElem = settingsElem.SelectSingleNode("labeler") as XmlElement;
                    if (labelerElem != null)
                    {
                        var segmenterSettingsElem = labelerElem.SelectSingleNode("classifier") as XmlElement;
                        if (segmenterSettingsElem != null)
                        {
                            // now we need sigma and threshold...
                            double simpleSmoothing = 0;
                            double simpleLowerThreshold = 0;

                            var simpleSegmenterSettingsElement = labelerElem.SelectSingleNode("settings") as XmlElement;
                            if (simpleSegmenterSettingsElement != null)
                            {
                                JObject obj = JObject.Parse(simpleSegmenterSettingsElement.InnerText);
                                simpleSmoothing = (double?)obj["Sigma"] ?? 0;
                                // The thresholder's threshold comes from the old UpperThreshold.
                                // With no settings element, both smoothing and threshold stay 0.
                                simpleLowerThreshold = (double?)obj["UpperThreshold"] ?? 0;
                            }

                            var newSettingsElem = ConvertMLSettings_30_31(segmenterSettingsElem, simpleSmoothing, simpleLowerThreshold);
                            // The classifier is removed only after its features and forests have
                            // been moved into the new element. The new machinelearning element
                            // then takes its place at the end of the labeler.
                            labelerElem.RemoveChild(segmenterSettingsElem);
                            labelerElem.AppendChild(newSettingsElem);
                        }
                    }
                }
            }

            // single channel distance becomes distance calulation + compartmentalization (optional)
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.volume.ColocFilter']"))
            {
                // ColocFilter settings must exist and be JSON, since there is no null check.
                // Measure 0–3 turns the operation into a DistanceFilter and 4–5 into a
                // Compartmentalization; any other measure leaves it unchanged.
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                int measure = settingsObject.Value<int>("Measure");
                if (measure >= 0 && measure <= 3)
                {
                    operationElem.SetAttribute("type-id", "calnera.analysis.volume.DistanceFilter");

                    var newSettingsObject = new JObject();

                    string filename = (string)settingsObject["ExportMatrixFilename"];
                    // A name ending in ".xls" in any letter case gets an "x", so "Matrix.XLS"
                    // becomes "Matrix.XLSx". Other names and null are kept.
                    if (filename != null && filename.ToLower().EndsWith(".xls"))
                    {
                        filename += "x";
                    }

                    newSettingsObject["MaxDistance"] = settingsObject["MaxDistance"];
                    newSettingsObject["ExportMatrix"] = settingsObject["ExportMatrix"];
                    newSettingsObject["ExportMatrixFilename"] = filename;

                    var groups = (bool?)settingsObject["IsGroupingEnabled"] ?? false;
                    newSettingsObject["CreateGroups"] = groups;

                    // Metric is 0 for every migrated colocalization.
                    newSettingsObject["Metric"] = 0;
                    var shape = settingsObject["Measure"];
                    if (shape != null)
                    {
                        // Only measures 0–3 reach this switch, and both shapes receive the same
                        // string. Measure 2, for example, sets SubjectShape and ReferenceShape to
                        // "BoundingBox".
                        switch ((int?)shape ?? 0)
                        {
                            case 0:
                                newSettingsObject["SubjectShape"] = newSettingsObject["ReferenceShape"] = "BoundingBoxCenter";
                                break;
                            case 1:
                                newSettingsObject["SubjectShape"] = newSettingsObject["ReferenceShape"] = "GeometryCenter";
                                break;
                            case 2:
                                newSettingsObject["SubjectShape"] = newSettingsObject["ReferenceShape"] = "BoundingBox";
                                break;
                            case 3:
                            default:
                                newSettingsObject["SubjectShape"] = newSettingsObject["ReferenceShape"] = "Geometry";
                                break;
                        }
                    }

                    newSettingsObject["StoreFeature"] = false;

                    settingsElem.InnerText = newSettingsObject.ToString();
                    // The new settings are marked as format version 1.0.
                    settingsElem.SetAttribute("version", "1.0");

                    // Grouping has no equivalent, so an Error is reported under the operation's
                    // name. Its text depends on CreateGroupObjects.
                    if (groups)
                    {
                        context.CurrentComponent = operationElem.GetAttribute("name");
                        var useGroupObjects = (bool?)settingsObject["CreateGroupObjects"] ?? false;
                        if (useGroupObjects)
                        {
                            context.Error("Custom group objects are not supported anymore. They are now named after the reference object.");
                        }
                        else
                        {
                            context.Error("Grouping by tag is not supported anymore.");
                        }
                    }
                }
                else if(measure >= 4 && measure <= 5)
                {
                    // Compartmentalization settings start from scratch, so only the measure and
                    // the input ports carry over.
                    var newSettingsObject = new JObject();

                    // Measure 5 gives Overlap 1.0 and measure 4 gives 0.0.
                    newSettingsObject["Overlap"] = measure == 5 ? 1.0 : 0.0;
                    newSettingsObject["AddReferenceToGroup"] = false;

                    var inputPorts = operationElem.SelectNodes("inputs/port");

                    // With exactly two input ports, port 0 becomes the parent and port 1 the child
                    // node holding it. For example, ports (op "3", 0) and (op "5", 1) give Nodes
                    // [{Operation "5", Port 1, Children [{Operation "3", Port 0}]}]. Any other
                    // port count leaves Nodes out.
                    if (inputPorts.Count == 2)
                    {
                        XmlElement port0 = (XmlElement)inputPorts.Item(0);

                        var parent = new JObject();
                        parent["Operation"] = port0.GetAttribute("operation-ref");
                        // int.Parse throws for a missing port-index, because GetAttribute returns
                        // "" for an absent attribute.
                        parent["Port"] = int.Parse(port0.GetAttribute("port-index"));
                        
                        XmlElement port1 = (XmlElement)inputPorts.Item(1);

                        var child = new JObject();
                        child["Operation"] = port1.GetAttribute("operation-ref");
                        child["Port"] = int.Parse(port1.GetAttribute("port-index"));
                        child["Children"] = new JArray(parent);

                        newSettingsObject["Nodes"] = new JArray(child);
                    }

                    settingsElem.InnerText = newSettingsObject.ToString();
                    settingsElem.SetAttribute("version", "1.0");
                    // The type-id changes only after the settings are rewritten, and a Warning
                    // follows for every such operation.
                    operationElem.SetAttribute("type-id", "calnera.analysis.volume.Compartmentalization");

                    context.CurrentComponent = operationElem.GetAttribute("name");
                    context.Warning("Some settings are deprecated and not supported anymore.");
                }
            }

            // CopyTags to ImportAnnotation
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.store.ImportAnnotation']"))
            {
                // CopyTags is set to true for every ImportAnnotation; settings must exist and be
                // JSON.
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                settingsObject["CopyTags"] = true;
                settingsElem.InnerText = settingsObject.ToString();
            }

            // tracking
            var trackings = xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.tracking.AssignmentTracker']");

            // One Warning for the whole pipeline, not one per tracker.
            if (trackings.Count > 0)
            {
                context.Warning("The algorithms to track segments over time have changed. The resulting tracks may differ in number and structure.");
            }

            foreach (XmlNode operationElem in trackings)
            {
                var settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    // The motion name string becomes an integer code; a null or unknown name gives
                    // 0.
                    settingsObject["Motion"] = ConvertTrackMotionFromLongName((string)settingsObject["Motion"]);

                    // These new tracker options are written with fixed values and overwrite any
                    // value already present. Merges and splits are off, and similarity features
                    // are null.
                    settingsObject["MaxAngle"] = 180.0;
                    settingsObject["MotionTimePoints"] = 1;
                    settingsObject["AllowMerges"] = false;
                    settingsObject["AllowSplits"] = false;
                    settingsObject["MinMergedTime"] = 0;
                    settingsObject["LimitSplits"] = true;
                    settingsObject["MaxSplits"] = 2;
                    settingsObject["LimitMerges"] = true;
                    settingsObject["MaxMerges"] = 2;
                    settingsObject["ColorSegmentsByTrack"] = false;
                    settingsObject["SimilarityFeatures"] = null;

                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            // annotation mask
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.volume.AnnotationMaskOperation']"))
            {
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    // UseTags false or missing means objects were chosen by hand, which has no
                    // replacement. An Error is reported, but the operation stays in the pipeline.
                    if (!((bool?)settingsObject["UseTags"] ?? false))
                    {
                        context.CurrentComponent = operationElem.GetAttribute("name");
                        context.Error($"Object mask does not support the manual selection of objects anymore.");
                    }
                    // UseTags is removed in both cases.
                    settingsObject.Remove("UseTags");
                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            // feature & tracking (filter parts)
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.volume.FeatureFilter\"]"))
            {
                // Same traversal as the 2.12 filter pass, but it calls TranslateFrom3_0To3_1 and
                // leaves Mode and CompareString alone.
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                foreach (JToken token in settingsObject["FilterParts"].ToJArray())
                {
                    var feature1 = token["Feature1"];
                    if (feature1 != null && feature1.HasValues)
                    {
                        var id = (string)feature1["FeatureId"];
                        var vi = (int?)feature1["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(id, vi);
                        FeatureVersionUpdater.TranslateFrom3_0To3_1(featureValue);
                        feature1["FeatureId"] = featureValue.FeatureId;
                        feature1["ValueIndex"] = featureValue.ValueIndex;
                    }
                    var feature2 = token["Feature2"];
                    if (feature2 != null && feature2.HasValues)
                    {
                        var id = (string)feature2["FeatureId"];
                        var vi = (int?)feature2["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(id, vi);
                        FeatureVersionUpdater.TranslateFrom3_0To3_1(featureValue);
                        feature2["FeatureId"] = featureValue.FeatureId;
                        feature2["ValueIndex"] = featureValue.ValueIndex;
                    }
                }
                settingsElem.InnerText = settingsObject.ToString();
            }

            // feature filter tracking
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.track.FeatureFilter\"]"))
            {
                // The track variant checks Feature1 only for null, not for HasValues as the volume
                // variant above does.
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                foreach (JToken token in settingsObject["FilterParts"].ToJArray())
                {
                    var feature1 = token["Feature1"];
                    if (feature1 != null)
                    {
                        var id = (string)feature1["FeatureId"];
                        var vi = (int?)feature1["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(id, vi);
                        FeatureVersionUpdater.TranslateFrom3_0To3_1(featureValue);
                        feature1["FeatureId"] = featureValue.FeatureId;
                        feature1["ValueIndex"] = featureValue.ValueIndex;
                    }
                    var feature2 = token["Feature2"];
                    if (feature2 != null && feature2.HasValues)
                    {
                        var id = (string)feature2["FeatureId"];
                        var vi = (int?)feature2["ValueIndex"] ?? 0;
                        FeatureValueReference featureValue = new FeatureValueReference(id, vi);
                        FeatureVersionUpdater.TranslateFrom3_0To3_1(featureValue);
                        feature2["FeatureId"] = featureValue.FeatureId;
                        feature2["ValueIndex"] = featureValue.ValueIndex;
                    }
                }
                settingsElem.InnerText = settingsObject.ToString();
            }

            // Export settings hold references in both Features and Details. The 3.0 step creates
            // Details empty, so it usually contributes nothing here.
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.store.ExportAnnotation\"]"))
            {
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    var featuresArray = settingsObject["Features"].ToJArray();
                    if (featuresArray != null)
                    {
                        foreach (JToken token in featuresArray)
                        {
                            var id = (string)token["FeatureId"];
                            var vi = (int?)token["ValueIndex"] ?? 0;
                            FeatureValueReference featureValue = new FeatureValueReference(id, vi);
                            FeatureVersionUpdater.TranslateFrom3_0To3_1(featureValue);
                            token["FeatureId"] = featureValue.FeatureId;
                            token["ValueIndex"] = featureValue.ValueIndex;
                        }
                    }
                    // Each array is null-checked after the conversion, so a missing Features or
                    // Details key skips that part.
                    var detailsArray = settingsObject["Details"].ToJArray();
                    if (detailsArray != null)
                    {
                        foreach (JToken token in detailsArray)
                        {
                            var id = (string)token["FeatureId"];
                            var vi = (int?)token["ValueIndex"] ?? 0;
                            FeatureValueReference featureValue = new FeatureValueReference(id, vi);
                            FeatureVersionUpdater.TranslateFrom3_0To3_1(featureValue);
                            token["FeatureId"] = featureValue.FeatureId;
                            token["ValueIndex"] = featureValue.ValueIndex;
                        }
                    }

                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            // StoreAnnotation
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.store.StoreAnnotation\"]"))
            {
                // PreserveAllTags is forced to true on every StoreAnnotation that has settings.
                XmlNode settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    settingsObject["PreserveAllTags"] = true; // compatibility
                    settingsElem.InnerText = settingsObject.ToString();
                }
            }

            return SerializationContext.Version3_1;
        }

        /// <summary>
        /// Builds a detached machinelearning element in the same document. It has fixed attributes
        /// (version 3.1, channel 0, the Ilastik classifier and the MaximumResponse thresholder), a
        /// classifier child with two default classes, and a thresholder child. The features and
        /// random-forests children of oldSettings are moved into the classifier, so oldSettings
        /// loses them. The caller must append the returned element itself.
        /// </summary>
        private static XmlNode ConvertMLSettings_30_31(XmlNode oldSettings, double smoothing=0, double threshold=0)
        {
            var newSettings = oldSettings.OwnerDocument.CreateElement("machinelearning");
            newSettings.SetAttribute("version", "3.1");
            newSettings.SetAttribute("channel", "0");
            newSettings.SetAttribute("name", "Machine Learning");
            newSettings.SetAttribute("filename", "");
            newSettings.SetAttribute("opacity", "1");
            newSettings.SetAttribute("previewType", "0");
            newSettings.SetAttribute("classifier-id", "calnera.machinelearning.classifier.Ilastik");
            newSettings.SetAttribute("thresholder-id", "calnera.machinelearning.thresholder.MaximumResponse"); // most general one as well as default value of 3.1 -> 3.2 conversion

            var classifier = newSettings.OwnerDocument.CreateElement("classifier");
            // Only the first features and the first random-forests child are moved. Either may be
            // absent, and the classifier then simply lacks it.
            var featuresElem = oldSettings.SelectSingleNode("features");
            if (featuresElem != null)
            {
                oldSettings.RemoveChild(featuresElem);
                classifier.AppendChild(featuresElem);
            }
            var forestElem = oldSettings.SelectSingleNode("random-forests");
            if (forestElem != null)
            {
                oldSettings.RemoveChild(forestElem);
                classifier.AppendChild(forestElem);
            }

            // default class is created as well
            var classesElem = newSettings.OwnerDocument.CreateElement("classes");
            var classElem = newSettings.OwnerDocument.CreateElement("class");
            classElem.SetAttribute("name", "Background");
            classElem.SetAttribute("color", "-16731732");
            classesElem.AppendChild(classElem);
            var classElem2 = newSettings.OwnerDocument.CreateElement("class");
            classElem2.SetAttribute("name", "Class 1");
            classElem2.SetAttribute("color", "-1965953");
            classesElem.AppendChild(classElem2);
            classifier.AppendChild(classesElem);

            newSettings.AppendChild(classifier);

            // thresholder (the first version of it)
            var thresholder = newSettings.OwnerDocument.CreateElement("thresholder");
            // Invariant culture keeps the decimal point stable. For example, 0.5 is written "0.5"
            // whatever the machine's locale, and the default 0 is written "0".
            thresholder.SetAttribute("smoothing", smoothing.ToString(System.Globalization.CultureInfo.InvariantCulture));
            thresholder.SetAttribute("threshold", threshold.ToString(System.Globalization.CultureInfo.InvariantCulture));
            newSettings.AppendChild(thresholder);

            return newSettings;
        }

        /// <summary>
        /// Maps the long motion names to integer codes; the "(Centroid)" and "(center point)"
        /// spellings of each model give the same code. For example, "Conal Angle (center point)"
        /// gives 2. Null and unknown names give 0, the same as Brownian motion.
        /// </summary>
        public static int ConvertTrackMotionFromLongName(string longName)
        {
             if (longName == null) return 0;

             switch (longName)
             {
                case "Brownian Motion (Centroid)":
                case "Brownian Motion (center point)":
                     return 0;
                case "Linear Regression (Centroid)":
                case "Linear Regression (center point)":
                     return 1;
                case "Conal Angle (Centroid)":
                case "Conal Angle (center point)":
                     return 2;
                default:
                     return 0;
             }
        }
        
        /// <summary>
        /// Brings 3.1 pipelines to 3.2. It renames background-subtract enhancements, turns ML
        /// labeler channels into one-based "channels", and splits intensity-threshold filters into
        /// filter0/filter1. Distance filters get defaults, and spot detection values are rescaled.
        /// Denoising and restoration settings become strategy/filter elements, auto thresholds get
        /// a preparation mode, and label image export gets a file format.
        /// </summary>
        private static Version TransformPipelineXml31(XmlDocument xmlDocument, SerializationContext context)
        {
            // background correction
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[starts-with(@type-id, \"calnera.analysis.filter.Enhancement\")]"))
            {
                var settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    // A plain substring test on the settings text. Any Enhancement settings
                    // mentioning BackgroundSubtractFilter get the new type-id, while the settings
                    // themselves are left unchanged.
                    if(settingsElem.InnerText.Contains("BackgroundSubtractFilter"))
                    {
                        // new background settings
                        operationElem.Attributes.GetNamedItem("type-id").Value = "calnera.analysis.filter.Background Correction";
                    }
                }
            }

            // ML
            foreach (XmlElement settingsElem in System.Linq.Enumerable.OfType<XmlElement>(xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.segmentation.Ilastik\"]/settings/labeler")))
            {
                // The zero-based "channel" becomes a one-based "channels" attribute: channel="2"
                // gives channels="3". A value that is not an integer is left as "channel".
                if(int.TryParse(settingsElem.GetAttribute("channel"), out int channelIndex))
                {
                    settingsElem.RemoveAttribute("channel");
                    settingsElem.SetAttribute("channels", (channelIndex + 1).ToString());
                }
            }

            // default intensity threshold settings
            foreach (XmlElement settingsElem in System.Linq.Enumerable.OfType<XmlElement>(xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.segmentation.IntensityThreshold\"]/settings")))
            {
                // Settings that already have a version are skipped. Unversioned ones get the Range
                // labeler id and version 1.0, and their single filter element is split in two.
                if(!settingsElem.HasAttribute("version"))
                {
                    settingsElem.SetAttribute("labelerid", "calnera.analysis.segmentation.intensity.threshold.Range");
                    settingsElem.SetAttribute("version", "1.0");

                    var filterNode = settingsElem.SelectSingleNode("filter");
                    if (filterNode != null)
                    {
                        var filter0 = xmlDocument.CreateNode(XmlNodeType.Element, "filter0", "");
                        filter0.InnerText = filterNode.InnerText;
                        var filter1 = xmlDocument.CreateNode(XmlNodeType.Element, "filter1", "");
                        // filter0 keeps the old core-threshold filter JSON. filter1 is a fixed,
                        // inactive size filter.
                        filter1.InnerText = "{\"Active\":false,\"Size\":{\"LowerValue\":0.0,\"UpperValue\":100.0,\"Type\":1}}";

                        var filter = xmlDocument.CreateNode(XmlNodeType.Element, "filter", "");
                        filter.AppendChild(filter0);
                        filter.AppendChild(filter1);

                        // ReplaceChild keeps the new filter element where the old one was.
                        settingsElem.ReplaceChild(filter, filterNode);
                    }
                }
            }

            // distance filter (new settings)
            foreach (XmlElement operationElem in System.Linq.Enumerable.OfType<XmlElement>(xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.volume.DistanceFilter']")))
            {
                var settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    try
                    {
                        // The whole conversion is inside a try. Any parse or cast failure empties
                        // the settings text and reports no warning.
                        JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                        var maxDistance = settingsObject["MaxDistance"];
                        if (maxDistance != null)
                        {
                            // The JObject indexer returns C# null only for a missing key, so an
                            // existing MinDistance is kept. Otherwise MinDistance is minus
                            // MaxDistance: MaxDistance 10 gives −10, and a JSON null MaxDistance
                            // gives 0.
                            settingsObject["MinDistance"] = settingsObject["MinDistance"] ?? -(double?)maxDistance ?? 0;
                        }

                        // These defaults apply only to missing keys; an existing key, even one
                        // holding JSON null, is kept.
                        settingsObject["LimitToClosest"] = settingsObject["LimitToClosest"] ?? false;
                        settingsObject["FilterMode"] = settingsObject["FilterMode"] ?? 4;
                        settingsObject["AddReferenceToGroup"] = settingsObject["AddReferenceToGroup"] ?? true;
                        settingsObject["Relation"] = settingsObject["Relation"] ?? 0;

                        settingsElem.InnerText = settingsObject.ToString();

                        context.CurrentComponent = operationElem.GetAttribute("name");
                        context.Warning("Distance calculation has changed. The resulting distances may differ.");
                    }
                    catch
                    {
                        settingsElem.InnerText = string.Empty;
                    }
                }
            }

            // spot detection (first settings type for spot detection)
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.SpotDetection']"))
            {
                // Spot detection settings must contain WatershedLevel, Threshold and the Size
                // object from the 2.12 step, because explicit casts throw on missing values.
                var settingsElem = operationElem.SelectSingleNode("settings/labeler") as XmlElement;
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                    // Both values are divided by 100: WatershedLevel 50 gives Level 0.5, and
                    // Threshold 20 gives 0.2.
                    settingsObject["Level"] = (double)settingsObject["WatershedLevel"] / 100.0;
                    settingsObject["Threshold"] = (double)settingsObject["Threshold"] / 100.0;

                    // Size is converted to a plain diameter, so a Size of Type Area with Value π
                    // becomes Diameter 2.
                    settingsObject["Diameter"] = TransformBlobFinderDiameter_31_32(settingsObject["Size"], (int)BlobDiameterType.Diameter);
                    settingsObject["UseLegacyMode"] = true;

                    settingsElem.InnerText = settingsObject.ToString();

                    // bool.ToString writes "True" or "False" into the preparation attribute.
                    var normalizeFrame = (bool?)settingsObject["NormalizePerFrame"] ?? false;
                    settingsElem.SetAttribute("preparation", normalizeFrame.ToString());
                }
            }

            // staining/filter/denoising filter (update settings)
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.voxel.DenoisingFilter']"))
            {
                // Denoising settings become strategy and filter elements. The old Type picks the
                // algorithm: 1 DiscreteGaussian, 2 CurvatureFlow, anything else Median with Rank
                // 0.5. Diameter comes from Sigma with a default of 1.0.
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    var type = (int?)settingsObject["Type"] ?? 0;
                    // amount of dimension was changed
                    var planewise = false;
                    bool use3D;
                    // planewise takes the use3D value and is written negated: use3D "True" gives
                    // planewise "False", and a missing or unparsable use3D gives "True".
                    if (bool.TryParse(settingsElem.GetAttribute("use3D"), out use3D))
                    {
                        planewise = use3D;
                    }

                    // strategy
                    var strategyElem = xmlDocument.CreateElement("strategy");
                    strategyElem.SetAttribute("planewise", (!planewise).ToString()); // Negate

                    // kernel
                    var filterElem = xmlDocument.CreateElement("filter");

                    JObject kernelParamObj = new JObject();
                    kernelParamObj["UseLegacyMode"] = true;
                    kernelParamObj["Diameter"] = (double?)settingsObject["Sigma"] ?? 1.0;
                    switch (type)
                    {
                        case 1:
                            settingsElem.SetAttribute("algorithmId", "calnera.analysis.imagetoimage.denoising.DiscreteGaussian");
                            // nothing else
                            break;
                        case 2:
                            settingsElem.SetAttribute("algorithmId", "calnera.analysis.imagetoimage.denoising.CurvatureFlow");
                            var timeStep = (double?)settingsObject["TimeStep"] ?? 1.0;
                            // Example: TimeStep 0.124 gives (0.124 − 0.1) / 0.024 = 1.0, and the
                            // default 1.0 gives 37.5.
                            kernelParamObj["TimeStep"] = (timeStep - 0.1) / 0.024; // reverse of 2.10 code
                            break;
                        case 0:
                        default:
                            settingsElem.SetAttribute("algorithmId", "calnera.analysis.imagetoimage.denoising.Median");
                            kernelParamObj["Rank"] = 0.5;
                            break;
                    }
                    filterElem.InnerText = kernelParamObj.ToString();

                    settingsElem.SetAttribute("version", "1.0"); // for safety, algorithm is quite stable...
                    // Channels is the key the 2.11.1 step fills from the selection's channels.
                    settingsElem.SetAttribute("channelrange", (string)settingsObject["Channels"]); // keep range however it is

                    // The JSON text is cleared only after every value has been read from
                    // settingsObject.
                    settingsElem.InnerText = string.Empty;
                    settingsElem.AppendChild(strategyElem);
                    settingsElem.AppendChild(filterElem);
                }
            }

            // staining/filter/restoration/particle filter (update settings)
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.voxel.RestorationFilter']"))
            {
                // Same restructuring as denoising, with a fixed ParticleEnhancement algorithm.
                // Lambda defaults to 1.0 and Diameter to 5.0.
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    // amount of dimension was changed
                    var planewise = false;
                    bool use3D;
                    if (bool.TryParse(settingsElem.GetAttribute("use3D"), out use3D))
                    {
                        planewise = use3D;
                    }
                    // strategy
                    var strategyElem = xmlDocument.CreateElement("strategy");
                    strategyElem.SetAttribute("planewise", (!planewise).ToString());

                    // kernel
                    var filterElem = xmlDocument.CreateElement("filter");

                    JObject kernelParamObj = new JObject();
                    kernelParamObj["UseLegacyMode"] = true;
                    kernelParamObj["Lambda"] = (double?)settingsObject["Lambda"] ?? 1.0;
                    kernelParamObj["Diameter"] = (double?)settingsObject["Diameter"] ?? 5.0;

                    filterElem.InnerText = kernelParamObj.ToString();

                    settingsElem.SetAttribute("algorithmId", "calnera.analysis.imagetoimage.denoising.ParticleEnhancement");
                    settingsElem.SetAttribute("version", "1.0"); // for safety, algorithm is quite stable...
                    settingsElem.SetAttribute("channelrange", (string)settingsObject["Channels"]); // keep range however it is

                    settingsElem.InnerText = string.Empty;
                    settingsElem.AppendChild(strategyElem);
                    settingsElem.AppendChild(filterElem);
                }
            }

            // auto threshold
            foreach (XmlElement operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.AutoThreshold']"))
            {
                // Works on the labeler element the 2.12 step created. HistogramSource picks the
                // preparation: 0 ImageSet, 1 TimePoint, 2 Plane with an Error, and 3 or any other
                // value Plane.
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    var binarizerElem = settingsElem.SelectSingleNode("labeler") as XmlElement;
                    if (binarizerElem != null)
                    {
                        JObject labelerSettingsObject = JObject.Parse(binarizerElem.InnerText);
                        switch ((int?)labelerSettingsObject["HistogramSource"] ?? 0)
                        {
                            case 0:
                                binarizerElem.SetAttribute("preparation", "ImageSet");
                                break;
                                case 1:
                                binarizerElem.SetAttribute("preparation", "TimePoint");
                                break;
                                case 2:
                                // \remark: not supported anymore. fallback to plane with warning
                                binarizerElem.SetAttribute("preparation", "Plane");
                                context.CurrentComponent = operationElem.GetAttribute("name");
                                context.Error("The option: Current plane(all time points) is not supported anymore.");
                                break;
                            case 3:
                            default:
                                binarizerElem.SetAttribute("preparation", "Plane");
                                break;
                        }

                        // \remark: both use the same id. mapping unnecessary
                        labelerSettingsObject["ThresholdType"] = (int?)labelerSettingsObject["Method"] ?? 0;

                        // ThresholdAbove becomes BrightObjects, defaulting to false. UseLegacyMode
                        // true is set on every migrated auto threshold.
                        labelerSettingsObject["BrightObjects"] = (bool?)labelerSettingsObject["ThresholdAbove"] ?? false;

                        labelerSettingsObject["UseLegacyMode"] = true;

                        binarizerElem.InnerText = labelerSettingsObject.ToString();

                        // The labelerid and version go on the settings element, not on the
                        // labeler. Auto thresholds without a labeler child get neither.
                        settingsElem.SetAttribute("labelerid", "calnera.analysis.segmentation.intensity.threshold.Auto");
                        settingsElem.SetAttribute("version", "1.0"); // for safety, algorithm is quite stable...
                    }
                }
            }

            // export label images
            foreach (XmlNode operationElem in xmlDocument.SelectNodes("pipeline/operations/operation[@type-id='calnera.analysis.store.ExportLabelImages']"))
            {
                var settingsElem = operationElem.SelectSingleNode("settings") as XmlElement;
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    // Only a missing FileFormat is filled in, so an existing format is kept.
                    if (!settingsObject.ContainsKey("FileFormat"))
                    {
                        settingsObject["FileFormat"] = "MultipleTiffFiles";
                    }
                    settingsElem.InnerText = settingsObject.ToString(); 
                }
            }

            return SerializationContext.Version3_2;
        }

        /// <summary>
        /// Normalizes a Size object {Type, Value} to a diameter, assuming a circle for Area and a
        /// sphere for Volume, then expresses it in the target type. For example, Area π gives d =
        /// √(4π/π) = 2, and Volume π/6 gives d = ∛1 = 1. An unknown source or target type throws
        /// NotImplementedException. The returned double is converted to a JToken implicitly.
        /// </summary>
        private static JToken TransformBlobFinderDiameter_31_32(JToken jSize, int targetType)
        {
            // jSize must be an object holding Type and Value, since the explicit casts throw
            // otherwise.
            int sourceType = (int)jSize["Type"];
            double value = (double)jSize["Value"];

            double diameter;

            switch (sourceType)
            {
                case (int)BlobDiameterType.Diameter:
                    diameter = value;
                    break;
                case (int)BlobDiameterType.Area:
                    diameter = Math.Sqrt(value * 4.0 / Math.PI);
                    break;
                case (int)BlobDiameterType.Volume:
                    diameter = Math.Pow(value * 6.0 / Math.PI, 1.0 / 3.0);
                    break;
                default:
                    throw new NotImplementedException("Unknown Unit Type: " + sourceType);

            }
            // The inverse formulas: diameter 2 gives area π·4/4 = π, or volume π·8/6.
            switch (targetType)
            {
                case (int)BlobDiameterType.Diameter:
                    return diameter;
                case (int)BlobDiameterType.Area:
                    return Math.PI * diameter * diameter / 4.0;
                case (int)BlobDiameterType.Volume:
                    return Math.PI * diameter * diameter * diameter / 6.0;
                default:
                    throw new NotImplementedException("Unknown Unit Type: " + targetType);
            }
        }

        /// <summary>
        /// Brings 3.2 pipelines to 3.4. ChannelMigration_32_34 runs first over the whole document.
        /// Selection gets CropToBounds false, and LegacyMode when zoomed out. VolumeMerge becomes
        /// ObjectMath with a union modifier. Convolution-type enhancement filters without a kernel
        /// get a default one, and filter.Ilastik operations are told not to create new channels.
        /// </summary>
        private static Version TransformPipelineXml32(XmlDocument xmlDocument, SerializationContext context)
        {
            // update signed absolute range -measurement/channel/@channelrange (used in local settings) nothing fancy
            ChannelMigration_32_34 vcm = new ChannelMigration_32_34();
            // Runs before the per-operation passes below, so they see the document after the
            // channel migration.
            vcm.Run(xmlDocument);

            // selection
            foreach (XmlElement operationElem in System.Linq.Enumerable.OfType<XmlElement>(xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.selection\"]")))
            {
                var settingsElem = operationElem.SelectSingleNode("settings");
                JObject settingsObject = JObject.Parse(settingsElem.InnerText);

                // do not adapt zoom, keep it as it is!
                settingsObject["CropToBounds"] = false;

                // LegacyMode is set only when Zoom exists and is below 1: 0.5 sets it, while 1.0
                // or a missing Zoom does not.
                var zoom = (double?)settingsObject["Zoom"];
                if (zoom.HasValue)
                {
                    if (zoom.Value < 1.0)
                    {
                        settingsObject["LegacyMode"] = true;
                    }
                }

                settingsElem.InnerText = settingsObject.ToString();
            }

            // calnera.analysis.volume.VolumeMerge -> calnera.analysis.volume.ObjectMath
            foreach (XmlElement operationElem in System.Linq.Enumerable.OfType<XmlElement>(xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.volume.VolumeMerge\"]")))
            {
                operationElem.SetAttribute("type-id", "calnera.analysis.volume.ObjectMath");

                var inputtsElem = operationElem.SelectSingleNode("inputs");
                // The first input port is cloned and appended, so ObjectMath gets two inputs from
                // the same source. An inputs element with at least one port is required, or this
                // throws.
                inputtsElem.AppendChild(inputtsElem.SelectSingleNode("port").Clone());

                var settingsElem = operationElem.SelectSingleNode("settings");
                // A JSON boolean cast to string gives "True" or "False", hence the lower-case
                // comparison. A missing key gives "true", so full connectivity is the default.
                string fullConnectivy = (string)JObject.Parse(settingsElem.InnerText).GetValue("UseFullConnectivity") ?? "true";

                JObject modifierObject = new JObject();
                modifierObject["ModificationType"] = (int)ModificationType.Union;
                modifierObject["NeedsSecondInput"] = false;
                modifierObject["UseFullConnectivity"] = (fullConnectivy.ToLower() == "true");
                modifierObject["OnlyModifiedObjects"] = false;

                var modifierElem = xmlDocument.CreateElement("modifier");
                // Formatting.None writes compact single-line JSON, unlike the indented ToString
                // used elsewhere in this class.
                modifierElem.InnerText = modifierObject.ToString(Newtonsoft.Json.Formatting.None);

                // The old settings text is dropped, leaving only the modifier element.
                settingsElem.InnerText = string.Empty;
                settingsElem.AppendChild(modifierElem);
            }

            // mode, define kernel
            foreach (XmlElement operationElem in System.Linq.Enumerable.OfType<XmlElement>(xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.filter.Enhancement\"]")))
            {
                var settingsElem = operationElem.SelectSingleNode("settings");
                if (settingsElem != null)
                {
                    JObject settingsObject = JObject.Parse(settingsElem.InnerText);
                    var filterId = (string)settingsObject["FilterId"];
                    if (filterId == "calnera.itkbridge.filters.ConvolutionFilter" || filterId == "calnera.itkbridge.filters.InverseDeconvolutionFilter" || filterId == "calnera.itkbridge.filters.RichardsonLucyFilter")
                    {
                        // Properties is an array whose first element is itself a JSON string. Only
                        // an empty or kernel-less first entry is replaced, and only then is the
                        // settings text rewritten.
                        var prop = settingsObject["Properties"].ToJArray();
                        if (prop != null && prop.Count > 0)
                        {
                            // The first property must be a string holding a JSON object, or
                            // parsing throws.
                            var firstProperty = JObject.Parse((string)prop[0]);
                            if (firstProperty == null || firstProperty["Kernel"] == null)
                            {
                                // load old kernel not possible, use default from new software
                                JArray kernelArray = new JArray();
                                // When no kernel can be loaded, a fixed symmetric 5×5 kernel with
                                // Normalize true is used.
                                kernelArray.Add(new JArray { 1.0, 3.0, 4.0, 3.0, 1.0 });
                                kernelArray.Add(new JArray { 3.0, 10.0, 16.0, 10.0, 3.0 });
                                kernelArray.Add(new JArray { 4.0, 16.0, 26.0, 16.0, 4.0 });
                                kernelArray.Add(new JArray { 3.0, 10.0, 16.0, 10.0, 3.0 });
                                kernelArray.Add(new JArray { 1.0, 3.0, 4.0, 3.0, 1.0 });

                                JObject kernelObject = new JObject();
                                kernelObject["Kernel"] = kernelArray;
                                kernelObject["Normalize"] = true;

                                // The replacement is stored back as a string, so the array keeps
                                // its string-of-JSON form.
                                prop[0] = kernelObject.ToString();
                                settingsElem.InnerText = settingsObject.ToString();

                                context.CurrentComponent = operationElem.GetAttribute("name");
                                context.Error($"Could not load kernel. Using default one.");
                            }
                        }
                    }

                }
            }

            // do not create new channels
            foreach (XmlElement settingsElem in System.Linq.Enumerable.OfType<XmlElement>(xmlDocument.SelectNodes("pipeline/operations/operation[@type-id=\"calnera.analysis.filter.Ilastik\"]/settings")))
            {
                // The attribute is written as "false" on every filter.Ilastik settings element.
                settingsElem.SetAttribute("CreateNewChannels", "false");
            }

            return SerializationContext.Version3_4;
        }

        /// <summary>
        /// Streams the binarizer JSON token by token into a new string and inserts
        /// "UseCoreThreshold" before every EndObject, including those of nested objects. For
        /// example, {"A":1} becomes {"A":1,"UseCoreThreshold":false}. The operation needs a
        /// settings/binarizer element; its text, once trimmed, must start with "{", or
        /// InvalidOperationException is thrown. The output is compact JSON.
        /// </summary>
        private static void ModifyThresholdSettings(XmlNode xmlNode, bool useCoreValue)
        {
            // Throws NullReferenceException on the next line when the binarizer element is
            // missing.
            XmlNode settings = xmlNode.SelectSingleNode("settings/binarizer");
            string settingsContent = settings.InnerText;
            settingsContent = settingsContent.Trim();

            if (settingsContent.StartsWith("{"))
            {
                JsonTextReader reader = new JsonTextReader(new StringReader(settingsContent));
                StringWriter sw = new StringWriter();
                JsonTextWriter writer = new JsonTextWriter(sw);

                if (reader != null && writer != null)
                {
                    // Tokens that carry a value (property names, strings, numbers, booleans) are
                    // copied with it. Structural tokens have a null Value and take the other
                    // branches.
                    while (reader.Read())
                    {
                        if (reader.Value != null)
                        {
                            writer.WriteToken(reader.TokenType, reader.Value);
                        }
                        else if (reader.TokenType == JsonToken.EndObject)
                        {
                            // A property name followed by a boolean forms a complete property, so
                            // the writer stays valid before the EndObject is written below.
                            writer.WriteToken(JsonToken.PropertyName, "UseCoreThreshold");
                            writer.WriteToken(JsonToken.Boolean, useCoreValue);
                            writer.WriteToken(reader.TokenType, reader.Value);
                        }
                        else
                        {
                            writer.WriteToken(reader.TokenType, reader.Value);
                        }

                    }
                    // Replaces the binarizer text with the rewritten compact JSON.
                    string newSettingsContent = sw.ToString();
                    settings.InnerText = newSettingsContent;
                }
                else
                {
                    throw new InvalidOperationException("Failed to convert the analysis pipeline. Could not convert IntensityThreshold operation settings.");
                }
            }
            else
            {
                throw new InvalidOperationException("Failed to convert the analysis pipeline. Broken or missing IntensityThreshold operation settings (pipeline corrupted?).");
            }
        }
    }
}
