using calnera.browser;

namespace calnera
{
    public static partial class Browser
    {
        private static readonly DocumentHandlerImpl s_documentHandler = new DocumentHandlerImpl();

        /// <summary>Opens, creates and closes the program's documents.</summary>
        public static DocumentHandlerImpl DocumentHandler => s_documentHandler;

        /// <summary>
        /// Reports the errors of document work to the user; null until the program sets one, and
        /// callers then use their own.
        /// </summary>
        public static calnera.ImageAbstraction.IErrorHandler ErrorHandler { get; set; }

        /// <summary>The native image core instance.</summary>
        public static DataCorePtr DataCore => imagecore.interop.ImageCore.DataCore;
    }
}
