/*
 * Wraps a preset for a WinForms list box, which displays and sorts by ToString, so the preset's
 * Name is the visible text.
 */
using System.Windows.Controls;

namespace calnera.browser.opacity
{
    internal class ListBoxPresetItem
    {
        private AtfPreset m_preset;

        public AtfPreset Preset
        {
            get { return m_preset; }
        }

        public override string ToString()
        {
            return m_preset.Name;
        }

        public ListBoxPresetItem(AtfPreset preset)
        {
            m_preset = preset;
        }
    }
}
