/*
 * Shows a tags property as a WinForms row with one TagInputItemControl per item in the model's
 * SelectedTags, stacked in a content panel above an add button. PerformInitialization and
 * HandlePropertyChanged pull model state into the controls. The add button and each item's remove
 * event push changes back into SelectedTags. Every item control shares one list of choices, built
 * from the available tags plus the texts already selected. Remove buttons are shown only while
 * more than one item is selected.
 */
using calnera.analysis.ui.wpf;
using BrowserControls;
using System.ComponentModel;
using System.Linq;

namespace calnera.vision.ui.wpf.deprecated;

public class TagInputPropertyView : PropertyView
{
  #region Fields

  private System.ComponentModel.IContainer components;
  private System.Windows.Forms.TableLayoutPanel m_layoutPanel;
  private System.Windows.Forms.Label m_propertyLabel;
  private System.Windows.Forms.CheckBox m_activeStateCheckBox;
  private System.Windows.Forms.CheckBox m_toolCheckBoxButton;
  private System.Windows.Forms.Button m_lockButton;
  private System.Windows.Forms.Panel m_propertyContent;
  private calnera.analysisui.settings.AddInputButton m_addInputButton;

  /// <summary>
  /// Passed by reference to every item control, so it is refilled in place and never replaced.
  /// </summary>
  private BindingList<string> m_availableInputs = new();

  #endregion Fields

  #region Constructors

  public TagInputPropertyView(TagsPropertyModel property) : base(property)
  {
    InitializeComponent();
    // Set after InitializeComponent so it overwrites the designer's "Add tag" text.
    m_addInputButton.Text = "Add " + TagsProperty.TagType;
  }

  #endregion Constructors

  #region Properties

  public TagsPropertyModel TagsProperty => Property as TagsPropertyModel;

  public override int MinimumLabelWidth
  {
    get
    {
      // The label is hidden when the property has no name, and then it needs no width.
      if (!m_propertyLabel.Visible)
        return 0;

      int width = m_propertyLabel.PreferredWidth;
      return IncreaseMinimumLabelWidth(width);
    }
  }

  public override int LabelWidth
  {
    get => IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
    set => m_propertyLabel.MinimumSize =
      new System.Drawing.Size(DecreaseMinimumLabelWidth(value), 0);
  }

  protected override System.Windows.Forms.CheckBox ActiveStatusCheckBox =>
    m_activeStateCheckBox;

  protected override System.Windows.Forms.CheckBox ToolCheckBox =>
    m_toolCheckBoxButton;

  #endregion Properties

  #region Methods

  protected override void PerformInitialization()
  {
    base.PerformInitialization();

    UpdateName();
    UpdateAvailableInputsInModel();
    UpdateInputsInModel();
    UpdateRemoveState();
    UpdateTooltip();
    m_propertyContent.Enabled = ContentEnabled;
  }

  protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
  {
    base.HandlePropertyChanged(e);

    switch (e.PropertyName)
    {
      case nameof(Property.Name):
        UpdateName();
        break;
      case nameof(TagsPropertyModel.AvailableTags):
        UpdateAvailableInputsInModel();
        break;
      case nameof(TagsPropertyModel.SelectedTags):
        UpdateInputsInModel();
        break;
      case nameof(PropertyModelBase.Description):
        UpdateTooltip();
        break;
    }
    // Applied after every notification, whichever case above matched.
    m_propertyContent.Enabled = ContentEnabled;
  }

  private void UpdateName()
  {
    if (string.IsNullOrEmpty(Property.Name))
    {
      m_propertyLabel.Visible = false;
      return;
    }
    m_propertyLabel.Visible = true;
    m_propertyLabel.Text = PropertyView.PrepareTextForLabel(Property.Name);
  }

  private void UpdateAvailableInputsInModel()
  {
    // Events stay off while the list is rebuilt, so bound controls see one reset from
    // ResetBindings instead of one event per Clear and Add.
    m_availableInputs.RaiseListChangedEvents = false;
    m_availableInputs.Clear();
    // The set drops duplicates and blank entries. Selected texts are merged in so a value in use
    // stays selectable. For example, available {"a","b"} and selected "b","c" give the three
    // choices a, b and c.
    System.Collections.Generic.HashSet<string> availableInputs = new();
    if (TagsProperty.AvailableTags != null)
      foreach (string availableInput in TagsProperty.AvailableTags
                 .Where(tag => !string.IsNullOrEmpty(tag)))
        availableInputs.Add(availableInput);
    if (TagsProperty.SelectedTags != null)
      foreach (string selectedInput
               in TagsProperty.SelectedTags.Select(tag => tag?.Text)
                 .Where(tag => !string.IsNullOrEmpty(tag)))
        availableInputs.Add(selectedInput);
    foreach (string availableInput in availableInputs)
      m_availableInputs.Add(availableInput);

    m_availableInputs.RaiseListChangedEvents = true;
    m_availableInputs.ResetBindings();
  }

