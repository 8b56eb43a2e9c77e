/*
 * A WinForms editor for a lower/upper intensity pair held in an IntensityRangePropertyModel, made
 * of two text boxes, a colour-scale range slider and legend labels. The user changes the model
 * through the slider, the text boxes, or a popup opened by double-clicking a legend label. Model
 * changes come back through HandlePropertyChanged, which refreshes only the affected controls. The
 * shared m_updatingUI flag is raised while the code writes to controls, so the handlers that this
 * triggers return at once instead of writing back to the model. The slider works in integer steps,
 * which ConvertToSliderValue and ConvertFromSliderValue map to and from the visible value range.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using SelectionRange = calnera.analysis.ui.wpf.SelectionRange;
using MessageBox = System.Windows.Forms.MessageBox;
using System.ComponentModel;
using System.Linq;

using calnera.analysis.ui.wpf;
using calnera.analysisui.settings;

using BrowserControls;

using Button = System.Windows.Forms.Button;
using Math = System.Math;

namespace calnera.vision.ui.wpf.deprecated
{
	public class IntensityRangePropertyView : PropertyView
	{
		private IntensityRangePropertyModel IntensityRangeProperty => Property as IntensityRangePropertyModel;

		/// <summary>
		/// Reports zero when UpdateName has hidden the label for an empty name, so a hidden label
		/// takes no width in column alignment.
		/// </summary>
		public override int MinimumLabelWidth => m_propertyLabel.Visible ? IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth) : 0;

		public override int LabelWidth
		{
			get
			{
				// The label's MinimumSize holds the width after DecreaseMinimumLabelWidth, so the
				// getter applies IncreaseMinimumLabelWidth to return the width in the caller's
				// terms.
				return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
			}
			set
			{
				m_propertyLabel.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
			}
		}

		protected override CheckBox ActiveStatusCheckBox => m_activeStateCheckBox;

		protected override CheckBox ToolCheckBox => m_toolCheckBoxButton;

		public IntensityRangePropertyView(IntensityRangePropertyModel property) : base(property)
		{
			InitializeComponent();
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);

			// The tool strip takes the new colour here so that it blends with the rest of the
			// view.
			m_rangeToolStrip.BackColor = BackColor;
		}

		/// <summary>
		/// Runs while a thumb is being dragged and only mirrors the converted values into the text
		/// boxes; the model is written in m_slider_RangeChanged.
		/// </summary>
		private void m_slider_RangeChanging(object sender, RangeEventArgs e)
		{
			if (m_updatingUI)
				return;

			m_updatingUI = true;

			var minimum = ConvertFromSliderValue(m_slider.LeftValue);
			var maximum = ConvertFromSliderValue(m_slider.RightValue);

			m_minimumTextBox.Text = IntensityRangeProperty.ToString(minimum);
			m_maximumTextBox.Text = IntensityRangeProperty.ToString(maximum);

			m_updatingUI = false;
		}

		private void m_slider_RangeChanged(object sender, RangeEventArgs e)
		{
			if (m_updatingUI)
				return;

			m_updatingProperty = true;

			// Only the thumb or thumbs flagged in the event are written, so moving one end leaves
			// the other model value as it is.
			if (e.Left)
			{
				IntensityRangeProperty.LowerValue = ConvertFromSliderValue(m_slider.LeftValue);
			}
			if (e.Right)
			{
				IntensityRangeProperty.UpperValue = ConvertFromSliderValue(m_slider.RightValue);
			}
			m_updatingProperty = false;

			// The text and tooltip are rebuilt from the model rather than from the slider, so the
			// boxes show the model's own string form.
			m_updatingUI = true;

			UpdateText();
			UpdateTooltip();

			m_updatingUI = false;
		}

		private void m_minimumTextBox_TextSubmitted(object sender, EventArgs e)
		{
			if (m_updatingUI)
				return;

			// If the LowerValueAsString setter throws, the finally block still clears
			// m_updatingProperty, valueChanged stays false, the exception propagates and the
			// slider is not moved.
			var valueChanged = false;
			try
			{
				m_updatingProperty = true;
				
				IntensityRangeProperty.LowerValueAsString = m_minimumTextBox.Text;
				valueChanged = true;
			}
			finally
			{
				m_updatingProperty = false;
			}

			if (valueChanged)
			{
				m_updatingUI = true;

				UpdateSliderValue();
				UpdateTooltip();

				m_updatingUI = false;
			}
		}

		private void m_maximumTextBox_TextSubmitted(object sender, EventArgs e)
		{
			if (m_updatingUI)
				return;

			var valueChanged = false;
			try
			{
				m_updatingProperty = true;
				
				IntensityRangeProperty.UpperValueAsString = m_maximumTextBox.Text;
				valueChanged = true;
			}
			finally
			{
				m_updatingProperty = false;
			}
			
			if (valueChanged)
			{
				m_updatingUI = true;

				UpdateSliderValue();
				UpdateTooltip();

				m_updatingUI = false;
			}
		}

		/// <summary>
		/// Maps a model value onto the slider's integer scale linearly. With visible 0..255 and
		/// slider 0..255, 100 gives 100; with UseG3Formatting, visible 0..1 and slider 0..100000,
		/// 0.25 gives 25000.
		/// </summary>
		protected double ConvertToSliderValue(double value)
		{
			var minimum = IntensityRangeProperty.VisibleMinimum ?? 0;
			var maximum = IntensityRangeProperty.VisibleMaximum ?? 1;
			var relativeValue = (value - minimum) / (maximum - minimum);

			return Math.Round(m_slider.Minimum + relativeValue * (m_slider.Maximum - m_slider.Minimum));
		}

		protected double ConvertFromSliderValue(int sliderValue)
		{
			var minimum = IntensityRangeProperty.VisibleMinimum ?? 0;
			var maximum = IntensityRangeProperty.VisibleMaximum ?? 1;
			// Casting to double keeps the division fractional: slider value 25000 of 0..100000
			// gives 0.25, which maps back to 0.25 on a 0..1 visible range.
			var relativeSliderValue = (sliderValue - m_slider.Minimum) / (double)(m_slider.Maximum - m_slider.Minimum);

			return minimum + relativeSliderValue * (maximum - minimum);
		}

		private void m_contextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			// The items are rebuilt on each opening so that their names and enabled states follow
			// the current commands; old items are disposed before the collection is cleared.
			foreach (var item in m_contextMenuStrip.Items.Cast<ToolStripItem>().ToArray())
				item.Dispose();
			m_contextMenuStrip.Items.Clear();

			m_contextMenuStrip.ShowCheckMargin = false;
			m_contextMenuStrip.ShowImageMargin = false;

			if (IntensityRangeProperty.CTFRangeCommands != null)
			{
				foreach (var command in IntensityRangeProperty.CTFRangeCommands)
				{
					// Each lambda captures its own command from the foreach variable, and
					// CanExecute(null) is read once, when the item is added.
					m_contextMenuStrip.Items.Add(command.Name, null, 
                        (s,a) => command.Execute(null))
						.Enabled = command.CanExecute(null);
				}
			}
		}

		protected const string PIXELTYPETARGET = "pixeltype";
		protected const string MINIMUMTARGET = "minimum";
		protected const string MAXIMUMTARGET = "maximum";

		private void m_minimumLabel_DoubleClick(object sender, EventArgs args)
		{
			ShowEditPopup(MINIMUMTARGET, IntensityRangeProperty.ToString(IntensityRangeProperty.VisibleMinimum ?? 0), m_minimumLabel.Bounds);
		}

		private void m_maximumLabel_DoubleClick(object sender, EventArgs args)
		{
			ShowEditPopup(MAXIMUMTARGET, IntensityRangeProperty.ToString(IntensityRangeProperty.VisibleMaximum ?? 1), m_maximumLabel.Bounds);
		}

		private void ShowEditPopup(string target, string text, Rectangle showArea)
		{
			EnterValueControl.ShowAsPopup(target, text, this, showArea, AssignRange);
		}

		/// <summary>
		/// Sets one end of the visible range from popup text. The new minimum must be at least
		/// Minimum and below the current visible maximum, and the new maximum at most Maximum and
		/// above the visible minimum. With visible 0..255, entering 300 as minimum is refused
		/// because 300 &gt;= 255.
		/// </summary>
		protected virtual void AssignRange(string target, string text)
		{
			if (!DoublePropertyModelBase.TryParse(text, out var newValue))
			{
				MessageBox.Show("The value you entered is not a valid number.", "Error");
				return;
			}

			var (minimum, maximum) = (IntensityRangeProperty.VisibleMinimum ?? 0, IntensityRangeProperty.VisibleMaximum ?? 1);
			if (target == MINIMUMTARGET)
			{
				if (newValue < IntensityRangeProperty.Minimum)
				{
					MessageBox.Show($"The entered value must be larger than or equals to {IntensityRangeProperty.Minimum}.", "Invalid Input");
					return;
				}
				if (newValue >= maximum)
				{
					MessageBox.Show($"The entered value must be smaller than {maximum}.", "Invalid Input");
					return;
				}
				IntensityRangeProperty.UpdateCTFRange(IntensityRangeProperty, newValue, maximum);
			}
			else if (target == MAXIMUMTARGET)
			{
				if (newValue > IntensityRangeProperty.Maximum)
				{
					MessageBox.Show($"The entered value must be smaller than or equals to {IntensityRangeProperty.Maximum}.", "Invalid Input");
					return;
				}
				if (newValue <= minimum)
				{
					MessageBox.Show($"The entered value must be larger than {minimum}.", "Invalid Input");
					return;
				}
				IntensityRangeProperty.UpdateCTFRange(IntensityRangeProperty, minimum, newValue);
			}
		}

		private void m_ButtonVisibleChanged(object sender, EventArgs e)
		{
			var button = sender as Control;
			// A hidden button's column is fixed at width 0 so that it leaves no gap, and it
			// returns to AutoSize when the button is shown again.
			var columnIndex = m_layoutPanel.GetColumn(sender as Control);

			if (button.Visible)
			{
				m_layoutPanel.ColumnStyles[columnIndex].SizeType = SizeType.AutoSize;
			}
			else
			{
				m_layoutPanel.ColumnStyles[columnIndex].SizeType = SizeType.Absolute;
				m_layoutPanel.ColumnStyles[columnIndex].Width = 0;
			}
		}

		protected override void PerformInitialization()
		{
			base.PerformInitialization();

			UpdateName();
			UpdateText();
			UpdateSliderRange();
			UpdateSliderValue();
			UpdateTooltip();

			m_minimumTextBox.Enabled = ContentEnabled;
			m_maximumTextBox.Enabled = ContentEnabled;
			m_slider.Enabled = ContentEnabled;

			// The menu is built once during initialization, so its items exist before it is first
			// opened.
			m_contextMenuStrip_Opening(null, new CancelEventArgs());
			m_contextMenuStrip_Opening(null,null);

		}
		protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
		{
			base.HandlePropertyChanged(e);

			switch (e.PropertyName)
			{
				case nameof(Property.Name):
					UpdateName();
					break;
				case nameof(IntensityRangeProperty.SelectionRange):
				case nameof(IntensityRangeProperty.VisibleMinimum):
				case nameof(IntensityRangeProperty.VisibleMaximum):
				case nameof(IntensityRangeProperty.Gradient):
				case nameof(IntensityRangeProperty.Histogram):
				case nameof(IntensityRangeProperty.UseG3Formatting):
					UpdateSliderRange();
					UpdateSliderValue();
					break;
				case nameof(IntensityRangeProperty.LowerValueAsString):
				case nameof(IntensityRangeProperty.UpperValueAsString):
					UpdateText();
					break;
				case nameof(IntensityRangeProperty.LowerValue):
				case nameof(IntensityRangeProperty.UpperValue):
					UpdateSliderValue();
					break;
				case nameof(IntensityRangeProperty.Description):
					UpdateTooltip();
					break;
			}

			// Enabled state is refreshed after every property change, whatever its name.
			m_minimumTextBox.Enabled = ContentEnabled;
			m_maximumTextBox.Enabled = ContentEnabled;
			m_slider.Enabled = ContentEnabled;
		}

		private void UpdateName()
		{
			if (string.IsNullOrEmpty(Property.Name))
			{
				m_propertyLabel.Visible = false;
			}
			else
			{
				m_propertyLabel.Visible = true;
				m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
			}
		}

		private void UpdateText()
		{
			m_minimumTextBox.Text = IntensityRangeProperty.LowerValueAsString;
			m_maximumTextBox.Text = IntensityRangeProperty.UpperValueAsString;
		}

		private void UpdateSliderValue()
		{
			// Values outside the visible range are clamped to the slider ends: with visible
			// 0..255, a lower value of -5 converts to -5 and is shown at 0.
			m_slider.LeftValue = (int)Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, ConvertToSliderValue(IntensityRangeProperty.LowerValue)));
			m_slider.RightValue = (int)Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, ConvertToSliderValue(IntensityRangeProperty.UpperValue)));
		}

		private void UpdateSliderRange()
		{
			m_minimumLabel.Text = IntensityRangeProperty.ToString(IntensityRangeProperty.VisibleMinimum ?? 0);
			m_maximumLabel.Text = IntensityRangeProperty.ToString(IntensityRangeProperty.VisibleMaximum ?? 1);

			if (IntensityRangeProperty.UseG3Formatting)
			{
				m_slider.Minimum = 0;
				m_slider.Maximum = 100000;
			}
			else
			{
				m_slider.Minimum = 0;
				// Without UseG3Formatting the slider has one step per unit of visible span, capped
				// at 100000 and truncated by the cast, so a span of 10.5 gives 10 steps.
				m_slider.Maximum = (int)Math.Min(100000, (IntensityRangeProperty.VisibleMaximum ?? 1) - (IntensityRangeProperty.VisibleMinimum ?? 0));
			}

			// Ticks are placed every tenth of the step count, so a 255-step slider gets a tick
			// every 25 steps.
			m_slider.TickFrequency = m_slider.TickLargeFrequency = (m_slider.Maximum - m_slider.Minimum) / 10;
			m_slider.ColorScaleProvider = IntensityRangeProperty.Gradient;

			m_slider.MinimumValue = IntensityRangeProperty.VisibleMinimum ?? 0;
			m_slider.MaximumValue = IntensityRangeProperty.VisibleMaximum ?? 1;
			m_slider.Histogram = IntensityRangeProperty.Histogram;
			m_slider.RangeVisualizationInTrack = IntensityRangeProperty.SelectionRange == SelectionRange.Outside 
				? SliderControl.RangeVisualizationType.OutsideRange 
				: SliderControl.RangeVisualizationType.InRange;
		}

		private void UpdateTooltip()
		{
			SetToolTip(m_propertyLabel, Property.Description);
			SetToolTip(m_minimumTextBox, Property.Description);
			SetToolTip(m_maximumTextBox, Property.Description);
			SetToolTip(m_slider, Property.Description);
		}

		protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
		{
			base.HandleErrorsChangedCore(sender, e);

			if (Property.HasErrors)
			{
				// Both text boxes are marked together, because the errors are read from the
				// property as a whole.
				m_minimumTextBox.BackColor = InfoPanel.ErrorBorderColor;
				m_maximumTextBox.BackColor = InfoPanel.ErrorBorderColor;
			}
			else
			{
				m_minimumTextBox.ResetBackColor();
				m_maximumTextBox.ResetBackColor();
			}
		}

		#region Windows Forms Designer
		#pragma warning disable
		//// <summary> Required designer variable. </summary>
		private System.ComponentModel.IContainer components;

		//// <summary> Clean up any resources being used. </summary>
		protected override void Dispose(bool disposing)
		{
			// The components container owns the context menu strip created with it, so disposing
			// it releases the menu as well.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		TableLayoutPanel m_layoutPanel;

		Label m_propertyLabel;
		protected ColorScaleSlider m_slider;
		ContextMenuStrip m_contextMenuStrip;
		CheckBox m_activeStateCheckBox;
		Label m_dividerLabel;
		AutoSubmitTextBox m_maximumTextBox;
		CheckBox m_toolCheckBoxButton;
		Button m_lockButton;
		AutoSubmitTextBox m_minimumTextBox;
		Panel legendPanel;
		Label m_minimumLabel;
		Label m_maximumLabel;
		/// <summary>
		/// Hosts m_rangeButton, whose drop-down is m_contextMenuStrip; the slider, the legend panel
		/// and both legend labels use the same menu as their context menu.
		/// </summary>
		PlainColorToolStrip m_rangeToolStrip;
		ToolStripDropDownButton m_rangeButton;

		/// <summary>
		/// Lays the controls out in a three-row table: the header row holds the check box, name
		/// label, text boxes and buttons, the slider spans seven columns below it, and the legend
		/// labels sit in the bottom row. PerformInitialization later replaces the text, slider
		/// range, values and histogram set here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.m_rangeToolStrip = new BrowserControls.PlainColorToolStrip();
			this.m_rangeButton = new System.Windows.Forms.ToolStripDropDownButton();
			this.m_contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
			this.m_propertyLabel = new System.Windows.Forms.Label();
			this.m_minimumTextBox = new calnera.analysisui.settings.AutoSubmitTextBox();
			this.m_dividerLabel = new System.Windows.Forms.Label();
			this.m_maximumTextBox = new calnera.analysisui.settings.AutoSubmitTextBox();
			this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
			this.m_lockButton = new System.Windows.Forms.Button();
			this.legendPanel = new System.Windows.Forms.Panel();
			this.m_minimumLabel = new System.Windows.Forms.Label();
			this.m_maximumLabel = new System.Windows.Forms.Label();
			this.m_slider = new calnera.vision.ui.wpf.deprecated.ColorScaleSlider();
			this.m_layoutPanel.SuspendLayout();
			this.m_rangeToolStrip.SuspendLayout();
			this.legendPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_layoutPanel
			// 
			this.m_layoutPanel.AutoSize = true;
			this.m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_layoutPanel.ColumnCount = 9;
			this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 3F));
			this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 3F));
			this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.m_layoutPanel.Controls.Add(this.m_rangeToolStrip, 1, 1);
			this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
			this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
			this.m_layoutPanel.Controls.Add(this.m_minimumTextBox, 3, 0);
			this.m_layoutPanel.Controls.Add(this.m_dividerLabel, 4, 0);
			this.m_layoutPanel.Controls.Add(this.m_maximumTextBox, 5, 0);
			this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 6, 0);
			this.m_layoutPanel.Controls.Add(this.m_lockButton, 7, 0);
			this.m_layoutPanel.Controls.Add(this.legendPanel, 3, 2);
			this.m_layoutPanel.Controls.Add(this.m_slider, 2, 1);
			this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
			this.m_layoutPanel.Name = "m_layoutPanel";
			this.m_layoutPanel.RowCount = 3;
			this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
			this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 14F));
			this.m_layoutPanel.Size = new System.Drawing.Size(221, 75);
			this.m_layoutPanel.TabIndex = 0;
			// 
			// m_rangeToolStrip
			// 
			this.m_rangeToolStrip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_rangeToolStrip.BackColor = System.Drawing.SystemColors.Control;
			this.m_rangeToolStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.m_rangeToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.m_rangeToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_rangeButton});
			this.m_rangeToolStrip.Location = new System.Drawing.Point(25, 42);
			this.m_rangeToolStrip.Margin = new System.Windows.Forms.Padding(6, 8, 0, 0);
			this.m_rangeToolStrip.Name = "m_rangeToolStrip";
			this.m_rangeToolStrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
			this.m_layoutPanel.SetRowSpan(this.m_rangeToolStrip, 2);
			this.m_rangeToolStrip.Size = new System.Drawing.Size(72, 25);
			this.m_rangeToolStrip.TabIndex = 7;
			this.m_rangeToolStrip.Text = "browserToolStrip1";
			// 
			// m_rangeButton
			// 
			this.m_rangeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_rangeButton.DropDown = this.m_contextMenuStrip;
			this.m_rangeButton.Image = global::calnera.analysis.ui.Properties.Resources.CTFRangeButton;
			this.m_rangeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_rangeButton.Name = "m_rangeButton";
			this.m_rangeButton.Size = new System.Drawing.Size(29, 22);
			this.m_rangeButton.Text = "Range";
			this.m_rangeButton.ToolTipText = "Select the visible range for the slider.";
			// 
			// m_contextMenuStrip
			// 
			this.m_contextMenuStrip.Name = "m_contextMenuStrip";
			this.m_contextMenuStrip.OwnerItem = this.m_rangeButton;
			this.m_contextMenuStrip.Size = new System.Drawing.Size(61, 4);
			this.m_contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.m_contextMenuStrip_Opening);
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
			this.m_layoutPanel.SetColumnSpan(this.m_propertyLabel, 2);
			this.m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_propertyLabel.Location = new System.Drawing.Point(22, 0);
			this.m_propertyLabel.Name = "m_propertyLabel";
			this.m_propertyLabel.Size = new System.Drawing.Size(75, 27);
			this.m_propertyLabel.TabIndex = 1;
			this.m_propertyLabel.Text = "Property Label";
			this.m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_minimumTextBox
			// 
			this.m_minimumTextBox.AcceptsReturn = true;
			this.m_minimumTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_minimumTextBox.Location = new System.Drawing.Point(103, 3);
			this.m_minimumTextBox.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
			this.m_minimumTextBox.MaximumSize = new System.Drawing.Size(0, 21);
			this.m_minimumTextBox.MinimumSize = new System.Drawing.Size(4, 21);
			this.m_minimumTextBox.Name = "m_minimumTextBox";
			this.m_minimumTextBox.Size = new System.Drawing.Size(26, 21);
			this.m_minimumTextBox.TabIndex = 2;
			this.m_minimumTextBox.Text = "50";
			this.m_minimumTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.m_minimumTextBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
			this.m_minimumTextBox.TextSubmitted += new System.EventHandler(this.m_minimumTextBox_TextSubmitted);
			// 
			// m_dividerLabel
			// 
			this.m_dividerLabel.AutoSize = true;
			this.m_dividerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_dividerLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.m_dividerLabel.Location = new System.Drawing.Point(129, 0);
			this.m_dividerLabel.Margin = new System.Windows.Forms.Padding(0);
			this.m_dividerLabel.Name = "m_dividerLabel";
			this.m_dividerLabel.Size = new System.Drawing.Size(12, 27);
			this.m_dividerLabel.TabIndex = 3;
			this.m_dividerLabel.Text = "–";
			this.m_dividerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_maximumTextBox
			// 
			this.m_maximumTextBox.AcceptsReturn = true;
			this.m_maximumTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_maximumTextBox.Location = new System.Drawing.Point(141, 3);
			this.m_maximumTextBox.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
			this.m_maximumTextBox.MaximumSize = new System.Drawing.Size(0, 21);
			this.m_maximumTextBox.MinimumSize = new System.Drawing.Size(4, 21);
			this.m_maximumTextBox.Name = "m_maximumTextBox";
			this.m_maximumTextBox.Size = new System.Drawing.Size(26, 21);
			this.m_maximumTextBox.TabIndex = 4;
			this.m_maximumTextBox.Text = "75 ";
			this.m_maximumTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.m_maximumTextBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
			this.m_maximumTextBox.TextSubmitted += new System.EventHandler(this.m_maximumTextBox_TextSubmitted);
			// 
			// m_toolCheckBoxButton
			// 
			this.m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
			this.m_toolCheckBoxButton.AutoSize = true;
			this.m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_toolCheckBoxButton.Image = global::calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
			this.m_toolCheckBoxButton.Location = new System.Drawing.Point(170, 2);
			this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
			this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
			this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
			this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
			this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
			this.m_toolCheckBoxButton.TabIndex = 5;
			this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
			this.m_toolCheckBoxButton.VisibleChanged += new System.EventHandler(this.m_ButtonVisibleChanged);
			// 
			// m_lockButton
			// 
			this.m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_lockButton.Image = global::calnera.analysis.ui.Properties.Resources.Link;
			this.m_lockButton.Location = new System.Drawing.Point(194, 2);
			this.m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
			this.m_lockButton.MaximumSize = new System.Drawing.Size(22, 23);
			this.m_lockButton.MinimumSize = new System.Drawing.Size(22, 23);
			this.m_lockButton.Name = "m_lockButton";
			this.m_lockButton.Size = new System.Drawing.Size(22, 23);
			this.m_lockButton.TabIndex = 6;
			this.m_lockButton.UseVisualStyleBackColor = true;
			this.m_lockButton.VisibleChanged += new System.EventHandler(this.m_ButtonVisibleChanged);
            this.m_lockButton.Visible = false;
			// 
			// legendPanel
			// 
			this.m_layoutPanel.SetColumnSpan(this.legendPanel, 6);
			this.legendPanel.ContextMenuStrip = this.m_contextMenuStrip;
			this.legendPanel.Controls.Add(this.m_minimumLabel);
			this.legendPanel.Controls.Add(this.m_maximumLabel);
			this.legendPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.legendPanel.Location = new System.Drawing.Point(100, 61);
			this.legendPanel.Margin = new System.Windows.Forms.Padding(0);
			this.legendPanel.Name = "legendPanel";
			this.legendPanel.Size = new System.Drawing.Size(121, 14);
			this.legendPanel.TabIndex = 9;
			// 
			// m_minimumLabel
			// 
			this.m_minimumLabel.AutoSize = true;
			this.m_minimumLabel.ContextMenuStrip = this.m_contextMenuStrip;
			this.m_minimumLabel.Dock = System.Windows.Forms.DockStyle.Left;
			this.m_minimumLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.m_minimumLabel.Location = new System.Drawing.Point(0, 0);
			this.m_minimumLabel.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.m_minimumLabel.Name = "m_minimumLabel";
			this.m_minimumLabel.Size = new System.Drawing.Size(13, 13);
			this.m_minimumLabel.TabIndex = 0;
			this.m_minimumLabel.Text = "0";
			this.m_minimumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_minimumLabel.DoubleClick += new System.EventHandler(this.m_minimumLabel_DoubleClick);
			// 
			// m_maximumLabel
			// 
			this.m_maximumLabel.AutoSize = true;
			this.m_maximumLabel.ContextMenuStrip = this.m_contextMenuStrip;
			this.m_maximumLabel.Dock = System.Windows.Forms.DockStyle.Right;
			this.m_maximumLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.m_maximumLabel.Location = new System.Drawing.Point(94, 0);
			this.m_maximumLabel.Margin = new System.Windows.Forms.Padding(0);
			this.m_maximumLabel.Name = "m_maximumLabel";
			this.m_maximumLabel.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.m_maximumLabel.Size = new System.Drawing.Size(27, 13);
			this.m_maximumLabel.TabIndex = 1;
			this.m_maximumLabel.Text = "255";
			this.m_maximumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_maximumLabel.DoubleClick += new System.EventHandler(this.m_maximumLabel_DoubleClick);
			// 
			// m_slider
			// 
			this.m_slider.AutoSize = true;
			this.m_slider.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_slider.ColorScaleProvider = null;
			this.m_layoutPanel.SetColumnSpan(this.m_slider, 7);
			this.m_slider.ContextMenuStrip = this.m_contextMenuStrip;
			this.m_slider.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_slider.Font = new System.Drawing.Font("Segoe UI", 7F);
			this.m_slider.Histogram = new ulong[] {
        ((ulong)(1u)),
        ((ulong)(2u)),
        ((ulong)(4u)),
        ((ulong)(7u)),
        ((ulong)(10u)),
        ((ulong)(7u)),
        ((ulong)(4u)),
        ((ulong)(2u)),
        ((ulong)(1u))};
			this.m_slider.IsEditEnabled = false;
			this.m_slider.LeftValue = 100;
			this.m_slider.Location = new System.Drawing.Point(97, 27);
			this.m_slider.Margin = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.m_slider.Maximum = 255;
			this.m_slider.MaximumValue = 0;
			this.m_slider.MinimumSize = new System.Drawing.Size(0, 50);
			this.m_slider.MinimumValue = 0;
			this.m_slider.Name = "m_slider";
			this.m_slider.RangeColor = System.Drawing.SystemColors.ControlLight;
			this.m_slider.RangeStyle = BrowserControls.SliderControl.RangeSliderStyle.Single;
			this.m_slider.RightValue = 155;
			this.m_slider.Size = new System.Drawing.Size(122, 50);
			this.m_slider.TabIndex = 8;
			this.m_slider.TickFrequency = 26;
			this.m_slider.TickLargeFrequency = 26;
			this.m_slider.TickStyle = System.Windows.Forms.TickStyle.None;
			this.m_slider.TrackGradientStartColor = System.Drawing.SystemColors.ButtonHighlight;
			this.m_slider.TrackGradientStopColor = System.Drawing.Color.Black;
			this.m_slider.TrackHighlightColor = System.Drawing.SystemColors.ButtonShadow;
			this.m_slider.TrackShadowColor = System.Drawing.SystemColors.ButtonShadow;
			this.m_slider.Type = BrowserControls.SliderControl.SliderType.Range;
			this.m_slider.Value = 128;
			this.m_slider.ValueLockedInRange = false;
			this.m_slider.ValueToLabelConversion = null;
			this.m_slider.RangeChanged += new System.EventHandler<BrowserControls.RangeEventArgs>(this.m_slider_RangeChanged);
			this.m_slider.RangeChanging += new System.EventHandler<BrowserControls.RangeEventArgs>(this.m_slider_RangeChanging);
			// 
			// IntensityRangePropertyView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.m_layoutPanel);
			this.Name = "IntensityRangePropertyView";
			this.Size = new System.Drawing.Size(221, 75);
			this.m_layoutPanel.ResumeLayout(false);
			this.m_layoutPanel.PerformLayout();
			this.m_rangeToolStrip.ResumeLayout(false);
			this.m_rangeToolStrip.PerformLayout();
			this.legendPanel.ResumeLayout(false);
			this.legendPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#pragma warning restore
		#endregion
	}
}
