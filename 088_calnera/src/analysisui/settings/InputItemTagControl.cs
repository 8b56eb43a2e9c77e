/*
 * A single row editor that lets the user type or pick a tag name and writes it back to an
 * InputItemModel as an ObjectTagIdentifier. The control listens to the model's PropertyChanged to
 * update the indent, the remove button, the tooltip and the displayed text. It listens to the
 * shared available-inputs list's ListChanged to rebuild the combo box items. When wildcards are
 * supported, an empty or "*" tag is shown as the ALLTAGS placeholder, which is cleared on focus
 * and restored on leave. Both subscriptions are removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using WinFormsApp = System.Windows.Forms.Application;
using calnera.analysis.core;

namespace calnera.analysisui.settings
{
  internal class InputItemTagControl : UserControl, IInputItemControl
  {
    /// <summary>
    /// Placeholder shown for an empty or "*" tag when wildcards are supported; submitting it stores
    /// "*".
    /// </summary>
    const string ALLTAGS = "[all tags]";
    private ToolTip m_toolTip;
    /// <summary>
    /// Chains to the main constructor with an empty model, an empty list and wildcards enabled.
    /// </summary>
    private InputItemTagControl() : this(new InputItemModel(null, false), new BindingList<InputIdentifier>(), true) { }
    /// <summary>
    /// Width given to the remove button or to its spacer. The constructor overwrites it with the
    /// button's designed width of 23.
    /// </summary>
    int m_removeWidth = 23;
    BindingList<InputIdentifier> m_availableInputs  = new();
    bool m_supportsWildcards;

    private IContainer components;
    private BrowserControls.BrowserToolStrip m_toolstrip;
    private ToolStripButton m_removeButton;
    private ToolStripLabel m_removeSpace;
    private Label m_space;
    private AutoSubmitComboBox m_input;

    /// <summary>
    /// A null input shows as empty text. With wildcards, a null, empty or "*" short name shows as
    /// the placeholder: "*" becomes "[all tags]", while "pressure" stays "pressure".
    /// </summary>
    string GetInputName(InputIdentifier input) {
      if (input is null)
        return string.Empty;
      if (m_supportsWildcards) {
        if (string.IsNullOrEmpty(input.ShortName) || input.ShortName == "*")
          return ALLTAGS;
      }
      return input.ShortName;
    }

    public InputItemTagControl(InputItemModel model, BindingList<InputIdentifier> availableInputs, bool supportsWildcards) {
      Model = model ?? throw new ArgumentNullException(nameof(model));
      m_availableInputs = availableInputs ?? throw new ArgumentNullException(nameof(availableInputs)); ;
      m_supportsWildcards = supportsWildcards;
      InitializeComponent();

      m_toolstrip.Renderer = new InputItemToolStripRenderer();
      // Read after InitializeComponent so the stored width matches the button's designed size.
      m_removeWidth = m_removeButton.Width;

      this.Model.PropertyChanged += OnModelPropertyChanged;
      m_availableInputs.ListChanged += OnAvailableInputsListChanged;
      FillAutoComplete();

      UpdateRemovableState();
      // Each indent level adds 15 pixels of leading space; for example, Indent 2 gives 30.
      m_space.Width = this.Model.Indent * 15;

      UpdateSelectedInputText();
      m_toolTip = new ToolTip();
      // Keeps the tooltip visible for 20 seconds.
      m_toolTip.AutoPopDelay = 20000;
      m_toolTip.SetToolTip(m_input, model.ToolTip);
    }


    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        components?.Dispose();
        // Unhooking here stops later model or list events from reaching this disposed control.
        this.Model.PropertyChanged -= OnModelPropertyChanged;
        m_availableInputs.ListChanged -= OnAvailableInputsListChanged;
      }

      base.Dispose(disposing);
    }


    protected override void OnBackColorChanged(EventArgs e) {
      base.OnBackColorChanged(e);
      // Keeps the tool strip background matching the row.
      m_toolstrip.BackColor = this.BackColor;
    }



    public event EventHandler RemoveClicked;

    public InputItemModel Model { get; }


    private void UpdateSelectedInputText()
    {
      // While the user is editing a wildcard-capable box, the typed text is left alone. Without
      // wildcards, the text is always refreshed from the model.
      if (!m_supportsWildcards || !m_input.Focused)
        m_input.Text = GetInputName(this.Model.Input);
    }

    private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case nameof(InputItemModel.RemovableState):
          UpdateRemovableState();
          break;
        case nameof(InputItemModel.Image):
        case nameof(InputItemModel.IsValid):
          Refresh();
          break;
        case nameof(InputItemModel.Indent):
          m_space.Width = this.Model.Indent * 15;
          break;
        case nameof(InputItemModel.Input):
          UpdateSelectedInputText();
          break;
        case nameof(InputItemModel.ToolTip):
          m_toolTip.SetToolTip(m_input, Model.ToolTip);
          break;
      }
    }

    /// <summary>
    /// None hides both the button and the spacer. Removable shows the button. Fixed shows an
    /// equally wide blank, so the combo box lines up with the removable rows.
    /// </summary>
    private void UpdateRemovableState()
    {
      switch (this.Model.RemovableState)
      {
        case RemovableState.None:
          m_removeButton.Width = 0;
          m_removeSpace.Width = 0;
          break;
        case RemovableState.Removable:
          m_removeButton.Width = m_removeWidth;
          m_removeSpace.Width = 0; 
          break;
        case RemovableState.Fixed:
          m_removeButton.Width = 0;
          m_removeSpace.Width = m_removeWidth;
          break;
      }
    }

    /// <summary>
    /// Only short names are listed; the placeholder is never added as an item.
    /// </summary>
    private void FillAutoComplete() {
      var collection = m_input.Items;

      if (collection is not null) {
        collection.Clear();
        collection.AddRange(m_availableInputs.Select(input => input.ShortName).ToArray());
      }
    }

    /// <summary>
    /// RemoveAll clears every tip on this ToolTip, so the model's tip must be attached again
    /// afterwards.
    /// </summary>
    private void OnAvailableInputsListChanged(object sender, ListChangedEventArgs e) {
      FillAutoComplete();
      m_toolTip.RemoveAll();
      m_toolTip.SetToolTip(m_input, Model.ToolTip);
    }


    private void m_removeButton_Click(object sender, EventArgs e)
    {
      RemoveClicked?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Clears the placeholder so the user starts typing in an empty box.
    /// </summary>
    private void m_inputTextBox_Enter(object sender, EventArgs e) {
      if (!m_supportsWildcards)
        return;

      if (m_input.Text == ALLTAGS)
        m_input.Text = "";
    }

    /// <summary>
    /// Restores the placeholder when the user leaves the box with no tag or with "*".
    /// </summary>
    private void m_inputTextBox_Leave(object sender, EventArgs e) {
      if (!m_supportsWildcards)
        return;

      if (string.IsNullOrEmpty(m_input.Text) || m_input.Text == "*")
        m_input.Text = ALLTAGS;
    }

    /// <summary>
    /// With wildcards, empty text, "*" and the placeholder all store "*". Otherwise the text is
    /// stored exactly as typed, including empty text when wildcards are off.
    /// </summary>
    private void m_inputTextBox_TextSubmitted(object sender, EventArgs e) {
      if (m_supportsWildcards) {
        if (string.IsNullOrEmpty(m_input.Text) || m_input.Text == "*" || m_input.Text == ALLTAGS) {
          Model.Input = new ObjectTagIdentifier("*");
          return;
        }
      }
      Model.Input = new ObjectTagIdentifier(m_input.Text);
    }

    /// <summary>
    /// Builds a one-row, three-column table: the indent label, the combo box stretched to 100%, and
    /// a tool strip holding the remove button and its spacer.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_space = new Label();
      this.m_input = new AutoSubmitComboBox();
      this.m_toolstrip = new BrowserControls.BrowserToolStrip();
      this.m_removeButton = new ToolStripButton();
      this.m_removeSpace = new ToolStripLabel();
      TableLayoutPanel layout = new TableLayoutPanel();
      layout.SuspendLayout();
      this.m_toolstrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // layout
      // 
      layout.AutoSize = true;
      layout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      layout.ColumnCount = 3;
      layout.ColumnStyles.Add(new ColumnStyle());
      layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      layout.ColumnStyles.Add(new ColumnStyle());
      layout.Controls.Add(this.m_space, 0, 0);
      layout.Controls.Add(this.m_input, 1, 0);
      layout.Controls.Add(this.m_toolstrip, 2, 0);
      layout.Dock = DockStyle.Fill;
      layout.Location = new System.Drawing.Point(0, 0);
      layout.Name = "layout";
      layout.RowCount = 1;
      layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
      layout.Size = new System.Drawing.Size(154, 25);
      layout.TabIndex = 5;
      // 
      // m_space
      // 
      this.m_space.Location = new System.Drawing.Point(0, 0);
      this.m_space.Margin = new Padding(0);
      this.m_space.Name = "m_space";
      this.m_space.Size = new System.Drawing.Size(0, 1);
      this.m_space.TabIndex = 0;
      // 
      // m_input
      // 
      this.m_input.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      this.m_input.AutoCompleteMode = AutoCompleteMode.Suggest;
      this.m_input.AutoCompleteSource = AutoCompleteSource.ListItems;
      this.m_input.Location = new System.Drawing.Point(3, 2);
      this.m_input.Margin = new Padding(3, 1, 3, 1);
      this.m_input.Name = "m_input";
      this.m_input.Size = new System.Drawing.Size(100, 21);
      this.m_input.TabIndex = 1;
      this.m_input.TextSubmitted += new EventHandler(this.m_inputTextBox_TextSubmitted);
      this.m_input.Enter += new EventHandler(this.m_inputTextBox_Enter);
      this.m_input.Leave += new EventHandler(this.m_inputTextBox_Leave);
      // 
      // m_toolstrip
      // 
      this.m_toolstrip.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      this.m_toolstrip.Dock = DockStyle.None;
      this.m_toolstrip.GripStyle = ToolStripGripStyle.Hidden;
      this.m_toolstrip.Items.AddRange(new ToolStripItem[] {
        this.m_removeButton,
        this.m_removeSpace});
      this.m_toolstrip.Location = new System.Drawing.Point(106, 0);
      this.m_toolstrip.Name = "m_toolstrip";
      this.m_toolstrip.Padding = new Padding(0);
      this.m_toolstrip.Size = new System.Drawing.Size(48, 25);
      this.m_toolstrip.TabIndex = 4;
      this.m_toolstrip.Text = "browserToolStrip1";
      // 
      // m_removeButton
      // 
      this.m_removeButton.AutoSize = false;
      this.m_removeButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.m_removeButton.Image = calnera.analysisui.Resources.OperationPartResources.remove_16;
      this.m_removeButton.Name = "m_removeButton";
      this.m_removeButton.Size = new System.Drawing.Size(23, 22);
      this.m_removeButton.Text = "Remove item";
      this.m_removeButton.Click += new EventHandler(this.m_removeButton_Click);
      // 
      // m_removeSpace
      // 
      this.m_removeSpace.AutoSize = false;
      this.m_removeSpace.Name = "m_removeSpace";
      this.m_removeSpace.Size = new System.Drawing.Size(23, 22);
      // 
      // InputItemTagControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.Controls.Add(layout);
      this.Name = "InputItemTagControl";
      this.Size = new System.Drawing.Size(154, 25);
      layout.ResumeLayout(false);
      layout.PerformLayout();
      this.m_toolstrip.ResumeLayout(false);
      this.m_toolstrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
