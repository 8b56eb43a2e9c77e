/*
 * Output locator that owns the scope list of an output and creates a single SIS document writer
 * for it on first use. The first GetWriter call fixes the kind of writer. If the labeled-image
 * option key is present, it builds the object writer with the LabelImageImportSettings current at
 * that call; otherwise it builds the plain writer.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.MediaHandler;
using calnera.objectstore;

namespace calnera.browser.importexport
{
    public class OutputImageLocator : ImageLocator
    {
        public OutputImageLocator(ImportExportDefinition definition) :
            base(definition)
        {
            m_scopes = new List<IEDScope>();
            // New outputs overwrite by default.
            WriteMode = WriteModes.Overwrite;
        }

        internal importcore.intern.SisDocumentWriter GetWriter()
        {
            if (m_writer == null)
            {
                // Only the presence of the key is checked; its value is ignored.
                if (Definition.Options.ContainsKey(ImportExportDefinition.ImportLabeledImage))
                    m_writer = new importcore.intern.SisDocumentObjectWriter(LabelImageImportSettings);
                else
                    m_writer = new importcore.intern.SisDocumentWriter();
                m_writer.ImageLocator = this;
            }

            return m_writer;
        }

        public LabelImageImportSettings LabelImageImportSettings { get; set; }
        public WriteModes WriteMode { get; set; }
        public List<IEDScope> AllScopes { get { return m_scopes; } }

        public IEDScope GetScope(int index)
        {
            // Returns the first scope with this index, or null when none matches.
            return m_scopes.FirstOrDefault(x => x.IEDIndex == index);
        }

        public IEDScope GetScope(string identifier)
        {
            return m_scopes.FirstOrDefault(x => x.Identifier == identifier);
        }
        
        /// <summary>
        /// Returns false when closing the writer fails. The writer reference is kept
        /// after closing.
        /// </summary>
        internal bool CloseWriter(IProgressMonitor monitor)
        {
            if (m_writer == null)
                return true;

            try
            {
                // Any exception from Close is swallowed and reported only through the false
                // return.
                m_writer.Close(monitor);
            }
            catch { return false; }

            return true;
        }

        private List<IEDScope> m_scopes;
        private importcore.intern.SisDocumentWriter m_writer;
    }
}
