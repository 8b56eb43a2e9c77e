/*
 * A segmented control used as a single on/off toggle. A mouse-up on an enabled segment clears the
 * selection when that segment is selected and otherwise selects segment 0. UpdateCheckedImages
 * draws each segment's state as a checkbox image.
 */
using calnera.objectstoreui;
using System.Drawing;
using System.Windows.Forms;

using BrowserControls.SegmentedControl;

namespace calnera.objectstoreui.dialog
{
  public class ToggleSegmentedControl : SegmentedControl
  {
    static Image Image_Unchecked = Resources.CheckboxUncheck_16x;
    static Image Image_Checked = Resources.CheckBox_16x;

    public void UpdateCheckedImages()
    {
      foreach (Segment s in Segments)
      {
        s.Image = (s.Selected ? Image_Checked : Image_Unchecked);
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      Segment ht = FindSegmentAt(e.Location);
      if (ht != null && ht.Enabled)
      {
        // Clicking any unselected segment selects index 0, not the segment that was clicked.
        if(ht.Selected)
          SelectedIndex = -1;
        else
          SelectedIndex = 0;
      }
      // Repaints after every mouse-up, even one outside any segment.
      this.Refresh();
    }

  }
}
