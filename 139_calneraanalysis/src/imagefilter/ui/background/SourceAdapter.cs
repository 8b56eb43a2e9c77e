/*
 * Keeps the background-extraction controls of a SourceControl and the MethodSettings of a
 * BackgroundSubtractionModel in step in both directions. The constructor sets the threshold range
 * from the pixel type, lists candidate background images, pushes the current settings into the
 * controls and only then attaches its handlers, so those first assignments write nothing back.
 * Each control handler writes one part of MethodSettings and calls one of the model's Notify
 * methods; OnModelPropertyChanged goes the other way and refreshes the controls through
 * UpdateSettings. The m_updating flag, shared by all handlers, stops each direction from echoing
 * back into the other.
 */
using System;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using calnera.browser;
using calnera.units;
using calnera.ImageAbstraction;
// using calnera.browser.desktop; (no such namespace; nothing of it is used here)
using calnera.analysis.binaryImageToImage.operations;
using calnera.browser.labelprovider;
using calnera.processing.settings;
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;
// using calnera.processing.Interop.serviceLocator; (no such namespace; nothing of it is used here)

namespace calnera.analysis.imagefilter.ui.background
{
	internal class SourceAdapter
	{
		/// <summary>
		/// Re-entrancy flag, set while a handler is writing, so the control and model events raised
		/// by its own writes return at once instead of looping.
		/// </summary>
		private Boolean m_updating;
		private BackgroundSubtractionModel m_model;
        private SourceControl m_sourceControl;
        /// <summary>
        /// Bounds given to the threshold box; the ±100000 set in the constructor stays for any
        /// pixel type other than Gray8, Gray16 and Gray32.
        /// </summary>
        private Int64 MinIntensityValue;
        private Int64 MaxIntensityValue;

        public SourceAdapter(BackgroundSubtractionModel model, SourceControl sourceControl)
        {
            m_model = model;
            m_sourceControl = sourceControl;
            MinIntensityValue = -100000;
            MaxIntensityValue = 100000;
            // isInt stays true only for pixel types outside the three switch cases and then gives
            // the threshold box four decimal places; the listed gray types get whole numbers over
            // their full unsigned range, e.g. 0 to 65535 for Gray16.
            bool isInt = true;

            if (m_model.Scope != null)
            {
                switch (m_model.Scope.PixelType)
                {
                    case PixelType.Gray8:
                        MinIntensityValue = 0;
                        MaxIntensityValue = 255;
                        isInt = false;
                        break;
                    case PixelType.Gray16:
                        MinIntensityValue = 0;
                        MaxIntensityValue = 65535;
                        isInt = false;
                        break;
                    case PixelType.Gray32:
                        MinIntensityValue = 0;
                        MaxIntensityValue = 4294967295;
                        isInt = false;
                        break;
                    default:
                        break;
                }
            }

            m_sourceControl.ExtractionThreshold.Minimum = MinIntensityValue;
            m_sourceControl.ExtractionThreshold.Maximum = MaxIntensityValue;
            m_sourceControl.ExtractionThreshold.DecimalPlaces = isInt ? 4 : 0;

            // Candidates are listed before UpdateSettings so that, in manual image mode, it can
            // find and select the stored image id among them.
            if (model.Scope != null)
                InitExistingScopes(model.Document, model.Scope);
            // Runs before any handler is attached, so the values it puts into the controls raise
            // no writes back into the model.
            UpdateSettings();

            // Register for notifications.
            (m_model as INotifyPropertyChanged).PropertyChanged += OnModelPropertyChanged;

            // Register for UI action.
            m_sourceControl.BackgroundType.SelectionChanged += BackgroundType_SelectionChanged;
            m_sourceControl.ExtractionMethod.SelectionChanged += BackgroundExtractionMethod_SelectedChanged;
            // Both checkboxes share one handler because the averaging mode is decided by the pair
            // together.
            m_sourceControl.ExtractionMeanOverPlanes.CheckedChanged += BackgroundExtractionSource_CheckedChanged;
            m_sourceControl.ExtractionMeanOverFrames.CheckedChanged += BackgroundExtractionSource_CheckedChanged;
            m_sourceControl.ExtractionDiameterSlider.ValueChanging += BackgroundExtractionDiameter_SliderChanging;
            m_sourceControl.ExtractionDiameterSlider.ValueChanged += BackgroundExtractionDiameter_SliderChanged;
            m_sourceControl.ExtractionDiameter.UnitValuePropertyChanged += BackgroundExtractionDiameter_UnitValueChanged;
            m_sourceControl.ExtractionScope.SelectedIndexChanged += BackgroundScope_SelectedIndexChanged;
            m_sourceControl.ExtractionThresholder.SelectedIndexChanged += BackgroundExtractionThresholder_SelectedIndexChanged;
            m_sourceControl.ExtractionThreshold.ValueChanged += BackgroundExtractionThreshold_ValueChanged;
            m_sourceControl.SubtractionMethod.SelectedIndexChanged += BackgroundSubtraction_SelectedIndexChanged;
        }

