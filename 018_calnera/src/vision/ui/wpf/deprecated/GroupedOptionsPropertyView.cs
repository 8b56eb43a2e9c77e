/*
 * Shows one options property as a row holding an active-state checkbox, a name label, a drop-down
 * combo, a tool toggle and a hidden lock button. The combo is filled from the model's available
 * options, and picking an item in it writes the choice back to the model. Clicking the combo opens
 * a context menu that is built on first use. The menu lists the options under group headings, and
 * its items set the model's selection directly. Model changes arrive through
 * HandlePropertyChanged, which refreshes only the affected part, and a new option list drops the
 * cached menu so the next click rebuilds it.
 */
using calnera.analysis.ui.wpf;
using calnera.analysis.utils;
// using calnera.images.core.file; (no such namespace; nothing of it is used here)
using calnera.vision.ui.wpf;
using BrowserControls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace calnera.vision.ui.wpf.deprecated
{
  public class GroupedOptionsPropertyView<T> : PropertyView
  {
    /// <summary>
    /// Cached popup menu; null until the first click, and reset to null by UpdateAvailableOptions
    /// and DisposePropertyView.
    /// </summary>
    private ContextMenuStrip m_menu;
    private IContainer components;
    private TableLayoutPanel m_layoutPanel;
    private Label m_propertyLabel;
    private SafePopupComboBox m_propertyContent;
    /// <summary>
    /// Uses an as-cast, so this is null rather than throwing if Property holds some other model
    /// type.
    /// </summary>
    private calnera.analysis.ui.wpf.OptionsPropertyModel<T> OptionsProperty
    {
      get
      {
        return Property as calnera.analysis.ui.wpf.OptionsPropertyModel<T>;
      }
    }
    private CheckBox m_activeStateCheckBox;
    private CheckBox m_toolCheckBoxButton;
    private Button m_lockButton;
    public override int MinimumLabelWidth
    {
      get
      {
        // A hidden label counts as zero width, so an unnamed property claims no label column
        // space.
        return m_propertyLabel.Visible ? IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth) : 0;
      }
    }

    public override int LabelWidth
    {
      get
      {
        return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
      }

      set
      {
        // The getter reads this MinimumSize width back through IncreaseMinimumLabelWidth, pairing
        // with the Decrease call here.
        m_propertyLabel.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
      }
    }

    protected override CheckBox ActiveStatusCheckBox
    {
      get { return m_activeStateCheckBox; }
    }

    protected override CheckBox ToolCheckBox
    {
      get
      {
        return m_toolCheckBoxButton;
      }
    }

    public GroupedOptionsPropertyView(calnera.analysis.ui.wpf.OptionsPropertyModel<T> property)
        : base(property)
    {
        InitializeComponent();
    }

    public override void DisposePropertyView()
    {
        base.DisposePropertyView();

        if (m_menu != null)
        {
            m_menu.Dispose();
            // Clearing the field makes the next click build a new menu instead of showing a
            // disposed one.
            m_menu = null;
        }
    }

    private void m_propertyContent_Click(object sender, EventArgs e)
    {
        calnera.analysis.ui.wpf.OptionsPropertyModel<T> p = this.OptionsProperty;
        if (m_menu == null)
        {
            //init list
            m_menu = new ContextMenuStrip();
            m_menu.ShowCheckMargin = false;
            m_menu.ShowImageMargin = false;
            // GroupBy keeps groups in order of first appearance and items in their original order,
            // e.g. A(g1), B(g2), C(g1) gives a g1 heading with A and C, then a g2 heading with B.
            foreach (var group in p.AvailableTypedOptions.GroupBy(x => x.Group))
            {
                //add group title
                m_menu.Items.Add(new ToolStripMenuCategory(group.Key));
                //add actions in this group
                foreach (OptionItem<T> value in group)
                {
                    m_menu.Items.Add(new OptionMenuItem(value, p, value.Name));
                }
            }

            // Determine longest length of any item in the options for consistent good width.
            Size newSize = new Size(Int32.MaxValue, Int32.MaxValue);
            // Calculate width based on largest item
            int width = m_propertyContent.Width;
            foreach (var item in m_menu.Items.OfType<ToolStripMenuItem>())
            {
                // The unbounded proposed size lets each item report its natural width without
                // being clipped.
                var preferredItemSize = item.GetPreferredSize(newSize);
                width = Math.Max(width, preferredItemSize.Width);
            }
            // Set width of menu items
            foreach (var item in m_menu.Items.OfType<ToolStripMenuItem>())
            {
                // AutoSize must be off, or the item would size itself again and ignore the fixed
                // Width.
                item.AutoSize = false;
                item.Width = width;
            }
            // give menu width so category labels will also have it (no impact on other items as AutoSize was set to false already).
            m_menu.MinimumSize = new Size(width, 0);
        }//list now devloped
        // Highlighting is redone on every open, because the selection can change while the menu
        // stays cached.
        foreach (var option in m_menu.Items.OfType<OptionMenuItem>())
        {
            if (option.Value == p.SelectedTypedOption)
            {
                // color selected options in different color
                option.BackColor = Color.FromKnownColor(KnownColor.Highlight);
                option.ForeColor = Color.FromKnownColor(KnownColor.HighlightText);
            }
            else
            {
                option.BackColor = Color.FromKnownColor(KnownColor.Control);
                option.ForeColor = Color.FromKnownColor(KnownColor.ControlText);
            }
        }
        // open popup list
        m_menu.Show(m_propertyContent, 0, m_propertyContent.Height);
        m_menu.Focus();
    }

    private void m_propertyContent_SelectedIndexChanged(object sender, EventArgs e)
    {
      // When nothing is selected the as-cast yields null, and that null is written to the model as
      // its selection.
      OptionsProperty.SelectedTypedOption = m_propertyContent.SelectedItem as calnera.analysis.utils.OptionItem<T>;
    }

    protected override void PerformInitialization()
    {
      base.PerformInitialization();

      UpdateName();
      UpdateAvailableOptions();
      UpdateSelectedOption();
      UpdateTooltip();
      // ContentEnabled is applied here and again after every property change.
      m_propertyContent.Enabled = ContentEnabled;
    }

    protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
    {
      base.HandlePropertyChanged(e);

      switch (e.PropertyName)
      {
        case nameof(OptionsPropertyModel<T>.Name): UpdateName(); break;
        case nameof(OptionsPropertyModel<T>.AvailableTypedOptions): UpdateAvailableOptions(); break;
        case nameof(OptionsPropertyModel<T>.SelectedTypedOption): UpdateSelectedOption(); break;
        case nameof(OptionsPropertyModel<T>.Description): UpdateTooltip(); break;
      }
      // This runs for every property name, including names not matched above.
      m_propertyContent.Enabled = ContentEnabled;
    }

    private void UpdateName()
    {
      // A null or empty name hides the label, which in turn makes MinimumLabelWidth zero.
      if (string.IsNullOrEmpty(Property.Name))
      {
        m_propertyLabel.Visible = false;
      }
      else
      {
        m_propertyLabel.Visible = true;
        // Pad the name so there's some room between it and the control
        m_propertyLabel.Text = PropertyView.PrepareTextForLabel(Property.Name);
      }
    }

    private void UpdateAvailableOptions()
    {
        // also reset popup menu
        m_menu = null;
        // After the items are replaced, the combo's selection is set again from the model.
        m_propertyContent.Items.Clear();
        m_propertyContent.Items.AddRange(OptionsProperty.AvailableTypedOptions);
        UpdateSelectedOption();
    }

    private void UpdateSelectedOption()
    {
      m_propertyContent.SelectedItem = OptionsProperty.SelectedTypedOption;
    }

    private void UpdateTooltip()
    {
      SetToolTip(m_propertyLabel, Property.Description);
      // The label and the combo show the same description tooltip.
      SetToolTip(m_propertyContent, Property.Description);
    }

    protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
    {
      base.HandleErrorsChangedCore(sender, e);

      if (Property.HasErrors)
      {
        // Errors tint the combo; when they clear, ResetBackColor returns it to its default color.
        this.m_propertyContent.BackColor = InfoPanel.ErrorBorderColor;
      }
      else
      {
        this.m_propertyContent.ResetBackColor();
      }
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // The designer components are released only on an explicit dispose, not when called from a
      // finalizer.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
        m_lockButton = new System.Windows.Forms.Button();
        m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
        m_propertyLabel = new System.Windows.Forms.Label();
        m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
        m_propertyContent = new BrowserControls.SafePopupComboBox();
        m_layoutPanel.SuspendLayout();
        SuspendLayout();
        // 
        // m_layoutPanel
        // 
        m_layoutPanel.AutoSize = true;
        m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        m_layoutPanel.ColumnCount = 6;
        m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
        m_layoutPanel.Controls.Add(m_lockButton, 4, 0);
        m_layoutPanel.Controls.Add(m_toolCheckBoxButton, 3, 0);
        m_layoutPanel.Controls.Add(m_propertyLabel, 1, 0);
        m_layoutPanel.Controls.Add(m_activeStateCheckBox, 0, 0);
        m_layoutPanel.Controls.Add(m_propertyContent, 2, 0);
        m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        m_layoutPanel.Location = new System.Drawing.Point(0, 0);
        m_layoutPanel.Name = "m_layoutPanel";
        m_layoutPanel.RowCount = 1;
        m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
        m_layoutPanel.Size = new System.Drawing.Size(281, 27);
        m_layoutPanel.TabIndex = 0;
        // 
        // m_lockButton
        // 
        m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
        m_lockButton.Image = global::calnera.analysis.ui.Properties.Resources.Link;
        m_lockButton.Location = new System.Drawing.Point(253, 2);
        m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
        m_lockButton.MaximumSize = new System.Drawing.Size(22, 23);
        m_lockButton.MinimumSize = new System.Drawing.Size(22, 23);
        m_lockButton.Name = "m_lockButton";
        m_lockButton.Size = new System.Drawing.Size(22, 23);
        m_lockButton.TabIndex = 4;
        m_lockButton.UseVisualStyleBackColor = true;
        m_lockButton.Visible = false;
        // 
        // m_toolCheckBoxButton
        // 
        m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
        m_toolCheckBoxButton.AutoSize = true;
        m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
        m_toolCheckBoxButton.Image = global::calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
        m_toolCheckBoxButton.Location = new System.Drawing.Point(229, 2);
        m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
        m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
        m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
        m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
        m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
        m_toolCheckBoxButton.TabIndex = 3;
        m_toolCheckBoxButton.UseVisualStyleBackColor = true;
        // 
        // m_propertyLabel
        // 
        m_propertyLabel.AutoSize = true;
        m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
        m_propertyLabel.Location = new System.Drawing.Point(22, 0);
        m_propertyLabel.Name = "m_propertyLabel";
        m_propertyLabel.Size = new System.Drawing.Size(77, 27);
        m_propertyLabel.TabIndex = 1;
        m_propertyLabel.Text = "Property Name";
        m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // m_activeStateCheckBox
        // 
        m_activeStateCheckBox.AutoSize = true;
        m_activeStateCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
        m_activeStateCheckBox.Location = new System.Drawing.Point(3, 5);
        m_activeStateCheckBox.Margin = new System.Windows.Forms.Padding(3, 5, 0, 3);
        m_activeStateCheckBox.MaximumSize = new System.Drawing.Size(16, 0);
        m_activeStateCheckBox.Name = "m_activeStateCheckBox";
        m_activeStateCheckBox.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
        m_activeStateCheckBox.Size = new System.Drawing.Size(16, 19);
        m_activeStateCheckBox.TabIndex = 0;
        m_activeStateCheckBox.UseVisualStyleBackColor = true;
        // 
        // m_propertyContent
        // 
        m_propertyContent.Dock = DockStyle.Fill;
        m_propertyContent.DropDownControl = null;
        m_propertyContent.DropDownStyle = ComboBoxStyle.DropDownList;
        m_propertyContent.FormattingEnabled = true;
        m_propertyContent.Location = new System.Drawing.Point(105, 3);
        m_propertyContent.Name = "m_propertyContent";
        m_propertyContent.Size = new System.Drawing.Size(121, 21);
        m_propertyContent.TabIndex = 2;
        m_propertyContent.SelectedIndexChanged += new System.EventHandler(this.m_propertyContent_SelectedIndexChanged);
        m_propertyContent.Click += new System.EventHandler(this.m_propertyContent_Click);
        // 
        // GroupedOptionsPropertyView
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        Controls.Add(m_layoutPanel);
        Margin = new Padding(0);
        Name = "GroupedOptionsPropertyView";
        Size = new System.Drawing.Size(281, 27);
        m_layoutPanel.ResumeLayout(false);
        m_layoutPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

        #region SeparateClasses 
        private class OptionMenuItem : ToolStripMenuItem
        {
            //store attached value in menu item
            public OptionItem<T> Value;
            /// <summary>
            /// The lambda captures value and property, so clicking this item sets the model's
            /// selection without going through the combo; no image is given.
            /// </summary>
            public OptionMenuItem(OptionItem<T> value, OptionsPropertyModel<T> property, string name)
              : base(name,null, (object s, EventArgs e) =>
                 {
                     property.SelectedTypedOption = value;
                 }
              )
            {
                // Kept so the click handler can compare each item against the model's current
                // selection when highlighting.
                this.Value = value;
            }
        }
        #endregion
        #endregion
    }
}
