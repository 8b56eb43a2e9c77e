/*
 * Exposes the application's gradient registry to scripts through static methods. All of them work
 * on one IGradientRegistry taken from BrowserUI when the type is initialized. Instances carry no
 * state and are created only by GetRegistry. Lookup by name searches every category and returns
 * the first match. add_gradient matches and creates entries only in the Scripting category: it
 * updates an existing descriptor in place or adds a new one with a fresh Guid.
 */
using calnera;
using calnera.browser.gradients;
using TeltaTec.Scripting;
using System;
using System.Linq;

namespace calnera.browser.PythonColourManipulation
{
    [ScriptingType("calnera_color.GradientRegistry")]
    [ScriptingDoc(@"The gradient registry provides access to all color gradients, predefined and user-created.")]
    class PyGradientRegistry
    {
        /// <summary>
        /// Static, so it is read once at type initialization and then shared by every method.
        /// </summary>
        private static IGradientRegistry registry = BrowserUI.GradientRegistry;
        private const string gradientCategory = "Scripting";

        [ScriptingIgnore]
        public static PyGradientRegistry GetRegistry()
        {
            return new PyGradientRegistry();
        }

        [ScriptingIgnore]
        private PyGradientRegistry() { }

        [ScriptingName("get_gradient_names")]
        [ScriptingDoc(@"Returns the names of all registered gradients.

:return: List of all available gradient names.")]
        public static string[] GetGradientNames() => registry.Gradients.Select(gradient => gradient.Name).ToArray();

        [ScriptingName("get_gradient_by_name")]
        [ScriptingDoc(@"Returns the gradient for the specified name.

:param gradient_name: The name of the gradient to retrieve.
:return: The gradient for that name, or None if no gradient was found under that name.")]
        public static PyColorGradient GetGradientByName(string gradient_name)
        {
            // Matches the exact, case-sensitive name in any category and takes the first match;
            // the wrapper shares the descriptor's ColorGradient.
            var gradient = registry.Gradients.Where(gradient => gradient.Name == gradient_name).FirstOrDefault();
            if (gradient != null)
            {
                return new PyColorGradient(gradient.Gradient);
            }
            return null;
        }

        [ScriptingName("add_gradient")]
        [ScriptingDoc(@"Adds a new gradient to the gradient registry. The gradient will be added to the 'Scripting' category. If a gradient with the same name already exists in the 'Scripting' category, it will be updated with the new data.

:param name: The name under which the new gradient should be registered (i.e. added or updated).
:param gradient: The new gradient data to be registered.")]
        public static void AddGradient(string name, PyColorGradient gradient)
        {
            // Only the Scripting category is searched, so a gradient of the same name in another
            // category is left alone and a second entry is added.
            var oldGradientDescriptor = registry.Gradients.Where(desc => desc.Category == gradientCategory && desc.Name == name).FirstOrDefault();
            if (oldGradientDescriptor != null)
            {
                // The descriptor now holds the script's ColorGradient instance itself, so later
                // set_control_points calls on that object change the stored gradient too.
                oldGradientDescriptor.Gradient = gradient.Gradient;
                registry.UpdateGradient(oldGradientDescriptor);
            }
            else
            {
                // New entries get a random Guid, are not marked as favourites, and are listed for
                // channel mapping only.
                GradientDescriptor newGradientDescriptor = new GradientDescriptor(Guid.NewGuid())
                {
                    Gradient = gradient.Gradient,
                    Name = name,
                    Category = gradientCategory,
                    IsFavorite = false,
                    UsageTypes = new[] { UsageType.ChannelMapping }
                };
                registry.Add(newGradientDescriptor);
            }
        }
    }
}
