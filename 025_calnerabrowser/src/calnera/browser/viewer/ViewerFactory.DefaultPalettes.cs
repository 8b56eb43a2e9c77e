namespace calnera.browser
{
    public abstract partial class ViewerFactory
    {
        /// <summary>Ids of the palettes a viewer of this type shows by default; none unless the type names some.</summary>
        public virtual string[] getDefaultViewerPalettes()
        {
            return new string[0];
        }
    }
}
