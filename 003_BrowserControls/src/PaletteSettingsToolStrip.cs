/*
 * Builds a plain-colored tool strip holding one settings button, created in the constructor and
 * exposed read-only through SettingsButton so callers can attach items or handlers.
 */
using System.ComponentModel;

namespace BrowserControls
{
    public class PaletteSettingsToolStrip : PlainColorToolStrip
    {
        private PaletteSettingsButton m_settingsButton;

        public PaletteSettingsToolStrip()
        {
            Items.Add(m_settingsButton = new PaletteSettingsButton());
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PaletteSettingsButton SettingsButton
        {
            get {
                return m_settingsButton;
            }
        }
    }
}
