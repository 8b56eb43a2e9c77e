namespace calnera.browser
{
    public abstract partial class ViewPanelDescriptor
    {
        /// <summary>The panel belongs to one viewer context: each viewer shows its own panel.</summary>
        public bool WithUniqueContext { get; set; }
    }
}
