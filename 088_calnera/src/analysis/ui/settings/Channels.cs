// using calnera.UI.Microscopy.Controls.Properties; (no such namespace; nothing of it is used here)
// using calnera.UI.Microscopy.Settings; (no such namespace; nothing of it is used here)
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Button = System.Windows.Controls.Button;
using Panel = System.Windows.Controls.Panel;
using UserControl = System.Windows.Controls.UserControl;

namespace calnera.analysis.ui.settings
{
    /// <summary>
    /// Menu pieces for choosing channels: a renderer with square edges, group entries that show a
    /// check image when their group item is selected, and channel entries whose Checked state is
    /// kept in step with their channel item through PropertyChanged.
    /// </summary>
    internal class ChannelSelectionToolStripRenderer : ToolStripProfessionalRenderer
    {
        public ChannelSelectionToolStripRenderer()
        {
            RoundedEdges = false;
        }
    }
    /// <summary>
    /// Selection flows one way here: the group item's IsSelected sets the image, and nothing in
    /// this class writes IsSelected back.
    /// </summary>
    internal class OperationMenuItem : ToolStripMenuItem
    {
        /// <summary>
        /// Static, so all group entries share one bitmap instance.
        /// </summary>
        public static Bitmap m_checked = calnera.analysisui.Properties.Resources.checked_16;
        public ChannelSelectionGroupItem m_groupItem;

        public OperationMenuItem(ChannelSelectionGroupItem groupItem)
        {
            this.Text = groupItem.Name;
            m_groupItem = groupItem;
            m_groupItem.PropertyChanged += OnGroupItem_PropertyChanged;
            this.Image = m_groupItem.IsSelected ? m_checked : null;
        }
        
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Detaches from the group item so the group item no longer holds a reference to this
            // disposed entry.
            m_groupItem.PropertyChanged -= OnGroupItem_PropertyChanged;
        }

        private void OnGroupItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(m_groupItem.IsSelected))
            {
                this.Image = m_groupItem.IsSelected ? m_checked : null;
            }
        }
    }
    /// <summary>
    /// Keeps Checked and the channel item's IsSelected in step in both directions.
    /// </summary>
    internal class ChannelMenuItem : ToolStripMenuItem
    {
        public ChannelMenuItem(ChannelItem item, bool useLongName = false)
        {
            ChannelSelectionItem = item;
            this.Text = useLongName ? item.LongName : item.ShortName;
            this.Checked = ChannelSelectionItem.IsSelected;
            ChannelSelectionItem.PropertyChanged += OnPropertyChanged;

            // The error icon is only set at construction; a later change to Invalid does not
            // update it.
            if (item.Invalid)
                this.Image = analysisui.Resources.OperationPartResources.error_16;
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            ChannelSelectionItem.PropertyChanged -= OnPropertyChanged;
        }

        public ChannelItem ChannelSelectionItem { get; }
        public bool IsHidden { get; set; }
        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            // Setting IsSelected can come back through OnPropertyChanged; the check there writes
            // Checked only when it differs, so the round trip ends.
            ChannelSelectionItem.IsSelected = Checked;
        }
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChannelSelectionItem.IsSelected))
            {
                if(Checked != ChannelSelectionItem.IsSelected)
                {
                    Checked = ChannelSelectionItem.IsSelected;
                }
                // if channel is set as hidden, the whole menu item will be hidden when unchecked
                if(IsHidden)
                {
                    // With IsHidden true, unchecking (IsSelected becomes false) hides the entry,
                    // and checking shows it again.
                    Visible = Checked;
                }

            }
        }
    }

}
