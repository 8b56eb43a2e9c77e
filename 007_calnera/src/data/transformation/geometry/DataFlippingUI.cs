/*
 * Binds four check boxes to flip settings held in a shared
 * DataTransformationConfigurationProperties object. A click writes the box's checked state into
 * it, and its change event pulls the values back into the boxes through Refresh. Both directions
 * do nothing while PropertiesAvailable is false. Index 0 is the x-axis, 1 the y-axis, 2 the planes
 * and 3 the frames.
 */
using calnera.data.transformation.control.interaction;
using System;
using System.Windows.Forms;

namespace calnera.data.transformation.geometry
{
	public partial class DataFlippingUI : UserControl
	{
		private DataTransformationConfigurationProperties m_properties;

		public DataFlippingUI(DataTransformationConfigurationProperties properties)
		{
			InitializeComponent();

			m_properties = properties;
			m_properties.OnPropertiesChanged += handlePropertiesChanged;

			Refresh();
		}

		private void handlePropertiesChanged(object sender, EventArgs args)
		{
			Refresh();
		}

		private void flipButtonClicked(object sender, EventArgs e)
		{
			if (!m_properties.PropertiesAvailable)
			{
				return;
			}

			CheckBox button = (CheckBox)sender;

			// Starts at 0 because the x-axis box matches none of the branches below, so it maps to
			// index 0.
			int property = 0;
			bool flip = button.Checked;

			if (sender == m_flipYAxisButton)
			{
				property = 1;
			}
			else if (sender == m_flipPlanesButton)
			{
				property = 2;
			}
			else if (sender == m_flipFramesButton)
			{
				property = 3;
			}

			m_properties.setValue(property, flip);
		}

		public override void Refresh()
		{
			base.Refresh();

			if (!m_properties.PropertiesAvailable)
			{
				return;
			}

			m_flipXAxisButton.Checked = m_properties.getValue<bool>(0);
			m_flipYAxisButton.Checked = m_properties.getValue<bool>(1);
			m_flipPlanesButton.Checked = m_properties.getValue<bool>(2);
			m_flipFramesButton.Checked = m_properties.getValue<bool>(3);
		}
	}
}
