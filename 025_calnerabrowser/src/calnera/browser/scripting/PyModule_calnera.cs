using TeltaTec.Scripting;

namespace calnera.browser.scripting
{
    /// <summary>
    /// The Python module of the application and its viewers.
    /// </summary>
    [ScriptingModule("calnera")]
    [ScriptingDoc("This module provides access to the calnera Pro application and its viewers.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    public class PyModule_calnera
    {
    }
}