  private void UpdateInputsInModel()
  {
    // Compares model references in order. If the panel already matches SelectedTags, no control is
    // touched.
    bool areModelsEqual =
      TagsProperty.SelectedTags.SequenceEqual(m_propertyContent.Controls.OfType<TagInputItemControl>()
        .Select(control => control.Model));

    if (!areModelsEqual)
    {
      // SelectedTags must not hold the same item twice or a null item, or ToDictionary throws.
      var controlDictionary =
        TagsProperty.SelectedTags.ToDictionary(item => item, _ => (TagInputItemControl)null);
      var currentControls = m_propertyContent.Controls.OfType<TagInputItemControl>().ToArray();

      m_propertyContent.SuspendLayout();
      m_propertyContent.Controls.Clear();
      // A control whose model is still selected is kept and reused. Any other control is
      // unsubscribed and disposed.
      foreach (var control in currentControls)
        if (controlDictionary.ContainsKey(control.Model))
          controlDictionary[control.Model] = control;
        else
        {
          control.RemoveClicked -= OnInputItemControlRemoveClicked;
          control.Dispose();
        }

      foreach (var model in TagsProperty.SelectedTags)
      {
        // Controls are added in SelectedTags order, and a new control is created only for a model
        // that had none.
        var control = controlDictionary[model] ?? CreateNewControl(model);
        m_propertyContent.Controls.Add(control);
      }
      m_propertyContent.ResumeLayout();
    }
    UpdateRemoveState();
  }

  private TagInputItemControl CreateNewControl(ItemModel item)
  {
    var control = new TagInputItemControl(item, m_availableInputs, TagsProperty.SupportsWildcards) { Dock = System.Windows.Forms.DockStyle.Bottom };
    control.RemoveClicked += OnInputItemControlRemoveClicked;
    return control;
  }

  private void OnInputItemControlRemoveClicked(object sender, System.EventArgs e)
  {
    if (sender is TagInputItemControl control)
    {
      m_propertyContent.Controls.Remove(control);
      // Removing the model from SelectedTags keeps the model and the panel in step. That matters
      // because UpdateInputsInModel compares the two sequences.
      _ = TagsProperty.SelectedTags.Remove(control.Model);
      UpdateRemoveState();
      control.RemoveClicked -= OnInputItemControlRemoveClicked;
      control.Dispose();
    }
  }

  private void UpdateTooltip()
  {
    SetToolTip(m_propertyLabel, Property.Description);
    SetToolTip(m_propertyContent, Property.Description);

    foreach (TagInputItemControl control in
             m_propertyContent.Controls.OfType<TagInputItemControl>())
      control.ItemTooltip = Property.Description;
  }

  private void UpdateRemoveState()
  {
    // With one item left, the remove buttons are hidden, so removing can't empty the list. For
    // example, with two items both show remove; after one is removed the count is 1 and the button
    // hides.
    bool showRemoveButton = TagsProperty.SelectedTags.Count > 1;
    foreach (TagInputItemControl control in
             m_propertyContent.Controls.OfType<TagInputItemControl>())
      control.UpdateRemovableState(showRemoveButton);
  }

  private void m_addInputButton_Click(object sender, System.EventArgs e)
  {
    UpdateRemoveState();
    // Collects the texts already in use so the new item can take the first available tag not among
    // them. For example, with available a, b, c and used a, c, the new item gets b. If every tag
    // is used, or AvailableTags is null, it gets an empty string.
    var usedInputs = TagsProperty.SelectedTags
			.Where(model => model?.Text != null)
			.Select(model => model.Text)
			.Distinct()
			.ToHashSet();

    string text = null;
    text ??= TagsProperty.AvailableTags?
      .Where(input => !usedInputs.Contains(input))
      .FirstOrDefault();

    var control = CreateNewControl(new ItemModel { Text = text ?? string.Empty });
    m_propertyContent.Controls.Add(control);
    TagsProperty.SelectedTags.Add(control.Model);
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null)
      components.Dispose();

