/*
 * Provides a toolbar drop-down button that always shows a fixed resource image and no text. Each
 * constructor runs Initialize first, then wires an optional click handler or adds optional
 * drop-down items, skipping either when null. The Image override discards outside assignments, so
 * the resource image stays.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using BrowserControls.Properties;

namespace BrowserControls
{
    public class PaletteSettingsButton : ToolStripDropDownButton
    {
        public PaletteSettingsButton()
        {
            Initialize();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Image Image
        {
            get {
                return base.Image;
            }

            // Assignments are dropped on purpose, so Initialize must write base.Image directly.
            set {
                // Base method restores default
                // prevent this since we want to override the default.
            }
        }

        [DefaultValue(ToolStripItemDisplayStyle.Image)]
        public override ToolStripItemDisplayStyle DisplayStyle
        {
            get {
                return base.DisplayStyle;
            }

            set {
                base.DisplayStyle = value;
            }
        }

        public PaletteSettingsButton(EventHandler onClick)
        {
            Initialize();
            if (onClick != null) {
                Click += onClick;
            }
        }

        public PaletteSettingsButton(params ToolStripItem[] dropDownItems)
        {
            Initialize();
            if (dropDownItems != null) {
                DropDownItems.AddRange(dropDownItems);
            }
        }

        private void Initialize()
        {
            // NOTE: The image is *not* localized, thus we use a global resource handle
            base.Image = Resources.PaletteSettingsMenu;
            // Matches the DefaultValue on DisplayStyle, so the designer does not serialize it.
            DisplayStyle = ToolStripItemDisplayStyle.Image;
            Text = String.Empty;
        }
    }
}
