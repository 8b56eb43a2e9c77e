/*
 * Edits the plane shift and rotation of one gallery item through a TileSortHandler. Assigning
 * tileReference loads that item's stored values into the controls. User edits flow back through
 * the change handlers, which ignore input while no item is assigned. The rotation box and slider
 * mirror each other, and a rotation is stored only when both show the same value.
 */
using System;
using calnera.browser.gallery;
using BrowserControls;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace calnera.browser;

internal class TileOptionsControl : UserControl
{
	private GalleryItemReference m_tileReference;

	private TileSortHandler m_tileSortHandler;

	private System.ComponentModel.Container components;

	private NumericUpDown m_planeShiftUpDown;

	private SliderControl m_rotationSlider;

	private NumericUpDown m_rotationUpDown;

	public GalleryItemReference tileReference
	{
		get
		{
			return m_tileReference;
		}
		set
		{
			int num = 0;
			m_tileReference = value;
			if (value != null)
			{
				int tilePlaneShiftCorrection = m_tileSortHandler.getTilePlaneShiftCorrection(value);
				// Bounds are set before Value because NumericUpDown rejects a value outside
				// Minimum..Maximum. The range is plus or minus the plane count, so 12 planes allow
				// -12..12.
				int maximun = (int)m_tileSortHandler.AllPlanesRange.Planes.Size;
				m_planeShiftUpDown.Minimum = (decimal)(-maximun);
				m_planeShiftUpDown.Maximum = (decimal)maximun;
				m_planeShiftUpDown.Value = (decimal)tilePlaneShiftCorrection;
				// If this changes the box, its ValueChanged handler brings the slider to the same
				// angle.
				m_rotationUpDown.Value = (decimal)m_tileSortHandler.getTileRotation(m_tileReference);
				return;
			}
			// With no item assigned the handlers return early, so zeroing the controls writes
			// nothing back.
			m_rotationUpDown.Value = (decimal)num;
			m_planeShiftUpDown.Value = (decimal)num;
			m_rotationSlider.Value = 0;
		}
	}

