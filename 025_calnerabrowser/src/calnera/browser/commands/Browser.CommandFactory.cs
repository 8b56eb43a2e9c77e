using calnera.browser.commands;

namespace calnera
{
    public static partial class Browser
    {
        /// <summary>Makes the commands of the program's own file and image set handling.</summary>
        public static BrowserCommandFactory CommandFactory { get; } = new BrowserCommandFactory();
    }

    public static partial class BrowserUI
    {
        /// <summary>The same factory as <see cref="Browser.CommandFactory"/>.</summary>
        public static BrowserCommandFactory CommandFactory => Browser.CommandFactory;
    }
}
