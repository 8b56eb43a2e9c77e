    /*
     * Hosts a Windows Forms window for arranging the image tiles of one document. It picks a tile
     * source that splits the image set into tiles per frame and plane, shows the current plane's
     * tiles in a gallery control, and lets the user place them on a grid, by hand or with an
     * alignment panel. The constructor only builds controls and reads window preferences; OnShown
     * takes a read lock, chooses the source, creates grid descriptor, item provider and layouter,
     * and only then sets m_initialized, which the frame/plane setters and most handlers wait for.
     * Tile positions live in a PositionStorage keyed by tag, frame and plane that the layouter
     * shares, and the layout can be saved to and restored from document metadata.
     */
    using System;

namespace calnera.browser {
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    
    
    internal partial class TileSorter : global::System.Windows.Forms.Form, calnera.browser.gallery.GalleryInteractionHandler, TileSortHandler, TileItemFactory {
        
        /// <summary>
        /// Backing delegate for CurrentVisiblePlaneChanged; the explicit add and remove accessors
        /// combine into it and raise_CurrentVisiblePlaneChanged reads it.
        /// </summary>
        private System.EventHandler m_currentVisiblePlaneChanged;
        
        /// <summary>
        /// Viewer of the same document, kept only while it shows that document: the constructor
        /// drops it when its document differs, and removeFeedbackContext clears it when the viewer
        /// changes document or closes. It is the viewer that switches to a newly added stitched
        /// image.
        /// </summary>
        private calnera.browser.ViewerContext m_feedbackContext;
        
        private calnera.browser.Document m_document;
        
        /// <summary>
        /// Read lock taken in OnShown and released in OnClosed; it stays null if the window closes
        /// before being shown.
        /// </summary>
        private DocumentLock m_documentLock;
        
        /// <summary>
        /// Image the tiles come from; when the constructor receives null, OnShown falls back to the
        /// document's default image.
        /// </summary>
        private calnera.ImageAbstraction.IImage5D m_scope;
        
        /// <summary>
        /// Id of m_scope captured in OnShown, so handleSnapshotRestored can look the image up again
        /// after a restore and notice that it vanished or became a different instance.
        /// </summary>
        private string m_scopeId;
        
        /// <summary>
        /// Set at the end of a successful OnShown. Until then setScale, the frame and plane
        /// setters, ensureCurrentFramePlane and several layouter and grid handlers return at once,
        /// because the layouter, item provider and grid descriptor do not exist yet.
        /// </summary>
        private bool m_initialized;
        
        /// <summary>
        /// While true, grid parameter changes are ignored and ensureCurrentFramePlane only
        /// refreshes the positions group instead of reapplying stored positions.
        /// </summary>
        private bool m_loading;
        
        /// <summary>
        /// Set between startBulkTilePositionUpdate and endBulkTilePositionUpdate, so the positions
        /// group is rebuilt once at the end instead of once per tile.
        /// </summary>
        private bool m_suspendPlanePositionGroupUpdate;
        
        /// <summary>
        /// How tiles are read from the image set; it starts from saved metadata or Default, and
        /// initializeTileSource may replace Default with the choice made in a dialog.
        /// </summary>
        private TileSourceMode m_selectedSourceMode;
        
        /// <summary>
        /// Source the gallery currently shows; it is either the plane based source or the
        /// projection wrapper, and applyTileSource is the only place that changes it.
        /// </summary>
        private TileSourceAdapter m_activeTileSource;
        
        /// <summary>
        /// Created lazily by PlaneBasedTileSource through initializeTileSource.
        /// </summary>
        private TileSourceAdapter m_planeBasedTileSource;
        
        /// <summary>
        /// Created lazily by ProjectionTileSource around the plane based source and kept, so
        /// turning projection off and on again reuses the same wrapper.
        /// </summary>
        private MaximumIntensityTileSourceWrapper m_projectionTileSource;
        
        private calnera.browser.gallery.GalleryControl m_galleryControl;
        
        /// <summary>
        /// Created in initializeGalleryControl with the scope's 2D size as native tile size and
        /// with m_namedPositionStorage, so stored and displayed positions share one store.
        /// </summary>
        private TileLayouter m_layouter;
        
        private TileItemProvider m_itemProvider;
        
        private calnera.browser.gallery.GalleryItemThumbnailer m_itemThumbnailer;
        
        /// <summary>
        /// Created by the first applyTileSource call; later sources only update its item count,
        /// item size and overlap limits.
        /// </summary>
        private calnera.tilesorter.GridDescriptor m_gridDescriptor;
        
        private GridSetupControl m_gridSetup;
        
        private AlignmentSetupControl m_alignmentSetup;
        
        /// <summary>
        /// Set whenever the layout changes after the last save or restore; drives the Save and
        /// Revert buttons and the warning on closing.
        /// </summary>
        private bool m_layoutIsDirty;
        
        /// <summary>
        /// Set when the shown plane's positions change; setting it true also marks the whole layout
        /// dirty.
        /// </summary>
        private bool m_currentPlaneLayoutIsDirty;
        
        /// <summary>
        /// True when the shown plane has its own stored positions rather than positions borrowed
        /// from another plane or taken from the grid; when false, the plane's default-tag positions
        /// are dropped on leaving it.
        /// </summary>
        private bool m_currentPlaneLayoutIsPersistent;
        
        /// <summary>
        /// Cleared whenever the layout becomes dirty; while true the window closes without the
        /// discard warning.
        /// </summary>
        private bool m_didStitch;
        
        /// <summary>
        /// Set by layouter position changes outside grid mode; makes the switch back to grid ask
        /// for confirmation.
        /// </summary>
        private bool m_didManualModifications;
        
        /// <summary>
        /// Cache of the last checkForSetupInMetadata answer, read by the layout buttons and by
        /// saveSetupInMetadata.
        /// </summary>
        private bool m_savedSetupInMetadataAvailable;
        
        private bool m_gridModeDisabled;
        
        private bool m_showAlignmentFirstTime;
        
        private BrowserControls.ContextHelpProvider m_contextHelpProvider;
        
        /// <summary>
        /// Scale at which the whole layout fits the gallery; together with m_minScale and
        /// m_maxScale it is recomputed by updateScaleSliderSetup and used to clamp wheel zoom.
        /// </summary>
        private double m_scaleToFit;
        
        private double m_minScale;
        
        private double m_maxScale;
        
        /// <summary>
        /// Positions and rotations of tiles keyed by tag, frame and plane; shared with the
        /// layouter.
        /// </summary>
        private PositionStorage m_namedPositionStorage;
        
        /// <summary>
        /// Frame and plane whose stored positions the shown plane borrowed in applyPositions, or -1
        /// when nothing was borrowed; read by the Goto Reference Plane button and the positions
        /// summary text.
        /// </summary>
        private int m_positionsAdoptedFromFrame;
        
        private int m_positionsAdoptedFromPlane;
        
        private Point m_defaultResultingTilesLabelLocation;
        
        private TileOptionsControl m_tileOptionsControl;
        
        private PopupControl.Popup m_tileOptionsPopup;
        
        private BrowserControls.ToolStripPinButton m_pinWindowButton;
        
        private BrowserControls.SettingsbarPanel m_galleryAreaPanel;
        
        /// <summary>
        /// View model of the settings bar (grid, index, selection, transparency, scale); its change
        /// events drive the item styler and setScale.
        /// </summary>
        private TileSorterSettingsViewModel settingsViewModel;
        
        private System.Windows.Forms.Panel m_descriptionPanel;
        
        /// <summary>
        /// Three segments whose indexes equal the Mode values, so SortMode and the mode checks read
        /// the selected index directly.
        /// </summary>
        private BrowserControls.SegmentedControl.SegmentedControl m_layoutTypeSwitch;
        
        private System.Windows.Forms.Panel m_actionPanel;
        
        private System.Windows.Forms.Button m_removeButton;
        
        private System.Windows.Forms.Button m_revertButton;
        
        private System.Windows.Forms.Button m_saveButton;
        
        private System.Windows.Forms.ToolTip toolTip1;
        
        private System.Windows.Forms.NumericUpDown m_planesUpDown;
        
        private System.Windows.Forms.NumericUpDown m_framesUpDown;
        
        private BrowserControls.SegmentedControl.SegmentedControl m_orderSwitch;
        
        private System.Windows.Forms.Label m_orderLabel;
        
        private System.Windows.Forms.Label m_resultingTilesLabel;
        
        private System.Windows.Forms.Button m_stitchButton;
        
        private System.Windows.Forms.Panel m_selectorPanel;
        
        private System.Windows.Forms.SplitContainer m_mainPanel;
        
        /// <summary>
        /// Frame, plane and projection range picker created in the constructor; it counts from 1
        /// while the item provider counts from 0.
        /// </summary>
        private FramePlaneSelectorControl m_framePlaneSelectorControl;
        
        private System.Windows.Forms.GroupBox m_layoutGroupBox;
        
        private BrowserControls.SegmentedControl.SegmentedControl m_invertPlanesSwitch;
        
        private BrowserControls.BrowserToolStrip m_topToolStrip;
        
        private System.Windows.Forms.Label planesLabel;
        
        private System.Windows.Forms.Label framesLabel;
        
        private System.Windows.Forms.Label dataSetLabel;
        
        private System.Windows.Forms.Label layoutDescriptionLabel;
        
        private System.Windows.Forms.Label showLabel;
        
        private System.Windows.Forms.Panel borderPanel;
        
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        
        private System.Windows.Forms.Label planeOrderLabel;
        
        private System.Windows.Forms.GroupBox m_tilePositionsGroup;
        
        private System.Windows.Forms.Button m_gotoPlaneButton;
        
        private System.Windows.Forms.Button m_resetButton;
        
        private System.Windows.Forms.Button m_resetOtherButton;
        
        private System.Windows.Forms.Label m_tileSummaryLabel;
        
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        
        private System.ComponentModel.IContainer components;
        
        /// <summary>
        /// Stores references and builds the controls; tile source, gallery, lock and event hooks
        /// are left to OnShown.
        /// </summary>
        public TileSorter(calnera.browser.Document doc, calnera.ImageAbstraction.IImage5D scope, calnera.browser.ViewerContext feedbackContext) {
            this.m_feedbackContext = feedbackContext;
            this.m_document = doc;
            this.m_scope = scope;
            this.m_initialized = false;
            this.m_galleryControl = null;
            this.m_didStitch = false;
            this.m_gridModeDisabled = false;
            this.m_positionsAdoptedFromFrame = -1;
            this.m_positionsAdoptedFromPlane = -1;
            // If any step below throws, the finally block disposes the form before the exception
            // leaves, so a half-built window does not keep its components.
            bool constructed = false;
            try {
                this.m_showAlignmentFirstTime = true;
                this.m_namedPositionStorage = new PositionStorage();
                Document docMember = this.m_document;
                // A viewer showing another document is not kept, so later switches to a stitched
                // image only ever target a viewer of this document.
                if (this.m_feedbackContext != null
                            && (object)this.m_feedbackContext.getDocument() != (object)docMember) {
                    this.m_feedbackContext = null;
                }
                if ((object)docMember == null) {
                    throw new global::System.ArgumentNullException("Document must be not null");
                }
                this.InitializeComponent();
                // The pin button is added to the tool strip here; its state comes from preferences
                // below and is toggled by m_pinWindowButton_Click.
                this.m_pinWindowButton = new BrowserControls.ToolStripPinButton();
                this.m_pinWindowButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.m_pinWindowButton.Name = "m_pinWindowButton";
                this.m_pinWindowButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
                this.m_pinWindowButton.Size = new System.Drawing.Size(23, 20);
                this.m_pinWindowButton.Text = "Toggle float on top";
                this.m_pinWindowButton.Click += this.m_pinWindowButton_Click;
                this.m_topToolStrip.Items.Add(this.m_pinWindowButton);
                this.m_topToolStrip.Renderer = new global::NoBorderToolStripRenderer();
                string appName = "com.calnera.browser.plugin.TileSorter";
                // Pinned defaults to true and a pinned window is hidden from the taskbar. A saved
                // window rectangle is moved onto a visible screen before use; an empty one keeps
                // the default start position.
                calnera.browser.preferences.IPreferencesNode node = calnera.Browser.PreferencesService.getPreferencesRootNode(appName);
                bool flag = node.getBoolean("IsPinned", true);
                this.m_pinWindowButton.IsPinned = flag;
                this.ShowInTaskbar = !flag;
                Rectangle rect = node.getRectangle("WindowPosition", Rectangle.Empty);
                if (rect != Rectangle.Empty) {
                    this.StartPosition = global::System.Windows.Forms.FormStartPosition.Manual;
                    Rectangle screenRect = calnera.browser.ui.Screen.FitOnScreen(rect);
                    this.Bounds = screenRect;
                }
                // No source exists yet, so the queued positions-group update ends with the group
                // hidden.
                this.updatePlanePositionsGroup();
                // AutoScaleDimensions is 6 by 13 after InitializeComponent, so both factors are
                // 1.0 and the sizes below are the numbers as written: the selector sits at (3, 58)
                // and the Grid segment is 45 wide.
                float columnWidth = this.AutoScaleDimensions.Width / 6.0F;
                float rowHeight = this.AutoScaleDimensions.Height / 13.0F;
                this.m_framePlaneSelectorControl = new FramePlaneSelectorControl();
                Point framePlaneSelectorControlLocation = new Point(((int)(columnWidth * 3.0)), ((int)(rowHeight * 58.0)));
                this.m_framePlaneSelectorControl.Location = framePlaneSelectorControlLocation;
                this.m_framePlaneSelectorControl.Name = "m_framePlaneSelectorControl";
                this.m_framePlaneSelectorControl.TabIndex = 13;
                this.m_framePlaneSelectorControl.PlaneValueChanged += this.m_framePlaneSelectorControl_PlaneValueChanged;
                this.m_framePlaneSelectorControl.FrameValueChanged += this.m_framePlaneSelectorControl_FrameValueChanged;
                this.m_framePlaneSelectorControl.ProjectionParameterChanged += this.m_framePlaneSelectorControl_ProjectionParameterChanged;
                this.m_actionPanel.Controls.Add(this.m_framePlaneSelectorControl);
                this.m_contextHelpProvider = new BrowserControls.ContextHelpProvider(this.components);
                this.m_contextHelpProvider.SetHelpID(this, 8018);
                string windowTitle = " - Tile Sorter";
                this.Text = (m_document.getFileName() + windowTitle);
                // The segments from InitializeComponent are cleared and replaced; the Grid,
                // Manual, Alignment order must stay in step with the Mode values 0, 1 and 2.
                BrowserControls.SegmentedControl.Segment newSegment = new BrowserControls.SegmentedControl.Segment();
                BrowserControls.SegmentedControl.Segment segment = new BrowserControls.SegmentedControl.Segment();
                BrowserControls.SegmentedControl.Segment segment2 = new BrowserControls.SegmentedControl.Segment();
                newSegment.Selected = true;
                newSegment.Label = "Grid";
                newSegment.Width = ((int)(columnWidth * 45.0));
                segment.Label = "Manual";
                int columnWidth1 = ((int)(columnWidth * 55.0));
                segment.Width = columnWidth1;
                segment2.Label = "Alignment";
                segment2.Width = ((int)(columnWidth * 70.0));
                this.m_layoutTypeSwitch.Segments.Clear();
                this.m_layoutTypeSwitch.Segments.Add(newSegment);
                this.m_layoutTypeSwitch.Segments.Add(segment);
                this.m_layoutTypeSwitch.Segments.Add(segment2);
                this.m_layoutTypeSwitch.SelectionChanged += this.m_layoutTypeSwitch_SelectionChanged;
                // Order switch index 0 means plane-interleaved tiles, as read by
                // m_orderSwitch_SelectionChanged and written by applyTileSorterSetup.
                BrowserControls.SegmentedControl.Segment segment3 = new BrowserControls.SegmentedControl.Segment();
                BrowserControls.SegmentedControl.Segment segment4 = new BrowserControls.SegmentedControl.Segment();
                segment3.Selected = true;
                segment3.Label = "Planes";
                segment3.ToolTip = "All planes of a tile are ordered consecutively.";
                int width = ((int)(columnWidth * 50.0));
                segment3.Width = width;
                segment4.Label = "Tiles";
                segment4.ToolTip = "All tiles of a plane are ordered consecutively.";
                segment4.Width = width;
                this.m_orderSwitch.Segments.Clear();
                this.m_orderSwitch.Segments.Add(segment3);
                this.m_orderSwitch.Segments.Add(segment4);
                this.m_orderSwitch.SelectionChanged += this.m_orderSwitch_SelectionChanged;
                // Invert switch index 1 means descending plane order.
                BrowserControls.SegmentedControl.Segment newSegment2 = new BrowserControls.SegmentedControl.Segment();
                BrowserControls.SegmentedControl.Segment segment5 = new BrowserControls.SegmentedControl.Segment();
                newSegment2.Selected = true;
                newSegment2.Label = "Normal";
                newSegment2.ToolTip = "Planes are in their normal order (ascending).";
                newSegment2.Width = columnWidth1;
                segment5.Label = "Inverted";
                segment5.ToolTip = "Plane order is inverted (descending).";
                segment5.Width = ((int)(columnWidth * 65.0));
                this.m_invertPlanesSwitch.Segments.Clear();
                this.m_invertPlanesSwitch.Segments.Add(newSegment2);
                this.m_invertPlanesSwitch.Segments.Add(segment5);
                this.m_invertPlanesSwitch.SelectionChanged += this.m_invertPlanesSwitch_SelectionChanged;
                // The view model is hosted in the settings bar of the gallery area, which is what
                // the user edits.
                var viewModel = new TileSorterSettingsViewModel();
                this.settingsViewModel = viewModel;

                var tileSorterSettingsControl = TileSorterSettingsHost.GetHostedSettings(viewModel);

                m_galleryAreaPanel.AddSettingsBarChild(tileSorterSettingsControl);

                // Initialise, and subscribe to, checkbox and slider values
                viewModel.IsGridChecked = true;
                viewModel.GridCheckedChanged += OnGridCheckedChanged;
                viewModel.IsTileIndexChecked = true;
                viewModel.TileIndexCheckedChanged += OnTileIndexCheckedChanged;
                viewModel.IsSelectionChecked = true;
                viewModel.SelectionCheckedChanged += OnSelectionCheckedChanged;
                // Transparency ranges from 50 to 100 and starts at 95; the value 10 used by the
                // key toggle in handleKeyDown lies below this range.
                viewModel.TransparencyMaxValue = 100;
                viewModel.TransparencyMinValue = 50;
                viewModel.Transparency = 95;
                viewModel.TransparencyChanged += OnTransparencyChanged;
                viewModel.ScaleChanged += OnScaleChanged;

                // The alignment panel and the tile options popup receive this form as their
                // handler; the popup content is bound to a tile in handleClick and unbound when
                // the popup closes.
                this.m_alignmentSetup = new AlignmentSetupControl(this);
                this.m_alignmentSetup.Layout += this.m_alignmentSetup_LayoutChanged;
                TileOptionsControl tileOptions = new TileOptionsControl(this);
                this.m_tileOptionsControl = tileOptions;
                this.m_tileOptionsPopup = new PopupControl.Popup(tileOptions);
                this.m_tileOptionsPopup.Closed += this.m_tileOptionsPopup_Closed;
                global::System.GC.KeepAlive(this);
                constructed = true;
            }
            finally {
                if (!constructed) {
                    base.Dispose(true);
                }
            }
        }
        
