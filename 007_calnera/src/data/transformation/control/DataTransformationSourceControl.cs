/*
 * A WinForms user control for picking an image set (scope) from a document and narrowing it by 2D
 * bounds, planes, time points and channels, with the result kept in a DataTransformationRange.
 * initializeFromDocument fills the scope list and then calls initializeFromSelectedScope, which
 * gives each range combo box an "All" preset built from the current range, plus a "RoI" preset
 * when the document's "4d_roi" user data overlaps it. The per-field handlers parse the typed or
 * picked text on Enter, selection change or focus loss. Each checks the text against the image
 * bounds, writes valid values into TransformationRange and records one error text per field in
 * m_errorMessages. invokeRangeModified joins those texts into ErrorMessage and raises
 * RangeModified or RangeInvalidated; m_isEditingSettings keeps the handlers from reacting while
 * the code itself changes the boxes.
 */
using calnera.data.transformation.control.interaction;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using calnera.ImageAbstraction;
using BrowserControls;

namespace calnera.data.transformation.control
{
    class DataTransformationSourceControl : UserControl
    {
        /// <summary>
        /// Raised by invokeRangeModified after a user edit when every field's error text is empty.
        /// </summary>
        public event EventHandler RangeModified;
        /// <summary>
        /// Raised instead of RangeModified when at least one field still has an error text after an
        /// edit.
        /// </summary>
        public event EventHandler RangeInvalidated;

        /// <summary>
        /// True while this control sets Items, SelectedIndex or Text itself; every selection
        /// handler returns at once while it is set, so these changes neither re-parse the text nor
        /// raise events.
        /// </summary>
        bool m_isEditingSettings = false;

        /// <summary>
        /// The constructor sets a fresh range, so this is not null; initializeFromDocument replaces
        /// the whole instance, so a reference taken earlier does not see later edits.
        /// </summary>
        public DataTransformationRange TransformationRange { get; private set; }

