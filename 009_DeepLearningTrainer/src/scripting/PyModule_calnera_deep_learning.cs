namespace DeepLearningTrainer.scripting
{
    using TeltaTec.Scripting;

    /// <summary>
    /// Registers the Python module that the script-facing types below are exposed in.
    /// </summary>
    [ScriptingModule("calnera_deep_learning")]
    [ScriptingDoc("This module provides access to DL training setups created by the DL Training tool in calnera Pro.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    internal class PyModule_calnera_deep_learning
    {
    }
}
