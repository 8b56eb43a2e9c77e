/*
 * Connects the viewer model to a preview box. The constructor builds the box, a transformation
 * interactor and a box interactor that wraps it. It then subscribes to the box's bounds events and
 * to document, tool, clipping-settings and pixel-size changes. Enabling the box initializes it,
 * activates the default tool and installs the box interactor; disabling hides it and restores the
 * selection interactor. Document, pixel-size and clipping changes clear the box and reapply that
 * state, and the box's bounds events are re-raised as the adapter's own.
 */
using System;
using System.ComponentModel;

using calnera.browser;
using calnera.objectstore.geometry;
using calnera.eveviewer.preview.gui;
using SharpDX;
using calnera.eve.model;
using calnera.logging;
using calnera.eve;
using calnera.eveviewer.tools;

namespace calnera.eveviewer.preview {
    /// <summary>
    /// Class taking of communication between viewer and preview box
    /// </summary>
    class PreviewBoxAdapter {

        private EveViewerModel eveViewModel;
        private PreviewBox previewBox;
        private PreviewBoxInteractor previewBoxInteractor;
        /// <summary>
        /// Receives every input the box interactor forwards, so ordinary view interaction keeps
        /// working alongside the box.
        /// </summary>
        private ExtendedTransformationInteractor transformationInteractor;

        /// <summary>
        /// State of the preview box (enabled or disabled)
        /// </summary>
        private bool isPreviewBoxEnabled;

        public PreviewBoxAdapter(EveViewerModel eveViewModel) {
            this.eveViewModel = eveViewModel;

            // init preview box itself
            previewBox = new PreviewBox(this.eveViewModel);

            // initialize interactor
            transformationInteractor = new ExtendedTransformationInteractor(eveViewModel, true);
            // The button mapping is set before the box interactor wraps this interactor.
            transformationInteractor.CurrentButtonMapping = InteractionProfile.Tool;
            previewBoxInteractor = new PreviewBoxInteractor(previewBox, transformationInteractor);

            // add event handlers for state change
            previewBox.BoundsChanged +=new EventHandler(PreviewBox_BoundsChanged);
            previewBox.BoundsChanging +=new EventHandler(PreviewBox_BoundsChanging);
            eveViewModel.ViewerContext.DocumentChanged += new DocumentChangedEventHandler(ViewerContext_DocumentChanged);
            eveViewModel.ViewerContext.ToolChanged += ViewerContext_ToolChanged;
            ClippingSettingsModel clippingSettings = eveViewModel.GetAdapter<ClippingSettingsModel>();
            // Without a clipping settings model, clipping changes never reach the box.
            if (clippingSettings != null) {
                clippingSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ClippingSettingsAdapterOnPropertyChanged);
            }
            Document doc = eveViewModel.getDocument();
            // Only the current document is subscribed here; later documents are subscribed in
            // ViewerContext_DocumentChanged.
            if (doc != null) {
                doc.PixelSizeChanged += PreviewBoxAdapter_PixelSizeChanged;
            }
        }

        /// <summary>
        /// Event for changed bounds
        /// </summary>
        public event EventHandler BoundsChanged;

        /// <summary>
        /// Event for changing bounds
        /// </summary>
        public event EventHandler BoundsChanging;

        /// <summary>
        /// Gets or sets state of the preview box (enabled or disabled)
        /// </summary>
        public bool IsPreviewBoxEnabled
        {
            get { return isPreviewBoxEnabled; }
            set
            {
                // Only a real change triggers an update, so assigning the same value again does
                // not reinitialize the box or reset the tool.
                if (isPreviewBoxEnabled != value)
                {
                    isPreviewBoxEnabled = value;
                    UpdatePreviewBoxState();
                }
            }
        }

        /// <summary>
        /// Get or set the maximum bounds of the preview box
        /// </summary>
        public GeometryBounds PreviewBoxMaxBounds
        {
            get
            {
                return this.previewBox.GetMaxBounds();
            }
            set
            {
                this.previewBox.SetMaxBounds(value);
            }
        }

        /// <summary>
        /// Get or set the current bounds of the preview box
        /// </summary>
        public GeometryBounds PreviewBoxBounds
        {
            get
            {
                return this.previewBox.GetBounds();
            }
            set
            {
                this.previewBox.SetBounds(value);
            }
        }

