/*
 * Shows where and in what shape a data transformation result will be stored. It lists the bounds,
 * plane, frame and channel ranges, pixel size and estimated byte size of a scope description, and
 * keeps one of three targets: a new image set in the current document, an existing image set, or a
 * new document file. The target lives in TargetDocumentName, TargetScopeName and ExistingScopeId:
 * a non-empty TargetDocumentName means a file, a non-null ExistingScopeId means an existing set,
 * and otherwise a new set is created. Construction picks a file target when the document forbids
 * the needed modifications. Later calls to setSourceScope, setTransformationSuffix and
 * initializeFromScopeDescription, and the Edit dialog, update the target and raise
 * ResultInvalidated when the file-format check changes.
 */
namespace calnera.data.transformation.control;

using calnera.ImageAbstraction;
using calnera.units.text;
using calnera.units;

using calnera.data.transformation.util;

using calnera.browser;
// using calnera.browser.interfaces; (not in this code base; nothing of it is used here)
using calnera.browser.labelprovider;

using BrowserControls.Dialogs;
using BrowserControls;


using System;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.IO;

/// <summary>
/// Turns zero-based slider positions into one-based time point labels.
/// </summary>
internal class FrameLabelConverter : BrowserControls.SliderControl.ValueToLabelConverter
{
    private BrowserControls.SliderControl m_slider;
    public FrameLabelConverter(BrowserControls.SliderControl slider)
    {
        this.m_slider = slider;
    }

    public virtual string getAsString(int value)
    {
        // Position 0 reads "Time point 1" and position 4 reads "Time point 5".
        return "Time point " + (value + 1);
    }
}

/// <summary>
/// Mirrors the slider range so the highest slider position shows the lowest plane number. With
/// Minimum 1 and Maximum 10, value 10 shows "Plane 1" and value 1 shows "Plane 10".
/// </summary>
internal class PlaneLabelConverter : BrowserControls.SliderControl.ValueToLabelConverter, BrowserControls.SliderControl.LabelToValueConverter
{
    private BrowserControls.SliderControl m_slider;
    public PlaneLabelConverter(BrowserControls.SliderControl slider)
    {
        this.m_slider = slider;
    }

    /// <summary>
    /// Strips the "Plane " prefix and applies the same mirror, which is its own inverse. With
    /// Minimum 1 and Maximum 10, "Plane 3" gives 10 - 3 + 1 = 8. Text that does not parse as an
    /// integer keeps the slider at its current Value.
    /// </summary>
    public int getAsInt(string stringValue)
    {
        stringValue = stringValue.Replace("Plane ", "");
        int value;
        if (!int.TryParse(stringValue, out value))
        {
            return this.m_slider.Value;
        }
        return this.m_slider.Maximum - value + this.m_slider.Minimum;
    }

    public virtual string getAsString(int value)
    {
        return "Plane " + (this.m_slider.Maximum - value + this.m_slider.Minimum);
    }
}

/// <summary>
/// Holds the target choice and shows the shape of the result. TargetDocumentName, TargetScopeName
/// and ExistingScopeId are changed together, so only one target kind is active at a time.
/// </summary>
internal class DataTransformationResultControl : UserControl
{
    private Document m_document;

    private IImage5D m_image;

    private PixelType m_targetPixelType;

    /// <summary>
    /// This flag is only relevant for the suggested default file name and the
    /// suggested default scope name. When the user changes the file path or
    /// scope name manually, this flag is set to <c>true</c>.
    /// </summary>
    private bool m_customName;

    /// <summary>
    /// A derivative of <see cref="KnownMeasureInfos.Length"/> that is adapted for the data transformation dialog.
    /// </summary>
    private MeasureInfo m_measureInfo;

    /// <summary>
    /// The help topic ID for the dialog.
    /// </summary>
    private int m_helpId;

    /// <summary>
    /// This property contains a file name if the result is saved to a new
    /// document, otherwise it is empty.
    /// </summary>
    public string TargetDocumentName { get; private set; }

    /// <summary>
    /// This property contains a scope name if the result is saved to a new
    /// image set, otherwise it is <c>null</c> or empty.
    /// </summary>
    public string TargetScopeName { get; private set; }

