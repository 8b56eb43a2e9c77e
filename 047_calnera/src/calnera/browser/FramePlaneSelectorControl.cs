/*
 * A WinForms user control for choosing a time point (frame) and either one plane or a start/end
 * plane range for a projection. Each value sits in a field behind a property whose setter clamps
 * it to 1..maximum, writes it into the matching NumericUpDown only when they differ, and raises a
 * change event only when the stored value actually changed. The up-down and segment handlers send
 * user input back through those same setters, so typed and programmatic changes take one path.
 * MaxPlanes and MaxFrames supply the upper bounds; while a bound is still zero, its setters clamp
 * every value to 0.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrowserControls.SegmentedControl;

namespace calnera.browser
{
  public class FramePlaneSelectorControl : UserControl
  {
    private Container components;
    private NumericUpDown m_planeUpDown;
    private NumericUpDown m_frameUpDown;
    private Label m_planeLabel;
    private SegmentedControl m_projectionSwitch;
    private NumericUpDown m_startPlaneUpDown;
    private NumericUpDown m_endPlaneUpDown;
    private FlowLayoutPanel flowLayoutPanel1;
    private Panel m_showFramePanel;
    private Panel m_showPlanePanel;
    private Panel m_projectionStartPlanePanel;
    private Panel m_projectionEndPlanePanel;

    public FramePlaneSelectorControl()
    {
      InitializeComponent();

      Segment s1 = new Segment();  // single plane
      Segment s2 = new Segment();  // projection

      // prepare segmented controls
      float dx = this.AutoScaleDimensions.Width / 6.0f;
      s1.Selected = true;
      s1.Label = "Single Plane";
      s1.Width = (int)(dx * 80);
      s2.Label = "Projection";
      s2.Width = (int)(dx * 70);
      
      // The designer already added two unlabelled segments, so these are cleared to leave only the
      // labelled pair.
      m_projectionSwitch.Segments.Clear();
      m_projectionSwitch.Segments.Add(s1);
      m_projectionSwitch.Segments.Add(s2);

      m_projectionSwitch.SelectionChanged += new BrowserControls.SegmentedControl.SelectionChangedEventHandler(m_projectionSwitch_SelectionChanged);

      // Setting UseProjection here applies the initial panel visibility; the projection bounds
      // clamp against MaxPlanes, which is still zero at this point.
      UseProjection = false;
      ProjectionStart = 1;
      ProjectionEnd = 1;
    }

    public event EventHandler FrameValueChanged;
    public event EventHandler PlaneValueChanged;
    public event EventHandler ProjectionParameterChanged;

    /// <summary>
    /// The delegate is copied to a local first, so a handler removed between the null check and the
    /// call cannot cause a null invocation.
    /// </summary>
    protected void raise_FrameValueChanged(object sender, EventArgs e)
    {
      EventHandler handler = FrameValueChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    protected void raise_PlaneValueChanged(object sender, EventArgs e)
    {
      EventHandler handler = PlaneValueChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    protected void raise_ProjectionParameterChanged(object sender, EventArgs e)
    {
      EventHandler handler = ProjectionParameterChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    private bool m_useProjection;
    /// <summary>
    /// Shows either the single-plane panel or the start/end panels. SelectedIndex is set only when
    /// it disagrees, because changing it fires SelectionChanged, which re-enters this setter.
    /// </summary>
    public bool UseProjection
    {
      get { return m_useProjection; }
      set
      {
        bool oldValue = m_useProjection;
        m_useProjection = value;

        m_showPlanePanel.Visible = !value;
        m_projectionStartPlanePanel.Visible = m_useProjection;
        m_projectionEndPlanePanel.Visible = m_useProjection;

        int curr_idx = (m_projectionSwitch.SelectedIndex == 1 ? 1 : 0);
        if ((m_useProjection ? 1 : 0) != curr_idx)
        {
          m_projectionSwitch.SelectedIndex = m_useProjection ? 1 : 0;
        }

        if (oldValue != m_useProjection)
        {
          raise_ProjectionParameterChanged(this, new EventArgs());
        }
      }
    }

    private uint m_plane;
    public uint Plane
    {
      get
      {
        return m_plane;
      }
      set
      {
        uint oldValue = m_plane;

        // Example: with MaxPlanes 5, a value of 9 becomes 5 and a value of 0 becomes 1.
        value = Math.Max(1, value);
        value = Math.Min(m_maxPlanes, value);
        m_plane = value;

        // Guarded so that the up-down's ValueChanged handler, which calls back here, finds the
        // values equal and stops.
        if (m_planeUpDown.Value != m_plane)
        {
          m_planeUpDown.Value = (int)m_plane;
        }

        if (m_plane != oldValue)
        {
          raise_PlaneValueChanged(this, new EventArgs());
        }
      }
    }

    private uint m_frame;
    public uint Frame
    {
      get
      {
        return m_frame;
      }
      set
      {
        uint oldValue = m_frame;

        value = Math.Max(1, value);
        value = Math.Min(m_maxFrames, value);
        m_frame = value;

        if (m_frameUpDown.Value != m_frame)
        {
          m_frameUpDown.Value = (int)m_frame;
        }

        if (m_frame != oldValue)
        {
          raise_FrameValueChanged(this, new EventArgs());
        }
      }
    }

    /// <summary>
    /// Sets the range of all three plane up-downs and disables them, together with the projection
    /// switch, when there is only one plane. Writing m_planeUpDown.Value goes through its handler
    /// into Plane; for example, with m_plane at 0 and MaxPlanes set to 10, the value becomes max(1,
    /// min(0, 10)) = 1, so Plane becomes 1 and PlaneValueChanged is raised.
    /// </summary>
    private uint m_maxPlanes;
    public uint MaxPlanes
    {
      get
      {
        return m_maxPlanes;
      }
      set
      {
        m_maxPlanes = value;
        m_planeUpDown.Minimum = 1;
        m_planeUpDown.Maximum = (decimal)m_maxPlanes;
        m_planeUpDown.Value = (decimal)Math.Max(1, Math.Min(m_plane, m_maxPlanes));
        m_planeUpDown.Enabled = (m_maxPlanes > 1);

        m_startPlaneUpDown.Minimum = 1;
        m_startPlaneUpDown.Maximum = m_planeUpDown.Maximum;
        // A zero reading is replaced by 1 here and by the maximum for the end up-down, which gives
        // a full range.
        if (decimal.ToInt32(m_startPlaneUpDown.Value) == 0)
        {
          m_startPlaneUpDown.Value = 1;
        }
        m_startPlaneUpDown.Enabled = (m_maxPlanes > 1);

        m_endPlaneUpDown.Minimum = 1;
        m_endPlaneUpDown.Maximum = m_planeUpDown.Maximum;
        if (decimal.ToInt32(m_endPlaneUpDown.Value) == 0)
        {
          m_endPlaneUpDown.Value = m_endPlaneUpDown.Maximum;
        }
        m_endPlaneUpDown.Enabled = (m_maxPlanes > 1);

        // Turns projection mode off when there are not at least two planes.
        UseProjection = UseProjection && m_maxPlanes > 1;
        m_projectionSwitch.Enabled = (m_maxPlanes > 1);
      }
    }

    private uint m_maxFrames;
    /// <summary>
    /// Only changes the up-down bounds; the stored Frame is not re-clamped here.
    /// </summary>
    public uint MaxFrames
    {
      get
      {
        return m_maxFrames;
      }
      set
      {
        m_maxFrames = value;
        m_frameUpDown.Minimum = 1;
        m_frameUpDown.Maximum = (int)m_maxFrames;
        m_frameUpDown.Enabled = (m_maxFrames > 1);
      }
    }

    private uint m_projectionStart;
    public uint ProjectionStart
    {
      get
      {
        return m_projectionStart;
      }
      set
      {
        uint oldValue = m_projectionStart;

        value = Math.Max(1, value);
        value = Math.Min(m_maxPlanes, value);
        m_projectionStart = value;

        if (m_startPlaneUpDown.Value != m_projectionStart)
        {
          m_startPlaneUpDown.Value = (int)m_projectionStart;
        }

        // Keeps start ≤ end by pulling the end up, and the event is then raised by the
        // ProjectionEnd setter. Example: with a range of 3..5, setting the start to 7 makes the
        // end 7, and that setter raises one ProjectionParameterChanged.
        if (m_projectionStart > m_projectionEnd)
        {
          ProjectionEnd = m_projectionStart;
        }
        else
        {
          if (oldValue != m_projectionStart)
          {
            raise_ProjectionParameterChanged(this, new EventArgs());
          }
        }
      }
    }

    private uint m_projectionEnd;
    public uint ProjectionEnd
    {
      get
      {
        return m_projectionEnd;
      }
      set
      {
        uint oldValue = m_projectionEnd;

        value = Math.Max(1, value);
        value = Math.Min(m_maxPlanes, value);
        m_projectionEnd = value;

        if (m_endPlaneUpDown.Value != m_projectionEnd)
        {
          m_endPlaneUpDown.Value = (int)m_projectionEnd;
        }

        // This mirrors ProjectionStart. Example: with a range of 4..6, setting the end to 2 makes
        // the start 2, and the start setter raises the event.
        if (m_projectionStart > m_projectionEnd)
        {
          ProjectionStart = m_projectionEnd;
        }
        else
        {
          if (oldValue != m_projectionEnd)
          {
            raise_ProjectionParameterChanged(this, new EventArgs());
          }
        }
      }
    }

    /// <summary>
    /// A reading of 0 from the up-down is lifted to 1 by the Frame setter's clamp.
    /// </summary>
    private void m_frameUpDown_ValueChanged(object sender, EventArgs e)
    {
      int new_value = decimal.ToInt32(m_frameUpDown.Value);
      if (new_value != Frame)
      {
        Frame = (uint)new_value;
      }
    }

    private void m_planeUpDown_ValueChanged(object sender, EventArgs e)
    {
      int new_value = decimal.ToInt32(m_planeUpDown.Value);
      if (new_value != Plane)
      {
        Plane = (uint)new_value;
      }
    }

    private void m_startPlaneUpDown_ValueChanged(object sender, EventArgs e)
    {
      int new_value = decimal.ToInt32(m_startPlaneUpDown.Value);
      if (new_value != ProjectionStart)
      {
        ProjectionStart = (uint)new_value;
      }
    }

    private void m_endPlaneUpDown_ValueChanged(object sender, EventArgs e)
    {
      int new_value = decimal.ToInt32(m_endPlaneUpDown.Value);
      if (new_value != ProjectionEnd)
      {
        ProjectionEnd = (uint)new_value;
      }
    }

    /// <summary>
    /// Segment 1 means projection mode and any other index means single plane.
    /// </summary>
    private void m_projectionSwitch_SelectionChanged(SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args)
    {
      UseProjection = (m_projectionSwitch.SelectedIndex == 1);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The four panels stack top-down in a FlowLayoutPanel, so hiding one closes its gap. The
    /// up-downs start with a range of 0..10000 and a value of 1 until MaxPlanes or MaxFrames
    /// narrows them.
    /// </summary>
    private void InitializeComponent()
    {
      Segment segment1 = new Segment();
      Segment segment2 = new Segment();
      Label frameLabel;
      Label startPlaneLabel;
      Label endPlaneLabel;
      m_planeLabel = new Label();
      m_planeUpDown = new NumericUpDown();
      m_frameUpDown = new NumericUpDown();
      m_projectionSwitch = new SegmentedControl();
      m_startPlaneUpDown = new NumericUpDown();
      m_endPlaneUpDown = new NumericUpDown();
      flowLayoutPanel1 = new FlowLayoutPanel();
      m_showFramePanel = new Panel();
      m_showPlanePanel = new Panel();
      m_projectionStartPlanePanel = new Panel();
      m_projectionEndPlanePanel = new Panel();
      frameLabel = new Label();
      startPlaneLabel = new Label();
      endPlaneLabel = new Label();
      ((ISupportInitialize)m_planeUpDown).BeginInit();
      ((ISupportInitialize)m_frameUpDown).BeginInit();
      ((ISupportInitialize)m_startPlaneUpDown).BeginInit();
      ((ISupportInitialize)m_endPlaneUpDown).BeginInit();
      flowLayoutPanel1.SuspendLayout();
      m_showFramePanel.SuspendLayout();
      m_showPlanePanel.SuspendLayout();
      m_projectionStartPlanePanel.SuspendLayout();
      m_projectionEndPlanePanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // frameLabel
      // 
      frameLabel.AutoSize = true;
      frameLabel.Location = new Point(3, 2);
      frameLabel.Name = "frameLabel";
      frameLabel.Size = new Size(36, 13);
      frameLabel.TabIndex = 15;
      frameLabel.Text = "Time Point";
      // 
      // startPlaneLabel
      // 
      startPlaneLabel.AutoSize = true;
      startPlaneLabel.Location = new Point(3, 2);
      startPlaneLabel.Name = "startPlaneLabel";
      startPlaneLabel.Size = new Size(59, 13);
      startPlaneLabel.TabIndex = 23;
      startPlaneLabel.Text = "Start Plane";
      // 
      // endPlaneLabel
      // 
      endPlaneLabel.AutoSize = true;
      endPlaneLabel.Location = new Point(0, 2);
      endPlaneLabel.Name = "endPlaneLabel";
      endPlaneLabel.Size = new Size(56, 13);
      endPlaneLabel.TabIndex = 25;
      endPlaneLabel.Text = "End Plane";
      // 
      // m_planeLabel
      // 
      m_planeLabel.AutoSize = true;
      m_planeLabel.Location = new Point(3, 2);
      m_planeLabel.Name = "m_planeLabel";
      m_planeLabel.Size = new Size(34, 13);
      m_planeLabel.TabIndex = 16;
      m_planeLabel.Text = "Plane";
      // 
      // m_planeUpDown
      // 
      m_planeUpDown.Location = new Point(65, 0);
      m_planeUpDown.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
      m_planeUpDown.Name = "m_planeUpDown";
      m_planeUpDown.Size = new Size(69, 20);
      m_planeUpDown.TabIndex = 20;
      m_planeUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
      m_planeUpDown.ValueChanged += new EventHandler(m_planeUpDown_ValueChanged);
      // 
      // m_frameUpDown
      // 
      m_frameUpDown.Location = new Point(65, 0);
      m_frameUpDown.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
      m_frameUpDown.Name = "m_frameUpDown";
      m_frameUpDown.Size = new Size(69, 20);
      m_frameUpDown.TabIndex = 18;
      m_frameUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
      m_frameUpDown.ValueChanged += new EventHandler(m_frameUpDown_ValueChanged);
      // 
      // m_projectionSwitch
      // 
      m_projectionSwitch.Location = new Point(3, 3);
      m_projectionSwitch.Name = "m_projectionSwitch";
      m_projectionSwitch.Segments.Add(segment1);
      m_projectionSwitch.Segments.Add(segment2);
      m_projectionSwitch.SelectedIndex = 0;
      m_projectionSwitch.Size = new Size(157, 29);
      m_projectionSwitch.BorderStyle = SegmentBorderStyle.FixedSingle;
      m_projectionSwitch.TabIndex = 21;
      // 
      // m_startPlaneUpDown
      // 
      m_startPlaneUpDown.Location = new Point(62, 0);
      m_startPlaneUpDown.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
      m_startPlaneUpDown.Name = "m_startPlaneUpDown";
      m_startPlaneUpDown.Size = new Size(69, 20);
      m_startPlaneUpDown.TabIndex = 24;
      m_startPlaneUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
      m_startPlaneUpDown.ValueChanged += new EventHandler(m_startPlaneUpDown_ValueChanged);
      // 
      // m_endPlaneUpDown
      // 
      m_endPlaneUpDown.Location = new Point(56, 0);
      m_endPlaneUpDown.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
      m_endPlaneUpDown.Name = "m_endPlaneUpDown";
      m_endPlaneUpDown.Size = new Size(69, 20);
      m_endPlaneUpDown.TabIndex = 26;
      m_endPlaneUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
      m_endPlaneUpDown.ValueChanged += new EventHandler(m_endPlaneUpDown_ValueChanged);
      // 
      // flowLayoutPanel1
      // 
      flowLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      flowLayoutPanel1.AutoSize = true;
      flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      flowLayoutPanel1.Controls.Add(m_showFramePanel);
      flowLayoutPanel1.Controls.Add(m_showPlanePanel);
      flowLayoutPanel1.Controls.Add(m_projectionStartPlanePanel);
      flowLayoutPanel1.Controls.Add(m_projectionEndPlanePanel);
      flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
      flowLayoutPanel1.Location = new Point(3, 38);
      flowLayoutPanel1.Name = "flowLayoutPanel1";
      flowLayoutPanel1.Size = new Size(140, 116);
      flowLayoutPanel1.TabIndex = 27;
      // 
      // m_showFramePanel
      // 
      m_showFramePanel.Anchor = AnchorStyles.Right;
      m_showFramePanel.AutoSize = true;
      m_showFramePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_showFramePanel.Controls.Add(frameLabel);
      m_showFramePanel.Controls.Add(m_frameUpDown);
      m_showFramePanel.Location = new Point(26, 3);
      m_showFramePanel.Name = "m_showFramePanel";
      m_showFramePanel.Size = new Size(111, 23);
      m_showFramePanel.TabIndex = 28;
      // 
      // m_showPlanePanel
      // 
      m_showPlanePanel.Anchor = AnchorStyles.Right;
      m_showPlanePanel.AutoSize = true;
      m_showPlanePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_showPlanePanel.Controls.Add(m_planeUpDown);
      m_showPlanePanel.Controls.Add(m_planeLabel);
      m_showPlanePanel.Location = new Point(28, 32);
      m_showPlanePanel.Name = "m_showPlanePanel";
      m_showPlanePanel.Size = new Size(109, 23);
      m_showPlanePanel.TabIndex = 28;
      // 
      // m_projectionStartPlanePanel
      // 
      m_projectionStartPlanePanel.Anchor = AnchorStyles.Right;
      m_projectionStartPlanePanel.AutoSize = true;
      m_projectionStartPlanePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_projectionStartPlanePanel.Controls.Add(m_startPlaneUpDown);
      m_projectionStartPlanePanel.Controls.Add(startPlaneLabel);
      m_projectionStartPlanePanel.Location = new Point(3, 61);
      m_projectionStartPlanePanel.Name = "m_projectionStartPlanePanel";
      m_projectionStartPlanePanel.Size = new Size(134, 23);
      m_projectionStartPlanePanel.TabIndex = 28;
      // 
      // m_projectionEndPlanePanel
      // 
      m_projectionEndPlanePanel.Anchor = AnchorStyles.Right;
      m_projectionEndPlanePanel.AutoSize = true;
      m_projectionEndPlanePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_projectionEndPlanePanel.Controls.Add(endPlaneLabel);
      m_projectionEndPlanePanel.Controls.Add(m_endPlaneUpDown);
      m_projectionEndPlanePanel.Location = new Point(9, 90);
      m_projectionEndPlanePanel.Name = "m_projectionEndPlanePanel";
      m_projectionEndPlanePanel.Size = new Size(128, 23);
      m_projectionEndPlanePanel.TabIndex = 28;
      // 
      // FramePlaneSelectorControl
      // 
      this.AutoScaleDimensions = new SizeF(6f, 13f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.Controls.Add(flowLayoutPanel1);
      this.Controls.Add(m_projectionSwitch);
      this.Name = "FramePlaneSelectorControl";
      this.Size = new Size(165, 157);
      ((ISupportInitialize)m_planeUpDown).EndInit();
      ((ISupportInitialize)m_frameUpDown).EndInit();
      ((ISupportInitialize)m_startPlaneUpDown).EndInit();
      ((ISupportInitialize)m_endPlaneUpDown).EndInit();
      flowLayoutPanel1.ResumeLayout(false);
      flowLayoutPanel1.PerformLayout();
      m_showFramePanel.ResumeLayout(false);
      m_showFramePanel.PerformLayout();
      m_showPlanePanel.ResumeLayout(false);
      m_showPlanePanel.PerformLayout();
      m_projectionStartPlanePanel.ResumeLayout(false);
      m_projectionStartPlanePanel.PerformLayout();
      m_projectionEndPlanePanel.ResumeLayout(false);
      m_projectionEndPlanePanel.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

  }
}
