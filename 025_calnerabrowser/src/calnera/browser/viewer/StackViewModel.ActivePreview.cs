namespace calnera.browser
{
    public partial class StackViewModel
    {
        /// <summary>The preview shown over the stack; None when no preview is shown.</summary>
        public ActivePreview ActivePreview { get; set; }
    }
}