    /// <summary>
    /// This property contains the id of an existing scope if the result is
    /// saved to it, otherwise this is <c>null</c>.
    /// </summary>
    public string ExistingScopeId { get; private set; }

    /// <summary>
    /// This event is triggered when the error message changes.
    /// </summary>
    public event EventHandler ResultInvalidated;

    /// <summary>
    /// Used in the suggested scope name, the suggested file name and the fallback name.
    /// setTransformationSuffix replaces it and regenerates the current suggestion.
    /// </summary>
    private string m_transformationSuffix = "transformed";
    /// <summary>
    /// Empty while the target is valid. Only invokeResultModified changes it.
    /// </summary>
    public string ErrorMessage { get; private set; } = string.Empty;

    public DataTransformationResultControl(Document document, int helpId)
    {
        m_document = document;
        m_helpId = helpId;

        MeasureInfo lengthInfo = KnownMeasureInfos.Length;
        // A separate instance with its own caption, so the "0.##" format set next (at most two
        // decimals) does not go onto KnownMeasureInfos.Length itself.
        m_measureInfo = new MeasureInfo("Cropped Pixel Size", lengthInfo.Items, lengthInfo.BaseUnitIndex, lengthInfo.DefaultUnitIndex, lengthInfo.Dimensions);
        m_measureInfo.NumberFormatString = "0.##";

        // Must run before initializeFromDocument, which writes the text and tooltip of
        // m_scopeTextBox.
        InitializeComponent();

        
        TargetDocumentName = string.Empty;
        ExistingScopeId = null;

        this.initializeFromDocument(document);
    }

    /// <summary>
    /// Checks the file extension only when the target is a file or the pixel type is compound. The
    /// extension must match one of DetermineCompatibleImageFormats, ignoring case, and the message
    /// suggests the first one. For example, a UINT16 target saved as "out.czi" is only allowed
    /// "sis", so the error reads "use sis instead". For a compound type with an image set target,
    /// the extension is empty and the error is set.
    /// </summary>
    private void invokeResultModified()
    {
        string error = string.Empty;
        if (PixelTypeExtensions.Info(m_targetPixelType).IsCompound || !string.IsNullOrEmpty(TargetDocumentName))
        {
            string extension = System.IO.Path.GetExtension(TargetDocumentName ?? string.Empty) ?? string.Empty;

            var formats = DetermineCompatibleImageFormats(m_targetPixelType);
            
            if (!formats.Any(f => extension.Equals("." + f, StringComparison.OrdinalIgnoreCase)))
            {
                error = "Output file has an invalid file format, use " + formats[0] + " instead.";
            }
        }
        
        // Listeners are notified only when the message actually changes, not on every call.
        if (error != ErrorMessage)
        {
            ErrorMessage = error;
            ResultInvalidated?.Invoke(this, new EventArgs());
        }
    }

    /// <summary>
    /// A null document counts as writable. Otherwise the document is read-only when its container
    /// refuses this combined set of modifications.
    /// </summary>
    protected bool isReadOnly(Document document)
    {
        if (document == null)
            return false;

        // allowed operations that need to overwrite the document
        Modifications allowed = Modifications.Pixel |
            Modifications.Bounds |
            Modifications.PixelSize |
            Modifications.PixelUnit |
            Modifications.Scaling;

        return !document.ImageContainer.IsModificationAllowed(allowed);
    }

    /// <summary>
    /// A null document is ignored and the previous one is kept. A read-only document forces a new
    /// file as the default target; otherwise the default is a new image set in this document.
    /// </summary>
    public void initializeFromDocument(Document document)
    {
        if (document == null)
            return;

        m_document = document;

        // set default target file name if it cannot not be overwritten
        if (isReadOnly(m_document))
        {
            this.initializeTargetFileName();
            return;
        }

        // otherwise use a scope name as default target
        this.initializeTargetScopeName();
    }