        protected Boolean IsUniformExtraction()
        {
            // ConstantInput true corresponds to BackgroundType index 1, whose modes use the
            // threshold box or the thresholder list instead of an image.
            return m_model.MethodSettings.ConstantInput;
        }

        protected Int32 GetExtractionIndex()
        {
            // ExtractionMethod list order: index 0 is Automatic, index 1 is Manual; any method
            // other than Manual maps to 0.
            if (m_model.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Manual)
                return 1;
            else
                return 0;
        }

        protected Int32 GetExtractionThresholder()
        {
            // Position of each thresholder in the ExtractionThresholder list; an unlisted value
            // selects index 1, the Huang entry.
            // BackgroundExtractionThresholder_SelectedIndexChanged holds the reverse mapping, and
            // both must keep the same order.
            switch(m_model.MethodSettings.ThresholdType)
            {
                case Thresholder.Mean:
                    return 0;
                case Thresholder.Huang:
                    return 1;
                case Thresholder.Li:
                    return 2;
                case Thresholder.Otsu:
                    return 3;
                case Thresholder.Yen:
                    return 4;
                default:
                    return 1;
            }
        }

        protected String GetBackgroundScope()
        {
            // Only the manual image mode uses a stored image id; every other mode gets an empty
            // string.
            if (m_model.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Manual && !m_model.MethodSettings.ConstantInput)
            {
                return m_model.MethodSettings.ImageSetStrId;
            }
            return String.Empty;
        }

        public void InitExistingScopes(Document document, IImage5D sourceImage)
        {
            String sourceScopeId = sourceImage.Id;
            Rectangle sourceBounds = sourceImage.Bounds.Bounds2D;
            PixelType type = sourceImage.PixelType;
            var stack = document.ImageContainer;
            // An image qualifies as a background source when it has the source's 2D bounds and
            // pixel type, each of its Z, T and C sizes is 1 or equal to the source's, and it is
            // not the source itself; e.g. a single-plane image can serve a 10-plane source of the
            // same XY size.
            var scopes = Enumerable
                .Range(0, stack.ImageCount)
                .Select(i => stack.GetImageAt(i))
                .Where(s =>
                {
                    PixelBounds bounds = s.Bounds;
                    if (bounds.Bounds2D.Equals(sourceBounds) && s.PixelType == type)
                        if (bounds.SizeZ == 1 || bounds.SizeZ == sourceImage.Bounds.SizeZ)
                            if (bounds.SizeT == 1 || bounds.SizeT == sourceImage.Bounds.SizeT)
                                if (bounds.SizeC == 1 || bounds.SizeC == sourceImage.Bounds.SizeC)
                                    if (s.Id != sourceScopeId)
                                        return true;
                    return false;
                })
                .Select(s => s.Id);

            // Descriptors from the label provider are kept only for qualifying ids, so the list
            // holds ScopeDescriptor items, which the scope handlers cast back.
            var descriptors = ScopeLabelProvider.GetAllScopeDescriptors(document, true)
                .Where(s => scopes.Contains(s.ScopeId))
                .ToArray();

            m_sourceControl.ExtractionScope.Items.Clear();
            m_sourceControl.ExtractionScope.Items.AddRange(descriptors);

            // With no candidates the list is disabled and left without a selection, and switching
            // to manual image mode then stores a null image id.
            if(descriptors.Length == 0)
            {
                m_sourceControl.ExtractionScope.Enabled = false;
                return;
            }

            // Selecting the first entry raises no model write when called from the constructor,
            // because the handlers are attached afterwards.
            m_sourceControl.ExtractionScope.SelectedIndex = 0;
        }

