using TeltaTec.Scripting;

namespace calnera.browser.Import.Scripting
{
    /// <summary>
    /// The Python module of the labeled image import and export types.
    /// </summary>
    [ScriptingModule("calnera_import")]
    [ScriptingDoc("This module provides the settings for importing objects from labeled images and exporting objects as labeled images.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    class PyModule_calnera_import
    {
    }
}
