/*
 * Shows the model's scope before and after background subtraction at one time point and plane,
 * lets the user pick how the result is saved, and closes with OK only through Run. The constructor
 * starts at the middle frame and plane and links the one-based sliders to the model's zero-based
 * PreviewFrame and PreviewPlane. It also starts a preview object, which writes into the corrected
 * and background picture boxes and the progress controls through PreviewFeedback. Model changes
 * redraw the raw image and decide whether Run is enabled. Closing the form always stops the
 * preview and cancels its job family.
 */
using System;
using System.IO;
using System.Windows.Forms;
using calnera.analysis.ui;
using calnera.browser.jobs;
using calnera.browser.labelprovider;
// using calnera.utilities.dataexplorer; (no such namespace; nothing of it is used here)
using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.analysis.imagefilter.ui.background {
    public partial class BackgroundSubtractionDialog : Form {
        private BackgroundSubtractionModel m_model;
        /// <summary>
        /// Preview object, created with the form; the constructor initializes and activates it, and
        /// OnFormClosed finishes and deactivates it.
        /// </summary>
        private BackgroundSubtractionPreview m_preview = new();
        private PreviewFeedback m_previewFeedback;
        private SaveAsAdapter m_saveAsAdapter;
        private SourceAdapter m_sourceAdapter;
        private PlaneConverter m_planeConverter;
        /// <summary>
        /// Starts false, so Run stays disabled until the preview reports that it has started or
        /// finished.
        /// </summary>
        private bool m_previewSuccessful = false;

        /// <summary>
        /// The caller reads this after an OK result; Run has stored the chosen save adapter on it.
        /// </summary>
        public BackgroundSubtractionModel Model {
            get { return m_model; }
        }

        public BackgroundSubtractionDialog(BackgroundSubtractionModel model) {
            // Initialize.
            InitializeComponent();
            this.DoubleBuffered = true;
            m_model = model;
            m_sourceAdapter = new SourceAdapter(m_model, m_sourceControl);

            // Controls - preview frame.
            m_model.PreviewFrame = model.Scope.Bounds.SizeT / 2;
            // Integer halving picks the middle index: SizeT = 5 gives frame 2, shown as slider
            // value 3 and labelled "Time point 3".
            m_model.PreviewPlane = model.Scope.Bounds.SizeZ / 2;
            m_previewFrameSlider.Minimum = 1;
            m_previewFrameSlider.Maximum = model.Scope.Bounds.SizeT;
            // The slider is one-based while the model frame is zero-based, hence the +1 here and
            // the -1 wherever the slider is read back.
            m_previewFrameSlider.Value = m_model.PreviewFrame + 1;
            m_previewFrameSlider.ValueToLabelConversion = new FrameConverter();
            m_previewFrameSlider.Enabled = model.Scope.Bounds.SizeT > 1;
            setSliderTicks(m_previewFrameSlider);
            // With a single time point there is nothing to browse, so the whole strip, including
            // the early and late buttons, is hidden.
            if (m_model.Scope.Bounds.SizeT == 1) {
                m_frameSliderPanel.Visible = false;
            }

            // Controls - preview plane.
            m_planeConverter = new PlaneConverter(
                m_previewPlaneSlider, model.Scope.Bounds.SizeZ);
            // The plane slider is inverted and one-based, so the plane must go through the
            // converter rather than being written to the slider directly.
            m_planeConverter.SetPlane(model.PreviewPlane);
            m_planeConverter.SetPlane(m_model.PreviewPlane);
            m_previewPlaneSlider.Enabled = model.Scope.Bounds.SizeZ > 1;
            setSliderTicks(m_previewPlaneSlider);
            if (m_model.Scope.Bounds.SizeZ == 1) {
                m_planeSliderPanel.Visible = false;
            }

            // Controls - preview panel.
            m_previewFeedback = new PreviewFeedback(this);
            m_preview.Initialize(m_model, m_previewFeedback);
            m_preview.SetActivate(true);
            m_preview.PreviewStarted += OnPreviewStarted;
            m_preview.PreviewFailed += OnPreviewFailed;
            m_preview.PreviewFinished += OnPreviewFinished;

            // Controls - save as.
            m_saveAsAdapter = new SaveAsAdapter();
            // The save-as panel offers these destinations; CreatePartControls must run after the
            // parts and existing scopes are registered.
            m_saveAsAdapter.AddDialogParts(
                m_saveAsPanel,
                [
                    SaveAsOption.Inplace,
                    SaveAsOption.NewFile,
                    SaveAsOption.NewScope,
                    SaveAsOption.NewChannels,
                    SaveAsOption.ExistingScope
                ]);
            m_saveAsAdapter.InitExistingScopes(m_model.Document, m_model.Scope);
            m_saveAsPanel.CreatePartControls();
            m_saveAsAdapter.NewScopeName = ScopeLabelProvider.GetLabelUndecorated(m_model.Scope);
            // With no usable label the default name is used; otherwise a suffix is added, e.g.
            // "Cells" becomes "Cells - Background Corrected", and CreateUniqueNewScopeName then
            // adjusts it to avoid a clash.
            if (string.IsNullOrEmpty(m_saveAsAdapter.NewScopeName)) {
                m_saveAsAdapter.NewScopeName = "Background Corrected";
            }
            else {
                m_saveAsAdapter.NewScopeName += " - Background Corrected";
            }
            m_saveAsAdapter.CreateUniqueNewScopeName();
            m_saveAsAdapter.RequiredFileSaveCapability = FileSaveCapabilities.BackgroundCorrection;
            // ChangeExtension replaces only the last extension, so "run.sis" becomes
            // "run.BackgroundCorrected.sis" in the same folder.
            m_saveAsAdapter.FileName =
                Path.ChangeExtension(m_model.Document.getFilePath(), "BackgroundCorrected.sis");
            m_saveAsPanel.WorstStatusChanged += m_saveAsStatusPanel_WorstStatusChanged;

            // Controls - update on model change and init.
            m_model.PropertyChanged += m_model_PropertyChanged;
            // Both are run once here because the handlers subscribed above only react to later
            // changes.
            UpdateRawImage();
            UpdateStatus();
        }

        /// <summary>
        /// A range below 20 gets a tick on every value; a wider one gets about ten ticks, e.g.
        /// 1..100 gives c = 99 and a tick every 9.
        /// </summary>
        private void setSliderTicks(SliderControl slider) {
            int c = slider.Maximum - slider.Minimum;
            if (c < 20) {
                slider.TickFrequency = 1;
            }
            else {
                slider.TickFrequency = c / 10;
            }
        }

        /// <summary>
        /// Finishes and deactivates the preview, then cancels any jobs still queued in its family,
        /// before the base close handling.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e) {
            m_preview.Finish();
            DisablePreview();
            Browser.JobManager.cancelFamily(m_model.PreviewJobFamily);
            base.OnFormClosed(e);
        }

        protected override void OnHelpRequested(HelpEventArgs hevent) {
            ContextHelpProvider.ShowHelp(1086);
            // Marking the event handled keeps it from being passed on to the parent form.
            hevent.Handled = true;
            return;
        }

        private void BackgroundSubtractionDialog_Resize(Object sender, EventArgs e) {
            UpdateRawImage();
        }

        /// <summary>
        /// Draws the unprocessed image for the frame and plane currently selected on the sliders;
        /// with no model or no visible channels it leaves the picture unchanged.
        /// </summary>
        private void UpdateRawImage() {
            if (m_rawImage == null) {
                return;
            }
            if (m_model == null) {
                return;
            }
            int[] channels = m_model.VisibleChannels;
            if (channels == null) {
                return;
            }
            if (channels.Length == 0) {
                return;
            }

			// Converts the one-based slider value to the zero-based frame that UpdateImage
			// expects.
			int vf = m_previewFrameSlider.Value - 1;
            int z = m_planeConverter.GetPlane();

            BackgroundSubtractionPreview.UpdateImage(m_rawImage, m_model.Scope, vf, z, channels);
        }

        private void UpdateStatus() {
            bool success = true;
            bool notBlocked =
                m_saveAsPanel.WorstStatus == null ||
                m_saveAsPanel.WorstStatus.Type != StatusType.Error;
            // Run is enabled only while the save-as panel has no error status and the preview has
            // started or finished without a later failure.
            m_runButton.Enabled = success && notBlocked && m_previewSuccessful;
        }

        private void m_model_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Only these properties change what the raw image shows; every other property change
            // just updates the Run state.
            if (e.PropertyName == "Channel" ||
                e.PropertyName == "PreviewFrame" ||
                e.PropertyName == "PreviewPlane") {
                UpdateRawImage();
            }
            UpdateStatus();
        }

        private void m_saveAsStatusPanel_WorstStatusChanged(Object sender, EventArgs e) {
            UpdateStatus();
        }

        /// <summary>
        /// Wired to both ValueChanging and ValueChanged, so the model follows the slider while it
        /// is dragged and after it is released.
        /// </summary>
        private void m_previewPlaneSlider_ValueChanging(Object sender, EventArgs e) {
            m_model.PreviewPlane = m_planeConverter.GetPlane();
        }

        private void m_previewFrameSlider_ValueChanging(Object sender, EventArgs e) {
            m_model.PreviewFrame = m_previewFrameSlider.Value - 1;
        }

        private void DisablePreview() {
            if (m_preview != null) {
                m_preview.SetActivate(false);
            }
        }

        private void OnPreviewStarted(Object Sender, EventArgs args) {
            m_previewSuccessful = true;
            UpdateStatus();
        }

        private void OnPreviewFailed(Object Sender, EventArgs args) {
            m_previewSuccessful = false;
            UpdateStatus();
        }

        private void OnPreviewFinished(Object Sender, EventArgs args) {
            m_previewFeedback.ProgressLabel.Text = "";
            // A finished preview also counts as success, clearing the progress text left by the
            // run.
            m_previewSuccessful = true;
            UpdateStatus();
        }

        private void cancelButton_Click(Object sender, EventArgs e) {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// The save adapter goes to the model before Close, so the caller has it when it reads the
        /// OK result.
        /// </summary>
        private void m_runButton_Click(Object sender, EventArgs e) {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Model.SaveAdapter = m_saveAsAdapter;
            Close();
        }

        private void m_earlyButton_Click(Object sender, EventArgs e) {
            // The guard keeps the frame at or above the first time point; the model is then set
            // from the updated slider value.
            if (m_previewFrameSlider.Value > m_previewFrameSlider.Minimum) {
                m_previewFrameSlider.Value = m_previewFrameSlider.Value - 1;
                m_model.PreviewFrame = m_previewFrameSlider.Value - 1;
            }
        }

        private void m_lateButton_Click(Object sender, EventArgs e) {
            if (m_previewFrameSlider.Value < m_previewFrameSlider.Maximum) {
                m_previewFrameSlider.Value = m_previewFrameSlider.Value + 1;
                m_model.PreviewFrame = m_previewFrameSlider.Value - 1;
            }
        }

        private void m_planeFirstButton_Click(Object sender, EventArgs e) {
            // Because the slider is inverted, decreasing the plane raises the slider value, so the
            // guard checks Maximum rather than Minimum.
            if (m_previewPlaneSlider.Value < m_previewPlaneSlider.Maximum) {
                m_planeConverter.SetPlane(m_planeConverter.GetPlane() - 1);
                m_model.PreviewPlane = m_planeConverter.GetPlane();
            }
        }

        private void m_planeLastButton_Click(Object sender, EventArgs e) {
            // Increasing the plane lowers the slider value, so the guard stops at Minimum.
            if (m_previewPlaneSlider.Value > m_previewPlaneSlider.Minimum) {
                m_planeConverter.SetPlane(m_planeConverter.GetPlane() + 1);
                m_model.PreviewPlane = m_planeConverter.GetPlane();
            }
        }

        /// <summary>
        /// Gives the preview object access to the dialog's image, label, progress and tooltip
        /// controls through IPreviewFeedback.
        /// </summary>
        private class PreviewFeedback : IPreviewFeedback {
            private BackgroundSubtractionDialog m_parent;

            public PreviewFeedback(BackgroundSubtractionDialog parent) {
                m_parent = parent;
            }

            public Label BackgroundLabel {
                get { return m_parent.m_backgroundLabel; }
            }

            public PictureBox BackgroundImage {
                get { return m_parent.m_backgroundImage; }
            }

            public PictureBox PreviewImage {
                get { return m_parent.m_correctedImage; }
            }

            public PictureBox StatusImage {
                get { return m_parent.m_statusImage; }
            }

            public Label ProgressLabel {
                get { return m_parent.m_progressLabel; }
            }

            public ProgressBar ProgressBar {
                get { return m_parent.m_progressBar; }
            }

            public ToolTip ToolTip {
                get { return m_parent.m_toolTip; }
            }
        }

        /// <summary>
        /// Maps zero-based planes onto an inverted one-based slider: SetPlane(p) sets the value to
        /// planeCount - p. With 4 planes, plane 2 becomes value 2, labelled "Plane 3".
        /// </summary>
        private class PlaneConverter
            : SliderControl.ValueToLabelConverter,
            SliderControl.LabelToValueConverter {
            private SliderControl m_slider;
            private int m_planeCount;

            public PlaneConverter(SliderControl slider, int planeCount) {
                m_slider = slider;
                m_planeCount = planeCount;
                // The constructor fixes the slider range to 1..planeCount and installs itself as
                // the label converter, overriding the designer's range.
                m_slider.Minimum = 1;
                m_slider.Maximum = m_planeCount;
                m_slider.ValueToLabelConversion = this;
            }

            public int getAsInt(string stringValue) {
                // Reverses getAsString: "Plane 3" with 4 planes gives slider value 2; text that
                // does not parse leaves the current value unchanged.
                stringValue = stringValue.Replace("Plane ", "");
                int v;
                if (!int.TryParse(stringValue, out v)) {
                    return m_slider.Value;
                }
                return m_planeCount - v + 1;
            }

            public string getAsString(int value) {
                return "Plane " + (m_planeCount - value + 1).ToString();
            }

            public void SetPlane(int plane) {
                m_slider.Value = m_planeCount - plane;
            }

            public int GetPlane() {
                // The inverse of SetPlane, giving 0 at the slider maximum and planeCount - 1 at
                // the minimum.
                return m_planeCount - m_slider.Value;
            }
        }

        private class FrameConverter : SliderControl.ValueToLabelConverter {
            /// <summary>
            /// Receives the one-based slider value, so frame index 0 is labelled "Time point 1".
            /// </summary>
            public string getAsString(int value) {
                return "Time point " + value.ToString();
            }
        }
    }
}
