using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using BrowserControls.Properties;

namespace BrowserControls
{
    /// <summary>
    /// Toggle button used to pin toolbars into place.
    /// </summary>
    public class ToolStripPinButton : ToolStripButton
    {
        //---------- PRIVATE ----------

        private static Image ActiveImage = Resources.pinActive;
        /// <summary>
        /// Static images are shared by every pin button.
        /// </summary>
        private static Image InactiveImage = Resources.pinInactive;
        /// <summary>
        /// Starts pinned, matching the active image set in the constructor.
        /// </summary>
        private bool m_isPinned = true;

        //---------- PUBLIC METHODS ----------

        #region Public

        public ToolStripPinButton()
        {
            Image = ActiveImage;
            DisplayStyle = ToolStripItemDisplayStyle.Image;
        }

        #endregion // Public

        //---------- PUBLIC PROPERTIES ----------

        #region Public Properties
        /// <summary>
        /// Prevent Designer from persisting any user-set images.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Image Image
        {
            get {
                return base.Image;
            }

            set {
                base.Image = value;
            }
        }

        /// <summary>
        /// Indicates whether the toolbar is currently pinned or not.
        /// </summary>
        [DefaultValue(true)]
        public bool IsPinned
        {
            get {
                return m_isPinned;
            }

            set {
                if (m_isPinned != value) {
                    m_isPinned = value;
                    // The image changes only on a real state change.
                    Image = m_isPinned ? ActiveImage : InactiveImage;
                }
            }
        }
        #endregion // Public Properties
    }
}
