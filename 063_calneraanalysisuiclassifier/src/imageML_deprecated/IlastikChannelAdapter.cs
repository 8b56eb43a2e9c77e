/*
 * Channel selection adapter that forces its control into single selection and carries a
 * CanAutoSelect flag that defaults to true.
 */
using calnera.analysis.ui.settings;

namespace calnera.analysis.ui.classifier.imageML_deprecated
{
    internal class IlastikChannelAdapter : InputPortChannelSelectionAdapter
    {
        internal bool CanAutoSelect { get; set; } = true;
        public IlastikChannelAdapter(ChannelSelectionControl control) : base(control)
        {
            control.AllowMultiSelection = false;
        }
    }
}
