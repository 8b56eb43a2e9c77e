/*
 * Lets the user pick an ARGB colour with four 0–255 sliders or by clicking and dragging on a
 * colour-bar image, and raises ColorChanged on each change. The Color setter pushes its value into
 * the sliders, and slider events rebuild m_color. Colour-bar picks keep the current alpha and go
 * through the setter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using BrowserControls;

#nullable enable

namespace Colocalization.palette
{
	public class ColorPickerDialog : Form
	{
		private Color m_color;
		/// <summary>
		/// True between mouse down and mouse up on the colour bar, so mouse moves pick colours only
		/// while the user is dragging.
		/// </summary>
		private bool m_updateFromColorbar = false;
		private bool m_suspendUpdate = false;

		private IContainer? components = null;
		private TableLayoutPanel m_contentPanel = null!;
		private Panel m_colorPanel = null!;
		private SliderControl m_sliderRed = null!;
		private SliderControl m_sliderOpacity = null!;
		private SliderControl m_sliderGreen = null!;
		private SliderControl m_sliderBlue = null!;

		public ColorPickerDialog()
		{
			InitializeComponent();

			m_updateFromColorbar = false;
			m_suspendUpdate = false;

			// m_color starts as Color.Empty, which differs from Red, so the setter runs and syncs
			// the sliders; the opacity slider moves from its designer value of 128 to 255.
			Color = Color.Red;
		}

		public Color Color
		{
			get => m_color;
			set
			{
				if (m_color == value)
				{
					return;
				}

				m_color = value;

				// The guard makes the slider events raised by these assignments return early, so
				// ColorChanged fires once instead of once per slider.
				m_suspendUpdate = true;
				m_sliderRed.Value = m_color.R;
				m_sliderGreen.Value = m_color.G;
				m_sliderBlue.Value = m_color.B;
				m_sliderOpacity.Value = m_color.A;
				m_suspendUpdate = false;

				ColorChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler? ColorChanged;

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// Otherwise to small in size (in ClientSize) - add space for the window boarder:
			Size surface = m_contentPanel.GetPreferredSize(ClientSize);

			surface.Width += 6;
			surface.Height += 6;

			ClientSize = surface;
		}

		private void UpdateFromSliders()
		{
			int red = m_sliderRed.Value;
			int green = m_sliderGreen.Value;
			int blue = m_sliderBlue.Value;
			int alpha = m_sliderOpacity.Value;

			// Writes the field rather than the property so the slider values are not pushed back
			// into the sliders.
			m_color = Color.FromArgb(alpha, red, green, blue);

			ColorChanged?.Invoke(this, EventArgs.Empty);
		}

		private void UpdateFromColorbar(Point location)
		{
			// Colors on colorbar are only RGB, no transparency, so set Alpha value from Opacity slider:

			Bitmap? bitmap = m_colorPanel.BackgroundImage as Bitmap;
			if (bitmap is null)
			{
				return;
			}

			// Dragging past the panel edge reports locations outside the bitmap; those locations
			// are ignored rather than passed to GetPixel.
			if (location.X < 0 || location.X >= bitmap.Width || location.Y < 0 || location.Y >= bitmap.Height)
			{
				return;
			}

			Color rgb = bitmap.GetPixel(location.X, location.Y);

			// Get opacity as is from slider:
			Color = Color.FromArgb(m_color.A, rgb);
		}

		private void HandleValueChanged(object? sender, EventArgs e)
		{
			if (m_suspendUpdate)
			{
				return;
			}

			UpdateFromSliders();
		}

		private void HandleValueChanging(object? sender, EventArgs e)
		{
			if (m_suspendUpdate)
			{
				return;
			}

			UpdateFromSliders();
		}

		private void HandleColorbarMouseDown(object? sender, MouseEventArgs e)
		{
			m_updateFromColorbar = true;
			UpdateFromColorbar(e.Location);
		}

		private void HandleColorbarMouseUp(object? sender, MouseEventArgs e)
		{
			m_updateFromColorbar = false;
		}

		private void HandleColorbarMouse(object? sender, MouseEventArgs e)
		{
			if (m_updateFromColorbar)
			{
				UpdateFromColorbar(e.Location);
			}
		}

		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			ContextHelpProvider.ShowHelp(6000);
			hevent.Handled = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds a two-column, five-row table: labels in column 0, sliders in column 1, and the
		/// colour bar spanning both columns in the last row. Each slider covers 0–255, and both its
		/// ValueChanged and ValueChanging events lead to UpdateFromSliders.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			m_sliderRed = new SliderControl();
			m_contentPanel = new TableLayoutPanel();
			m_sliderGreen = new SliderControl();
			m_sliderBlue = new SliderControl();
			m_sliderOpacity = new SliderControl();
			m_colorPanel = new Panel();
			Label label1 = new Label();
			Label label2 = new Label();
			Label label3 = new Label();
			Label label4 = new Label();
			m_contentPanel.SuspendLayout();
			SuspendLayout();
			//
			// label1
			//
			label1.Anchor = AnchorStyles.Left;
			label1.AutoSize = true;
			label1.Location = new Point(3, 2);
			label1.Name = "label1";
			label1.Size = new Size(30, 13);
			label1.TabIndex = 20;
			label1.Text = "Red:";
			//
			// label2
			//
			label2.Anchor = AnchorStyles.Left;
			label2.AutoSize = true;
			label2.Location = new Point(3, 20);
			label2.Name = "label2";
			label2.Size = new Size(39, 13);
			label2.TabIndex = 20;
			label2.Text = "Green:";
			//
			// label3
			//
			label3.Anchor = AnchorStyles.Left;
			label3.AutoSize = true;
			label3.Location = new Point(3, 38);
			label3.Name = "label3";
			label3.Size = new Size(31, 13);
			label3.TabIndex = 20;
			label3.Text = "Blue:";
			//
			// label4
			//
			label4.Anchor = AnchorStyles.Left;
			label4.AutoSize = true;
			label4.Location = new Point(3, 56);
			label4.Name = "label4";
			label4.Size = new Size(46, 13);
			label4.TabIndex = 20;
			label4.Text = "Opacity:";
			//
			// m_sliderRed
			//
			m_sliderRed.Anchor = AnchorStyles.Left;
			m_sliderRed.Font = new Font("Tahoma", 8.25F);
			m_sliderRed.IsEditEnabled = true;
			m_sliderRed.LeftValue = 0;
			m_sliderRed.Location = new Point(55, 3);
			m_sliderRed.Maximum = 255;
			m_sliderRed.Name = "m_sliderRed";
			m_sliderRed.RangeColor = Color.LightGreen;
			m_sliderRed.RangeStyle = SliderControl.RangeSliderStyle.SmallTicks;
			m_sliderRed.RightValue = 255;
			m_sliderRed.Size = new Size(278, 12);
			m_sliderRed.SmallChange = 10;
			m_sliderRed.TabIndex = 19;
			m_sliderRed.TickFrequency = 255;
			m_sliderRed.TickLabelColor = SystemColors.ControlDarkDark;
			m_sliderRed.TickLabelPosition = SliderControl.TickLabelPositionStyle.TopLeft;
			m_sliderRed.TickLargeFrequency = 255;
			m_sliderRed.TickStyle = TickStyle.None;
			m_sliderRed.TrackGradientStartColor = Color.Black;
			m_sliderRed.TrackGradientStopColor = Color.Red;
			m_sliderRed.Value = 255;
			m_sliderRed.ValueLabelSpacing = 5;
			m_sliderRed.ValueStyle = SliderControl.ValueSliderStyle.Knob;
			m_sliderRed.ValueToLabelConversion = null;
			m_sliderRed.ValueChanged += new EventHandler(HandleValueChanged);
			m_sliderRed.ValueChanging += new EventHandler(HandleValueChanging);

			m_contentPanel.AutoSize = true;
			m_contentPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_contentPanel.ColumnCount = 2;
			m_contentPanel.ColumnStyles.Add(new ColumnStyle());
			m_contentPanel.ColumnStyles.Add(new ColumnStyle());
			m_contentPanel.Controls.Add(m_sliderRed, 1, 0);
			m_contentPanel.Controls.Add(m_sliderGreen, 1, 1);
			m_contentPanel.Controls.Add(m_sliderBlue, 1, 2);
			m_contentPanel.Controls.Add(m_sliderOpacity, 1, 3);
			m_contentPanel.Controls.Add(label1, 0, 0);
			m_contentPanel.Controls.Add(label2, 0, 1);
			m_contentPanel.Controls.Add(label3, 0, 2);
			m_contentPanel.Controls.Add(label4, 0, 3);
			m_contentPanel.Controls.Add(m_colorPanel, 0, 4);
			m_contentPanel.Location = new Point(3, 3);
			m_contentPanel.Name = "m_contentPanel";
			m_contentPanel.RowCount = 5;
			m_contentPanel.RowStyles.Add(new RowStyle());
			m_contentPanel.RowStyles.Add(new RowStyle());
			m_contentPanel.RowStyles.Add(new RowStyle());
			m_contentPanel.RowStyles.Add(new RowStyle());
			m_contentPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 38.0F));
			m_contentPanel.Size = new Size(338, 110);
			m_contentPanel.TabIndex = 20;
			//
			// m_sliderGreen
			//
			m_sliderGreen.Anchor = AnchorStyles.Left;
			m_sliderGreen.Font = new Font("Tahoma", 8.25F);
			m_sliderGreen.IsEditEnabled = true;
			m_sliderGreen.LeftValue = 0;
			m_sliderGreen.Location = new Point(55, 21);
			m_sliderGreen.Maximum = 255;
			m_sliderGreen.Name = "m_sliderGreen";
			m_sliderGreen.RangeColor = Color.LightGreen;
			m_sliderGreen.RangeStyle = SliderControl.RangeSliderStyle.SmallTicks;
			m_sliderGreen.RightValue = 255;
			m_sliderGreen.Size = new Size(278, 12);
			m_sliderGreen.SmallChange = 10;
			m_sliderGreen.TabIndex = 21;
			m_sliderGreen.TickFrequency = 255;
			m_sliderGreen.TickLabelColor = SystemColors.ControlDarkDark;
			m_sliderGreen.TickLabelPosition = SliderControl.TickLabelPositionStyle.TopLeft;
			m_sliderGreen.TickLargeFrequency = 255;
			m_sliderGreen.TickStyle = TickStyle.None;
			m_sliderGreen.TrackGradientStartColor = Color.Black;
			m_sliderGreen.TrackGradientStopColor = Color.Lime;
			m_sliderGreen.Value = 0;
			m_sliderGreen.ValueLabelSpacing = 5;
			m_sliderGreen.ValueStyle = SliderControl.ValueSliderStyle.Knob;
			m_sliderGreen.ValueToLabelConversion = null;
			m_sliderGreen.ValueChanged += new EventHandler(HandleValueChanged);
			m_sliderGreen.ValueChanging += new EventHandler(HandleValueChanging);

			m_sliderBlue.Anchor = AnchorStyles.Left;
			m_sliderBlue.Font = new Font("Tahoma", 8.25F);
			m_sliderBlue.IsEditEnabled = true;
			m_sliderBlue.LeftValue = 0;
			m_sliderBlue.Location = new Point(55, 39);
			m_sliderBlue.Maximum = 255;
			m_sliderBlue.Name = "m_sliderBlue";
			m_sliderBlue.RangeColor = Color.LightGreen;
			m_sliderBlue.RangeStyle = SliderControl.RangeSliderStyle.SmallTicks;
			m_sliderBlue.RightValue = 255;
			m_sliderBlue.Size = new Size(278, 12);
			m_sliderBlue.SmallChange = 10;
			m_sliderBlue.TabIndex = 22;
			m_sliderBlue.TickFrequency = 255;
			m_sliderBlue.TickLabelColor = SystemColors.ControlDarkDark;
			m_sliderBlue.TickLabelPosition = SliderControl.TickLabelPositionStyle.TopLeft;
			m_sliderBlue.TickLargeFrequency = 255;
			m_sliderBlue.TickStyle = TickStyle.None;
			m_sliderBlue.TrackGradientStartColor = Color.Black;
			m_sliderBlue.TrackGradientStopColor = Color.Blue;
			m_sliderBlue.Value = 0;
			m_sliderBlue.ValueLabelSpacing = 5;
			m_sliderBlue.ValueStyle = SliderControl.ValueSliderStyle.Knob;
			m_sliderBlue.ValueToLabelConversion = null;
			m_sliderBlue.ValueChanged += new EventHandler(HandleValueChanged);
			m_sliderBlue.ValueChanging += new EventHandler(HandleValueChanging);

			m_sliderOpacity.Anchor = AnchorStyles.Left;
			m_sliderOpacity.Font = new Font("Tahoma", 8.25F);
			m_sliderOpacity.IsEditEnabled = true;
			m_sliderOpacity.LeftValue = 0;
			m_sliderOpacity.Location = new Point(55, 57);
			m_sliderOpacity.Maximum = 255;
			m_sliderOpacity.Name = "m_sliderOpacity";
			m_sliderOpacity.RangeColor = Color.LightGreen;
			m_sliderOpacity.RangeStyle = SliderControl.RangeSliderStyle.SmallTicks;
			m_sliderOpacity.RightValue = 255;
			m_sliderOpacity.Size = new Size(278, 12);
			m_sliderOpacity.SmallChange = 10;
			m_sliderOpacity.TabIndex = 23;
			m_sliderOpacity.TickFrequency = 255;
			m_sliderOpacity.TickLabelColor = SystemColors.ControlDarkDark;
			m_sliderOpacity.TickLabelPosition = SliderControl.TickLabelPositionStyle.TopLeft;
			m_sliderOpacity.TickLargeFrequency = 255;
			m_sliderOpacity.TickStyle = TickStyle.None;
			m_sliderOpacity.TrackGradientStartColor = Color.Transparent;
			m_sliderOpacity.TrackGradientStopColor = Color.Black;
			m_sliderOpacity.Value = 128;
			m_sliderOpacity.ValueLabelSpacing = 5;
			m_sliderOpacity.ValueStyle = SliderControl.ValueSliderStyle.Knob;
			m_sliderOpacity.ValueToLabelConversion = null;
			m_sliderOpacity.ValueChanged += new EventHandler(HandleValueChanged);
			m_sliderOpacity.ValueChanging += new EventHandler(HandleValueChanging);

			m_colorPanel.BackgroundImage = global::Colocalization.Properties.Resources.colorPanel;
			m_colorPanel.BorderStyle = BorderStyle.FixedSingle;
			m_contentPanel.SetColumnSpan(m_colorPanel, 2);
			m_colorPanel.Location = new Point(3, 75);
			m_colorPanel.Name = "m_colorPanel";
			m_colorPanel.Size = new Size(332, 32);
			m_colorPanel.TabIndex = 24;
			m_colorPanel.MouseDown += new MouseEventHandler(HandleColorbarMouseDown);
			m_colorPanel.MouseMove += new MouseEventHandler(HandleColorbarMouse);
			m_colorPanel.MouseUp += new MouseEventHandler(HandleColorbarMouseUp);

			AutoScaleMode = AutoScaleMode.None;
			ClientSize = new Size(344, 116);
			Controls.Add(m_contentPanel);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			Name = "ColorPickerDialog";
			ShowInTaskbar = false;
			Text = "Colocalization Overlay Color";
			m_contentPanel.ResumeLayout(false);
			m_contentPanel.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
