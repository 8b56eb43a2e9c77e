/*
 * Reads and writes an alignment problem's settings to and from an XML element: two float
 * attributes for the maximum correction, plus an algorithm and an optimizer chosen by identifier
 * through the core registry. Load resolves each identifier to a descriptor, replaces the problem's
 * instance with a fresh one and lets the descriptor read its own child element. Save does the
 * reverse, writing the identifier attribute and appending a new child element that the descriptor
 * fills. Load finds those children again through GetFirstChildElement.
 */
using System;
using System.Xml;
using calnera.alignment.core;
using calnera.alignment;

namespace calnera.alignment
{
    public class AlignmentXmlSettings
    {
        #region Methods

        public void Load(AlignmentProblem problem, XmlElement settingsElement)
        {
            // If either argument is null, Load does nothing and the problem stays unchanged.
            if (problem == null  ||  settingsElement == null)
            {
                return;
            }

            // Some global settings
            try
            {
                // A missing or non-numeric attribute makes ToSingle throw. The catch only traces
                // it, so the property keeps its previous value and the y limit below is still
                // read.
                problem.MaxCorrectionWidth = XmlConvert.ToSingle(settingsElement.GetAttribute("max_correction_x"));
            }
            catch (System.Exception handled)
            {
                System.Diagnostics.Trace.WriteLine(handled.ToString());
            }

            try
            {
                problem.MaxCorrectionHeight = XmlConvert.ToSingle(settingsElement.GetAttribute("max_correction_y"));
            }
            catch (System.Exception handled)
            {
                System.Diagnostics.Trace.WriteLine(handled.ToString());
            }

            // Algorithm
            AlignmentRegistry registry = AlignmentCore.AlignmentRegistry;

            string algorithmIdentifier = settingsElement.GetAttribute("algorithm");
            // An unknown or absent identifier gives a null descriptor, and the problem then keeps
            // whatever algorithm it already had.
            AlgorithmDescriptor algorithmDescriptor = registry.get_AlgorithmDescriptor(algorithmIdentifier);
            if (algorithmDescriptor != null)
            {
                problem.Algorithm = algorithmDescriptor.CreateInstance();
            }

            XmlElement algorithmSettingsElement = GetFirstChildElement(settingsElement, "algorithm");
            // Settings are applied only when the identifier resolved, the instance exists and an
            // "algorithm" child element is present. Otherwise the new instance keeps whatever
            // state CreateInstance gave it.
            if (algorithmDescriptor != null  &&  problem.Algorithm != null  &&  algorithmSettingsElement != null)
            {
                algorithmDescriptor.LoadSettings(problem.Algorithm, algorithmSettingsElement);
            }

            // Optimizer
            string optimizerIdentifier = settingsElement.GetAttribute("optimizer");
            // Optimizers are looked up through the registry's indexer, with the same null result
            // for an unknown identifier and the same three conditions below.
            OptimizerDescriptor optimizerDescriptor = registry[optimizerIdentifier];
            if (optimizerDescriptor != null)
            {
                problem.Optimizer = optimizerDescriptor.CreateInstance();
            }

            XmlElement optimizerSettingsElement = GetFirstChildElement(settingsElement, "optimizer");
            if (optimizerDescriptor != null  &&  problem.Optimizer != null  &&  optimizerSettingsElement != null)
            {
                optimizerDescriptor.LoadSettings(problem.Optimizer, optimizerSettingsElement);
            }
        }

        public void Save(AlignmentProblem problem, XmlElement settingsElement)
        {
            if (problem == null  ||  settingsElement == null)
            {
                return;
            }

            // Some global settings
            settingsElement.SetAttribute("max_correction_x", XmlConvert.ToString(problem.MaxCorrection.Width));
            // Written with XmlConvert so that Load's XmlConvert.ToSingle can parse the value back
            // independent of the current culture.
            settingsElement.SetAttribute("max_correction_y", XmlConvert.ToString(problem.MaxCorrection.Height));

            // Algorithm
            if (problem.Algorithm != null  &&  problem.Algorithm.Descriptor != null)
            {
                settingsElement.SetAttribute("algorithm", problem.Algorithm.Descriptor.Identifier);

                // Get settings and save 'em.
                XmlElement algorithmSettingsElement = settingsElement.OwnerDocument.CreateElement("algorithm");
                // The child is created from the owner document and attached before the descriptor
                // writes into it. An algorithm without a descriptor gets neither the attribute nor
                // the child.
                settingsElement.AppendChild(algorithmSettingsElement);
                problem.Algorithm.Descriptor.SaveSettings(problem.Algorithm, algorithmSettingsElement);
            }

            // Optimizer
            if (problem.Optimizer != null  &&  problem.Optimizer.Descriptor != null)
            {
                settingsElement.SetAttribute("optimizer", problem.Optimizer.Descriptor.Identifier);

                // Get settings and save 'em.
                XmlElement optimizerSettingsElement = settingsElement.OwnerDocument.CreateElement("optimizer");
                settingsElement.AppendChild(optimizerSettingsElement);
                problem.Optimizer.Descriptor.SaveSettings(problem.Optimizer, optimizerSettingsElement);
            }
        }

        /// <summary>
        /// Scans only direct children, skipping text, comments and other non-element nodes. It
        /// matches on Name, the qualified name including any prefix, and returns the first match or
        /// null.
        /// </summary>
        private XmlElement GetFirstChildElement(XmlElement parent, string tagName)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element  &&  node.Name == tagName)
                {
                    XmlElement element = (XmlElement)node;
                    return element;
                }
            }

            return null;
        }
        #endregion
    }
}
