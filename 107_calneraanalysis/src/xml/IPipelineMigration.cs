using System;
using System.Xml;
using calnera.analysis.core;

namespace calnera.analysis.xml
{
    /// <summary>
    /// A single migration step; Matches selects it for a source version, and Run upgrades the XML
    /// in place.
    /// </summary>
    public interface IPipelineMigration
    {
        /// <summary>
        /// Required migration for the given version.
        /// </summary>
        bool Matches(Version version);

        /// <summary>
        /// Meant to take an old document of its matching version, and attempt
        /// to translate it into the format of the latest version of that document.
        /// </summary>
        /// <param name="document">Document to translate into NewVersion</param>
        /// <param name="serializationContext">The context used for serialization</param>
        /// <param name="newVersion">Version of the translated document. Undefined
        /// if the document could not have been migrated.</param>

        void Run(XmlDocument document, SerializationContext serializationContext, out Version newVersion);
    }
}
