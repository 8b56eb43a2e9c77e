/*
 * Lets the user pick a window of at most eight channels out of a larger available range. Setting
 * AvailableRange hides the control and selects everything when there are eight channels or fewer.
 * Otherwise it fills the combo box with consecutive blocks of eight and selects the first block.
 * Typing a range, choosing an item or pressing a shift button replaces SubRange and raises
 * ChannelRangeChanged. The m_isUpdating flag stops the handlers from reacting to the control's own
 * changes to the combo box text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.browser.filter;
using Range = calnera.browser.filter.Range;

namespace calnera.data.transformation.control.interaction
{
  public class ChannelSubRangeSelectionControl : UserControl
  {
    public ChannelSubRangeSelectionControl()
    {
      InitializeComponent();
    }

    //
    // Fields
    //
    private Range m_availableRange;
    /// <summary>
    /// The channels currently selected; null when AvailableRange is null.
    /// </summary>
    private int[] m_subRange;
    private bool m_isUpdating;

    int maxNumberOfChannels = 8;

    private IContainer components;
    private Button m_plus8Button;
    private Button m_plus4Button;
    private Button m_minus4Button;
    private Button m_minus8Button;
    private Label m_label;
    private ComboBox m_channelRangeComboBox;
    private Panel panel1;

    //
    // Properties
    //

    public Range AvailableRange
    {
      get
      {
        return m_availableRange;
      }

      set
      {
        // Assigning the same range again does nothing, so the current selection is kept.
        if (m_availableRange == value) return;
        m_isUpdating = true;

        m_availableRange = value;
        if (m_availableRange == null || m_availableRange.Count <= maxNumberOfChannels)
        {
          Visible = false;
          m_subRange = (m_availableRange == null) ? null : m_availableRange.ToArray();
        }
        else
        {
          initializeChannelRangeComboBox();
          Visible = true;
        }

        m_isUpdating = false;
      }
    }

    public int[] SubRange
    {
      get
      {
        return m_subRange;
      }
    }

    public int SubRangeCount
    {
      get
      {
        if (m_subRange == null) return 0;
        return m_subRange.Length;
      }
    }

    /// <summary>
    /// A positive value fixes the label width. Zero or less puts the label back to auto-size, which
    /// the getter reports as 0.
    /// </summary>
    public int LabelWidth
    {
      get
      {
        if (m_label.AutoSize) return 0;
        return m_label.Size.Width;
      }
      set
      {
        if (value > 0)
        {
          this.m_label.AutoSize = false;
          this.m_label.Size = new System.Drawing.Size(value, this.m_label.Size.Height);
          this.m_label.MaximumSize = new System.Drawing.Size(value, this.m_label.Size.Height);
        }
        else
        {
          this.m_label.AutoSize = true;
        }
      }
    }

    //
    // Events
    //
    public event EventHandler ChannelRangeChanged;

    /// <summary>
    /// Example: 20 available channels give three items holding the first eight, the next eight and
    /// the last four, and the first eight become the selection.
    /// </summary>
    private void initializeChannelRangeComboBox()
    {
      m_subRange = m_availableRange.Take(maxNumberOfChannels).ToArray();

      m_channelRangeComboBox.Items.Clear();
      int numberOfItems = 0;
      int[] selectedRange = new int[maxNumberOfChannels];
      foreach (int index in m_availableRange)
      {
        selectedRange[numberOfItems++] = index;
        if (numberOfItems >= maxNumberOfChannels)
        {
          m_channelRangeComboBox.Items.Add(RangeConverter.ToString(new Range(selectedRange)));
          numberOfItems = 0;
        }
      }
      if (numberOfItems > 0)
      {
        m_channelRangeComboBox.Items.Add(RangeConverter.ToString(new Range(selectedRange.Take(numberOfItems))));
      }

      //Select Text
      m_channelRangeComboBox.Text = RangeConverter.ToString(new Range(m_subRange), false);
    }

    /// <summary>
    /// Returns the position of a channel within the available range, or -1 if the channel is not in
    /// it.
    /// </summary>
    private int IndexOf(int channel)
    {
      int index = 0;
      foreach (int availableChannel in m_availableRange)
      {
        if (channel == availableChannel)
        {
          return index;
        }
        index++;
      }
      return -1;
    }

    private void invokeRangeModified()
    {
      if (ChannelRangeChanged != null)
        ChannelRangeChanged(this, new EventArgs());
    }

    private void OnChannelsEdited(object sender, KeyEventArgs e)
    {
      if (Keys.Enter == e.KeyCode)
        OnChannelsSelection(sender, e);
    }
    private void OnChannelsSelection(object sender, EventArgs e)
    {
      // Also runs on Enter and when the combo box loses focus. Text that does not parse, or shares
      // no channel with the available range, leaves the selection unchanged, and the finally block
      // rewrites the text to the current selection, discarding the input.
      if (m_isUpdating) return;
      if (m_channelRangeComboBox == null) return;
      if (m_availableRange == null) return;
      try
      {
        m_isUpdating = true;

        Range range = new Range();
        if (!RangeConverter.TryParse(range, m_channelRangeComboBox.Text, false))
        {
          return;
        }

        var intersection = range.Intersect(m_availableRange);
        int count = Math.Min(maxNumberOfChannels, intersection.Count());
        if (count == 0) { return; }

        m_subRange = intersection.Take(count).ToArray();
        invokeRangeModified();
      }
      finally
      {
        if (m_subRange != null)
          m_channelRangeComboBox.Text = RangeConverter.ToString(new Range(m_subRange), false);
        m_isUpdating = false;
      }
    }

    private void OnButtonPress(object sender, EventArgs e)
    {
      if (m_isUpdating) return;
      if (m_availableRange == null) return;
      if (m_subRange == null) return;
      try
      {
        m_isUpdating = true;

        // The default delta serves the -8 button. Shifts go by channel number, not position:
        // selection 9..16 with +4 asks for 13 to 20, cut to the available channels and at most
        // eight of them. A shift that lands wholly outside the range leaves the selection as it
        // was.
        int delta = -8;
        if (sender == m_minus4Button) delta = -4;
        else if (sender == m_plus4Button) delta = 4;
        else if (sender == m_plus8Button) delta = 8;

        int from = m_subRange.Min() + delta;
        int to = m_subRange.Max() + delta;

        var intersection = (new Range(from, to)).Intersect(m_availableRange);
        int count = Math.Min(maxNumberOfChannels, intersection.Count());
        if (count == 0) { return; }

        m_subRange = intersection.Take(count).ToArray();
        invokeRangeModified();
      }
      finally
      {
        m_channelRangeComboBox.Text = RangeConverter.ToString(new Range(m_subRange), false);
        m_isUpdating = false;
      }
    }

    private void OnRangeKeyPress(object sender, KeyPressEventArgs e)
    {
      TextBoxInput.OnRangeKeyPress(sender, e);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.m_plus8Button = new Button();
      this.m_plus4Button = new Button();
      this.m_minus4Button = new Button();
      this.m_minus8Button = new Button();
      this.m_label = new Label();
      this.m_channelRangeComboBox = new ComboBox();
      this.panel1 = new Panel();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      //
      // m_plus8Button
      //
      this.m_plus8Button.Dock = DockStyle.Right;
      this.m_plus8Button.Location = new System.Drawing.Point(224, 0);
      this.m_plus8Button.MaximumSize = new System.Drawing.Size(32, 23);
      this.m_plus8Button.Name = "m_plus8Button";
      this.m_plus8Button.Size = new System.Drawing.Size(32, 23);
      this.m_plus8Button.TabIndex = 5;
      this.m_plus8Button.Text = "+8";
      this.m_plus8Button.UseVisualStyleBackColor = true;
      this.m_plus8Button.Click += new EventHandler(this.OnButtonPress);
      //
      // m_plus4Button
      //
      this.m_plus4Button.Dock = DockStyle.Right;
      this.m_plus4Button.Location = new System.Drawing.Point(192, 0);
      this.m_plus4Button.MaximumSize = new System.Drawing.Size(32, 23);
      this.m_plus4Button.Name = "m_plus4Button";
      this.m_plus4Button.Size = new System.Drawing.Size(32, 23);
      this.m_plus4Button.TabIndex = 4;
      this.m_plus4Button.Text = "+4";
      this.m_plus4Button.UseVisualStyleBackColor = true;
      this.m_plus4Button.Click += new EventHandler(this.OnButtonPress);
      //
      // m_minus4Button
      //
      this.m_minus4Button.Dock = DockStyle.Right;
      this.m_minus4Button.Location = new System.Drawing.Point(160, 0);
      this.m_minus4Button.MaximumSize = new System.Drawing.Size(32, 23);
      this.m_minus4Button.Name = "m_minus4Button";
      this.m_minus4Button.Size = new System.Drawing.Size(32, 23);
      this.m_minus4Button.TabIndex = 3;
      this.m_minus4Button.Text = "-4";
      this.m_minus4Button.UseVisualStyleBackColor = true;
      this.m_minus4Button.Click += new EventHandler(this.OnButtonPress);
      //
      // m_minus8Button
      //
      this.m_minus8Button.Dock = DockStyle.Right;
      this.m_minus8Button.Location = new System.Drawing.Point(128, 0);
      this.m_minus8Button.MaximumSize = new System.Drawing.Size(32, 23);
      this.m_minus8Button.Name = "m_minus8Button";
      this.m_minus8Button.Size = new System.Drawing.Size(32, 23);
      this.m_minus8Button.TabIndex = 2;
      this.m_minus8Button.Text = "-8";
      this.m_minus8Button.UseVisualStyleBackColor = true;
      this.m_minus8Button.Click += new EventHandler(this.OnButtonPress);
      //
      // m_label
      //
      this.m_label.Dock = DockStyle.Left;
      this.m_label.ImageAlign = ContentAlignment.MiddleLeft;
      this.m_label.Location = new System.Drawing.Point(0, 0);
      this.m_label.Name = "m_label";
      this.m_label.Padding = new Padding(3, 4, 0, 0);
      this.m_label.Size = new System.Drawing.Size(51, 24);
      this.m_label.TabIndex = 0;
      this.m_label.Text = "Channels";
      this.m_label.TextAlign = ContentAlignment.MiddleLeft;
      //
      // m_channelRangeComboBox
      //
      this.m_channelRangeComboBox.Dock = DockStyle.Fill;
      this.m_channelRangeComboBox.FormattingEnabled = true;
      this.m_channelRangeComboBox.Location = new System.Drawing.Point(0, 1);
      this.m_channelRangeComboBox.Name = "m_channelRangeComboBox";
      this.m_channelRangeComboBox.Size = new System.Drawing.Size(72, 21);
      this.m_channelRangeComboBox.TabIndex = 0;
      this.m_channelRangeComboBox.SelectedIndexChanged += new EventHandler(this.OnChannelsSelection);
      this.m_channelRangeComboBox.KeyDown += new KeyEventHandler(this.OnChannelsEdited);
      this.m_channelRangeComboBox.KeyPress += new KeyPressEventHandler(this.OnRangeKeyPress);
      this.m_channelRangeComboBox.Leave += new EventHandler(this.OnChannelsSelection);
      //
      // panel1
      //
      this.panel1.AutoSize = true;
      this.panel1.Controls.Add(this.m_channelRangeComboBox);
      this.panel1.Dock = DockStyle.Fill;
      this.panel1.Location = new System.Drawing.Point(51, 0);
      this.panel1.Margin = new Padding(0);
      this.panel1.MinimumSize = new System.Drawing.Size(64, 24);
      this.panel1.Name = "panel1";
      this.panel1.Padding = new Padding(0, 1, 5, 0);
      this.panel1.Size = new System.Drawing.Size(77, 24);
      this.panel1.TabIndex = 1;
      //
      // ChannelSubRangeSelectionControl
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.m_minus8Button);
      this.Controls.Add(this.m_minus4Button);
      this.Controls.Add(this.m_plus4Button);
      this.Controls.Add(this.m_plus8Button);
      this.Controls.Add(this.m_label);
      this.MinimumSize = new System.Drawing.Size(256, 24);
      this.Name = "ChannelSubRangeSelectionControl";
      this.Size = new System.Drawing.Size(256, 24);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
