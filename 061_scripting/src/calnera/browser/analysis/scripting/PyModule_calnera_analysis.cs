using TeltaTec.Scripting;

namespace calnera.browser.analysis.scripting
{
    /// <summary>
    /// The Python module of the analysis: pipelines, operations, their descriptors and registry.
    /// </summary>
    [ScriptingModule("calnera_analysis")]
    [ScriptingDoc("This module gives access to the analysis pipelines of a document and to the operations they run.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    internal class PyModule_calnera_analysis
    {
    }
}
