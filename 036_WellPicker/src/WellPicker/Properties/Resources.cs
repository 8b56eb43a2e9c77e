namespace WellPicker.Properties
{
    /// <summary>The well picker's embedded images (WellPicker.Properties.Resources).</summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager s_resourceManager;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            s_resourceManager ??= new global::System.Resources.ResourceManager("WellPicker.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Drawing.Bitmap wellpicker_palette_icon => (System.Drawing.Bitmap)ResourceManager.GetObject("wellpicker_palette_icon");
    }
}