        protected void UpdateSettings()
        {
            m_sourceControl.SuspendLayout();

            // UI controls update.
            Boolean isReference = IsUniformExtraction();
            // Each of the four CorrectionMethod and ConstantInput combinations shows one editor:
            // Manual plus constant the threshold box, Automatic plus constant the thresholder
            // list, Manual plus image the image list, Automatic plus image the blur diameter. The
            // averaging checkboxes (isMinimum) stay visible only in the two automatic modes.
            Boolean isMinimum = true;
            Boolean isBlur = false;
            Boolean isScale = false;
            Boolean isThreshold = false;
            Boolean isThresholder = false;

            if (m_model.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Manual && m_model.MethodSettings.ConstantInput)
            {
                m_sourceControl.ExtractionThreshold.Value = (decimal)m_model.MethodSettings.Threshold;
                isMinimum = false;
                isThreshold = true;
            }
            else if (m_model.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Automatic && m_model.MethodSettings.ConstantInput)
            {
                m_sourceControl.ExtractionThresholder.SelectedIndex = GetExtractionThresholder();
                isThresholder = true;
            }
            else if (m_model.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Manual && !m_model.MethodSettings.ConstantInput)
            {
                // The stored id is selected only if it is among the listed candidates; otherwise
                // the list keeps its current selection.
                if (m_sourceControl.ExtractionScope.Items.Count > 0)
                {
                    var scopeId = GetBackgroundScope();
                    var desc = m_sourceControl.ExtractionScope.Items.OfType<ScopeDescriptor>().Where(s => s.ScopeId == scopeId).FirstOrDefault();
                    if(desc != null)
                    {
                        m_sourceControl.ExtractionScope.SelectedItem= desc;
                    }
                }
                isMinimum = false;
                isScale = true;
            }
            else if(m_model.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Automatic && !m_model.MethodSettings.ConstantInput)
            {
                // The slider spans 0 to 255 over 0 to maxSigma, so its value is blur / maxSigma ×
                // 255, truncated; with a smallest pixel size of 0.5 maxSigma is 127.5, and a blur
                // of 64 gives 128.
                double maxSigma = MaximumSigma(m_model.Scope);
                double blur = m_model.MethodSettings.BlurDiameter;
                m_sourceControl.ExtractionDiameterSlider.Value = (int)(blur / maxSigma * 255.0);
                m_sourceControl.ExtractionDiameter.UnitValue = Length.Micrometers(blur).AsUnitValue();
                isBlur = true;
            }

            // Checkbox state is the inverse of averaging along that axis: SinglePlane checks both
            // boxes, MeanOverPlanesAndFrames clears both, and MeanOverPlanes clears only the
            // planes box.
            switch(m_model.MethodSettings.BackgroundCorrectionAveragingMode)
            {
                case BackgroundCorrectionAveragingMode.SinglePlane:
                    m_sourceControl.ExtractionMeanOverPlanes.Checked = true;
                    m_sourceControl.ExtractionMeanOverFrames.Checked = true;
                    break;
                case BackgroundCorrectionAveragingMode.MeanOverPlanes:
                    m_sourceControl.ExtractionMeanOverPlanes.Checked = false;
                    m_sourceControl.ExtractionMeanOverFrames.Checked = true;
                    break;
                case BackgroundCorrectionAveragingMode.MeanOverFrames:
                    m_sourceControl.ExtractionMeanOverPlanes.Checked = true;
                    m_sourceControl.ExtractionMeanOverFrames.Checked = false;
                    break;
                case BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames:
                    m_sourceControl.ExtractionMeanOverPlanes.Checked = false;
                    m_sourceControl.ExtractionMeanOverFrames.Checked = false;
                    break;
            }

            // Every caller runs this either before the handlers are attached or with m_updating
            // set, so these assignments do not re-enter the selection handlers.
            m_sourceControl.BackgroundType.SelectedIndex = isReference ? 1 : 0;
            m_sourceControl.ExtractionMethod.SelectedIndex = GetExtractionIndex();
            // The SubtractionMethod list order must match SubtractionType's numeric values, since
            // the enum is cast straight to an index here and back in
            // BackgroundSubtraction_SelectedIndexChanged.
            m_sourceControl.SubtractionMethod.SelectedIndex = (Int32)m_model.MethodSettings.SubtractionMethod;

            m_sourceControl.ExtractionMeanOverPlanes.Visible = isMinimum;
            m_sourceControl.ExtractionMeanOverFrames.Visible = isMinimum;
            m_sourceControl.ExtractionDiameterLabel.Visible = isBlur;
            m_sourceControl.ExtractionDiameterPanel.Visible = isBlur;
            m_sourceControl.ExtractionScopeLabel.Visible = isScale;
            m_sourceControl.ExtractionScope.Visible = isScale;
            m_sourceControl.ExtractionThresholdLabel.Visible = isThreshold;
            m_sourceControl.ExtractionThreshold.Visible = isThreshold;
            m_sourceControl.ExtractionThresholderLabel.Visible = isThresholder;
            m_sourceControl.ExtractionThresholder.Visible = isThresholder;

            m_sourceControl.ResumeLayout();
        }

