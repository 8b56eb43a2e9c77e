using System.Collections.Generic;
using System.IO;
using System.Xml;
using calnera.ImageAbstraction;
using calnera.MediaHandler;

namespace calnera.browser.importexport
{
    /// <summary>
    /// In-memory form of an import/export definition: inputs, outputs, the mapping tree and string
    /// options. It also limits how many input readers stay open at once.
    /// </summary>
    public class ImportExportDefinition
    {
        // Enables/disables the auto colorrange calculation. This approaches the same color range
        // for every tile in the output SIS. E.g. brightness of a tile is "very high" compared to the
        // whole image, the whole image could look very black and only this tile would be brigt.
        public const string AutoColorRangeOption = "calnera.browser.importexportcore.autocolorrange";

        // If on one input only one view is defined in the IED file, blending is used
        // for importing. If force blending is used, every set of scopes is overlayed with the set of scopes defined
        // in this input. I.e., if we import a SIS with two scopes, and a second SIS file with scope 0 and scope 2, the first
        // IED input with one view and blending, we import 3 scopes in total: scope 0 is both files overlayed and additionally
        // scope 0 and scopes 1 and 2 from the second SIS file.
        public const string EnableBlendingOption = "calnera.browser.importexportcore.blending";

        // ignores channel settings from input file
        public const string IgnoreChannelSettings = "calnera.browser.importexportcore.ignorechannelsettings";

        // Sets the input IED file to force blending mode. For more information: [see]=EnableBlendingOption
        public const string ForceBlendingOption = "calnera.browser.importexportcore.force-blending";
        public const string CheckBlendingOption = "calnera.browser.importexportcore.checkblending";

        public const string ImportLabeledImage = "calnera.browser.importexportcore.import-labeled-image";

        private int m_readerLimit;
        private List<InputImageLocator> m_readerQueue = new List<InputImageLocator>();

        public ImportExportDefinition()
        {
            Root = new PixelMappingGroup(this);
            Inputs = new List<InputImageLocator>();
            Outputs = new List<OutputImageLocator>();
            PostCommands = new List<string>();
            Options = new Dictionary<string, string>();

            // Only one input reader stays open at a time. Pushing a second input closes the least
            // recently used one if it is idle.
            m_readerLimit = 1;
        }

        public List<InputImageLocator> Inputs { get; set; }
        public List<OutputImageLocator> Outputs { get; set; }
        public PixelMappingGroup Root { get; set; }
        public List<string> PostCommands { get; set; }
        public Dictionary<string, string> Options { get; set; }

        public IErrorHandler ErrorHandler { get; set; }

        public void Load(Stream stream)
        {
            var reader = new importcore.xml.ImportExportDefinitionReader();
            reader.Load(this, stream);
        }

        public void Load(string filename)
        {
            var reader = new importcore.xml.ImportExportDefinitionReader();
            reader.Load(this, filename);
        }

        public void Load(TextReader textReader)
        {
            var reader = new importcore.xml.ImportExportDefinitionReader();
            reader.Load(this, textReader);
        }

        public void Load(XmlReader xmlReader)
        {
            var reader = new importcore.xml.ImportExportDefinitionReader();
            reader.Load(this, xmlReader);
        }

        public void Load(XmlDocument xmlDocument)
        {
            var reader = new importcore.xml.ImportExportDefinitionReader();
            reader.Load(this, xmlDocument);
        }

        public void Save(Stream stream)
        {
            var writer = new importcore.xml.ImportExportDefinitionWriter();
            writer.Save(this, stream);
        }

        public void Save(string filename)
        {
            var writer = new importcore.xml.ImportExportDefinitionWriter();
            writer.Save(this, filename);
        }

        public void Save(TextWriter textWriter)
        {
            var writer = new importcore.xml.ImportExportDefinitionWriter();
            writer.Save(this, textWriter);
        }

        public void Save(XmlWriter xmlWriter)
        {
            var writer = new importcore.xml.ImportExportDefinitionWriter();
            writer.Save(this, xmlWriter);
        }

        public void Save(XmlDocument xmlDocument)
        {
            var writer = new importcore.xml.ImportExportDefinitionWriter();
            writer.Save(this, xmlDocument);
        }

        internal InputImageLocator FindInput(string identifier)
        {
            InputImageLocator dummy = new InputImageLocator(this, null);
            dummy.Identifier = identifier;
            int i = Inputs.BinarySearch(dummy, CompareById.Instance);
            if (i < 0)
                return null;

            return Inputs[i];
        }

        internal void SortInputById()
        {
            Inputs.Sort(CompareById.Instance);
        }

        /// <summary>
        /// Keeps the queue in most-recently-used order with no duplicates. The Remove before the
        /// Insert is what stops the same locator from appearing twice.
        /// </summary>
        internal void pushReader(InputImageLocator locator)
        {
            if (locator == null)
                return;

            //.. remove locator from queue
            m_readerQueue.Remove(locator);

            //.. push input on the front of the queue
            m_readerQueue.Insert(0, locator);

            // Readers still in use are not closed, yet they are removed from the queue anyway.
            // closeAllReader will therefore not reach them later.
            while (m_readerQueue.Count > m_readerLimit)
            {
                //.. release reader of last element
                m_readerQueue[m_readerQueue.Count - 1].CloseReader(false);

                //.. remove last element
                m_readerQueue.RemoveAt(m_readerQueue.Count - 1);
            }
        }

        internal void closeAllReader()
        {
            // Forced close: readers are closed whatever their reference count.
            foreach (var input in m_readerQueue)
            {
                input.CloseReader(true);
            }
            m_readerQueue.Clear();
        }


        private class CompareById : IComparer<InputImageLocator>
        {
            public static readonly CompareById Instance = new CompareById();

            public virtual int Compare(InputImageLocator x, InputImageLocator y)
            {
                // Ordinal comparison, so "B" sorts before "a".
                return string.CompareOrdinal(x.Identifier, y.Identifier);
            }
        }

        internal class CompareByPath : IComparer<InputImageLocator>
        {
            public static readonly CompareByPath Instance = new CompareByPath();

            public virtual int Compare(InputImageLocator x, InputImageLocator y)
            {
                return string.CompareOrdinal(x.ResourcePath, y.ResourcePath);
            }
        }
    }
}
