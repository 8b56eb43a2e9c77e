/*
 * Extends the calnera.App scripting type with get_gradient_registry, which returns a new,
 * stateless PyGradientRegistry; every such instance works on one shared static registry.
 */
using calnera.browser.gradients;
using TeltaTec.Scripting;

namespace calnera.browser.PythonColourManipulation
{
    [ScriptingType("calnera.App")]
    class AppExtension
    {
        [ScriptingName("get_gradient_registry")]
        [ScriptingDoc(@"Provides access to the gradient registry.

:return: The gradient registry.")]
        public static PyGradientRegistry GetGradientRegistry()
        {
            return PyGradientRegistry.GetRegistry();
        }
    }
}