        private void BackgroundType_SelectionChanged(object sender, EventArgs e)
        {
            if (m_updating) return;

            // Changing the background type reuses the method handler, which reads both lists
            // together to pick one of the four modes.
            BackgroundExtractionMethod_SelectedChanged(null, EventArgs.Empty);
        }

        private void BackgroundExtractionMethod_SelectedChanged(object sender, EventArgs e)
        {
            if (m_updating) return;
            m_updating = true;

            // BackgroundType index 1 means constant input; within either type ExtractionMethod
            // index 0 is Automatic and 1 is Manual. Any other index leaves the settings untouched.
            if(m_sourceControl.BackgroundType.SelectedIndex == 1)
            {
                switch(m_sourceControl.ExtractionMethod.SelectedIndex)
                {
                    case 0:
                        m_model.MethodSettings.CorrectionMethod = ImageCorrectionMethod.Automatic;
                        m_model.MethodSettings.ConstantInput = true;
                        break;
                    case 1:
                        m_model.MethodSettings.CorrectionMethod = ImageCorrectionMethod.Manual;
                        m_model.MethodSettings.ConstantInput = true;
                        break;
                }
            }
            else
            {
                switch(m_sourceControl.ExtractionMethod.SelectedIndex)
                {
                    case 0:
                        m_model.MethodSettings.CorrectionMethod = ImageCorrectionMethod.Automatic;
                        m_model.MethodSettings.ConstantInput = false;
                        break;
                    case 1:
                        m_model.MethodSettings.CorrectionMethod = ImageCorrectionMethod.Manual;
                        m_model.MethodSettings.ConstantInput = false;
                        // Switching to manual image mode stores the first candidate's id, or null
                        // when there are none, in place of any earlier id.
                        m_model.MethodSettings.ImageSetStrId =  m_sourceControl.ExtractionScope.Items.Count == 0 ? 
                            null :
                            (m_sourceControl.ExtractionScope.Items[0] as ScopeDescriptor).ScopeId;
                        break;
                }
            }

            // UpdateSettings and the notify call both run with the guard set, so the control
            // changes made here and any PropertyChanged the notify raises are ignored by this
            // adapter.
            UpdateSettings();
            m_model.NotifyExtractionMethodChanged();

            m_updating = false;
        }

