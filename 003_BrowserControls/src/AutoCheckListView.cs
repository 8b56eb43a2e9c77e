using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// List view of check boxes where a click anywhere on an item toggles its check, not only a
    /// click on the box itself.
    /// </summary>
    public class AutoCheckListView : ListView
    {
        public AutoCheckListView()
        {
            CheckBoxes = true;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left)
                return;

            // A click on the box is toggled by the list view itself.
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (hit.Item != null && hit.Location != ListViewHitTestLocations.StateImage)
                hit.Item.Checked = !hit.Item.Checked;
        }
    }
}
