/*
 * A modal dialog where the caller picks either a coloring mode (original, random, track or by
 * component) or a fixed color. Fixed colors come from up to 30 swatches, or from one custom swatch
 * filled through the system color dialog. Callers configure it with SetObjectColor, show it, then
 * read ObjectColorMode and ObjectColor. The shared selection state is m_selectedColor:
 * SetSelectedColor keeps at most one swatch marked and checks the fixed-color radio button, and
 * OnOption_Checked clears the swatch when a mode is chosen. CustomColors carries the system
 * dialog's custom palette in and out.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrowserControls
{
  public class ColorChooserDialog : Form
  {
    /// <summary>
    /// Null when no swatch is selected; ObjectColor then reports Color.Empty.
    /// </summary>
    private ColorButton? m_selectedColor;
    /// <summary>
    /// The one custom swatch, placed ahead of the "Custom color..." button and recolored by
    /// GetColorButton and m_moreButton_Click.
    /// </summary>
    private ColorButton m_customColor;
    private ColorButton[] m_knownColors;
    private IContainer? components;
    private RadioButton m_useOriginal;
    private RadioButton m_useRandom;
    private RadioButton m_useTrack;
    private RadioButton m_useCustom;
    private FlowLayoutPanel m_knownColorPanel;
    private FlowLayoutPanel m_customColorPanel;
    private RadioButton m_useColorByComponent;

    /// <summary>
    /// Square swatch whose Selected flag changes only the border drawing in OnPaint.
    /// </summary>
    private class ColorButton : CalneraButtonBase
    {
      private bool m_selected;

      public event EventHandler? SelectedChanged;

      public ColorButton(int argb, EventHandler clickHandler)
      {
        Size = new Size(20, 20);
        // Alpha is forced to 255, so 0x80FF0000 paints as opaque 0xFFFF0000.
        BackColor = Color.FromArgb(255, Color.FromArgb(argb));
        Click += clickHandler;
      }

      public bool Selected
      {
        get => m_selected;
        set
        {
          // Repaint and SelectedChanged happen only on a real change, so setting the same value
          // twice raises nothing.
          if (m_selected != value)
          {
            m_selected = value;
            Invalidate();
            SelectedChanged?.Invoke(this, EventArgs.Empty);
          }
        }
      }

      protected override void OnPaint(PaintEventArgs e)
      {
        Rectangle dr = DisplayRectangle;
        if (!Enabled)
        {
          e.Graphics.FillRectangle(SystemBrushes.Control, dr);
          e.Graphics.DrawRectangle(SystemPens.ControlLight, 0, 0, dr.Width - 1, dr.Height - 1);
        }
        else
        {
          using (SolidBrush brduh = new SolidBrush(this.BackColor))
          {
            e.Graphics.FillRectangle(brduh, dr);
          }

          // Two nested one-pixel frames: the outer is highlight or control color, the inner is
          // white when selected and black otherwise.
          using (Pen pen = new Pen(m_selected ? SystemColors.Highlight : SystemColors.Control))
          {
            e.Graphics.DrawRectangle(pen, 0, 0, dr.Width - 1, dr.Height - 1);
          }

          using (Pen whitePen = new Pen(m_selected ? Color.White : Color.Black))
          {
            e.Graphics.DrawRectangle(whitePen, 1, 1, dr.Width - 3, dr.Height - 3);
          }
        }
      }
    }

    public ColorChooserDialog(Color[] knownColors)
    {
      m_customColor = new ColorButton(SystemColors.Control.ToArgb(), OnColorButton_Click);
      
      InitializeComponent();

      // Only the first 30 colors become swatches and the rest are ignored; every swatch shares the
      // click handler.
      m_knownColors = knownColors
              .Take(30)
              .Select(color => new ColorButton(color.ToArgb(), OnColorButton_Click))
              .ToArray();

      m_knownColorPanel.Controls.AddRange(m_knownColors);
      m_customColorPanel.Controls.Add(m_customColor);
      // Index 0 puts the swatch before the more button in the flow panel's order.
      m_customColorPanel.Controls.SetChildIndex(m_customColor, 0);
    }

    public Color[]? CustomColors { get; set; }

    /// <summary>
    /// Radio buttons are checked in this order; when none of the four mode buttons is checked,
    /// including when nothing is checked, the result is Fixed.
    /// </summary>
    public ColorChooserOptions ObjectColorMode
    {
      get
      {
        if (this.m_useOriginal.Checked)
          return ColorChooserOptions.Original;
        if (this.m_useRandom.Checked)
          return ColorChooserOptions.Random;
        if (this.m_useTrack.Checked)
          return ColorChooserOptions.Track;
        if (this.m_useColorByComponent.Checked)
          return ColorChooserOptions.ByComponent;
        return ColorChooserOptions.Fixed;
      }
    }

    public Color ObjectColor
    {
      get
      {
        if (m_selectedColor == null)
          return Color.Empty;
        return m_selectedColor.BackColor;
      }
    }

    public int ContextHelpId { get; set; }

    /// <summary>
    /// Any option other than the four modes selects the swatch matching customColor, or recolors
    /// the custom swatch. supportedModes is read as flags: unsupported Original, Track and
    /// ByComponent are hidden, while Random and Fixed stay visible but disabled.
    /// </summary>
    public void SetObjectColor(ColorChooserOptions option, ColorChooserOptions supportedModes, Color customColor)
    {
      switch (option)
      {
        case ColorChooserOptions.Original:
          this.m_useOriginal.Checked = true;
          break;
        case ColorChooserOptions.Random:
          this.m_useRandom.Checked = true;
          break;
        case ColorChooserOptions.Track:
          this.m_useTrack.Checked = true;
          break;
        case ColorChooserOptions.ByComponent:
          this.m_useColorByComponent.Checked = true;
          break;
        default:
          this.SetSelectedColor(this.GetColorButton(customColor));
          break;
      }
      this.m_useOriginal.Visible = (supportedModes & ColorChooserOptions.Original) == ColorChooserOptions.Original;
      this.m_useTrack.Visible = (supportedModes & ColorChooserOptions.Track) == ColorChooserOptions.Track;
      this.m_useColorByComponent.Visible = (supportedModes & ColorChooserOptions.ByComponent) == ColorChooserOptions.ByComponent;
      this.m_useRandom.Enabled = (supportedModes & ColorChooserOptions.Random) == ColorChooserOptions.Random;
      this.m_useCustom.Enabled = (supportedModes & ColorChooserOptions.Fixed) == ColorChooserOptions.Fixed;
    }

    /// <summary>
    /// A ContextHelpId of 0 falls back to the default help handling.
    /// </summary>
    protected override void OnHelpRequested(HelpEventArgs hevent)
    {
      if (this.ContextHelpId == 0)
      {
        base.OnHelpRequested(hevent);
      }
      else
      {
        hevent.Handled = true;
        ContextHelpProvider.ShowHelp(this.ContextHelpId);
      }
    }

    /// <summary>
    /// Looks for a known swatch with an equal BackColor; on a miss the custom swatch is recolored
    /// opaque and returned, replacing its previous color.
    /// </summary>
    private ColorButton GetColorButton(Color color)
    {
      ColorButton? result = this.m_knownColors.FirstOrDefault<ColorButton>((ColorButton x) => x.BackColor == color);
      if (result == null)
      {
        this.m_customColor.BackColor = Color.FromArgb(255, color);
        result = this.m_customColor;
      }
      return result;
    }

    /// <summary>
    /// Null only clears the selection. Checking m_useCustom raises OnOption_Checked, which changes
    /// nothing more because m_selectedColor is already set.
    /// </summary>
    private void SetSelectedColor(ColorButton? colorButton)
    {
      if (colorButton == m_selectedColor) 
        return;

      if (m_selectedColor != null)
        m_selectedColor.Selected = false;

      m_selectedColor = colorButton;
      if (m_selectedColor != null)
      {
        m_selectedColor.Selected = true;
        this.m_useCustom.Checked = true;
      }
    }

    private void OnColorButton_Click(object? sender, EventArgs e)
    {
      SetSelectedColor((ColorButton)sender!);
    }

    private void m_moreButton_Click(object? sender, EventArgs e)
    {
      ColorDialog colorDlg = new ColorDialog();
      if (this.CustomColors != null)
      {
        // ColorDialog keeps custom colors as ints, so they are converted to Win32 color values here
        // and back to Color after OK.
        colorDlg.CustomColors = this.CustomColors.Select(color => ColorTranslator.ToWin32(color)).ToArray();
      }
      // On OK the picked color goes to the custom swatch, and the dialog's custom palette is
      // stored back.
      if (colorDlg.ShowDialog() == DialogResult.OK)
      {
        this.m_customColor.BackColor = colorDlg.Color;
        this.CustomColors = colorDlg.CustomColors.Select(argb => ColorTranslator.FromWin32(argb)).ToArray<Color>();
        this.SetSelectedColor(this.m_customColor);
      }
    }

    /// <summary>
    /// CheckedChanged fires for the unchecked button too, so only the newly checked one acts. Mode
    /// buttons clear the swatch. Fixed with no swatch picks the first known swatch, or none when
    /// the list is empty.
    /// </summary>
    private void OnOption_Checked(object? sender, EventArgs e)
    {
      if (!(sender as RadioButton)!.Checked) 
        return;

      if (sender == m_useOriginal || sender == m_useRandom || sender == m_useTrack || sender == m_useColorByComponent)
        SetSelectedColor(null);

      if (sender == m_useCustom && m_selectedColor == null)
        SetSelectedColor(m_knownColorPanel.Controls.Count > 0 ? m_knownColorPanel.Controls[0] as ColorButton : null);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();

      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      m_useOriginal = new RadioButton();
      m_useRandom = new RadioButton();
      m_useTrack = new RadioButton();
      m_useCustom = new RadioButton();
      m_useColorByComponent = new RadioButton();
      m_knownColorPanel = new FlowLayoutPanel();
      m_customColorPanel = new FlowLayoutPanel();
      Button m_moreButton = new Button();
      TableLayoutPanel content = new TableLayoutPanel();
      DialogButtonPanel buttonPanel = new DialogButtonPanel();
      Button cancelButton = new Button();
      Button okButton = new Button();
      content.SuspendLayout();
      m_customColorPanel.SuspendLayout();
      buttonPanel.SuspendLayout();
      SuspendLayout();
      // 
      // m_moreButton
      // 
      m_moreButton.Location = new Point(2, 2);
      m_moreButton.Margin = new Padding(2);
      m_moreButton.Name = "chooseCustomColorButton";
      m_moreButton.Size = new Size(111, 27);
      m_moreButton.TabIndex = 2;
      m_moreButton.Text = "Custom color...";
      m_moreButton.UseVisualStyleBackColor = true;
      m_moreButton.Click += new EventHandler(this.m_moreButton_Click);
      // 
      // content
      // 
      content.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
      content.ColumnCount = 1;
      content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      content.Controls.Add(m_useOriginal, 0, 0);
      content.Controls.Add(m_useRandom, 0, 1);
      content.Controls.Add(m_useTrack, 0, 2);
      content.Controls.Add(m_useCustom, 0, 5);
      content.Controls.Add(m_useColorByComponent, 0, 4);
      content.Controls.Add(m_knownColorPanel, 0, 6);
      content.Controls.Add(m_customColorPanel, 0, 7);
      content.Location = new Point(34, 22);
      content.Margin = new Padding(23, 12, 23, 12);
      content.Name = "content";
      content.RowCount = 7;
      content.RowStyles.Add(new RowStyle());
      content.RowStyles.Add(new RowStyle());
      content.RowStyles.Add(new RowStyle());
      content.RowStyles.Add(new RowStyle());
      content.RowStyles.Add(new RowStyle());
      content.RowStyles.Add(new RowStyle());
      content.RowStyles.Add(new RowStyle());
      content.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
      content.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
      content.Size = new Size(363, 250);
      content.TabIndex = 3;
      // 
      // m_useOriginal
      // 
      m_useOriginal.AutoSize = true;
      m_useOriginal.Location = new Point(4, 3);
      m_useOriginal.Margin = new Padding(4, 3, 4, 3);
      m_useOriginal.Name = "m_useOriginal";
      m_useOriginal.Size = new Size(124, 19);
      m_useOriginal.TabIndex = 0;
      m_useOriginal.TabStop = true;
      m_useOriginal.Text = "Keep original color";
      m_useOriginal.UseVisualStyleBackColor = true;
      m_useOriginal.CheckedChanged += new EventHandler(this.OnOption_Checked);
      // 
      // m_useRandom
      // 
      m_useRandom.AutoSize = true;
      m_useRandom.Location = new Point(4, 28);
      m_useRandom.Margin = new Padding(4, 3, 4, 3);
      m_useRandom.Name = "m_useRandom";
      m_useRandom.Size = new Size(119, 19);
      m_useRandom.TabIndex = 0;
      m_useRandom.TabStop = true;
      m_useRandom.Text = "Use random color";
      m_useRandom.UseVisualStyleBackColor = true;
      m_useRandom.CheckedChanged += new EventHandler(this.OnOption_Checked);
      // 
      // m_useTrack
      // 
      m_useTrack.AutoSize = true;
      m_useTrack.Location = new Point(4, 53);
      m_useTrack.Margin = new Padding(4, 3, 4, 3);
      m_useTrack.Name = "m_useTrack";
      m_useTrack.Size = new Size(103, 19);
      m_useTrack.TabIndex = 0;
      m_useTrack.TabStop = true;
      m_useTrack.Text = "Use track color";
      m_useTrack.UseVisualStyleBackColor = true;
      m_useTrack.CheckedChanged += new EventHandler(this.OnOption_Checked);
      // 
      // m_useCustom
      // 
      m_useCustom.AutoSize = true;
      m_useCustom.Location = new Point(4, 103);
      m_useCustom.Margin = new Padding(4, 3, 4, 3);
      m_useCustom.Name = "m_useCustom";
      m_useCustom.Size = new Size(103, 19);
      m_useCustom.TabIndex = 0;
      m_useCustom.TabStop = true;
      m_useCustom.Text = "Use fixed color";
      m_useCustom.UseVisualStyleBackColor = true;
      m_useCustom.CheckedChanged += new EventHandler(this.OnOption_Checked);
      // 
      // m_useColorByComponent
      // 
      m_useColorByComponent.AutoSize = true;
      m_useColorByComponent.Location = new Point(4, 78);
      m_useColorByComponent.Margin = new Padding(4, 3, 4, 3);
      m_useColorByComponent.Name = "m_useColorByComponent";
      m_useColorByComponent.Size = new Size(155, 19);
      m_useColorByComponent.TabIndex = 4;
      m_useColorByComponent.TabStop = true;
      m_useColorByComponent.Text = "Use color by component";
      m_useColorByComponent.UseVisualStyleBackColor = true;
      m_useColorByComponent.CheckedChanged += new EventHandler(this.OnOption_Checked);
      // 
      // m_knownColorPanel
      // 
      m_knownColorPanel.Location = new Point(23, 125);
      m_knownColorPanel.Margin = new Padding(23, 0, 0, 0);
      m_knownColorPanel.Name = "m_knownColorPanel";
      m_knownColorPanel.Size = new Size(303, 90);
      m_knownColorPanel.TabIndex = 1;
      // 
      // m_customColorPanel
      // 
      m_customColorPanel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      m_customColorPanel.AutoSize = true;
      m_customColorPanel.Controls.Add(m_moreButton);
      m_customColorPanel.Location = new Point(23, 221);
      m_customColorPanel.Margin = new Padding(23, 6, 0, 0);
      m_customColorPanel.Name = "m_customColorPanel";
      m_customColorPanel.Size = new Size(340, 29);
      m_customColorPanel.TabIndex = 3;
      // 
      // buttonPanel
      // 
      buttonPanel.BorderStyle = DialogButtonPanel.DialogButtonPanelBorderStyle.Single;
      buttonPanel.Controls.Add(cancelButton);
      buttonPanel.Controls.Add(okButton);
      buttonPanel.Location = new Point(0, 272);
      buttonPanel.Margin = new Padding(4, 3, 4, 3);
      buttonPanel.MinimumSize = new Size(88, 29);
      buttonPanel.Name = "dialogButtonPanel";
      buttonPanel.Padding = new Padding(27, 12, 27, 12);
      buttonPanel.Size = new Size(430, 51);
      buttonPanel.TabIndex = 4;
      // 
      // cancelButton
      // 
      cancelButton.Anchor = AnchorStyles.Right;
      cancelButton.DialogResult = DialogResult.Cancel;
      cancelButton.Location = new Point(315, 12);
      cancelButton.Margin = new Padding(9);
      cancelButton.Name = "cancelButton";
      cancelButton.Size = new Size(88, 27);
      cancelButton.TabIndex = 0;
      cancelButton.Text = "Cancel";
      // 
      // okButton
      // 
      okButton.Anchor = AnchorStyles.Right;
      okButton.DialogResult = DialogResult.OK;
      okButton.Location = new Point(218, 12);
      okButton.Margin = new Padding(9);
      okButton.Name = "okButton";
      okButton.Size = new Size(88, 27);
      okButton.TabIndex = 1;
      okButton.Text = "OK";
      // 
      // ColorChooserDialog
      // 
      AcceptButton = okButton;
      AutoScaleDimensions = new SizeF(7F, 15F);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = cancelButton;
      ClientSize = new Size(430, 323);
      Controls.Add(buttonPanel);
      Controls.Add(content);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      Margin = new Padding(4, 3, 4, 3);
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "ColorChooserDialog";
      ShowIcon = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Set Object Color";
      content.ResumeLayout(false);
      content.PerformLayout();
      m_customColorPanel.ResumeLayout(false);
      buttonPanel.ResumeLayout(false);
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
