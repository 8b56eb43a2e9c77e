using TeltaTec.Scripting;

namespace calnera.browser.PythonColourManipulation
{
    /// <summary>
    /// The Python module of the colour types: gradients, the gradient registry, channel colour
    /// settings and histograms.
    /// </summary>
    [ScriptingModule("calnera_color")]
    [ScriptingDoc("This module provides access to color gradients, color settings and histograms of image sets.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    class PyModule_calnera_color
    {
    }
}
