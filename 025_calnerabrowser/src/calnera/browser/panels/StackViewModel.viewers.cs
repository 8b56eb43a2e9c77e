using calnera.visionui;

namespace calnera.browser
{
    public partial class StackViewModel
    {
        /// <summary>
        /// Which objects the view shows (store or analysis data, filters, visibility); a value:
        /// a changed copy is set back.
        /// </summary>
        public ObjectViewSettings ObjectSettings { get; set; }
    }
}