        /// <summary>
        /// Scrolls the double-clicked tile into view and claims the event.
        /// </summary>
        public virtual bool handleDoubleClick(calnera.browser.gallery.GalleryInteractionProvider sender, 
                calnera.browser.gallery.GalleryItemReference item) {
            sender.makeVisible(item);
            global::System.GC.KeepAlive(this);
            return true;
        }
        
        /// <summary>
        /// Only right clicks are handled: any open options popup is closed first, a click on empty
        /// space is left to the gallery, and a click on a tile makes it the only selection and
        /// opens the options popup over it.
        /// </summary>
        public virtual bool handleClick(calnera.browser.gallery.GalleryInteractionProvider sender, 
                calnera.browser.gallery.GalleryItemReference item, 
                global::System.Windows.Forms.MouseButtons button) {
            if (button != MouseButtons.Right) {
                return false;
            }
            if (m_tileOptionsPopup.Visible) {
                m_tileOptionsPopup.Close();
            }
            if ((object)item == null) {
                global::System.GC.KeepAlive(this);
                return false;
            }
            this.handleSelection(sender, item, false);
            m_tileOptionsControl.tileReference = item;
            // The anchor turns the tile's layout position into gallery client coordinates by
            // subtracting the visible area's origin, then clips it to the visible area. Example: a
            // tile at (500, 300) with the view scrolled to (400, 250) and 800 by 600 visible gives
            // a rectangle at (100, 50), trimmed to (0, 0, 800, 600).
            Rectangle rect;
            Rectangle visibleRect = this.m_galleryControl.VisibleArea;
            Point itemPos = m_layouter.getPosition(item);
            int caretHeight = (itemPos.Y - visibleRect.Y);
            Point tileScreenPos = new Point((itemPos.X - visibleRect.X), caretHeight);
            Size itemSize = this.m_layouter.TileSize;
            rect = new Rectangle(tileScreenPos, itemSize);
            Rectangle visibleRectCopy = new Rectangle(0, 0, visibleRect.Width, visibleRect.Height);
            rect.Intersect(visibleRectCopy);
            m_tileOptionsPopup.Show(this.m_galleryControl, rect);
            global::System.GC.KeepAlive(this);
            return true;
        }
        
        /// <summary>
        /// Hover is always left to the gallery.
        /// </summary>
        public virtual bool handleHover(calnera.browser.gallery.GalleryInteractionProvider sender, 
                calnera.browser.gallery.GalleryItemReference item) {
            return false;
        }
        
        /// <summary>
        /// Zooms by a factor built from the wheel delta and stores the clamped scale in the view
        /// model; the layouter only changes when setScale runs, which OnScaleChanged calls.
        /// </summary>
        public virtual bool handleWheel(calnera.browser.gallery.GalleryInteractionProvider sender, 
                Point position, 
                int delta) {
            int scrollLines = SystemInformation.MouseWheelScrollDelta;
            double scale = this.m_layouter.Scale;
            double zoomFactor = 1.05;
            double zoomMultiplier = 0.0;
            // Each wheel notch adds a factor that halves every time, so one notch multiplies by
            // 1.05 and two by 1.05 + 0.525 = 1.575; a partial notch still counts as one step. A
            // zero delta leaves the multiplier at 0, and neither branch below then touches the
            // scale.
            double stepsToApply = ((double)(Math.Abs(delta))) / ((double)(scrollLines));
            if (stepsToApply > 0) {
                do {
                    zoomMultiplier = (zoomMultiplier + zoomFactor);
                    zoomFactor = (zoomFactor * 0.5);
                    stepsToApply = (stepsToApply - 1.0);
                }
                while ((stepsToApply > 0));
            }
            // Positive deltas zoom in; negative ones divide by the same multiplier, so one notch
            // back undoes one notch forward.
            if (delta > 0) {
                scale = (zoomMultiplier * scale);
            }
            else {
                if (delta < 0) {
                    scale = (scale / zoomMultiplier);
                }
            }
            // Clamped to the bounds from updateScaleSliderSetup; both fields stay 0 until that
            // method has run with a non-empty layout.
            double minScaleCopy = this.m_minScale;
            if (scale < minScaleCopy) {
                scale = minScaleCopy;
            }
            double maxScaleCopy = this.m_maxScale;
            if (scale > maxScaleCopy) {
                scale = maxScaleCopy;
            }
            settingsViewModel.Scale = scale;
            global::System.GC.KeepAlive(this);
            return true;
        }
        
        /// <summary>
        /// Moves tiles only in manual mode with a tile under the pointer. The dragged tile lands
        /// exactly at the pointer position and every other selected tile moves by the same offset.
        /// Example: a tile at (100, 100) dragged to (110, 95) gives an offset of (10, -5) for all
        /// selected tiles. Other modes return false.
        /// </summary>
        public virtual bool handleDrag(calnera.browser.gallery.GalleryInteractionProvider sender, 
                calnera.browser.gallery.GalleryItemReference item, 
                Point position) {
            bool handled = false;
            if (((object)item != null) 
                        && this.ManualMode) {
                var styler = (TileSorterItemStyler)this.m_galleryControl.ItemStyler;
                // The selection highlight is hidden during the drag; handleDragFinished restores
                // it from the view model's selection checkbox.
                styler.ShowSelection = false;
                // Dragging an unselected tile replaces the selection with that tile, so an older
                // selection is not moved along.
                if (!this.m_galleryControl.isSelected(item)) {
                    this.m_galleryControl.setSelection(item, false);
                }
                Point itemPos = this.m_layouter.getPosition(item);
                int caretHeight = (position.Y - itemPos.Y);
                Size deltaP = new Size((position.X - itemPos.X), caretHeight);
                System.Collections.Generic.List<gallery.GalleryItemReference>
                    list = this.m_galleryControl.getSelections();
                if ((list.Count > 0)) {
                    if ((list.Count == 1)) {
                        Point endP = (this.m_layouter.getPosition(item) + deltaP);
                        this.m_layouter.setPosition(item, endP);
                    }
                    else {
                        // Several tiles are moved inside startUpdate and endUpdate so the layouter
                        // treats the move as one change.
                        this.m_layouter.startUpdate();
                        foreach (gallery.GalleryItemReference curRef in list) {
                            Point itemPos1 = this.m_layouter.getPosition(curRef);
                            Point endP1 = (itemPos1 + deltaP);
                            this.m_layouter.setPosition(curRef, endP1);
                        }
                        this.m_layouter.endUpdate();
                    }
                    this.m_galleryControl.makeVisible(item, false);
                    // Makes the shown plane its own arrangement and marks the layout dirty.
                    this.CurrentPlaneLayoutIsDirty = true;
                    handled = true;
                }
            }
            return handled;
        }
        
