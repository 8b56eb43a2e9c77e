using calnera.browser.runtime;
using calnera.ImageAbstraction;

namespace calnera
{
    public static partial class Browser
    {
        /// <summary>
        /// Reports errors and warnings of background work to the user; the host sets it at start.
        /// </summary>
        public static IErrorHandler ErrorHandler { get; set; } = new calnera.browser.runtime.LogErrorHandler();
    }
}
