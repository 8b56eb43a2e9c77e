using calnera.browser.gradients;

namespace calnera
{
    public static partial class Browser
    {
        private static readonly GradientRegistry s_gradientRegistry = new GradientRegistry();

        /// <summary>The colour gradients of the program.</summary>
        public static IGradientRegistry GradientRegistry => s_gradientRegistry;
    }

    public static partial class BrowserUI
    {
        /// <summary>The colour gradients of the program.</summary>
        public static IGradientRegistry GradientRegistry => Browser.GradientRegistry;
    }
}