    /// <summary>
    /// Builds a name from the source label and the suffix, then makes it unique within the
    /// container. With label "Cells" and suffix "transformed" it yields "Cells - transformed". If
    /// that name is taken, it tries "Cells - transformed 2", then 3, and so on until GetImage
    /// returns null. With no image or a blank label, the bare suffix is the base.
    /// </summary>
    private string getTargetScopeName()
    {
        // this is the suggested scope name and must not be changed when
        // the user has manually specified a different default name
        string targetScopeName;

        if (m_image == null)
        {
            targetScopeName = m_transformationSuffix;
        }
        else
        {
            string sourceScopeName = ScopeLabelProvider.GetLabelUndecorated(m_image);

            if (string.IsNullOrWhiteSpace(sourceScopeName))
            {
                targetScopeName = m_transformationSuffix;
            }
            else
            {
                targetScopeName = $"{sourceScopeName} - {m_transformationSuffix}";
            }
        }

        // always make sure the default target scope name is available
        if (m_document.ImageContainer.GetImage(targetScopeName) != null)
        {
            int pos = 2;
            string tmp;
            do
            {
                tmp = $"{targetScopeName} {pos++}";
            } while (m_document.ImageContainer.GetImage(tmp) != null);

            targetScopeName = tmp;
        }

        return targetScopeName;
    }

    /// <summary>
    /// Puts the new file next to the source file. For example, "C:\data\a.czi" with a UINT16 target
    /// becomes "C:\data\a-transformed.sis". Any exception while building the path falls back to the
    /// bare suffix, with no directory or extension.
    /// </summary>
    private string getTargetFileName()
    {
        // this is the suggested file name and must not be changed when
        // the user has manually specified a different default name
        try
        {
            string sourceFileName = System.IO.Path.GetFileNameWithoutExtension(m_document.getFilePath());
            string path = System.IO.Path.GetDirectoryName(m_document.getFilePath());

            // The first entry is the preferred format: czi for compound pixel types, sis
            // otherwise.
            string targetFileExtension = DetermineCompatibleImageFormats(m_targetPixelType)[0];
            string targetDocumentName = $"{sourceFileName}-{m_transformationSuffix}.{targetFileExtension}";

            return Path.Combine(path, targetDocumentName);
        }
        catch
        { }

        // fallback name
        return m_transformationSuffix;
    }

    /// <summary>
    /// Leaves TargetDocumentName and ExistingScopeId as they are. The tooltip adds the actual name
    /// to the generic caption.
    /// </summary>
    private void initializeTargetScopeName()
    {
        // always save to the same document
        m_scopeTextBox.Text = "New Image Set";

        // always make sure the default target scope name is available
        // unless the user has defined a different default name himself
        if (!m_customName)
        {
            TargetScopeName = getTargetScopeName();
        }

        // update detailed tooltip
        m_toolTip.SetToolTip(m_scopeTextBox, $"{m_scopeTextBox.Text} ({TargetScopeName})");
    }

    /// <summary>
    /// A custom file name keeps its extension even if the pixel type changes. The check in
    /// invokeResultModified then reports any mismatch.
    /// </summary>
    private void initializeTargetFileName()
    {
        // always save to new documents
        m_scopeTextBox.Text = "New Document";

        // update default target file name (extension must match the target pixel type)
        if (!m_customName)
        {
            TargetDocumentName = getTargetFileName();
        }

        // update detailed tooltip
        m_toolTip.SetToolTip(m_scopeTextBox, $"{m_scopeTextBox.Text} ({TargetDocumentName})");
    }

    /// <summary>
    /// The pixel type follows the image, or becomes UNKNOWN for null. A file target is kept as it
    /// is. An existing-set target is kept unless it is the newly selected image itself; in that
    /// case it is cleared and the target reverts to a new image set. A null image changes only the
    /// pixel type.
    /// </summary>
    public void setSourceScope(IImage5D image)
    {
        m_image = image;
        m_targetPixelType = m_image?.PixelType ?? PixelType.UNKNOWN;

        // don't change anything, target is set to document
        if (!string.IsNullOrEmpty(TargetDocumentName))
        {
            return;
        }

        if (m_image != null)
        {
            if (ExistingScopeId != null && !string.Equals(m_image.Id, ExistingScopeId))
            {
                // other scope has been selected by the user, so don't change target anymore
                return;
            }
            ExistingScopeId = null;
            
            this.initializeTargetScopeName();
        }
    }

