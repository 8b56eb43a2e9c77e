/*
 * Lets the user edit a manual rotation, scaling and translation for a RegistrationDescriptor and
 * keeps the nine input boxes and the model in step. Every box change runs through textChanged,
 * which reads all nine values, turns percent into factors and hands them to the model's
 * setManualTransformation. Values coming the other way, from the model, landmarks or clipboard, go
 * through updateFromTransformation with m_updatingSettings raised so those writes are not echoed
 * back. The clipboard path exchanges a JSON Transformation in radians, centred on the moving
 * image, while the boxes and the model use degrees.
 */
using System;
using System.Windows.Forms;
using calnera.shareui.controls;
using calnera.units;
using System.ComponentModel;
using calnera.alignment;
using calnera.ImageAbstraction;
using SharpDX;
using Newtonsoft.Json;

namespace calnera.browser.scopefusion
{
    /// <summary>
    /// A control for entering manual transformation parameters.
    /// </summary>
    internal partial class ManualTransformationControl : UserControl
    {
        #region --- Private Attributes ---
        /// <summary>
        /// Stays null until Init; while it is null, edits in the boxes are not sent anywhere.
        /// </summary>
        private RegistrationDescriptor m_model;
        /// <summary>
        /// Raised while the code itself writes to the boxes, so textChanged ignores the
        /// ValueChanged and UnitValuePropertyChanged events those writes raise.
        /// </summary>
        private bool m_updatingSettings = false;
        #endregion

        #region --- Public Interface ---
        public ManualTransformationControl()
        {
            InitializeComponent();
            // Runs with no model yet, so it only sets the defaults; textChanged returns early
            // because m_model is null.
            Reset();
        }

        public void Init(RegistrationDescriptor model)
        {
            m_model = model;
            // Suppresses pushes while Reset writes defaults, so the model does not receive each
            // intermediate value.
            m_updatingSettings = true;
            Reset();
            m_updatingSettings = false;
        }

        /// <summary>
        /// When called directly with a model set, each box write below fires textChanged and sends
        /// the partly reset values to the model one at a time; Init avoids that by raising
        /// m_updatingSettings.
        /// </summary>
        public void Reset()
        {
            // Reset rotation
            m_xRotationNumericTextBox.Value = 0;
            m_yRotationNumericTextBox.Value = 0;
            m_zRotationNumericTextBox.Value = 0;

            // Reset scaling to 100%
            m_xScalingNumericTextBox.Value = 100;
            m_yScalingNumericTextBox.Value = 100;
            m_zScalingNumericTextBox.Value = 100;

            // Reset translation to 0
            updateUnitTextBox(m_xTranslationUnitTextBox, 0.0);
            updateUnitTextBox(m_yTranslationUnitTextBox, 0.0);
            updateUnitTextBox(m_zTranslationUnitTextBox, 0.0);

            if (m_model == null)
                return;

            // Set default translation based on bounding box offset
            double xOffset = 0.0;
            double yOffset = 0.0;

            IImage5D baseScope = m_model.BaseScope;
            IImage5D movingScope = m_model.MovingScope;
            if (baseScope != null && movingScope != null)
            {
                // Difference of the two images' origins in physical units, each being pixel
                // position times pixel size. Example: base X of 10 px at 0.5 gives 5, moving X of
                // 4 px at 1.0 gives 4, so xOffset is 1. Z translation stays 0.
                xOffset = baseScope.Bounds.Bounds2D.X * baseScope.PixelSize.X - movingScope.Bounds.Bounds2D.X * movingScope.PixelSize.X;
                yOffset = baseScope.Bounds.Bounds2D.Y * baseScope.PixelSize.Y - movingScope.Bounds.Bounds2D.Y * movingScope.PixelSize.Y;
            }

            updateUnitTextBox(m_xTranslationUnitTextBox, xOffset);
            updateUnitTextBox(m_yTranslationUnitTextBox, yOffset);
        }
        #endregion

        #region --- UI Event Handling ---
        private void unitTextChanged(object sender, PropertyChangedEventArgs e)
        {
            // Adapts the unit boxes' PropertyChanged signature to the common handler; sender and
            // arguments are not used there.
            this.textChanged(null, EventArgs.Empty);
        }

