/*
 * Base for objects tied to an ImportExportDefinition. The constructor rejects null, so Definition
 * is never null and the owner cannot be changed afterwards.
 */
using System;

namespace calnera.browser.importexport
{
    public class DefinitionElement
    {
        private ImportExportDefinition m_definition;

        public DefinitionElement(ImportExportDefinition definition)
        {
            if (definition == null)
                throw new ArgumentNullException("definition");
            m_definition = definition;
        }

        public ImportExportDefinition Definition
        {
            get { return m_definition; }
        }
    }
}
