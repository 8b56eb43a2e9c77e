using System;
using System.Windows.Forms;
using System.Drawing;

namespace BrowserControls
{
  /// <summary>
  /// Defines a control that provides a simple UI for zooming in and out of something.
  /// </summary>
  public class ZoomControl : Control
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public ZoomControl()
    {
      // Construct the minus button.
      m_minusButton = new SmallButton();
      // MiusImage and PlusImage are shared images on SmallButton.
      m_minusButton.Image = SmallButton.MiusImage;
      m_minusButton.Click += onZoomOut;

      // Construct the plus button.
      m_plusButton = new SmallButton();
      m_plusButton.Image = SmallButton.PlusImage;
      m_plusButton.Click += onZoomIn;

      // Construct the middle.
      m_label = new Label();
      m_label.TextAlign = ContentAlignment.MiddleCenter;
      m_label.Text = "";

      // Now, assemble all the pieces.
      SuspendLayout();
      Controls.Add(m_plusButton);
      Controls.Add(m_minusButton);
      Controls.Add(m_label);
      // Setting Size runs OnSizeChanged, which positions the three children.
      Size = new Size(34, 17);
      ResumeLayout(false);
    }

    /// <summary>
    /// Gets the preferred size.
    /// </summary>
    /// <param name="proposedSize">The proposed size.</param>
    /// <returns>The preferred size.</returns>
    public override Size GetPreferredSize(Size proposedSize)
    {
      // The preferred height, if the proposed height is nothing, is 17.  Otherwise,
      // assume it's what the caller wants.
      // The preferred width, if the proposed height is nothing, is 34.  Otherwise,
      // assume it's what the caller wants.
      return new Size()
      {
        Height = proposedSize.Height == 0 ? 17 : proposedSize.Height,
        Width = proposedSize.Height == 0 ? 34 : proposedSize.Width,
      };
    }

    /// <summary>
    /// Gets the zoom in enabled.
    /// </summary>
    public bool ZoomInEnabled
    {
      get { return m_plusButton.Enabled; }
      set { m_plusButton.Enabled = value; }
    }

    /// <summary>
    /// Gets the zoom out enabled.
    /// </summary>
    public bool ZoomOutEnabled
    {
      get { return m_minusButton.Enabled; }
      set { m_minusButton.Enabled = value; }
    }

    /// <summary>
    /// Gets the zoom text.
    /// </summary>
    public string ZoomText
    {
      get { return m_label.Text; }
      set { m_label.Text = value; }
    }

    /// <summary>
    /// Raises the <see cref="E:System.Windows.Forms.Control.SizeChanged"/> event.
    /// </summary>
    /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
    protected override void OnSizeChanged(EventArgs e)
    {
      // Children are repositioned on every size change; there is no OnLayout override.
      layout();
      base.OnSizeChanged(e);
    }

    private void layout()
    {
      // Working out a layout manually is dumb.
      int edge = Math.Min(Height, Width / 2);
      int y = (Height - edge) / 2;
      m_minusButton.Location = new Point(0, y);
      m_minusButton.Size = new Size(edge, edge);
      m_plusButton.Location = new Point(Width - edge, y);
      m_plusButton.Size = new Size(edge, edge);
      m_label.Location = new Point(edge + 1, y);
      m_label.Size = new Size(Width - 2 * edge, edge);
    }

    private void onZoomIn(object srouce, EventArgs args)
    {
      if (ZoomIn != null)
      {
        // Handlers receive null event args, so they must not read from them.
        ZoomIn(this, null);
      }
    }

    private void onZoomOut(object srouce, EventArgs args)
    {
      if (ZoomOut != null)
      {
        ZoomOut(this, null);
      }
    }

    /// <summary>
    /// Occurs when zoom in is pressed.
    /// </summary>
    public event EventHandler ZoomIn;
    /// <summary>
    /// Occurs when zoom out is pressed.
    /// </summary>
    public event EventHandler ZoomOut;

    private SmallButton m_minusButton;
    private SmallButton m_plusButton;
    private Label m_label;
  }
}
