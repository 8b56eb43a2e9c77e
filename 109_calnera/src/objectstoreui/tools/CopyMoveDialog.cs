/*
 * Runs a modal dialog where the user chooses to copy or move selected objects, optionally into
 * another image set and to a new time point, plane or position, each set either absolutely or by a
 * delta. Callers set the public properties (ranges, current values, image sets), and each setter
 * re-runs UpdateUI. UpdateUI is the one place that reconciles checkbox states, up-down ranges,
 * default values, enabled states, the OK button and the summary text, and a re-entry flag keeps
 * control events from recursing into it. Handlers record which fields the user edited, so later
 * refreshes stop overwriting those values. After the dialog closes, CreateObjectTranslation reads
 * the controls through CreateObjectTranslationCore and resolves the target image set into an
 * ObjectTranslation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;

using BrowserControls;
using SegmentedControl = BrowserControls.SegmentedControl;

// ReSharper disable StringLiteralTypo

namespace calnera.objectstoreui.tools {
    /// <summary>
    /// The dialog only shows values and builds a translation description; the caller applies it to
    /// the objects.
    /// </summary>
    internal class CopyMoveDialog : Form {
        private int     m_itemCount;

        /// <summary>
        /// Upper bound for frames; a value of zero or less disables the time point checkbox, and
        /// the up-down range is derived from it on each refresh.
        /// </summary>
        private int     m_frameMax = int.MaxValue;
        /// <summary>
        /// Zero-based current frame, shown one-based; -1 means no current frame, and then the
        /// absolute field starts at 1.
        /// </summary>
        private int     m_frame = -1;
        /// <summary>
        /// Frame delta shown as the default value in relative mode; zero shows as 0.
        /// </summary>
        private int     m_frameDelta;

        private int     m_planeMax = int.MaxValue;
        private int     m_plane = -1;
        private int     m_planeDelta;

        /// <summary>
        /// Allowed area for positions; absolute ranges use its edges minus the source offset, and
        /// relative ranges use plus or minus its width and height.
        /// </summary>
        private Rectangle m_locationBounds = new Rectangle(0, 0, int.MaxValue, int.MaxValue);
        /// <summary>
        /// Current object position; Point.Empty, which is (0,0), counts as unknown, so an absolute
        /// position is then always applied.
        /// </summary>
        private Point   m_location = Point.Empty;
        private Size    m_locationDelta = Size.Empty;

        /// <summary>
        /// Same order as the combo box items, so a combo index also indexes this array.
        /// </summary>
        private ScopeReference[] m_scopes = new ScopeReference[0];
        /// <summary>
        /// Index of the source image set; the combo box returns to it whenever the image set
        /// checkbox is unchecked.
        /// </summary>
        private int     m_scopeIdx;

        /// <summary>
        /// Copy of the origin checkbox; UpdateUI overwrites it from the checkbox while position is
        /// checked and clears it otherwise.
        /// </summary>
        private bool    m_ignoreOffset;

        private EditMode    m_editMode;

        /// <summary>
        /// True while UpdateUI runs; it blocks re-entry from events raised by its own control
        /// changes, and handlers read it to tell those changes apart from user edits.
        /// </summary>
        private bool        m_updateUI;

        /// <summary>
        /// Flags for fields the user edited by hand; once a field's flag is set, UpdateUI no longer
        /// resets that field's up-down value.
        /// </summary>
        private ObjectTranslation.Fields m_adjustmentsMade;

        private System.ComponentModel.IContainer? components;
        private Button m_cancelButton;
        private Button m_okButton;
        private SafeComboBox m_scopeComboBox;
        private CheckBox m_scopeCheckBox;
        private CheckBox m_frameCheckBox;
        private CheckBox m_planeCheckBox;
        private CheckBox m_locationCheckBox;
        private SegmentedControl.SegmentedControl m_locationChangeTypeSwitch;
        private NumericUpDown m_xNumericUpDown;
        private NumericUpDown m_yNumericUpDown;
        private SegmentedControl.SegmentedControl m_planeChangeTypeSwitch;
        private NumericUpDown m_planeNumericUpDown;
        private MainInstruction m_mainInstruction;
        private SegmentedControl.SegmentedControl m_copyMoveSwitch;
        private SegmentedControl.SegmentedControl m_frameChangeTypeSwitch;
        private NumericUpDown m_frameNumericUpDown;
        private Label m_summaryLabel;
        private Label m_instructionLabel;
        private CheckBox m_ignoreOffsetCheckBox;

        /// <summary>
        /// InitializeComponent must run first because it creates every control the later lines
        /// touch, including the header label.
        /// </summary>
        public CopyMoveDialog(int itemcount) {
            InitializeComponent();
            m_itemCount = itemcount;
            m_mainInstruction.Text = m_itemCount == 1 ? "One selected object" : $"{m_itemCount} objects";
        }

        public EditMode Mode {
            get => m_editMode;
            set {
                if (m_editMode != value) {
                    m_editMode = value;
                    // The cast works because Copy and Move are 0 and 1, the same order as the
                    // switch's segments.
                    m_copyMoveSwitch.SelectedIndex = (int)m_editMode;
                    UpdateUI();
                }
            }
        }

        public ScopeReference[] Scopes {
            get => m_scopes;
            set {
                // A null value becomes an empty array; the combo box shows each entry through
                // ScopeReference.ToString, which is its Name.
                m_scopes = value ?? Array.Empty<ScopeReference>();
                m_scopeComboBox.Items.Clear();
                m_scopeComboBox.Items.AddRange(m_scopes);
                UpdateUI();
            }
        }

        /// <summary>
        /// Unlike the other setters, this one refreshes even when the value is unchanged.
        /// </summary>
        public int SourceScopeIndex {
            get => m_scopeIdx;
            set {
                m_scopeIdx = value;
                UpdateUI();
            }
        }

        public int FrameMax {
            get => m_frameMax;
            set {
                if (m_frameMax != value) {
                    m_frameMax = value;
                    UpdateUI();
                }
            }
        }

        public int Frame {
            get => m_frame;
            set {
                if (m_frame != value) {
                    m_frame = value;
                    UpdateUI();
                }
            }
        }

        public int FrameDelta {
            get => m_frameDelta;
            set {
                if (m_frameDelta != value) {
                    m_frameDelta = value;
                    UpdateUI();
                }
            }
        }

        public int PlaneMax {
            get => m_planeMax;
            set {
                if (m_planeMax != value) {
                    m_planeMax = value;
                    UpdateUI();
                }
            }
        }

        public int Plane {
            get => m_plane;
            set {
                if (m_plane != value) {
                    m_plane = value;
                    UpdateUI();
                }
            }
        }

        public int PlaneDelta {
            get => m_planeDelta;
            set {
                if (m_planeDelta != value) {
                    m_planeDelta = value;
                    UpdateUI();
                }
            }
        }

        public Rectangle LocationBounds {
            get => m_locationBounds;
            set {
                // Rectangle comparison covers position and size, so a moved area with the same
                // size still triggers a refresh.
                if (!m_locationBounds.Equals(value)) {
                    m_locationBounds = value;
                    UpdateUI();
                }
            }
        }

        public Point LocationPos {
            get => m_location;
            set {
                if (!m_location.Equals(value)) {
                    m_location = value;
                    UpdateUI();
                }
            }
        }

        public Size LocationPosDelta {
            get => m_locationDelta;
            set {
                if (!m_locationDelta.Equals(value)) {
                    m_locationDelta = value;
                    UpdateUI();
                }
            }
        }

        public bool IgnoreOffset {
            get => m_ignoreOffset;
            set {
                if (!m_ignoreOffset.Equals(value)) {
                    m_ignoreOffset = value;
                    // Setting the checkbox raises its CheckedChanged handler, which refreshes
                    // once; the explicit call after it refreshes again with the final field value.
                    m_ignoreOffsetCheckBox.Checked = value;
                    UpdateUI();
                }
            }
        }

        /* operations */

        protected override void OnHelpRequested(HelpEventArgs hevent) {
            ContextHelpProvider.ShowHelp(5015);
            // Marking the request handled keeps it from being passed on to the parent.
            hevent.Handled = true;
        }

        /// <summary>
        /// Returns null when the container has no image for the chosen image set's Id; otherwise it
        /// fills ScopeId from the target store and, when requested, takes the offset from the
        /// image's 2D bounds origin.
        /// </summary>
        public ObjectTranslation? CreateObjectTranslation(IObjectStore targetStore, IImageContainer container) {
            var translation = CreateObjectTranslationCore();

            // determine selected destination scope
            ScopeReference? targetScope;
            // A different set is used only when sets exist, the checkbox is on and the selection
            // differs from the source; otherwise the source set is the target.
            if (m_scopes.Length != 0 && m_scopeCheckBox.Checked && m_scopeComboBox.SelectedIndex != m_scopeIdx) {
                targetScope = m_scopes[m_scopeComboBox.SelectedIndex];
            } else {
                targetScope = m_scopes[SourceScopeIndex];
            }

            var image = container.GetImage(targetScope.Id);
            if (image == null) {
                return null;
            }

            // find the matching scope in the target store and fill in the information
            translation.ScopeId = targetStore.GetScopeID(image);
            // UseLocationOffset was set from the origin checkbox in CreateObjectTranslationCore.
            if (translation.UseLocationOffset) {
                translation.LocationOffset = image.Bounds.Bounds2D.Location;
            }

            return translation;
        }

        /// <summary>
        /// Builds the translation only from the current control values, and is shared by the live
        /// preview in UpdateUI and by CreateObjectTranslation. A value of zero means no change in
        /// either mode, and unchecked rows contribute nothing.
        /// </summary>
        private ObjectTranslation CreateObjectTranslationCore() {
            var translation = new ObjectTranslation();

            if (m_frameCheckBox.Checked) {
                int frame = decimal.ToInt32(m_frameNumericUpDown.Value);
                var frameType = (ChangeType)m_frameChangeTypeSwitch.SelectedIndex;
                // Absolute values are shown one-based, so an entry of 5 becomes Frame 4; a
                // relative entry of -2 becomes FrameDelta -2, and 0 sets neither.
                if (frameType != ChangeType.Relative && frame != 0) {
                    translation.Frame = frame - 1;
                }
                if (frameType == ChangeType.Relative && frame != 0) {
                    translation.FrameDelta = frame;
                }
            }

            if (m_planeCheckBox.Checked) {
                int plane = decimal.ToInt32(m_planeNumericUpDown.Value);
                var planeType = (ChangeType)m_planeChangeTypeSwitch.SelectedIndex;
                // Same one-based to zero-based conversion as for frames.
                if (planeType != ChangeType.Relative && plane != 0) {
                    translation.Plane = plane - 1;
                }
                if (planeType == ChangeType.Relative && plane != 0) {
                    translation.PlaneDelta = plane;
                }
            }

            if (m_locationCheckBox.Checked) {
                int x = decimal.ToInt32(m_xNumericUpDown.Value);
                int y = decimal.ToInt32(m_yNumericUpDown.Value);
                var xType = (ChangeType)m_locationChangeTypeSwitch.SelectedIndex;

                // The origin checkbox decides whether the caller must add the target image's
                // origin to the position.
                translation.UseLocationOffset = m_ignoreOffsetCheckBox.Checked;

                if (xType == ChangeType.Absolute) {
                    // With a known position, an unchanged entry adds nothing: current (10,20) with
                    // entries 10 and 20 leaves Location unset, which can keep OK disabled.
                    if (!m_location.IsEmpty) {
                        if (x != m_location.X || y != m_location.Y) {
                            translation.Location = new Point(x, y);
                        }
                    } else {
                        translation.Location = new Point(x, y);
                    }
                }

                if (xType == ChangeType.Relative) {
                    // With the origin checkbox on, the source offset is subtracted: offset (5,0)
                    // and entries (3,4) give a delta of (-2,4).
                    int targetx = x - (m_ignoreOffsetCheckBox.Checked ? m_scopes[m_scopeIdx].Offset.X : 0);
                    int targety = y - (m_ignoreOffsetCheckBox.Checked ? m_scopes[m_scopeIdx].Offset.Y : 0);
                    translation.LocationDelta = new Size(targetx, targety);
                }
            }

            return translation;
        }

        /* internal workings */

        private void UpdateUI() {
            // Control changes made below raise their events again; this return stops those nested
            // calls.
            if (m_updateUI) {
                return;
            }

            m_updateUI = true;

            bool isCopy = m_editMode == EditMode.Copy;

            // configure checkboxes

            m_frameCheckBox.Enabled = m_frameMax > 0;
            // A disabled checkbox is also forced off, so a row without a valid range can never
            // contribute.
            m_frameCheckBox.Checked = m_frameCheckBox.Checked && m_frameCheckBox.Enabled;
            m_planeCheckBox.Enabled = m_planeMax > 0;
            m_planeCheckBox.Checked = m_planeCheckBox.Checked && m_planeCheckBox.Enabled;

            // Changing image set needs at least two sets to choose from.
            m_scopeCheckBox.Enabled = m_scopes.Length > 1;
            m_scopeCheckBox.Checked = m_scopeCheckBox.Checked && m_scopeCheckBox.Enabled;

            // configure absolute / relative change

            var frameType = (ChangeType)m_frameChangeTypeSwitch.SelectedIndex;
            var planeType = (ChangeType)m_planeChangeTypeSwitch.SelectedIndex;
            var locationType = (ChangeType)m_locationChangeTypeSwitch.SelectedIndex;

            // Frame:
            //   Minimum = 1 (relative = -MAX)
            //   Maximum = MAX + 1
            m_frameNumericUpDown.Minimum = frameType == ChangeType.Relative ? -m_frameMax : 1;
            m_frameNumericUpDown.Maximum = m_frameMax + 1;

            // Plane:
            //   Minimum = 1 (relative = -MAX)
            //   Maximum = MAX + 1
            m_planeNumericUpDown.Minimum = planeType == ChangeType.Relative ? -m_planeMax : 1;
            m_planeNumericUpDown.Maximum = m_planeMax + 1;

            // Positions are shown relative to the source image set's offset when the origin
            // checkbox is on.
            int xoffset = m_ignoreOffsetCheckBox.Checked ? m_scopes[m_scopeIdx].Offset.X : 0;
            int yoffset = m_ignoreOffsetCheckBox.Checked ? m_scopes[m_scopeIdx].Offset.Y : 0;

            // X coordinates:
            //   Minimum = left bound - offset (relative = -width)
            //   Maximum = right bound - offset (relative = width)
            m_xNumericUpDown.Minimum = locationType == ChangeType.Relative ? -LocationBounds.Width : LocationBounds.Left - xoffset;
            m_xNumericUpDown.Maximum = locationType == ChangeType.Relative ? LocationBounds.Width : LocationBounds.Right - xoffset;

            // Y coordinates are handled like X coordinates
            m_yNumericUpDown.Minimum = locationType == ChangeType.Relative ? -LocationBounds.Height : LocationBounds.Top - yoffset;
            m_yNumericUpDown.Maximum = locationType == ChangeType.Relative ? LocationBounds.Height : LocationBounds.Bottom - yoffset;


            // configure numeric updowns

            bool frameChanged = (m_adjustmentsMade & ObjectTranslation.Fields.Frame) == ObjectTranslation.Fields.Frame;
            bool planeChanged = (m_adjustmentsMade & ObjectTranslation.Fields.Plane) == ObjectTranslation.Fields.Plane;
            bool locationChanged = (m_adjustmentsMade & ObjectTranslation.Fields.Location) == ObjectTranslation.Fields.Location;

            if (m_frameCheckBox.Checked) {
                if (!frameChanged) {
                    if (frameType == ChangeType.Absolute) {
                        // A current frame of 4 shows as 5; with no current frame the field shows
                        // 1.
                        m_frameNumericUpDown.Value = m_frame != -1 ? m_frame + 1 : 1;
                    } else if (frameType == ChangeType.Relative) {
                        m_frameNumericUpDown.Value = m_frameDelta != 0 ? m_frameDelta : 0;
                    }
                }
            } else {
                // The minimum drops to 0 so the value can be 0, and the switch goes back to
                // Relative; that switch event returns at once because of the guard.
                m_frameNumericUpDown.Minimum = 0;
                m_frameNumericUpDown.Value = 0;
                m_frameChangeTypeSwitch.SelectedIndex = 1;
            }

            if (m_planeCheckBox.Checked) {
                if (!planeChanged) {
                    if (planeType == ChangeType.Absolute) {
                        m_planeNumericUpDown.Value = m_plane != -1 ? m_plane + 1 : 1;
                    } else if (planeType == ChangeType.Relative) {
                        m_planeNumericUpDown.Value = m_planeDelta != 0 ? m_planeDelta : 0;
                    }
                }
            } else {
                m_planeNumericUpDown.Minimum = 0;
                m_planeNumericUpDown.Value = 0;
                m_planeChangeTypeSwitch.SelectedIndex = 1;
            }

            if (m_locationCheckBox.Checked) {
                // The field follows the checkbox only while position is active.
                m_ignoreOffset = m_ignoreOffsetCheckBox.Checked;
                if (!locationChanged) {
                    if (locationType == ChangeType.Absolute) {
                        // The current position is clamped into the range set above, so a position
                        // outside the bounds shows the nearest edge instead of raising an error.
                        m_xNumericUpDown.Value = Math.Min(m_xNumericUpDown.Maximum, Math.Max(m_xNumericUpDown.Minimum, m_location.X - xoffset));
                        m_yNumericUpDown.Value = Math.Min(m_yNumericUpDown.Maximum, Math.Max(m_yNumericUpDown.Minimum, m_location.Y - yoffset));
                    } else if (locationType == ChangeType.Relative) {
                        // An empty delta is (0,0), so both branches yield the same numbers; the
                        // check only makes the default explicit.
                        m_xNumericUpDown.Value = !m_locationDelta.IsEmpty ? m_locationDelta.Width : 0;
                        m_yNumericUpDown.Value = !m_locationDelta.IsEmpty ? m_locationDelta.Height : 0;
                    }
                }
            } else {
                m_xNumericUpDown.Minimum = 0;
                m_yNumericUpDown.Minimum = 0;
                m_xNumericUpDown.Value = 0;
                m_yNumericUpDown.Value = 0;
                m_locationChangeTypeSwitch.SelectedIndex = 1;
                m_ignoreOffset = false;
            }

            // The count check keeps the combo box from being given an index before its items
            // exist.
            if (!m_scopeCheckBox.Checked && m_scopeComboBox.Items.Count > m_scopeIdx) {
                m_scopeComboBox.SelectedIndex = m_scopeIdx;
            }

            // configure Enabled state
            m_scopeComboBox.Enabled = m_scopeCheckBox.Checked;

            m_frameNumericUpDown.Enabled = m_frameCheckBox.Checked;
            m_frameChangeTypeSwitch.Enabled = m_frameCheckBox.Checked;

            m_planeNumericUpDown.Enabled = m_planeCheckBox.Checked;
            m_planeChangeTypeSwitch.Enabled = m_planeCheckBox.Checked;

            m_xNumericUpDown.Enabled = m_locationCheckBox.Checked;
            m_yNumericUpDown.Enabled = m_locationCheckBox.Checked;
            m_locationChangeTypeSwitch.Enabled = m_locationCheckBox.Checked;
            m_ignoreOffsetCheckBox.Enabled = m_locationCheckBox.Checked;

            // calculate overall operation
            var translation = CreateObjectTranslationCore();
            bool scopeChange = m_scopes.Length != 0 && m_scopeCheckBox.Checked && m_scopeComboBox.SelectedIndex != SourceScopeIndex;

            m_okButton.Text = isCopy ? "Copy" : "Move";
            // OK is enabled only when at least one field or the image set would actually change.
            m_okButton.Enabled = !translation.IsEmpty || scopeChange;

            // Summary statement
            var details = new List<string>();
            // The sentences are concatenated with leading spaces, so each one after the first
            // starts separated from the previous.
            details.Add(string.Format("{0} {1} {2}{3}.", isCopy ? "Copying and creating" : "Moving", m_itemCount, m_itemCount > 1 ? "objects" : "object", scopeChange ? " into a different image set" : ""));
            if (translation.UseFrameDelta) {
                // A plus sign is added only for positive deltas; negative numbers already carry
                // their minus.
                details.Add(string.Format(" The time point will be adjusted {0}by {1}{2}.", m_itemCount > 1 ? "each " : "", translation.FrameDelta > 0 ? "+" : "", translation.FrameDelta));
            } else if (translation.UseFrame) {
                // Frame is stored zero-based, so one is added for display.
                details.Add(string.Format(" The time point will be set to {0}.", translation.Frame + 1));
            }
            if (translation.UsePlaneDelta) {
                details.Add(string.Format(" The planes will be adjusted {0}by {1}{2}.", m_itemCount > 1 ? "each " : "", translation.PlaneDelta > 0 ? "+" : "", translation.PlaneDelta));
            } else if (translation.UsePlane) {
                details.Add(string.Format(" The center point's plane will be set to {0}.", translation.Plane + 1));
            }
            if (translation.UseLocationDelta) {
                details.Add(string.Format(" The location of the center point will be adjusted {0}by ({1}{2},{3}{4}){5}.", m_itemCount > 1 ? "each " : "", translation.LocationDelta.Width > 0 ? "+" : "", translation.LocationDelta.Width, translation.LocationDelta.Height > 0 ? "+" : "", translation.LocationDelta.Height, translation.UseLocationOffset ? " related to origin of the image set" : ""));
            } else if (translation.UseLocation) {
                details.Add(string.Format(" The location of the center point will be set to ({0},{1}){2}.", translation.Location.X, translation.Location.Y, translation.UseLocationOffset ? " relative to origin of the image set" : ""));
            }
            m_summaryLabel.Text = string.Concat(details);
            // The summary is hidden whenever OK is disabled, so it never describes an operation
            // that cannot run.
            m_summaryLabel.Visible = m_okButton.Enabled;
            m_updateUI = false;
        }

        /* UI actions */

        private void OnCopyMoveSelectionChanged(SegmentedControl.SegmentedControl sender, SegmentedControl.SelectionChangedEventArgs args) {
            // The mode is stored directly rather than through Mode, so the switch is not set back
            // to its own value.
            m_editMode = (EditMode)m_copyMoveSwitch.SelectedIndex;
            UpdateUI();
        }

        private void OnScopeCheckBoxChanged(object? sender, EventArgs e) {
            UpdateUI();
        }

        private void OnFrameCheckBoxChanged(object? sender, EventArgs e) {
            UpdateUI();
        }

        private void OnPlaneCheckBoxChanged(object? sender, EventArgs e) {
            UpdateUI();
        }

        private void OnLocationCheckBoxChanged(object? sender, EventArgs e) {
            UpdateUI();
        }

        private void OnScopeSelectionChanged(object? sender, EventArgs e) {
            // Only selections made outside UpdateUI count as user edits.
            if (!m_updateUI) {
                m_adjustmentsMade |= ObjectTranslation.Fields.Scope;
            }

            UpdateUI();
        }

        private void OnFrameChangeTypeSelectionChanged(SegmentedControl.SegmentedControl sender, SegmentedControl.SelectionChangedEventArgs args) {
            UpdateUI();
        }

        private void OnPlaneChangeTypeSelectionChanged(SegmentedControl.SegmentedControl sender, SegmentedControl.SelectionChangedEventArgs args) {
            UpdateUI();
        }

        private void OnLocationChangeTypeSelectionChanged(SegmentedControl.SegmentedControl sender, SegmentedControl.SelectionChangedEventArgs args) {
            UpdateUI();
        }

        private void OnFrameNumericValueChanged(object? sender, EventArgs e) {
            if (!m_updateUI) {
                m_adjustmentsMade |= ObjectTranslation.Fields.Frame;
            }

            UpdateUI();
        }

        private void OnPlaneNumericValueChanged(object? sender, EventArgs e) {
            if (!m_updateUI) {
                m_adjustmentsMade |= ObjectTranslation.Fields.Plane;
            }

            UpdateUI();
        }

        /// <summary>
        /// X and Y share this handler, so editing either one marks the whole position as edited.
        /// </summary>
        private void OnLocationNumericValueChanged(object? sender, EventArgs e) {
            if (!m_updateUI) {
                m_adjustmentsMade |= ObjectTranslation.Fields.Location;
            }

            UpdateUI();
        }

        private void m_ignoreOffsetCheckBox_CheckedChanged(object? sender, EventArgs e) {
            UpdateUI();
        }

        protected override void Dispose(bool disposing) {
            // The container holds the tooltip, so disposing it releases that component together
            // with the form.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires every event to the handlers above. Each
        /// switch lists Absolute before Relative to match ChangeType; frame and plane start in
        /// Relative, position in Absolute.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            DialogButtonPanel buttons;
            Label xLabel;
            Label yLabel;
            TableLayoutPanel mainLayout;
            FlowLayoutPanel topPanel;
            var copySegment = new SegmentedControl.Segment();
            var moveSegment = new SegmentedControl.Segment();
            FlowLayoutPanel locationPanel;
            var locationAbsoluteSegment = new SegmentedControl.Segment();
            var locationRelativeSegment = new SegmentedControl.Segment();
            FlowLayoutPanel planePanel;
            var planeAbsoluteSegment = new SegmentedControl.Segment();
            var planeRelativeSegment = new SegmentedControl.Segment();
            FlowLayoutPanel framePanel;
            var frameAbsoluteSegment = new SegmentedControl.Segment();
            var frameRelativeSegment = new SegmentedControl.Segment();
            m_cancelButton = new Button();
            m_okButton = new Button();
            m_ignoreOffsetCheckBox = new CheckBox();
            m_copyMoveSwitch = new SegmentedControl.SegmentedControl();
            m_mainInstruction = new MainInstruction();
            m_scopeComboBox = new SafeComboBox();
            m_scopeCheckBox = new CheckBox();
            m_frameCheckBox = new CheckBox();
            m_planeCheckBox = new CheckBox();
            m_locationCheckBox = new CheckBox();
            m_locationChangeTypeSwitch = new SegmentedControl.SegmentedControl();
            m_xNumericUpDown = new NumericUpDown();
            m_yNumericUpDown = new NumericUpDown();
            m_planeChangeTypeSwitch = new SegmentedControl.SegmentedControl();
            m_planeNumericUpDown = new NumericUpDown();
            m_frameChangeTypeSwitch = new SegmentedControl.SegmentedControl();
            m_frameNumericUpDown = new NumericUpDown();
            m_summaryLabel = new Label();
            m_instructionLabel = new Label();
            buttons = new DialogButtonPanel();
            xLabel = new Label();
            yLabel = new Label();
            mainLayout = new TableLayoutPanel();
            topPanel = new FlowLayoutPanel();
            locationPanel = new FlowLayoutPanel();
            planePanel = new FlowLayoutPanel();
            framePanel = new FlowLayoutPanel();
            var toolTip = new ToolTip(components);
            buttons.SuspendLayout();
            mainLayout.SuspendLayout();
            topPanel.SuspendLayout();
            locationPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)m_xNumericUpDown).BeginInit();
            ((System.ComponentModel.ISupportInitialize)m_yNumericUpDown).BeginInit();
            planePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)m_planeNumericUpDown).BeginInit();
            framePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)m_frameNumericUpDown).BeginInit();
            SuspendLayout();
            //
            // buttons
            //
            buttons.BorderStyle = DialogButtonPanel.DialogButtonPanelBorderStyle.Top;
            buttons.Controls.Add(m_cancelButton);
            buttons.Controls.Add(m_okButton);
            buttons.Location = new Point(0, 264);
            buttons.Name = "buttons";
            buttons.Padding = new Padding(11, 0, 11, 0);
            buttons.Size = new Size(477, 39);
            buttons.TabIndex = 5;
            //
            // m_cancelButton
            //
            m_cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_cancelButton.DialogResult = DialogResult.Cancel;
            m_cancelButton.Location = new Point(391, 8);
            m_cancelButton.Margin = new Padding(8);
            m_cancelButton.Name = "m_cancelButton";
            m_cancelButton.Size = new Size(75, 23);
            m_cancelButton.TabIndex = 1;
            m_cancelButton.Text = "Cancel";
            m_cancelButton.UseVisualStyleBackColor = true;
            //
            // m_okButton
            //
            m_okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_okButton.DialogResult = DialogResult.OK;
            m_okButton.Location = new Point(308, 8);
            m_okButton.Margin = new Padding(8);
            m_okButton.Name = "m_okButton";
            m_okButton.Size = new Size(75, 23);
            m_okButton.TabIndex = 0;
            m_okButton.Text = "Move";
            m_okButton.UseVisualStyleBackColor = true;
            //
            // xLabel
            //
            xLabel.Anchor = AnchorStyles.Left;
            xLabel.AutoSize = true;
            xLabel.Location = new Point(121, 8);
            xLabel.Margin = new Padding(3, 0, 0, 0);
            xLabel.Name = "xLabel";
            xLabel.Size = new Size(15, 13);
            xLabel.TabIndex = 11;
            xLabel.Text = "x:";
            //
            // yLabel
            //
            yLabel.Anchor = AnchorStyles.Left;
            yLabel.AutoSize = true;
            yLabel.Location = new Point(245, 8);
            yLabel.Margin = new Padding(3, 0, 0, 0);
            yLabel.Name = "yLabel";
            yLabel.Size = new Size(15, 13);
            yLabel.TabIndex = 12;
            yLabel.Text = "y:";
            //
            // mainLayout
            //
            mainLayout.AutoSize = true;
            mainLayout.ColumnCount = 2;
            mainLayout.ColumnStyles.Add(new ColumnStyle());
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            mainLayout.Controls.Add(m_ignoreOffsetCheckBox, 1, 9);
            mainLayout.Controls.Add(topPanel, 0, 0);
            mainLayout.Controls.Add(m_scopeComboBox, 1, 4);
            mainLayout.Controls.Add(m_scopeCheckBox, 0, 4);
            mainLayout.Controls.Add(m_frameCheckBox, 0, 5);
            mainLayout.Controls.Add(m_planeCheckBox, 0, 6);
            mainLayout.Controls.Add(m_locationCheckBox, 0, 7);
            mainLayout.Controls.Add(locationPanel, 1, 7);
            mainLayout.Controls.Add(planePanel, 1, 6);
            mainLayout.Controls.Add(framePanel, 1, 5);
            mainLayout.Controls.Add(m_summaryLabel, 0, 11);
            mainLayout.Controls.Add(m_instructionLabel, 0, 1);
            mainLayout.Dock = DockStyle.Fill;
            mainLayout.Location = new Point(0, 0);
            mainLayout.Name = "mainLayout";
            mainLayout.Padding = new Padding(10, 5, 0, 0);
            mainLayout.RowCount = 11;
            mainLayout.RowStyles.Add(new RowStyle());
            mainLayout.RowStyles.Add(new RowStyle());
            mainLayout.RowStyles.Add(new RowStyle());
            mainLayout.RowStyles.Add(new RowStyle());
            mainLayout.RowStyles.Add(new RowStyle());
            mainLayout.RowStyles.Add(new RowStyle());
            mainLayout.RowStyles.Add(new RowStyle());
            mainLayout.RowStyles.Add(new RowStyle());
            mainLayout.RowStyles.Add(new RowStyle());
            mainLayout.RowStyles.Add(new RowStyle());
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            mainLayout.RowStyles.Add(new RowStyle());
            mainLayout.Size = new Size(477, 264);
            mainLayout.TabIndex = 6;
            //
            // m_ignoreOffsetCheckBox
            //
            m_ignoreOffsetCheckBox.AutoSize = true;
            m_ignoreOffsetCheckBox.Location = new Point(99, 200);
            m_ignoreOffsetCheckBox.Margin = new Padding(5, 3, 3, 3);
            m_ignoreOffsetCheckBox.Name = "m_ignoreOffsetCheckBox";
            m_ignoreOffsetCheckBox.Size = new Size(281, 17);
            m_ignoreOffsetCheckBox.TabIndex = 22;
            m_ignoreOffsetCheckBox.Text = "Use the upper left corner of the image set as the origin";
            toolTip.SetToolTip(m_ignoreOffsetCheckBox, "Use the top left pixel of the image set as the zero point for calculations of the object's position. \r\nThis will ignore any offset of the source and the target image set.");
            m_ignoreOffsetCheckBox.UseVisualStyleBackColor = true;
            m_ignoreOffsetCheckBox.CheckedChanged += m_ignoreOffsetCheckBox_CheckedChanged;
            //
            // topPanel
            //
            topPanel.AutoSize = true;
            topPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            mainLayout.SetColumnSpan(topPanel, 2);
            topPanel.Controls.Add(m_copyMoveSwitch);
            topPanel.Controls.Add(m_mainInstruction);
            topPanel.Dock = DockStyle.Fill;
            topPanel.Location = new Point(13, 8);
            topPanel.Name = "topPanel";
            topPanel.Size = new Size(461, 40);
            topPanel.TabIndex = 2;
            //
            // m_copyMoveSwitch
            //
            m_copyMoveSwitch.Centered = false;
            m_copyMoveSwitch.ImageMargins = new Padding(0, 4, 0, 4);
            m_copyMoveSwitch.Location = new Point(0, 9);
            m_copyMoveSwitch.Margin = new Padding(0, 9, 3, 10);
            m_copyMoveSwitch.Name = "m_copyMoveSwitch";
            copySegment.Label = "Copy";
            copySegment.Width = 60;
            moveSegment.Label = "Move";
            moveSegment.Width = 60;
            m_copyMoveSwitch.Segments.Add(copySegment);
            m_copyMoveSwitch.Segments.Add(moveSegment);
            m_copyMoveSwitch.SelectedIndex = 0;
            m_copyMoveSwitch.Size = new Size(130, 21);
            m_copyMoveSwitch.TabIndex = 1;
            m_copyMoveSwitch.Text = "segmentedControl1";
            m_copyMoveSwitch.SelectionChanged += OnCopyMoveSelectionChanged;
            //
            // m_mainInstruction
            //
            m_mainInstruction.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            m_mainInstruction.AutoSize = true;
            m_mainInstruction.Location = new Point(136, 6);
            m_mainInstruction.Margin = new Padding(3, 6, 3, 10);
            m_mainInstruction.Name = "m_mainInstruction";
            m_mainInstruction.Size = new Size(72, 24);
            m_mainInstruction.TabIndex = 17;
            m_mainInstruction.Text = "2 objects";
            m_mainInstruction.TextAlign = ContentAlignment.MiddleLeft;
            //
            // m_scopeComboBox
            //
            m_scopeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_scopeComboBox.FormattingEnabled = true;
            m_scopeComboBox.Location = new Point(97, 83);
            m_scopeComboBox.Name = "m_scopeComboBox";
            m_scopeComboBox.Size = new Size(246, 21);
            m_scopeComboBox.TabIndex = 7;
            m_scopeComboBox.SelectedIndexChanged += OnScopeSelectionChanged;
            //
            // m_scopeCheckBox
            //
            m_scopeCheckBox.AutoSize = true;
            m_scopeCheckBox.Dock = DockStyle.Fill;
            m_scopeCheckBox.Location = new Point(15, 83);
            m_scopeCheckBox.Margin = new Padding(5, 3, 3, 3);
            m_scopeCheckBox.Name = "m_scopeCheckBox";
            m_scopeCheckBox.Size = new Size(76, 21);
            m_scopeCheckBox.TabIndex = 11;
            m_scopeCheckBox.Text = "Image Set";
            toolTip.SetToolTip(m_scopeCheckBox, "Check to set the image set");
            m_scopeCheckBox.UseVisualStyleBackColor = true;
            m_scopeCheckBox.CheckedChanged += OnScopeCheckBoxChanged;
            //
            // m_frameCheckBox
            //
            m_frameCheckBox.AutoSize = true;
            m_frameCheckBox.Dock = DockStyle.Fill;
            m_frameCheckBox.Location = new Point(15, 110);
            m_frameCheckBox.Margin = new Padding(5, 3, 3, 3);
            m_frameCheckBox.Name = "m_frameCheckBox";
            m_frameCheckBox.Size = new Size(76, 24);
            m_frameCheckBox.TabIndex = 12;
            m_frameCheckBox.Text = "Time Point";
            toolTip.SetToolTip(m_frameCheckBox, "Check to adjust the time point");
            m_frameCheckBox.UseVisualStyleBackColor = true;
            m_frameCheckBox.CheckedChanged += OnFrameCheckBoxChanged;
            //
            // m_planeCheckBox
            //
            m_planeCheckBox.AutoSize = true;
            m_planeCheckBox.Dock = DockStyle.Fill;
            m_planeCheckBox.Location = new Point(15, 140);
            m_planeCheckBox.Margin = new Padding(5, 3, 3, 3);
            m_planeCheckBox.Name = "m_planeCheckBox";
            m_planeCheckBox.Size = new Size(76, 24);
            m_planeCheckBox.TabIndex = 13;
            m_planeCheckBox.Text = "Plane";
            toolTip.SetToolTip(m_planeCheckBox, "Check to adjust the center plane");
            m_planeCheckBox.UseVisualStyleBackColor = true;
            m_planeCheckBox.CheckedChanged += OnPlaneCheckBoxChanged;
            //
            // m_locationCheckBox
            //
            m_locationCheckBox.AutoSize = true;
            m_locationCheckBox.Dock = DockStyle.Fill;
            m_locationCheckBox.Location = new Point(15, 170);
            m_locationCheckBox.Margin = new Padding(5, 3, 3, 3);
            m_locationCheckBox.Name = "m_locationCheckBox";
            m_locationCheckBox.Size = new Size(76, 24);
            m_locationCheckBox.TabIndex = 14;
            m_locationCheckBox.Text = "Position";
            toolTip.SetToolTip(m_locationCheckBox, "Check to adjust the center location ");
            m_locationCheckBox.UseVisualStyleBackColor = true;
            m_locationCheckBox.CheckedChanged += OnLocationCheckBoxChanged;
            //
            // locationPanel
            //
            locationPanel.AutoSize = true;
            locationPanel.Controls.Add(m_locationChangeTypeSwitch);
            locationPanel.Controls.Add(xLabel);
            locationPanel.Controls.Add(m_xNumericUpDown);
            locationPanel.Controls.Add(yLabel);
            locationPanel.Controls.Add(m_yNumericUpDown);
            locationPanel.Dock = DockStyle.Fill;
            locationPanel.Location = new Point(94, 167);
            locationPanel.Margin = new Padding(0);
            locationPanel.Name = "locationPanel";
            locationPanel.Size = new Size(383, 30);
            locationPanel.TabIndex = 15;
            //
            // m_locationChangeTypeSwitch
            //
            m_locationChangeTypeSwitch.Anchor = AnchorStyles.Left;
            m_locationChangeTypeSwitch.Centered = false;
            m_locationChangeTypeSwitch.ImageMargins = new Padding(2);
            m_locationChangeTypeSwitch.Location = new Point(3, 3);
            m_locationChangeTypeSwitch.Name = "m_locationChangeTypeSwitch";
            m_locationChangeTypeSwitch.Padding = new Padding(0, 2, 0, 0);
            locationAbsoluteSegment.Label = "Absolute";
            locationAbsoluteSegment.Width = 55;
            locationRelativeSegment.Label = "Relative";
            locationRelativeSegment.Width = 55;
            m_locationChangeTypeSwitch.Segments.Add(locationAbsoluteSegment);
            m_locationChangeTypeSwitch.Segments.Add(locationRelativeSegment);
            m_locationChangeTypeSwitch.SelectedIndex = 0;
            m_locationChangeTypeSwitch.Size = new Size(112, 24);
            m_locationChangeTypeSwitch.TabIndex = 20;
            m_locationChangeTypeSwitch.Text = "segmentedControl4";
            m_locationChangeTypeSwitch.SelectionChanged += OnLocationChangeTypeSelectionChanged;
            //
            // m_xNumericUpDown
            //
            m_xNumericUpDown.Anchor = AnchorStyles.Left;
            m_xNumericUpDown.Location = new Point(139, 5);
            m_xNumericUpDown.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            m_xNumericUpDown.Name = "m_xNumericUpDown";
            m_xNumericUpDown.Size = new Size(100, 20);
            m_xNumericUpDown.TabIndex = 10;
            m_xNumericUpDown.Value = new decimal(new int[] { 1000000, 0, 0, 0 });
            m_xNumericUpDown.ValueChanged += OnLocationNumericValueChanged;
            //
            // m_yNumericUpDown
            //
            m_yNumericUpDown.Anchor = AnchorStyles.Left;
            m_yNumericUpDown.Location = new Point(263, 5);
            m_yNumericUpDown.Name = "m_yNumericUpDown";
            m_yNumericUpDown.Size = new Size(100, 20);
            m_yNumericUpDown.TabIndex = 13;
            m_yNumericUpDown.ValueChanged += OnLocationNumericValueChanged;
            //
            // planePanel
            //
            planePanel.AutoSize = true;
            planePanel.Controls.Add(m_planeChangeTypeSwitch);
            planePanel.Controls.Add(m_planeNumericUpDown);
            planePanel.Dock = DockStyle.Fill;
            planePanel.Location = new Point(94, 137);
            planePanel.Margin = new Padding(0);
            planePanel.Name = "planePanel";
            planePanel.Size = new Size(383, 30);
            planePanel.TabIndex = 16;
            //
            // m_planeChangeTypeSwitch
            //
            m_planeChangeTypeSwitch.Anchor = AnchorStyles.Left;
            m_planeChangeTypeSwitch.Centered = false;
            m_planeChangeTypeSwitch.ImageMargins = new Padding(2);
            m_planeChangeTypeSwitch.Location = new Point(3, 3);
            m_planeChangeTypeSwitch.Name = "m_planeChangeTypeSwitch";
            m_planeChangeTypeSwitch.Padding = new Padding(0, 2, 0, 0);
            planeAbsoluteSegment.Label = "Absolute";
            planeAbsoluteSegment.Width = 55;
            planeRelativeSegment.Label = "Relative";
            planeRelativeSegment.Width = 55;
            m_planeChangeTypeSwitch.Segments.Add(planeAbsoluteSegment);
            m_planeChangeTypeSwitch.Segments.Add(planeRelativeSegment);
            m_planeChangeTypeSwitch.SelectedIndex = 1;
            m_planeChangeTypeSwitch.Size = new Size(112, 24);
            m_planeChangeTypeSwitch.TabIndex = 10;
            m_planeChangeTypeSwitch.Text = "segmentedControl3";
            m_planeChangeTypeSwitch.SelectionChanged += OnPlaneChangeTypeSelectionChanged;
            //
            // m_planeNumericUpDown
            //
            m_planeNumericUpDown.Anchor = AnchorStyles.Left;
            m_planeNumericUpDown.Location = new Point(139, 5);
            m_planeNumericUpDown.Margin = new Padding(21, 3, 3, 3);
            m_planeNumericUpDown.Minimum = new decimal(new int[] { 100, 0, 0, int.MinValue });
            m_planeNumericUpDown.Name = "m_planeNumericUpDown";
            m_planeNumericUpDown.Size = new Size(100, 20);
            m_planeNumericUpDown.TabIndex = 9;
            m_planeNumericUpDown.Value = new decimal(new int[] { 10, 0, 0, int.MinValue });
            m_planeNumericUpDown.ValueChanged += OnPlaneNumericValueChanged;
            //
            // framePanel
            //
            framePanel.AutoSize = true;
            framePanel.Controls.Add(m_frameChangeTypeSwitch);
            framePanel.Controls.Add(m_frameNumericUpDown);
            framePanel.Dock = DockStyle.Fill;
            framePanel.Location = new Point(94, 107);
            framePanel.Margin = new Padding(0);
            framePanel.Name = "framePanel";
            framePanel.Size = new Size(383, 30);
            framePanel.TabIndex = 19;
            //
            // m_frameChangeTypeSwitch
            //
            m_frameChangeTypeSwitch.Anchor = AnchorStyles.Left;
            m_frameChangeTypeSwitch.Centered = false;
            m_frameChangeTypeSwitch.ImageMargins = new Padding(2);
            m_frameChangeTypeSwitch.Location = new Point(3, 3);
            m_frameChangeTypeSwitch.Name = "m_frameChangeTypeSwitch";
            m_frameChangeTypeSwitch.Padding = new Padding(0, 2, 0, 0);
            frameAbsoluteSegment.Label = "Absolute";
            frameAbsoluteSegment.Width = 55;
            frameRelativeSegment.Label = "Relative";
            frameRelativeSegment.Width = 55;
            m_frameChangeTypeSwitch.Segments.Add(frameAbsoluteSegment);
            m_frameChangeTypeSwitch.Segments.Add(frameRelativeSegment);
            m_frameChangeTypeSwitch.SelectedIndex = 1;
            m_frameChangeTypeSwitch.Size = new Size(112, 24);
            m_frameChangeTypeSwitch.TabIndex = 18;
            m_frameChangeTypeSwitch.Text = "segmentedControl2";
            m_frameChangeTypeSwitch.SelectionChanged += OnFrameChangeTypeSelectionChanged;
            //
            // m_frameNumericUpDown
            //
            m_frameNumericUpDown.Anchor = AnchorStyles.Left;
            m_frameNumericUpDown.Location = new Point(139, 5);
            m_frameNumericUpDown.Margin = new Padding(21, 3, 3, 3);
            m_frameNumericUpDown.Maximum = new decimal(new int[] { 10000000, 0, 0, 0 });
            m_frameNumericUpDown.Name = "m_frameNumericUpDown";
            m_frameNumericUpDown.Size = new Size(100, 20);
            m_frameNumericUpDown.TabIndex = 8;
            m_frameNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            m_frameNumericUpDown.ValueChanged += OnFrameNumericValueChanged;
            //
            // m_summaryLabel
            //
            m_summaryLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_summaryLabel.AutoSize = true;
            mainLayout.SetColumnSpan(m_summaryLabel, 2);
            m_summaryLabel.Location = new Point(290, 241);
            m_summaryLabel.Margin = new Padding(3, 3, 5, 10);
            m_summaryLabel.Name = "m_summaryLabel";
            m_summaryLabel.Size = new Size(182, 13);
            m_summaryLabel.TabIndex = 20;
            m_summaryLabel.Text = "Move 2 objects to the given location.";
            //
            // m_instructionLabel
            //
            m_instructionLabel.AutoSize = true;
            mainLayout.SetColumnSpan(m_instructionLabel, 2);
            m_instructionLabel.Location = new Point(13, 54);
            m_instructionLabel.Margin = new Padding(3, 3, 3, 13);
            m_instructionLabel.Name = "m_instructionLabel";
            m_instructionLabel.Size = new Size(427, 13);
            m_instructionLabel.TabIndex = 21;
            m_instructionLabel.Text = "Check and set the values to be adjusted. All other values will be carried over unchanged.";
            //
            // CopyMoveDialog
            //
            AcceptButton = m_okButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = m_cancelButton;
            ClientSize = new Size(477, 303);
            Controls.Add(mainLayout);
            Controls.Add(buttons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CopyMoveDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Copy or Move Objects";
            buttons.ResumeLayout(false);
            mainLayout.ResumeLayout(false);
            mainLayout.PerformLayout();
            topPanel.ResumeLayout(false);
            topPanel.PerformLayout();
            locationPanel.ResumeLayout(false);
            locationPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)m_xNumericUpDown).EndInit();
            ((System.ComponentModel.ISupportInitialize)m_yNumericUpDown).EndInit();
            planePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)m_planeNumericUpDown).EndInit();
            framePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)m_frameNumericUpDown).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The order must match the Copy and Move segments, because values are converted from and
        /// to the switch index.
        /// </summary>
        public enum EditMode {
            Copy,
            Move
        }

        /// <summary>
        /// Values double as segment indexes on the three change-type switches.
        /// </summary>
        public enum ChangeType {
            Absolute,
            Relative,
        }

        /// <summary>
        /// Describes one image set for the combo box; Offset is its origin, subtracted from
        /// positions when the origin checkbox is on.
        /// </summary>
        public class ScopeReference {
            public required string Id { get; init; }
            public required int Index { get; init; }
            public required string Name { get; init; }
            public required Point Offset { get; init; }

            /// <summary>
            /// The combo box displays items through this, so each set appears under its Name.
            /// </summary>
            public override string ToString() => Name;
        }
    }
}
