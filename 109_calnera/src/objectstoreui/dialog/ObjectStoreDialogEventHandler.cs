/*
 * Keeps the dialog's two object data sources and grids in step with a viewer context and its
 * document. Setting ViewerContext moves the event subscriptions from the old context to the new
 * one and rebinds the document. It then replays the current stack state, all inside a
 * BeginUpdate/EndUpdate bracket on both sources. Event handlers hand their work to the UI through
 * BrowserUI.RunUI or RunAsync. Changes that affect only some columns go through UpdateViewModel,
 * with a predicate that picks the affected feature columns.
 */
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.visionui;
using calnera.objectstore;
using calnera.objectstoreui.data;
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using calnera.browser.image;
using calnera.objectstore.styles;
using calnera.objectstore.features;

namespace calnera.objectstoreui.dialog
{
    /// <summary>
    /// Handles events, create a link between <see cref="ViewerContext"/> and it's document, to it's events.
    /// </summary>
    class ObjectStoreDialogEventHandler
    {
        private ViewerContext m_viewerContext;
        private ObjectStoreDialogViewModel m_viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectStoreDialogEventHandler"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public ObjectStoreDialogEventHandler(ObjectStoreDialogViewModel viewModel)
        {
            // Both grids' selection models report to the same handler, which tells them apart by
            // comparing sender.
            m_viewModel = viewModel;

            // listen to the selection changes!
            m_viewModel.ViewModel1.SelectionModel.Changed += this.handleSelectionChanged;
            m_viewModel.ViewModel2.SelectionModel.Changed += this.handleSelectionChanged;
        }

        /// <summary>
        /// Gets or sets the viewer context.
        /// </summary>
        /// <value>
        /// The viewer context.
        /// </value>
        public ViewerContext ViewerContext
        {
            get { return m_viewerContext; }
            set
            {
                // Every handler, including the one on the static ObjectStyleDefaults.Changed
                // event, is removed from the old context before switching. Without this, handlers
                // would keep firing for the old context and would be registered twice on the
                // static event.
                if (m_viewerContext != null)
                {
                    m_viewerContext.DocumentChanged -= this.handleDocumentChanged;
                    m_viewerContext.ObjectSettingsChanged -= this.handleObjectSettingsChanged;
                    m_viewerContext.ScopeChanged -= this.handleScopeChanged;
                    m_viewerContext.PlaneChanged -= this.handlePlaneChanged;
                    m_viewerContext.FrameChanged -= this.handleFrameChanged;
                    m_viewerContext.ViewerTypeChanged -= this.handleViewerTypeChanged;
                    m_viewerContext.ObjectStylesChanged -= this.handleObjectStylesChanged;
                    ObjectStyleDefaults.Changed -= this.handleObjectStylesChanged;
                }

                m_viewerContext = value;

                if (m_viewerContext != null)
                {
                    m_viewerContext.DocumentChanged += this.handleDocumentChanged;
                    m_viewerContext.ObjectSettingsChanged += this.handleObjectSettingsChanged;
                    m_viewerContext.ScopeChanged += this.handleScopeChanged;
                    m_viewerContext.PlaneChanged += this.handlePlaneChanged;
                    m_viewerContext.FrameChanged += this.handleFrameChanged;
                    m_viewerContext.ViewerTypeChanged += this.handleViewerTypeChanged;
                    m_viewerContext.ObjectStylesChanged += this.handleObjectStylesChanged;
                    ObjectStyleDefaults.Changed += this.handleObjectStylesChanged;
                }

                // The bracket groups the document rebind and the replayed state changes below into
                // one update per source.
                m_viewModel.Data1.Source.BeginUpdate();
                m_viewModel.Data2.Source.BeginUpdate();

                // A null context gives a null document, which detaches the old document's handlers
                // and clears both sources.
                var document = m_viewerContext?.getDocument();
                this.SetDocumentScope(document, null);

                // The current stack state is fed to the handlers as if the events had fired, with
                // sender null, so the grids match the new context at once.
                if (m_viewerContext?.getStackViewModel() != null)
                {
                    handleObjectSettingsChanged(null, EventArgs.Empty);
                    handleScopeChanged(null, new ScopeEventArgs(m_viewerContext.getStackViewModel().getScope()));
                    handlePlaneChanged(null, new FramePlaneEventArgs((int)m_viewerContext.getStackViewModel().getTick(), (int)m_viewerContext.getStackViewModel().getPlane()));
                    handleFrameChanged(null, new FramePlaneEventArgs((int)m_viewerContext.getStackViewModel().getTick(), (int)m_viewerContext.getStackViewModel().getPlane()));
                }

                m_viewModel.Data1.Source.EndUpdate();
                m_viewModel.Data2.Source.EndUpdate();
            }
        }

