/*
 * Provides the panel that edits a free rotation through a
 * DataTransformationConfigurationProperties object. Property 0 holds the preset plane, 1 to 3 hold
 * the three angles, 4 holds the interpolation mode and 5 to 7 hold the scale percentages. User
 * edits are written back with setValue. Property change events call Refresh, which copies the
 * values back into the controls while m_isUpdating blocks the handlers from writing them again.
 * RefreshSize builds a scratch FreeDataRotation from the slider angles and the current range, and
 * it shows the resulting size in a resize control added in code.
 */
using calnera.data.transformation.control.interaction;
// using ImageCore.Interop; (not in this code base; nothing of it is used here)
using System;
using System.Windows.Forms;

namespace calnera.data.transformation.geometry
{
	public partial class FreeDataRotationUI : UserControl
	{
		/// <summary>
		/// Set only while Refresh copies property values into the controls. Every change handler
		/// returns early while it is true, so those programmatic assignments to the combo box,
		/// sliders and resize control are not written back as user edits.
		/// </summary>
		private bool m_isUpdating = false;
		private CompactResizeControl m_resizeControl;
		private DataTransformationConfigurationProperties m_properties;

		/// <summary>
		/// Precondition: properties must be non-null, because the Refresh call below dereferences
		/// it without a check.
		/// </summary>
		public FreeDataRotationUI(DataTransformationConfigurationProperties properties)
		{
			InitializeComponent();

			m_properties = properties;
			m_properties.OnPropertiesChanged += handleRangeChanged;
			m_properties.OnPropertiesChanged += handlePropertiesChanged;

			m_resizeControl = new CompactResizeControl();
			this.m_resizeControl.Dock = DockStyle.Top;
			this.m_resizeControl.InterpolationChanged += interpolationChanged;
			this.m_resizeControl.XPercentageChanged += xPercentageChanged;
			this.m_resizeControl.YPercentageChanged += yPercentageChanged;
			this.m_resizeControl.PlanesPercentageChanged += planesPercentageChanged;
			this.m_resizeControl.PercentagesChanged += percentagesChanged;
			Controls.Add(m_resizeControl);
			// Docked controls are laid out in reverse z-order. Bringing this top-docked control to
			// the front therefore places it below the preset panel and the three sliders rather
			// than above them.
			m_resizeControl.BringToFront();
			Refresh();
			RefreshSize();
		}

		void handleRangeChanged(object sender, EventArgs args)
		{
			RefreshSize();
		}

		void handlePropertiesChanged(object sender, EventArgs args)
		{
			Refresh();
		}

		private void presetChanged(object sender, EventArgs e)
		{
			if (m_isUpdating || !m_properties.PropertiesAvailable)
				return;

			// The combo box items are the PossibleValues of property 0, filled in by Refresh, so
			// the selected item is one of that property's own values.
			m_properties.setValue<Plane>(0, (Plane)m_presetComboBox.SelectedItem);
		}
		
		private void sliderChanged(object sender, EventArgs e)
		{
			if (m_isUpdating || !m_properties.PropertiesAvailable)
				return;

			// Property indices 1, 2 and 3 belong to the x, y and z sliders, which matches the
			// order in which Refresh reads them back. The x slider uses the defaults set below.
			SliderTextBoxControl sliderControl = (SliderTextBoxControl)sender;
			projection.ProjectionAxis axis = projection.ProjectionAxis.Z;
			int propertyIndex = 1;
			if (sliderControl == m_yAxisControl)
			{
				axis = projection.ProjectionAxis.Y;
				propertyIndex = 2;
			}
			else if (sliderControl == m_zAxisControl)
			{
				axis = projection.ProjectionAxis.X;
				propertyIndex = 3;
			}

			// Passing true marks a committed angle, while sliderChanging passes false for values
			// seen during a drag. Only this handler stores the property and recomputes the size
			// preview.
			if(m_properties.Tool != null)
				((FreeDataRotationTool)m_properties.Tool).setFigureAngle(axis, sliderControl.Value, true);
			m_properties.setValue(propertyIndex, sliderControl.Value);
			RefreshSize();
		}

