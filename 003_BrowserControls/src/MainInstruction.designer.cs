using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System;

namespace BrowserControls
{
    public class MainInstruction : Label
    {
        public static readonly Font MainInstructionFont = GetMainInstructionFont();

        public static readonly Color MainInstructionColor = Color.FromArgb(unchecked((int)0xFF003399));

        private static Font GetMainInstructionFont()
        {
            if (Environment.OSVersion.Version.Major >= 6) {
                return new Font("Segoe UI", 12, GraphicsUnit.World);
            } else {
                // XP
                return new Font("MS Shell Dlg 2", 8, GraphicsUnit.World);
            }
        }

        /// <summary>
        /// Creates an instance of this control.
        /// </summary>
        public MainInstruction()
        {
            Font = MainInstructionFont;
            ForeColor = MainInstructionColor;
        }

        #region Properties
        /// <summary>
        /// Gets or sets the font used to display text in the control. Overridden to prevent usage.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Font Font
        {
            get {
                return base.Font;
            }

            set {
                base.Font = value;
            }
        }

        /// <summary>
        /// Gets or sets the foreground color of the control. Overridden to prevent usage.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color ForeColor
        {
            get {
                return base.ForeColor;
            }

            set {
                base.ForeColor = value;
            }
        }
        #endregion // Properties

    }
}
