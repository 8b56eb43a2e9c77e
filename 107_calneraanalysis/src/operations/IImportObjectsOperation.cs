/*
 * Declares input and output tag arrays, and RemapTags, which takes a string tag mapping and
 * returns an InputId-to-InputId dictionary.
 */
using System.Collections.Generic;
using calnera.analysis.core;
using calnera.ImageAbstraction;

namespace calnera.analysis.operations
{
    public interface IImportObjectsOperation
    {
        string[] TagsForInput { get; set; }
        string[] TagsForOutput { get; set; }
        Dictionary<InputId, InputId> RemapTags(Dictionary<string, string> tagMapping);
    }
}