        private void BackgroundExtractionSource_CheckedChanged(object sender, EventArgs e)
        {
            if (m_updating) return;
            m_updating = true;

            // The four checkbox states map to the four averaging modes, inverse of UpdateSettings:
            // both checked is SinglePlane, only planes checked is MeanOverFrames, only frames
            // checked is MeanOverPlanes, none checked is MeanOverPlanesAndFrames.
            if(m_sourceControl.ExtractionMeanOverPlanes.Checked)
            {
                if(m_sourceControl.ExtractionMeanOverFrames.Checked)
                    m_model.MethodSettings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.SinglePlane;
                else
                    m_model.MethodSettings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.MeanOverFrames;
            }
            else if(m_sourceControl.ExtractionMeanOverFrames.Checked)
                m_model.MethodSettings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.MeanOverPlanes;
            else
                m_model.MethodSettings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames;

            m_model.NotifyExtractionSettingChanged();

            m_updating = false;
        }

        private void BackgroundExtractionThresholder_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_updating) return;

            // Indices 0 to 4 mirror GetExtractionThresholder; any other index, such as -1 with
            // nothing selected, leaves ThresholdType as it was, though the change is still
            // notified.
            switch(m_sourceControl.ExtractionThresholder.SelectedIndex)
            {
                case 0:
                    m_model.MethodSettings.ThresholdType = Thresholder.Mean;
                    break;
                case 1:
                    m_model.MethodSettings.ThresholdType = Thresholder.Huang;
                    break;
                case 2:
                    m_model.MethodSettings.ThresholdType = Thresholder.Li;
                    break;
                case 3:
                    m_model.MethodSettings.ThresholdType = Thresholder.Otsu;
                    break;
                case 4:
                    m_model.MethodSettings.ThresholdType = Thresholder.Yen;
                    break;
            }

            m_model.NotifyExtractionSettingChanged();

