/*
 * Hosts a single reusable two-tab wizard window. In it the user picks a base and a moving image
 * set, defines where the moving set lies relative to the base, either from landmark annotations or
 * from a manual transformation, and picks an output scale. ShowInstance creates or reuses the one
 * static instance. The constructor wires one RegistrationDescriptor into the scopes editor, the
 * landmark control and the manual transformation control, and their change events drive
 * validateDialogState, the 3D box preview and the result-bounds label. updateResultScopeBounds
 * maps the eight transformed corners of the moving set into base pixels to estimate the output
 * size. On Finish both volumes are rescaled by the zoom, the descriptor is passed to a
 * ScopeFusionCommand, and the run's choices go into a static record that the next dialog restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;



using calnera.ImageAbstraction;

using calnera.alignment;
using calnera.data.transformation.util;
using calnera.browser.labelprovider;

using calnera.units;

using calnera.browser.columncontrol;

using static calnera.BrowserUI;


using BrowserControls.SegmentedControl;
using BrowserControls;

using System.Windows.Media.Media3D;

using Newtonsoft.Json;
using calnera.browser.scopefusion;

namespace calnera.browser.scopefusion {
    using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;
    using MessageBox = System.Windows.Forms.MessageBox;
    /// <summary>
    /// The wizard window for one fusion run; its state lives in m_registrationDescriptor, and the
    /// static m_instance keeps at most one of these windows open.
    /// </summary>
    internal class ScopeFusionDialog : BrowserControls.WizardDialog {
        /// <summary>
        /// Pin button images shared by all instances; updatePinnedState swaps between them.
        /// </summary>
        private static System.Drawing.Image PinActiveImage = BrowserControls.Properties.Resources.pinActive;
        private static System.Drawing.Image PinInactiveImage = BrowserControls.Properties.Resources.pinInactive;

        /// <summary>
        /// Segment positions in m_transformationTypeSwitch, matching the order in which the
        /// designer adds the landmark and manual segments.
        /// </summary>
        private const int Index_LandmarkRegistration = 0;
        private const int Index_ManualTransformation = 1;

        /// <summary>
        /// The context whose document is fused; set it only through the ViewerContext property so
        /// its closing events are attached and detached.
        /// </summary>
        private ViewerContext m_viewerContext = null;
        /// <summary>
        /// Holds the scopes, frames, landmarks and transformation that every child control shares;
        /// replace it only through SetRegistrationDescriptor so its change handlers move with it.
        /// </summary>
        private RegistrationDescriptor m_registrationDescriptor = null;

        private ScopesEditor m_scopesEditor = null;
        private LandmarkControl m_landmarkDetailsControl = null;
        private ManualTransformationControl m_manualTranformationControl = null;

        private System.Windows.Forms.Button m_pinWindowButton = null;

        /// <summary>
        /// Choices kept from the last finished run so that a later dialog on the same document can
        /// restore them; Document holds the file name that LoadLastSettings compares.
        /// </summary>
        private class ScopeFusionSettings {
            internal string Document;
            internal string BaseScopeId;
            internal string MovingScopeId;
            internal RegistrationType ActiveRegistrationType;
            internal IList<long> BaseScopeAnnotationIds;
            internal IList<long> MovingScopeAnnotationIds;
            internal ManualTransformation ManualTransformation;
            internal double Zoom;
        };
        /// <summary>
        /// Static, so it outlives the dialog: it is written at the end of OnFinishClicked and read
        /// once from the constructor through LoadLastSettings. It is null until the first run.
        /// </summary>
        private static ScopeFusionSettings m_lastSettings = null;

        /// <summary>
        /// Starts false so that setting IsPinned to true in the constructor passes the change check
        /// and applies the tool-window state.
        /// </summary>
        private bool m_isPinned = false;

        private System.Windows.Forms.ComboBox m_zoomLevelControl = null;

        private RenderingHost m_renderHost;
        private ScopeVisualization m_scopeVisualizer;

        /// <summary>
        /// Set by updateResultScopeBounds and read in OnFinishClicked to decide whether to ask the
        /// user before running.
        /// </summary>
        private ScopeFusionDialogStatus m_status;

        /// <summary>
        /// Must run after the descriptor, the child controls and the zoom box exist. With no saved
        /// run, only the default scale is set. Scopes and landmarks are restored only when the
        /// saved file name matches and both saved scope ids still resolve to images; otherwise only
        /// the saved transformation is applied, in manual mode.
        /// </summary>
        protected void LoadLastSettings() {
            if (m_lastSettings == null) {
                m_zoomLevelControl.Text = "100%";
                return;
            }
            // A saved manual run restores its transformation even when the scopes are restored
            // too.
            bool setManualTransformation = m_lastSettings.ActiveRegistrationType == RegistrationType.SavedManual;
            bool setAnnotations = false;

            if (m_lastSettings.Document.Equals(m_registrationDescriptor.Document.getFileName()) && m_registrationDescriptor.Document.ImageContainer.GetImage(m_lastSettings.BaseScopeId) != null && m_registrationDescriptor.Document.ImageContainer.GetImage(m_lastSettings.MovingScopeId) != null) {

                var scopes = m_registrationDescriptor.AllScopes.ToList();
                // FindIndex yields -1 when no listed scope has that id.
                m_registrationDescriptor.BaseScopeIdx = scopes.FindIndex(delegate (ScopeDescriptor scope) {
                    return scope.ScopeId.Equals(m_lastSettings.BaseScopeId);
                });
                m_registrationDescriptor.MovingScopeIdx = scopes.FindIndex(delegate (ScopeDescriptor scope) {
                    return scope.ScopeId.Equals(m_lastSettings.MovingScopeId);
                });

                setAnnotations = true;
            } else {
                // Falling back to manual mode keeps the saved geometry usable on another document,
                // where the saved annotation ids would not apply.
                setManualTransformation = true;
            }

            if (setManualTransformation) {
                // Sets the descriptor first, then selects the manual segment, then refreshes the
                // control from the descriptor's ManualTransform, so the control shows what the
                // descriptor holds.
                m_registrationDescriptor.setManualTransformation(m_lastSettings.ManualTransformation);
                m_transformationTypeSwitch.SelectedIndex = Index_ManualTransformation;
                m_manualTranformationControl.updateFromTransformation(m_registrationDescriptor.ManualTransform);
            }

            if (setAnnotations) {
                // Ids are added to the descriptor's existing collections rather than replacing
                // them, so any entries already there stay.
                foreach (var annotationId in m_lastSettings.BaseScopeAnnotationIds) {
                    m_registrationDescriptor.BaseScopeLandmarkAnnotations.Add(annotationId);
                }
                foreach (var annotationId in m_lastSettings.MovingScopeAnnotationIds) {
                    m_registrationDescriptor.MovingScopeLandmarkAnnotations.Add(annotationId);
                }
                // The landmark columns are rebuilt only after both id sets are in place.
                m_landmarkDetailsControl.initializeLandmarkColumns();
            }
            // G5 keeps five significant digits, so a saved 33.3333 shows as "33.333%". Changing
            // the text runs handleZoomLevelChanged.
            m_zoomLevelControl.Text = string.Format("{0:G5}%", m_lastSettings.Zoom);
        }

        /// <summary>
        /// shows an instance if given viewer context supports Scope Fusion
        /// </summary>
        /// <param name="viewerContext"></param>
        /// <param name="userData"></param>
        static public void ShowInstance(ViewerContext viewerContext, object userData) {
            // Reuse is tied to one viewer context. A request from another context closes the old
            // window first, and OnClosed clears m_instance so the null check below builds a fresh
            // dialog.
            if (m_instance != null && m_instance.m_viewerContext != viewerContext) {
                //close window to release open document resources
                m_instance.Close();
            }

            if (m_instance == null) {
                m_instance = new ScopeFusionDialog(viewerContext);
                calnera.BrowserUI.WindowManager.openWindow(m_instance);
            } else {
                m_instance.Activate();
                if (m_instance.WindowState == FormWindowState.Minimized) {
                    m_instance.WindowState = FormWindowState.Normal;
                }
            }
            // Preselects the scope and time point the viewer currently shows as the base; this is
            // skipped when the viewer has no stack view or scope.
            if (viewerContext?.getStackViewModel() != null && viewerContext.getStackViewModel().getScope() != null) {
                var descriptor = m_instance.m_registrationDescriptor;
                var allScopes = descriptor.AllScopes.ToList();
                descriptor.BaseScopeIdx = allScopes.FindIndex(delegate (ScopeDescriptor scope) {
                    return scope.ScopeId.Equals(viewerContext.getStackViewModel().getScope().Id);
                });
                descriptor.BaseFrame = (int)viewerContext.getStackViewModel().getTick();


                // A string userData is read as a JSON Transformation. Its source scope and frame
                // become the moving input, and the dialog opens on the manual page with the
                // transformation pasted. JSON that yields null stops right after the base is set;
                // any exception is swallowed, leaving whatever was set before it.
                if (userData is string data) {
                    try {
                        var deserializedConfig = JsonConvert.DeserializeObject<Transformation>(data);
                        if (deserializedConfig == null) {
                            return;
                        }
                        descriptor.MovingScopeIdx = allScopes.FindIndex(delegate (ScopeDescriptor scope) {
                            return scope.ScopeId.Equals(deserializedConfig.SourceScope);
                        });
                        descriptor.MovingFrame = deserializedConfig.SourceFrame;

                        // When the two sets have different channel counts, each channel gets its
                        // own transformation.
                        if (descriptor.BaseScope.Bounds.SizeC != descriptor.MovingScope.Bounds.SizeC) {
                            descriptor.Channels = ChannelHandling.SeparateTransformation;
                        }

                        // Index 1 is the transformation tab and, on the switch,
                        // Index_ManualTransformation.
                        m_instance.m_tabControl.SelectedIndex = 1;
                        m_instance.m_transformationTypeSwitch.SelectedIndex = 1;
                        m_instance.m_manualTranformationControl.PasteTransformation(deserializedConfig);

                    } catch {
                    }
                }
            }
        }
        /// <summary>
        /// The one open dialog, or null; cleared in OnClosed.
        /// </summary>
        private static ScopeFusionDialog m_instance = null;

        /// <summary>
        /// Raised while handleZoomLevelLeft rewrites the zoom text, so the TextChanged handler
        /// skips its recalculation.
        /// </summary>
        private bool m_isUpdating = false;
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="viewerContext"></param>
        public ScopeFusionDialog(ViewerContext viewerContext) {
            // The designer controls must exist before the code below positions and fills them.
            InitializeComponent();
            this.AccessibleName = "ScopeFusionDialog";

            //fix the default buttons
            this.AcceptButton = null;

            this.ButtonPanel.FinishButton.Height -= 2;
            this.ButtonPanel.CancelButton.Height -= 1;

            //add a textbox to change the zoomlevel of second scope
            m_zoomLevelControl = new ComboBox();
            m_zoomLevelControl.Items.AddRange(new object[] {
                "1600%",
                "800%",
                "400%",
                "200%",
                "100%",
                "50%",
                "25%",
                "10%",
                "5%"});
            Label label = new Label();

            m_zoomLevelControl.Size = new System.Drawing.Size(64, 20);
            m_zoomLevelControl.Anchor = AnchorStyles.Right;
            // Placed its own width of 64 px left of the Finish button so it sits beside it; the
            // label goes another 64 px further left.
            m_zoomLevelControl.Location = new System.Drawing.Point(this.ButtonPanel.FinishButton.Location.X - 64, this.ButtonPanel.FinishButton.Location.Y + 1);
            // Typing recalculates the bounds on every change; leaving the box reformats the text.
            m_zoomLevelControl.TextChanged += new System.EventHandler(this.handleZoomLevelChanged);
            m_zoomLevelControl.LostFocus += new System.EventHandler(this.handleZoomLevelLeft);
            this.ButtonPanel.Controls.Add(m_zoomLevelControl);

            label.AutoSize = true;
            label.Size = new System.Drawing.Size(56, 13);
            label.Text = "Scale:";
            label.Anchor = AnchorStyles.Right;
            label.Location = new System.Drawing.Point(m_zoomLevelControl.Location.X - 64, m_zoomLevelControl.Location.Y - 2);
            this.ButtonPanel.Controls.Add(label);



            m_pinWindowButton = new System.Windows.Forms.Button();
            m_pinWindowButton.Anchor = ((AnchorStyles.Top | AnchorStyles.Right));
            m_pinWindowButton.Image = PinActiveImage;
            m_pinWindowButton.Location = new System.Drawing.Point(this.InfoPanel.Size.Width - 23, 0);
            m_pinWindowButton.Size = new System.Drawing.Size(23, 20);
            m_pinWindowButton.FlatStyle = FlatStyle.Flat;
            m_pinWindowButton.FlatAppearance.BorderSize = 0;
            m_pinWindowButton.Text = "";
            m_pinWindowButton.Click += new System.EventHandler(this.handlePinWindowClick);
            this.InfoPanel.Controls.Add(m_pinWindowButton);
            // Runs the pinned setup, because m_isPinned starts false.
            this.IsPinned = true;

            //setup descriptor
            SetRegistrationDescriptor(new RegistrationDescriptor(viewerContext.getDocument()));

            //add grid-view
            m_scopesEditor = new ScopesEditor();
            m_scopesEditor.Dock = DockStyle.Fill;
            m_scopesTabPage.Controls.Add(m_scopesEditor);
            // Init needs the descriptor, so SetRegistrationDescriptor must come first; the same
            // holds for the two controls below.
            m_scopesEditor.Init(m_registrationDescriptor);
            // Scope status changes rerun validation.
            m_scopesEditor.WorstStatusChanged += new System.EventHandler(scopesEditor_StatusChanged);

            m_manualTranformationControl = new ManualTransformationControl();
            m_manualTranformationControl.Dock = DockStyle.Fill;
            m_manualTranformationControl.Init(m_registrationDescriptor);

            m_landmarkDetailsControl = new LandmarkControl();
            m_landmarkDetailsControl.Dock = DockStyle.Fill;
            m_landmarkDetailsControl.Init(m_registrationDescriptor);
            // The landmark control is the starting detail view, matching the designer's default
            // segment 0.
            m_transformationDetailPanel.Controls.Add(m_landmarkDetailsControl);

            // Setup event-handler for updating ViewerContext
            this.ViewerContext = viewerContext;

            // Called by hand to fill the info header and message and to run the first validation.
            // It comes after the ViewerContext assignment because validation may read that
            // context's document.
            m_tabControl_SelectedIndexChanged(this, EventArgs.Empty);

            // The render host feeds ScopeVisualization, which updateBoxVisualisation calls when
            // the transformation tab is shown.
            m_renderHost = new RenderingHost();
            m_renderHost.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right;
            m_renderHost.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            m_renderHost.ClearColor = Color.Empty;
            m_renderHost.Dock = System.Windows.Forms.DockStyle.Fill;
            m_renderHost.Name = "renderHost";
            m_renderHost.TabIndex = 13;
            m_renderingHostPanel.Controls.Add(m_renderHost);
            m_scopeVisualizer = new ScopeVisualization(m_renderHost);

            // Called last because it touches the descriptor, the switch, both detail controls and
            // the zoom box.
            LoadLastSettings();
        }

        /// <summary>
        /// Setting Handled stops WinForms from passing the request on to parent controls.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent) {
            ContextHelpProvider.ShowHelp(8006);
            hevent.Handled = true;
        }

        /// <summary>
        /// A context showing another document is refused without notice, so the dialog stays bound
        /// to the document its descriptor was built on. Handlers come off the old context before
        /// going on the new one, so no context is subscribed twice.
        /// </summary>
        public ViewerContext ViewerContext {
            get { return m_viewerContext; }
            set {
                if (m_viewerContext == value) {
                    return;
                }

                if (m_viewerContext != null) {
                    //test for document switch

                    if (value != null && this.m_viewerContext.getDocument() != value.getDocument()) {
                        return;
                    }

                    m_viewerContext.DocumentClosing -= new DocumentClosingEventHandler(m_viewerContext_DocumentClosing);
                    m_viewerContext.ViewerContextClosing -= new CancelEventHandler(m_viewerContext_ViewerContextClosing);
                }
                m_viewerContext = value;
                // The landmark control gets the same context, including null.
                m_landmarkDetailsControl.ViewerContext = value;
                if (m_viewerContext != null) {
                    m_viewerContext.DocumentClosing += new DocumentClosingEventHandler(m_viewerContext_DocumentClosing);
                    m_viewerContext.ViewerContextClosing += new CancelEventHandler(m_viewerContext_ViewerContextClosing);
                }
            }
        }

        /// <summary>
        /// The text minus the current culture's percent symbol, parsed as a double in the current
        /// culture: "50%" gives 50. Any text that won't parse counts as 100, while "0" or "-5" pass
        /// through and validation rejects them.
        /// </summary>
        private double Zoom {
            get {
                try {
                    return double.Parse(m_zoomLevelControl.Text.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, ""));
                } catch {
                    return 100;
                }
            }
        }

        /// <summary>
        /// Unhooks from activation and from the context first, then releases the descriptor's
        /// document events, and clears m_instance last so ShowInstance builds a new dialog next
        /// time.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            calnera.BrowserUI.ViewerManager.ViewerContextActivated -= handleViewerContextActivated;
            this.ViewerContext = null;

            SetRegistrationDescriptor(null);
            base.OnClosed(e);
            m_instance = null;
        }

        protected override void OnShown(EventArgs e) {
            base.OnShown(e);
            // Activation tracking starts only once the dialog is shown and is removed in OnClosed.
            calnera.BrowserUI.ViewerManager.ViewerContextActivated += handleViewerContextActivated;
        }

        
        /// <summary>
        /// Detaches the handlers from the old descriptor, which also drops its document events,
        /// before wiring the new one; passing null leaves nothing wired.
        /// </summary>
        private void SetRegistrationDescriptor(RegistrationDescriptor value) {
            if (m_registrationDescriptor != null) {
                //deregister events
                m_registrationDescriptor.ErrorStateChanged -= m_registrationDescriptor_ErrorStateChanged;
                m_registrationDescriptor.TransformationChanged -= m_registrationDescriptor_TransformationChanged;
                m_registrationDescriptor.InputScopeChanged -= m_registrationDescriptor_InputScopeChanged;

                m_registrationDescriptor.RemoveFromDocumentEvents();
            }
            m_registrationDescriptor = value;
            if (m_registrationDescriptor != null) {
                //registration descriptor changed
                m_registrationDescriptor.ErrorStateChanged += m_registrationDescriptor_ErrorStateChanged;
                m_registrationDescriptor.TransformationChanged += m_registrationDescriptor_TransformationChanged;
                m_registrationDescriptor.InputScopeChanged += m_registrationDescriptor_InputScopeChanged;
            }
        }

        /// <summary>
        /// Follows the active viewer; the ViewerContext setter ignores contexts on another
        /// document.
        /// </summary>
        private void handleViewerContextActivated(ViewerContext viewerContext) {
            this.ViewerContext = viewerContext;

        }

        /// <summary>
        /// Closing the context or its document closes the dialog; the CancelEventArgs is left
        /// untouched, so the close is not blocked.
        /// </summary>
        private void m_viewerContext_ViewerContextClosing(object sender, CancelEventArgs e) {
            this.Close();
        }

        private void m_viewerContext_DocumentClosing(object source, DocumentClosingEventArgs e) {
            this.Close();
        }
        /// <summary>
        /// The header and message come from the selected tab's Text and ToolTipText. Opening the
        /// transformation tab refreshes the preview, and in landmark mode also the result bounds.
        /// </summary>
        private void m_tabControl_SelectedIndexChanged(object sender, EventArgs e) {
            this.InfoHeader = m_tabControl.SelectedTab.Text;
            this.InfoMessage = m_tabControl.SelectedTab.ToolTipText;
            if (m_tabControl.SelectedIndex == 1) {
                //transformation page
                updateBoxVisualisation();

                if (m_transformationTypeSwitch.SelectedIndex == Index_LandmarkRegistration) {
                    updateResultScopeBounds();
                }
            }
            validateDialogState();
        }
        /// <summary>
        /// Run is enabled only when all of these hold: in landmark mode both sides have at least
        /// one annotation, the descriptor has no error, the scopes editor's worst status is not a
        /// warning, and Zoom is above 0. Next is additionally enabled only if the document allows
        /// location, image processing and image operation changes.
        /// </summary>
        private void validateDialogState() {
            if (m_registrationDescriptor == null)
            {
                return;
            }

            var validInput = true;
            //validate input
            if (m_transformationTypeSwitch.SelectedIndex == Index_LandmarkRegistration) {
                if (m_registrationDescriptor.BaseScopeLandmarkAnnotations.Count == 0 || m_registrationDescriptor.MovingScopeLandmarkAnnotations.Count == 0) {
                    validInput = false;
                }
            }
            
            if (validInput && m_registrationDescriptor.ErrorMessage == null && !(m_scopesEditor.WorstStatus != null && m_scopesEditor.WorstStatus.Type == StatusType.Warning) && Zoom > 0.0) {
                this.InfoMessage = m_tabControl.SelectedTab.ToolTipText;
                this.MessageStyle = InfoPanelMessageStyle.Default;
                this.ButtonPanel.NextButton.Enabled = m_viewerContext.getDocument().ImageContainer.IsModificationAllowed(Modifications.Location | Modifications.ImageProcessing | Modifications.ImageOperation);
                this.ButtonPanel.FinishButton.Enabled = true;
            } else {
                this.ButtonPanel.NextButton.Enabled = false;
                this.ButtonPanel.FinishButton.Enabled = false;
                // Message priority: the descriptor error comes first, replaced by the scopes
                // editor status when there is no error or on the first tab. The landmark hint
                // appears only if nothing else was found, and a bad scale overrides all of them.
                String message = m_registrationDescriptor.ErrorMessage;
                if (m_scopesEditor.WorstStatus != null && (message == null || m_tabControl.SelectedIndex == 0)) {
                    message = m_scopesEditor.WorstStatus.Message;
                }
                if (!validInput && message == null) {
                    message = "No landmarks selected. Note: only objects in the document storage are supported at the moment.";
                }
                if (Zoom <= 0) {
                    message = "Select a scale larger than 0 %";
                }
                this.InfoMessage = message;
                this.MessageStyle = InfoPanelMessageStyle.Error;
            }
        }

        /// <summary>
        /// Rescales a volume for the output while keeping its physical size: each pixel count is
        /// rounded, and the pixel size is divided by the ratio actually reached. Example: width
        /// 1000 with pixel size 0.2 at factor 0.25 gives 250 pixels of 0.8, still 200 units wide.
        /// </summary>
        protected void scaleVolume(ScopeVolumeData volume, double scalingFactor) {
            var bounds = volume.ScopeBounds;

            double width = volume.Width, height = volume.Height, depth = volume.Depth;
            double newSizeZ = 1;

            // Each new size is clamped to at least 1, so a scale above 100% enlarges a volume and
            // a very small scale never reaches zero.
            // Example: width 1000 at 0.25 gives 250; at 4.0 it gives 4000.
            int newWidth = (int)Math.Round(Math.Max(1, width * scalingFactor)),
                newHeigh = (int)Math.Round(Math.Max(1, height * scalingFactor)),
                newDepth = (int)Math.Round(Math.Max(1, depth * scalingFactor));

            // These are the real ratios after rounding: height 3 at factor 0.5 becomes round(1.5)
            // = 2, so the ratio is 2/3, not 0.5.
            double scalingX = newWidth / width,
                    scalingY = newHeigh / height,
                    scalingZ = newDepth / depth;

            double newPixelX = volume.PixelX / scalingX,
                        newPixelY = volume.PixelY / scalingY,
                        newPixelZ = volume.PixelZ / scalingZ;

            // The origin coordinates scale with the same ratios as the sizes.
            volume.setVolume((int)Math.Round(volume.X * scalingX),
                    (int)Math.Round(volume.Y * scalingY),
                    (int)Math.Round(volume.Z * scalingZ),
                    newWidth, newHeigh, newDepth);
            volume.setPixelSize(newPixelX, newPixelY, newPixelZ);

            // The scope rectangle is scaled by the volume's sizes after setVolume relative to the
            // original sizes.
            bounds = new Rectangle((int)Math.Round(bounds.X * volume.Width / width),
                    (int)Math.Round(bounds.Y * volume.Height / height),
                    (int)Math.Round(bounds.Width * volume.Width / width),
                    (int)Math.Round(bounds.Height * volume.Height / height));

            // This is the inverse depth ratio: depth 100 at factor 0.5 gives 50, so the value is
            // 2.
            newSizeZ = depth / volume.Depth;

            volume.updateScalingInformation(bounds, newSizeZ, 0);
        }

        /// <summary>
        /// A TooLarge status makes the user confirm first, and No returns with the dialog still
        /// open. Zoom and the descriptor are captured before the descriptor is detached, so no
        /// later dialog event reaches the descriptor handed to the command.
        /// </summary>
        protected override void OnFinishClicked(object sender, EventArgs e) {
            if (m_status == ScopeFusionDialogStatus.TooLarge) {
                var dialogResult = MessageBox.Show("Your result image set will be much larger than your input image sets.\nThe fusion may take a long time and result in a large stack.\n\nMake sure you have checked the pixel sizes of both image sets and the transformation in the preview.\n\nDo you still wish to continue?", "Result size warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dialogResult == DialogResult.No) {
                    return;
                }
            }
            var descriptor = m_registrationDescriptor;
            var zoomValue = Zoom;
            SetRegistrationDescriptor(null);
            if (descriptor != null) {
                m_scopesEditor.UpdateGZIPSetting();
                // The scale box holds a percentage, so 200 becomes factor 2.0.
                double newScalingFactor = zoomValue / 100.0;

                ScopeVolumeData baseVolume = new ScopeVolumeData(descriptor.Document, descriptor.BaseScope);
                ScopeVolumeData movingVolume = new ScopeVolumeData(descriptor.Document, descriptor.MovingScope);

                // Both volumes are scaled by the same factor so that their physical alignment is
                // kept.
                scaleVolume(baseVolume, newScalingFactor);
                scaleVolume(movingVolume, newScalingFactor);

                // The zoom and both scaled volumes are set on the descriptor before it is passed
                // to ScopeFusionCommand.
                descriptor.Zoom = zoomValue;
                descriptor.BaseVolume = baseVolume;
                descriptor.MovingVolume = movingVolume;
                calnera.Browser.ExecuteCommand(new ScopeFusionCommand(descriptor.Document, descriptor));
            }
            m_lastSettings = new ScopeFusionSettings();
            m_lastSettings.Document = descriptor.Document.getFileName();
            m_lastSettings.BaseScopeId = descriptor.BaseScope.Id;
            m_lastSettings.MovingScopeId = descriptor.MovingScope.Id;
            m_lastSettings.ActiveRegistrationType = descriptor.ActiveRegistrationType;
            m_lastSettings.BaseScopeAnnotationIds = descriptor.BaseScopeLandmarkAnnotations;
            m_lastSettings.MovingScopeAnnotationIds = descriptor.MovingScopeLandmarkAnnotations;
            // In landmark mode the landmark result is stored as a manual transformation. This
            // gives LoadLastSettings geometry to restore on a document where the landmarks don't
            // apply.
            if (descriptor.ActiveRegistrationType == RegistrationType.Custom) {
                m_lastSettings.ManualTransformation = descriptor.extractLandmarkTransformation();
            } else {
                m_lastSettings.ManualTransformation = descriptor.ManualTransform;
            }
            m_lastSettings.Zoom = zoomValue;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        protected override void OnCancelClicked(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void scopesEditor_StatusChanged(object sender, EventArgs e) {
            validateDialogState();
        }

        /// <summary>
        /// Swaps which control fills the detail panel and sets the matching registration type:
        /// segment 0 is Custom with landmarks, segment 1 is SavedManual, and any other index only
        /// clears the panel. Validation reruns because landmark mode needs landmarks.
        /// </summary>
        private void m_transformationTypeSwitch_SelectionChanged(SegmentedControl sender, SelectionChangedEventArgs args) {
            m_transformationDetailPanel.Controls.Clear();
            switch (args.NewSelectionIndex) {
                case 0:
                    m_transformationDetailPanel.Controls.Add(m_landmarkDetailsControl);
                    m_registrationDescriptor.ActiveRegistrationType = RegistrationType.Custom;
                    m_landmarkDetailsControl.initializeLandmarkColumns();
                    break;
                case 1:
                    m_transformationDetailPanel.Controls.Add(m_manualTranformationControl);
                    m_registrationDescriptor.ActiveRegistrationType = RegistrationType.SavedManual;
                    break;
                default:
                    break;
            }
            validateDialogState();
        }

        private void m_registrationDescriptor_ErrorStateChanged(object sender, EventArgs e) {
            validateDialogState();
        }
        /// <summary>
        /// Transformation changes and input scope changes both refresh the preview and the bounds
        /// label; a new input scope first resets the manual control.
        /// </summary>
        private void m_registrationDescriptor_TransformationChanged(object sender, EventArgs e) {
            updateBoxVisualisation();

            updateResultScopeBounds();
        }
        private void m_registrationDescriptor_InputScopeChanged(object sender, EventArgs e) {
            m_manualTranformationControl.Reset();
            updateBoxVisualisation();

            updateResultScopeBounds();
        }

        /// <summary>
        /// Skipped while handleZoomLevelLeft rewrites the text, since the value itself is
        /// unchanged.
        /// </summary>
        private void handleZoomLevelChanged(object sender, EventArgs e) {
            if (m_isUpdating) {
                return;
            }
            updateResultScopeBounds();
            validateDialogState();
        }

        /// <summary>
        /// Normalises the text when focus leaves: "12.5" becomes "12.5%", and text that won't parse
        /// becomes "100%".
        /// </summary>
        private void handleZoomLevelLeft(object sender, EventArgs e) {
            m_isUpdating = true;

            double newZoom = Zoom;
            m_zoomLevelControl.Text = string.Format("{0:G5}%", newZoom);

            m_isUpdating = false;
        }

        /// <summary>
        /// Update visualization by using the settings from the registration descriptor
        /// </summary>
        private void updateBoxVisualisation() {
            m_scopeVisualizer.Update(m_registrationDescriptor);
        }

        /// <summary>
        /// Calculates the bounding box of the moving scope after the transformation is applied
        /// </summary>
        /// <param name="registrationDescriptor"></param>
        /// <param name="zoomFactor"></param>
        /// <returns></returns>
        /// <remarks>
        /// The code calculates the corner points of the moving stack, applies the transformation to them, and thus enlarges the result to a bounding box that contains the whole result.
        /// Due to rotation the transformed corners of the moving stack are not between the boundaries of the base scope.
        /// </remarks> 
        protected static int[] calculateResultScopeBounds(RegistrationDescriptor registrationDescriptor, double zoomFactor) {
            // The base scope's extent in physical units, from its first to its last pixel; it
            // seeds the box, so the result always contains the base.
            IImage5D baseScope = registrationDescriptor.BaseScope;
            Rectangle baseBounds = baseScope.Bounds.Bounds2D;

            double xMin = baseBounds.Left * baseScope.PixelSize.X,
                yMin = baseBounds.Top * baseScope.PixelSize.Y,
                zMin = 0;
            double xMax = (baseBounds.Right - 1) * baseScope.PixelSize.X,
                yMax = (baseBounds.Bottom - 1) * baseScope.PixelSize.Y,
                zMax = (baseScope.Bounds.SizeZ - 1) * baseScope.PixelSize.Z;

            IImage5D movingScope = registrationDescriptor.MovingScope;
            Rectangle movingBounds = movingScope.Bounds.Bounds2D;
            // The descriptor's offset and matrix as one affine map, applied to each corner below.
            Matrix3D matrix = buildMatrix(movingScope, registrationDescriptor.Transformation.Offset, registrationDescriptor.Transformation.Matrix);


            // Visits the eight corners of the moving stack, with each axis at its first or last
            // pixel. Rotation can push corners outside the base, which is why the box only grows.
            for (int z = 0; z < 2; ++z) {
                for (int y = 0; y < 2; ++y) {
                    for (int x = 0; x < 2; ++x) {
                        Point3D temporaryPoint3D = new Point3D((movingBounds.X + (movingBounds.Width - 1) * x) * movingScope.PixelSize.X,
                            (movingBounds.Y + (movingBounds.Height - 1) * y) * movingScope.PixelSize.Y,
                            (movingScope.Bounds.SizeZ - 1) * z * movingScope.PixelSize.Z);
                        temporaryPoint3D = matrix.Transform(temporaryPoint3D);

                        if (temporaryPoint3D.X < xMin) {
                            xMin = temporaryPoint3D.X;
                        }
                        if (temporaryPoint3D.X > xMax) {
                            xMax = temporaryPoint3D.X;
                        }
                        if (temporaryPoint3D.Y < yMin) {
                            yMin = temporaryPoint3D.Y;
                        }
                        if (temporaryPoint3D.Y > yMax) {
                            yMax = temporaryPoint3D.Y;
                        }
                        if (temporaryPoint3D.Z < zMin) {
                            zMin = temporaryPoint3D.Z;
                        }
                        if (temporaryPoint3D.Z > zMax) {
                            zMax = temporaryPoint3D.Z;
                        }
                    }
                }
            }

            // Converts back to base pixels at the output scale. Sizes add one to count both end
            // pixels: a base 100 pixels wide with pixel size 0.5 spans 0 to 49.5, and at zoom 2
            // that gives 99 * 2 + 1 = 199.
            int pixelX = (int)Math.Round(xMin * zoomFactor / baseScope.PixelSize.X),
                pixelY = (int)Math.Round(yMin * zoomFactor / baseScope.PixelSize.Y),
                pixelZ = (int)Math.Round(zMin * zoomFactor / baseScope.PixelSize.Z);
            int width = (int)Math.Round((xMax - xMin) * zoomFactor / baseScope.PixelSize.X + 1),
                height = (int)Math.Round((yMax - yMin) * zoomFactor / baseScope.PixelSize.Y + 1),
                depth = (int)Math.Round((zMax - zMin) * zoomFactor / baseScope.PixelSize.Z + 1);
            // Order: x, y, z origin, then width, height, depth.
            return [pixelX, pixelY, pixelZ, width, height, depth];
        }

        /// <summary>
        /// Shows the bounding box of the moving scope after the transformation is applied
        /// </summary>
        private void updateResultScopeBounds() {
            // Any missing input shows "empty" in red.
            if (m_registrationDescriptor == null || m_registrationDescriptor.BaseScope == null || m_registrationDescriptor.MovingScope == null) {
                m_resultScopeBoundsLabel.Text = "empty";
                m_resultScopeBoundsLabel.ForeColor = Color.Red;
                return;
            }
            double zoomValue = Zoom;
            var bounds = calculateResultScopeBounds(m_registrationDescriptor, zoomValue / 100.0);
            m_resultScopeBoundsLabel.Text = string.Format("{0:0,0}, {1:0,0}, {2:0,0}  {3:0,0} x {4:0,0} x {5:0,0}", bounds[0], bounds[1], bounds[2], bounds[3], bounds[4], bounds[5]);
            var baseBounds = m_registrationDescriptor.BaseScope.Bounds.Bounds2D;
            var movingBounds = m_registrationDescriptor.MovingScope.Bounds.Bounds2D;
            // Voxel counts use ulong so that products of large sizes cannot overflow int.
            var baseSize = (ulong)baseBounds.Width * (ulong)baseBounds.Height * (ulong)m_registrationDescriptor.BaseScope.Bounds.SizeZ;
            var movingSize = (ulong)movingBounds.Width * (ulong)movingBounds.Height * (ulong)m_registrationDescriptor.MovingScope.Bounds.SizeZ;

            // A result over 1000 times the larger input's voxel count marks TooLarge; with inputs
            // of 512 x 512 x 100 the limit is about 26.2 billion voxels.
            if ((ulong)bounds[3] * (ulong)bounds[4] * (ulong)bounds[5] > Math.Max(baseSize, movingSize) * 1000) {
                m_resultScopeBoundsLabel.ForeColor = Color.Red;
                m_status = ScopeFusionDialogStatus.TooLarge;
            } else {
                m_resultScopeBoundsLabel.ResetForeColor();
                m_status = ScopeFusionDialogStatus.NoError;
            }
        }

        /// <summary>
        /// Fills a WPF Matrix3D, which transforms row vectors: row i holds column i of matrix and
        /// the fourth row holds the offsets, so Transform computes matrix times the point plus
        /// offset.
        /// </summary>
        internal static Matrix3D buildMatrix(IImage5D image, double[] offsetArray, double[,] matrix) {
            return new Matrix3D(matrix[0, 0],
                matrix[1, 0],
                matrix[2, 0],
                0,
                matrix[0, 1],
                matrix[1, 1],
                matrix[2, 1],
                0,
                matrix[0, 2],
                matrix[1, 2],
                matrix[2, 2],
                0,
                offsetArray[0],
                offsetArray[1],
                offsetArray[2],
                1);
        }

        /// <summary>
        /// Setting the same value does nothing; a change reapplies the window state.
        /// </summary>
        public bool IsPinned {
            get {
                return m_isPinned;
            }
            set {
                if (m_isPinned != value) {
                    m_isPinned = value;
                    updatePinnedState();
                }
            }
        }
        /// <summary>
        /// Pinned makes the dialog a tool window with no taskbar entry and no minimize box;
        /// unpinned reverses all three.
        /// </summary>
        private void updatePinnedState() {
            if (m_isPinned) {
                calnera.BrowserUI.WindowManager.MakeToolWindow(this);
                m_pinWindowButton.Image = PinActiveImage;
            } else {
                calnera.BrowserUI.WindowManager.RemoveToolWindow(this);
                m_pinWindowButton.Image = PinInactiveImage;
            }
            this.ShowInTaskbar = !m_isPinned;
            this.MinimizeBox = !m_isPinned;
        }
        private void handlePinWindowClick(object sender, EventArgs e) {
            this.IsPinned = !this.IsPinned;
        }

        /// <summary>
        /// Disposes the designer components when disposing, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_scopesTabPage = new System.Windows.Forms.TabPage();
            this.m_transformationTabPage = new System.Windows.Forms.TabPage();
            this.m_resultScopeBoundsLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_transformationTypeSwitch = new BrowserControls.SegmentedControl.SegmentedControl();
            this.m_transformationDetailPanel = new System.Windows.Forms.Panel();
            this.m_renderingHostPanel = new System.Windows.Forms.Panel();
            BrowserControls.SegmentedControl.Segment segment1 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment2 = new BrowserControls.SegmentedControl.Segment();
            this.m_tabControl.SuspendLayout();
            this.m_transformationTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tabControl
            // 
            this.m_tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tabControl.Controls.Add(this.m_scopesTabPage);
            this.m_tabControl.Controls.Add(this.m_transformationTabPage);
            this.m_tabControl.Location = new System.Drawing.Point(12, 73);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(782, 397);
            this.m_tabControl.TabIndex = 4;
            this.m_tabControl.SelectedIndexChanged += new System.EventHandler(this.m_tabControl_SelectedIndexChanged);
            // 
            // m_scopesTabPage
            // 
            this.m_scopesTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_scopesTabPage.Name = "m_scopesTabPage";
            this.m_scopesTabPage.Padding = new System.Windows.Forms.Padding(0, 15, 15, 15);
            this.m_scopesTabPage.Size = new System.Drawing.Size(774, 371);
            this.m_scopesTabPage.TabIndex = 0;
            this.m_scopesTabPage.Text = "Image Sets";
            this.m_scopesTabPage.ToolTipText = "Select the two image sets to be merged.";
            this.m_scopesTabPage.UseVisualStyleBackColor = true;
            // 
            // m_transformationTabPage
            // 
            this.m_transformationTabPage.Controls.Add(this.m_renderingHostPanel);
            this.m_transformationTabPage.Controls.Add(this.m_resultScopeBoundsLabel);
            this.m_transformationTabPage.Controls.Add(this.label3);
            this.m_transformationTabPage.Controls.Add(this.label2);
            this.m_transformationTabPage.Controls.Add(this.label1);
            this.m_transformationTabPage.Controls.Add(this.m_transformationTypeSwitch);
            this.m_transformationTabPage.Controls.Add(this.m_transformationDetailPanel);
            this.m_transformationTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_transformationTabPage.Name = "m_transformationTabPage";
            this.m_transformationTabPage.Padding = new System.Windows.Forms.Padding(15);
            this.m_transformationTabPage.Size = new System.Drawing.Size(774, 371);
            this.m_transformationTabPage.TabIndex = 1;
            this.m_transformationTabPage.Text = "Transformation";
            this.m_transformationTabPage.ToolTipText = "Define a transformation for the moving image set.";
            this.m_transformationTabPage.UseVisualStyleBackColor = true;
            // 
            // m_resultScopeBoundsLabel
            // 
            this.m_resultScopeBoundsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_resultScopeBoundsLabel.AutoSize = true;
            this.m_resultScopeBoundsLabel.ForeColor = System.Drawing.Color.Black;
            this.m_resultScopeBoundsLabel.Location = new System.Drawing.Point(523, 349);
            this.m_resultScopeBoundsLabel.Name = "m_resultScopeBoundsLabel";
            this.m_resultScopeBoundsLabel.Size = new System.Drawing.Size(61, 13);
            this.m_resultScopeBoundsLabel.TabIndex = 17;
            this.m_resultScopeBoundsLabel.Text = "0,0,0, 1,1,1";
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.label3.Location = new System.Drawing.Point(426, 349);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(91, 13);
            this.label3.TabIndex = 16;
            this.label3.Text = "Result Image Set:";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.FromArgb(60, 60, 110);
            this.label2.Location = new System.Drawing.Point(670, 327);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(93, 13);
            this.label2.TabIndex = 15;
            this.label2.Text = "Moving Image Set";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.FromArgb(140, 93, 20);
            this.label1.Location = new System.Drawing.Point(426, 327);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(82, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Base Image Set";
            // 
            // m_transformationTypeSwitch
            // 
            this.m_transformationTypeSwitch.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_transformationTypeSwitch.Centered = false;
            this.m_transformationTypeSwitch.ImageMargins = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.m_transformationTypeSwitch.Location = new System.Drawing.Point(18, 18);
            this.m_transformationTypeSwitch.Margin = new System.Windows.Forms.Padding(15);
            this.m_transformationTypeSwitch.Name = "m_transformationTypeSwitch";
            segment1.Label = "Landmark Registration";
            segment1.Width = 130;
            segment2.Label = "Manual Transformation";
            segment2.Width = 125;
            this.m_transformationTypeSwitch.Segments.Add(segment1);
            this.m_transformationTypeSwitch.Segments.Add(segment2);
            this.m_transformationTypeSwitch.SelectedIndex = 0;
            this.m_transformationTypeSwitch.Size = new System.Drawing.Size(393, 20);
            this.m_transformationTypeSwitch.TabIndex = 0;
            this.m_transformationTypeSwitch.Text = "segmentedControl1";
            this.m_transformationTypeSwitch.SelectionChanged += new BrowserControls.SegmentedControl.SelectionChangedEventHandler(this.m_transformationTypeSwitch_SelectionChanged);
            // 
            // m_transformationDetailPanel
            // 
            this.m_transformationDetailPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_transformationDetailPanel.Location = new System.Drawing.Point(18, 53);
            this.m_transformationDetailPanel.Margin = new System.Windows.Forms.Padding(15);
            this.m_transformationDetailPanel.Name = "m_transformationDetailPanel";
            this.m_transformationDetailPanel.Size = new System.Drawing.Size(393, 303);
            this.m_transformationDetailPanel.TabIndex = 12;
            // 
            // m_renderingHostPanel
            // 
            this.m_renderingHostPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_renderingHostPanel.Location = new System.Drawing.Point(429, 18);
            this.m_renderingHostPanel.Name = "m_renderingHostPanel";
            this.m_renderingHostPanel.Size = new System.Drawing.Size(334, 306);
            this.m_renderingHostPanel.TabIndex = 18;
            // 
            // ScopeFusionDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(806, 520);
            this.Controls.Add(this.m_tabControl);
            this.FinishButtonText = "&Run";
            this.InfoHeader = "Source Image Sets";
            this.InfoMessage = "Volume Fusion is like magic!";
            this.MaximizeBox = true;
            this.MinimizeBox = true;
            this.MinimumSize = new System.Drawing.Size(822, 558);
            this.Name = "ScopeFusionDialog";
            this.Text = "Volume Fusion";
            this.Controls.SetChildIndex(this.m_tabControl, 0);
            this.m_tabControl.ResumeLayout(false);
            this.m_transformationTabPage.ResumeLayout(false);
            this.m_transformationTabPage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Designer-created controls. The tab control's index 1 is the transformation page checked
        /// throughout the dialog, and the switch's segment order matches Index_LandmarkRegistration
        /// and Index_ManualTransformation.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage m_scopesTabPage;
        private System.Windows.Forms.TabPage m_transformationTabPage;
        private BrowserControls.SegmentedControl.SegmentedControl m_transformationTypeSwitch;
        private System.Windows.Forms.Panel m_transformationDetailPanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label m_resultScopeBoundsLabel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel m_renderingHostPanel;
    }
}