        private void textChanged(object sender, EventArgs e)
        {
            if (m_updatingSettings)
                return;

            if (m_model == null)
                return;

            // All three groups are read on any single change, so the model receives a full set of
            // nine values each time.
            double[] rotation = GetRotation();
            double[] scaling = GetScaling();
            double[] translation = GetTranslation();


            m_model.setManualTransformation(rotation, scaling, translation);
        }

        /// <summary>
        /// Get rotation from numeric input boxes
        /// </summary>
        /// <returns>Rotation (X, Y, Z) in Degrees</returns>
        private double[] GetRotation()
        {
            return new double[3] { (double)m_xRotationNumericTextBox.Value, (double)m_yRotationNumericTextBox.Value, (double)m_zRotationNumericTextBox.Value };
        }

        /// <summary>
        /// Get scaling from numeric input boxes (%)
        /// </summary>
        /// <returns>Scaling (x, y, z) factors (1.0 = 100%)</returns>
        private double[] GetScaling()
        {
            // Percent to factor: 150 in a box gives 1.5.
            return new double[] { (double)m_xScalingNumericTextBox.Value / 100.0, (double)m_yScalingNumericTextBox.Value / 100.0, (double)m_zScalingNumericTextBox.Value / 100.0 };
        }

        /// <summary>
        /// Get translation from unit input boxes
        /// </summary>
        /// <returns>Translation (X, Y, Z) in microns</returns>
        private double[] GetTranslation()
        {
            // The factor 1e6 brings each box's base value to the micrometer scale that
            // updateUnitTextBox stores with Length.Micrometers.
            return new double[] { (double)m_xTranslationUnitTextBox.UnitValue.NumericBaseValue * 1e6, (double)m_yTranslationUnitTextBox.UnitValue.NumericBaseValue * 1e6, (double)m_zTranslationUnitTextBox.UnitValue.NumericBaseValue * 1e6 };
        }

        private void textbox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Marking Enter as an input key lets the box receive it instead of the form handling
            // it as a dialog key.
            if (e.KeyCode == Keys.Enter)
                e.IsInputKey = true;
        }

        /// <summary>
        /// Update values
        /// </summary>
        /// <param name="transformation">Transformation parameters</param>
        public void updateFromTransformation(ManualTransformation transformation)
        {
            // Any missing array leaves the boxes unchanged. Indices 0 to 2 are read, so each array
            // needs at least three entries.
            if (transformation == null)
                return;

            if (transformation.Rotation == null)
                return;

            if (transformation.Scaling == null)
                return;

            if (transformation.Translation == null)
                return;


            // Without the flag, each of the nine writes would call setManualTransformation with a
            // mix of old and new values.
            m_updatingSettings = true;

            updateNumericTextBox(m_xRotationNumericTextBox, transformation.Rotation[0]);
            updateNumericTextBox(m_yRotationNumericTextBox, transformation.Rotation[1]);
            updateNumericTextBox(m_zRotationNumericTextBox, transformation.Rotation[2]);

            // Factors become percent: 1.25 shows as 125.
            updateNumericTextBox(m_xScalingNumericTextBox, 100.0 * transformation.Scaling[0]);
            updateNumericTextBox(m_yScalingNumericTextBox, 100.0 * transformation.Scaling[1]);
            updateNumericTextBox(m_zScalingNumericTextBox, 100.0 * transformation.Scaling[2]);

            updateUnitTextBox(m_xTranslationUnitTextBox, transformation.Translation[0]);
            updateUnitTextBox(m_yTranslationUnitTextBox, transformation.Translation[1]);
            updateUnitTextBox(m_zTranslationUnitTextBox, transformation.Translation[2]);

            m_updatingSettings = false;
        }

        // Clip numeric textbox values to their allowed min and max values
        private void updateNumericTextBox(NumericUpDown numeric, double value)
        {
            // NumericUpDown rejects values outside Minimum to Maximum with an exception, so the
            // value is clamped first. Example: 400 degrees in a rotation box shows 360, and a
            // scaling factor of 200, which is 20000%, shows 16000.
            numeric.Value = (decimal)Math.Min((double)numeric.Maximum, Math.Max((double)numeric.Minimum, value));
        }

        private void updateUnitTextBox(UnitTextBox unit, double value)
        {
            // The value is taken as micrometers.
            unit.UnitValue = calnera.units.Length.Micrometers(value).AsUnitValue();
        }
        #endregion

