using System;
using System.Windows.Forms;
using calnera.data.transformation.control.interaction;
// using ProjectionModule; (not in this code base; nothing of it is used here)
using calnera.geometry.transformation;
using imagecore.interop;
using calnera.ImageAbstraction;
using calnera.objectstore.math;
using calnera.browser;
// using calnera.objectstore.property.filter; (not in this code base; nothing of it is used here)
// using calnera.Shared.math; (not in this code base; nothing of it is used here)
// using calnera.Units; (not in this code base; nothing of it is used here)
// using calnera.objectstore.property.filter.lut; (not in this code base; nothing of it is used here)
// using calnera.geometry.distance; (not in this code base; nothing of it is used here)
// using calnera.ObjectStore; (not in this code base; nothing of it is used here)
// using calnera.Shared.Properties; (not in this code base; nothing of it is used here)

namespace calnera.data.transformation.geometry
{
    public partial class FreeDataShearingUI : UserControl
    {
        #region Public Interface

        public FreeDataShearingUI(DataTransformationConfigurationProperties properties)
        {
            InitializeComponent();
            // The control keeps a reference to the properties object and subscribes to its change
            // event without unsubscribing; both handlers run on every change, Refresh first so the
            // size is computed from the updated sliders.
            m_properties = properties;
            m_properties.OnPropertiesChanged += handlePropertiesChanged;
            m_properties.OnPropertiesChanged += handleRangeChanged;
            // The resize control is built in code rather than by the designer, so it is docked and
            // raised here after the designer panels exist.
            m_resizeControl = new CompactResizeControl();
            m_resizeControl.Dock = DockStyle.Top;
            m_resizeControl.InterpolationChanged += interpolationChanged;
            m_resizeControl.XPercentageChanged += xPercentageChanged;
            m_resizeControl.YPercentageChanged += yPercentageChanged;
            m_resizeControl.PlanesPercentageChanged += planesPercentageChanged;
            m_resizeControl.PercentagesChanged += percentagesChanged;
            Controls.Add(m_resizeControl);
            // Docked Top controls stack by z-order; bringing it to front places it below the three
            // shear panels.
            m_resizeControl.BringToFront();
            Refresh();
            RefreshSize();
        }
        
        #endregion

        #region Event handling

        private void handleRangeChanged(object sender, EventArgs args)
        {
            RefreshSize();            
        }

        private void handlePropertiesChanged(object sender, EventArgs args)
        {
            Refresh();            
        }

        /// <summary>
        /// The slider-to-index mapping must match the indices read in Refresh: XByY is 0 (the
        /// default when no other slider matches), then 1 to 5 in the order below.
        /// </summary>
        void sliderChanged(object sender, EventArgs e)
        {
            // m_isUpdating suppresses the write-back that would otherwise happen while Refresh
            // pushes stored values into the sliders.
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            SliderTextBoxControl control = (SliderTextBoxControl)sender;
            int parameter = 0;
            if (control == m_shearXByZControl)
            {
                parameter = 1;
            }
            else if (control == m_shearYByXControl)
            {
                parameter = 2;
            }
            else if (control == m_shearYByZControl)
            {
                parameter = 3;
            }
            else if (control == m_shearZByXControl)
            {
                parameter = 4;
            }
            else if (control == m_shearZByYControl)
            {
                parameter = 5;
            }

            m_properties.setValue(parameter, control.Value);
            RefreshSize();
        }

        void interpolationChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            m_properties.setValue(6, m_resizeControl.Interpolation);    
        }

        void xPercentageChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            m_properties.setValue(7, m_resizeControl.XPercentage);    
        }

        void yPercentageChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            m_properties.setValue(8, m_resizeControl.YPercentage);    
        }

        void planesPercentageChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            m_properties.setValue(9, m_resizeControl.PlanesPercentage);    
        }
        
        /// <summary>
        /// The three percentages are written inside one complex update so listeners see a single
        /// change instead of three partial ones.
        /// </summary>
        void percentagesChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            m_properties.informComplexUpdateStart();
            m_properties.setValue(7, m_resizeControl.XPercentage);
            m_properties.setValue(8, m_resizeControl.YPercentage);
            m_properties.setValue(9, m_resizeControl.PlanesPercentage);
            m_properties.informComplexUpdateFinished();
        }
                
        #endregion

        #region Update helper

        /// <summary>
        /// Indices 0 to 5 are shear factors, 6 is the interpolation mode and 7 to 9 are the X, Y
        /// and plane percentages; setValue callers use the same numbering.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            if (!m_properties.PropertiesAvailable)
            {
                return;
            }

            // The flag must be reset after all assignments, otherwise every later slider change
            // would be ignored.
            m_isUpdating = true;
            m_shearXByYControl.Value = m_properties.getValue<double>(0);
            m_shearXByZControl.Value = m_properties.getValue<double>(1);
            m_shearYByXControl.Value = m_properties.getValue<double>(2);
            m_shearYByZControl.Value = m_properties.getValue<double>(3);
            m_shearZByXControl.Value = m_properties.getValue<double>(4);
            m_shearZByYControl.Value = m_properties.getValue<double>(5);
            m_resizeControl.Interpolation = m_properties.getValue<InterpolationMode>(6);
            m_resizeControl.XPercentage = m_properties.getValue<double>(7);
            m_resizeControl.YPercentage = m_properties.getValue<double>(8);
            m_resizeControl.PlanesPercentage = m_properties.getValue<double>(9);
            m_isUpdating = false;
        }

        /// <summary>
        /// The preview size is computed from the sliders' current values, not from the stored
        /// properties, so it follows edits immediately.
        /// </summary>
        private void RefreshSize()
        {
            // RefreshSize runs from the constructor, so it must tolerate a properties object with
            // no range yet.
            if (m_properties == null || m_properties.Range == null)
            {
                return;
            }

            FreeDataShearing transformation = new FreeDataShearing();

            transformation.ShearXY = m_shearXByYControl.Value;
            transformation.ShearXZ = m_shearXByZControl.Value;
            transformation.ShearYX = m_shearYByXControl.Value;
            transformation.ShearYZ = m_shearYByZControl.Value;
            transformation.ShearZX = m_shearZByXControl.Value;
            transformation.ShearZY = m_shearZByYControl.Value;

            transformation.setTransformationRange(m_properties.Range);

            m_resizeControl.updateFileSize(transformation.transformRange());
        }

        #endregion
    }
}
