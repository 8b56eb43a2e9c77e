using System.ComponentModel;
using System.Windows.Forms;
using calnera.browser;
using BrowserControls;
using BrowserControls.Dialogs;
using calnera.ImageAbstraction;
using calnera.objectstore;

namespace calnera.objectstoreui.actions
{
    /// <summary>
    /// Modal dialog with four range sliders, X, Y, Z and T, for one region's bounds. Init must be
    /// called before showing: it sets each slider's limits from the image and its selection from
    /// the bounds. GetObjectBounds reads the sliders back. X and Y are inclusive pixel coordinates.
    /// Z and T are shown 1-based but stored 0-based, so Init adds 1 and GetObjectBounds subtracts
    /// 1.
    /// </summary>
    [DesignerCategory("Generic")]
    internal class EditRegionBoundsDialog : StatusDialog
    {
        private readonly SliderRangeDialogPart m_partX;
        private readonly SliderRangeDialogPart m_partY;
        private readonly SliderRangeDialogPart m_partZ;
        private readonly SliderRangeDialogPart m_partT;

        public EditRegionBoundsDialog()
        {
            m_partX = new SliderRangeDialogPart()
            {
                Name = "X:"
            };
            m_partY = new SliderRangeDialogPart()
            {
                Name = "Y:"
            };
            m_partZ = new SliderRangeDialogPart()
            {
                Name = "Z:"
            };
            m_partT = new SliderRangeDialogPart()
            {
                Name = "T:"
            };

            // Tick marks are turned off on all four sliders with one chained assignment.
            m_partX.Slider.TickStyle = m_partY.Slider.TickStyle = m_partZ.Slider.TickStyle = m_partT.Slider.TickStyle = TickStyle.None;

            AddPart(m_partX);
            AddPart(m_partY);
            AddPart(m_partZ);
            AddPart(m_partT);

            // Part controls are created after all four parts are added, so the dialog lays out the
            // full set.
            CreatePartControls();

            this.Text = "Edit Region Object";
            ClientSize = ApplyAutoScaleDimensions(new(500, 180), new(6f, 13f));
            // The minimum size is the auto-scaled initial size, so the user can enlarge the dialog
            // but not shrink it below its starting layout.
            this.MinimumSize = this.Size;
            InfoPanel.Visible = false;
            this.StartPosition = FormStartPosition.CenterParent;
            FinishButtonText = "OK";
        }

        public void Init(IImage5D image, ObjectBounds bounds)
        {
            var imageBounds2D = image.Bounds.Bounds2D;
            int slicesZ = image.Bounds.SizeZ;
            int slicesT = image.Bounds.SizeT;

            // The X range runs to imageBounds2D.Right - 1, the last pixel column, matching the
            // exporter's Right - 1; Y is handled the same way.
            m_partX.SetSliderRange(imageBounds2D.X, imageBounds2D.Right - 1, bounds.X1, bounds.X2);
            m_partY.SetSliderRange(imageBounds2D.Y, imageBounds2D.Bottom - 1, bounds.Y1, bounds.Y2);
            // Z and T slider positions are 1-based. With 10 slices and stored Z1 = 0 and Z2 = 4,
            // the slider spans 1 to 10 with 1 to 5 selected.
            m_partZ.SetSliderRange(1, slicesZ, bounds.Z1 + 1, bounds.Z2 + 1);
            m_partT.SetSliderRange(1, slicesT, bounds.T1 + 1, bounds.T2 + 1);
        }

        public ObjectBounds GetObjectBounds()
        {
            // This reverses Init's offset: a Z selection of 1 to 5 becomes Z1 = 0, Z2 = 4. X and Y
            // are taken as they are.
            var bounds = new ObjectBounds
            {
                X1 = m_partX.Slider.LeftValue,
                X2 = m_partX.Slider.RightValue,
                Y1 = m_partY.Slider.LeftValue,
                Y2 = m_partY.Slider.RightValue,
                Z1 = m_partZ.Slider.LeftValue - 1,
                Z2 = m_partZ.Slider.RightValue - 1,
                T1 = m_partT.Slider.LeftValue - 1,
                T2 = m_partT.Slider.RightValue - 1
            };
            return bounds;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(5018);
            // Marking the event handled stops the default help handling after the context help
            // topic is shown.
            hevent.Handled = true;
        }
    }
}