        /// <summary>
        /// Restores the selection highlight in every mode, then in manual mode keeps the tile
        /// visible and redraws, and in grid mode only scrolls the tile into view.
        /// </summary>
        public virtual bool handleDragFinished(calnera.browser.gallery.GalleryInteractionProvider sender, 
                calnera.browser.gallery.GalleryItemReference item, 
                Point position) {
            var settingsState = settingsViewModel;
            var styler = (TileSorterItemStyler)m_galleryControl.ItemStyler;
            styler.ShowSelection = settingsState.IsSelectionChecked;
            if (this.ManualMode) {
                this.m_galleryControl.makeVisible(item, false);
                this.m_galleryControl.refresh(false);
                global::System.GC.KeepAlive(this);
                return true;
            }
            if (this.GridMode) {
                this.m_galleryControl.makeVisible(item);
                global::System.GC.KeepAlive(this);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// In manual mode four key codes nudge every selected tile by one layout unit: 37 and 39
        /// move by -1 and +1 in X, 38 and 40 by -1 and +1 in Y. Other codes fall through to the
        /// check below.
        /// </summary>
        public virtual bool handleKeyDown(calnera.browser.gallery.GalleryInteractionProvider sender, 
                int keyValue) {
            if (this.ManualMode) {
                Point deltaP;
                Size zeroVector = new Size(0, 0);
                switch (keyValue) {
                    case 37:
                        zeroVector.Width = -1;
                        break;
                    case 38:
                        zeroVector.Height = -1;
                        break;
                    case 39:
                        zeroVector.Width = 1;
                        break;
                    case 40:
                        zeroVector.Height = 1;
                        break;
                }
                // An empty offset means the key was none of the four, so handling continues below.
                if (!zeroVector.IsEmpty) {
                    m_layouter.startUpdate();
                    foreach (gallery.GalleryItemReference curRef in sender.getSelections()) {
                        Point itemPos = this.m_layouter.getPosition(curRef);
                        deltaP = (itemPos + zeroVector);
                        this.m_layouter.setPosition(curRef, deltaP);
                    }
                    this.m_layouter.endUpdate();
                    this.CurrentPlaneLayoutIsDirty = true;
                    return true;
                }
            }
            // Key code 32 toggles the styler between transparency 10 and the view model's value
            // while a tile is selected; it returns true even with nothing selected, so the gallery
            // never sees that key. handleSelection also switches back to the view model value.
            if ((keyValue == 32)) {
                if ((sender.getSelection() != null)) {
                    var styler = (TileSorterItemStyler)m_galleryControl.ItemStyler;
                    var transparency = settingsViewModel.Transparency;
                    if ((styler.Transparency == transparency)) {
                        styler.Transparency = 10;
                    }
                    else {
                        styler.Transparency = settingsViewModel.Transparency;
                    }
                    m_galleryControl.refresh(false);
                }
                global::System.GC.KeepAlive(this);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Either adds the tile to the selection or makes it the only selected tile. A transparency
        /// left at 10 by the key toggle is reset to the view model's value, redrawing only when the
        /// two differed.
        /// </summary>
        public virtual bool handleSelection(calnera.browser.gallery.GalleryInteractionProvider sender, 
                calnera.browser.gallery.GalleryItemReference itemToSelect, 
                bool add) {
            if (add) {
                sender.addSelection(itemToSelect);
            }
            else {
                sender.setSelection(itemToSelect, false);
            }
            var styler = (TileSorterItemStyler)m_galleryControl.ItemStyler;
            var transparency = settingsViewModel.Transparency;
            if ((styler.Transparency != transparency)) {
                styler.Transparency = settingsViewModel.Transparency;
                m_galleryControl.refresh(false);
            }
            global::System.GC.KeepAlive(this);
            return true;
        }
        
        /// <summary>
        /// Zero until an item provider exists, i.e. before OnShown has applied a source.
        /// </summary>
        public virtual uint CurrentPlaneTileCount {
            get {
                var itemProvider = m_itemProvider;
                if ((itemProvider != null)) {
                    var result = itemProvider.CurrentPlaneTileCount;
                    global::System.GC.KeepAlive(this);
                    return result;
                }
                global::System.GC.KeepAlive(this);
                return 0;
            }
        }
        
        /// <summary>
        /// Null until an item provider exists.
        /// </summary>
        public virtual calnera.browser.gallery.GalleryItemCollection CurrentPlaneTiles {
            get {
                var itemProvider = m_itemProvider;
                if ((itemProvider != null)) {
                    var result = itemProvider.CurrentPlaneTiles;
                    global::System.GC.KeepAlive(this);
                    return result;
                }
                global::System.GC.KeepAlive(this);
                return null;
            }
        }
        
        /// <summary>
        /// The getter returns 0 until an item provider exists. The setter is ignored before
        /// initialization; a different frame below the source's frame count goes through
        /// ensureCurrentFramePlane, while an equal or out-of-range value only resyncs the 1-based
        /// selector. Example: with 5 frames and frame 2 shown, setting 7 keeps frame 2 and the
        /// selector shows 3.
        /// </summary>
        public virtual uint CurrentFrame {
            get {
                var itemProvider = this.m_itemProvider;
                if ((itemProvider == null)) {
                    return 0;
                }
                var possibleFrameIndex = itemProvider.CurrentFrame;
                global::System.GC.KeepAlive(this);
                return possibleFrameIndex;
            }
            set {
                if (!m_initialized) {
                    return;
                }
                if (((m_itemProvider.CurrentFrame != value) 
                            && (value < ActiveTileSource.Frames))) {
                    this.ensureCurrentFramePlane(value, m_itemProvider.CurrentPlane);
                }
                else {
                    uint frame = (m_itemProvider.CurrentFrame + 1);
                    if ((this.m_framePlaneSelectorControl.Frame != frame)) {
                        frame = (m_itemProvider.CurrentFrame + 1);
                        this.m_framePlaneSelectorControl.Frame = frame;
                    }
                }
                global::System.GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// Works like CurrentFrame for the plane index, checked against ActiveTileSource.Planes;
        /// the frame stays as it is.
        /// </summary>
        public virtual uint CurrentPlane {
            get {
                var itemProvider = this.m_itemProvider;
                if ((itemProvider == null)) {
                    return 0;
                }
                var possibleFrameIndex = itemProvider.CurrentPlane;
                global::System.GC.KeepAlive(this);
                return possibleFrameIndex;
            }
            set {
                if (!m_initialized) {
                    return;
                }
                if (((m_itemProvider.CurrentPlane != value) 
                            && (value < ActiveTileSource.Planes))) {
                    this.ensureCurrentFramePlane(m_itemProvider.CurrentFrame, value);
                }
                else {
                    uint plane = (m_itemProvider.CurrentPlane + 1);
                    if ((this.m_framePlaneSelectorControl.Plane != plane)) {
                        plane = (m_itemProvider.CurrentPlane + 1);
                        this.m_framePlaneSelectorControl.Plane = plane;
                    }
                }
                global::System.GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// Covers only the shown plane of the shown frame.
        /// </summary>
        public virtual calnera.browser.FramePlaneRange CurrentPlaneRange {
            get {
                calnera.browser.FramePlaneRange range = new calnera.browser.FramePlaneRange(this.CurrentFrame, this.CurrentFrame, this.CurrentPlane, this.CurrentPlane);
                global::System.GC.KeepAlive(this);
                return range;
            }
        }
        
        /// <summary>
        /// Covers every plane of the shown frame; it reads through m_itemProvider without a null
        /// check, so it is only usable once a source has been applied.
        /// </summary>
        public virtual calnera.browser.FramePlaneRange CurrentFrameRange {
            get {
                uint lastPlane = (m_itemProvider.TileSource.Planes - 1);
                calnera.browser.FramePlaneRange range = new calnera.browser.FramePlaneRange(this.CurrentFrame, this.CurrentFrame, 0, lastPlane);
                global::System.GC.KeepAlive(this);
                return range;
            }
        }
        
        /// <summary>
        /// Spans all frames and planes of the provider's source, or a default FramePlaneRange
        /// before a provider exists.
        /// </summary>
        public virtual calnera.browser.FramePlaneRange AllPlanesRange {
            get {
                var itemProvider = m_itemProvider;
                FramePlaneRange range = new FramePlaneRange();
                if ((itemProvider != null)) {
                    uint lastPlane = (itemProvider.TileSource.Planes - 1);
                    range = new calnera.browser.FramePlaneRange(0, (m_itemProvider.TileSource.Frames - 1), 0, lastPlane);
                }
                global::System.GC.KeepAlive(this);
                return range;
            }
        }
        
        /// <summary>
        /// Reports the selector's projection checkbox, false before the selector is created.
        /// </summary>
        public virtual bool PlaneProjectionActive {
            get {
                bool result = (this.m_framePlaneSelectorControl != null) 
                            && this.m_framePlaneSelectorControl.UseProjection;
                global::System.GC.KeepAlive(this);
                return result;
            }
        }
        
        /// <summary>
        /// Pairs with endBulkTilePositionUpdate: the flag stops per-tile positions-group refreshes
        /// and the layouter batches position changes until endUpdate.
        /// </summary>
        public virtual void startBulkTilePositionUpdate() {
            this.m_suspendPlanePositionGroupUpdate = true;
            m_layouter.startUpdate();
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Ends the layouter batch before clearing the flag, then rebuilds the positions group
        /// once.
        /// </summary>
        public virtual void endBulkTilePositionUpdate() {
            m_layouter.endUpdate();
            this.m_suspendPlanePositionGroupUpdate = false;
            this.updatePlanePositionsGroup();
        }
        
        /// <summary>
        /// Clears only the layouter's positions; the entries in m_namedPositionStorage stay.
        /// </summary>
        public virtual void removeTilePositions() {
            m_layouter.removePositions();
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// A null item is ignored. A tile of the shown frame and plane goes straight to the
        /// layouter and marks the plane dirty; a tile of any other plane only has its position
        /// stored, so nothing on screen moves.
        /// </summary>
        public virtual void setTilePosition(gallery.GalleryItemReference item, 
                Point pos) {
            if ((item == null)) {
                global::System.GC.KeepAlive(this);
            }
            else {
                var groupRef = (TileItemGroup)item.ItemGroup;
                if (((groupRef != null) 
                            && ((this.CurrentFrame == groupRef.Frame) 
                            && (this.CurrentPlane == groupRef.Plane)))) {
                    this.CurrentPlaneLayoutIsDirty = true;
                    m_layouter.setNativePosition(item, pos);
                    global::System.GC.KeepAlive(this);
                }
                else {
                    m_namedPositionStorage.storePosition(item, pos);
                    global::System.GC.KeepAlive(this);
                }
            }
        }
        
        /// <summary>
        /// Stores the angle only when it differs from the stored one, then marks the plane dirty
        /// and fires an item-changed event so the gallery redraws the tile; createTileItem reads
        /// the angle back from the same storage.
        /// </summary>
        public virtual void setTileRotation(calnera.browser.gallery.GalleryItemReference item, 
                int angle) {
            if ((item == null)) {
                global::System.GC.KeepAlive(this);
            }
            else {
                if ((angle != m_namedPositionStorage.retrieveRotationAttribute(item))) {
                    m_namedPositionStorage.storeRotationAttribute(item, angle);
                    this.CurrentPlaneLayoutIsDirty = true;
                    m_itemProvider.fireItemChangedEvent(item);
                }
                global::System.GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// Zero for a null item or a source that is not adjustable; otherwise the correction stored
        /// for the tile's frame and index.
        /// </summary>
        public virtual int getTilePlaneShiftCorrection(calnera.browser.gallery.GalleryItemReference item) {
            if ((item == null)) {
                global::System.GC.KeepAlive(this);
                return 0;
            }
            var groupRef = ((TileItemGroup)(item.ItemGroup));
            AdjustableTileSourceAdapter adjuster =
                    (groupRef.TileSource as AdjustableTileSourceAdapter);
            if ((adjuster != null)) {
                int result =
                        adjuster.planeShiftCorrectionForTile(groupRef.Frame, (uint)item.Index);
                global::System.GC.KeepAlive(this);
                return result;
            }
            global::System.GC.KeepAlive(this);
            return 0;
        }
        
        /// <summary>
        /// Ignored for null items and non-adjustable sources. After storing the shift, a fresh
        /// reference with the same index in the shown plane is selected and, if the options popup
        /// is open, handed to it in place of the reference that was passed in.
        /// </summary>
        public virtual void setTilePlaneShiftCorrection(calnera.browser.gallery.GalleryItemReference item, 
                int shift) {
            if ((item == null)) {
                global::System.GC.KeepAlive(this);
            }
            else {
                var groupRef = ((TileItemGroup)(item.ItemGroup));
                AdjustableTileSourceAdapter adjuster =
                        (groupRef.TileSource as AdjustableTileSourceAdapter);
                if ((adjuster == null)) {
                    global::System.GC.KeepAlive(this);
                }
                else {
                    adjuster.setPlaneShiftCorrectionForTile(groupRef.Frame, (uint)item.Index, shift);
                    var newRef = m_itemProvider.getTileItemGroup(this.CurrentFrame, this.CurrentPlane).createReference(item.Index);
                    m_galleryControl.setSelection(newRef, false);
                    PopupControl.Popup tileOptionsPopupCopy = m_tileOptionsPopup;
                    if (((tileOptionsPopupCopy != null) 
                                && tileOptionsPopupCopy.Visible)) {
                        this.m_tileOptionsControl.tileReference = newRef;
                        if ((null == newRef)) {
                            m_tileOptionsPopup.Close();
                        }
                    }
                    global::System.GC.KeepAlive(this);
                }
            }
        }
        
        public virtual calnera.browser.Document getDocument() {
            return this.m_document;
        }
        
        /// <summary>
        /// Copies the current position of every tile of the given plane into the storage under the
        /// tag; the enumerator is disposed in finally even if a lookup throws.
        /// </summary>
        public virtual void savePositions(string storageTag, 
                uint frame, 
                uint plane) {
            System.Collections.Generic.IEnumerator<gallery.GalleryItemReference>
                    tileEnum = this.getPlaneTiles(frame, plane).GetEnumerator();
            try {
                while (tileEnum.MoveNext()) {
                    gallery.GalleryItemReference item = tileEnum.Current;
                    Point pos = this.getTilePosition(item);
                    m_namedPositionStorage.storePosition(item, pos, storageTag);
                }
            }
            finally {
                if ((tileEnum != null)) {
                    tileEnum.Dispose();
                }
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Checks only the plane-specific key for this tag, frame and plane.
        /// </summary>
        public virtual bool existsSavedPositions(string storageTag, 
                uint frame, 
                uint plane) {
            StorageKey storageKey =
                    StorageKey.createPlaneSpecificStorageKey(storageTag, frame, plane);
            bool result = m_namedPositionStorage.containsPositions(storageKey);
            global::System.GC.KeepAlive(this);
            return result;
        }
        
        /// <summary>
        /// Does nothing when the key holds no positions. Otherwise the layouter's positions are
        /// cleared first so tiles without a stored position keep no old one, then each tile of the
        /// given plane gets its stored position and rotation, all in one bulk update. Since
        /// setTilePosition moves only tiles of the shown plane, restoring any other plane only
        /// rewrites storage.
        /// </summary>
        public void restorePositions(StorageKey storageKey, 
                uint frame, 
                uint plane) {
            if (m_namedPositionStorage.containsPositions(storageKey)) {
                this.startBulkTilePositionUpdate();
                this.removeTilePositions();
                System.Collections.Generic.IEnumerator<gallery.GalleryItemReference>
                        tileEnum =
                    this.getPlaneTiles(frame, plane).GetEnumerator();
                try {
                    while (tileEnum.MoveNext()) {
                        gallery.GalleryItemReference item = tileEnum.Current;
                        Point pos =
                                m_namedPositionStorage.retrievePosition(item, storageKey);
                        this.setTilePosition(item, pos);
                        int rotationAngle =
                                m_namedPositionStorage.retrieveRotationAttribute(item, storageKey);
                        // A stored angle of 0 leaves the tile's current rotation as it is.
                        if ((rotationAngle != 0)) {
                            this.setTileRotation(item, rotationAngle);
                        }
                    }
                }
                finally {
                    if ((tileEnum != null)) {
                        tileEnum.Dispose();
                    }
                }
                this.endBulkTilePositionUpdate();
            }
        }
        
        /// <summary>
        /// Applies the key's positions to the shown plane; applyPositions uses this to give the
        /// shown plane positions saved for another plane.
        /// </summary>
        public virtual void restorePositions(StorageKey storageKey) {
            this.restorePositions(storageKey, this.CurrentFrame, this.CurrentPlane);
        }
        
        /// <summary>
        /// Builds the plane-specific key for the tag and restores it onto the same frame and plane.
        /// </summary>
        public virtual void restorePositions(string storageTag, 
                uint frame, 
                uint plane) {
            StorageKey storageKey =
                    StorageKey.createPlaneSpecificStorageKey(storageTag, frame, plane);
            this.restorePositions(storageKey, frame, plane);
        }
        
        /// <summary>
        /// Removes the tag's positions for one frame and plane; the overloads below widen this to
        /// every key of a tag and to the whole storage.
        /// </summary>
        public virtual void removeSavedPositions(string storageTag, 
                uint frame, 
                uint plane) {
            m_namedPositionStorage.removePositions(new StorageKey(storageTag, frame, plane));
            global::System.GC.KeepAlive(this);
        }
        
        public virtual void removeSavedPositions(string storageTag) {
            m_namedPositionStorage.removePositions(storageTag);
            global::System.GC.KeepAlive(this);
        }
        
        public virtual void removeSavedPositions() {
            m_namedPositionStorage.removePositions();
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Links the shown plane's default-tag positions to a key with only a tag;
        /// findNearestPossibleStorageKey falls back to the LastTilePositions tag made this way.
        /// </summary>
        public void tagCurrentPositions(string storageTag) {
            var curKey =
                    StorageKey.createPlaneSpecificStorageKey(PositionStorage.DefaultStorageTag, this.CurrentFrame, this.CurrentPlane);
            m_namedPositionStorage.linkPositions(curKey, new StorageKey(storageTag));
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Null until an item provider exists.
        /// </summary>
        public virtual calnera.browser.gallery.GalleryItemCollection getPlaneTiles(uint frame, uint plane) {
            var itemProvider = m_itemProvider;
            if ((itemProvider != null)) {
                gallery.GalleryItemCollection result =
                itemProvider.getPlaneTiles(frame, plane);
                global::System.GC.KeepAlive(this);
                return result;
            }
            global::System.GC.KeepAlive(this);
            return null;
        }

        /// <summary>
        /// The Synchronized accessors lock on the instance, so concurrent add and remove calls
        /// cannot lose a handler while the delegate is being combined.
        /// </summary>
        public virtual event System.EventHandler CurrentVisiblePlaneChanged {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.m_currentVisiblePlaneChanged = ((global::System.EventHandler)(global::System.Delegate.Combine(this.m_currentVisiblePlaneChanged, value)));
                global::System.GC.KeepAlive(this);
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.m_currentVisiblePlaneChanged = ((global::System.EventHandler)(global::System.Delegate.Remove(this.m_currentVisiblePlaneChanged, value)));
                global::System.GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// The delegate is copied to a local first, so a remove on another thread between the null
        /// check and the call cannot leave it null.
        /// </summary>
        protected virtual void raise_CurrentVisiblePlaneChanged(object sender, global::System.EventArgs e) {
            global::System.EventHandler handler = this.m_currentVisiblePlaneChanged;
            if ((handler != null)) {
                handler.Invoke(sender, e);
            }
        }
        
        /// <summary>
        /// Reads the mode from the switch's selected index; the setter leaves all mode work to
        /// applySortMode.
        /// </summary>
        public Mode SortMode {
            get {
                int result = m_layoutTypeSwitch.SelectedIndex;
                global::System.GC.KeepAlive(this);
                return ((Mode)(result));
            }
            set {
                this.applySortMode(value);
            }
        }
        
        /// <summary>
        /// Mirrors the pin button, which the constructor set from preferences.
        /// </summary>
        public bool IsPinned {
            get {
                bool result = this.m_pinWindowButton.IsPinned;
                global::System.GC.KeepAlive(this);
                return result;
            }
        }
        
        /// <summary>
        /// The three mode checks compare the selected index with the Mode values, so they depend on
        /// the segment order set in the constructor.
        /// </summary>
        public bool ManualMode {
            get {
                bool result = (m_layoutTypeSwitch.SelectedIndex == ((int)(Mode.Manual)));
                global::System.GC.KeepAlive(this);
                return result;
            }
        }
        
        public bool AlignmentMode {
            get {
                bool result = (m_layoutTypeSwitch.SelectedIndex == ((int)(Mode.Alignment)));
                global::System.GC.KeepAlive(this);
                return result;
            }
        }
        
        public bool GridMode {
            get {
                bool result = (m_layoutTypeSwitch.SelectedIndex == ((int)(Mode.Grid)));
                global::System.GC.KeepAlive(this);
                return result;
            }
        }
        
        /// <summary>
        /// Setting it refreshes the positions group, which shows whether the plane has its own
        /// arrangement.
        /// </summary>
        public bool CurrentPlaneLayoutIsPersistent {
            get {
                return m_currentPlaneLayoutIsPersistent;
            }
            set {
                this.m_currentPlaneLayoutIsPersistent = value;
                this.updatePlanePositionsGroup();
            }
        }
        
        /// <summary>
        /// Setting true outside grid mode also makes the plane's arrangement persistent, and in any
        /// mode marks the whole layout dirty. LayoutDirty set to false calls back here with false,
        /// which changes nothing else, so the two setters never loop.
        /// </summary>
        public bool CurrentPlaneLayoutIsDirty {
            get {
                return m_currentPlaneLayoutIsDirty;
            }
            set {
                this.m_currentPlaneLayoutIsDirty = value;
                if (value) {
                    if ((this.GridMode == false)) {
                        this.CurrentPlaneLayoutIsPersistent = true;
                    }
                    this.LayoutDirty = true;
                }
            }
        }
        
        /// <summary>
        /// Setting true clears DidStitch; any value refreshes the Save, Revert and Remove buttons;
        /// false also clears the current-plane flag.
        /// </summary>
        public bool LayoutDirty {
            get {
                return m_layoutIsDirty;
            }
            set {
                this.m_layoutIsDirty = value;
                if (value) {
                    this.DidStitch = false;
                }
                this.updateLayoutButtons();
                if ((this.m_layoutIsDirty == false)) {
                    this.CurrentPlaneLayoutIsDirty = false;
                }
            }
        }
        
        public bool DidStitch {
            get {
                return m_didStitch;
            }
            set {
                this.m_didStitch = value;
            }
        }
        
        /// <summary>
        /// Disabling while in grid mode switches to manual first; the first segment of the layout
        /// switch, Grid, is then enabled or disabled to match.
        /// </summary>
        public bool GridModeDisabled {
            get {
                return m_gridModeDisabled;
            }
            set {
                this.m_gridModeDisabled = value;
                if ((value && this.GridMode)) {
                    this.SortMode = Mode.Manual;
                }
                m_layoutTypeSwitch.Segments[0].Enabled = !this.m_gridModeDisabled;
                global::System.GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// Reflects the last metadata check, not a fresh query.
        /// </summary>
        public bool SavedSetupInMetadataAvailable {
            get {
                return m_savedSetupInMetadataAvailable;
            }
        }
        
        /// <summary>
        /// Ignored before initialization, for a zero scale, or while the layouter has no native
        /// tile size. Each thumbnail side is the native side times the scale, rounded up and at
        /// least 32 pixels. Example: 512 by 384 tiles at 0.05 give 25.6 and 19.2, so thumbnails
        /// become 32 by 32; at 0.5 they are 256 by 192. The layouter then takes the scale read back
        /// from the view model.
        /// </summary>
        public void setScale(double scale) {

            if (!this.m_initialized) {
                return;
            }

            if ((scale != 0.0)
                        && m_layouter.NativeTileSize.IsEmpty == false) {
                int tileHeight;
                int tileWidth = (int)Math.Max(32, Math.Ceiling(this.m_layouter.NativeTileSize.Width * scale));
                tileHeight = (int)Math.Max(32, Math.Ceiling(this.m_layouter.NativeTileSize.Height * scale));
                Size newItemSize = new Size((int)tileWidth, tileHeight);
                this.m_galleryControl.ItemThumbnailer.ThumbnailSize = newItemSize;
                settingsViewModel.Scale = scale;
                m_layouter.Scale = settingsViewModel.Scale;
            }
            global::System.GC.KeepAlive(this);
        }
        
        public TileSourceAdapter ActiveTileSource {
            get {
                return m_activeTileSource;
            }
        }
        
        /// <summary>
        /// Builds the wrapper on first use around PlaneBasedTileSource and reuses it afterwards.
        /// </summary>
        public MaximumIntensityTileSourceWrapper ProjectionTileSource {
            get {
                if ((m_projectionTileSource == null)) {
                    m_projectionTileSource =
                            new MaximumIntensityTileSourceWrapper(this.PlaneBasedTileSource);
                }
                return m_projectionTileSource;
            }
        }
        
        /// <summary>
        /// Calls initializeTileSource on first use, which may show source-mode dialogs; later reads
        /// reuse the result, even a null one.
        /// </summary>
        public TileSourceAdapter PlaneBasedTileSource {
            get {
                if ((m_planeBasedTileSource == null)) {
                    m_planeBasedTileSource =
                            this.initializeTileSource(m_document, m_scope);
                }
                return m_planeBasedTileSource;
            }
        }
        
        /// <summary>
        /// Builds a tile item whose rotation comes from the shared storage, so setTileRotation plus
        /// an item-changed event is enough to show a new angle.
        /// </summary>
        public virtual TileItem createTileItem(calnera.browser.gallery.GalleryItemReference iref) {
            TileItem result = new TileItem(iref);
            result.Rotation = this.m_namedPositionStorage.retrieveRotationAttribute(iref);
            global::System.GC.KeepAlive(this);
            return result;
        }
        
        /// <summary>
        /// Disposes the component container, which holds the tool tip and the context help provider
        /// created with it.
        /// </summary>
        private void disposeComponents() {
            System.ComponentModel.IContainer container = this.components;
            if ((container != null)) {
                container.Dispose();
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Does the document setup the constructor leaves out. Order matters: the tile source must
        /// exist before the gallery because initializeGalleryControl hands m_itemProvider to it;
        /// planeFrameSetupChanged needs the grid descriptor and layouter; and m_initialized is set
        /// before restoreSetupFromMetadata, whose frame and plane setters are ignored until then.
        /// </summary>
        protected override void OnShown(global::System.EventArgs e) {
            base.OnShown(e);
            // Starts from a clean, unsaved state; LayoutDirty false also refreshes the layout
            // buttons.
            this.m_removeButton.Enabled = false;
            this.m_revertButton.Enabled = false;
            this.LayoutDirty = false;
            this.CurrentPlaneLayoutIsDirty = false;
            this.CurrentPlaneLayoutIsPersistent = false;
            // A read-only lock labelled for this window is held on the document until OnClosed
            // releases it.
            m_documentLock = new DocumentLock(m_document);
            m_documentLock.LockType = DocumentLockType.Read;
            m_documentLock.ReaderOnly = true;
            m_documentLock.Label = "TileSorter";
            m_documentLock.Icon = calnera.tilesorter.Resources.Icon;
            TileSourceMode targetTileSource;
            calnera.Browser.DocumentHandler.Acquire(m_documentLock);
            if ((this.m_scope == null)) {
                this.m_scope = this.m_document.ImageContainer.DefaultImage;
            }
            this.m_scopeId = this.m_scope.Id;
            // A saved setup decides the tile source mode; without one, Default lets
            // initializeTileSource ask the user.
            global::TileSorterSetupMetadata tileSorterSetupMetadata = null;
            if (this.checkForSetupInMetadata()) {
                tileSorterSetupMetadata = this.getSetupFromMetadataJSON();
            }
            if (((tileSorterSetupMetadata != null) 
                        && (tileSorterSetupMetadata.TileItemProviderMetadata != null))) {
                targetTileSource = tileSorterSetupMetadata.TileItemProviderMetadata.TileSource;
            }
            else {
                targetTileSource = TileSourceMode.Default;
            }
            this.m_selectedSourceMode = targetTileSource;
            // A setup that only sets TilesInFrames with a Default source mode is read as
            // frame-based tiles.
            bool tilesInFrames = (tileSorterSetupMetadata != null) 
                        && tileSorterSetupMetadata.TilesInFrames;
            if ((tilesInFrames 
                        && (targetTileSource == TileSourceMode.Default))) {
                m_selectedSourceMode = TileSourceMode.TilesInFrames;
            }
            // First read of PlaneBasedTileSource, so initializeTileSource and its dialogs run
            // here.
            TileSourceAdapter tileSource = this.PlaneBasedTileSource;
            if (((tileSource != null) 
                        && (tileSource.TileCount != 0))) {
                // Document and viewer events are hooked only when there are tiles; OnClosed
                // unhooks the document ones.
                if ((this.m_feedbackContext != null)) {
                    ((ViewModelEventHandler)(m_feedbackContext)).DocumentChanged += this.handleFeedbackContextDocumentChanged;
                    m_feedbackContext.ViewerContextClosing += this.handleFeedbackContextClosing;
                }
                m_document.ScopeAdded += this.handleScopeAdded;
                m_document.ScopeRemoved += this.handleScopeRemoved;
                m_document.RestorePointManager.SnapshotRestored += this.handleSnapshotRestored;
                m_document.ColorSettingsChanged += this.handleColorSettingsChanged;
                m_document.PixelSizeChanged += this.handlePixelSizeChanged;
                calnera.Browser.DocumentHandler.DocumentAboutToClose += this.handleDocumentAboutToClose;
                this.applyTileSource(tileSource);
                this.initializeGalleryControl();
                this.planeFrameSetupChanged();
                // Grid mode is applied first and may then be replaced by the mode from a saved
                // setup.
                this.SortMode = TileSorter.Mode.Grid;
                this.m_initialized = true;
                // A restored setup matches the metadata, so the layout is not dirty. The gallery
                // layout suspended in initializeGalleryControl is resumed only after the restore,
                // so the gallery lays out once.
                if (restoreSetupFromMetadata(tileSorterSetupMetadata)) {
                    this.LayoutDirty = false;
                }
                this.m_galleryControl.resumeLayout();
                this.updateScaleSliderSetup();
                this.m_galleryControl.Focus();
                global::System.GC.KeepAlive(this);
            }
            else {
                // A null source or one with no tiles ends with a message and closes the window;
                // none of the event handlers above were attached.
                this.Text = "TileSorter (no tiles)";
                this.m_resultingTilesLabel.Text = "The dataset contains no tiles.";
                MessageBox.Show("This dataset does not contain any tiles to sort.\r\nTiles, stored as consecutive planes in the first time point, can be processed with the Tile Sorter.", "No Tiles to Sort", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.Close();
            }
        }
        
        /// <summary>
        /// Asks before discarding a dirty layout that was not stitched, and answering no cancels
        /// the close. Otherwise pending thumbnail work is cancelled and the grid overlaps are
        /// stored, so the next window starts from them in applyTileSource.
        /// </summary>
        protected override void OnFormClosing(global::System.Windows.Forms.FormClosingEventArgs e) {
            if ((this.LayoutDirty 
                        && (this.DidStitch == false)) 
                        && (global::System.Windows.Forms.MessageBox.Show("If you close the TileSorter window all changes in the tile setup will be discarded.\nAre you sure you want to continue?", "Closing TileSorter", global::System.Windows.Forms.MessageBoxButtons.YesNo, global::System.Windows.Forms.MessageBoxIcon.Warning) != global::System.Windows.Forms.DialogResult.Yes)) {
                e.Cancel = true;
                global::System.GC.KeepAlive(this);
            }
            else {
                if (this.m_galleryControl != null 
                            && this.m_galleryControl.ItemThumbnailer != null) {
                    this.m_galleryControl.ItemThumbnailer.cancel();
                }
                if ((this.m_gridDescriptor != null)) {
                    string appName = "com.calnera.browser.plugin.TileSorter";
                    calnera.browser.preferences.IPreferencesNode node = calnera.Browser.PreferencesService.getPreferencesRootNode(appName);
                    string overlapXKey = "LastOverlapX";
                    node.setInt32(overlapXKey, this.m_gridDescriptor.OverlapX);
                    string overlapYKey = "LastOverlapY";
                    node.setInt32(overlapYKey, this.m_gridDescriptor.OverlapY);
                }
                base.OnFormClosing(e);
            }
        }
        
        /// <summary>
        /// Undoes OnShown: feedback context, gallery, document events, tile source and lock. The
        /// projection wrapper is disposed when it exists, otherwise the plane based source, in both
        /// cases only if it is a DisposableTileSourceAdapter. The normal bounds, or RestoreBounds
        /// when maximized or minimized, are stored so the constructor reopens the window there.
        /// </summary>
        protected override void OnClosed(global::System.EventArgs e) {
            this.removeFeedbackContext();
            if ((this.m_galleryControl != null)) {
                this.m_galleryControl.dispose();
            }
            m_document.ScopeAdded -= this.handleScopeAdded;
            m_document.ScopeRemoved -= this.handleScopeRemoved;
            m_document.RestorePointManager.SnapshotRestored -= this.handleSnapshotRestored;
            m_document.ColorSettingsChanged -= this.handleColorSettingsChanged;
            m_document.PixelSizeChanged -= this.handlePixelSizeChanged;
            MaximumIntensityTileSourceWrapper projectionTileSource = this.m_projectionTileSource;
            TileSourceAdapter planeBasedTileSource;
            if ((projectionTileSource != null)) {
                planeBasedTileSource = projectionTileSource;
            }
            else {
                planeBasedTileSource = this.m_planeBasedTileSource;
            }
            DisposableTileSourceAdapter disposable = (planeBasedTileSource as DisposableTileSourceAdapter);
            if ((disposable != null)) {
                disposable.dispose();
            }
            calnera.Browser.DocumentHandler.DocumentAboutToClose -= this.handleDocumentAboutToClose;
            DocumentLock docLockCopy = this.m_documentLock;
            if ((docLockCopy != null)) {
                calnera.Browser.DocumentHandler.Release(docLockCopy);
                this.m_documentLock = null;
            }
            string appItemName = "com.calnera.browser.plugin.TileSorter";
            calnera.browser.preferences.IPreferencesNode appItem = calnera.Browser.PreferencesService.getPreferencesRootNode(appItemName);
            Rectangle restoreBounds;
            if ((this.WindowState == FormWindowState.Normal)) {
                restoreBounds = this.Bounds;
            }
            else {
                restoreBounds = this.RestoreBounds;
            }
            appItem.setRectangle("WindowPosition", restoreBounds);
            base.OnClosed(e);
        }
        
        /// <summary>
        /// Size changes of the gallery recompute the fit scale and zoom bounds once initialized.
        /// </summary>
        protected void m_galleryControl_SizeChanged(object sender, global::System.EventArgs e) {
            if (!this.m_initialized) {
                return;
            }
            this.updateScaleSliderSetup();
        }
        
        /// <summary>
        /// Layout size changes recompute the fit scale and zoom bounds once initialized.
        /// </summary>
        protected void m_layouter_LayoutSizeChanged(calnera.browser.gallery.GalleryLayouter sender, calnera.browser.gallery.LayoutSizeChangedEventArgs args) {
            if (!this.m_initialized) {
                return;
            }
            this.updateScaleSliderSetup();
        }
        
        /// <summary>
        /// Layout parameter changes need no reaction here.
        /// </summary>
        protected void m_layouter_LayoutParameterChanged(calnera.browser.gallery.GalleryLayouter sender, calnera.browser.gallery.LayoutParameterChangedEventArgs args) {
        }
        
        /// <summary>
        /// Outside alignment mode any moved tile resets the alignment panel's before/after switch;
        /// outside grid mode it also records a manual change, which the switch back to grid warns
        /// about.
        /// </summary>
        protected void m_layouter_LayoutPositionChanged(calnera.browser.gallery.GalleryLayouter sender, calnera.browser.gallery.PositionChangedEventArgs args) {
            if (!this.m_initialized) {
                return;
            }
            if ((this.AlignmentMode == false)) {
                this.m_alignmentSetup.resetBeforeAfterSwitch();
            }
            if ((this.GridMode == false)) {
                this.m_didManualModifications = true;
            }
        }
        
        /// <summary>
        /// Does nothing while the layout is empty. Zoom bounds keep a tile between 32 and 2048
        /// pixels and never above 1.0. Example: 1024 by 1024 tiles give a minimum of 0.03125 and a
        /// maximum of 1.0; 4096 by 4096 tiles give a maximum of 0.5, so the view model is told the
        /// maximum is restricted. A view model scale of 0 counts as unset and becomes the fit
        /// scale.
        /// </summary>
        protected void updateScaleSliderSetup() {
            Size layoutSize = this.m_layouter.LayoutSize;
            if ((layoutSize.IsEmpty == false)) {
                Size imageRestriction = this.m_galleryControl.Size;
                // A 10 pixel margin is kept when the side is larger than 10. Example: an 810 by
                // 610 gallery leaves 800 by 600; a layout of 4000 by 2000 at native factor 1 gives
                // 0.2 and 0.3, so the fit scale is 0.2.
                imageRestriction.Width = imageRestriction.Width - ((imageRestriction.Width > 10) ? 10 : 0);
                imageRestriction.Height = imageRestriction.Height - ((imageRestriction.Height > 10) ? 10 : 0);
                double fitWidth = (double)imageRestriction.Width / ((double)layoutSize.Width / this.m_layouter.NativeScaleFactor);
                double fitHeight = (double)imageRestriction.Height / ((double)layoutSize.Height / this.m_layouter.NativeScaleFactor);
                this.m_scaleToFit = Math.Min(fitWidth, fitHeight);
                double minFitWidth = 32.0 / this.m_layouter.NativeTileSize.Width;
                double minFitHeight = 32.0 / this.m_layouter.NativeTileSize.Height;
                this.m_minScale = Math.Min(1.0, Math.Min(minFitWidth, minFitHeight));
                double maxFitWidth = 2048.0 / this.m_layouter.NativeTileSize.Width;
                double maxFitHeight = 2048.0 / this.m_layouter.NativeTileSize.Height;
                double tempMaxScale = Math.Min(1.0, Math.Min(maxFitWidth, maxFitHeight));
                this.m_maxScale = tempMaxScale;
                settingsViewModel.ScaleMaxValue = tempMaxScale;
                settingsViewModel.ScaleMinValue = this.m_minScale;
                settingsViewModel.ScaleToFit = m_scaleToFit;
                settingsViewModel.RestrictMaxScale(this.m_maxScale != 1.0);
                if ((settingsViewModel.Scale == 0.0)) {
                    settingsViewModel.Scale = m_scaleToFit;
                }
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Grid parameter changes count as a change of the shown plane and re-place all tiles on
        /// the grid; ignored before initialization and while loading.
        /// </summary>
        protected void m_gridDescriptor_ParameterChanged(calnera.tilesorter.GridDescriptor sender) {
            if (!this.m_initialized) {
                return;
            }
            if (this.m_loading) {
                return;
            }
            this.CurrentPlaneLayoutIsDirty = true;
            this.restorePositionsFromGrid();
            this.updateScaleSliderSetup();
        }
        
        /// <summary>
        /// Runs after the source's frame, plane or tile count changes. Default positions of a plane
        /// not arranged individually are dropped, the selector limits and grid item count follow
        /// the source, and positions are applied again.
        /// </summary>
        protected void planeFrameSetupChanged() {
            if ((this.CurrentPlaneLayoutIsPersistent == false)) {
                removeSavedPositions(PositionStorage.DefaultStorageTag, CurrentFrame, CurrentPlane);
            }
            // Example: 33 tiles per plane with 1 left gives "Resulting tiles per plane: 33."
            // followed by the warning for 1 tile left.
            string statusLabelText = string.Format("Resulting tiles per plane: {0}.", ActiveTileSource.TilesPerPlane);
            if ((ActiveTileSource.TilesLeft > 0)) {
                string tilesLeftText = " WARNING: There will be {0} tiles left with this setup!";
                statusLabelText = (statusLabelText + string.Format(tilesLeftText, ActiveTileSource.TilesLeft));
            }
            this.m_resultingTilesLabel.Text = statusLabelText;
            this.m_framePlaneSelectorControl.MaxFrames = ActiveTileSource.Frames;
            this.m_framePlaneSelectorControl.MaxPlanes = ActiveTileSource.Planes;
            m_gridDescriptor.ItemCount = (int)(ActiveTileSource.TilesPerPlane);
            // A global offset is used only when there is more than one plane or more than one
            // frame.
            m_layouter.UseGlobalOffset = (ActiveTileSource.Planes > 1) 
                        || (ActiveTileSource.Frames > 1);
            m_alignmentSetup.initializeAlignmentProblem();
            this.applyPositions();
        }
        
        /// <summary>
        /// Unhooks both viewer events before clearing the field, so no later viewer event reaches
        /// this window.
        /// </summary>
        protected void removeFeedbackContext() {
            if ((this.m_feedbackContext != null)) {
                ((ViewModelEventHandler)(this.m_feedbackContext)).DocumentChanged -= this.handleFeedbackContextDocumentChanged;
                this.m_feedbackContext.ViewerContextClosing -= this.handleFeedbackContextClosing;
                this.m_feedbackContext = null;
            }
        }
        
        protected void handleFeedbackContextDocumentChanged(calnera.browser.ViewModel sender, calnera.browser.DocumentChangedEventArgs args) {
            this.removeFeedbackContext();
        }
        
        protected void handleFeedbackContextClosing(object sender, global::System.ComponentModel.CancelEventArgs e) {
            this.removeFeedbackContext();
        }
        
        /// <summary>
        /// With a Default mode a dialog asks how tiles are laid out: first when the document has
        /// several images, then, if still Default, when the image has several frames. Scope mode
        /// reads tiles across all images, frame and plane-of-frame modes read m_scope, and Default
        /// or continuous planes use the continuous adapter; any other mode leaves the result null.
        /// With projection checked in the selector the result is wrapped in a maximum intensity
        /// source.
        /// </summary>
        protected TileSourceAdapter initializeTileSource(calnera.browser.Document document, calnera.ImageAbstraction.IImage5D scope) {
            int frames = scope.Bounds.SizeT;
            int scopeCount = document.ImageContainer.ImageCount;
            TileSourceAdapter result = null;
            if (((this.m_selectedSourceMode == TileSourceMode.Default) 
                        && (scopeCount > 1))) {
                SourceModeMultiScopeDialog dlg = new SourceModeMultiScopeDialog();
                calnera.BrowserUI.WindowManager.showDialog(dlg, this);
                this.m_selectedSourceMode = dlg.TileSource;
            }
            if (((this.m_selectedSourceMode == TileSourceMode.Default) 
                        && (frames > 1))) {
                SourceModeMultiFrameDialog dlg = new SourceModeMultiFrameDialog();
                calnera.BrowserUI.WindowManager.showDialog(dlg, this);
                this.m_selectedSourceMode = dlg.TileSource;
            }
            TileSourceMode sourceMode = this.m_selectedSourceMode;
            if ((sourceMode == TileSourceMode.TilesInScopes)) {
                result = new ScopeTileSourceAdapter(document);
            }
            else {
                if ((sourceMode == TileSourceMode.TilesInFrames)) {
                    result = new FrameTileSourceAdapter(document, scope);
                }
                else {
                    if ((sourceMode == TileSourceMode.TilesInPlanesOfFrame)) {
                        result = new PlaneTileSourceAdapter(document, scope);
                    }
                    else {
                        if (((sourceMode == TileSourceMode.Default) 
                                    || (sourceMode == TileSourceMode.ContinousTilesInPlanes))) {
                            result = new ContinuousTileSourceAdapter(document, scope);
                        }
                    }
                }
            }
            FramePlaneSelectorControl framePlaneSelectorControlCopy = this.m_framePlaneSelectorControl;
            if (((framePlaneSelectorControlCopy != null) 
                        && framePlaneSelectorControlCopy.UseProjection)) {
                result = new MaximumIntensityTileSourceWrapper(result);
            }
            global::System.GC.KeepAlive(this);
            return result;
        }
        
        /// <summary>
        /// Switches the gallery to another tile source and rebuilds everything that depends on it:
        /// stored positions, thumbnailer, up/down controls, grid descriptor and item provider.
        /// Re-applying the active source does nothing.
        /// </summary>
        protected void applyTileSource(TileSourceAdapter newTileSource) {
            if (((object)newTileSource != (object)this.m_activeTileSource)) {
                // Outside grid mode the current arrangement is kept under LastTilePositions before
                // all per-plane default positions and the layouter's positions are dropped, so the
                // new source starts from that tagged set through applyPositions.
                if (((this.GridMode == false) 
                            && (CurrentPlaneTileCount > 0))) {
                    tagCurrentPositions("LastTilePositions");
                    m_namedPositionStorage.removePositions(PositionStorage.DefaultStorageTag);
                    removeTilePositions();
                }
                // Alignment before/after snapshots belong to the old source and are discarded.
                m_namedPositionStorage.removePositions("AlignmentAfter");
                m_namedPositionStorage.removePositions("AlignmentBefore");
                if ((m_alignmentSetup != null)) {
                    m_alignmentSetup.resetBeforeAfterSwitch();
                }
                
                // Background thumbnail and projection work for the old source is stopped, and its
                // structure event unhooked, before the field changes.
                calnera.browser.gallery.GalleryItemThumbnailer thumbnailerCopy =
                        this.m_itemThumbnailer;
                if ((thumbnailerCopy != null)) {
                    thumbnailerCopy.cancel();
                }
                
                MaximumIntensityTileSourceWrapper projectionSource =
                        (this.m_activeTileSource as MaximumIntensityTileSourceWrapper);
                if ((projectionSource != null)) {
                    projectionSource.cancelBackgroundActivity();
                }
                if ((this.m_activeTileSource != null)) {
                    m_activeTileSource.StructureChangedEvent -= this.handleTileSourceStructureChanged;
                }
                m_activeTileSource = newTileSource;
                if (((object)(newTileSource) != null)) {
                    // The gallery layout is suspended here and resumed below once positions are
                    // applied; on the first call from OnShown no gallery exists yet.
                    gallery.GalleryControl galleryViewCopy =
                    this.m_galleryControl;
                    if ((galleryViewCopy != null)) {
                        galleryViewCopy.suspendLayout();
                    }
                    int activeTileCount = ((int)(m_activeTileSource.TileCount));
                    this.Text = string.Format("TileSorter ({0} tiles)", activeTileCount);
                    AdjustableTileSourceAdapter adjustableSource =
                            (m_activeTileSource as AdjustableTileSourceAdapter);
                    // An adjustable source gets editable controls limited to 1 through the tile
                    // count and takes its planes, and frames if adjustable, from the controls'
                    // current values. Fixed counts are pinned by setting Maximum, Value and
                    // Minimum to one number in that order, so Value is never outside the range
                    // when assigned.
                    if (((adjustableSource != null) 
                                && adjustableSource.PlanesAdjustable)) {
                        if (adjustableSource.FramesAdjustable) {
                            m_framesUpDown.Minimum = 1;
                            m_framesUpDown.Maximum = (decimal)activeTileCount;
                            m_framesUpDown.Enabled = true;
                            adjustableSource.Frames = (uint)Decimal.ToInt32(m_framesUpDown.Value);
                        }
                        else {
                            int frames = ((int)(m_activeTileSource.Frames));
                            m_framesUpDown.Maximum = ((decimal)(frames));
                            m_framesUpDown.Value = ((decimal)(frames));
                            m_framesUpDown.Minimum = ((decimal)(frames));
                            m_framesUpDown.Enabled = false;
                        }
                        m_orderSwitch.Visible = true;
                        m_orderLabel.Visible = true;
                        m_planesUpDown.Minimum = 1;
                        m_planesUpDown.Maximum = (decimal)activeTileCount;
                        m_planesUpDown.Enabled = true;
                        adjustableSource.Planes = (uint)Decimal.ToInt32(m_planesUpDown.Value);
                    }
                    else {
                        int frames = ((int)(m_activeTileSource.Frames));
                        int planes = ((int)(m_activeTileSource.Planes));
                        m_framesUpDown.Maximum = ((decimal)(frames));
                        m_framesUpDown.Value = ((decimal)(frames));
                        m_framesUpDown.Minimum = ((decimal)(frames));
                        m_framesUpDown.Enabled = false;
                        m_planesUpDown.Maximum = ((decimal)(planes));
                        m_planesUpDown.Value = ((decimal)(planes));
                        m_planesUpDown.Minimum = ((decimal)(planes));
                        m_planesUpDown.Enabled = false;
                        m_orderSwitch.Visible = false;
                        m_orderLabel.Visible = false;
                    }
                    // Grid tiles take the image's 2D size and overlap is limited to half its
                    // width. Example: a 1024 pixel wide image allows up to 512, so a remembered
                    // overlap of 600 becomes 512. Equal overlaps keep X and Y linked.
                    Rectangle bounds = this.m_scope.Bounds.Bounds2D;
                    int width = (bounds.Width / 2);
                    if ((this.m_gridDescriptor != null)) {
                        m_gridDescriptor.ItemCount = ((int)(m_activeTileSource.TilesPerPlane));
                        m_gridDescriptor.ItemSize = bounds.Size;
                        m_gridDescriptor.OverlapMax = width;
                        m_gridDescriptor.OverlapX = Math.Min(m_gridDescriptor.OverlapX, width);
                        m_gridDescriptor.OverlapY = Math.Min(m_gridDescriptor.OverlapY, width);
                        m_gridDescriptor.OverlapsEqually = (m_gridDescriptor.OverlapX == m_gridDescriptor.OverlapY);
                    }
                    else {
                        // First call: the grid descriptor is created with overlaps from
                        // preferences, defaulting to 0, and its change event is hooked.
                        Size gridItemSize = bounds.Size;
                        this.m_gridDescriptor = new calnera.tilesorter.GridDescriptor(((int)(m_activeTileSource.TilesPerPlane)), gridItemSize);
                        this.m_gridDescriptor.OverlapMax = width;
                        string appName = "com.calnera.browser.plugin.TileSorter";
                        calnera.browser.preferences.IPreferencesNode node = calnera.Browser.PreferencesService.getPreferencesRootNode(appName);
                        this.m_gridDescriptor.OverlapX = Math.Min(node.getInt32("LastOverlapX", 0), width);
                        this.m_gridDescriptor.OverlapY = Math.Min(node.getInt32("LastOverlapY", 0), width);
                        this.m_gridDescriptor.OverlapsEqually = (this.m_gridDescriptor.OverlapX == this.m_gridDescriptor.OverlapY);
                        this.m_gridSetup = new GridSetupControl(m_gridDescriptor);
                        this.m_gridDescriptor.GridParameterChangedEvent += this.m_gridDescriptor_ParameterChanged;
                    }
                    // The provider is reused across sources; the first one is created with this
                    // window as its tile item factory.
                    TileItemProvider itemProvider = m_itemProvider;
                    if ((itemProvider != null)) {
                        itemProvider.TileSource = m_activeTileSource;
                    }
                    else {
                        this.m_itemProvider = new TileItemProvider(m_activeTileSource, this);
                    }
                    // A projection source gets its own thumbnailer that keeps the previous
                    // thumbnail size, so the zoom survives the switch.
                    MaximumIntensityTileSourceWrapper projectionAdapter = (m_activeTileSource as MaximumIntensityTileSourceWrapper);
                    if ((projectionAdapter != null)) {
                        projectionAdapter.verifyPlaneOrder();
                        MaximumIntensityTileItemThumbnailer itemThumbnailer =
                        new MaximumIntensityTileItemThumbnailer();
                        calnera.browser.gallery.GalleryItemThumbnailer itemThumbnailerCopy = m_itemThumbnailer;
                        if ((itemThumbnailerCopy != null)) {
                            itemThumbnailer.ThumbnailSize = itemThumbnailerCopy.ThumbnailSize;
                        }
                        this.applyItemThumbnailer(itemThumbnailer);
                        m_framePlaneSelectorControl.UseProjection = true;
                        // The selector counts planes from 1, the projection range from 0. A usable
                        // selector range such as 3 to 7 becomes 2 to 6 on the source; otherwise,
                        // for example when both ends are 1, the source's own range is copied back
                        // to the selector.
                        int start = (int)(m_framePlaneSelectorControl.ProjectionStart) - 1;
                        int end = (int)(m_framePlaneSelectorControl.ProjectionEnd) - 1;
                        if (end > 0 && start != end) {
                            PlaneRange range = new PlaneRange((uint)start, (uint)end);
                            projectionAdapter.MaximumIntensityPlaneRange = range;
                        }
                        else {
                            PlaneRange rng = projectionAdapter.MaximumIntensityPlaneRange;
                            start = (int)rng.Start;
                            PlaneRange rng2 = projectionAdapter.MaximumIntensityPlaneRange;
                            end = (int)rng2.End;
                        }
                        m_framePlaneSelectorControl.ProjectionStart = (uint)(start + 1);
                        m_framePlaneSelectorControl.ProjectionEnd = (uint)(end + 1);
                    }
                    else {
                        TileItemThumbnailer itemThumbnailer =
                        new TileItemThumbnailer();
                        calnera.browser.gallery.GalleryItemThumbnailer itemThumbnailerCopy = m_itemThumbnailer;
                        if ((itemThumbnailerCopy != null)) {
                            itemThumbnailer.ThumbnailSize = itemThumbnailerCopy.ThumbnailSize;
                        }
                        applyItemThumbnailer(itemThumbnailer);
                    }
                    // With a gallery present, unsaved default positions of the shown plane are
                    // dropped and positions reapplied before the layout resumes.
                    if ((this.m_galleryControl != null)) {
                        if ((this.CurrentPlaneLayoutIsPersistent == false)) {
                            this.removeSavedPositions(PositionStorage.DefaultStorageTag, this.CurrentFrame, this.CurrentPlane);
                        }
                        this.applyPositions();
                        this.m_galleryControl.resumeLayout();
                    }
                    // The structure event is hooked last, so structure events raised while the
                    // source was configured above are not handled here.
                    m_activeTileSource.StructureChangedEvent += this.handleTileSourceStructureChanged;
                }
                else {
                    // A null source leaves the plain title and no handler attached.
                    this.Text = "TileSorter";
                }
            }
        }
        
        /// <summary>
        /// Kept in a field even before the gallery exists, so initializeGalleryControl picks it up.
        /// </summary>
        protected void applyItemThumbnailer(calnera.browser.gallery.GalleryItemThumbnailer itemThumbnailer) {
            m_itemThumbnailer = itemThumbnailer;
            gallery.GalleryControl galleryViewCopy = this.m_galleryControl;
            if ((galleryViewCopy != null)) {
                galleryViewCopy.ItemThumbnailer = itemThumbnailer;
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Any change in how the source splits tiles reruns the frame and plane setup.
        /// </summary>
        protected void handleTileSourceStructureChanged(TileSourceAdapter sender) {
            planeFrameSetupChanged();
        }
        
        /// <summary>
        /// May run only once and needs m_itemProvider from applyTileSource. The layouter shares
        /// m_namedPositionStorage with this window, and the gallery starts with its layout
        /// suspended; OnShown resumes it after the saved setup is restored. Multi-select is on and
        /// automatic selection off.
        /// </summary>
        protected void initializeGalleryControl() {
            if ((this.m_galleryControl != null)) {
                throw new System.ApplicationException("The Gallery control is already initialized!");
            }
            TileSorterItemStyler styler = new TileSorterItemStyler();
            styler.Transparency = settingsViewModel.Transparency;
            Rectangle bounds = this.m_scope.Bounds.Bounds2D;
            Size size36 = bounds.Size;
            this.m_layouter = new TileLayouter(size36, this.m_namedPositionStorage);
            this.m_layouter.LayoutSizeChangedEvent += this.m_layouter_LayoutSizeChanged;
            this.m_layouter.LayoutParameterChangedEvent += this.m_layouter_LayoutParameterChanged;
            this.m_layouter.PositionChangedEvent += this.m_layouter_LayoutPositionChanged;
            if ((this.m_itemThumbnailer == null)) {
                this.m_itemThumbnailer = new TileItemThumbnailer();
            }
            gallery.GalleryControl galleryControl = new gallery.GalleryControl(this.m_itemProvider, styler, this.m_itemThumbnailer, this.m_layouter);
            this.m_galleryControl = galleryControl;
            galleryControl.suspendLayout();
            this.m_galleryControl.InteractionHandler = this;
            this.m_galleryControl.DrawGroupSeparators = false;
            Point galleryViewLocation = new Point(0, 0);
            this.m_galleryControl.Location = galleryViewLocation;
            this.m_galleryControl.Dock = DockStyle.Fill;
            this.m_galleryControl.AutoSelect = false;
            this.m_galleryControl.UseMultiSelect = true;
            this.m_galleryControl.SizeChanged += this.m_galleryControl_SizeChanged;
            gallery.GalleryControl galleryViewCopy = this.m_galleryControl;
            this.m_galleryAreaPanel.MainContentPanel.Controls.Add(galleryViewCopy);
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// True when the document metadata holds a TileSorterSetup entry; the answer also updates
        /// the cached flag the buttons read. The store is disposed even if the query throws.
        /// </summary>
        protected bool checkForSetupInMetadata() {
            global::imagecore.metadata.MetadataQuery query = new global::imagecore.metadata.MetadataQuery();
            query.Name = "TileSorterSetup";
            query.Parts = default(global::imagecore.metadata.MetadataEntryParts);
            imagecore.metadata.IMetadataStore metadataStore = null;
            bool result;
            try {
                metadataStore = m_document.CreateMetadataStore();
                result = global::imagecore.metadata.MetadataStoreExtensions.QueryFirst(metadataStore, query) != null;
                this.m_savedSetupInMetadataAvailable = result;
                global::System.GC.KeepAlive(this);
            }
            finally {
                if ((metadataStore != null)) {
                    ((global::System.IDisposable)(metadataStore)).Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the first matching setup entry through a RemoveMetadataCommand run by the
        /// browser; the owned-only flag restricts the query to entries tagged TileSorter.
        /// </summary>
        protected void removeSetupInMetadata(bool tileSorterOwnedOnly) {
            global::imagecore.metadata.MetadataQuery query = new global::imagecore.metadata.MetadataQuery();
            query.Name = "TileSorterSetup";
            query.Parts = default(global::imagecore.metadata.MetadataEntryParts);
            if (tileSorterOwnedOnly) {
                query.Tag = "TileSorter";
            }
            imagecore.metadata.IMetadataStore metadataStore = null;
            try {
                metadataStore = m_document.CreateMetadataStore();
                imagecore.metadata.MetadataEntry metadataEntryToRemove = global::imagecore.metadata.MetadataStoreExtensions.QueryFirst(metadataStore, query);
                if (((System.Object)metadataEntryToRemove != null)) {
                    calnera.Browser.ExecuteCommand(new global::calnera.browser.commands.RemoveMetadataCommand(m_document, metadataEntryToRemove.Id));
                }
            }
            finally {
                if ((metadataStore != null)) {
                    ((global::System.IDisposable)(metadataStore)).Dispose();
                }
            }
            global::System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Falls back to reading the JSON setup when none is passed. A JSON setup brings its own
        /// version; otherwise the string form is tried and counts as version 1. On success the
        /// Remove button is enabled, the layout counts as saved, positions are restored from
        /// metadata and grid mode recomputes grid positions; the gallery layout stays suspended
        /// throughout.
        /// </summary>
        private bool restoreSetupFromMetadata(global::TileSorterSetupMetadata tileSorterSetupMetadata) {
            if (((tileSorterSetupMetadata == null) 
                        && this.checkForSetupInMetadata())) {
                tileSorterSetupMetadata = this.getSetupFromMetadataJSON();
            }
            m_galleryControl.suspendLayout();
            bool result;
            int metadataVersion;
            if ((tileSorterSetupMetadata != null)) {
                this.applyTileSorterSetup(tileSorterSetupMetadata);
                metadataVersion = tileSorterSetupMetadata.Version;
                result = true;
            }
            else {
                result = restoreSetupFromMetadataString();
                metadataVersion = 1;
            }
            if (result) {
                this.m_removeButton.Enabled = true;
                this.LayoutDirty = false;
                this.restorePositionsFromMetadata(metadataVersion);
                if (this.GridMode) {
                    this.restorePositionsFromGrid();
                }
            }
            m_galleryControl.resumeLayout();
            global::System.GC.KeepAlive(this);
            return result;
        }
        
        /// <summary>
        /// Reads the setup from metadata again; used by the Revert button.
        /// </summary>
        protected bool restoreSetupFromMetadata() {
            return restoreSetupFromMetadata(null);
        }
        
        /// <summary>
        /// Replaces any saved setup with one describing the current source, projection, shown frame
        /// and plane, mode and grid. The projection wrapper is looked through, so the underlying
        /// source type decides the saved mode.
        /// </summary>
        protected void saveSetupInMetadata() {
            if (this.SavedSetupInMetadataAvailable) {
                removeSetupInMetadata(false);
            }
            global::TileSorterSetupMetadata md = new global::TileSorterSetupMetadata();
            md.TileItemProviderMetadata = new global::TileItemProviderMetadata();
            md.TileItemProviderMetadata.Frames = this.ActiveTileSource.Frames;
            md.TileItemProviderMetadata.Planes = this.ActiveTileSource.Planes;
            TileSourceAdapter originalSource = this.ActiveTileSource;
            MaximumIntensityTileSourceWrapper maxIntAdapter =
                    (originalSource as MaximumIntensityTileSourceWrapper);
            if ((maxIntAdapter != null)) {
                originalSource = maxIntAdapter.WrappedTileSource;
            }
            AdjustableTileSourceAdapter adjustableSource =
                    (originalSource as AdjustableTileSourceAdapter);
            FrameTileSourceAdapter frameSource =
                    (originalSource as FrameTileSourceAdapter);
            PlaneTileSourceAdapter planeAdapter =
                    (originalSource as PlaneTileSourceAdapter);
            // Checked in this order: scope source, frame source, plane-of-frame source, then
            // anything else as continuous planes, with iteration and interleave settings only from
            // adjustable sources.
            if ((originalSource is ScopeTileSourceAdapter)) {
                md.TileItemProviderMetadata.TileSource = TileSourceMode.TilesInScopes;
            }
            else {
                if ((frameSource != null)) {
                    md.TileItemProviderMetadata.TileSource = TileSourceMode.TilesInFrames;
                    md.TilesInFrames = true;
                }
                else {
                    if ((planeAdapter != null)) {
                        md.TileItemProviderMetadata.TileSource = TileSourceMode.TilesInPlanesOfFrame;
                        md.TileItemProviderMetadata.PlaneInterleavedTiles = planeAdapter.PlaneInterleavedTiles;
                    }
                    else {
                        md.TileItemProviderMetadata.TileSource = TileSourceMode.ContinousTilesInPlanes;
                        if ((adjustableSource != null)) {
                            md.TileItemProviderMetadata.IterateFramesFirst = adjustableSource.IterateFramesFirst;
                            md.TileItemProviderMetadata.PlaneInterleavedTiles = adjustableSource.PlaneInterleavedTiles;
                        }
                    }
                }
            }
            if ((adjustableSource != null)) {
                md.TileItemProviderMetadata.InvertPlaneOrder = adjustableSource.InvertPlaneOrder;
            }
            // The projection range is saved 0-based, one below the selector's values.
            uint last = m_framePlaneSelectorControl.ProjectionEnd - 1;
            PlaneRange projectionRange = new PlaneRange(this.m_framePlaneSelectorControl.ProjectionStart - 1, last);
            md.TileItemProviderMetadata.TileSourceProjectionRange = projectionRange;
            md.TileItemProviderMetadata.TileSourceProjectionActive = this.PlaneProjectionActive;
            md.TileItemProviderMetadata.CurrentFrame = CurrentFrame;
            md.TileItemProviderMetadata.CurrentPlane = CurrentPlane;
            // Only grid is saved as grid; manual and alignment are both saved as manual.
            md.Mode = (SortMode == TileSorter.Mode.Grid) ? global::TileSorterMode.Grid : global::TileSorterMode.Manual;
            md.DisableGridMode = GridModeDisabled;
            md.OverlapX = m_gridDescriptor.OverlapX;
            md.OverlapY = m_gridDescriptor.OverlapY;
            // Grid geometry is saved only while grid mode is allowed; overlaps are always saved.
            if (GridModeDisabled == false) {
                md.GridSetupMetadata = new global::GridSetupMetadata();
                md.GridSetupMetadata.Rows = this.m_gridDescriptor.Rows;
                md.GridSetupMetadata.Columns = this.m_gridDescriptor.Columns;
                md.GridSetupMetadata.UseMeanderScan = this.m_gridDescriptor.UseMeanderScan;
                md.GridSetupMetadata.StartFromTop = this.m_gridDescriptor.StartFromTop;
                md.GridSetupMetadata.StartFromLeft = this.m_gridDescriptor.StartFromLeft;
                md.GridSetupMetadata.IterateColumnsFirst = this.m_gridDescriptor.IterateColumnsFirst;
                md.GridSetupMetadata.RowDisplacement = this.m_gridDescriptor.RowDisplacement;
                md.GridSetupMetadata.ColumnDisplacement = this.m_gridDescriptor.ColumnDisplacement;
                md.GridSetupMetadata.FirstTileCentered = this.m_gridDescriptor.FirstTileCentered;
            }
            // Plane shifts are saved by tile index for the tiles of the shown plane, skipping zero
            // shifts; applyTileSorterSetup applies them to the restored frame.
            if (((adjustableSource != null) 
                        && (adjustableSource.PlaneShiftCorrectionCount > 0))) {
                System.Collections.Generic.List<global::PlaneShiftPair> shiftPairs =
                        new System.Collections.Generic.List<global::PlaneShiftPair>();
                System.Collections.Generic.IEnumerator<gallery.GalleryItemReference>
                        tileEnum =
                    this.m_itemProvider.CurrentPlaneTiles.GetEnumerator();
                try {
                    while (tileEnum.MoveNext()) {
                        gallery.GalleryItemReference curRef = tileEnum.Current;
                        int shiftCorrection = this.getTilePlaneShiftCorrection(curRef);
                        if ((shiftCorrection != 0)) {
                            global::PlaneShiftPair pair = new global::PlaneShiftPair();
                            pair.TileIdx = curRef.Index;
                            pair.PlaneShiftCorrection = shiftCorrection;
                            shiftPairs.Add(pair);
                        }
                    }
                }
                finally {
                    if ((tileEnum != null)) {
                        tileEnum.Dispose();
                    }
                }
                md.PlaneShift = shiftPairs.ToArray();
            }
            System.Collections.Generic.List<string> possibleTags = new System.Collections.Generic.List<string>();
            possibleTags.Add("TileSorter");
            possibleTags.Add("Setup");
            // After a successful write the cached flag is refreshed before LayoutDirty false
            // updates the buttons, so Revert and Remove see the new entry.
            if (MetadataJsonUtil.writeScopeMetadata(md, "TileSorterSetup", m_document, m_scope, possibleTags, true)) {
                this.checkForSetupInMetadata();
                this.LayoutDirty = false;
            }
        }
        
        /// <summary>
        /// Reports whether any TileDescriptor entry exists; the store is disposed in finally.
        /// </summary>
        protected bool checkForTileDescriptorsInMetadata() {
            global::imagecore.metadata.MetadataQuery query = new global::imagecore.metadata.MetadataQuery();
            query.Name = "TileDescriptor";
            query.Parts = default(global::imagecore.metadata.MetadataEntryParts);
            imagecore.metadata.IMetadataStore metadataStore = null;
            bool result;
            try {
                metadataStore = m_document.CreateMetadataStore();
                imagecore.metadata.MetadataEntry metadataEntryToRemove = global::imagecore.metadata.MetadataStoreExtensions.QueryFirst(metadataStore, query);
                global::System.GC.KeepAlive(this);
                result = (System.Object)(metadataEntryToRemove) != null;
            }
            finally {
                if ((metadataStore != null)) {
                    ((global::System.IDisposable)(metadataStore)).Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Above 3000 tiles on the shown plane, existing descriptors are removed first and pending
        /// window messages processed before writing, and writing happens only when the removal
        /// succeeded; smaller planes are written in one call. The last argument differs between the
        /// two paths.
        /// </summary>
        protected void savePositionsInMetadata() {
            if ((this.m_itemProvider != null)) {
                if ((this.CurrentPlaneTileCount > 3000)) {
                    bool success = removePositionsInMetadata(false);
                    System.Windows.Forms.Application.DoEvents();
                    if (success) {
                        calnera.browser.TileSorterCommands.SaveTileDescriptors(this.m_document, this.m_scope, this, false);
                    }
                }
                else {
                    calnera.browser.TileSorterCommands.SaveTileDescriptors(this.m_document, this.m_scope, this, true);
                }
            }
        }

        /// <summary>
        /// Returns true when nothing is there to remove, so callers treat none present as success.
        /// </summary>
        protected bool removePositionsInMetadata(bool tileSorterOwnedOnly) {
            if (this.checkForTileDescriptorsInMetadata()) {
                bool result = calnera.browser.TileSorterCommands.RemoveTileDescriptors(this.m_document, this.m_scope, tileSorterOwnedOnly);
                global::System.GC.KeepAlive(this);
                return result;
            }
            global::System.GC.KeepAlive(this);
            return true;
        }
        
        /// <summary>
        /// Runs the restore as a job and blocks until it finishes, with a wait cursor meanwhile;
        /// success means the job ended as Completed.
        /// </summary>
        protected bool restorePositionsFromMetadata(int metadataVersion) {
            RestoreTilePositionsJob task;
            System.Windows.Forms.Cursor curCursor = this.Cursor;
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            task =
                    new RestoreTilePositionsJob(this, metadataVersion);
            calnera.Browser.JobManager.schedule(task, calnera.browser.jobs.JobSchedulingFlags.WaitForCompletion);
            bool result = task.Result == calnera.browser.jobs.JobResult.Completed;
            this.Cursor = curCursor;
            return result;
        }
        
        /// <summary>
        /// Chooses where the shown plane's positions come from. Grid mode always uses the grid.
        /// Otherwise the plane's own stored positions win and mark it persistent; next come
        /// positions borrowed from the nearest stored plane or the last tagged set, remembered for
        /// the Goto button and not persistent; with nothing stored the grid is used. The borrowed
        /// frame and plane are reset first so a stale reference cannot survive.
        /// </summary>
        protected void applyPositions() {
            this.m_positionsAdoptedFromFrame = -1;
            this.m_positionsAdoptedFromPlane = -1;
            if (this.GridMode) {
                this.restorePositionsFromGrid();
            }
            else {
                StorageKey curKey =
                        StorageKey.createPlaneSpecificStorageKey(PositionStorage.DefaultStorageTag, this.CurrentFrame, this.CurrentPlane);
                if (m_namedPositionStorage.containsPositions(curKey)) {
                    this.restorePositions(curKey);
                    this.CurrentPlaneLayoutIsPersistent = true;
                }
                else {
                    StorageKey nearestKey =
                            this.findNearestPossibleStorageKey(this.CurrentFrame, this.CurrentPlane);
                    if ((nearestKey != null)) {
                        this.m_positionsAdoptedFromFrame = nearestKey.Frame;
                        this.m_positionsAdoptedFromPlane = nearestKey.Plane;
                        this.restorePositions(nearestKey);
                        this.CurrentPlaneLayoutIsPersistent = false;
                    }
                    else {
                        this.restorePositionsFromGrid();
                        this.updatePlanePositionsGroup();
                    }
                }
            }
        }
        
        /// <summary>
        /// Ignored before initialization. For an in-range frame and plane, the current arrangement
        /// is tagged as LastTilePositions, the provider switches, and the plane just left loses its
        /// default positions if they were only borrowed. Positions are reapplied except while
        /// loading, and CurrentVisiblePlaneChanged is raised. The 1-based selector is resynced in
        /// every case, which also undoes an out-of-range request.
        /// </summary>
        protected void ensureCurrentFramePlane(uint frame, uint plane) {
            if (!this.m_initialized) {
                return;
            }
            uint curFrame = m_itemProvider.CurrentFrame;
            uint curPlane = m_itemProvider.CurrentPlane;
            bool wasPlaneLayoutPersistent = this.CurrentPlaneLayoutIsPersistent;
            if (((frame < ActiveTileSource.Frames) 
                        && (plane < ActiveTileSource.Planes))) {
                this.tagCurrentPositions("LastTilePositions");
                m_itemProvider.CurrentFrame = frame;
                m_itemProvider.CurrentPlane = plane;
                if ((wasPlaneLayoutPersistent == false)) {
                    removeSavedPositions(PositionStorage.DefaultStorageTag, curFrame, curPlane);
                }
                if (this.m_loading) {
                    this.updatePlanePositionsGroup();
                }
                else {
                    this.applyPositions();
                }
                this.raise_CurrentVisiblePlaneChanged(this, global::System.EventArgs.Empty);
            }
            uint frameCopy = ((m_itemProvider.CurrentFrame + 1));
            if ((this.m_framePlaneSelectorControl.Frame != frameCopy)) {
                this.m_framePlaneSelectorControl.Frame = ((m_itemProvider.CurrentFrame + 1));
            }
            uint planeCopy = ((m_itemProvider.CurrentPlane + 1));
            if ((this.m_framePlaneSelectorControl.Plane != planeCopy)) {
                this.m_framePlaneSelectorControl.Plane = ((m_itemProvider.CurrentPlane + 1));
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Sets rotation 0 on each tile of the shown plane inside one bulk update; only tiles with
        /// a nonzero stored angle actually change.
        /// </summary>
        protected void removeTileRotations() {
            if ((CurrentPlaneTileCount != 0)) {
                this.startBulkTilePositionUpdate();
                System.Collections.Generic.IEnumerator<gallery.GalleryItemReference>
                        tileEnum =
                    m_itemProvider.CurrentPlaneTiles.GetEnumerator();
                try {
                    while (tileEnum.MoveNext()) {
                        gallery.GalleryItemReference curTile = tileEnum.Current;
                        this.setTileRotation(curTile, 0);
                    }
                }
                finally {
                    if ((tileEnum != null)) {
                        tileEnum.Dispose();
                    }
                }
                this.endBulkTilePositionUpdate();
            }
        }
        
        /// <summary>
        /// Searches within the same frame: the plane itself, then planes below it from nearest
        /// downward, then planes above from nearest upward, then the tag-only LastTilePositions
        /// key; null when none holds positions. Any lower plane wins over every higher one.
        /// Example: for plane 5 with stored planes 1 and 6, plane 1 is returned.
        /// </summary>
        protected StorageKey findNearestPossibleStorageKey(uint frame, 
                uint plane) {
            StorageKey curKey =
                    StorageKey.createPlaneSpecificStorageKey(PositionStorage.DefaultStorageTag, frame, plane);
            if (m_namedPositionStorage.containsPositions(curKey)) {
                global::System.GC.KeepAlive(this);
                return curKey;
            }
            if ((plane > 0)) {
                for (int i = ((int)plane - 1); (i >= 0); i = (i - 1)) {
                    StorageKey xKey =
                            StorageKey.createPlaneSpecificStorageKey(PositionStorage.DefaultStorageTag, frame, (uint)i);
                    if (m_namedPositionStorage.containsPositions(xKey)) {
                        return xKey;
                    }
                }
            }
            if ((ActiveTileSource.Planes > 1)) {
                for (int i = ((int)plane + 1); (i < ((int)(ActiveTileSource.Planes))); i = (i + 1)) {
                    StorageKey yKey =
                            StorageKey.createPlaneSpecificStorageKey(PositionStorage.DefaultStorageTag, frame, (uint)i);
                    if (m_namedPositionStorage.containsPositions(yKey)) {
                        global::System.GC.KeepAlive(this);
                        return yKey;
                    }
                }
            }
            StorageKey lastTileStorageKey = new StorageKey("LastTilePositions");
            if (m_namedPositionStorage.containsPositions(lastTileStorageKey)) {
                global::System.GC.KeepAlive(this);
                return lastTileStorageKey;
            }
            return null;
        }
        
        /// <summary>
        /// A new image whose id contains "stitched" is shown in the linked viewer; the switch is
        /// queued with RunAsync.
        /// </summary>
        protected void handleScopeAdded(object sender, calnera.browser.ScopeEventArgs args) {
            ViewerContext feedbackContext = this.m_feedbackContext;
            if (((feedbackContext != null) 
                        && args.Image.Id.Contains("stitched"))) {
                calnera.BrowserUI.RunAsync<calnera.browser.ScopeEventArgs>(this.switchToScope, args);
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Only events from this window's document count; in scope mode any removed image ends the
        /// session, otherwise only the removal of m_scope does.
        /// </summary>
        protected void handleScopeRemoved(object sender, calnera.browser.ScopeEventArgs args) {
            if ((sender == (object)m_document)) {
                if (((object)(m_scope) == (object)args.Image) 
                            || (this.m_selectedSourceMode == TileSourceMode.TilesInScopes)) {
                    this.handleWorkingScopeRemoved();
                }
            }
        }
        
        /// <summary>
        /// After a snapshot restore the image is looked up again by id; a missing image, a
        /// different instance, or scope mode all close the window.
        /// </summary>
        protected void handleSnapshotRestored(object sender, calnera.browser.SnapshotEventArgs args) {
            Document doc = m_document;
            if ((sender == (object)doc)) {
                string scopeId = this.m_scopeId;
                calnera.ImageAbstraction.IImage5D scope =
                        doc.ImageContainer.GetImage(scopeId);
                if (((scope == null) 
                            || (((object)(m_scope) != (object)scope) 
                            || (this.m_selectedSourceMode == TileSourceMode.TilesInScopes)))) {
                    this.handleWorkingScopeRemoved();
                }
            }
        }
        
        /// <summary>
        /// The message and Close are marshalled through RunUI.
        /// </summary>
        protected void handleWorkingScopeRemoved() {
            calnera.BrowserUI.RunUI(new System.Action(this.handleWorkingScopeRemovedOnUI));
            global::System.GC.KeepAlive(this);
        }
        
        protected void handleWorkingScopeRemovedOnUI() {
            MessageBox.Show("The current working image set is no longer available. The TileSorter must be closed.", "Missing Image Set", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            this.Close();
        }
        
        /// <summary>
        /// Colour changes matter for m_scope, or for any image in scope mode; pixel size changes
        /// only for m_scope.
        /// </summary>
        protected void handleColorSettingsChanged(object sender, calnera.browser.ColorSettingsEventArgs args) {
            if (((object)args.Image == (object)m_scope) 
                        || (this.m_selectedSourceMode == TileSourceMode.TilesInScopes)) {
                this.handleDocumentSettingsChanged();
            }
        }
        
        protected void handlePixelSizeChanged(object sender, calnera.browser.ScopeEventArgs e) {
            if (((object)m_scope == (object)e.Image)) {
                this.handleDocumentSettingsChanged();
            }
        }
        
        /// <summary>
        /// Marshalled through RunUI; both this call and the UI part check m_initialized.
        /// </summary>
        protected void handleDocumentSettingsChanged() {
            if (this.m_initialized) {
                calnera.BrowserUI.RunUI(new System.Action(this.handleDocumentSettingsChangedOnUI));
                global::System.GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// With projection on, the wrapper refreshes its settings and projection before the gallery
        /// redraws in full.
        /// </summary>
        protected void handleDocumentSettingsChangedOnUI() {
            if (this.m_initialized) {
                if (this.PlaneProjectionActive) {
                    MaximumIntensityTileSourceWrapper wrapperSource = (ActiveTileSource as MaximumIntensityTileSourceWrapper);
                    if ((wrapperSource != null)) {
                        wrapperSource.updateMaximumIntensityScopeSettings();
                        wrapperSource.updateProjection();
                    }
                }
                m_galleryControl.refresh(true);
                global::System.GC.KeepAlive(this);
            }
        }
        
        protected void handleDocumentAboutToClose(object sender, calnera.browser.DocumentEventArgs e) {
            if (((object)m_document == (object)e.Document)) {
                this.Close();
            }
        }
        
        /// <summary>
        /// In alignment mode the splitter follows the alignment panel's height.
        /// </summary>
        protected void m_alignmentSetup_LayoutChanged(object sender, global::System.Windows.Forms.LayoutEventArgs e) {
            if (this.AlignmentMode) {
                this.m_mainPanel.SplitterDistance = this.m_alignmentSetup.Size.Height;
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Unbinds the popup content so it keeps no tile reference after closing.
        /// </summary>
        protected void m_tileOptionsPopup_Closed(object sender, global::System.Windows.Forms.ToolStripDropDownClosedEventArgs e) {
            this.m_tileOptionsControl.tileReference = null;
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Applies a saved setup to the active source and the controls. Frame and plane counts are
        /// clamped to 1 through the tile count: a saved 12 planes with 8 tiles becomes 8, and a
        /// saved 0 becomes 1. Frame and plane go through the public setters, which apply only once
        /// m_initialized is set and check the range.
        /// </summary>
        private void applyTileSorterSetup(global::TileSorterSetupMetadata md) {
            if ((md != null)) {
                AdjustableTileSourceAdapter adjustableSource = (ActiveTileSource as AdjustableTileSourceAdapter);
                if ((md.TileItemProviderMetadata != null)) {
                    if ((adjustableSource != null)) {
                        if (adjustableSource.FramesAdjustable) {
                            adjustableSource.Frames = ((uint)(Math.Max(1, Math.Min(((int)(md.TileItemProviderMetadata.Frames)), ((int)(ActiveTileSource.TileCount))))));
                            m_framesUpDown.Value = ((decimal)(((int)(ActiveTileSource.Frames))));
                            adjustableSource.IterateFramesFirst = md.TileItemProviderMetadata.IterateFramesFirst;
                        }
                        if (adjustableSource.PlanesAdjustable) {
                            adjustableSource.Planes = ((uint)(Math.Max(1, Math.Min(((int)(md.TileItemProviderMetadata.Planes)), ((int)(ActiveTileSource.TileCount))))));
                            adjustableSource.PlaneInterleavedTiles = md.TileItemProviderMetadata.PlaneInterleavedTiles;
                            // Interleaved tiles map to order switch index 0, matching
                            // m_orderSwitch_SelectionChanged.
                            int orderSwitchIdx = ((adjustableSource.PlaneInterleavedTiles == false) ? 1 : 0);
                            m_orderSwitch.SelectedIndex = orderSwitchIdx;
                            m_planesUpDown.Value = ((decimal)(((int)(ActiveTileSource.Planes))));
                        }
                        adjustableSource.InvertPlaneOrder = md.TileItemProviderMetadata.InvertPlaneOrder;
                        int invertSwitchIdx = ((adjustableSource.InvertPlaneOrder == false) ? 0 : 1);
                        m_invertPlanesSwitch.SelectedIndex = invertSwitchIdx;
                    }
                    CurrentFrame = md.TileItemProviderMetadata.CurrentFrame;
                    CurrentPlane = md.TileItemProviderMetadata.CurrentPlane;
                    if ((m_framePlaneSelectorControl != null)) {
                        m_framePlaneSelectorControl.UseProjection = md.TileItemProviderMetadata.TileSourceProjectionActive;
                        PlaneRange projectionRange = md.TileItemProviderMetadata.TileSourceProjectionRange;
                        // Only ranges spanning more than one plane reach the selector, converted
                        // from 0-based to 1-based.
                        if (projectionRange.Size > 1) {
                            uint start = projectionRange.Start + 1u;
                            m_framePlaneSelectorControl.ProjectionStart = start;
                            uint end = projectionRange.End + 1;
                            m_framePlaneSelectorControl.ProjectionEnd = end;
                        }
                    }
                }
                // Shifts are applied by tile index to the frame just restored.
                if (((md.PlaneShift != null) 
                            && (adjustableSource != null))) {
                    global::PlaneShiftPair[] tmpArray = md.PlaneShift;
                    for (int tmpIndex = 0; tmpIndex < tmpArray.Length; tmpIndex++) {
                        global::PlaneShiftPair curPair = tmpArray[tmpIndex];
                        int shiftCorrection = curPair.PlaneShiftCorrection;
                        int tileIdx = curPair.TileIdx;
                        adjustableSource.setPlaneShiftCorrectionForTile(CurrentFrame, ((uint)(tileIdx)), shiftCorrection);
                    }
                }
                m_gridDescriptor.OverlapX = md.OverlapX;
                m_gridDescriptor.OverlapY = md.OverlapY;
                if ((md.GridSetupMetadata != null)) {
                    m_gridDescriptor.Rows = md.GridSetupMetadata.Rows;
                    m_gridDescriptor.Columns = md.GridSetupMetadata.Columns;
                    m_gridDescriptor.UseMeanderScan = md.GridSetupMetadata.UseMeanderScan;
                    m_gridDescriptor.StartFromTop = md.GridSetupMetadata.StartFromTop;
                    m_gridDescriptor.StartFromLeft = md.GridSetupMetadata.StartFromLeft;
                    m_gridDescriptor.IterateColumnsFirst = md.GridSetupMetadata.IterateColumnsFirst;
                    m_gridDescriptor.RowDisplacement = md.GridSetupMetadata.RowDisplacement;
                    m_gridDescriptor.ColumnDisplacement = md.GridSetupMetadata.ColumnDisplacement;
                    m_gridDescriptor.FirstTileCentered = md.GridSetupMetadata.FirstTileCentered;
                }
                // Grid is chosen only when grid mode is allowed and the saved mode is not manual.
                // SortMode is set before GridModeDisabled, so disabling never has to force a mode
                // change.
                TileSorter.Mode sortModeToSet;
                if (md.DisableGridMode == false && md.Mode != global::TileSorterMode.Manual) {
                    sortModeToSet = TileSorter.Mode.Grid;
                }
                else {
                    sortModeToSet = TileSorter.Mode.Manual;
                }
                this.SortMode = sortModeToSet;
                this.GridModeDisabled = md.DisableGridMode;
            }
        }
        
        /// <summary>
        /// Does nothing once the feedback context has been dropped.
        /// </summary>
        private void switchToScope(calnera.browser.ScopeEventArgs args) {
            if ((this.m_feedbackContext != null)) {
                calnera.browser.commands.StackViewModelCommands.SetScope(this.m_feedbackContext, args.Image);
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// With several browser windows the viewer's window is closed; with only one, the viewer is
        /// emptied by setting a null document when its content may close.
        /// </summary>
        private void closeViewer(calnera.browser.ViewerContext viewerContext) {
            if ((calnera.BrowserUI.WindowManager.GetBrowserWindowCount() > 1)) {
                calnera.BrowserUI.WindowManager.GetBrowserWindow(viewerContext).Close();
            }
            else {
                if (calnera.BrowserUI.ViewerManager.CanCloseViewerContent(viewerContext, null)) {
                    viewerContext.setDocument(null);
                }
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Skipped during bulk updates; endBulkTilePositionUpdate calls it again afterwards.
        /// </summary>
        private void updatePlanePositionsGroup() {
            if (!this.m_suspendPlanePositionGroupUpdate) {
                calnera.BrowserUI.RunUI(new System.Action(this.updatePlanePositionsGroupOnUI));
                global::System.GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// The flag is checked again here because the queued call runs later. The group shows only
        /// outside grid mode, with at least 2 planes and projection off, in one of three states:
        /// the plane has its own persistent positions (reset buttons enabled only when other stored
        /// positions exist), it borrowed a reference plane's positions (shown 1-based, with a Goto
        /// button), or it uses the last known positions.
        /// </summary>
        private void updatePlanePositionsGroupOnUI() {
            if (!this.m_suspendPlanePositionGroupUpdate) {
                if ((((this.GridMode == false) 
                            && (this.ActiveTileSource != null)) 
                            && ((this.ActiveTileSource.Planes >= 2) 
                            && (this.m_framePlaneSelectorControl.UseProjection == false)))) {
                    this.m_tilePositionsGroup.Visible = true;
                    StorageKey curKey =
                            new StorageKey(PositionStorage.DefaultStorageTag, this.CurrentFrame, this.CurrentPlane);
                    if ((m_namedPositionStorage.containsPositions(curKey) 
                                && this.CurrentPlaneLayoutIsPersistent)) {
                        bool otherPositionsAvailable =
                                m_namedPositionStorage.containsPositionsOtherThan(curKey);
                        this.m_resetButton.Visible = true;
                        this.m_resetButton.Enabled = otherPositionsAvailable;
                        this.m_gotoPlaneButton.Visible = false;
                        this.m_tileSummaryLabel.Text = "The tiles of this plane have been arranged individually.";
                        this.m_resetOtherButton.Enabled = otherPositionsAvailable;
                    }
                    else {
                        if ((this.m_positionsAdoptedFromPlane >= 0)) {
                            this.m_resetButton.Visible = false;
                            this.m_gotoPlaneButton.Visible = true;
                            this.m_tileSummaryLabel.Text = string.Format("The tiles of this plane were arranged based on the positions of the reference plane {0}.", (this.m_positionsAdoptedFromPlane + 1));
                            this.m_resetOtherButton.Enabled = false;
                        }
                        else {
                            this.m_tileSummaryLabel.Text = "The last known positions are used for the tiles of this plane.";
                            this.m_resetButton.Visible = false;
                            this.m_gotoPlaneButton.Visible = false;
                            this.m_resetOtherButton.Enabled = false;
                        }
                    }
                    global::System.GC.KeepAlive(this);
                }
                else {
                    this.m_tilePositionsGroup.Visible = false;
                    global::System.GC.KeepAlive(this);
                }
            }
        }
        
        /// <summary>
        /// Marshalled through RunUI.
        /// </summary>
        private void updateLayoutButtons() {
            calnera.BrowserUI.RunUI(new System.Action(this.updateLayoutButtonsOnUI));
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Save needs a dirty layout and permission to change metadata; Revert needs a saved setup
        /// and unsaved changes; Remove needs only a saved setup.
        /// </summary>
        private void updateLayoutButtonsOnUI() {
            this.m_saveButton.Enabled = this.m_layoutIsDirty 
                        && this.m_document.ImageContainer.IsModificationAllowed(calnera.ImageAbstraction.Modifications.Metadata);
            this.m_revertButton.Enabled = this.SavedSetupInMetadataAvailable 
                        && this.m_layoutIsDirty;
            this.m_removeButton.Enabled = this.SavedSetupInMetadataAvailable;
            global::System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Builds the static control layout. The segments added here are replaced in the
        /// constructor, and the AutoScaleDimensions of 6 by 13 set here are what the constructor's
        /// size factors divide by.
        /// </summary>
        private void InitializeComponent() {
            this.components = new global::System.ComponentModel.Container();
            BrowserControls.SegmentedControl.Segment orderSegment1 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment orderSegment2 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment invertPlanesSegment1 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment invertPlanesSegment2 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment layoutTypeSegment1 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment layoutTypeSegment2 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment layoutTypeSegment3 = new BrowserControls.SegmentedControl.Segment();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_tileSummaryLabel = new System.Windows.Forms.Label();
            this.m_gotoPlaneButton = new System.Windows.Forms.Button();
            this.m_resetButton = new System.Windows.Forms.Button();
            this.m_resetOtherButton = new System.Windows.Forms.Button();
            this.planesLabel = new System.Windows.Forms.Label();
            this.framesLabel = new System.Windows.Forms.Label();
            this.dataSetLabel = new System.Windows.Forms.Label();
            this.layoutDescriptionLabel = new System.Windows.Forms.Label();
            this.showLabel = new System.Windows.Forms.Label();
            this.borderPanel = new System.Windows.Forms.Panel();
            this.m_mainPanel = new System.Windows.Forms.SplitContainer();
            this.m_galleryAreaPanel = new BrowserControls.SettingsbarPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_framesUpDown = new System.Windows.Forms.NumericUpDown();
            this.m_planesUpDown = new System.Windows.Forms.NumericUpDown();
            this.m_orderLabel = new System.Windows.Forms.Label();
            this.m_orderSwitch = new BrowserControls.SegmentedControl.SegmentedControl();
            this.planeOrderLabel = new System.Windows.Forms.Label();
            this.m_invertPlanesSwitch = new BrowserControls.SegmentedControl.SegmentedControl();
            this.m_resultingTilesLabel = new System.Windows.Forms.Label();
            this.m_revertButton = new System.Windows.Forms.Button();
            this.m_saveButton = new System.Windows.Forms.Button();
            this.m_removeButton = new System.Windows.Forms.Button();
            this.m_descriptionPanel = new System.Windows.Forms.Panel();
            this.m_topToolStrip = new BrowserControls.BrowserToolStrip();
            this.m_stitchButton = new System.Windows.Forms.Button();
            this.m_layoutTypeSwitch = new BrowserControls.SegmentedControl.SegmentedControl();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.m_actionPanel = new System.Windows.Forms.Panel();
            this.m_tilePositionsGroup = new System.Windows.Forms.GroupBox();
            this.m_layoutGroupBox = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel2.SuspendLayout();
            this.borderPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_mainPanel)).BeginInit();
            this.m_mainPanel.Panel2.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_galleryAreaPanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_framesUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_planesUpDown)).BeginInit();
            this.m_descriptionPanel.SuspendLayout();
            this.m_actionPanel.SuspendLayout();
            this.m_tilePositionsGroup.SuspendLayout();
            this.m_layoutGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.m_tileSummaryLabel);
            this.flowLayoutPanel2.Controls.Add(this.m_gotoPlaneButton);
            this.flowLayoutPanel2.Controls.Add(this.m_resetButton);
            this.flowLayoutPanel2.Controls.Add(this.m_resetOtherButton);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(3, 16);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(173, 104);
            this.flowLayoutPanel2.TabIndex = 9;
            // 
            // m_tileSummaryLabel
            // 
            this.m_tileSummaryLabel.AutoSize = true;
            this.m_tileSummaryLabel.Location = new System.Drawing.Point(3, 0);
            this.m_tileSummaryLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.m_tileSummaryLabel.MaximumSize = new System.Drawing.Size(167, 52);
            this.m_tileSummaryLabel.Name = "m_tileSummaryLabel";
            this.m_tileSummaryLabel.Size = new System.Drawing.Size(164, 26);
            this.m_tileSummaryLabel.TabIndex = 0;
            this.m_tileSummaryLabel.Text = "The tiles of this plane have been arranged individually.";
            // 
            // m_gotoPlaneButton
            // 
            this.m_gotoPlaneButton.AutoSize = true;
            this.m_gotoPlaneButton.Location = new System.Drawing.Point(3, 32);
            this.m_gotoPlaneButton.Name = "m_gotoPlaneButton";
            this.m_gotoPlaneButton.Size = new System.Drawing.Size(123, 23);
            this.m_gotoPlaneButton.TabIndex = 5;
            this.m_gotoPlaneButton.Text = "Goto Reference Plane";
            this.toolTip1.SetToolTip(this.m_gotoPlaneButton, "Go to the plane where the positions were defined.");
            this.m_gotoPlaneButton.UseVisualStyleBackColor = true;
            this.m_gotoPlaneButton.Click += new System.EventHandler(this.m_gotoButton_Click);
            // 
            // m_resetButton
            // 
            this.m_resetButton.AutoSize = true;
            this.m_resetButton.Location = new System.Drawing.Point(3, 61);
            this.m_resetButton.Name = "m_resetButton";
            this.m_resetButton.Size = new System.Drawing.Size(167, 23);
            this.m_resetButton.TabIndex = 6;
            this.m_resetButton.Text = "Discard and Snap to Reference";
            this.toolTip1.SetToolTip(this.m_resetButton, "Remove the individual tile placement and revert to the tile positions of the plane" +
                    " above.");
            this.m_resetButton.UseVisualStyleBackColor = true;
            this.m_resetButton.Click += new System.EventHandler(this.m_resetPlaneButton_Click);
            // 
            // m_resetOtherButton
            // 
            this.m_resetOtherButton.AutoSize = true;
            this.m_resetOtherButton.Location = new System.Drawing.Point(3, 90);
            this.m_resetOtherButton.Name = "m_resetOtherButton";
            this.m_resetOtherButton.Size = new System.Drawing.Size(150, 23);
            this.m_resetOtherButton.TabIndex = 7;
            this.m_resetOtherButton.Text = "Define as Master Reference";
            this.toolTip1.SetToolTip(this.m_resetOtherButton, "Remove any individual tile placements for all other planes and \r\nkeep the current" +
                    " tile positions as valid for all planes.");
            this.m_resetOtherButton.UseVisualStyleBackColor = true;
            this.m_resetOtherButton.Click += new System.EventHandler(this.m_resetOtherButton_Click);
            // 
            // planesLabel
            // 
            this.planesLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.planesLabel.AutoSize = true;
            this.planesLabel.Location = new System.Drawing.Point(132, 7);
            this.planesLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.planesLabel.Name = "planesLabel";
            this.planesLabel.Size = new System.Drawing.Size(42, 13);
            this.planesLabel.TabIndex = 6;
            this.planesLabel.Text = "Planes:";
            // 
            // framesLabel
            // 
            this.framesLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.framesLabel.AutoSize = true;
            this.framesLabel.Location = new System.Drawing.Point(3, 7);
            this.framesLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.framesLabel.Name = "framesLabel";
            this.framesLabel.Size = new System.Drawing.Size(65, 13);
            this.framesLabel.TabIndex = 8;
            this.framesLabel.Text = "Time Points:";
            // 
            // dataSetLabel
            // 
            this.dataSetLabel.AutoSize = true;
            this.dataSetLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dataSetLabel.Location = new System.Drawing.Point(3, 6);
            this.dataSetLabel.Name = "dataSetLabel";
            this.dataSetLabel.Size = new System.Drawing.Size(92, 13);
            this.dataSetLabel.TabIndex = 14;
            this.dataSetLabel.Text = "Target Dataset";
            // 
            // layoutDescriptionLabel
            // 
            this.layoutDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.layoutDescriptionLabel.Location = new System.Drawing.Point(6, 16);
            this.layoutDescriptionLabel.Name = "layoutDescriptionLabel";
            this.layoutDescriptionLabel.Size = new System.Drawing.Size(167, 33);
            this.layoutDescriptionLabel.TabIndex = 23;
            this.layoutDescriptionLabel.Text = "The current layout can be saved to the metadata of the dataset.";
            // 
            // showLabel
            // 
            this.showLabel.AutoSize = true;
            this.showLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.showLabel.Location = new System.Drawing.Point(5, 10);
            this.showLabel.Name = "showLabel";
            this.showLabel.Size = new System.Drawing.Size(38, 13);
            this.showLabel.TabIndex = 24;
            this.showLabel.Text = "Show";
            // 
            // borderPanel
            // 
            this.borderPanel.BackColor = System.Drawing.SystemColors.ControlDark;
            this.borderPanel.Controls.Add(this.m_mainPanel);
            this.borderPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.borderPanel.Location = new System.Drawing.Point(194, 62);
            this.borderPanel.Name = "borderPanel";
            this.borderPanel.Padding = new System.Windows.Forms.Padding(1, 1, 0, 0);
            this.borderPanel.Size = new System.Drawing.Size(806, 568);
            this.borderPanel.TabIndex = 19;
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(200)))), ((int)(((byte)(168)))));
            this.m_mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainPanel.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.m_mainPanel.Location = new System.Drawing.Point(1, 1);
            this.m_mainPanel.Name = "m_mainPanel";
            this.m_mainPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // m_mainPanel.Panel2
            // 
            this.m_mainPanel.Panel2.Controls.Add(this.m_galleryAreaPanel);
            this.m_mainPanel.Size = new System.Drawing.Size(805, 567);
            this.m_mainPanel.SplitterDistance = 100;
            this.m_mainPanel.SplitterWidth = 2;
            this.m_mainPanel.TabIndex = 2;
            // 
            // m_galleryAreaPanel
            // 
            this.m_galleryAreaPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_galleryAreaPanel.Location = new System.Drawing.Point(0, 0);
            this.m_galleryAreaPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_galleryAreaPanel.Name = "m_galleryAreaPanel";
            this.m_galleryAreaPanel.Size = new System.Drawing.Size(805, 465);
            this.m_galleryAreaPanel.TabIndex = 17;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.Controls.Add(this.framesLabel);
            this.flowLayoutPanel1.Controls.Add(this.m_framesUpDown);
            this.flowLayoutPanel1.Controls.Add(this.planesLabel);
            this.flowLayoutPanel1.Controls.Add(this.m_planesUpDown);
            this.flowLayoutPanel1.Controls.Add(this.m_orderLabel);
            this.flowLayoutPanel1.Controls.Add(this.m_orderSwitch);
            this.flowLayoutPanel1.Controls.Add(this.planeOrderLabel);
            this.flowLayoutPanel1.Controls.Add(this.m_invertPlanesSwitch);
            this.flowLayoutPanel1.Controls.Add(this.m_resultingTilesLabel);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(1, 27);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(997, 33);
            this.flowLayoutPanel1.TabIndex = 15;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // m_framesUpDown
            // 
            this.m_framesUpDown.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_framesUpDown.Location = new System.Drawing.Point(71, 3);
            this.m_framesUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.m_framesUpDown.Name = "m_framesUpDown";
            this.m_framesUpDown.Size = new System.Drawing.Size(55, 20);
            this.m_framesUpDown.TabIndex = 7;
            this.m_framesUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_framesUpDown.ValueChanged += new System.EventHandler(this.m_framesUpDown_ValueChanged);
            // 
            // m_planesUpDown
            // 
            this.m_planesUpDown.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_planesUpDown.Location = new System.Drawing.Point(177, 3);
            this.m_planesUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.m_planesUpDown.Name = "m_planesUpDown";
            this.m_planesUpDown.Size = new System.Drawing.Size(55, 20);
            this.m_planesUpDown.TabIndex = 5;
            this.m_planesUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_planesUpDown.ValueChanged += new System.EventHandler(this.m_planesUpDown_ValueChanged);
            // 
            // m_orderLabel
            // 
            this.m_orderLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_orderLabel.AutoSize = true;
            this.m_orderLabel.Location = new System.Drawing.Point(238, 7);
            this.m_orderLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.m_orderLabel.Name = "m_orderLabel";
            this.m_orderLabel.Size = new System.Drawing.Size(77, 13);
            this.m_orderLabel.TabIndex = 10;
            this.m_orderLabel.Text = "First Sorted by:";
            // 
            // m_orderSwitch
            // 
            this.m_orderSwitch.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_orderSwitch.ImageMargins = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.m_orderSwitch.Location = new System.Drawing.Point(318, 3);
            this.m_orderSwitch.Name = "m_orderSwitch";
            this.m_orderSwitch.Segments.Add(orderSegment1);
            this.m_orderSwitch.Segments.Add(orderSegment2);
            this.m_orderSwitch.SelectedIndex = 0;
            this.m_orderSwitch.Size = new System.Drawing.Size(100, 21);
            this.m_orderSwitch.TabIndex = 9;
            // 
            // planeOrderLabel
            // 
            this.planeOrderLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.planeOrderLabel.AutoSize = true;
            this.planeOrderLabel.Location = new System.Drawing.Point(424, 7);
            this.planeOrderLabel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.planeOrderLabel.Name = "planeOrderLabel";
            this.planeOrderLabel.Size = new System.Drawing.Size(66, 13);
            this.planeOrderLabel.TabIndex = 13;
            this.planeOrderLabel.Text = "Plane Order:";
            // 
            // m_invertPlanesSwitch
            // 
            this.m_invertPlanesSwitch.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_invertPlanesSwitch.ImageMargins = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.m_invertPlanesSwitch.Location = new System.Drawing.Point(493, 3);
            this.m_invertPlanesSwitch.Name = "m_invertPlanesSwitch";
            this.m_invertPlanesSwitch.Segments.Add(invertPlanesSegment1);
            this.m_invertPlanesSwitch.Segments.Add(invertPlanesSegment2);
            this.m_invertPlanesSwitch.SelectedIndex = 0;
            this.m_invertPlanesSwitch.Size = new System.Drawing.Size(120, 21);
            this.m_invertPlanesSwitch.TabIndex = 12;
            // 
            // m_resultingTilesLabel
            // 
            this.m_resultingTilesLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_resultingTilesLabel.AutoSize = true;
            this.m_resultingTilesLabel.Location = new System.Drawing.Point(619, 7);
            this.m_resultingTilesLabel.Name = "m_resultingTilesLabel";
            this.m_resultingTilesLabel.Size = new System.Drawing.Size(169, 13);
            this.m_resultingTilesLabel.TabIndex = 11;
            this.m_resultingTilesLabel.Text = "Resulting tiles per plane: unknown";
            // 
            // m_revertButton
            // 
            this.m_revertButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_revertButton.Location = new System.Drawing.Point(55, 52);
            this.m_revertButton.Name = "m_revertButton";
            this.m_revertButton.Size = new System.Drawing.Size(56, 23);
            this.m_revertButton.TabIndex = 3;
            this.m_revertButton.Text = "Revert";
            this.toolTip1.SetToolTip(this.m_revertButton, "Discard the current settings and load the sort setup\r\nand the position for all ti" +
                    "les from the saved layout out of \r\nthe metadata of the dataset.");
            this.m_revertButton.UseVisualStyleBackColor = true;
            this.m_revertButton.Click += new System.EventHandler(this.m_revertButton_Click);
            // 
            // m_saveButton
            // 
            this.m_saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_saveButton.Location = new System.Drawing.Point(6, 52);
            this.m_saveButton.Name = "m_saveButton";
            this.m_saveButton.Size = new System.Drawing.Size(43, 23);
            this.m_saveButton.TabIndex = 2;
            this.m_saveButton.Text = "Save";
            this.toolTip1.SetToolTip(this.m_saveButton, "Save the current sort setup and the position for all tiles \r\nto the metadata of t" +
                    "he dataset. \r\nAn existing saved layout will be overwritten!");
            this.m_saveButton.UseVisualStyleBackColor = true;
            this.m_saveButton.Click += new System.EventHandler(this.m_saveButton_Click);
            // 
            // m_removeButton
            // 
            this.m_removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_removeButton.Location = new System.Drawing.Point(117, 52);
            this.m_removeButton.Name = "m_removeButton";
            this.m_removeButton.Size = new System.Drawing.Size(56, 23);
            this.m_removeButton.TabIndex = 4;
            this.m_removeButton.Text = "Remove";
            this.toolTip1.SetToolTip(this.m_removeButton, "Remove the saved layout from the metadata of the dataset.\r\n");
            this.m_removeButton.UseVisualStyleBackColor = true;
            this.m_removeButton.Click += new System.EventHandler(this.m_removeButton_Click);
            // 
            // m_descriptionPanel
            // 
            this.m_descriptionPanel.BackColor = System.Drawing.SystemColors.ControlLight;
            this.m_descriptionPanel.Controls.Add(this.m_topToolStrip);
            this.m_descriptionPanel.Controls.Add(this.flowLayoutPanel1);
            this.m_descriptionPanel.Controls.Add(this.dataSetLabel);
            this.m_descriptionPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_descriptionPanel.Location = new System.Drawing.Point(0, 0);
            this.m_descriptionPanel.Name = "m_descriptionPanel";
            this.m_descriptionPanel.Size = new System.Drawing.Size(1000, 62);
            this.m_descriptionPanel.TabIndex = 0;
            // 
            // m_topToolStrip
            // 
            this.m_topToolStrip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_topToolStrip.BackColor = System.Drawing.SystemColors.ControlLight;
            this.m_topToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.m_topToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_topToolStrip.Location = new System.Drawing.Point(898, 0);
            this.m_topToolStrip.Name = "m_topToolStrip";
            this.m_topToolStrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.m_topToolStrip.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.m_topToolStrip.Size = new System.Drawing.Size(102, 25);
            this.m_topToolStrip.TabIndex = 16;
            this.m_topToolStrip.Text = "TopToolStrip";
            // 
            // m_stitchButton
            // 
            this.m_stitchButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_stitchButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_stitchButton.Location = new System.Drawing.Point(8, 527);
            this.m_stitchButton.Margin = new System.Windows.Forms.Padding(8);
            this.m_stitchButton.Name = "m_stitchButton";
            this.m_stitchButton.Size = new System.Drawing.Size(179, 35);
            this.m_stitchButton.TabIndex = 21;
            this.m_stitchButton.Text = "Create Stitched Planes...";
            this.m_stitchButton.UseVisualStyleBackColor = true;
            this.m_stitchButton.Click += new System.EventHandler(this.m_stitchButton_Click);
            // 
            // m_layoutTypeSwitch
            // 
            this.m_layoutTypeSwitch.ImageMargins = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.m_layoutTypeSwitch.Location = new System.Drawing.Point(0, 26);
            this.m_layoutTypeSwitch.Name = "m_layoutTypeSwitch";
            this.m_layoutTypeSwitch.Segments.Add(layoutTypeSegment1);
            this.m_layoutTypeSwitch.Segments.Add(layoutTypeSegment2);
            this.m_layoutTypeSwitch.Segments.Add(layoutTypeSegment3);
            this.m_layoutTypeSwitch.SelectedIndex = 0;
            this.m_layoutTypeSwitch.Size = new System.Drawing.Size(191, 32);
            this.m_layoutTypeSwitch.TabIndex = 0;
            // 
            // m_actionPanel
            // 
            this.m_actionPanel.BackColor = System.Drawing.SystemColors.Control;
            this.m_actionPanel.Controls.Add(this.m_tilePositionsGroup);
            this.m_actionPanel.Controls.Add(this.m_layoutGroupBox);
            this.m_actionPanel.Controls.Add(this.m_layoutTypeSwitch);
            this.m_actionPanel.Controls.Add(this.showLabel);
            this.m_actionPanel.Controls.Add(this.m_stitchButton);
            this.m_actionPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_actionPanel.Location = new System.Drawing.Point(0, 62);
            this.m_actionPanel.Name = "m_actionPanel";
            this.m_actionPanel.Size = new System.Drawing.Size(194, 568);
            this.m_actionPanel.TabIndex = 18;
            // 
            // m_tilePositionsGroup
            // 
            this.m_tilePositionsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_tilePositionsGroup.AutoSize = true;
            this.m_tilePositionsGroup.Controls.Add(this.flowLayoutPanel2);
            this.m_tilePositionsGroup.Location = new System.Drawing.Point(7, 275);
            this.m_tilePositionsGroup.Name = "m_tilePositionsGroup";
            this.m_tilePositionsGroup.Size = new System.Drawing.Size(179, 123);
            this.m_tilePositionsGroup.TabIndex = 30;
            this.m_tilePositionsGroup.TabStop = false;
            this.m_tilePositionsGroup.Text = "Tile Positions";
            // 
            // m_layoutGroupBox
            // 
            this.m_layoutGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_layoutGroupBox.BackColor = System.Drawing.SystemColors.Control;
            this.m_layoutGroupBox.Controls.Add(this.layoutDescriptionLabel);
            this.m_layoutGroupBox.Controls.Add(this.m_saveButton);
            this.m_layoutGroupBox.Controls.Add(this.m_revertButton);
            this.m_layoutGroupBox.Controls.Add(this.m_removeButton);
            this.m_layoutGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_layoutGroupBox.Location = new System.Drawing.Point(8, 404);
            this.m_layoutGroupBox.Name = "m_layoutGroupBox";
            this.m_layoutGroupBox.Size = new System.Drawing.Size(179, 81);
            this.m_layoutGroupBox.TabIndex = 28;
            this.m_layoutGroupBox.TabStop = false;
            this.m_layoutGroupBox.Text = "Layout";
            // 
            // TileSorter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 630);
            this.Controls.Add(this.borderPanel);
            this.Controls.Add(this.m_actionPanel);
            this.Controls.Add(this.m_descriptionPanel);
            this.MinimumSize = new System.Drawing.Size(1008, 641);
            this.Name = "TileSorter";
            this.Text = "TileSorter";
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.borderPanel.ResumeLayout(false);
            this.m_mainPanel.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_mainPanel)).EndInit();
            this.m_mainPanel.ResumeLayout(false);
            this.m_galleryAreaPanel.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_framesUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_planesUpDown)).EndInit();
            this.m_descriptionPanel.ResumeLayout(false);
            this.m_descriptionPanel.PerformLayout();
            this.m_actionPanel.ResumeLayout(false);
            this.m_actionPanel.PerformLayout();
            this.m_tilePositionsGroup.ResumeLayout(false);
            this.m_layoutGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        
        /// <summary>
        /// Each settings-bar handler changes one styler option and redraws; all of them need the
        /// gallery, which exists only after OnShown.
        /// </summary>
        private void OnGridCheckedChanged(object sender, bool e) {
            ((TileSorterItemStyler)m_galleryControl.ItemStyler).ShowBorder = e;
            m_galleryControl.refresh(false);
            global::System.GC.KeepAlive(this);
        }
        
        private void OnTileIndexCheckedChanged(object sender, bool e) {
            ((TileSorterItemStyler)m_galleryControl.ItemStyler).ShowIndex = e;
            m_galleryControl.refresh(false);
            global::System.GC.KeepAlive(this);
        }
        
        private void OnSelectionCheckedChanged(object sender, bool e) {
            ((TileSorterItemStyler)m_galleryControl.ItemStyler).ShowSelection = e;
            m_galleryControl.refresh(false);
            global::System.GC.KeepAlive(this);
        }
        
        private void OnTransparencyChanged(object sender, int e) {
            ((TileSorterItemStyler)m_galleryControl.ItemStyler).Transparency = e;
            m_galleryControl.refresh(false);
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// The slider's value reaches the layouter only through setScale.
        /// </summary>
        private void OnScaleChanged(object sender, double e) {
            setScale(e);
        }
        
        /// <summary>
        /// Switching to grid (index 0) after manual moves asks first; declining restores the old
        /// segment, accepting drops stored positions of every plane but the shown one. Switching to
        /// alignment (index 2) with rotated tiles asks to remove all rotations from tiles and
        /// storage. Any accepted switch marks the layout dirty.
        /// </summary>
        private void m_layoutTypeSwitch_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args) {
            if ((this.m_didManualModifications 
                        && (this.m_layoutTypeSwitch.SelectedIndex == 0))) {
                if ((global::System.Windows.Forms.MessageBox.Show("Switching to Grid Mode will discard your manual modifications.\nAre you sure you want to continue?", "Reset to Grid?", global::System.Windows.Forms.MessageBoxButtons.YesNo, global::System.Windows.Forms.MessageBoxIcon.Warning) != global::System.Windows.Forms.DialogResult.Yes)) {
                    this.m_layoutTypeSwitch.SelectedIndex = args.OldSelectionIndex;
                    global::System.GC.KeepAlive(this);
                    return;
                }
                StorageKey curKey =
                        StorageKey.createPlaneSpecificStorageKey(PositionStorage.DefaultStorageTag, this.CurrentFrame, this.CurrentPlane);
                m_namedPositionStorage.removePositionsExcept(curKey);
            }
            else {
                if ((this.m_layoutTypeSwitch.SelectedIndex == 2)) {
                    if (m_namedPositionStorage.containsRotations()) {
                        if ((global::System.Windows.Forms.MessageBox.Show("Unfortunately it's currently not possible to use the alignment algorithms in combination with rotated tiles.\nSwitching to Alignment Mode will remove all tile rotations.\nAre you sure you want to continue?", "Remove Tile Rotation?", global::System.Windows.Forms.MessageBoxButtons.YesNo, global::System.Windows.Forms.MessageBoxIcon.Warning) != global::System.Windows.Forms.DialogResult.Yes)) {
                            this.m_layoutTypeSwitch.SelectedIndex = args.OldSelectionIndex;
                            global::System.GC.KeepAlive(this);
                            return;
                        }
                        this.removeTileRotations();
                        m_namedPositionStorage.removeRotations();
                    }
                }
            }
            this.SortMode = ((TileSorter.Mode)(this.m_layoutTypeSwitch.SelectedIndex));
            this.LayoutDirty = true;
        }
        
        /// <summary>
        /// A dataset not marked as raw tiles needs confirmation and is then marked before writing.
        /// The setup is written before the positions, under a wait cursor.
        /// </summary>
        private void m_saveButton_Click(object sender, global::System.EventArgs e) {
            if (!TileScopeMetadataHelper.checkForTileScopeTypeInMetadata(m_document, m_scope)) {
                if ((global::System.Windows.Forms.MessageBox.Show("This data is currently not marked as a raw tile dataset. Are you sure you want to continue and write tile information to the metadata?", "Confirm Meta Data Changes", global::System.Windows.Forms.MessageBoxButtons.YesNo, global::System.Windows.Forms.MessageBoxIcon.Question) != global::System.Windows.Forms.DialogResult.Yes)) {
                    global::System.GC.KeepAlive(this);
                    return;
                }
                TileScopeMetadataHelper.writeTileScopeTypeToMetadata(m_document, m_scope);
            }
            global::System.Windows.Forms.Cursor curCursor = this.Cursor;
            this.Cursor = global::System.Windows.Forms.Cursors.WaitCursor;
            saveSetupInMetadata();
            savePositionsInMetadata();
            this.Cursor = curCursor;
        }
        
        private void m_revertButton_Click(object sender, global::System.EventArgs e) {
            restoreSetupFromMetadata();
        }
        
        /// <summary>
        /// The saved setup is removed only after the positions were removed successfully, and only
        /// entries owned by this window; the buttons then follow the actual metadata state and grid
        /// mode is allowed again.
        /// </summary>
        private void m_removeButton_Click(object sender, global::System.EventArgs e) {
            if (removePositionsInMetadata(true)) {
                removeSetupInMetadata(true);
            }
            bool isAvailable = this.checkForSetupInMetadata();
            this.m_revertButton.Enabled = isAvailable;
            this.m_removeButton.Enabled = isAvailable;
            this.GridModeDisabled = false;
        }
        
        /// <summary>
        /// Index 0 means plane-interleaved tiles; only a source with adjustable planes takes the
        /// value.
        /// </summary>
        private void m_orderSwitch_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args) {
            AdjustableTileSourceAdapter adjustableSource = (this.ActiveTileSource as AdjustableTileSourceAdapter);
            if (((adjustableSource != null) 
                        && adjustableSource.PlanesAdjustable)) {
                bool interleaveTiles = (this.m_orderSwitch.SelectedIndex == 0);
                adjustableSource.PlaneInterleavedTiles = interleaveTiles;
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Index 1 means inverted order; only a real change marks the plane dirty.
        /// </summary>
        private void m_invertPlanesSwitch_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args) {
            AdjustableTileSourceAdapter adjustableSource = (this.ActiveTileSource as AdjustableTileSourceAdapter);
            if ((adjustableSource != null)) {
                bool newInvertPlanes = (this.m_invertPlanesSwitch.SelectedIndex == 1);
                if ((newInvertPlanes != adjustableSource.InvertPlaneOrder)) {
                    adjustableSource.InvertPlaneOrder = newInvertPlanes;
                    this.CurrentPlaneLayoutIsDirty = true;
                }
            }
        }
        
        /// <summary>
        /// Writes the value into the source only when frames are adjustable, so the pinned values
        /// set by applyTileSource are never written back.
        /// </summary>
        private void m_framesUpDown_ValueChanged(object sender, global::System.EventArgs e) {
            AdjustableTileSourceAdapter adjustableSource = (this.ActiveTileSource as AdjustableTileSourceAdapter);
            if (((adjustableSource != null) 
                        && adjustableSource.FramesAdjustable)) {
                decimal newFramesValue = this.m_framesUpDown.Value;
                adjustableSource.Frames = ((uint)(Decimal.ToInt32(newFramesValue)));
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Same as the frames control, for planes.
        /// </summary>
        private void m_planesUpDown_ValueChanged(object sender, global::System.EventArgs e) {
            AdjustableTileSourceAdapter adjustableSource = (this.ActiveTileSource as AdjustableTileSourceAdapter);
            if (((adjustableSource != null) 
                        && adjustableSource.PlanesAdjustable)) {
                decimal planesValue = this.m_planesUpDown.Value;
                adjustableSource.Planes = ((uint)(Decimal.ToInt32(planesValue)));
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// When the projection checkbox and the active source disagree, the matching source is
        /// applied, both created lazily. Otherwise a projection source takes the selector's range
        /// converted from 1-based to 0-based, so 3 to 7 becomes 2 to 6.
        /// </summary>
        private void m_framePlaneSelectorControl_ProjectionParameterChanged(object sender, global::System.EventArgs e) {
            MaximumIntensityTileSourceWrapper projectionTileSource = (this.ActiveTileSource as MaximumIntensityTileSourceWrapper);
            if (((projectionTileSource != null) != this.m_framePlaneSelectorControl.UseProjection)) {
                TileSourceAdapter selectedTileSource;
                if (this.m_framePlaneSelectorControl.UseProjection) {
                    selectedTileSource = this.ProjectionTileSource;
                }
                else {
                    selectedTileSource = this.PlaneBasedTileSource;
                }
                applyTileSource(selectedTileSource);
            }
            else {
                if ((projectionTileSource != null)) {
                    uint projectionEnd = m_framePlaneSelectorControl.ProjectionEnd - 1;
                    PlaneRange range = new PlaneRange(this.m_framePlaneSelectorControl.ProjectionStart - 1, projectionEnd);
                    projectionTileSource.MaximumIntensityPlaneRange = range;
                }
            }
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// The selector counts from 1, so selector value 1 requests plane 0 through the
        /// range-checked setter.
        /// </summary>
        private void m_framePlaneSelectorControl_PlaneValueChanged(object sender, global::System.EventArgs e) {
            this.CurrentPlane = this.m_framePlaneSelectorControl.Plane - 1;
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Selector value 1 requests frame 0 through the range-checked setter.
        /// </summary>
        private void m_framePlaneSelectorControl_FrameValueChanged(object sender, global::System.EventArgs e) {
            this.CurrentFrame = this.m_framePlaneSelectorControl.Frame - 1;
            global::System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Drops the shown plane's own positions and reapplies, so it falls back to a neighbouring
        /// plane, the last tagged set or the grid; the alignment before/after switch is reset as
        /// well.
        /// </summary>
        private void m_resetPlaneButton_Click(object sender, global::System.EventArgs e) {
            StorageKey curKey = new StorageKey(PositionStorage.DefaultStorageTag, CurrentFrame, CurrentPlane);
            if (m_namedPositionStorage.containsPositions(curKey)) {
                m_namedPositionStorage.removePositions(curKey);
                AlignmentSetupControl alignmentSetupCopy = this.m_alignmentSetup;
                if ((alignmentSetupCopy != null)) {
                    alignmentSetupCopy.resetBeforeAfterSwitch();
                }
                applyPositions();
            }
        }
        
        /// <summary>
        /// Outside grid mode and after confirmation, the shown plane's arrangement becomes
        /// LastTilePositions and all per-plane default positions are removed, so applyPositions and
        /// later plane switches fall back to that tagged set; the layout is marked dirty.
        /// </summary>
        private void m_resetOtherButton_Click(object sender, global::System.EventArgs e) {
            if (((this.GridMode == false) 
                        && ((CurrentPlaneTileCount > 0) 
                        && (global::System.Windows.Forms.MessageBox.Show("Are you sure you want to define the current tile positions of this plane as a reference for all planes?\r\nThis will remove the individual tile placements on all other planes. ", "Define as Master Reference", global::System.Windows.Forms.MessageBoxButtons.YesNo, global::System.Windows.Forms.MessageBoxIcon.Warning) == global::System.Windows.Forms.DialogResult.Yes)))) {
                tagCurrentPositions("LastTilePositions");
                m_namedPositionStorage.removePositions(PositionStorage.DefaultStorageTag);
                applyPositions();
                this.CurrentPlaneLayoutIsDirty = true;
            }
        }
        
        /// <summary>
        /// Jumps to the plane whose positions were borrowed; -1 in either field leaves that
        /// coordinate unchanged.
        /// </summary>
        private void m_gotoButton_Click(object sender, global::System.EventArgs e) {
            int frame = this.m_positionsAdoptedFromFrame;
            if ((frame >= 0)) {
                this.CurrentFrame = ((uint)(frame));
            }
            int plane = this.m_positionsAdoptedFromPlane;
            if ((plane >= 0)) {
                this.CurrentPlane = ((uint)(plane));
            }
        }
        
        /// <summary>
        /// Toggles between a tool window hidden from the taskbar and a normal taskbar window, and
        /// stores the state for the next window.
        /// </summary>
        private void m_pinWindowButton_Click(object sender, global::System.EventArgs e) {
            if (this.m_pinWindowButton.IsPinned) {
                calnera.BrowserUI.WindowManager.RemoveToolWindow(this);
                this.m_pinWindowButton.IsPinned = false;
                this.ShowInTaskbar = true;
            }
            else {
                calnera.BrowserUI.WindowManager.MakeToolWindow(this);
                this.m_pinWindowButton.IsPinned = true;
                this.ShowInTaskbar = false;
            }
            string appName = "com.calnera.browser.plugin.TileSorter";
            calnera.browser.preferences.IPreferencesNode node = calnera.Browser.PreferencesService.getPreferencesRootNode(appName);
            string key = "IsPinned";
            node.setBoolean(key, this.m_pinWindowButton.IsPinned);
            global::System.GC.KeepAlive(this);
        }

        /// <summary>
        /// On explicit disposal the components go first and the base form is disposed even if that
        /// throws; finalizer disposal only reaches the base.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                try {
                    this.disposeComponents();
                }
                finally {
                    base.Dispose(true);
                }
            }
            else {
                base.Dispose(false);
            }
        }
        
        /// <summary>
        /// Values equal the segment indexes of the layout switch, which SortMode casts directly.
        /// </summary>
        public enum Mode : int {
            
            Grid = 0,
            
            Manual = 1,
            
            Alignment = 2
        }
    }
}
