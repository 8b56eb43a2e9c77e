/*
 * Channel selection adapter for classifier input ports that forces single-channel selection and
 * adds an auto-select flag that defaults to true.
 */
using calnera.analysis.ui.settings;

namespace calnera.analysis.ui.classifier.imageML
{
    internal class ClassifierChannelAdapter : InputPortChannelSelectionAdapter
    {
        internal bool CanAutoSelect { get; set; } = true;

        public ClassifierChannelAdapter(ChannelSelectionControl control) : base(control)
        {
            control.AllowMultiSelection = false;
        }

    }
}