    /// <summary>
    /// Regenerates the suggestion only for the active target kind. An existing-set target is left
    /// untouched, and custom names are kept by the initialize methods.
    /// </summary>
    public void setTransformationSuffix(string suffix)
    {
        m_transformationSuffix = suffix;

        if (!string.IsNullOrEmpty(TargetDocumentName))
        {
            this.initializeTargetFileName();
        }
        else if (ExistingScopeId == null)
        {
            this.initializeTargetScopeName();
        }
    }

    /// <summary>
    /// Returns early while the designer controls do not exist yet, for example before
    /// InitializeComponent has run.
    /// </summary>
    public void initializeFromScopeDescription(ScopeDescription scope)
    {
        if (m_boundsTextBox == null)
            return;

        if (m_planesTextBound == null)
            return;

        if (m_framesTextBox == null)
            return;

        if (m_channelsTextBox == null)
            return;

        if (m_pixelSizeTextBox == null)
            return;

        if (m_toolTip == null)
            return;

        // The previous message is kept; the call to invokeResultModified at the end compares
        // against it and notifies whenever the error changes.
        if (scope == null)
        {
            // A null scope blanks these fields, but the estimated size text and the target pixel
            // type keep their previous values.
            this.m_boundsTextBox.Text = "";
            this.m_planesTextBound.Text = "";
            this.m_framesTextBox.Text = "";
            this.m_channelsTextBox.Text = "";
            this.m_pixelSizeTextBox.Text = "";
        }
        else
        {
            var rectConverter = new RectangleConverter();

            this.m_boundsTextBox.Text = rectConverter.ConvertToInvariantString(scope.Bounds);
            this.m_planesTextBound.Text = string.Format("1-{0}", scope.Planes);
            this.m_framesTextBox.Text = string.Format("1-{0}", scope.Frames);
            this.m_channelsTextBox.Text = string.Format("1-{0}", scope.Channels);
            // Overrides the pixel type taken from setSourceScope. The format check and the
            // suggested file name use this value.
            m_targetPixelType = scope.PixelType;

            var pixelSize = scope.PixelSize;
            // The scope pixel sizes are taken as micrometers.
            var lenghtx = units.Length.Micrometers(pixelSize.X);
            var lengthy = units.Length.Micrometers(pixelSize.Y);
            var lengthz = units.Length.Micrometers(pixelSize.Z);

            var pixelsizeTextx = UnitConverter.ToString(lenghtx.Value, m_measureInfo);
            var pixelsizeTexty = UnitConverter.ToString(lengthy.Value, m_measureInfo);
            var pixelsizeTextz = UnitConverter.ToString(lengthz.Value, m_measureInfo);

            // The box shows values formatted through m_measureInfo, while the tooltip shows the
            // Length values' own text.
            this.m_pixelSizeTextBox.Text = $"x:{pixelsizeTextx}; y:{pixelsizeTexty}; z:{pixelsizeTextz}";
            m_toolTip.SetToolTip(this.m_pixelSizeTextBox, $"x:{lenghtx}; y:{lengthy}; z:{lengthz}");

            // Multiplies width, height, planes, frames, channels and bytes per pixel as doubles,
            // so large products cannot overflow int. For example, 1024 x 1024 x 10 x 5 x 2 at 2
            // bytes gives 209,715,200 bytes.
            double estimatedsize = (double)scope.Bounds.Width * (double)scope.Bounds.Height *
                       (double)scope.Planes * (double)scope.Frames * (double)scope.Channels * 
                       PixelTypeExtensions.Info(m_targetPixelType).SizeInBytes;
            
            var value = new UnitValue(estimatedsize, FileSizeUnit.FileSizeMeasureInfo);
            this.m_estimatedSizeTextBox.Text = UnitConverter.ToString(estimatedsize, FileSizeUnit.FileSizeMeasureInfo);

            // Refreshes the file name so its extension follows the new pixel type, unless the user
            // set a custom name.
            if (PixelTypeExtensions.Info(m_targetPixelType).IsCompound || !string.IsNullOrEmpty(TargetDocumentName))
                this.initializeTargetFileName();
        }

        // Runs for a null scope as well, so the error reflects the current target.
        this.invokeResultModified();
    }

