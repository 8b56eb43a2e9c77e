/*
 * Binds four slider controls to a shared properties object for a perspective transformation. The
 * constructor subscribes to the properties' change event, and Refresh copies the stored values
 * into the sliders while m_isUpdating suppresses the sliders' own events. A finished slider change
 * writes that one value back through setValue, keyed by the slider's ValueType. A slider that is
 * still moving only passes all four current slider values to the tool's updateBounds for a live
 * preview and stores nothing.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
// using calnera.objectstore.general; (not in this code base; nothing of it is used here)
using calnera.objectstore.math;
using calnera.data.transformation.control.interaction;

namespace calnera.data.transformation.geometry
{
    public partial class PerspectiveTransformationUI : UserControl
    {
        /// <summary>
        /// Set only while Refresh runs, so slider updates made by Refresh are not echoed back into
        /// the properties or the tool as user edits.
        /// </summary>
        private bool m_isUpdating;
        private DataTransformationConfigurationProperties m_properties;

        public PerspectiveTransformationUI(DataTransformationConfigurationProperties properties)
        {
            InitializeComponent();
            m_properties = properties;
            m_properties.OnPropertiesChanged += handlePropertiesChanged;
            // Fills the sliders from whatever the properties already hold; Refresh returns early
            // while no range is set or no properties are available.
            Refresh();
        }

        private void handlePropertiesChanged(object sender, EventArgs args)
        {
            Refresh();
        }

        private void sliderChanged(object sender, EventArgs e)
        {
            if(m_isUpdating)
            {
                return;
            }
            if(!m_properties.PropertiesAvailable)
            {
                return;
            }
            SliderTextBoxControl slider = (SliderTextBoxControl)sender;
            // CENTER_X is the fallback: a sender matching none of the other three sliders is
            // written as the centre x value.
            int valueType = (int)PerspectiveTransformation.ValueType.CENTER_X;

            if (slider == m_centerYControl)
                valueType = (int)PerspectiveTransformation.ValueType.CENTER_Y;
            else if (slider == m_frontPlaneScalingControl)
                valueType = (int)PerspectiveTransformation.ValueType.FRONT_PLANE_SCALING;
            else if (slider == m_backPlaneScalingControl)
                valueType = (int)PerspectiveTransformation.ValueType.BACK_PLANE_SCALING;
            
            m_properties.setValue<double>(valueType, slider.Value);
        }

        private void sliderChanging(object sender, EventArgs e)
        {
            if (m_isUpdating)
            {
                return;
            }
            // The preview path needs only the tool, not PropertiesAvailable, and it reads all four
            // sliders at once, so dragging one slider is previewed with the other three at their
            // current values.
            if (m_properties.Tool == null)
            {
                return;
            }
            // The cast throws InvalidCastException if the properties hold any other tool type.
            PerspectiveTransformationTool tool = (PerspectiveTransformationTool)m_properties.Tool;
            Point2D focalPoint = new Point2D(m_centerXControl.Value, m_centerYControl.Value);
            tool.updateBounds(focalPoint, m_frontPlaneScalingControl.Value, m_backPlaneScalingControl.Value);
        }

        public override void Refresh()
        {
            base.Refresh();
            if (m_properties.Range == null || !m_properties.PropertiesAvailable)
            {
                return;
            }
            m_isUpdating = true;

            // The centre sliders take their range from the current range bounds: x spans Left to
            // Right, y spans Top to Bottom. DefaultValue then becomes the midpoint of each
            // slider's Minimum and Maximum, so 0 and 512 give 256.
            m_centerXControl.setValue(m_properties.Range.Bounds.Left, m_properties.Range.Bounds.Right, m_properties.getValue<double>((int)PerspectiveTransformation.ValueType.CENTER_X), false);
            m_centerXControl.DefaultValue = (m_centerXControl.Minimum + m_centerXControl.Maximum) / 2;
            m_centerYControl.setValue(m_properties.Range.Bounds.Top, m_properties.Range.Bounds.Bottom, m_properties.getValue<double>((int)PerspectiveTransformation.ValueType.CENTER_Y), false);
            m_centerYControl.DefaultValue = (m_centerYControl.Minimum + m_centerYControl.Maximum) / 2;
            m_frontPlaneScalingControl.Value = m_properties.getValue<double>((int)PerspectiveTransformation.ValueType.FRONT_PLANE_SCALING);
            m_backPlaneScalingControl.Value = m_properties.getValue<double>((int)PerspectiveTransformation.ValueType.BACK_PLANE_SCALING);
            m_isUpdating = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