        /// <summary>
        /// Clears event handlers
        /// </summary>
        public void Cleanup()
        {
            // Handlers come off the current document and clipping model. A newly created delegate
            // removes the earlier one, because delegates compare by target and method.
            if (this.eveViewModel != null)
            {
                this.eveViewModel.ViewerContext.DocumentChanged -= this.ViewerContext_DocumentChanged;
                this.eveViewModel.ViewerContext.ToolChanged -= this.ViewerContext_ToolChanged;
                ClippingSettingsModel adapter = this.eveViewModel.GetAdapter<ClippingSettingsModel>();
                if (adapter != null)
                {
                    adapter.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.ClippingSettingsAdapterOnPropertyChanged);
                }
                Document doc = this.eveViewModel.getDocument();
                if (doc != null)
                {
                    doc.PixelSizeChanged -= this.PreviewBoxAdapter_PixelSizeChanged;
                }
            }
        }

        private void PreviewBoxAdapter_PixelSizeChanged(object sender, ScopeEventArgs e)
        {
            // Clears the box first; when enabled, UpdatePreviewBoxState rebuilds it through
            // InitializeBox.
            previewBox.Cleanup();
            UpdatePreviewBoxState();
        }

        private void ClippingSettingsAdapterOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.previewBox.Cleanup();
            this.UpdatePreviewBoxState();
            // Unlike a pixel-size change, a clipping change also raises BoundsChanged so listeners
            // re-read the bounds.
            this.BoundsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ViewerContext_ToolChanged(string id)
        {
            // The box accepts interaction only under the selection tool; other tools disable it
            // but leave its visibility unchanged.
            this.previewBox.IsEnabled = id == "eveviewer.interactor.selection";
            // When the selection tool returns with the box switched on, the box interactor is
            // reinstalled and given the active tool, which it needs for cursors.
            if (this.IsPreviewBoxEnabled && this.previewBox.IsEnabled) {
                this.eveViewModel.SetActiveInteractor(this.previewBoxInteractor);
                this.previewBoxInteractor.CurrentTool = BrowserUI.ToolManager.getActiveTool();
            }
        }

        private void ViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            previewBox.Cleanup();
            // Moves the pixel-size subscription from the old document to the new one, so only the
            // current document's changes reach this adapter.
            Document doc = args.OldDocument;
            if (doc != null)
            {
                doc.PixelSizeChanged -= this.PreviewBoxAdapter_PixelSizeChanged;
            }
            doc = args.NewDocument;
            if (doc != null)
            {
                doc.PixelSizeChanged += this.PreviewBoxAdapter_PixelSizeChanged;
            }
            UpdatePreviewBoxState();
        }

        private void UpdatePreviewBoxState() {
            if (this.eveViewModel == null || this.previewBoxInteractor == null) {
                return;
            }

            if (IsPreviewBoxEnabled) {
                this.previewBox.InitializeBox();
                // The default tool is activated before the interactor is installed, so the tool
                // read back below is the one now active.
                BrowserUI.ToolManager.activateDefaultTool();
                eveViewModel.SetActiveInteractor(this.previewBoxInteractor);
                this.previewBoxInteractor.CurrentTool = BrowserUI.ToolManager.getActiveTool();

                this.previewBox.IsEnabled = true;
                this.previewBox.IsVisible = true;
            } else {
                // Restores the selection interactor only if the box interactor is still active,
                // leaving any interactor set elsewhere in place.
                if (this.eveViewModel.EveCore.ActiveInteractor == this.previewBoxInteractor) {
                    this.eveViewModel.SetActiveInteractor(this.eveViewModel.SelectionInteractor);
                }
                // Disabling hides the box but leaves its IsEnabled flag as it was.
                this.previewBox.IsVisible = false;
            }
        }

        private void PreviewBox_BoundsChanging(object sender, EventArgs e) {
            this.BoundsChanging?.Invoke(this, EventArgs.Empty);
        }

        private void PreviewBox_BoundsChanged(object sender, EventArgs e) {
            this.BoundsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Refresh() {
            // Marks all scene geometry dirty and raises a rendering change so the view redraws.
            eveViewModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            eveViewModel.InternalModel.RaiseModelChanges(EveModelChanges.RelevantForRendering);
        }
    }
}