		private void sliderChanging(object sender, EventArgs e)
		{
			// Only a tool is needed here, not available properties, because nothing is written to
			// the properties during a drag.
			if (m_isUpdating || m_properties.Tool == null)
				return;

			SliderTextBoxControl sliderControl = (SliderTextBoxControl)sender;
			projection.ProjectionAxis axis = projection.ProjectionAxis.Z;
			if (sliderControl == m_yAxisControl)
			{
				axis = projection.ProjectionAxis.Y;
			}
			else if (sliderControl == m_zAxisControl)
			{
				axis = projection.ProjectionAxis.X;
			}

			if (m_properties.Tool != null)
				((FreeDataRotationTool)m_properties.Tool).setFigureAngle(axis, sliderControl.Value, false);
		}

		void interpolationChanged(object sender, EventArgs e)
		{
			if (m_isUpdating || !m_properties.PropertiesAvailable)
				return;

			m_properties.setValue(4, m_resizeControl.Interpolation);
		}

		void xPercentageChanged(object sender, EventArgs e)
		{
			if (m_isUpdating || !m_properties.PropertiesAvailable)
				return;

			m_properties.setValue(5, m_resizeControl.XPercentage);
		}

		void yPercentageChanged(object sender, EventArgs e)
		{
			if (m_isUpdating || !m_properties.PropertiesAvailable)
				return;

			m_properties.setValue(6, m_resizeControl.YPercentage);
		}

		void planesPercentageChanged(object sender, EventArgs e)
		{
			if (m_isUpdating || !m_properties.PropertiesAvailable)
				return;

			m_properties.setValue(7, m_resizeControl.PlanesPercentage);
		}

		void percentagesChanged(object sender, EventArgs e)
		{
			if (m_isUpdating || !m_properties.PropertiesAvailable)
				return;

			// The three percentage writes are wrapped between informComplexUpdateStart and
			// informComplexUpdateFinished. This groups them into one bracketed update instead of
			// the separate single-value calls the per-axis handlers make.
			m_properties.informComplexUpdateStart();
			m_properties.setValue(5, m_resizeControl.XPercentage);
			m_properties.setValue(6, m_resizeControl.YPercentage);
			m_properties.setValue(7, m_resizeControl.PlanesPercentage);
			m_properties.informComplexUpdateFinished();
		}

		public override void Refresh()
		{
			base.Refresh();
			if (!m_properties.PropertiesAvailable)
				return;

			m_isUpdating = true;

			calnera.data.transformation.control.properties.ListProperty<Plane> xProprty = (calnera.data.transformation.control.properties.ListProperty<Plane>)m_properties.Properties[0];
			m_presetComboBox.Items.Clear();
			m_presetComboBox.Items.AddRange(xProprty.PossibleValues);
			m_presetComboBox.SelectedItem = xProprty.ItemValue;
			// The preset row is shown only when there are two or more planes to choose from. With
			// zero or one plane it is hidden.
			if(xProprty.PossibleValues.Length > 1)
				m_presetPanel.Visible = true;
			else
				m_presetPanel.Visible = false;

			m_xAxisControl.Value = m_properties.getValue<double>(1);
			m_yAxisControl.Value = m_properties.getValue<double>(2);
			m_zAxisControl.Value = m_properties.getValue<double>(3);

			m_resizeControl.Interpolation = m_properties.getValue<calnera.geometry.transformation.InterpolationMode>(4);
			m_resizeControl.XPercentage = m_properties.getValue<double>(5);
			m_resizeControl.YPercentage = m_properties.getValue<double>(6);
			m_resizeControl.PlanesPercentage = m_properties.getValue<double>(7);

			m_isUpdating = false;
		}
		private void RefreshSize()
		{
			// Returns early while no range is known. The preview uses the current slider angles,
			// not the stored property values.
			if (m_properties == null || m_properties.Range == null)
				return;

			// The scratch transformation exists only to compute the transformed range, which the
			// resize control uses to display the output size.
			FreeDataRotation f = new FreeDataRotation();
			f.Rotations = new TripletDouble(m_xAxisControl.Value, m_yAxisControl.Value, m_zAxisControl.Value);
			f.setTransformationRange(m_properties.Range);
			m_resizeControl.updateFileSize(f.transformRange());
		}

	}
}