    base.Dispose(disposing);
  }

	#region Component Designer generated code

	/// <summary>
	/// Row 0 holds the active checkbox, label, content panel, tool button and the hidden lock
	/// button. The content panel spans two rows, and the add button is placed beneath it in column
	/// 2.
	/// </summary>
	private void InitializeComponent()
	{
		this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
		this.m_lockButton = new System.Windows.Forms.Button();
		this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
		this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
		this.m_propertyLabel = new System.Windows.Forms.Label();
		this.m_propertyContent = new System.Windows.Forms.Panel();
		this.m_addInputButton = new calnera.analysisui.settings.AddInputButton();
		this.m_layoutPanel.SuspendLayout();
		this.SuspendLayout();
		// 
		// m_layoutPanel
		// 
		this.m_layoutPanel.AutoSize = true;
		this.m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
		this.m_layoutPanel.ColumnCount = 6;
		this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
		this.m_layoutPanel.Controls.Add(this.m_lockButton, 4, 0);
		this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 3, 0);
		this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
		this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
		this.m_layoutPanel.Controls.Add(this.m_propertyContent, 2, 0);
		this.m_layoutPanel.Controls.Add(this.m_addInputButton, 2, 2);
		this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
		this.m_layoutPanel.Name = "m_layoutPanel";
		this.m_layoutPanel.RowCount = 2;
		this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
		this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.m_layoutPanel.Size = new System.Drawing.Size(210, 27);
		this.m_layoutPanel.TabIndex = 0;
		// 
		// m_lockButton
		// 
		this.m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_lockButton.Image = calnera.analysis.ui.Properties.Resources.Link;
		this.m_lockButton.Location = new System.Drawing.Point(182, 2);
		this.m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
		this.m_lockButton.MaximumSize = new System.Drawing.Size(22, 23);
		this.m_lockButton.MinimumSize = new System.Drawing.Size(22, 23);
		this.m_lockButton.Name = "m_lockButton";
		this.m_lockButton.Size = new System.Drawing.Size(22, 23);
		this.m_lockButton.TabIndex = 4;
		this.m_lockButton.UseVisualStyleBackColor = true;
		this.m_lockButton.Visible = false;
		// 
		// m_toolCheckBoxButton
		// 
		this.m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
		this.m_toolCheckBoxButton.AutoSize = true;
		this.m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_toolCheckBoxButton.Image = calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
		this.m_toolCheckBoxButton.Location = new System.Drawing.Point(158, 2);
		this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
		this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
		this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
		this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
		this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
		this.m_toolCheckBoxButton.TabIndex = 3;
		this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
		// 
		// m_activeStateCheckBox
		// 
		this.m_activeStateCheckBox.AutoSize = true;
		this.m_activeStateCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_activeStateCheckBox.Location = new System.Drawing.Point(3, 5);
		this.m_activeStateCheckBox.Margin = new System.Windows.Forms.Padding(3, 5, 0, 3);
		this.m_activeStateCheckBox.MaximumSize = new System.Drawing.Size(16, 0);
		this.m_activeStateCheckBox.Name = "m_activeStateCheckBox";
		this.m_activeStateCheckBox.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.m_activeStateCheckBox.Size = new System.Drawing.Size(16, 19);
		this.m_activeStateCheckBox.TabIndex = 0;
		this.m_activeStateCheckBox.UseVisualStyleBackColor = true;
		// 
		// m_propertyLabel
		// 
		this.m_propertyLabel.AutoSize = true;
		this.m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_propertyLabel.Location = new System.Drawing.Point(22, 0);
		this.m_propertyLabel.Name = "m_propertyLabel";
		this.m_propertyLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
		this.m_propertyLabel.Size = new System.Drawing.Size(77, 27);
		this.m_propertyLabel.TabIndex = 1;
		this.m_propertyLabel.Text = "Property Name";
		this.m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// m_propertyContent
		// 
		this.m_propertyContent.AutoSize = true;
		this.m_propertyContent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
		this.m_propertyContent.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_propertyContent.Location = new System.Drawing.Point(105, 3);
		this.m_propertyContent.MinimumSize = new System.Drawing.Size(50, 0);
		this.m_propertyContent.Name = "m_propertyContent";
		this.m_layoutPanel.SetRowSpan(this.m_propertyContent, 2);
		this.m_propertyContent.Size = new System.Drawing.Size(50, 21);
		this.m_propertyContent.TabIndex = 5;
		// 
		// m_addInputButton
		// 
		this.m_addInputButton.Click += new System.EventHandler(this.m_addInputButton_Click);
		this.m_addInputButton.Dock = System.Windows.Forms.DockStyle.Fill;
		this.m_addInputButton.MinimumSize = new System.Drawing.Size(100, 22);
		this.m_addInputButton.Text = "Add tag";
		this.m_addInputButton.Name = "m_addInputButton";
		this.m_addInputButton.TabIndex = 6;
		// 
		// TagInputPropertyView
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.AutoSize = true;
		this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
		this.Controls.Add(this.m_layoutPanel);
		this.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
		this.Name = "InputPropertyView";
		this.Size = new System.Drawing.Size(210, 27);
		this.m_layoutPanel.ResumeLayout(false);
		this.m_layoutPanel.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}

    #endregion
  protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
  {
    base.HandleErrorsChangedCore(sender, e);
    // The content panel's background shows the error color while the property has errors, and
    // returns to its default once they clear.
    if (Property.HasErrors)
      m_propertyContent.BackColor = InfoPanel.ErrorBorderColor;
    else
      m_propertyContent.ResetBackColor();
  }

  #endregion Methods
}