        /// <summary>
        /// Handles the document changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DocumentChangedEventArgs"/> instance containing the event data.</param>
        private void handleDocumentChanged(ViewModel sender, DocumentChangedEventArgs e)
        {
            // The new scope comes from the sender cast to StackViewModel, not from the event
            // arguments.
            var imageScope = (sender as StackViewModel).getScope();
            BrowserUI.RunUI(SetDocumentScope, e.NewDocument, imageScope);
        }

        private void handlePixelSizeChanged(object sender, ScopeEventArgs e)
        {
            // Only columns whose feature needs geometry, or that depend on the object style, are
            // refreshed after a pixel size change.
            Func<FeatureColumn, bool> columnNeedsUpdate = (col) => col.Feature.GetRequiredParts().HasFlag(ObjectParts.Geometry)
                                                                || IsObjectStyleFeature(col);
            BrowserUI.RunUI(this.UpdateViewModel, columnNeedsUpdate);
        }


        private void handleScopeChanged(object sender, ScopeEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                // Only Data1's image is compared, but both sources are set to the same image, so
                // they stay aligned.
                if(m_viewModel.Data1.Source.Image != e.Image)
                {
                    m_viewModel.Data1.Source.SetSource(e.Image);
                    m_viewModel.Data2.Source.SetSource(e.Image);
                }
            });
        }

        /// <summary>
        /// A viewer type change goes through the same path as a change of object settings.
        /// </summary>
        private void handleViewerTypeChanged(object sender, EventArgs e)
        {
            this.handleObjectSettingsChanged(sender, e);
        }

        private void handleObjectSettingsChanged(object sender, EventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                var stackViewModel = m_viewerContext?.getStackViewModel();
                // With no stack view model, the storage type falls back to Raw and nothing else is
                // updated.
                if (stackViewModel == null)
                {
                    m_viewModel.StorageType = DocumentStorageType.Raw;
                    return;
                }

                var options = stackViewModel.ObjectSettings;

                var storageType = options.UseAnalysis ? DocumentStorageType.Analysis : DocumentStorageType.Objects;
                if (m_viewModel.StorageType != storageType)
                {
                    m_viewModel.StorageType = storageType;
                }

                if (m_viewModel.ViewMode != options.FilterMode)
                {
                    m_viewModel.ViewMode = options.FilterMode;
                }

                var params1 = options.Primary;
                var params2 = options.Secondary;

                // Grid 1 takes the Primary parameters and grid 2 the Secondary ones.
                m_viewModel.Data1.Source.UpdateSelection(sel => sel.UpdateFromSettings(stackViewModel, params1));
                m_viewModel.Data2.Source.UpdateSelection(sel => sel.UpdateFromSettings(stackViewModel, params2));

                m_viewModel.Controller1.FilterModel.ShowOnlySelected = options.ShowOnlySelected;
                m_viewModel.Controller2.FilterModel.ShowOnlySelected = options.ShowOnlySelected;

                return;
            });
        }

        private void handleSelectionChanged(object sender, EventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                var model1 = m_viewModel.ViewModel1;
                // A summary is refreshed only for the grid whose own selection model raised the
                // event, and only while that summary is enabled and restricted to the selection.
                if (sender == model1.SelectionModel && model1.SummaryModel.IsEnabled && model1.SummaryModel.SelectedOnly)
                {
                    m_viewModel.Controller1.RefreshSummary();
                }

                var model2 = m_viewModel.ViewModel2;
                if (sender == model2.SelectionModel && model2.SummaryModel.IsEnabled && model2.SummaryModel.SelectedOnly)
                {
                    m_viewModel.Controller2.RefreshSummary();
                }
            });
        }

        private void handleFrameChanged(object sender, FramePlaneEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                if (m_viewerContext == null)
                    return;

                // The tick is read from the stack view model when the queued action runs, not from
                // e, so it is the frame current at that time.
                int t = (int)m_viewerContext.getStackViewModel().getTick();

                // Only a selection already tied to a frame (T has a value) follows the frame; one
                // without T is left as it is.
                if (m_viewModel.Data1.Source.Selection.T.HasValue)
                {
                    m_viewModel.Data1.Source.UpdateSelection(sel => sel.T = t);
                }

                if (m_viewModel.Data2.Source.Selection.T.HasValue)
                {
                    m_viewModel.Data2.Source.UpdateSelection(sel => sel.T = t);
                }
            });
        }

        private void handlePlaneChanged(object sender, FramePlaneEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                if (m_viewerContext == null)
                    return;

                // As in handleFrameChanged, the plane is read when the action runs, and only
                // selections that already have a Z follow it.
                int z = (int)m_viewerContext.getStackViewModel().getPlane();

                if (m_viewModel.Data1.Source.Selection.Z.HasValue)
                {
                    m_viewModel.Data1.Source.UpdateSelection(sel => sel.Z = z);
                }

                if (m_viewModel.Data2.Source.Selection.Z.HasValue)
                {
                    m_viewModel.Data2.Source.UpdateSelection(sel => sel.Z = z);
                }
            });
        }

        private void SetDocumentScope(Document newDocument, IImage5D image)
        {
            // The previous document is taken from Data1's source, which relies on both sources
            // always being bound to the same document, as the two SetSource calls below do.
            var document = m_viewModel.Data1.Source.Document;
            if (document != null)
            {
                document.PixelSizeChanged -= this.handlePixelSizeChanged;
                document.ObjectChanged -= this.handleObjectChanged;
                document.AnalysisChanged -= this.handleAnalysisChanged;
                document.RegionModified -= this.handleRegionModified;
                document.ObjectStyleRuleChanged -= this.handleStyleRulesChanged;
            }

            document = newDocument;
            if (document != null)
            {
                document.PixelSizeChanged += this.handlePixelSizeChanged;
                document.ObjectChanged += this.handleObjectChanged;
                document.AnalysisChanged += this.handleAnalysisChanged;
                document.RegionModified += this.handleRegionModified;
                document.ObjectStyleRuleChanged += this.handleStyleRulesChanged;
            }

            var storageType = GetStackViewModel_StorageType();
            m_viewModel.Data1.Source.SetSource(document, image, storageType);
            m_viewModel.Data2.Source.SetSource(document, image, storageType);

            // HasAnalysis is read from the context's document rather than from newDocument.
            m_viewModel.HasAnalysis = GetDocument_HasAnalysis();
        }

        private void handleAnalysisChanged(object sender, AnalysisChangedEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                m_viewModel.HasAnalysis = this.GetDocument_HasAnalysis();
                return;
            });
        }

        private void handleObjectChanged(object sender, ObjectEventArgs e)
        {
            // Objects are reloaded only when the change is in the store being shown. For example,
            // a change with UseAnalysis true is ignored while Data1 shows Objects. Only Data1's
            // storage type is checked, but both controllers reload.
            BrowserUI.RunAsync(() =>
            {
                var storageType = e.UseAnalysis ? DocumentStorageType.Analysis : DocumentStorageType.Objects;
                if (m_viewModel.Data1.Source.StorageType == storageType)
                {
                    m_viewModel.Controller1.BeginLoadObjects();
                    m_viewModel.Controller2.BeginLoadObjects();
                }
            });
        }

        private void handleObjectStylesChanged(object sender, EventArgs e)
        {
            // The cast turns the method group into the Func that UpdateViewModel expects.
            BrowserUI.RunUI(this.UpdateViewModel, (Func<FeatureColumn, bool>)IsObjectStyleFeature);
        }

        /// <summary>
        /// Uses the same mapping as handleObjectSettingsChanged, with Raw when there is no stack
        /// view model.
        /// </summary>
        private DocumentStorageType GetStackViewModel_StorageType()
        {
            var viewModel = m_viewerContext?.getStackViewModel();
            if (viewModel != null)
                return viewModel.ObjectSettings.UseAnalysis ? DocumentStorageType.Analysis : DocumentStorageType.Objects;
            else
                return DocumentStorageType.Raw;
        }

        private bool GetDocument_HasAnalysis()
        {
            if (m_viewerContext != null)
            {
                var document = m_viewerContext.getDocument();

                if (document != null)
                {
                    object analysis = null;
                    // Only whether the Analysis key is present matters; the retrieved value is
                    // discarded.
                    return document.UserData.GetData(ObjectUserData.Analysis, out analysis);
                }
            }

            return false;
        }

        private void handleRegionModified(object sender, RegionModifiedEventArgs e)
        {
            // Changes to regions of other images are ignored before any work is queued.
            if (m_viewModel.Data1.Source.Image != e.Image)
                return;

            // Intensity-based features and style-dependent columns are the ones whose values can
            // change when a region is modified.
            Func<FeatureColumn, bool> columnNeedsUpdate = (col) => col.Feature.IntensityBased || IsObjectStyleFeature(col);
            BrowserUI.RunAsync(this.UpdateViewModel, columnNeedsUpdate);
        }

        private void handleStyleRulesChanged(object sender, ObjectStyleRuleArgs e)
        {
            var columnNeedsUpdate = (Func<FeatureColumn, bool>)IsObjectStyleFeature;
            BrowserUI.RunUI(this.UpdateViewModel, columnNeedsUpdate);
        }

        /// <summary>
        /// For each grid, cached content is reset when any column matches. A reload is started only
        /// when the active sort column matches, because its values, and so the row order, may have
        /// changed. For example, a match in an unsorted column only resets content.
        /// </summary>
        private void UpdateViewModel(Func<FeatureColumn, bool> columnNeedsUpdate)
        {
            if (m_viewModel.ViewModel1.FeatureColumns.Any(columnNeedsUpdate))
            {
                m_viewModel.ViewModel1.ResetContent();

                var sortCol = m_viewModel.ViewModel1.SortColumn as FeatureColumn;
                if (sortCol != null && sortCol.SortIndicator != SortOrder.None && columnNeedsUpdate(sortCol))
                {
                    m_viewModel.Controller1.BeginLoadObjects();
                }
            }

            if (m_viewModel.ViewModel2.FeatureColumns.Any(columnNeedsUpdate))
            {
                m_viewModel.ViewModel2.ResetContent();

                var sortCol = m_viewModel.ViewModel2.SortColumn as FeatureColumn;
                if (sortCol != null && sortCol.SortIndicator != SortOrder.None && columnNeedsUpdate(sortCol))
                {
                    m_viewModel.Controller2.BeginLoadObjects();
                }
            }
        }

        /// <summary>
        /// A column counts as style-related when its feature is the object-style feature itself, or
        /// when any feature that FeatureRegistry resolves as its dependency has that id.
        /// </summary>
        private static bool IsObjectStyleFeature(FeatureColumn featureColumn)
        {
            if (featureColumn.Feature.Id == "calnera.analysis.features.objectestyle")
                return true; // yes, the style itself is stored as a feature, so the column must be updated as well.

            return FeatureRegistry.Instance.ResolveDependencies(featureColumn.Feature).Any(x => x.Id == "calnera.analysis.features.objectestyle");
        }
    }
}
