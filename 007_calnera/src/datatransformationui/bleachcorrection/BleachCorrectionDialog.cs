/*
 * Runs the bleach-correction setup dialog over a shared BleachCorrectionModel. Source, channel and
 * save-as adapters bind the designer panels to that model, and two preview objects render the
 * corrected image. Slider events write the preview frame and plane into the model, and the model's
 * PropertyChanged events flow back to refresh the start and raw images and the Run button.
 * Clicking Run turns the chosen method and output option into BleachCorrectionSettings, stores
 * them in Model.Settings and closes with OK. The preview document created in the constructor is
 * released when the form closes.
 */
using calnera.browser;
using calnera.browser.labelprovider;
// using calnera.browser.ImageStackPtr; (a type, not a namespace: ImageStackPtr comes with calnera.browser)
using calnera.data.transformation.bleachcorrection;
using calnera.datatransformation.bleachcorrection;
using calnera.ImageAbstraction;
using BrowserControls;
using BrowserControls.Dialogs;
using System;
using System.IO;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;


namespace calnera.datatransformationui.bleachcorrection
{
    partial class BleachCorrectionDialog : Form
    {
        #region Member variables

        private BleachCorrectionModel m_model;
        /// <summary>
        /// Stays null until a method is chosen. SetCurrentPreview keeps at most one of the two
        /// previews below active at a time.
        /// </summary>
        private PreviewBase m_currentPreview;
        private PreviewBase m_simpleRatioPreview = new SimpleRatioPreview();
        private ExponentialFittingPreview m_exponentialFittingPreview = new ExponentialFittingPreview();

        private PreviewFeedback m_previewFeedback;

        private SaveAsAdapter m_saveAsAdapter;
        private SourceAdapter m_sourceAdapter;
        private ChannelSettingsAdapter m_channelsAdapter;
        private PlaneConverter m_planeConverter;
        
        #endregion

        #region Initialization

        /// <summary>
        /// InitializeComponent must run first, because every following step reads or configures
        /// designer controls.
        /// </summary>
        public BleachCorrectionDialog(BleachCorrectionModel model)
        {
            InitializeComponent();
            DoubleBuffered = true;
            
            // The model
            m_model = model;

            // Adapters for different control parts
            var sp = m_sourcePanel;
            m_sourceAdapter = new SourceAdapter(m_model);
            m_sourceAdapter.InitSourceAdapter(sp);

            m_channelsAdapter = new ChannelSettingsAdapter(m_model, m_channelList, m_channelSettings);

            // Preview settings
            m_model.PreviewFrame = model.Image.Bounds.SizeT / 2;
            // The preview frame and plane start at the middle of the stack through integer
            // division. For SizeT = 10 the frame is 5 and the slider shows 6; for SizeT = 1 the
            // frame is 0.
            m_model.PreviewPlane = model.Image.Bounds.SizeZ / 2;
            
            // The frame slider is 1-based while model frames are 0-based. Every read and write
            // therefore shifts by one.
            m_previewFrameSlider.Minimum = 1;
            m_previewFrameSlider.Maximum = model.Image.Bounds.SizeT;
            m_previewFrameSlider.Value = m_model.PreviewFrame + 1;
            m_previewFrameSlider.ValueToLabelConversion = new FrameConverter();

            // The converter sets the plane slider's range and stores the inverted plane mapping.
            // The plane must go through it, never through m_planeSlider.Value directly.
            m_planeConverter = new PlaneConverter(m_planeSlider, model.Image.Bounds.SizeZ);
            m_planeConverter.SetPlane(model.PreviewPlane);
            // Paired with ReleasePreviewDocument in OnFormClosed.
            m_model.CreatePreviewDocument();

            // Methods
            m_previewFeedback = new PreviewFeedback(this);

            m_simpleRatioPreview.Initialize(m_model, m_previewFeedback);
            m_exponentialFittingPreview.Initialize(m_model, m_previewFeedback);

            // Save as panel
            m_saveAsAdapter = new SaveAsAdapter();
            // Lists the output choices offered in the save-as panel. The Run handler maps each one
            // to a BleachCorrectionOutputMode.
            m_saveAsAdapter.AddDialogParts(m_saveAsPanel, 
                SaveAsOption.Inplace, SaveAsOption.NewFile, SaveAsOption.NewScope, SaveAsOption.NewChannels, 
                SaveAsOption.ExistingScope);

            m_saveAsAdapter.InitExistingScopes(m_model.Document, m_model.Image);
            m_saveAsPanel.CreatePartControls();

            // If the container carries the SizeS modification flag, the default output is a new
            // scope; otherwise it is a new file.
            if (m_model.Document.ImageContainer.Modifications.HasFlag(Modifications.SizeS))
                m_saveAsAdapter.SelectedOption = SaveAsOption.NewScope;
            else
                m_saveAsAdapter.SelectedOption = SaveAsOption.NewFile;

            // An empty or null label yields "Bleach Corrected". A label such as "Scan" yields
            // "Scan - Bleach Corrected".
            m_saveAsAdapter.NewScopeName = ScopeLabelProvider.GetLabelUndecorated(m_model.Image);
            if(string.IsNullOrEmpty(m_saveAsAdapter.NewScopeName))
                m_saveAsAdapter.NewScopeName = "Bleach Corrected";
            else
                m_saveAsAdapter.NewScopeName += " - Bleach Corrected";

            m_saveAsAdapter.RequiredFileSaveCapability = FileSaveCapabilities.BleachCorrection;
            // Path.ChangeExtension replaces only the last extension, so "data.sis" becomes
            // "data.BleachCorrected.sis".
            m_saveAsAdapter.FileName = Path.ChangeExtension(m_model.Document.getFilePath(), "BleachCorrected.sis");

            m_saveAsPanel.WorstStatusChanged += m_saveAsStatusPanel_WorstStatusChanged;

            // Initial model events
            m_model.PropertyChanged += m_model_PropertyChanged;

            // PreviewChannel can still be null here, in which case both updates return without
            // drawing. UpdateStatus still sets the initial Run button state.
            UpdateStartImage();
            UpdateRawImage();
            UpdateStatus();
        }

