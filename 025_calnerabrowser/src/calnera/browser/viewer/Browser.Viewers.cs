using calnera.browser;

namespace calnera
{
    public static partial class Browser
    {
        private static readonly DocumentCommandFactory s_commandFactory = new DocumentCommandFactory();

        /// <summary>Makes the commands that open, create and save documents.</summary>
        public static DocumentCommandFactory CommandFactory => s_commandFactory;
    }

    public static partial class BrowserUI
    {
        /// <summary>The open viewers and the active one.</summary>
        public static ViewerManager ViewerManager { get; } = new ViewerManager();

        /// <summary>Makes the commands that open, create and save documents.</summary>
        public static DocumentCommandFactory CommandFactory => Browser.CommandFactory;
    }
}
