using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace BrowserControls
{
  /// <summary>
  /// A toolbar button that stands for one item of its own drop-down list at a time. A left click
  /// runs that item, and holding the left button or clicking the right button opens the list.
  /// </summary>
  [
  ToolboxBitmap(typeof(ToolStripButton)),
  Description("A ToolStripButton with multiple sub-items, which appear as a popup list.")
  ]
  public class ToolStripSubItemButton : ToolStripButton
  {
    private ToolStripDropDownMenu m_dropDown;
    private Timer m_timer;
    private ToolStripMenuItem m_defaultItem;
    public ToolStripSubItemButton()
      : base()
    {
      // Holding the left button for 500 ms opens the drop-down. The timer starts on mouse down and
      // stops on mouse up, so a quick click never shows the list.
      m_timer = new Timer();
      m_timer.Interval = 500;
      m_timer.Tick += new EventHandler(m_timer_OnTick);

      m_dropDown = new ToolStripDropDownMenu();
      m_dropDown.OwnerItem = this;
      m_dropDown.ItemClicked += new ToolStripItemClickedEventHandler(m_dropDown_ItemClicked);
      // These two handlers keep DefaultItem in step with the list: the first item added becomes
      // the default, and removing the default clears it.
      m_dropDown.ItemAdded += new ToolStripItemEventHandler(m_dropDown_ItemAdded);
      m_dropDown.ItemRemoved += new ToolStripItemEventHandler(m_dropDown_ItemRemoved);
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (m_timer != null)
          m_timer.Dispose();
        if (m_dropDown != null)
          m_dropDown.Dispose();
      }
      base.Dispose(disposing);
    }

    // Properties.
    [
    Category("DropDown"),
    Description("The sub item that is currently represented by this ToolStripButton")
    ]
    public ToolStripMenuItem DefaultItem
    {
      get
      {
        return m_defaultItem;
      }
      set
      {
        // If we're already displaying a menu item,
        // we're no longer interested in normal change events.
        if (m_defaultItem != null)
        {
          // Unhook from the previous item before replacing it, so that its later changes no longer
          // alter this button.
          m_defaultItem.EnabledChanged -= new EventHandler(m_defaultItem_EnabledChanged);
          m_defaultItem.CheckedChanged -= new EventHandler(m_defaultItem_CheckedChanged);
        }

        m_defaultItem = value;

        // If we're clearing the menu item, update accordingly.
        if (m_defaultItem == null)
        {
          // With no default item the button is blank and disabled, so a click has nothing to run.
          this.Text = "";
          this.Image = null;
          this.ToolTipText = "";
          this.Enabled = false;
          this.Checked = false;
        }
        else
        {
          // Install change handlers.
          m_defaultItem.EnabledChanged += new EventHandler(m_defaultItem_EnabledChanged);
          m_defaultItem.CheckedChanged += new EventHandler(m_defaultItem_CheckedChanged);

          // Reflect the same values as the menu item.
          this.Text = m_defaultItem.Text;
          this.Image = m_defaultItem.Image;
          this.ToolTipText = m_defaultItem.ToolTipText;
          this.Enabled = m_defaultItem.Enabled;
          this.Checked = m_defaultItem.Checked;
        }
      }
    }

    // Events.
    [
    Category("DropDown"),
    Description("Occurs when the ToolStripDropDown is clicked.")
    ]
    public event ToolStripItemClickedEventHandler DropDownItemClicked;

    public ToolStripMenuItem AddSubItem(string text, Image image)
    {
      ToolStripMenuItem menuItem = new ToolStripMenuItem(text, image);
      m_dropDown.Items.Add(menuItem);
      return menuItem;
    }
    protected override void OnPaint(PaintEventArgs e)
    {
      // First, fill the background.
      base.OnPaint(e);

      // Draw the indicator.
      if (this.m_dropDown.Items.Count > 0)
      {
        // The indicator is a right triangle with 6-pixel legs, its corner 2 pixels in from the
        // bottom-right. On a 24x22 button the points are (22,20), (16,20) and (22,14). The fourth
        // point repeats the first to close the outline.
        int side = 6;
        int offset = 2;

        Point[] points = new Point[4];
        points[0] = new Point(this.Width - offset, this.Height - offset);
        points[1] = new Point(points[0].X - side, points[0].Y);
        points[2] = new Point(points[0].X, points[0].Y - side);
        points[3] = points[0];

        if (this.Enabled == true)
        {
          e.Graphics.FillPolygon(Brushes.Black, points);
          e.Graphics.DrawPolygon(Pens.LightGray, points);
        }
        else
        {
          e.Graphics.FillPolygon(Brushes.DarkGray, points);
          e.Graphics.DrawPolygon(Pens.LightGray, points);
        }
      }
    }
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

      if (e.Button == MouseButtons.Left)
      {
        m_timer.Start();
      }

      // Handle the right button to show the drop-down list.
      if (e.Button == MouseButtons.Right)
      {
        ShowDropDown();
      }
    }
    /// <summary>
    /// base.OnClick is not called, so the button's own Click event is not raised; the click goes to
    /// the default item instead.
    /// </summary>
    protected override void OnClick(EventArgs e)
    {
      // Execute what we have in the drop down button.
      if (m_defaultItem != null)
        m_defaultItem.PerformClick();
    }
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      // Stop the timer - we'll either process the
      // left button release here (OnClick), or handle
      // the right button release in OnMouseDown.
      m_timer.Stop();
    }
    protected void ShowDropDown()
    {
      // The list opens just below the button, overlapping its bottom edge by one pixel, in the
      // parent's coordinates.
      m_dropDown.Show(this.Parent, Bounds.Left, Bounds.Bottom - 1);
    }

    // Event handlers.
    private void m_timer_OnTick(object sender, EventArgs eventArgs)
    {
      // Show the list and stop the timer (i.e, raise only once per mouse click).
      ShowDropDown();
      m_timer.Stop();
    }

    private void m_dropDown_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      // An item that isn't a ToolStripMenuItem yields null here, which blanks and disables the
      // button.
      DefaultItem = e.ClickedItem as ToolStripMenuItem;

      if (DropDownItemClicked != null)
        DropDownItemClicked(this, e);
    }
    private void m_defaultItem_EnabledChanged(object sender, EventArgs e)
    {
      // If we're on a secondary thread, we need to invoke the control.
      if (Owner != null && Owner.InvokeRequired)
      {
        // Re-run this handler on the owner's thread; Invoke blocks until it has run.
        Owner.Invoke(new EventHandler(m_defaultItem_EnabledChanged), sender, e);
      }
      else
      {
        Enabled = m_defaultItem.Enabled;
      }
    }

    private void m_defaultItem_CheckedChanged(object sender, EventArgs e)
    {
      // If we're on a secondary thread, we need to invoke the control.
      if (Owner != null && Owner.InvokeRequired)
      {
        Owner.Invoke(new EventHandler(m_defaultItem_CheckedChanged), sender, e);
      }
      else
      {
        Checked = m_defaultItem.Checked;
      }
    }

    private void m_dropDown_ItemAdded(object sender, ToolStripItemEventArgs e)
    {
      if (m_defaultItem == null)
      {
        // Only an item added while there is no default becomes the default; later additions leave
        // it alone.
        DefaultItem = e.Item as ToolStripMenuItem;
      }
    }
    private void m_dropDown_ItemRemoved(object sender, ToolStripItemEventArgs e)
    {
      // If this is the default item, we're done with it.
      if (m_defaultItem == e.Item)
        DefaultItem = null;
    }
  }
}