        #endregion

        #region Properties

        public BleachCorrectionModel Model
        {
            get { return m_model; }
        }


        #endregion

        #region Overrides
        
        /// <summary>
        /// Shutdown order: finish both previews, then deactivate the current one by passing
        /// Undefined. Next, cancel any preview jobs still queued under the model's family, and only
        /// then release the preview document they use.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_simpleRatioPreview.Finish();
            m_exponentialFittingPreview.Finish();
            SetCurrentPreview(BleachCorrectionMethod.Undefined);

            Browser.JobManager.cancelFamily(m_model.PreviewJobFamily);

            m_model.ReleasePreviewDocument();

            base.OnFormClosed(e);
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(8002); // Bleach Correction
            hevent.Handled = true;
        }

        /// <summary>
        /// The method is set only after the form is shown. The resulting "Method" PropertyChanged
        /// event activates the simple-ratio preview on a visible dialog.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            m_model.Method = BleachCorrectionMethod.SimpleRatio;
            m_channelsAdapter.SelectFirstChannel();
        }

        #endregion

        /// <summary>
        /// Uses the model's StartFrame rather than the frame slider, so this image changes only
        /// with start frame, plane or channel.
        /// </summary>
        private void UpdateStartImage()
        {
            var channel = m_model.PreviewChannel;
            if (channel == null)
                return;

            int frame = m_model.StartFrame;
            int plane = m_planeConverter.GetPlane();

            PreviewBase.UpdateImage(m_startImage, m_model.Image, frame, plane, channel.Channel);
        }

        /// <summary>
        /// Converts the 1-based slider value back to a frame index.
        /// </summary>
        private void UpdateRawImage()
        {
            var channel = m_model.PreviewChannel;
            if (channel == null)
                return;

            int frame = m_previewFrameSlider.Value-1;
            int plane = m_planeConverter.GetPlane();

            PreviewBase.UpdateImage(m_rawImage, m_model.Image, frame, plane, channel.Channel);
        }

        /// <summary>
        /// Run stays enabled unless the save-as panel's worst status is an Error. A null status
        /// counts as no error.
        /// </summary>
        private void UpdateStatus()
        {
            bool valid = true;
            bool hasNoError = m_saveAsPanel.WorstStatus == null || m_saveAsPanel.WorstStatus.Type != StatusType.Error;

            m_runButton.Enabled = valid && hasNoError;
        }
        
        /// <summary>
        /// Dispatches on the property name. Names not listed still fall through to UpdateStatus.
        /// </summary>
        void m_model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Method":
                    SetCurrentPreview(m_model.Method);
                    UpdateRawImage();
                    break;
                case "Channel":
                    UpdateStartImage();
                    UpdateRawImage();
                    break;
                case "StartFrame":
                    // Keeps the raw-image frame from preceding the start frame. StartFrame 3 gives
                    // a minimum slider value of 4, which is frame index 3.
                    m_previewFrameSlider.Minimum = m_model.StartFrame + 1;
                    UpdateStartImage();
                    break;
                case "PreviewPlane":
                    UpdateStartImage();
                    UpdateRawImage();
                    break;
                case "PreviewFrame":
                    UpdateRawImage();
                    break;
            }

            UpdateStatus();
        }

        void m_saveAsStatusPanel_WorstStatusChanged(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        /// <summary>
        /// The designer wires this to both ValueChanging and ValueChanged, so the model follows the
        /// slider during a drag and again on release.
        /// </summary>
        private void m_previewPlaneSlider_ValueChanging(object sender, EventArgs e)
        {
            m_model.PreviewPlane = m_planeConverter.GetPlane();
        }

        /// <summary>
        /// Also wired to both slider events. A slider value of 6 stores PreviewFrame 5.
        /// </summary>
        private void m_previewframeslider_valuechanging(object sender, EventArgs e)
        {
            m_model.PreviewFrame = m_previewFrameSlider.Value-1;
        }

        /// <summary>
        /// Undefined or any unlisted method maps to a null preview, which simply deactivates the
        /// old one. Passing the already current method does nothing.
        /// </summary>
        private void SetCurrentPreview(BleachCorrectionMethod method)
        {
            PreviewBase preview = null;
            switch (method)
            {
                case BleachCorrectionMethod.SimpleRatio:
                    preview = m_simpleRatioPreview;
                    break;
                case BleachCorrectionMethod.ExponentialFitting:
                    preview = m_exponentialFittingPreview;
                    break;
            }

            if (m_currentPreview != preview)
            {
                if (m_currentPreview != null)
                    m_currentPreview.SetActivate(false);

                m_currentPreview = preview;

                if (m_currentPreview != null)
                    m_currentPreview.SetActivate(true);

                UpdateStatus();
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // close the window
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Settings are built in three steps: input, output mode, then job. Unless the option is
        /// Inplace, CreateInput is told so. OutputDocument defaults to the input's document and is
        /// replaced only for NewFile.
        /// </summary>
        private void m_runButton_Click(object sender, EventArgs e)
        {
            BleachCorrectionSettings settings = new BleachCorrectionSettings();
            settings.Input = m_model.CreateInput(m_saveAsAdapter.SelectedOption != SaveAsOption.Inplace);
            settings.OutputDocument = settings.Input.Document;

            switch (m_saveAsAdapter.SelectedOption)
            {   
                case SaveAsOption.NewChannels:
                    settings.Mode = BleachCorrectionOutputMode.NewChannels;
                    break;
                case SaveAsOption.NewFile:
                    settings.Mode = BleachCorrectionOutputMode.NewFile;
                    settings.NewTargetScopeName = m_saveAsAdapter.NewScopeName;

                    // The new file's stack layout comes from the target scope description, with
                    // gzip compression when the browser settings request it.
                    StackDescription desc = new StackDescription(BleachCorrectionCommand.GetTargetScopeDescription(settings, m_model.Image));
                    if (Browser.BrowserSettings.UseGZIP)
                        desc.Compression = ImageStackPtr.CompressionGzip;

                    settings.OutputDocument = Browser.DocumentHandler.createDocument(m_saveAsAdapter.FileName, desc);

                    // A failed document creation leaves the dialog open with Model.Settings
                    // unchanged.
                    if (settings.OutputDocument == null)
                    {
                        MessageBox.Show("There was a problem creating the new file.", "Error", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        return;
                    }

                    break;
                case SaveAsOption.NewScope:
                    settings.Mode = BleachCorrectionOutputMode.NewScope;
                    settings.NewTargetScopeName = m_saveAsAdapter.NewScopeName;
                    break;
                case SaveAsOption.ExistingScope:
                    settings.Mode = BleachCorrectionOutputMode.ExistingScope;
                    settings.ExistingTargetScopeId = m_saveAsAdapter.ExistingScopeId;
                    break;
                case SaveAsOption.Inplace:
                    settings.Mode = BleachCorrectionOutputMode.Inplace;
                    break;
                // An unknown save option or method returns without closing or storing settings.
                default:
                    return;
            }

            switch (m_model.Method)
            {
                case BleachCorrectionMethod.SimpleRatio:
                    settings.Job = new BleachCorrectionSimpleRatioJob();
                    break;
                case BleachCorrectionMethod.ExponentialFitting:
                    BleachCorrectionExponentialFitJob job = new BleachCorrectionExponentialFitJob(false);                   
                    settings.Job = job;
                    break;
                default:
                    return;
            }

            // Set back as model i.e. result
            m_model.Settings = settings;

            // close the window
            DialogResult = DialogResult.OK;
            Close();
        }

        #region Helper classes

        /// <summary>
        /// Gives the preview objects narrow access to the dialog: the corrected-image box, the
        /// progress label and the three caption labels.
        /// </summary>
        class PreviewFeedback : IPreviewFeedback
        {
            private BleachCorrectionDialog m_parent;
            public PreviewFeedback(BleachCorrectionDialog parent)
            {
                m_parent = parent;
            }

            public PictureBox PreviewImage
            {
                get { return m_parent.m_correctedImage; }
            }

            public Label ProgressLabel
            {
                get { return m_parent.m_progressLabel; }
            }

            /// <summary>
            /// N3 formats with three decimals, so a mean of 12.3456 shows as "12.346" and a ratio
            /// of 1.5 shows as "1.500x".
            /// </summary>
            public void SetValues(double startMean, double originalMean, double ratio)
            {
                m_parent.m_startImageLabel.Text = String.Format("Start image: Mean Intensity {0:N3}", startMean);
                m_parent.m_originalImageLabel.Text = String.Format("Original: Mean Intensity {0:N3}", originalMean);
                m_parent.m_correctedImageLabel.Text = String.Format("Corrected: Scale {0:N3}x", ratio);
            }

            public void ClearValues()
            {
                m_parent.m_startImageLabel.Text = "Start image";
                m_parent.m_originalImageLabel.Text = "Original";
                m_parent.m_correctedImageLabel.Text = String.Empty;
            }
        }

        /// <summary>
        /// Maps between slider values and plane indices in reverse: slider value v means plane
        /// planeCount - v and is labelled "Plane (planeCount - v + 1)". With 5 planes, plane 0 is
        /// slider 5 and is labelled "Plane 1", while plane 4 is slider 1 and is labelled "Plane 5".
        /// </summary>
        class PlaneConverter : SliderControl.ValueToLabelConverter, SliderControl.LabelToValueConverter
        {
            SliderControl m_slider;
            int m_planeCount;
            public PlaneConverter(SliderControl slider, int planeCount)
            {
                m_slider = slider;
                m_planeCount=planeCount;
                m_slider.Minimum = 1;
                m_slider.Maximum = m_planeCount;
                m_slider.ValueToLabelConversion = this;
            }

            /// <summary>
            /// Inverse of getAsString: with 5 planes, "Plane 2" gives slider value 4. Unparsable
            /// text keeps the current slider value.
            /// </summary>
            public int getAsInt(string stringValue)
            {
                stringValue = stringValue.Replace("Plane ", "");
                int val;
                if (!Int32.TryParse(stringValue, out val))
                    return m_slider.Value;

                return m_planeCount - val + 1;
            }

            public string getAsString(int value)
            {
                return "Plane " + (m_planeCount-value+1);
            }

            /// <summary>
            /// With the slider range 1..planeCount, valid planes are 0..planeCount-1. Plane 2 of 5
            /// sets the slider to 3.
            /// </summary>
            public void SetPlane(int plane)
            {
                m_slider.Value = m_planeCount - plane;
            }

            public int GetPlane()
            {
                return m_planeCount - m_slider.Value;
            }
        }

        /// <summary>
        /// The frame slider value is already 1-based, so it is shown unchanged: value 6 displays
        /// "Time point 6" for frame index 5.
        /// </summary>
        class FrameConverter : SliderControl.ValueToLabelConverter
        {
            public string getAsString(int value)
            {
                return "Time point "+value;
            }
        }
        #endregion
    }
}