    /// <summary>
    /// Opens the target dialog. Option 0 is a new image set, 1 an existing set and 2 a new
    /// document. Fresh suggestions are computed first and the current target preselects the option.
    /// A file name is restored only when the user had customized it.
    /// </summary>
    private void onEditButtonClicked(object sender, EventArgs e)
    {
        if (m_scopeTextBox == null)
            return;

        if (m_toolTip == null)
            return;

        using (var dialog = new DataTransformationResultDialog(m_helpId))
        {
            dialog.InitExistingScopes(m_document, m_image, m_targetPixelType);

            string suggestedFileName = getTargetFileName();
            string suggestedScopeName = getTargetScopeName();

            dialog.RequiredFileSaveCapability = FileSaveCapabilities.DocumentCreation | FileSaveCapabilities.DocumentChange;

            dialog.FileName = suggestedFileName;
            dialog.NewScopeName = suggestedScopeName;

            if (!string.IsNullOrEmpty(TargetDocumentName))
            {
                dialog.SelectedOption = 2;
                if (m_customName)
                {
                    dialog.FileName = TargetDocumentName;
                }
            }
            else if (ExistingScopeId != null)
            {
                dialog.SelectedOption = 1;
                dialog.ExistingScopeId = ExistingScopeId;
            }
            else
            {
                dialog.SelectedOption = 0;
                dialog.NewScopeName = TargetScopeName;
            }

            int lastOption = dialog.SelectedOption;
            if (BrowserUI.WindowManager.showDialog(dialog) == DialogResult.OK)
            {
                // Switching to another option resets the custom flag, so the new kind's name
                // counts as custom only if the user edited the suggestion.
                if (lastOption != dialog.SelectedOption)
                {
                    m_customName = false;
                }

                switch (dialog.SelectedOption)
                {
                    case 0:
                        if (!m_customName)
                        {
                            // Becomes true when the accepted name differs from the suggestion
                            // computed before the dialog opened. Once true, it stays true while
                            // the option is unchanged.
                            m_customName = !string.Equals(suggestedScopeName, dialog.NewScopeName);
                        }

                        m_scopeTextBox.Text = "New Image Set";

                        TargetDocumentName = string.Empty;
                        TargetScopeName = dialog.NewScopeName;
                        ExistingScopeId = null;

                        m_toolTip.SetToolTip(this.m_scopeTextBox, $"{this.m_scopeTextBox.Text} ({TargetScopeName})");
                        break;
                    case 1:
                        m_scopeTextBox.Text = "Existing Image Set";

                        TargetDocumentName = string.Empty;
                        TargetScopeName = string.Empty;
                        ExistingScopeId = dialog.ExistingScopeId;

                        // The tooltip shows the existing set's display name from the dialog, since
                        // TargetScopeName is cleared for this option.
                        m_toolTip.SetToolTip(this.m_scopeTextBox, $"{this.m_scopeTextBox.Text} ({dialog.ExistingScopeName})");
                        break;
                    case 2:
                        if (!m_customName)
                        {
                            m_customName = !string.Equals(suggestedFileName, dialog.FileName);
                        }

                        m_scopeTextBox.Text = "New Document";

                        TargetDocumentName = dialog.FileName;
                        TargetScopeName = string.Empty;
                        ExistingScopeId = null;

                        m_toolTip.SetToolTip(this.m_scopeTextBox, $"{this.m_scopeTextBox.Text} ({TargetDocumentName})");
                        break;
                }

                // Reached only on OK. Cancel leaves every target field unchanged.
                this.invokeResultModified();
            }
        }

        return;
    }

    private void OnDrawPresetItem(object sender, DrawItemEventArgs e)
    {
        PresetItem.OnDrawPresetItem(sender, e);
    }