	public TileOptionsControl(TileSortHandler sortHandler)
	{
		m_tileSortHandler = sortHandler;
		// If InitializeComponent throws, the half-built control is disposed before the exception
		// leaves the constructor.
		bool flag = false;
		try
		{
			InitializeComponent();
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				Dispose(true);
			}
		}
	}

	private void InitializeComponent()
	{
		Label mainLabel = new Label();
		Label planeShiftLabel = new Label();
		Label rotationLabel = new Label();
		m_planeShiftUpDown = new NumericUpDown();
		m_rotationSlider = new SliderControl();
		m_rotationUpDown = new NumericUpDown();
		((System.ComponentModel.ISupportInitialize)m_planeShiftUpDown).BeginInit();
		((System.ComponentModel.ISupportInitialize)m_rotationUpDown).BeginInit();
		SuspendLayout();
		mainLabel.AutoSize = true;
		mainLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
		mainLabel.Location = new Point(64, 12);
		mainLabel.Name = "mainLabel";
		mainLabel.Size = new Size(75, 13);
		mainLabel.TabIndex = 0;
		mainLabel.Text = "Tile Options";
		planeShiftLabel.AutoSize = true;
		planeShiftLabel.Location = new Point(3, 39);
		planeShiftLabel.Name = "planeShiftLabel";
		planeShiftLabel.Size = new Size(58, 13);
		planeShiftLabel.TabIndex = 2;
		planeShiftLabel.Text = "Plane Shift";
		planeShiftLabel.TextAlign = ContentAlignment.TopRight;
		rotationLabel.AutoSize = true;
		rotationLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
		rotationLabel.Location = new Point(14, 68);
		rotationLabel.Name = "rotationLabel";
		rotationLabel.Size = new Size(47, 13);
		rotationLabel.TabIndex = 34;
		rotationLabel.Text = "Rotation";
		rotationLabel.TextAlign = ContentAlignment.TopRight;
		m_planeShiftUpDown.Location = new Point(67, 37);
		m_planeShiftUpDown.Name = "m_planeShiftUpDown";
		m_planeShiftUpDown.Size = new Size(65, 20);
		m_planeShiftUpDown.TabIndex = 1;
		m_planeShiftUpDown.UpDownAlign = LeftRightAlignment.Left;
		m_planeShiftUpDown.ValueChanged += new EventHandler(m_planeShiftUpDown_ValueChanged);
		m_rotationSlider.Font = new Font("Tahoma", 8.25f);
		m_rotationSlider.LeftValue = -180;
		m_rotationSlider.Location = new Point(123, 68);
		m_rotationSlider.Name = "m_rotationSlider";
		m_rotationSlider.RightValue = 180;
		m_rotationSlider.Size = new Size(102, 23);
		m_rotationSlider.TabIndex = 32;
		m_rotationSlider.Maximum = 180;
		m_rotationSlider.Minimum = -180;
		m_rotationSlider.SmallChange = 10;
		m_rotationSlider.TickFrequency = 10;
		m_rotationSlider.TickLargeFrequency = 50;
		m_rotationSlider.TickStyle = TickStyle.None;
		m_rotationSlider.ValueStyle = SliderControl.ValueSliderStyle.Both;
		m_rotationSlider.ValueToLabelConversion = null;
		m_rotationSlider.ValueChanged += new EventHandler(m_rotationSlider_ValueChange);
		m_rotationSlider.ValueChanging += new EventHandler(m_rotationSlider_ValueChange);
		m_rotationUpDown.Location = new Point(67, 68);
		m_rotationUpDown.Maximum = new decimal(new int[4] { 180, 0, 0, 0 });
		m_rotationUpDown.Minimum = new decimal(new int[4] { 180, 0, 0, int.MinValue });
		m_rotationUpDown.Name = "m_rotationUpDown";
		m_rotationUpDown.Size = new Size(50, 20);
		m_rotationUpDown.TabIndex = 33;
		m_rotationUpDown.UpDownAlign = LeftRightAlignment.Left;
		m_rotationUpDown.ValueChanged += new EventHandler(m_rotationUpDown_ValueChanged);
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		BorderStyle = BorderStyle.FixedSingle;
		Controls.Add(rotationLabel);
		Controls.Add(m_rotationSlider);
		Controls.Add(m_rotationUpDown);
		Controls.Add(planeShiftLabel);
		Controls.Add(m_planeShiftUpDown);
		Controls.Add(mainLabel);
		Name = "TileOptionsControl";
		Size = new Size(228, 108);
		((System.ComponentModel.ISupportInitialize)m_planeShiftUpDown).EndInit();
		((System.ComponentModel.ISupportInitialize)m_rotationUpDown).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}

	private void m_planeShiftUpDown_ValueChanged(object sender, EventArgs e)
	{
		int num = decimal.ToInt32(m_planeShiftUpDown.Value);
		GalleryItemReference tileReference = m_tileReference;
		if (tileReference != null)
		{
			m_tileSortHandler.setTilePlaneShiftCorrection(tileReference, num);
		}
	}

	private void m_rotationUpDown_ValueChanged(object sender, EventArgs e)
	{
		if (m_tileReference != null)
		{
			int num = decimal.ToInt32(m_rotationUpDown.Value);
			int sliderValue = decimal.ToInt32((decimal)m_rotationSlider.Value);
			// A mismatch only moves the other control; the rotation is stored once a handler finds
			// both values equal, so one edit is not stored twice.
			if (sliderValue != num)
			{
				m_rotationSlider.Value = num;
			}
			else
			{
				m_tileSortHandler.setTileRotation(m_tileReference, num);
			}
		}
	}

	private void m_rotationSlider_ValueChange(object sender, EventArgs e)
	{
		if (m_tileReference != null)
		{
			int num = decimal.ToInt32(m_rotationUpDown.Value);
			int sliderValue = decimal.ToInt32((decimal)m_rotationSlider.Value);
			if (sliderValue != num)
			{
				m_rotationUpDown.Value = (decimal)sliderValue;
			}
			else
			{
				m_tileSortHandler.setTileRotation(m_tileReference, sliderValue);
			}
		}
	}

	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				components?.Dispose();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
