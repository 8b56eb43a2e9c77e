/*
 * Saves and loads trainings as XML files whose root element "ML" carries a version attribute and
 * holds a training configuration element followed by storage objects. Export takes the
 * configuration either from stored classifier metadata or by serializing the given configuration,
 * then writes root, configuration and objects through one writer. Both import methods require the
 * exact version "3.1", read the first child element as the configuration and try
 * MachineLearningSerializer before VigraConfigSerializer. ImportXmlOnlyConfig returns only that
 * configuration, while ImportOnlyObjects goes on to read the objects after it and passes them to a
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using calnera.browser.MachineLearningPalette.model.saveInMetaData;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.xml;
using calnera.objectstore.customData;
using AnalysisClassifier;
using static calnera.BrowserUI;
using calnera.browser.commands;
using calnera.browser.MachineLearningPalette.Resources;
using calnera.browser.MachineLearningPalette.ui.LabelList;
using BrowserControls;
using CudaManagement.BrowserComponents;
using MessageBox = System.Windows.Forms.MessageBox;
using Vision.Wpf.Portable;

namespace calnera.browser.MachineLearningPalette.model
{
    static class XmlImportExport
    {
        /// <summary>
        /// Reading and writing share these constants; an import rejects a file whose version
        /// attribute differs from CurrentVersion by even one character.
        /// </summary>
        public const string Element_Root = "ML";
        public const string Attr_Version = "version";
        public const string CurrentVersion = "3.1";

        public static void Export(string xmlFilename, MLPixelTrainerConfig configuration,
            IEnumerable<StorageObject> storageObjects, bool loadOldVersion, ViewerContext context)
        {
            XmlDocument config = null;

            if (loadOldVersion)
            {
                // The stored list is reversed, so when several trainings share the name, the last
                // stored one is exported.
                List<RandomForestClassifierDescriptor> trainings = RandomForestClassifierMetadata.Load(context.getDocument()).AsEnumerable().Reverse().ToList();
                int index = -1;
                for (int i = 0; i < trainings.Count; i++)
                {
                    if (trainings[i].Name == configuration.Name)
                    {
                        RandomForestClassifierMetadata.Read(context, trainings[i], false);
                        index = i;
                        break;
                    }
                }
                // If no stored training matches the name, index stays -1 and the export ends.
                if (index < 0)
                {
                    MessageBox.Show("Training could not be exported. No stored training with this name was found.",
                        "Unable to export Training");
                    return;
                }
                config = trainings[index].GetTrainingAsXMLDoc();
            }
            else
            {
                try
                {
                    // Any exception from serialization is caught and reported in a message box
                    // instead of escaping Export.
                    config = MachineLearningSerializer.SaveConfiguration(configuration);
                }
                catch
                {
                    config = null;
                    MessageBox.Show("Training could not be exported. Conversion to XML failed.",
                        "Unable to export Training");
                    return;
                }
            }
            // Only the configuration's document element is copied into the file, not the
            // XmlDocument's declaration.
            var trainingReader = new XmlNodeReader(config.DocumentElement);

            // ObjectXmlWriter wraps the same XmlWriter, so the objects are written inside the root
            // after the configuration.
            using (var w = XmlWriter.Create(xmlFilename))
            using (var gw = new ObjectXmlWriter(w, false))
            {
                w.WriteStartDocument();
                w.WriteStartElement(Element_Root);
                w.WriteAttributeString(Attr_Version, CurrentVersion);

                // Passing true copies default attributes along with the configuration subtree.
                w.WriteNode(trainingReader, true);
                gw.WriteAll(storageObjects);

                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        public static MLPixelTrainerConfig ImportXmlOnlyConfig(string xmlFilename, System.Func<string, string> MakeTrainingNameUnique,
            VigraConfigSerializer.MLConfigFallBackValues fallbackValues = null)
        {
            using (var r = XmlReader.Create(xmlFilename))
            using (new ObjectXmlReader(r, false))
            {
                // Any other root element or version aborts the import with an exception rather
                // than a null result.
                if (!r.IsStartElement(Element_Root))
                    throw new Exception("Invalid XML document");

                if (r.GetAttribute(Attr_Version) != CurrentVersion)
                    throw new Exception("Unknown version");

                // Moves past the opening root tag; IsStartElement then requires the next content
                // node to be an element, the configuration.
                r.ReadStartElement();
                if (!r.IsStartElement())
                    throw new Exception("Invalid XML document");

                var config = new XmlDocument();
                // ReadSubtree limits loading to the configuration element; closing it leaves r on
                // that element's end tag.
                var configReader = r.ReadSubtree();

                config.Load(configReader);
                configReader.Close();

                string errorDetails = new string("".ToCharArray());
                MLPixelTrainerConfig configuration = MachineLearningSerializer.LoadConfiguration(config.DocumentElement, fallbackValues);
                if (configuration == null)
                {
                    // The Vigra format is tried as a fallback; its error details are discarded, so
                    // the dialog below shows the generic text.
                    configuration = VigraConfigSerializer.LoadConfiguration(config.DocumentElement, out _, fallbackValues)?.ToPixelTrainerConfig();
                }
                if (configuration == null)
                {
                    if (errorDetails.Length < 3)
                    {
                        errorDetails = "The Import was not succesful.";
                    }
                    var d = new BrowserControls.MessageBox("Import failed",
                        errorDetails,
                        "Import Training failed", "",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    WindowManager.showDialog(d);
                    return null;
                }

                // When a name callback is given, the name read from the file is replaced with its
                // result; otherwise it is kept.
                if (MakeTrainingNameUnique != null)
                    configuration.Name = MakeTrainingNameUnique(configuration.Name);

                return configuration;
            }
        }

        /// <summary>
        /// configName is passed through to the handler unchanged, alongside the configuration name
        /// read from the file.
        /// </summary>
        public static void ImportOnlyObjects(string xmlFilename, Action<IEnumerable<StorageObject>, string, string> storageObjectHandler, string configName,
            string sisFilename)
        {
            using (var r = XmlReader.Create(xmlFilename))
            using (var gr = new ObjectXmlReader(r, false))
            {
                if (!r.IsStartElement(Element_Root))
                    throw new Exception("Invalid XML document");

                if (r.GetAttribute(Attr_Version) != CurrentVersion)
                    throw new Exception("Unknown version");

                r.ReadStartElement();
                if (!r.IsStartElement())
                    throw new Exception("Invalid XML document");

                var config = new XmlDocument();
                var configReader = r.ReadSubtree();

                config.Load(configReader);
                configReader.Close();

                string errorDetails = new string("".ToCharArray());
                MLPixelTrainerConfig configuration = MachineLearningSerializer.LoadConfiguration(config.DocumentElement);
                if (configuration == null)
                {
                    configuration = VigraConfigSerializer.LoadConfiguration(config.DocumentElement, out errorDetails)?.ToPixelTrainerConfig();
                }

                // An unreadable configuration ends the import silently, without reading objects or
                // showing a message.
                if (configuration == null)
                    return;

                if (storageObjectHandler != null)
                {
                    bool proceed = true;
                    // If the configuration's Filename differs from sisFilename, the user is asked
                    // first, and any answer but Yes skips the objects.
                    if (configuration.Filename != sisFilename)
                    {
                        BrowserControls.MessageBox d = new BrowserControls.MessageBox(
                            ResourceStrings.ImageML_ImportObjects_MessageBoxMainInstruction,
                            ResourceStrings.ImageML_ImportObjects_MessageBoxText,
                            ResourceStrings.ImageML_ImportObjects_MessageBoxCaption,
                            string.Empty,
                            System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question
                        );
                        if (WindowManager.showDialog(d) != System.Windows.Forms.DialogResult.Yes)
                            proceed = false;
                    }
                    if (proceed)
                    {
                        // After the configuration subtree is closed, r sits on its end tag;
                        // reading once moves to the first object node for ReadAll.
                        if (r.NodeType == XmlNodeType.EndElement)
                            r.Read();

                        var storageObjects = gr.ReadAll();
                        storageObjectHandler(storageObjects, configName, configuration.Name);
                    }
                }
            }
        }
    }
}