    /// <summary>
    /// The first entry is used for default names and error messages. Compound types allow only czi,
    /// UINT16 allows only sis, and every other type allows both.
    /// </summary>
    public static string[] DetermineCompatibleImageFormats(PixelType pixelType)
    {
        IPixelTypeInformation pixelTypeInfo = PixelTypeExtensions.Info(pixelType);
        if (pixelTypeInfo.IsCompound)
        {
            return new string[] { "czi" };
        }
        else if (pixelType == PixelType.UINT16)
        {
            return new string[] { "sis" };
        }
        else
        {
            return new string[] { "sis", "czi" };
        }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }


    /// <summary>
    /// Places captions at x=1 and values at x=66, in rows 26 pixels apart. The caption labels are
    /// locals, so only the value labels, the tooltip and the Edit button stay reachable afterwards.
    /// </summary>
    private void InitializeComponent() {
        components = new System.ComponentModel.Container();
        m_channelsTextBox = new Label();
        m_framesTextBox = new Label();
        m_planesTextBound = new Label();
        m_boundsTextBox = new Label();
        m_scopeTextBox = new Label();
        m_toolTip = new System.Windows.Forms.ToolTip(components);
        m_editTargetButton = new Button();
        m_pixelSizeTextBox = new System.Windows.Forms.Label();
        m_estimatedSizeTextBox = new System.Windows.Forms.Label();
        Label planesLabel = new System.Windows.Forms.Label();
        Label boundsLabel = new System.Windows.Forms.Label();
        Label label1 = new System.Windows.Forms.Label();
        Label framesLabel = new System.Windows.Forms.Label();
        Label label2 = new System.Windows.Forms.Label();
        Label label3 = new System.Windows.Forms.Label();
        Label sizeLabel = new System.Windows.Forms.Label();
        SuspendLayout();
        // 
        // label1
        // 
        label1.AutoEllipsis = true;
        label1.AutoSize = true;
        label1.Location = new Point(1, 112);
        label1.Name = "label1";
        label1.Size = new Size(51, 13);
        label1.TabIndex = 9;
        label1.Text = "Channels";
        // 
        // boundsLabel
        // 
        boundsLabel.AutoEllipsis = true;
        boundsLabel.AutoSize = true;
        boundsLabel.Location = new Point(1, 34);
        boundsLabel.Name = "boundsLabel";
        boundsLabel.Size = new System.Drawing.Size(43, 13);
        boundsLabel.TabIndex = 3;
        boundsLabel.Text = "Bounds";
        // 
        // planesLabel
        // 
        planesLabel.AutoEllipsis = true;
        planesLabel.AutoSize = true;
        planesLabel.Location = new Point(1, 60);
        planesLabel.Name = "planesLabel";
        planesLabel.Size = new Size(39, 13);
        planesLabel.TabIndex = 5;
        planesLabel.Text = "Planes";
        // 
        // framesLabel
        // 
        framesLabel.AutoEllipsis = true;
        framesLabel.AutoSize = true;
        framesLabel.Location = new Point(1, 86);
        framesLabel.Name = "framesLabel";
        framesLabel.Size = new Size(62, 13);
        framesLabel.TabIndex = 7;
        framesLabel.Text = "Time Points";
        // 
        // label2
        // 
        label2.AutoEllipsis = true;
        label2.AutoSize = true;
        label2.Location = new Point(1, 7);
        label2.Name = "label2";
        label2.Size = new Size(44, 13);
        label2.TabIndex = 0;
        label2.Text = "Storage";
        // 
        // label3
        // 
        label3.AutoEllipsis = true;
        label3.AutoSize = true;
        label3.Location = new Point(1, 138);
        label3.Name = "label3";
        label3.Size = new Size(47, 13);
        label3.TabIndex = 11;
        label3.Text = "Pixelsize";
        // 
        // Size
        // 
        sizeLabel.AutoEllipsis = true;
        sizeLabel.AutoSize = true;
        sizeLabel.Location = new Point(1, 164);
        sizeLabel.Name = "Size";
        sizeLabel.Size = new Size(48, 13);
        sizeLabel.TabIndex = 13;
        sizeLabel.Text = "Est. Size";
        // 
        // m_channelsTextBox
        // 
        m_channelsTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        m_channelsTextBox.Location = new Point(66, 111);
        m_channelsTextBox.Name = "m_channelsTextBox";
        m_channelsTextBox.Size = new Size(167, 20);
        m_channelsTextBox.TabIndex = 10;
        // 
        // m_framesTextBox
        // 
        m_framesTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        m_framesTextBox.Location = new Point(66, 85);
        m_framesTextBox.Name = "m_framesTextBox";
        m_framesTextBox.Size = new Size(167, 20);
        m_framesTextBox.TabIndex = 8;
        // 
        // m_planesTextBound
        // 
        m_planesTextBound.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        m_planesTextBound.Location = new Point(66, 59);
        m_planesTextBound.Name = "m_planesTextBound";
        m_planesTextBound.Size = new Size(167, 20);
        m_planesTextBound.TabIndex = 6;
        // 
        // m_boundsTextBox
        // 
        m_boundsTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        m_boundsTextBox.Location = new Point(66, 33);
        m_boundsTextBox.Name = "m_boundsTextBox";
        m_boundsTextBox.Size = new Size(167, 20);
        m_boundsTextBox.TabIndex = 4;
        // 
        // m_scopeTextBox
        // 
        m_scopeTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        m_scopeTextBox.Location = new Point(66, 7);
        m_scopeTextBox.Name = "m_scopeTextBox";
        m_scopeTextBox.Size = new Size(85, 13);
        m_scopeTextBox.TabIndex = 1;
        m_scopeTextBox.Text = "new image set";
        // 
        // m_editTargetButton
        // 
        m_editTargetButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        m_editTargetButton.Location = new Point(157, 3);
        m_editTargetButton.Name = "m_editTargetButton";
        m_editTargetButton.Size = new Size(75, 23);
        m_editTargetButton.TabIndex = 2;
        m_editTargetButton.Text = "Edit...";
        m_toolTip.SetToolTip(m_editTargetButton, "By clicking this button you can select how to save the transformation result.");
        m_editTargetButton.UseVisualStyleBackColor = true;
        m_editTargetButton.Click += this.onEditButtonClicked;
        // 
        // m_pixelSizeTextBox
        // 
        this.m_pixelSizeTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.m_pixelSizeTextBox.Location = new Point(66, 137);
        this.m_pixelSizeTextBox.Name = "m_pixelSizeTextBox";
        this.m_pixelSizeTextBox.Size = new Size(167, 20);
        this.m_pixelSizeTextBox.TabIndex = 12;
        // 
        // m_estimatedSizeTextBox
        // 
        this.m_estimatedSizeTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.m_estimatedSizeTextBox.Location = new Point(66, 163);
        this.m_estimatedSizeTextBox.Name = "m_estimatedSizeTextBox";
        this.m_estimatedSizeTextBox.Size = new Size(167, 20);
        this.m_estimatedSizeTextBox.TabIndex = 14;
        // 
        // DataTransformationResultControl
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        Controls.Add(m_estimatedSizeTextBox);
        Controls.Add(sizeLabel);
        Controls.Add(this.m_pixelSizeTextBox);
        Controls.Add(label3);
        Controls.Add(m_editTargetButton);
        Controls.Add(m_scopeTextBox);
        Controls.Add(label2);
        Controls.Add(m_boundsTextBox);
        Controls.Add(m_planesTextBound);
        Controls.Add(m_framesTextBox);
        Controls.Add(m_channelsTextBox);
        Controls.Add(label1);
        Controls.Add(boundsLabel);
        Controls.Add(planesLabel);
        Controls.Add(framesLabel);
        Name = "DataTransformationResultControl";
        Size = new Size(235, 193);
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Created in InitializeComponent and null before it runs, which the guard checks test. The
    /// value fields are read-only Label controls.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label m_channelsTextBox;
    private System.Windows.Forms.Label m_framesTextBox;
    private System.Windows.Forms.Label m_planesTextBound;
    private System.Windows.Forms.Label m_boundsTextBox;
    private System.Windows.Forms.Label m_scopeTextBox;
    private System.Windows.Forms.ToolTip m_toolTip;
    private System.Windows.Forms.Button m_editTargetButton;
    private System.Windows.Forms.Label m_pixelSizeTextBox;
    private System.Windows.Forms.Label m_estimatedSizeTextBox;
}