        #region --- private Event Handling ---
        private void copyFromLandmarksButtonClicked(object sender, EventArgs e)
        {
            if (m_model == null)
                return; 

            // The model fills its ManualTransform from the landmarks, and the boxes are then
            // refreshed without sending the values back.
            m_model.transferLandmarksToManualTransformation();
            updateFromTransformation(m_model.ManualTransform);
        }

        private void m_copyToClipboardButton_Click(object sender, EventArgs e)
        {
            // Use the moving image center, convert rotation to radians, and copy to clipboard as JSON.

            var mntr = m_model.ManualTransform;
            if (mntr == null)
                return;

            var im = m_model.MovingScope;
            // Centre of the moving image in physical units: the midpoint of the 2D pixel bounds
            // times pixel size. The Z midpoint is half of SizeZ, so Z is counted from 0.
            double centerX = 0.5 * (im.Bounds.Bounds2D.Left + im.Bounds.Bounds2D.Right) * im.PixelSize.X;
            double centerY = 0.5 * (im.Bounds.Bounds2D.Bottom + im.Bounds.Bounds2D.Top) * im.PixelSize.Y;
            double centerZ = 0.5 * im.Bounds.SizeZ * im.PixelSize.Z;

            // Degrees to radians: 90 degrees becomes about 1.5708.
            var rotR = (float)Math.PI / 180;
            var rot = new Vector3((float)mntr.Rotation[0] * rotR, (float)mntr.Rotation[1] * rotR, (float)mntr.Rotation[2] * rotR);

            // Only serialization and clipboard failures reach the message; the centre and rotation
            // above are computed outside the try.
            try
            {
                var t = new Transformation()
                {
                    Center = new Vector3((float)centerX, (float)centerY, (float)centerZ),
                    Rotation = new Vector3(rot[0], rot[1], rot[2]),
                    Scaling = new Vector3((float)mntr.Scaling[0], (float)mntr.Scaling[1], (float)mntr.Scaling[2]),
                    Translation = new Vector3((float)mntr.Translation[0], (float)mntr.Translation[1], (float)mntr.Translation[2])
                };
                var s = JsonConvert.SerializeObject(t);
                Clipboard.SetText(s);
            }
            catch
            {
                MessageBox.Show("An unknown error occurred trying to write data to the clipboard.", Browser.Product.GetApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void m_pasteFromClipboardButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Non-text clipboard content is ignored silently. Text that does not parse as a
                // Transformation, or any failure while applying it, shows the error message.
                if (!Clipboard.ContainsText())
                    return; // no transformation on clipboard
                var s = Clipboard.GetText();
                var t = JsonConvert.DeserializeObject<Transformation>(s);
                if (t == null)
                    return;
                PasteTransformation(t);
            }
            catch
            {
                MessageBox.Show("The clipboard does not contain valid transformation data.", Browser.Product.GetApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void PasteTransformation(Transformation transformation)
        {
            // Recenter transformation around model center, convert rotation to degrees, and save transformation in model.

            var im = m_model.MovingScope;
            double centerX = 0.5 * (im.Bounds.Bounds2D.Left + im.Bounds.Bounds2D.Right) * im.PixelSize.X;
            double centerY = 0.5 * (im.Bounds.Bounds2D.Bottom + im.Bounds.Bounds2D.Top) * im.PixelSize.Y;
            double centerZ = 0.5 * im.Bounds.SizeZ * im.PixelSize.Z;

            // Recenters onto the same moving-image centre that the copy handler writes, before the
            // parameters are read out.
            transformation.Recenter(new Vector3((float)centerX, (float)centerY, (float)centerZ));

            // Radians to degrees, the inverse of the copy handler's factor.
            var rotR = 180 / (float)Math.PI;
            var rot = new Vector3(transformation.Rotation.X * rotR, transformation.Rotation.Y * rotR, transformation.Rotation.Z * rotR);

            // Assigned to the property directly rather than through setManualTransformation; the
            // boxes are then filled from it with pushes suppressed.
            m_model.ManualTransform = new ManualTransformation()
            {
                Rotation = new double[] { rot[0], rot[1], rot[2] },
                Scaling = new double[] { transformation.Scaling[0], transformation.Scaling[1], transformation.Scaling[2] },
                Translation = new double[] { transformation.Translation[0], transformation.Translation[1], transformation.Translation[2] }
            };

            updateFromTransformation(m_model.ManualTransform);

        }
        #endregion
    }
}