            m_updating = false;
        }

        private void BackgroundExtractionDiameter_SliderChanging(object sender, EventArgs e)
        {
            if (m_updating) return;
            m_updating = true;

            // While the slider moves, only the displayed diameter follows it (blur = value / 255 ×
            // maxSigma, e.g. 128 gives 64 when maxSigma is 127.5); the model and channels are
            // written only by the ValueChanged handler.
            Double maxSigma = MaximumSigma(m_model.Scope);
            Double blur = (Double)m_sourceControl.ExtractionDiameterSlider.Value / 255.0 * maxSigma;
            // Setting the diameter raises UnitValuePropertyChanged, whose handler returns early
            // because the guard is set.
            m_sourceControl.ExtractionDiameter.UnitValue = Length.Micrometers(blur).AsUnitValue();

            m_updating = false;
        }

        private void BackgroundExtractionDiameter_SliderChanged(object sender, EventArgs e)
        {
            if (m_updating) return;
            m_updating = true;

            Double maxSigma = MaximumSigma(m_model.Scope);
            Double blur = (Double)m_sourceControl.ExtractionDiameterSlider.Value / 255.0 * maxSigma;
            m_sourceControl.ExtractionDiameter.UnitValue = Length.Micrometers(blur).AsUnitValue();

            // The value is read back from the diameter control and its base value scaled by 1e6,
            // so model and channels get the figure the control holds rather than the raw slider
            // product.
            blur = m_sourceControl.ExtractionDiameter.UnitValue.NumericBaseValue * 1e6;
            // Every channel's Sigma gets the same blur that is stored as BlurDiameter.
            foreach (var chan in m_model.Channels)
                chan.Sigma = blur;
            m_model.MethodSettings.BlurDiameter = blur;
            m_model.NotifyExtractionSettingChanged();

            m_updating = false;
        }

        private void BackgroundExtractionDiameter_UnitValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_updating) return;
            m_updating = true;

            Double maxSigma = MaximumSigma(m_model.Scope);
            // A typed diameter is held between maxSigma / 255 and maxSigma, one slider step and
            // the slider's end; with maxSigma 127.5, 200 becomes 127.5 (slider 255) and 0.1
            // becomes 0.5 (slider 1). The text field itself keeps the typed value.
            Double blur = Math.Clamp(m_sourceControl.ExtractionDiameter.UnitValue.NumericBaseValue * 1e6, (Double)maxSigma / 255.0, maxSigma);
            m_sourceControl.ExtractionDiameterSlider.Value = (Int32)(blur / maxSigma * 255.0);

            foreach (var chan in m_model.Channels)
                chan.Sigma = blur;
            m_model.MethodSettings.BlurDiameter = blur;
            m_model.NotifyExtractionSettingChanged();

            m_updating = false;
        }

        private void BackgroundExtractionThreshold_ValueChanged(object sender, EventArgs e)
        {
            if (m_updating) return;
            m_updating = true;

            m_model.MethodSettings.Threshold = (Double)m_sourceControl.ExtractionThreshold.Value;
            m_model.NotifyExtractionSettingChanged();

            m_updating = false;
        }

        private void BackgroundScope_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_updating) return;
            m_updating = true;

            // The chosen descriptor's ScopeId becomes the background image id used in manual image
            // mode.
            m_model.MethodSettings.ImageSetStrId = (m_sourceControl.ExtractionScope.SelectedItem as ScopeDescriptor).ScopeId;
            m_model.NotifyExtractionSettingChanged();

            m_updating = false; ;
        }

        private void BackgroundSubtraction_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_updating) return;
            m_updating = true;

            m_model.MethodSettings.SubtractionMethod = (SubtractionType)m_sourceControl.SubtractionMethod.SelectedIndex;
            m_model.NotifySubtractionMethodChanged();

            m_updating = false;
        }

        private void OnModelPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Reacts to only three property names and ignores the rest; the guard keeps the
            // control writes made here from reaching the UI handlers and being written back to the
            // model.
            if (m_updating) return;
            m_updating = true;

            Boolean isReference = m_sourceControl.BackgroundType.SelectedIndex == 1;
            Boolean isConstant = IsUniformExtraction();

            switch (e.PropertyName)
            {
                case "ExtractionMethod":
                    {
                        // BackgroundType is corrected only when it disagrees with ConstantInput,
                        // before the method index and the full refresh.
                        if (isReference != isConstant)
                            m_sourceControl.BackgroundType.SelectedIndex = isConstant ? 1 : 0;

                        m_sourceControl.ExtractionMethod.SelectedIndex = GetExtractionIndex();
                        UpdateSettings();
                    }
                    break;
                case "ExtractionSetting":
                    {
                        UpdateSettings();
                    }
                    break;
                case "SubtractionMethod":
                    {
                        m_sourceControl.SubtractionMethod.SelectedIndex = (Int32)m_model.MethodSettings.SubtractionMethod;
                    }
                    break;
            }

            m_updating = false;
        }

        private static Double MaximumSigma(IImage5D image)
        {
            // The upper blur limit is 255 times the smallest pixel size, with Z counted only when
            // there is more than one plane; the 255 cancels the slider's scale, so each slider
            // step equals one smallest pixel, e.g. 0.5 × 0.5 on a single plane gives 127.5.
            Double minPixelSize = Math.Min(image.PixelSize.X, image.PixelSize.Y);
            if (image.Bounds.SizeZ > 1)
                minPixelSize = Math.Min(minPixelSize, image.PixelSize.Z);
            return 255.0 * minPixelSize;
        }
    }
}
