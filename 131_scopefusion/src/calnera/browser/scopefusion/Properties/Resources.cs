namespace calnera.browser.scopefusion.Properties
{
    /// <summary>The volume fusion's images (calnera.browser.scopefusion.Properties.Resources); blank placeholders.</summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager s_resourceManager;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            s_resourceManager ??= new global::System.Resources.ResourceManager("calnera.browser.scopefusion.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Drawing.Bitmap paste_icon_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("paste_icon_16");

        internal static System.Drawing.Bitmap copy_icon_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("copy_icon_16");

        internal static System.Drawing.Bitmap fusion => (System.Drawing.Bitmap)ResourceManager.GetObject("fusion");
    }
}
