/*
 * Runs a single track editor window that mirrors the viewer context that is active at the moment,
 * and lets the user edit tracks and attach free spots to them. Viewer-context events and object
 * events arrive through an ObjectEventAdapter. They lead to showCurrentDocumentScope, which loads
 * the document, image scope, settings and selection into the shared ObjectTrackEditorModel, and
 * the model drives both the track editor canvas and the free-spot grid. Selection and the current
 * frame are synced both ways between the model and the viewer, and a flag or a brief unsubscribe
 * stops each change from echoing back. Number keys, grid clicks and the grid's context menu turn a
 * free spot into a TrackEditorPosition and pass it to ObjectConnectController to move or connect
 * it against the model's active spot. Handlers hooked in the constructor, OnShown and
 * SetViewerContext are released in OnClosed, which also clears the static instance so ShowInstance
 * can build a new window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.actions;
using calnera.browser.commands;
using calnera.browser.preferences;
// using calnera.browser.services; (a namespace nowhere in this code base; nothing of it is used)
using calnera.browser.ui;
using calnera.browser.image;
using calnera.gridview;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
// using calnera.objectstore.features.locations; (a namespace nowhere in this code base; nothing of it is used)
using calnera.objectstore.styles;
using calnera.objecttrackeditor.controller;
using calnera.objecttrackeditor.trackeditormodel;
using calnera.objecttrackeditor.Properties;
using calnera.objectstoreui.dialog;
using calnera.trackeditor;
using calnera.trackeditor.controller;
using calnera.visionui;
using BrowserControls;
using TeltaTec;
using StackViewModel = calnera.browser.StackViewModel;

namespace calnera.objecttrackeditor.dialog
{
    /// <summary>
    /// Receives object, selection and document events through m_evenAdapter, which is created in
    /// the constructor with this dialog as its receiver.
    /// </summary>
    internal class ObjectTrackEditorDialog : Form, IObjectEventReceiver
    {
        #region CreateDialog

        /// <summary>
        /// The one open dialog, or null. ShowInstance creates it and OnClosed resets it.
        /// </summary>
        private static ObjectTrackEditorDialog m_instance;

        /// <summary>
        /// When noActivate is true, an existing window is left where it is, and a new window is
        /// opened without being brought to the front.
        /// </summary>
        public static void ShowInstance(bool noActivate)
        {
            BrowserUI.RunUI(() =>
                                {
                                    // Does nothing, not even creating the window, while any modal
                                    // window is open.
                                    if (BrowserUI.WindowManager.IsModalWindowOpen())
                                        return;

                                    if (m_instance == null)
                                    {
                                        m_instance = new ObjectTrackEditorDialog();

                                        // The saved pin state decides whether the window opens as
                                        // a tool window or as a normal top-level window.
                                        if (DialogSettings.IsPinned)
                                            BrowserUI.WindowManager.openToolWindow(m_instance);
                                        else
                                            BrowserUI.WindowManager.openWindow(m_instance);

                                        // The viewer context is attached after the window is
                                        // opened, and attaching it triggers the first load of the
                                        // document through showCurrentDocumentScope.
                                        m_instance.SetViewerContext(BrowserUI.ViewerManager.getActiveViewerContext());
                                    }

                                    // Restores a minimized window as well, so that activating it
                                    // actually makes it visible.
                                    if (!noActivate)
                                    {
                                        m_instance.Activate();

                                        if (m_instance.WindowState == FormWindowState.Minimized)
                                            m_instance.WindowState = FormWindowState.Normal;
                                    }
                                }
            );
        }

        void IObjectEventReceiver.OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            showCurrentDocumentScope();
        }

        void IObjectEventReceiver.OnObjectChanged(object sender, ObjectEventArgs eventArgs)
        {
        }

        void IObjectEventReceiver.OnObjectSelected(SelectionEventArgs eventArgs)
        {
            // Set while handleTrackEditorSelectionChanged pushes this dialog's own selection into
            // the viewer, so the change that comes back is not applied a second time.
            if (m_suspendSelectionUpdate)
                return;

            //Get selection from Browser
            var selection = eventArgs.Selection.ToArray();
            // Sorts the selected ids in ascending order before they go into the model selection
            // and into the FirstIndexOfAny lookup.
            Array.Sort(selection);
            m_trackEditor.Model.Selection.SetRange(selection);
            
            // Scrolls only for a non-empty selection, and not when the active spot's track is
            // already selected. Selecting inside the active track therefore leaves the view where
            // it is.
            bool needsScroll = selection.Length>0;
            if (m_model.ActiveSpot?.Track != null && selection.Contains(m_model.ActiveSpot.Track.Id)) 
                    needsScroll = false;

            if (needsScroll)
            {
                // A result of -1 means no track in the model matches any selected id, and in that
                // case nothing is scrolled or activated.
                int firstIndexOfAny = m_model.FirstIndexOfAny(selection);
                if (firstIndexOfAny != -1)
                {
                    var firstTrackForSelection = m_model.GetTrack(firstIndexOfAny);
                    if (firstTrackForSelection != null)
                    {
                        m_trackEditor.ScrollToTrack(firstIndexOfAny);
                        // Makes the first selected track the active spot at the frame now shown.
                        m_connectController.SetActiveSpot(new TrackEditorPosition { Track = firstTrackForSelection, Frame = m_model.CurrentFrame }, false);
                    }
                    
                }
            }

            // Repaints in every case so that selection highlights update even when no scrolling
            // happened.
            m_trackEditor.Canvas.Invalidate();
        }

        #endregion

        #region Events
        
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // These three subscriptions are removed again in OnClosed.
            DialogSortSettings.PreferencesNode.Changed += OnSortingChanged;
            BrowserUI.ViewerManager.ViewerContextActivated += handleViewerContextActivated;
            BrowserUI.ViewerManager.ViewerContextDeactivated += handleViewerContextDeactivated;
        }

        /// <summary>
        /// Holds the current viewer context for the whole dialog. The rest of the dialog reads the
        /// context from here rather than keeping its own copy.
        /// </summary>
        private ObjectEventAdapter m_evenAdapter;

        protected override void OnClosed(EventArgs e)
        {
            // RestoreBounds is used when the window is minimized or maximized, so the saved
            // rectangle is always the normal-state size and position.
            DialogSettings.Bounds = (WindowState == FormWindowState.Normal) ? Bounds : RestoreBounds;

            base.OnClosed(e);

            m_model.Dispose();
            // Gives the filter panel an empty source so it lets go of the document.
            m_filterSettings.Model.SetSource(null, null, DocumentStorageType.None);

            DialogSortSettings.PreferencesNode.Changed -= OnSortingChanged;
            BrowserUI.ViewerManager.ViewerContextActivated -= handleViewerContextActivated;
            BrowserUI.ViewerManager.ViewerContextDeactivated -= handleViewerContextDeactivated;

            // Unhooks the events of the last viewer context and loads an empty scope.
            SetViewerContext(null);

            // Allows the next ShowInstance call to create a fresh window.
            m_instance = null;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(8016);

            // Marked handled so that the default help handling does not run as well.
            hevent.Handled = true;
        }

        /// <summary>
        /// Keys that the form and its controls do not handle are looked up in the application's key
        /// bindings. The bound action is then run against this dialog's viewer context, so global
        /// shortcuts still work while this window has focus.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (base.ProcessCmdKey(ref msg, keyData))
                return true;

            var viewerContext = m_evenAdapter.ViewerContext;
            // Returns false, leaving the key unconsumed, when there is no viewer context or when
            // the key has no binding.
            if (viewerContext == null)
                return false;

            var binding = BrowserUI.BindingService.getBinding(keyData);
            if (binding == null)
                return false;

            var actionId = binding.ActionId;
            BrowserUI.ActionManager.runActionWithLogging(actionId, viewerContext, null, "shortcut");
            return true;
        }

        /// <summary>
        /// False only when focus goes from the main split container into the free-spots container
        /// and on into the filter settings control, so number keys pressed there are left for that
        /// control.
        /// </summary>
        protected bool CanUseModificationShortCuts => ActiveControl != m_splitContainer || m_splitContainer.ActiveControl != m_freeSpotsContainer || m_freeSpotsContainer.ActiveControl != m_filterSettings;

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            // The connect controller sees the key first and can claim it by setting Handled.
            m_connectController.handleKeyDown(this, e);
            if (e.Handled)
                return;

            if (CanUseModificationShortCuts)
            {
                Keys key = e.KeyCode;
                // Ctrl+1 to Ctrl+9 and NumPad1 to NumPad9 are consumed on key down so that no
                // other handler reacts to them. The action itself runs in OnKeyUp. A plain digit
                // without Ctrl falls through to base.
                if (key >= Keys.D1 && key <= Keys.D9)
                {
                    if (ModifierKeys.HasFlag(Keys.Control))
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else if (key >= Keys.NumPad1 && key <= Keys.NumPad9)
                {
                    e.Handled = true;
                    return;
                }
            }

            if (e.Handled) 
                return;
            
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Maps the shortcut keys to a row of the free-spot grid. For example, Ctrl+D3 or NumPad3
        /// gives index 2, which is the third row.
        /// </summary>
        protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
        {
            m_connectController.handleKeyUp(this, e);
            if (e.Handled)
                return;

            if (CanUseModificationShortCuts)
            {
                int index = -1;
                bool needsModifierKey = true;
                switch (e.KeyCode)
                {
                    case Keys.D1:
                        index = 0;
                        break;
                    case Keys.D2:
                        index = 1;
                        break;
                    case Keys.D3:
                        index = 2;
                        break;
                    case Keys.D4:
                        index = 3;
                        break;
                    case Keys.D5:
                        index = 4;
                        break;
                    case Keys.D6:
                        index = 5;
                        break;
                    case Keys.D7:
                        index = 6;
                        break;
                    case Keys.D8:
                        index = 7;
                        break;
                    case Keys.D9:
                        index = 8;
                        break;
                    case Keys.NumPad1:
                        index = 0;
                        needsModifierKey = false;
                        break;
                    case Keys.NumPad2:
                        index = 1;
                        needsModifierKey = false;
                        break;
                    case Keys.NumPad3:
                        index = 2;
                        needsModifierKey = false;
                        break;
                    case Keys.NumPad4:
                        index = 3;
                        needsModifierKey = false;
                        break;
                    case Keys.NumPad5:
                        index = 4;
                        needsModifierKey = false;
                        break;
                    case Keys.NumPad6:
                        index = 5;
                        needsModifierKey = false;
                        break;
                    case Keys.NumPad7:
                        index = 6;
                        needsModifierKey = false;
                        break;
                    case Keys.NumPad8:
                        index = 7;
                        needsModifierKey = false;
                        break;
                    case Keys.NumPad9:
                        index = 8;
                        needsModifierKey = false;
                        break;
                }
                if (index > -1)
                {
                    // Digit keys need Ctrl and numpad keys do not. Once a key matches, it counts
                    // as handled even when the row is missing or no action is possible.
                    if (!needsModifierKey || ModifierKeys.HasFlag(Keys.Control))
                    {
                        e.Handled = true;
                        // With only two free spots in the grid, index 4 (from key 5) stops here.
                        if (index >= m_gridView.Model.Items.Count)
                            return;

                        var itemAt = m_gridView.Model.Items.GetItemAt(index) as ObjectTrackEditorModel.FreeSpotGridViewData;
                        if (itemAt == null)
                            return;

                        // Null when the spot is not part of any section of the free-spot track.
                        var itemAsTrackPosition = ExtractTrackEditorPosition(itemAt.Spot);
                        if (itemAsTrackPosition == null)
                            return;

                        if (m_model.ActiveSpot != null)
                        {
                            // An active spot with no Spot marks an empty place on a track, so the
                            // free spot is moved there. Otherwise the active spot and the free
                            // spot are connected.
                            if (m_model.ActiveSpot.Spot == null)
                            {
                                if (m_connectController.CanMove(itemAsTrackPosition, m_model.ActiveSpot))
                                {
                                    m_connectController.DoMove(itemAsTrackPosition, m_model.ActiveSpot);
                                }
                            }
                            else if (m_connectController.CanConnect(m_model.ActiveSpot, itemAsTrackPosition))
                            {
                                m_connectController.DoConnect(m_model.ActiveSpot, itemAsTrackPosition);
                            }
                        }
                        return;
                    }
                }
            }

            if (e.Handled)
                return;
            
            base.OnKeyUp(e);
        }

        #endregion // Events
        
        #region Ctor

        ObjectTrackEditorModel m_model;
        ObjectConnectController m_connectController;
        private FilterSettings m_filterSettings;

        /// <summary>
        /// The constructor wires the model to both views, then builds the filter panel and matches
        /// the edit-mode control to the controller.
        /// </summary>
        private ObjectTrackEditorDialog()
        {
            //Dialog designer
            InitializeComponent();

            // update icon
            var pinned = DialogSettings.IsPinned;
            // Matches the window chrome to the saved pin state. A pinned window has no taskbar
            // entry and no minimize box.
            m_pinWindowButton.IsPinned = pinned;
            this.ShowInTaskbar = !pinned;
            MinimizeBox = !pinned;

            m_model = new ObjectTrackEditorModel();
            // Changes to the track editor selection are pushed to the viewer by
            // handleTrackEditorSelectionChanged.
            m_model.SelectionChanged += handleTrackEditorSelectionChanged;
            m_model.DataLoaded += handleDataLoaded;

            m_trackEditor.Model = m_model;
            m_trackEditor.Canvas.MouseLeave += handleCanvasMouseLeave;
            m_trackEditor.Canvas.MouseClick += handleCanvasMouseClick;
            
            m_trackEditor.Canvas.Paint += handleCanvasPaint;

            m_trackEditor.Properties.PropertyChanged += handleEditorEditorPropertyChanged;

            m_connectController = new ObjectConnectController();
            // The controller carries out move and connect actions on this editor control.
            m_connectController.Editor = m_trackEditor;

            // init grid view
            var colorColumn = new ColorAndActionColumn(new DummyColorFeatureDescriptor(), m_model, m_connectController);
            colorColumn.Width = 20;
            m_gridView.Columns.Add(colorColumn);

            var nameColumn = new FeatureColumn(new NameFeatureDescriptor(), 0);
            nameColumn.Width = 120;
            m_gridView.Columns.Add(nameColumn);
            var distanceColumn = new FeatureColumn(new DummyDistanceFeatureDescriptor(), 0);
            distanceColumn.Width = 90;
            m_gridView.Columns.Add(distanceColumn);

            // The same model feeds the grid's rows and the track editor, so free-spot rows and
            // tracks stay consistent.
            m_gridView.Model = m_model;
            m_gridView.Selection = new GridViewSelectionWrapper(m_model);

            // The grid is repainted on every model selection change because the grid selection
            // wrapper reads its state from the model.
            m_model.SelectionChanged += (s, e) => m_gridView.Invalidate();
            // Keeps the text and enabled state of the active-spot button up to date.
            m_model.SectionSpotSelectionChanged += HandleActiveSpotChanged;

            // setup filter settings
            m_filterSettings = new FilterSettings();
            m_filterSettings.Dock = DockStyle.Fill;
            m_filterSettings.Model = new FilterSettingsViewModel();
            m_filterSettings.Model.SelectionChanged += OnFreeSpotSelectionChanged;

            // The free-spot selection is seeded once here and then kept current by
            // OnFreeSpotSelectionChanged.
            m_model.FreeSpotSelection = m_filterSettings.Model.Selection;

            m_freeSpotsContainer.Panel1.Controls.Add(m_filterSettings);
            // Chooses the segment that matches the controller's edit mode, in the order Linear,
            // Lineage, Free, which is the index order m_editMode_SelectionChanged reverses.
            switch (m_connectController.EditMode)
            {
                case ConnectController.TrackEditMode.Linear:
                    m_editSelection.SelectedIndex = 0;
                    break;
                case ConnectController.TrackEditMode.Lineage:
                    m_editSelection.SelectedIndex = 1;
                    break;
                case ConnectController.TrackEditMode.Free:
                    m_editSelection.SelectedIndex = 2;
                    break;
            }
            // Subscribed only after the initial assignment, so setting the starting segment does
            // not trigger the handler.
            m_editSelection.SelectionChanged += m_editMode_SelectionChanged;


            m_evenAdapter = new ObjectEventAdapter(this);

            var bounds = DialogSettings.Bounds;
            // An empty rectangle means no bounds were saved. Saved bounds are fitted onto a
            // current screen before they are applied.
            if (bounds != Rectangle.Empty)
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = calnera.browser.ui.Screen.FitOnScreen(bounds);
            }

            // Lets OnKeyDown and OnKeyUp see keys before the focused child control does.
            KeyPreview = true;
        }

        /// <summary>
        /// Moves the three event handlers from the old context to the new one. It then reloads the
        /// document scope, which with null clears the model.
        /// </summary>
        private void SetViewerContext(ViewerContext viewerContext)
        {
            ViewerContext oldContext = m_evenAdapter.ViewerContext;
            // The old context is unhooked before it is replaced, so a context that is no longer
            // active cannot keep calling into this dialog.
            if (oldContext != null)
            {
                oldContext.ObjectSettingsChanged -= handleObjectSettingsChanged;
                oldContext.FrameChanged -= handleFrameChanged;
                oldContext.ScopeChanged -= onScopeChanged;
            }

            m_evenAdapter.ViewerContext = viewerContext;
            // The connect controller works against the same viewer context as the dialog.
            m_connectController.ViewerContext = viewerContext;

            if (viewerContext != null)
            {
                viewerContext.ObjectSettingsChanged += handleObjectSettingsChanged;
                viewerContext.FrameChanged += handleFrameChanged;
                viewerContext.ScopeChanged += onScopeChanged;
            }
            showCurrentDocumentScope();
        }

        #endregion // Ctor

        #region Window

        /// <summary>
        /// Toggles between a tool window and a normal window and saves the choice for the next
        /// ShowInstance.
        /// </summary>
        private void handlePinWindowClick(object sender, EventArgs e)
        {
            if (m_pinWindowButton.IsPinned)
            {
                BrowserUI.WindowManager.RemoveToolWindow(this);
                m_pinWindowButton.IsPinned = false;
                ShowInTaskbar = true;
                MinimizeBox = true;
                DialogSettings.IsPinned = false;
            }
            else
            {
                BrowserUI.WindowManager.MakeToolWindow(this);
                m_pinWindowButton.IsPinned = true;
                ShowInTaskbar = false;
                MinimizeBox = false;
                DialogSettings.IsPinned = true;
            }
        }

        #endregion

        #region Editor
        
        /// <summary>
        /// True only during handleTrackEditorSelectionChanged. It tells OnObjectSelected to ignore
        /// the viewer's echo of this dialog's own change.
        /// </summary>
        bool m_suspendSelectionUpdate = false;

        // update selection in Analysis-Memory from trackeditor.
        private void handleTrackEditorSelectionChanged(object sender, EventArgs e)
        {
            // Nothing is pushed when there is no viewer context.
            if (m_evenAdapter?.ViewerContext == null)
                return;

            m_suspendSelectionUpdate = true;

            var selection = m_model.Selection.ToArray();
            var viewSelection = m_evenAdapter.ViewerContext.getStackViewModel().getViewSelection();
            viewSelection.SetRange(selection); 
            
            m_suspendSelectionUpdate = false;
        }

        /// <summary>
        /// Once the model has loaded its data, the viewer's selection is applied again and the
        /// first selected track is scrolled into view. The work is run through BrowserUI.RunUI.
        /// </summary>
        private void handleDataLoaded(object sender, EventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                var viewerContext = m_evenAdapter.ViewerContext;
                if (viewerContext != null)
                {
                    var viewSelection = viewerContext.getViewModel().getViewSelection().ToArray();

                    // The handler is detached while the selection is applied, so the same
                    // selection is not sent back to the viewer.
                    m_model.SelectionChanged -= handleTrackEditorSelectionChanged;
                    m_model.Selection.SetRange(viewSelection);
                    m_model.SelectionChanged += handleTrackEditorSelectionChanged;

                    int firstIndexOfAny = m_model.FirstIndexOfAny(viewSelection);
                    if (firstIndexOfAny != -1)
                    {
                        m_trackEditor.ScrollToTrack(firstIndexOfAny);
                    }
                   
                }

                // Hides the warning after each load. handleCanvasPaint shows it again if the new
                // data still has multiple center types.
                m_multipleCenterTypesWarning.Visible = false;
            });
        }

        /// <summary>
        /// Builds the button label from the active spot. With no closest section it reads "Active:
        /// none".
        /// </summary>
        private void HandleActiveSpotChanged(object sender, EventArgs e)
        {
            if (m_model.ActiveSpot?.ClosestSection == null)
            {
                m_activeButton.Text = "Active: none";
            }
            else if (m_model.ActiveSpot.Spot == null)
            {
                // Track names longer than 14 characters are cut to 11 characters plus "...". The
                // frame is shown 1-based, so frame 0 reads "time point 1".
                if (m_model.ActiveSpot.Track.Text.Length > 14)
                    m_activeButton.Text = $"Active: {m_model.ActiveSpot.Track.Text.Substring(0, 11)}... at time point {m_model.ActiveSpot.Frame + 1}";
                else
                    m_activeButton.Text = $"Active: {m_model.ActiveSpot.Track.Text} at time point {m_model.ActiveSpot.Frame + 1}";
            }
            else
            {
                // A missing spot name is filled in once from the model, and an empty string is
                // used when the model has none. Names longer than 29 characters become 26
                // characters plus "...".
                if (m_model.ActiveSpot.Spot.Name == null)
                    m_model.ActiveSpot.Spot.Name = m_model.GetName(m_model.ActiveSpot.Spot.Id) ?? string.Empty;
                if (m_model.ActiveSpot.Spot.Name.Length > 29)
                    m_activeButton.Text = $"Active: {m_model.ActiveSpot.Spot.Name.Substring(0, 26)}...";
                else
                    m_activeButton.Text = "Active: " + m_model.ActiveSpot.Spot.Name;
            }

            // The button can only scroll to an active spot that has a closest section.
            m_activeButton.Enabled = m_model.ActiveSpot?.ClosestSection != null;
        }

        private void handleCanvasMouseLeave(object sender, EventArgs e)
        {
           
        }

        private void handleCanvasMouseClick(object sender, EventArgs e)
        {   
            // Gives the track editor keyboard focus after a click, so number-key shortcuts are
            // enabled and reach it.
            ActiveControl = m_trackEditor;        
        }
        
        /// <summary>
        /// Reacts to any property change on the editor. It sends the editor's current frame to the
        /// viewer only when the two differ, which stops the frame sync from looping with
        /// handleFrameChanged.
        /// </summary>
        private void handleEditorEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewerContext = m_evenAdapter.ViewerContext;
            var stackViewModel = viewerContext?.getStackViewModel();
            if (stackViewModel == null || stackViewModel.getDocument() == null)
                return;

            var tick = stackViewModel.getTick();
            var track = m_trackEditor.Model.CurrentFrame;
            // In this code, track holds the editor's current frame, not a track.
            if (tick != track)
                StackViewModelCommands.SetFrame(viewerContext, track);
        }

        private void onScopeChanged(object sender, ScopeEventArgs e)
        {
            showCurrentDocumentScope();
        }

        private void handleObjectSettingsChanged(object sender, EventArgs e)
        {
            var stackViewModel = m_evenAdapter.ViewerContext?.getStackViewModel();
            // Default object settings are used while no stack view model is available.
            var settings = stackViewModel == null ? ObjectSettingsPreferences.GetDefault() : stackViewModel.ObjectSettings;

            m_model.UpdateSettings(settings);

        }
        #endregion
        #region TimePointHandling
        /// <summary>
        /// Applies a viewer frame change to the editor. The equality check keeps the editor and
        /// viewer from setting each other's frame over and over.
        /// </summary>
        private void handleFrameChanged(object sender, FramePlaneEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                if (m_trackEditor.Model.CurrentFrame != e.Frame)
                {
                    m_trackEditor.Model.CurrentFrame = e.Frame;
                    m_trackEditor.ScrollToFrame(e.Frame);
                }
            });
        }
        #endregion

        #region Viewer Management


        /// <summary>
        /// A newly activated viewer context replaces the dialog's current one.
        /// </summary>
        private void handleViewerContextActivated(ViewerContext viewerContext)
        {
            SetViewerContext(viewerContext);
        }

        /// <summary>
        /// The deactivated context is not compared with the current one. Any deactivation detaches
        /// the dialog.
        /// </summary>
        private void handleViewerContextDeactivated(ViewerContext viewerContext)
        {
            SetViewerContext(null);
        }

        /// <summary>
        /// Reloads the model from the current viewer context, or empties it when there is none.
        /// </summary>
        private void showCurrentDocumentScope()
        {
            var viewerContext = m_evenAdapter.ViewerContext;
            StackViewModel stackViewModel = viewerContext == null ? null : viewerContext.getStackViewModel(); 
            Document document = viewerContext == null ? null : viewerContext.getDocument();
            ObjectViewSettings settings = stackViewModel == null ? ObjectSettingsPreferences.GetDefault() : stackViewModel.ObjectSettings;
            IObjectStyleEngine styleEngine = stackViewModel == null ? null : stackViewModel.ObjectStyles;

            IImage5D current = null;
            if (document != null)
            {
                // Without a stack view model, the document's default image is used as the scope.
                current = stackViewModel != null ? stackViewModel.getScope() : document.ImageContainer.DefaultImage;
            }
            // stackViewModel can be null if the last viewer for the document was closed
            if (stackViewModel != null)
            {
                // The frame is set on the editor before SetDocument loads the new document.
                var plane = (int) stackViewModel.getTick();
                m_trackEditor.Model.CurrentFrame = plane;
                m_trackEditor.ScrollToFrame(plane);
            }
            // Null values for the document and image are passed on when there is no viewer
            // context.
            m_model.SetDocument(document, current, settings, styleEngine);
            if (viewerContext != null)
            {
                var viewSelection = viewerContext.getViewModel().getViewSelection().ToArray();

                // The viewer selection is applied with the push-back handler detached, as in
                // handleDataLoaded.
                m_model.SelectionChanged -= handleTrackEditorSelectionChanged;
                m_model.Selection.SetRange(viewSelection);
                m_model.SelectionChanged += handleTrackEditorSelectionChanged;

                int firstIndexOfAny = m_model.FirstIndexOfAny(viewSelection);
                if (firstIndexOfAny != -1)
                {
                    m_trackEditor.ScrollToTrack(firstIndexOfAny);
                }
            }

            // The filter panel reads from analysis storage or primary storage as the object
            // settings choose. It gets no source when either the context or the document is
            // missing.
            if (viewerContext != null && document != null)
                m_filterSettings.Model.SetSource(document, current, settings.UseAnalysis ? DocumentStorageType.Analysis : DocumentStorageType.Primary);
            else
                m_filterSettings.Model.SetSource(null, null, DocumentStorageType.None);
        }

        #endregion

        #region Grid view

        /// <summary>
        /// Any change to the sort preferences reloads the model data.
        /// </summary>
        private void OnSortingChanged(object sender, PreferencesNodeChangedEventArgs e)
        {
            m_model.ReloadData();
        }

        /// <summary>
        /// Copies the filter panel's selection into the model.
        /// </summary>
        private void OnFreeSpotSelectionChanged(object sender, EventArgs e)
        {
            m_model.FreeSpotSelection = m_filterSettings.Model.Selection;
        }

        /// <summary>
        /// A left click in column 0 works like the number-key shortcut for that row. Any other
        /// mouse button opens a context menu for the spot.
        /// </summary>
        private void m_gridView_CellClick(object sender, GridViewMouseEventArgs e)
        {
            // create a new hack by faking a trackeditor position
            if (!(m_gridView.Model.Items.GetItemAt(e.RowIndex) is ObjectTrackEditorModel.FreeSpotGridViewData spotGridViewData))
                return;

            // Rows whose spot is not in any section of the free-spot track are ignored.
            var itemAsTrackPosition = ExtractTrackEditorPosition(spotGridViewData.Spot);
            if (itemAsTrackPosition == null) 
                return;

            if (e.Button == MouseButtons.Left)
            {
                if (e.ColumnIndex == 0)
                {
                    if (m_model.ActiveSpot != null)
                    {
                        if (m_model.ActiveSpot.Spot == null)
                        {
                            if (m_connectController.CanMove(itemAsTrackPosition, m_model.ActiveSpot))
                            {
                                m_connectController.DoMove(itemAsTrackPosition, m_model.ActiveSpot);
                            }
                        }
                        else if (m_connectController.CanConnect(m_model.ActiveSpot, itemAsTrackPosition))
                        {
                            m_connectController.DoConnect(m_model.ActiveSpot, itemAsTrackPosition);
                        }
                    }
                }
            }
            else
            {
                // A new menu is built on every click, holding only the actions that are possible
                // right now.
                ContextMenuStrip contextMenuStrip1 = new ContextMenuStrip();
                contextMenuStrip1.ShowCheckMargin = false;
                contextMenuStrip1.ShowImageMargin = true;

                // Creating a new track from the spot is always offered.
                contextMenuStrip1.Items.Add("Create new track from spot", null, (s, a) =>
                {
                    m_connectController.DoCreateTrackFromFreeSpot(itemAsTrackPosition);
                });

                if (m_model.ActiveSpot != null)
                {
                    if (m_model.ActiveSpot.Spot == null)
                    {
                        if (m_connectController.CanMove(itemAsTrackPosition, m_model.ActiveSpot))
                        {
                            // A "-" item is added as a separator.
                            contextMenuStrip1.Items.Add("-");
                            contextMenuStrip1.Items.Add("Insert spot at location", Properties.Resources.move_button_icon_16, (s, a) =>
                            {
                                // The menu actions read m_model.ActiveSpot when they are clicked,
                                // not when the menu was built.
                                m_connectController.DoMove(itemAsTrackPosition, m_model.ActiveSpot);
                            });
                        }
                    }
                    else
                    {
                        // Offered only when the active spot holds a spot. The menu can then
                        // include Connect, Split and connect, or both.
                        if (m_connectController.CanConnect(m_model.ActiveSpot, itemAsTrackPosition) || m_connectController.CanSplitAndConnect(m_model.ActiveSpot, itemAsTrackPosition))
                        {
                            bool canConnect = m_connectController.CanConnect(m_model.ActiveSpot, itemAsTrackPosition);
                            bool canSplitAndConnect = m_connectController.CanSplitAndConnect(m_model.ActiveSpot, itemAsTrackPosition);
                            if(canConnect || canSplitAndConnect)
                                contextMenuStrip1.Items.Add("-");

                            if (canConnect)
                            {
                                contextMenuStrip1.Items.Add("Connect spots", Properties.Resources.connect_button_icon_16, (s, a) =>
                                {
                                    m_connectController.DoConnect(m_model.ActiveSpot, itemAsTrackPosition);
                                });
                            }

                            if (canSplitAndConnect)
                            {
                                contextMenuStrip1.Items.Add("Split and connect spots", Properties.Resources.split_and_connect_button_icon_16, (s, a) =>
                                {
                                    m_connectController.DoSplitAndConnect(m_model.ActiveSpot, itemAsTrackPosition);
                                });
                            }
                        }
                    }
                }

                // Shown at the mouse position within the grid.
                contextMenuStrip1.Show(m_gridView, e.Location);
            }
        }

        private void m_gridView_CellDoubleClick(object sender, GridViewMouseEventArgs e)
        {
            if (!(m_gridView.Model.Items.GetItemAt(e.RowIndex) is ObjectTrackEditorModel.FreeSpotGridViewData spotGridViewData))
                return;
            // Double-clicking a row jumps to that spot's object in the viewer.
            JumpToObject.Run(m_connectController.ViewerContext, spotGridViewData.Spot.Id, false, "trackEditor");
        }

        /// <summary>
        /// Treats a free spot as a position on the model's free-spot track, so the connect
        /// controller can handle it like any other track position. The section found is used as
        /// both Section and ClosestSection.
        /// </summary>
        private TrackEditorPosition ExtractTrackEditorPosition(Spot spot)
        {
            // Null when no section of the free-spot track contains the spot.
            var section = m_model.FreeSpotTrack.Sections.FirstOrDefault(sect => sect.Spots.Contains(spot));
            if (section == null)
                return null;

            return new TrackEditorPosition()
            {
                Track = m_model.FreeSpotTrack,
                Section = section,
                ClosestSection = section,
                Spot = spot,
                Frame = spot.Frame
            };
        }

        private void m_freeSpotsButton_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args)
        {
            // The free-spot panel is shown only while the toggle's single segment is selected.
            m_splitContainer.Panel2Collapsed = m_freeSpotsButton.SelectedIndex != 0;
        }

        /// <summary>
        /// Maps segment 0, 1 and 2 to the Linear, Lineage and Free modes. Any other index leaves
        /// the mode unchanged.
        /// </summary>
        private void m_editMode_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args)
        {
            switch (m_editSelection.SelectedIndex)
            {
                case 0:
                    m_connectController.EditMode = ConnectController.TrackEditMode.Linear;
                    break;
                case 1:
                    m_connectController.EditMode = ConnectController.TrackEditMode.Lineage;
                    break;
                case 2:
                    m_connectController.EditMode = ConnectController.TrackEditMode.Free;
                    break;
            }
            // Notifies the model that its items changed after the mode switch, so the views that
            // read them are refreshed.
            m_model.NotifyItemsChanged();
        }
        private void m_trackViewMode_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args)
        {
            // Segment 0 (Single) sets VerticalSplit to 0 and any other segment (Split) sets it to
            // 0.5. The editor's layout is then run again so the new split takes effect.
            if (m_trackViewMode.SelectedIndex == 0)
            {
                m_trackEditor.Properties.VerticalSplit = 0f;
                
            }
            else {
                m_trackEditor.Properties.VerticalSplit = .5f;
                
            }
            m_trackEditor.PerformLayout();
            m_trackEditor.Invalidate(true);
        }
        /// <summary>
        /// Scrolls to the first track or spot in the model that matches the viewer's current
        /// selection. Nothing happens when there is no match or no viewer context.
        /// </summary>
        private void m_gotoButton_Click(object sender, EventArgs e)
        {
            var viewerContext = m_evenAdapter.ViewerContext;
            if (viewerContext != null)
            {
                var viewSelection = viewerContext.getViewModel().getViewSelection().ToSet();
                TrackEditorPosition position = m_model.FirstPositionOfTrackOrSpot(viewSelection);
                if (position != null)
                {
                    m_trackEditor.ScrollToTrackPosition(position);
                }
            }
        }

        private void m_activeButton_Click(object sender, EventArgs e)
        {
            // A TrackEditorPosition without a track cannot be scrolled to.
            if (m_model.ActiveSpot?.Track != null)
            {
                m_trackEditor.ScrollToTrackPosition(m_model.ActiveSpot);
            }
 
        }
        /// <summary>
        /// Shows the warning whenever a paint finds multiple center types. The warning is hidden
        /// only by a data load or by confirming the warning dialog.
        /// </summary>
        private void handleCanvasPaint(object sender, PaintEventArgs e)
        {
            if(!m_model.MultipleCenterTypesDetected())
                return;

            m_multipleCenterTypesWarning.Visible = true;

        }

        private void m_multipleCenterTypesWarning_Click(object sender, EventArgs e)
        {
            // Passes the image's channel count to the dialog, or 0 when no image is loaded.
            using (WarnMultipleCenterTypesDialog dialog = new WarnMultipleCenterTypesDialog(m_model.Image==null?0:m_model.Image.Bounds.SizeC))
            {
                var result = dialog.ShowDialog(this);
                // Cancelling the dialog leaves the center calculation and the warning as they are.
                if (result != DialogResult.OK) return;

                m_model.SetCenterCalculation(dialog.CenterType, dialog.CenterChannel);
                // Stores the chosen center type and channel, then recalculates the centers with
                // them.
                m_model.RefreshCenterCalculation();
                m_multipleCenterTypesWarning.Visible = false;

            }
            
        }

        #endregion

        /// <summary>
        /// Releases the components container, which is null unless a component was added to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            BrowserControls.BrowserToolStrip toolstrip;
            BrowserControls.PlainColorToolStrip header;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectTrackEditorDialog));
            calnera.gridview.GridViewRowSelection gridViewRowSelection1 = new calnera.gridview.GridViewRowSelection();
            BrowserControls.SegmentedControl.Segment segment1 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment2 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment3 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment4 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment5 = new BrowserControls.SegmentedControl.Segment();
            BrowserControls.SegmentedControl.Segment segment6 = new BrowserControls.SegmentedControl.Segment();
            this.m_trackEditor = new calnera.trackeditor.TrackEditorControl();
            this.m_pinWindowButton = new BrowserControls.ToolStripPinButton();
            toolstrip = new BrowserControls.BrowserToolStrip();
            header = new BrowserControls.PlainColorToolStrip();
            this.m_filterLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_gridView = new calnera.gridview.GridView();
            this.m_splitContainer = new System.Windows.Forms.SplitContainer();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.m_gotoButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_activeButton = new System.Windows.Forms.ToolStripButton();
            this.m_multipleCenterTypesWarning = new System.Windows.Forms.ToolStripLabel();
            this.m_freeSpotsContainer = new System.Windows.Forms.SplitContainer();
            this.m_editSelection = new BrowserControls.SegmentedControl.SegmentedControl();
            this.panel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_trackViewMode = new BrowserControls.SegmentedControl.SegmentedControl();
            this.m_freeSpotsButton = new calnera.objectstoreui.dialog.ToggleSegmentedControl();
            this.toolstripSeparator = new System.Windows.Forms.Panel();
            toolstrip.SuspendLayout();
            header.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_splitContainer)).BeginInit();
            this.m_splitContainer.Panel1.SuspendLayout();
            this.m_splitContainer.Panel2.SuspendLayout();
            this.m_splitContainer.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_freeSpotsContainer)).BeginInit();
            this.m_freeSpotsContainer.Panel2.SuspendLayout();
            this.m_freeSpotsContainer.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_trackEditor
            // 
            this.m_trackEditor.BackColor = System.Drawing.SystemColors.Window;
            this.m_trackEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_trackEditor.Location = new System.Drawing.Point(0, 26);
            this.m_trackEditor.Name = "m_trackEditor";
            this.m_trackEditor.Size = new System.Drawing.Size(642, 411);
            this.m_trackEditor.TabIndex = 0;
            // 
            // m_pinWindowButton
            // 
            this.m_pinWindowButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_pinWindowButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_pinWindowButton.Name = "m_pinWindowButton";
            this.m_pinWindowButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.m_pinWindowButton.Size = new System.Drawing.Size(23, 22);
            this.m_pinWindowButton.Text = "Float on top";
            this.m_pinWindowButton.Click += new System.EventHandler(this.handlePinWindowClick);
            // 
            // toolstrip
            // 
            toolstrip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
            toolstrip.BackColor = System.Drawing.SystemColors.Control;
            toolstrip.Dock = System.Windows.Forms.DockStyle.None;
            toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_pinWindowButton});
            toolstrip.Location = new System.Drawing.Point(873, 0);
            toolstrip.Name = "toolstrip";
            toolstrip.Size = new System.Drawing.Size(26, 25);
            toolstrip.TabIndex = 4;
            toolstrip.Text = "browserToolStrip1";
            // 
            // header
            // 
            header.BackColor = System.Drawing.SystemColors.ScrollBar;
            header.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            header.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_filterLabel});
            header.Location = new System.Drawing.Point(0, 0);
            header.Name = "header";
            header.Padding = new System.Windows.Forms.Padding(3, 0, 1, 0);
            header.Size = new System.Drawing.Size(249, 25);
            header.TabIndex = 7;
            // 
            // m_filterLabel
            // 
            this.m_filterLabel.Name = "m_filterLabel";
            this.m_filterLabel.Size = new System.Drawing.Size(167, 22);
            this.m_filterLabel.Text = "Free spots (current time point)";
            // 
            // m_gridView
            // 
            this.m_gridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_gridView.Location = new System.Drawing.Point(0, 25);
            this.m_gridView.MinimumSize = new System.Drawing.Size(232, 0);
            this.m_gridView.Name = "m_gridView";
            this.m_gridView.Selection = gridViewRowSelection1;
            this.m_gridView.Size = new System.Drawing.Size(249, 196);
            this.m_gridView.TabIndex = 6;
            this.m_gridView.CellClick += new System.EventHandler<calnera.gridview.GridViewMouseEventArgs>(this.m_gridView_CellClick);
            this.m_gridView.CellDoubleClick += new System.EventHandler<calnera.gridview.GridViewMouseEventArgs>(this.m_gridView_CellDoubleClick);
            // 
            // m_splitContainer
            // 
            this.m_splitContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.m_splitContainer.Location = new System.Drawing.Point(0, 34);
            this.m_splitContainer.Name = "m_splitContainer";
            // 
            // m_splitContainer.Panel1
            // 
            this.m_splitContainer.Panel1.Controls.Add(this.m_trackEditor);
            this.m_splitContainer.Panel1.Controls.Add(this.toolstripSeparator);
            this.m_splitContainer.Panel1.Controls.Add(this.toolStrip1);
            // 
            // m_splitContainer.Panel2
            // 
            this.m_splitContainer.Panel2.Controls.Add(this.m_freeSpotsContainer);
            this.m_splitContainer.Panel2MinSize = 250;
            this.m_splitContainer.Size = new System.Drawing.Size(899, 439);
            this.m_splitContainer.SplitterDistance = 644;
            this.m_splitContainer.TabIndex = 7;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_gotoButton,
            this.toolStripSeparator1,
            this.m_activeButton,
            this.m_multipleCenterTypesWarning});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(642, 25);
            this.toolStrip1.TabIndex = 4;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // m_gotoButton
            // 
            this.m_gotoButton.Image = global::calnera.objecttrackeditor.Properties.Resources.GotoRow_16x;
            this.m_gotoButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_gotoButton.Name = "m_gotoButton";
            this.m_gotoButton.Size = new System.Drawing.Size(58, 22);
            this.m_gotoButton.Text = "Go To";
            this.m_gotoButton.ToolTipText = "Go to selected object";
            this.m_gotoButton.Click += new System.EventHandler(this.m_gotoButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // m_activeButton
            // 
            this.m_activeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.m_activeButton.Image = ((System.Drawing.Image)(resources.GetObject("m_activeButton.Image")));
            this.m_activeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_activeButton.Name = "m_activeButton";
            this.m_activeButton.Size = new System.Drawing.Size(77, 22);
            this.m_activeButton.Text = "Active: none";
            this.m_activeButton.ToolTipText = "Go to active spot";
            this.m_activeButton.Click += new System.EventHandler(this.m_activeButton_Click);
            // 
            // m_multipleCenterTypesWarning
            // 
            this.m_multipleCenterTypesWarning.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_multipleCenterTypesWarning.Image = global::TeltaTec.Resources.Images16.Warning;
            this.m_multipleCenterTypesWarning.IsLink = true;
            this.m_multipleCenterTypesWarning.Name = "m_multipleCenterTypesWarning";
            this.m_multipleCenterTypesWarning.Size = new System.Drawing.Size(183, 22);
            this.m_multipleCenterTypesWarning.Text = "Multiple center types detected";
            this.m_multipleCenterTypesWarning.Visible = false;
            this.m_multipleCenterTypesWarning.Click += new System.EventHandler(this.m_multipleCenterTypesWarning_Click);
            // 
            // m_freeSpotsContainer
            // 
            this.m_freeSpotsContainer.BackColor = System.Drawing.SystemColors.Control;
            this.m_freeSpotsContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_freeSpotsContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_freeSpotsContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.m_freeSpotsContainer.Location = new System.Drawing.Point(0, 0);
            this.m_freeSpotsContainer.Name = "m_freeSpotsContainer";
            this.m_freeSpotsContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.m_freeSpotsContainer.Panel1MinSize = 212;
            // 
            // m_freeSpotsContainer.Panel2
            // 
            this.m_freeSpotsContainer.Panel2.Controls.Add(this.m_gridView);
            this.m_freeSpotsContainer.Panel2.Controls.Add(header);
            this.m_freeSpotsContainer.Size = new System.Drawing.Size(251, 439);
            this.m_freeSpotsContainer.SplitterDistance = 212;
            this.m_freeSpotsContainer.TabIndex = 9;
            // 
            // m_editSelection
            // 
            this.m_editSelection.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_editSelection.BorderSpacing = 6;
            this.m_editSelection.BorderStyle = BrowserControls.SegmentedControl.SegmentBorderStyle.Rounded;
            this.m_editSelection.ImageMargins = new System.Windows.Forms.Padding(4);
            this.m_editSelection.Location = new System.Drawing.Point(343, 3);
            this.m_editSelection.Name = "m_editSelection";
            segment1.Image = global::calnera.objecttrackeditor.Properties.Resources.linear_track_icon_16;
            segment1.Label = "Linear";
            segment1.Width = 70;
            segment2.Image = global::calnera.objecttrackeditor.Properties.Resources.lineage_track_icon_16;
            segment2.Label = "Lineage";
            segment2.Width = 75;
            segment3.Image = global::calnera.objecttrackeditor.Properties.Resources.free_track_icon_16;
            segment3.Label = "Free";
            segment3.Width = 62;
            this.m_editSelection.Segments.Add(segment1);
            this.m_editSelection.Segments.Add(segment2);
            this.m_editSelection.Segments.Add(segment3);
            this.m_editSelection.SelectedIndex = 2;
            this.m_editSelection.Size = new System.Drawing.Size(225, 28);
            this.m_editSelection.TabIndex = 8;
            this.m_editSelection.Text = "segmentedControl1";
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.ColumnCount = 4;
            this.panel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.panel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.panel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.panel1.Controls.Add(this.m_trackViewMode, 0, 0);
            this.panel1.Controls.Add(this.m_freeSpotsButton, 2, 0);
            this.panel1.Controls.Add(this.m_editSelection, 1, 0);
            this.panel1.Controls.Add(toolstrip, 3, 0);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.RowCount = 1;
            this.panel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.panel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
            this.panel1.Size = new System.Drawing.Size(899, 34);
            this.panel1.TabIndex = 9;
            // 
            // m_trackViewMode
            // 
            this.m_trackViewMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_trackViewMode.BorderStyle = BrowserControls.SegmentedControl.SegmentBorderStyle.Rounded;
            this.m_trackViewMode.ImageMargins = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.m_trackViewMode.Location = new System.Drawing.Point(3, 3);
            this.m_trackViewMode.Name = "m_trackViewMode";
            segment4.Image = global::calnera.objecttrackeditor.Properties.Resources.FlatList_16x;
            segment4.Label = "Single";
            segment4.Width = 64;
            segment5.Image = global::calnera.objecttrackeditor.Properties.Resources.SplitScreenHorizontal_16x;
            segment5.Label = "Split";
            segment5.Width = 64;
            this.m_trackViewMode.Segments.Add(segment4);
            this.m_trackViewMode.Segments.Add(segment5);
            this.m_trackViewMode.SelectedIndex = 0;
            this.m_trackViewMode.Size = new System.Drawing.Size(139, 28);
            this.m_trackViewMode.TabIndex = 9;
            this.m_trackViewMode.Text = "segmentedControl2";
            this.m_trackViewMode.SelectionChanged += new BrowserControls.SegmentedControl.SelectionChangedEventHandler(this.m_trackViewMode_SelectionChanged);
            // 
            // m_freeSpotsButton
            // 
            this.m_freeSpotsButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_freeSpotsButton.BorderSpacing = 6;
            this.m_freeSpotsButton.BorderStyle = BrowserControls.SegmentedControl.SegmentBorderStyle.Rounded;
            this.m_freeSpotsButton.ImageMargins = new System.Windows.Forms.Padding(4);
            this.m_freeSpotsButton.Location = new System.Drawing.Point(769, 3);
            this.m_freeSpotsButton.Name = "m_freeSpotsButton";
            segment6.Image = global::calnera.objecttrackeditor.Properties.Resources.free_spots_icon_16;
            segment6.Label = "Free Spots";
            segment6.Width = 100;
            this.m_freeSpotsButton.Segments.Add(segment6);
            this.m_freeSpotsButton.SelectedIndex = 0;
            this.m_freeSpotsButton.Size = new System.Drawing.Size(101, 28);
            this.m_freeSpotsButton.TabIndex = 10;
            this.m_freeSpotsButton.Text = "toggleSegmentedControl1";
            this.m_freeSpotsButton.SelectionChanged += new BrowserControls.SegmentedControl.SelectionChangedEventHandler(this.m_freeSpotsButton_SelectionChanged);
            // 
            // toolstripSeparator
            // 
            this.toolstripSeparator.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.toolstripSeparator.Dock = System.Windows.Forms.DockStyle.Top;
            this.toolstripSeparator.Location = new System.Drawing.Point(0, 25);
            this.toolstripSeparator.Name = "toolstripSeparator";
            this.toolstripSeparator.Size = new System.Drawing.Size(642, 1);
            this.toolstripSeparator.TabIndex = 4;
            // 
            // ObjectTrackEditorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(899, 473);
            this.Controls.Add(this.m_splitContainer);
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(560, 512);
            this.Name = "ObjectTrackEditorDialog";
            this.Text = "Track Editor";
            toolstrip.ResumeLayout(false);
            toolstrip.PerformLayout();
            header.ResumeLayout(false);
            header.PerformLayout();
            this.m_splitContainer.Panel1.ResumeLayout(false);
            this.m_splitContainer.Panel1.PerformLayout();
            this.m_splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_splitContainer)).EndInit();
            this.m_splitContainer.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.m_freeSpotsContainer.Panel2.ResumeLayout(false);
            this.m_freeSpotsContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_freeSpotsContainer)).EndInit();
            this.m_freeSpotsContainer.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private calnera.trackeditor.TrackEditorControl m_trackEditor;
        private ToolStripPinButton m_pinWindowButton;
        /// <summary>
        /// The free-spot grid. Its rows are ObjectTrackEditorModel.FreeSpotGridViewData items, and
        /// the number-key shortcuts index into it.
        /// </summary>
        private calnera.gridview.GridView m_gridView;
        private SplitContainer m_splitContainer;
        /// <summary>
        /// The edit-mode control, whose segment index matches ConnectController.TrackEditMode in
        /// the order Linear, Lineage, Free.
        /// </summary>
        private BrowserControls.SegmentedControl.SegmentedControl m_editSelection;
        private TableLayoutPanel panel1;
        /// <summary>
        /// Collapses or shows the free-spot side panel.
        /// </summary>
        private ToggleSegmentedControl m_freeSpotsButton;
        private BrowserControls.SegmentedControl.SegmentedControl m_trackViewMode;
        private ToolStripLabel m_filterLabel;
        /// <summary>
        /// Holds the filter settings in Panel1 and the free-spot grid in Panel2. It is also part of
        /// the focus chain checked by CanUseModificationShortCuts.
        /// </summary>
        private SplitContainer m_freeSpotsContainer;
        private ToolStrip toolStrip1;
        private ToolStripButton m_gotoButton;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton m_activeButton;
        /// <summary>
        /// Made visible by handleCanvasPaint and hidden by handleDataLoaded or after the
        /// center-type dialog is confirmed.
        /// </summary>
        private ToolStripLabel m_multipleCenterTypesWarning;
        private System.Windows.Forms.Panel toolstripSeparator;
    }
}
