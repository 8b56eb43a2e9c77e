namespace calnera.browser.commands
{
    public abstract partial class Command
    {
        /// <summary>
        /// What the command changes in its document: image data, objects, metadata; the analysis
        /// marks its history steps with it.
        /// </summary>
        public ChangeType ChangeType { get; set; }
    }
}