        public DataTransformationSourceControl()
        {
            TransformationRange = new DataTransformationRange();
            // The shared length measure info is copied into a new MeasureInfo with its own label,
            // so the format set below applies only to this control's pixel size display.
            units.MeasureInfo mi = units.KnownMeasureInfos.Length;
            m_measureInfo = new units.MeasureInfo("Cropped Pixel Size",
                mi.Items, mi.BaseUnitIndex, mi.DefaultUnitIndex, mi.Dimensions);
            // Shows at most two decimals, e.g. 0.1234 is shown as "0.12" and 2 as "2".
            m_measureInfo.NumberFormatString = "0.##";

            // All control fields stay null until this call, which is why the other methods check
            // them for null before use.
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing if the controls are not created yet or if the document or image is null, so
        /// the previous range and display stay as they were.
        /// </summary>
        public void initializeFromDocument(browser.Document document, IImage5D image, bool useAnalysis)
        {

            if (m_scopeComboBox == null)
                return;

            if (document == null)
                return;

            if (image == null)
                return;

            TransformationRange = new DataTransformationRange(document, image);
            TransformationRange.UseAnalysis = useAnalysis;

            var scopeData = browser.labelprovider.ScopeLabelProvider.GetAllScopeDescriptors(document, true);

            // Stays -1 when no descriptor matches the image id, which leaves the scope box with no
            // selection.
            int selectedIndex = -1;

            for (int i = 0; i < scopeData.Length; ++i)
            {
                if (scopeData[i].ScopeId == TransformationRange.Image.Id)
                {
                    selectedIndex = i;
                    break;
                }
            }


            // Clearing and refilling the list and setting SelectedIndex raise
            // SelectedIndexChanged; the flag keeps OnScopeSelection from swapping the image that
            // was just set.
            m_isEditingSettings = true;
            m_scopeComboBox.Items.Clear();
            m_scopeComboBox.Items.AddRange(scopeData);
            m_scopeComboBox.SelectedIndex = selectedIndex;
            m_isEditingSettings = false;

            // Called directly because the suppressed scope handler would otherwise have filled the
            // range fields.
            initializeFromSelectedScope();
        }

        /// <summary>
        /// Rebuilds the range boxes from the current TransformationRange. It first clears all error
        /// slots, then marks each empty range in red with a message and shows the pixel size and
        /// type, then adds RoI presets. It needs every combo box, label and the document to be
        /// present.
        /// </summary>
        void initializeFromSelectedScope()
        {
            if (m_boundsComboBox == null)
                return;

            if (m_planesComboBox == null)
                return;

            if (m_framesComboBox == null)
                return;

            if (m_channelsComboBox == null)
                return;

            if (m_pixelSizeTextBox == null)
                return;

            if (m_toolTip == null)
                return;

            if (m_errorMessages == null)
                return;

            // The empty range made by the constructor has no document, so nothing is filled before
            // initializeFromDocument has run.
            if (TransformationRange.Document == null)
                return;

            m_isEditingSettings = true;

            // Every slot is cleared, including ones this method does not set again. ErrorMessage
            // is rebuilt from the slots only by updateRangeSettings or invokeRangeModified.
            foreach (ErrorMessageIndex idx in Enum.GetValues(typeof(ErrorMessageIndex)))
                m_errorMessages[(int)idx] = string.Empty;
            ErrorMessage = string.Empty;

            var rectangleConverter = new RectangleConverter();
            m_boundsComboBox.Items.Clear();
            // The value text has the invariant RectangleConverter form "X, Y, Width, Height", e.g.
            // "0, 0, 512, 512", which is also the form OnBoundsSelection parses back.
            m_boundsComboBox.Items.Add(new PresetItem("All", rectangleConverter.ConvertToInvariantString(TransformationRange.Bounds)));
            // Selecting index 0 here is ignored by OnBoundsSelection because the flag is set, so
            // the "All" text is not re-parsed.
            m_boundsComboBox.SelectedIndex = 0;

            if (TransformationRange.Bounds.Width <= 0 || TransformationRange.Bounds.Height <= 0)
            {
                m_boundsComboBox.BackColor = InfoPanel.ErrorBorderColor;
                m_errorMessages[(int)ErrorMessageIndex.Bounds] = "Empty bounds.";
            }
            else
            {
                m_boundsComboBox.ResetBackColor();
            }


            m_planesComboBox.Items.Clear();
            m_planesComboBox.Items.Add(new PresetItem("All", calnera.browser.filter.RangeConverter.ToString(TransformationRange.Planes)));
            m_planesComboBox.SelectedIndex = 0;

            // A range with no elements is marked in the same way as empty bounds; frames and
            // channels below follow the same pattern with their own slot and message.
            if (TransformationRange.Planes.Count <= 0)
            {
                m_planesComboBox.BackColor = InfoPanel.ErrorBorderColor;
                m_errorMessages[(int)ErrorMessageIndex.Planes] = "Empty plane range.";
            }
            else
            {
                m_planesComboBox.ResetBackColor();
            }

            m_framesComboBox.Items.Clear();
            m_framesComboBox.Items.Add(new PresetItem("All", calnera.browser.filter.RangeConverter.ToString(TransformationRange.Frames)));
            m_framesComboBox.SelectedIndex = 0;
            if (TransformationRange.Frames.Count <= 0)
            {
                m_framesComboBox.BackColor = InfoPanel.ErrorBorderColor;
                m_errorMessages[(int)ErrorMessageIndex.Frames] = "Empty time range.";
            }
            else
            {
                m_framesComboBox.ResetBackColor();
            }

            m_channelsComboBox.Items.Clear();
            m_channelsComboBox.Items.Add(new PresetItem("All", calnera.browser.filter.RangeConverter.ToString(TransformationRange.Channels)));
            m_channelsComboBox.SelectedIndex = 0;
            if (TransformationRange.Channels.Count <= 0)
            {
                m_channelsComboBox.BackColor = InfoPanel.ErrorBorderColor;
                m_errorMessages[(int)ErrorMessageIndex.Channels] = "Empty channel range.";
            }
            else
            {
                m_channelsComboBox.ResetBackColor();
            }

            // With no image, the pixel size and type labels keep their previous text.
            if (TransformationRange.Image != null)
            {
                // The pixel size parts are read as micrometre values. The label formats them
                // through m_measureInfo, while the tooltip shows the values in their default text
                // form.
                var x_size = units.Length.Micrometers(TransformationRange.Image.PixelSize.X);
                var y_size = units.Length.Micrometers(TransformationRange.Image.PixelSize.Y);
                var z_size = units.Length.Micrometers(TransformationRange.Image.PixelSize.Z);

                var sz = string.Format("x:{0}; y:{1}; z:{2}",
                    units.text.UnitConverter.ToString(x_size.Value, m_measureInfo),
                    units.text.UnitConverter.ToString(y_size.Value, m_measureInfo),
                    units.text.UnitConverter.ToString(z_size.Value, m_measureInfo));
                m_pixelSizeTextBox.Text = sz;
                m_toolTip.SetToolTip(m_pixelSizeTextBox,
                    string.Format("x:{0}; y:{1}; z:{2}", x_size, y_size, z_size));
                m_pixelTypeTextBox.Text = TransformationRange.Image.PixelType.Info().Name;
            }

            // The flag is cleared before the RoI part, so setting SelectedIndex to 1 below runs
            // OnBoundsSelection and OnPlanesSelection. These parse the RoI text, store it in
            // TransformationRange if it is valid, and raise an event.
            m_isEditingSettings = false;

            object roi4dobj;
            // Only a long[6] is used, read as x, y, z start, width, height and plane count; a
            // missing value or any other type or length adds no RoI presets.
            TransformationRange.Document.UserData.GetData("4d_roi", out roi4dobj);
            var roi4dobjazu = roi4dobj as long[];
            if (roi4dobjazu != null && roi4dobjazu.Length == 6)
            {
                // build and check if 4d roi is identical with all:
                bool isAllBox = true;
                // E.g. {10, 20, 2, 100, 50, 3} gives the rectangle (10, 20, 100, 50) and planes 2
                // to 4 (2 + 3 - 1).
                var roi4d_xywh = new Rectangle((int)roi4dobjazu[0], (int)roi4dobjazu[1], (int)roi4dobjazu[3], (int)roi4dobjazu[4]);
                // The preset is offered whenever the RoI overlaps the current bounds, but its text
                // is the full RoI rectangle, not the overlap. It counts as fully inside only when
                // the overlap equals the RoI, e.g. with bounds (0, 0, 512, 512) the RoI (500, 0,
                // 100, 50) overlaps as (500, 0, 12, 50) and is not auto-selected.
                var inter_roi4d_bounds = Rectangle.Intersect(roi4d_xywh, TransformationRange.Bounds);
                if (inter_roi4d_bounds.IsEmpty == false)
                {
                    m_boundsComboBox.Items.Add(new PresetItem("RoI", rectangleConverter.ConvertToInvariantString(roi4d_xywh)));
                    if (roi4d_xywh.Equals(inter_roi4d_bounds) == false)
                        isAllBox = false;
                }
                else
                    isAllBox = false;

                // The plane preset is clamped to the current plane range. E.g. planes 0 to 9 and
                // an RoI from 8 with 5 planes (end 12) gives 8 to 9; the end differs from 12, so
                // isAllBox becomes false.
                int roi4d_zbel = (int)roi4dobjazu[2];
                int roi4d_zend = (int)(roi4dobjazu[2] + roi4dobjazu[5] - 1);
                int ccbel = Math.Max(TransformationRange.Planes.First, roi4d_zbel);
                int cend = Math.Min(TransformationRange.Planes.Last, roi4d_zend);
                if (ccbel <= cend)
                {
                    calnera.browser.filter.Range r = new calnera.browser.filter.Range(ccbel, cend);
                    m_planesComboBox.Items.Add(new PresetItem("RoI", calnera.browser.filter.RangeConverter.ToString(r)));
                    if (ccbel != roi4d_zbel || cend != roi4d_zend)
                        isAllBox = false;
                }
                else
                    isAllBox = false;

                // Both presets are selected only when the RoI lies wholly inside the current
                // bounds and planes; frames and channels never get a RoI preset.
                if (isAllBox)
                {
                    m_boundsComboBox.SelectedIndex = 1;
                    m_planesComboBox.SelectedIndex = 1;
                }
            }
        }

        /// <summary>
        /// Public refresh after TransformationRange has been changed from outside. It writes
        /// bounds, planes and frames back into their box text and re-checks those three fields,
        /// then rebuilds ErrorMessage from all four slots. The channels box and its slot are left
        /// as they are, and no event is raised.
        /// </summary>
        public void updateRangeSettings()
        {
            if (m_boundsComboBox == null)
                return;

            if (m_planesComboBox == null)
                return;

            if (m_framesComboBox == null)
                return;

            if (m_errorMessages == null)
                return;

            m_isEditingSettings = true;

            var rectangleConverter = new RectangleConverter();
            m_boundsComboBox.Text = rectangleConverter.ConvertToInvariantString(TransformationRange.Bounds);
            m_planesComboBox.Text = browser.filter.RangeConverter.ToString(TransformationRange.Planes);
            m_framesComboBox.Text = browser.filter.RangeConverter.ToString(TransformationRange.Frames);


            if (TransformationRange.Bounds.Width <= 0 || TransformationRange.Bounds.Height <= 0)
            {
                m_boundsComboBox.BackColor = InfoPanel.ErrorBorderColor;
                m_errorMessages[(int)ErrorMessageIndex.Bounds] = "Empty bounds.";
            }
            else
            {
                m_errorMessages[(int)ErrorMessageIndex.Bounds] = string.Empty;
                m_boundsComboBox.ResetBackColor();
            }

            if (TransformationRange.Planes.Count <= 0)
            {
                m_planesComboBox.BackColor = InfoPanel.ErrorBorderColor;
                m_errorMessages[(int)ErrorMessageIndex.Planes] = "Empty plane range.";
            }
            else
            {
                m_errorMessages[(int)ErrorMessageIndex.Planes] = string.Empty;
                m_planesComboBox.ResetBackColor();
            }

            if (TransformationRange.Frames.Count <= 0)
            {
                m_framesComboBox.BackColor = InfoPanel.ErrorBorderColor;
                m_errorMessages[(int)ErrorMessageIndex.Frames] = "Empty time range.";
            }
            else
            {
                m_errorMessages[(int)ErrorMessageIndex.Frames] = string.Empty;
                m_framesComboBox.ResetBackColor();
            }

            ErrorMessage = string.Empty;
            // The non-empty slots are joined with "\n" in enum order: Bounds, Planes, Channels,
            // Frames. E.g. "Empty bounds." and "Empty time range." become "Empty bounds.\nEmpty
            // time range.".
            foreach (var msg in m_errorMessages)
            {
                if (string.IsNullOrEmpty(msg) == false)
                {
                    if (string.IsNullOrEmpty(ErrorMessage) == false)
                        ErrorMessage += "\n";
                    ErrorMessage += msg;
                }
            }

            m_isEditingSettings = false;
        }

        void OnDrawPresetItem(object sender, DrawItemEventArgs e)
        {
            PresetItem.OnDrawPresetItem(sender, e);
        }

        /// <summary>
        /// Rebuilds ErrorMessage the same way as updateRangeSettings, then raises exactly one of
        /// the two events depending on whether any text remains.
        /// </summary>
        void invokeRangeModified()
        {
            if (m_errorMessages == null)
                return;

            ErrorMessage = string.Empty;
            foreach (var msg in m_errorMessages)
            {
                if (string.IsNullOrEmpty(msg) == false)
                {
                    if (string.IsNullOrEmpty(ErrorMessage) == false)
                        ErrorMessage += "\n";
                    ErrorMessage += msg;
                }
            }

            // The chosen handler is copied to a local before the null check, so an unsubscribe
            // between the check and the call cannot leave it null.
            EventHandler evHandler = string.IsNullOrEmpty(ErrorMessage) ? RangeModified : RangeInvalidated;
            if (evHandler != null)
                evHandler(this, new EventArgs());
        }

        /// <summary>
        /// Acts only when a scope with a different image id is picked. It swaps the image inside
        /// the existing range, keeping its document, then refills the range boxes and raises an
        /// event.
        /// </summary>
        void OnScopeSelection(object sender, EventArgs e)
        {
            if (m_isEditingSettings)
                return;

            if (m_scopeComboBox == null)
                return;

            if (TransformationRange == null)
                return;

            var scopeDescriptor = (calnera.browser.labelprovider.ScopeDescriptor)m_scopeComboBox.SelectedItem;
            if (scopeDescriptor == null)
                return;

            if (TransformationRange.Image.Id != scopeDescriptor.ScopeId)
            {
                TransformationRange.Image = TransformationRange.Document.ImageContainer.GetImage(scopeDescriptor.ScopeId);
                initializeFromSelectedScope();
                invokeRangeModified();
            }
        }

        /// <summary>
        /// Enter commits typed bounds text; SelectedIndexChanged and Leave are wired to
        /// OnBoundsSelection too, so the same text may be checked again, and an event raised again,
        /// when focus leaves.
        /// </summary>
        void OnBoundsEdited(object sender, KeyEventArgs e)
        {
            if (Keys.Enter == e.KeyCode)
            {
                OnBoundsSelection(sender, e);
            }
        }

        /// <summary>
        /// Valid text needs a positive width and height and must lie inside the image's 2D bounds;
        /// only then is TransformationRange.Bounds replaced. Invalid text keeps the previous bounds
        /// but still raises RangeInvalidated.
        /// </summary>
        void OnBoundsSelection(object sender, EventArgs e)
        {

            if (m_isEditingSettings)
                return;

            if (m_boundsComboBox == null)
                return;

            if (m_errorMessages == null)
                return;

            if (TransformationRange == null)
                return;

            bool isValid = false;

            try
            {
                var rectangleConverter = new RectangleConverter();
                Rectangle rect = (Rectangle)rectangleConverter.ConvertFromInvariantString(m_boundsComboBox.Text);
                if (rect.Width > 0 && rect.Height > 0 && TransformationRange.Image.Bounds.Bounds2D.Contains(rect))
                {
                    isValid = true;
                    m_errorMessages[(int)ErrorMessageIndex.Bounds] = string.Empty;
                    m_boundsComboBox.ResetBackColor();
                    TransformationRange.Bounds = rect;
                }
                else
                {
                    // Every failing check adds its own line, e.g. "0, 0, 0, -5" on a 512 by 512
                    // image at the origin gives "Invalid width.\nInvalid height.", since that
                    // rectangle still passes the containment test.
                    m_errorMessages[(int)ErrorMessageIndex.Bounds] = string.Empty;
                    if (rect.Width <= 0)
                    {
                        m_errorMessages[(int)ErrorMessageIndex.Bounds] = "Invalid width.";
                    }
                    if (rect.Height <= 0)
                    {
                        if (string.IsNullOrEmpty(m_errorMessages[(int)ErrorMessageIndex.Bounds]) == false)
                            m_errorMessages[(int)ErrorMessageIndex.Bounds] += "\n";
                        m_errorMessages[(int)ErrorMessageIndex.Bounds] += "Invalid height.";
                    }
                    if (TransformationRange.Image.Bounds.Bounds2D.Contains(rect) == false)
                    {
                        if (string.IsNullOrEmpty(m_errorMessages[(int)ErrorMessageIndex.Bounds]) == false)
                            m_errorMessages[(int)ErrorMessageIndex.Bounds] += "\n";
                        m_errorMessages[(int)ErrorMessageIndex.Bounds] += "Bounds outside of image set bounds.";
                    }
                }
            }
            catch (Exception)
            {
                // Text the converter cannot turn into a rectangle ends up here, replacing any
                // other bounds message with this single one.
                m_errorMessages[(int)ErrorMessageIndex.Bounds] = "Invalid bounds.";
            }

            // The red background is set only here; the valid path has already reset it.
            if (isValid == false)
                m_boundsComboBox.BackColor = InfoPanel.ErrorBorderColor;

            invokeRangeModified();
        }

        void OnPlanesEdited(object sender, KeyEventArgs e)
        {
            if (Keys.Enter == e.KeyCode)
            {
                OnPlanesSelection(sender, e);
            }
        }


        /// <summary>
        /// Accepts a parsed range whose indices lie from 0 to SizeZ - 1. The messages state the
        /// limits counting from one, e.g. with SizeZ 10 a too-large index reports "The largest
        /// possible plane index is 10.". Frames and channels below repeat this logic with SizeT and
        /// SizeC.
        /// </summary>
        void OnPlanesSelection(object sender, EventArgs e)
        {

            if (m_isEditingSettings)
                return;

            if (m_planesComboBox == null)
                return;

            if (m_errorMessages == null)
                return;

            if (TransformationRange == null)
                return;

            var planes = new calnera.browser.filter.Range();
            bool isParsed = browser.filter.RangeConverter.TryParse(planes, m_planesComboBox.Text, false);
            if (isParsed && planes.Min() >= 0 && planes.Max() < TransformationRange.Image.Bounds.SizeZ)
            {
                m_errorMessages[(int)ErrorMessageIndex.Planes] = string.Empty;
                m_planesComboBox.ResetBackColor();
                TransformationRange.Planes = planes;
            }
            else
            {
                if (isParsed)
                {
                    m_errorMessages[(int)ErrorMessageIndex.Planes] = string.Empty;
                    if (planes.Min() < 0)
                        m_errorMessages[(int)ErrorMessageIndex.Planes] = "The smallest possible plane index is 1.";
                    if (planes.Max() >= TransformationRange.Image.Bounds.SizeZ)
                    {
                        if (string.IsNullOrEmpty(m_errorMessages[(int)ErrorMessageIndex.Planes]) == false)
                            m_errorMessages[(int)ErrorMessageIndex.Planes] += "\n";
                        m_errorMessages[(int)ErrorMessageIndex.Planes] += string.Format("The largest possible plane index is {0}.", TransformationRange.Image.Bounds.SizeZ);
                    }
                }
                else
                {
                    m_errorMessages[(int)ErrorMessageIndex.Planes] = "Invalid plane range.";
                }
                m_planesComboBox.BackColor = InfoPanel.ErrorBorderColor;
            }

            invokeRangeModified();
        }

        void OnFramesEdited(object sender, KeyEventArgs e)
        {
            if (Keys.Enter == e.KeyCode)
            {
                OnFramesSelection(sender, e);
            }
        }

        /// <summary>
        /// Same checks as the planes handler, bounded by the image's SizeT, with results stored in
        /// the Frames slot and TransformationRange.Frames.
        /// </summary>
        void OnFramesSelection(object sender, EventArgs e)
        {
            if (m_isEditingSettings)
                return;

            if (m_framesComboBox == null)
                return;

            if (m_errorMessages == null)
                return;

            if (TransformationRange == null)
                return;

            var frames = new calnera.browser.filter.Range();
            bool isParsed = browser.filter.RangeConverter.TryParse(frames, m_framesComboBox.Text, false);
            if (isParsed && frames.Min() >= 0 && frames.Max() < TransformationRange.Image.Bounds.SizeT)
            {
                m_errorMessages[(int)ErrorMessageIndex.Frames] = string.Empty;
                m_framesComboBox.ResetBackColor();
                TransformationRange.Frames = frames;
            }
            else
            {
                if (isParsed)
                {
                    m_errorMessages[(int)ErrorMessageIndex.Frames] = string.Empty;
                    if (frames.Min() < 0)
                        m_errorMessages[(int)ErrorMessageIndex.Frames] = "The smallest possible time point index is 1.";
                    if (frames.Max() >= TransformationRange.Image.Bounds.SizeT)
                    {
                        if (string.IsNullOrEmpty(m_errorMessages[(int)ErrorMessageIndex.Frames]) == false)
                            m_errorMessages[(int)ErrorMessageIndex.Frames] += "\n";
                        m_errorMessages[(int)ErrorMessageIndex.Frames] += string.Format("The largest possible time point index is {0}.", TransformationRange.Image.Bounds.SizeT);
                    }
                }
                else
                {
                    m_errorMessages[(int)ErrorMessageIndex.Frames] = "Invalid time range.";
                }
                m_framesComboBox.BackColor = InfoPanel.ErrorBorderColor;
            }

            invokeRangeModified();
        }

        void OnChannelsEdited(object sender, KeyEventArgs e)
        {
            if (Keys.Enter == e.KeyCode)
            {
                OnChannelsSelection(sender, e);
            }
        }

        /// <summary>
        /// Same checks against SizeC. updateRangeSettings never touches this slot, so a channel
        /// error stays until the next channel edit or scope change.
        /// </summary>
        void OnChannelsSelection(object sender, EventArgs e)
        {
            if (m_isEditingSettings)
                return;

            if (m_channelsComboBox == null)
                return;

            if (m_errorMessages == null)
                return;

            if (TransformationRange == null)
                return;

            var channels = new calnera.browser.filter.Range();
            bool isParsed = browser.filter.RangeConverter.TryParse(channels, m_channelsComboBox.Text, false);
            if (isParsed && channels.Min() >= 0 && channels.Max() < TransformationRange.Image.Bounds.SizeC)
            {
                m_errorMessages[(int)ErrorMessageIndex.Channels] = string.Empty;
                m_channelsComboBox.ResetBackColor();
                TransformationRange.Channels = channels;
            }
            else
            {
                if (isParsed)
                {
                    m_errorMessages[(int)ErrorMessageIndex.Channels] = string.Empty;
                    if (channels.Min() < 0)
                        m_errorMessages[(int)ErrorMessageIndex.Channels] = "The smallest possible channel index is 1.";
                    if (channels.Max() >= TransformationRange.Image.Bounds.SizeC)
                    {
                        if (string.IsNullOrEmpty(m_errorMessages[(int)ErrorMessageIndex.Channels]) == false)
                            m_errorMessages[(int)ErrorMessageIndex.Channels] += "\n";
                        m_errorMessages[(int)ErrorMessageIndex.Channels] += string.Format("The largest possible channel index is {0}.", TransformationRange.Image.Bounds.SizeC);

                    }
                }
                else
                {
                    m_errorMessages[(int)ErrorMessageIndex.Channels] = "Invalid channel range.";
                }
                m_channelsComboBox.BackColor = InfoPanel.ErrorBorderColor;
            }

            invokeRangeModified();
        }

        /// <summary>
        /// Clears any text selection in the four editable boxes after every resize, so the anchored
        /// boxes do not show their text highlighted after a size change.
        /// </summary>
        void OnResize(object sender, EventArgs e)
        {
            if (m_boundsComboBox == null)
                return;

            if (m_planesComboBox == null)
                return;

            if (m_channelsComboBox == null)
                return;

            if (m_framesComboBox == null)
                return;

            m_boundsComboBox.SelectionLength = 0;
            m_planesComboBox.SelectionLength = 0;
            m_channelsComboBox.SelectionLength = 0;
            m_framesComboBox.SelectionLength = 0;
        }

        /// <summary>
        /// The bounds box uses its own key filter, separate from the one shared by the three range
        /// boxes.
        /// </summary>
        void OnBoundsKeyPressed(object sender, KeyPressEventArgs e)
        {
            TextBoxInput.OnBoundsKeyPressed(sender, e);
        }

        void OnRangeKeyPress(object sender, KeyPressEventArgs e)
        {
            TextBoxInput.OnRangeKeyPress(sender, e);
        }

        /// <summary>
        /// components holds the tooltip, which was created with it; the base class disposes the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the control and wires its events. Each range box has SelectedIndexChanged and
        /// Leave going to its Selection handler, KeyDown going to its Edited handler, KeyPress
        /// going to a key filter, and DrawItem going to the owner-drawn preset display. The scope
        /// box is a drop-down list, so it only reports list selections.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.Label label1;
            System.Windows.Forms.Label boundsLabel;
            System.Windows.Forms.Label planesLabel;
            System.Windows.Forms.Label framesLabel;
            System.Windows.Forms.Label regionLabel;
            System.Windows.Forms.Label label2;
            System.Windows.Forms.Label label4;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataTransformationSourceControl));
            this.m_scopeComboBox = new BrowserControls.SafeComboBox();
            this.m_boundsComboBox = new System.Windows.Forms.ComboBox();
            this.m_planesComboBox = new System.Windows.Forms.ComboBox();
            this.m_framesComboBox = new System.Windows.Forms.ComboBox();
            this.m_channelsComboBox = new System.Windows.Forms.ComboBox();
            this.m_pixelSizeTextBox = new System.Windows.Forms.Label();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_pixelTypeTextBox = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            boundsLabel = new System.Windows.Forms.Label();
            planesLabel = new System.Windows.Forms.Label();
            framesLabel = new System.Windows.Forms.Label();
            regionLabel = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.AutoEllipsis = true;
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(1, 112);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(51, 13);
            label1.TabIndex = 8;
            label1.Text = "Channels";
            // 
            // boundsLabel
            // 
            boundsLabel.AutoEllipsis = true;
            boundsLabel.AutoSize = true;
            boundsLabel.Location = new System.Drawing.Point(1, 34);
            boundsLabel.Name = "boundsLabel";
            boundsLabel.Size = new System.Drawing.Size(43, 13);
            boundsLabel.TabIndex = 2;
            boundsLabel.Text = "Bounds";
            // 
            // planesLabel
            // 
            planesLabel.AutoEllipsis = true;
            planesLabel.AutoSize = true;
            planesLabel.Location = new System.Drawing.Point(1, 60);
            planesLabel.Name = "planesLabel";
            planesLabel.Size = new System.Drawing.Size(39, 13);
            planesLabel.TabIndex = 4;
            planesLabel.Text = "Planes";
            // 
            // framesLabel
            // 
            framesLabel.AutoEllipsis = true;
            framesLabel.AutoSize = true;
            framesLabel.Location = new System.Drawing.Point(1, 86);
            framesLabel.Name = "framesLabel";
            framesLabel.Size = new System.Drawing.Size(62, 13);
            framesLabel.TabIndex = 6;
            framesLabel.Text = "Time Points";
            // 
            // regionLabel
            // 
            regionLabel.AutoSize = true;
            regionLabel.Location = new System.Drawing.Point(1, 7);
            regionLabel.Name = "regionLabel";
            regionLabel.Size = new System.Drawing.Size(55, 13);
            regionLabel.TabIndex = 0;
            regionLabel.Text = "Image Set";
            // 
            // label2
            // 
            label2.AutoEllipsis = true;
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(1, 138);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(47, 13);
            label2.TabIndex = 10;
            label2.Text = "Pixelsize";
            // 
            // label4
            // 
            label4.AutoEllipsis = true;
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(1, 164);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(49, 13);
            label4.TabIndex = 12;
            label4.Text = "Pixeltype";
            // 
            // m_scopeComboBox
            // 
            this.m_scopeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_scopeComboBox.CausesValidation = false;
            this.m_scopeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_scopeComboBox.FormattingEnabled = true;
            this.m_scopeComboBox.Location = new System.Drawing.Point(62, 4);
            this.m_scopeComboBox.Name = "m_scopeComboBox";
            this.m_scopeComboBox.Size = new System.Drawing.Size(171, 21);
            this.m_scopeComboBox.TabIndex = 1;
            this.m_toolTip.SetToolTip(this.m_scopeComboBox, "This control allows you to select the image set you want to transform.");
            this.m_scopeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnScopeSelection);
            // 
            // m_boundsComboBox
            // 
            this.m_boundsComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_boundsComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_boundsComboBox.FormattingEnabled = true;
            this.m_boundsComboBox.Location = new System.Drawing.Point(62, 30);
            this.m_boundsComboBox.Name = "m_boundsComboBox";
            this.m_boundsComboBox.Size = new System.Drawing.Size(171, 21);
            this.m_boundsComboBox.TabIndex = 3;
            this.m_toolTip.SetToolTip(this.m_boundsComboBox, "This control allows you to restrict the transformation to a part of the selected " +
        "scope\'s bounding box.\r\nThe format is: LEFT, TOP, WIDTH, HEIGHT");
            this.m_boundsComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawPresetItem);
            this.m_boundsComboBox.SelectedIndexChanged += new System.EventHandler(this.OnBoundsSelection);
            this.m_boundsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnBoundsEdited);
            this.m_boundsComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnBoundsKeyPressed);
            this.m_boundsComboBox.Leave += new System.EventHandler(this.OnBoundsSelection);
            // 
            // m_planesComboBox
            // 
            this.m_planesComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_planesComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_planesComboBox.FormattingEnabled = true;
            this.m_planesComboBox.Location = new System.Drawing.Point(62, 57);
            this.m_planesComboBox.Name = "m_planesComboBox";
            this.m_planesComboBox.Size = new System.Drawing.Size(171, 21);
            this.m_planesComboBox.TabIndex = 5;
            this.m_toolTip.SetToolTip(this.m_planesComboBox, resources.GetString("m_planesComboBox.ToolTip"));
            this.m_planesComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawPresetItem);
            this.m_planesComboBox.SelectedIndexChanged += new System.EventHandler(this.OnPlanesSelection);
            this.m_planesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnPlanesEdited);
            this.m_planesComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnRangeKeyPress);
            this.m_planesComboBox.Leave += new System.EventHandler(this.OnPlanesSelection);
            // 
            // m_framesComboBox
            // 
            this.m_framesComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_framesComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_framesComboBox.FormattingEnabled = true;
            this.m_framesComboBox.Location = new System.Drawing.Point(62, 83);
            this.m_framesComboBox.Name = "m_framesComboBox";
            this.m_framesComboBox.Size = new System.Drawing.Size(171, 21);
            this.m_framesComboBox.TabIndex = 7;
            this.m_toolTip.SetToolTip(this.m_framesComboBox, resources.GetString("m_framesComboBox.ToolTip"));
            this.m_framesComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawPresetItem);
            this.m_framesComboBox.SelectedIndexChanged += new System.EventHandler(this.OnFramesSelection);
            this.m_framesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFramesEdited);
            this.m_framesComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnRangeKeyPress);
            this.m_framesComboBox.Leave += new System.EventHandler(this.OnFramesSelection);
            // 
            // m_channelsComboBox
            // 
            this.m_channelsComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_channelsComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_channelsComboBox.FormattingEnabled = true;
            this.m_channelsComboBox.Location = new System.Drawing.Point(62, 109);
            this.m_channelsComboBox.Name = "m_channelsComboBox";
            this.m_channelsComboBox.Size = new System.Drawing.Size(171, 21);
            this.m_channelsComboBox.TabIndex = 9;
            this.m_toolTip.SetToolTip(this.m_channelsComboBox, resources.GetString("m_channelsComboBox.ToolTip"));
            this.m_channelsComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawPresetItem);
            this.m_channelsComboBox.SelectedIndexChanged += new System.EventHandler(this.OnChannelsSelection);
            this.m_channelsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnChannelsEdited);
            this.m_channelsComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnRangeKeyPress);
            this.m_channelsComboBox.Leave += new System.EventHandler(this.OnChannelsSelection);
            // 
            // m_pixelSizeTextBox
            // 
            this.m_pixelSizeTextBox.AutoEllipsis = true;
            this.m_pixelSizeTextBox.AutoSize = true;
            this.m_pixelSizeTextBox.Location = new System.Drawing.Point(65, 138);
            this.m_pixelSizeTextBox.Name = "m_pixelSizeTextBox";
            this.m_pixelSizeTextBox.Size = new System.Drawing.Size(109, 13);
            this.m_pixelSizeTextBox.TabIndex = 11;
            this.m_pixelSizeTextBox.Text = "x: 1.00; y:1.00; z:1.00";
            // 
            // m_pixelTypeTextBox
            // 
            this.m_pixelTypeTextBox.AutoEllipsis = true;
            this.m_pixelTypeTextBox.AutoSize = true;
            this.m_pixelTypeTextBox.Location = new System.Drawing.Point(64, 164);
            this.m_pixelTypeTextBox.Name = "m_pixelTypeTextBox";
            this.m_pixelTypeTextBox.Size = new System.Drawing.Size(27, 13);
            this.m_pixelTypeTextBox.TabIndex = 13;
            this.m_pixelTypeTextBox.Text = "8 bit";
            // 
            // DataTransformationSourceControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_pixelTypeTextBox);
            this.Controls.Add(label4);
            this.Controls.Add(this.m_pixelSizeTextBox);
            this.Controls.Add(label2);
            this.Controls.Add(this.m_channelsComboBox);
            this.Controls.Add(this.m_framesComboBox);
            this.Controls.Add(this.m_planesComboBox);
            this.Controls.Add(label1);
            this.Controls.Add(this.m_scopeComboBox);
            this.Controls.Add(this.m_boundsComboBox);
            this.Controls.Add(boundsLabel);
            this.Controls.Add(planesLabel);
            this.Controls.Add(framesLabel);
            this.Controls.Add(regionLabel);
            this.Name = "DataTransformationSourceControl";
            this.Size = new System.Drawing.Size(235, 182);
            this.Resize += new System.EventHandler(this.OnResize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Holds the joined error texts; empty means the last check found every field valid.
        /// </summary>
        public string ErrorMessage { get; private set; }


        /// <summary>
        /// Each member is an index into m_errorMessages, and the member order is the order in which
        /// messages are joined.
        /// </summary>
        enum ErrorMessageIndex
        {
            Bounds = 0,
            Planes,
            Channels,
            Frames,
        };

        /// <summary>
        /// The length is taken from the last member, Frames (3), giving 4 slots; a member added
        /// after Frames needs this size changed.
        /// </summary>
        private string[] m_errorMessages = new string[(int)ErrorMessageIndex.Frames + 1];
        /// <summary>
        /// Formats the pixel size label; built in the constructor from the shared length measure
        /// info.
        /// </summary>
        private calnera.units.MeasureInfo m_measureInfo;

        private System.ComponentModel.IContainer components;
        private BrowserControls.SafeComboBox m_scopeComboBox;
        private System.Windows.Forms.ComboBox m_boundsComboBox;
        private System.Windows.Forms.ComboBox m_planesComboBox;
        private System.Windows.Forms.ComboBox m_framesComboBox;
        private System.Windows.Forms.ComboBox m_channelsComboBox;
        /// <summary>
        /// A read-only label showing the selected image's pixel size, with the unformatted values
        /// in its tooltip.
        /// </summary>
        private System.Windows.Forms.Label m_pixelSizeTextBox;
        private System.Windows.Forms.ToolTip m_toolTip;
        /// <summary>
        /// A read-only label showing the name of the selected image's pixel type.
        /// </summary>
        private System.Windows.Forms.Label m_pixelTypeTextBox;
    }
}
