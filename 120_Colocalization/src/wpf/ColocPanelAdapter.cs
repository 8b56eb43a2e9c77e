/*
 * Connects the colocalization panel to the browser's active viewer. It builds the view model and
 * WPF control, keeps an overlay in step with them, and wires the view model's commands to dialogs
 * and background jobs. SetViewerContext and SetDocument subscribe to viewer and document events,
 * whose handlers narrow or rebuild the view model's SourceRegion and then refresh statistics and
 * the overlay. ResetSourceRegion derives plane, frame and channel ranges from the current page and
 * statistics mode, restoring channel choices that SaveState stored in the viewer context's user
 * data. Commands read the shared SourceRegion, Selection and thresholds to configure export and
 * save jobs.
 */
using calnera;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.labelprovider;
using calnera.ImageAbstraction;
using Colocalization.data;
using Colocalization.filter;
using Colocalization.palette;
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using WINFORMS = System.Windows.Forms;
using WPF = Vision.Wpf.Controls;

namespace Colocalization.wpf
{
    /// <summary>
    /// Owns one view model, control and overlay for its whole lifetime; only the viewer context and
    /// document it listens to are swapped.
    /// </summary>
    internal class ColocPanelAdapter : PanelAdapter
    {
        private readonly ColocPanel m_control;
        private readonly ColocViewModel m_viewModel;

        private readonly palette.ColocOverlay m_overlay;
        /// <summary>
        /// Non-null only while the color picker tool window is open; ColorPicker_DialogClosed
        /// clears it so the next command opens a fresh one.
        /// </summary>
        private ColorPickerDialog m_colorDialog;

        /// <summary>
        /// Context whose events are currently subscribed; SetViewerContext is the only place that
        /// replaces it.
        /// </summary>
        private ViewerContext m_viewerContext;
        /// <summary>
        /// Tracked separately from the context so SetDocument can unsubscribe the old document when
        /// the viewer's document changes.
        /// </summary>
        private Document m_document;

        public ColocPanelAdapter(string id) : base(id)
        {
            HelpId = 6000;

            // The commands call back into this adapter, so the view model is built before the
            // control receives it as DataContext.
            m_viewModel = CreateViewModel();

            m_control = new ColocPanel();
            m_control.DataContext = m_viewModel;
            
            // The overlay reads its data from the same view model the panel shows, so both stay
            // consistent.
            m_overlay = new palette.ColocOverlay(m_viewModel);
            m_overlay.Visible = m_viewModel.ShowOverlay;

            // Later ShowOverlay changes are mirrored to the overlay; other property changes are
            // ignored here.
            m_viewModel.PropertyChanged += (s, e) => {
                if(e.PropertyName == "ShowOverlay")
                    m_overlay.Visible = m_viewModel.ShowOverlay;
                };
        }

        /// <summary>
        /// Moves every subscription from the old context to the new one, then rebuilds the source
        /// region from the new context and reattaches the overlay.
        /// </summary>
        public override void SetViewerContext(ViewerContext viewerContext)
        {
            // Detaching the overlay first keeps it from drawing into the old viewer while the
            // region is rebuilt.
            m_overlay.SwitchToViewerContext(null);

            if(m_viewerContext is not null)
            {
                // Channels are stored on the outgoing context before the field changes, so
                // switching back later restores X and Y.
                SaveState(m_viewerContext);

                m_viewerContext.ScopeChanged -= OnViewerContext_ScopeChanged;
                m_viewerContext.DocumentChanged -= OnViewerContext_DocumentChanged;
                m_viewerContext.PlaneChanged -= OnViewerContext_PlaneChanged;
                m_viewerContext.ViewPortChanged -= OnViewerContext_ViewPortChanged;
                m_viewerContext.FrameChanged -= OnViewerContext_FrameChanged;
                m_viewerContext.ViewerTypeChanged -= OnViewerContext_ViewerTypeChanged;
                m_viewerContext.ViewerInitialized -= OnViewerContext_ViewerInitialized;
            }

            m_viewerContext = viewerContext;

            if(m_viewerContext is not null)
            {
                m_viewerContext.ScopeChanged += OnViewerContext_ScopeChanged;
                m_viewerContext.DocumentChanged += OnViewerContext_DocumentChanged;
                m_viewerContext.PlaneChanged += OnViewerContext_PlaneChanged;
                m_viewerContext.ViewPortChanged += OnViewerContext_ViewPortChanged;
                m_viewerContext.FrameChanged += OnViewerContext_FrameChanged;
                m_viewerContext.ViewerTypeChanged += OnViewerContext_ViewerTypeChanged;
                m_viewerContext.ViewerInitialized += OnViewerContext_ViewerInitialized;
            }

            // With a null context this becomes SetDocument(null), which drops all document
            // subscriptions.
            SetDocument(m_viewerContext?.getDocument());

            // Must run after both the context and document are set, because it reads them and
            // loads the new context's saved channels.
            ResetSourceRegion();
            m_overlay.SwitchToViewerContext(m_viewerContext);
        }

        public override System.Windows.FrameworkElement GetControl()
        {
            return m_control;
        }

        public override void Dispose()
        {
            // Closing the tool window raises Closed, but the field is also cleared here so no
            // later event uses it.
            if(m_colorDialog is not null)
            {
                m_colorDialog.Close();
                m_colorDialog = null;
            }

            // Passing null saves channels to the current context and unsubscribes every viewer and
            // document handler.
            SetViewerContext(null);
            m_viewModel.Close();
        }

        private void SetStatisticsMode(StatisticsModes mode)
        {
            var page = m_viewerContext?.getStackViewModel();
            // Without a page, uint.MaxValue cast to int in the default unchecked context gives -1,
            // the same "no plane/frame" value ResetSourceRegion uses.
            var plane = page?.getPlane() ?? uint.MaxValue;
            var frame = page?.getTick() ?? uint.MaxValue;
            m_viewModel.SetStatisticsMode(mode, (int)plane, (int)frame);
        }

        private void OpenColorPicker_Execute()
        {
            // Only one picker exists at a time; invoking the command while it is open does
            // nothing.
            if(m_colorDialog is null)
            {
                m_colorDialog = new ColorPickerDialog();
                // The picker starts from the overlay's current color, and each change is applied
                // live through ColorChanged.
                m_colorDialog.Color = m_overlay.OverlayColor;
                m_colorDialog.ColorChanged += ColorPicker_ColorChanged;
                m_colorDialog.Closed += ColorPicker_DialogClosed;
                BrowserUI.WindowManager.openToolWindow(m_colorDialog);
            }
        }

        private void ColorPicker_ColorChanged(object sender, EventArgs e)
        {
            // Skips updates once the dialog reference has been cleared.
            if(m_colorDialog is not null)
                m_overlay.OverlayColor = m_colorDialog.Color;
        }

        private void ColorPicker_DialogClosed(object sender, EventArgs e)
        {
            m_colorDialog = null;
        }


        // -------------------------------------------------------------------
        // Events

        private void OnViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            // Ignores notifications that don't actually switch documents, avoiding a needless
            // region rebuild.
            if(args.OldDocument == args.NewDocument)
                return;

            // Rebinds document events before rebuilding the region, so handlers already target the
            // new document when the overlay redraws.
            BrowserUI.RunUI(() =>
            {
                SetDocument(args.NewDocument);
                ResetSourceRegion();
                m_overlay.UpdateOverlay();
            });
        }

        private void OnViewerContext_PlaneChanged(object sender, FramePlaneEventArgs e)
        {
            // Outside Plane mode the region keeps its plane range, so only the overlay follows the
            // new plane.
            if(m_viewModel.StatisticsMode != StatisticsModes.Plane)
            {
                BrowserUI.RunAsync(m_overlay.UpdateOverlay);
                return;
            }
            
            BrowserUI.RunAsync(() =>
            {
                var region = m_viewModel.SourceRegion;
                // Plane mode pins the region to the shown plane; for example, plane 7 gives Z1 =
                // Z2 = 7.
                m_viewModel.SourceRegion = region with { Z1 = e.Plane, Z2 = e.Plane };
                m_overlay.UpdateOverlay();
            });
        }

        private void OnViewerContext_FrameChanged(object sender, FramePlaneEventArgs e)
        {
            // Only Scope mode keeps the full frame range; Plane and Frame modes both follow the
            // shown frame.
            if(m_viewModel.StatisticsMode == StatisticsModes.Scope)
            {
                BrowserUI.RunAsync(m_overlay.UpdateOverlay);
                return;
            }

            BrowserUI.RunAsync(() =>
            {
                var region = m_viewModel.SourceRegion;
                // Pins the frame range to the shown frame, e.g. frame 3 gives T1 = T2 = 3.
                m_viewModel.SourceRegion = region with { T1 = e.Frame, T2 = e.Frame };
                m_overlay.UpdateOverlay();
            });
        }

        private void OnViewerContext_ScopeChanged(object sender, ScopeEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                // A new scope can have another channel count, so the whole region, including
                // clamped channels, is rebuilt.
                ResetSourceRegion();
                m_overlay.UpdateOverlay();
            });
        }

        private void OnViewerContext_ViewPortChanged(object sender, ViewPortChangedEventArgs e)
        {
            // Unlike the other handlers, this one calls the overlay directly without dispatching,
            // since only the overlay depends on the viewport.
            m_overlay.UpdateOverlay();
        }

        private void OnViewerContext_ViewerTypeChanged(object sender, EventArgs e)
        {
            // A new viewer type needs the overlay attached again to the same context.
            m_overlay.SwitchToViewerContext(m_viewerContext);
        }

        private void OnViewerContext_ViewerInitialized(object sender, EventArgs e)
        {
            // Reattaches and then redraws, since the freshly initialized viewer has no overlay
            // drawing yet.
            m_overlay.SwitchToViewerContext(m_viewerContext);
            m_overlay.UpdateOverlay();
        }

        /// <summary>
        /// Recomputes statistics only when the modified pixels lie inside the region being
        /// analysed.
        /// </summary>
        private void OnDocument_RegionModified(object sender, RegionModifiedEventArgs args)
        {
            if(args is null) return;

            BrowserUI.RunUI(() =>
            {
                var region = m_viewModel.SourceRegion;

                // Changes to other images don't affect the statistics.
                if(args.Image != region.Scope)
                    return;

                // A global change affects every plane and frame, so the range test is skipped;
                // otherwise a change on plane 4 is ignored when the region covers planes 2 to 3.
                if(!args.Global)
                {
                    if(args.Plane < region.Z1 || args.Plane > region.Z2)
                        return;
                    if(args.Frame < region.T1 || args.Frame > region.T2)
                        return;
                }

                m_viewModel.HandlePixelDataChanged();
                m_overlay.UpdateOverlay();
            });
        }

        private void OnDocument_ColorSettingsChanged(object sender, ColorSettingsEventArgs args)
        {
            BrowserUI.RunUI(() =>
            {
                // Colorbars refresh on any color change; the checks below only decide whether
                // statistics need recomputing.
                m_viewModel.UpdateColorbars();

                var region = m_viewModel.SourceRegion;

                if(region.Scope is null)
                    return;

                if(region.Scope.PixelType == PixelType.Undefined)
                    return;

                // Only range changes alter the statistics; for example, a range change on channel
                // 2 is ignored when X is 0 and Y is 1.
                if(!args.IncludesChange(ColorSettingsEventArgs.ChangedSettings.Range))
                    return;

                if(region.Scope != args.Image)
                    return;

                if(!args.IsChannelChanged(region.ChannelX) &&
                   !args.IsChannelChanged(region.ChannelY))
                    return;

                m_viewModel.HandlePixelDataChanged();
                m_overlay.UpdateOverlay();
            });
        }

        private void OnDocument_StructureChanged(object sender, DocumentStructureChangedEventArgs args)
        {
            // Only channel additions or removals matter here; other structural changes are ignored
            // before dispatching.
            if(!args.IsChannelChange)
                return;

            BrowserUI.RunUI(() =>
            {
                var page = m_viewerContext?.getStackViewModel();

                // Acts only for the scope shown in the current page; the rebuild clamps channel
                // indices to the new channel count.
                if(page is not null && page.getScope() == args.Image)
                {
                    ResetSourceRegion();
                    m_overlay.UpdateOverlay();
                }
            });
        }

        private void OnDocument_ChannelNameChanged(object sender, ChannelNameEventArgs args)
        {
            BrowserUI.RunUI(() =>
            {
                var page = m_viewerContext?.getStackViewModel();

                // Rebuilds the region for the shown scope only; channel indices come from the
                // state last saved to the context, or the defaults.
                if(page is not null && page.getScope() == args.Image)
                    ResetSourceRegion();
            });
        }

        private void OnDocument_PixelSizeChanged(object sender, ScopeEventArgs e)
        {
            BrowserUI.RunUI(() => {
                // Pixel size changes only the overlay's geometry, so statistics are left
                // untouched.
                m_overlay.UpdateOverlay();
                });
        }

        private void SetDocument(Document document)
        {
            // This guard keeps repeated calls with the same document from subscribing handlers
            // twice.
            if(m_document == document)
                return;

            if(m_document is not null)
            {
                m_document.ColorSettingsChanged -= OnDocument_ColorSettingsChanged;
                m_document.ChannelNameChanged -= OnDocument_ChannelNameChanged;
                m_document.StructureChanged -= OnDocument_StructureChanged;
                m_document.RegionModified -= OnDocument_RegionModified;
                m_document.PixelSizeChanged -= OnDocument_PixelSizeChanged;
            }

            m_document = document;

            if(m_document is not null)
            {
                m_document.ColorSettingsChanged += OnDocument_ColorSettingsChanged;
                m_document.ChannelNameChanged += OnDocument_ChannelNameChanged;
                m_document.StructureChanged += OnDocument_StructureChanged;
                m_document.RegionModified += OnDocument_RegionModified;
                m_document.PixelSizeChanged += OnDocument_PixelSizeChanged;
            }
        }


        // -------------------------------------------------------------------
        // other

        private class ColocState
        {
            /// <summary>
            /// Channel indices persisted per viewer context. Only X and Y are stored; planes and
            /// frames are always rebuilt from the page.
            /// </summary>
            public int ChannelX;
            public int ChannelY;
        }

        /// <summary>
        /// Stores the current X and Y channels in the given context's user data for LoadState.
        /// </summary>
        private void SaveState(calnera.browser.ViewerContext context)
        {
            if(context is null)
                return;

            var region = m_viewModel.SourceRegion;

            // Without an image the channels are -1 placeholders, so nothing is stored and any
            // earlier state for this context remains.
            if(region.Document is null || region.Scope is null)
                return;

            ColocState state = new ColocState();
            state.ChannelX = region.ChannelX;
            state.ChannelY = region.ChannelY;
            // The key must match the one LoadState reads.
            context.UserData.SetData("ColocalizationInfo", state);
        }

        private ColocState LoadState(calnera.browser.ViewerContext context)
        {
            if(context is null)
                return null;

            // Returns null when nothing was stored or the stored object isn't a ColocState.
            context.UserData.GetData("ColocalizationInfo", out var state);
            return state as ColocState;
        }

        /// <summary>
        /// Builds a new SourceRegion from the current context and page, with plane and frame chosen
        /// by statistics mode and channels clamped to the scope, then replaces the view model's
        /// region.
        /// </summary>
        private void ResetSourceRegion()
        {
            var context = m_viewerContext;
            var document = context?.getDocument();
            var page = context?.getStackViewModel();
            var scope = page?.getScope();
            // A scope with no channels (SizeC 0) is treated like no scope at all.
            int csizeC = scope?.Bounds.SizeC ?? 0;
            scope = csizeC != 0 ? scope : null;
            var region = new SourceRegion(document, scope);

            // With no page, plane and frame are both set to -1.
            if(page is null)
                region = region.WithPlaneFrame(-1, -1);
            else
                switch(m_viewModel.StatisticsMode)
                {
                    // Plane mode, and the default below, covers the single plane and frame
                    // currently shown.
                    case StatisticsModes.Plane:
                        region = region.WithPlaneFrame((int)page.getPlane(), (int)page.getTick());
                        break;
                    case StatisticsModes.Frame:
                        region = region.WithFrameRange((int)page.getTick());
                        break;
                    case StatisticsModes.Scope:
                        region = region.WithScopeRange();
                        break;
                    default:
                        region = region.WithPlaneFrame((int)page.getPlane(), (int)page.getTick());
                        break;
                }

            // Channels -1 mark "no channel" when there is no usable scope.
            if(scope is null || csizeC == 0)
            {
                region = region with { ChannelX = -1, ChannelY = -1 };
            }
            else
            {
                var state = LoadState(context);

                // Defaults are channels 0 and 1; with a single channel both become 0, so X and Y
                // show the same channel.
                if(state is null)
                    region = region with
                    {
                        ChannelX = Math.Min(0, csizeC - 1),
                        ChannelY = Math.Min(1, csizeC - 1)
                    };
                else
                    region = region with
                    {
                        ChannelX = Math.Min(Math.Max(state.ChannelX, 0), csizeC - 1),
                        ChannelY = Math.Min(Math.Max(state.ChannelY, 0), csizeC - 1)
                    };
            }

            // Assigning the whole region at once lets the view model react to a single change.
            m_viewModel.SourceRegion = region;
        }

        // -------------------------------------------------------------------
        // commands

        private BitmapSource RenderBitmap()
        {
            // Draws the scattergram export image, 280x269 pixels: Y gradient at x 1..10, heatmap
            // at x 12..267 and y 1..256, heatmap scale at x 269..278, and X gradient below at y
            // 258..267.
            var visual = new System.Windows.Media.DrawingVisual();
            var renderer = visual.RenderOpen();

            renderer.DrawRectangle(System.Windows.Media.Brushes.Black, null,
                                   new System.Windows.Rect(0, 0, 256 + 12 + 12,
                                                           256 + 12 + 1));

            renderer.DrawRectangle(m_viewModel.GradientY, null,
            new System.Windows.Rect(1, 0 + 1, 10, 256));

            renderer.DrawRectangle(m_viewModel.GradientX, null,
                new System.Windows.Rect(12, 0 + 256 + 2, 256, 10));

            renderer.DrawRectangle(m_viewModel.HeatmapScale, null,
                new System.Windows.Rect(269, 1, 10, 256));

            renderer.DrawImage(m_viewModel.Heatmap, new System.Windows.Rect(12, 1, 256, 256));

            // Moves the origin to the heatmap's top-left corner, so the selection and threshold
            // lines use heatmap coordinates 0..255. The extra half pixel puts 1-pixel lines on
            // pixel centers.
            renderer.PushTransform(new System.Windows.Media.TranslateTransform(12.5, 1.5));

            var fillBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LimeGreen) { Opacity = 0.25 };
            var edgePen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.LimeGreen, 1);

            // Points are flipped with 255 - Y into screen rows; for example, Y = 0 lands on row
            // 255, the bottom of the heatmap.
            var points = m_viewModel.Selection.GetPoints()
                                              .Select(p => new System.Windows.Point(p.X, 255 - p.Y))
                                              .ToArray();

            // An empty or single-point selection draws nothing; two or more points form a closed,
            // filled polygon.
            if(points.Length > 1)
            {
                var figure = new System.Windows.Media.PathFigure();
                figure.StartPoint = points[0];
                figure.IsClosed = true;

                var segment = new System.Windows.Media.PolyLineSegment(points.Skip(1), true);
                figure.Segments.Add(segment);

                var geometry = new System.Windows.Media.PathGeometry();
                geometry.Figures.Add(figure);

                renderer.DrawGeometry(fillBrush, edgePen, geometry);
            }

            var threshPen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Gray, 1);
            int threshX = m_viewModel.Data.ThresholdCh1;
            int threshY = m_viewModel.Data.ThresholdCh2;
            // Threshold X is a vertical line at that column, and threshold Y a horizontal line at
            // row 255 - Y; for example, threshold 100 draws at row 155.
            renderer.DrawLine(threshPen, new System.Windows.Point(threshX, 0), new System.Windows.Point(threshX, 255));
            renderer.DrawLine(threshPen, new System.Windows.Point(0, 255 - threshY), new System.Windows.Point(255, 255 - threshY));

            // The drawing context must be closed before the visual is rendered into the bitmap.
            renderer.Close();

            // At 96 DPI one drawing unit is one pixel, matching the 280x269 layout above.
            var renderTargetBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(280, 269, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            renderTargetBitmap.Render(visual);

            return renderTargetBitmap;
        }

        private ColocViewModel CreateViewModel()
        {
            var model = new ColocViewModel();

            // Each command calls back into this adapter; the string-parameter commands select
            // modes in SetEditMode_Execute and SetInputRegion_Execute.
            model.OverlayColorCommand       = WPF.RelayCommand.Create(OpenColorPicker_Execute);
            model.CreateColocChannelCommand = WPF.RelayCommand.Create(CreateColoc_Execute);
            model.SetEditModeCommand        = WPF.RelayCommand.Create<string>(SetEditMode_Execute);
            model.EditValuesCommand         = WPF.RelayCommand.Create(EditValues_Execute);
            model.SaveHistogramCommand      = WPF.RelayCommand.Create(SaveHistogram_Execute);
            model.SetInputRegionCommand     = WPF.RelayCommand.Create<string>(SetInputRegion_Execute);
            model.SetThresholdCommand       = WPF.RelayCommand.Create(SetThreshold_Execute);
            model.ExportStatisticsCommand   = WPF.RelayCommand.Create(ExportStatistics_Execute);

            return model;
        }

        private void ExportStatistics_Execute()
        {
            var dialog = new ExportStatisticsDialog();
            // The dialog starts from the panel's region and may change it before export.
            dialog.SourceRegion = m_viewModel.SourceRegion;

            if(BrowserUI.WindowManager.showDialog(dialog) != System.Windows.Forms.DialogResult.OK)
                return;

            var model = m_viewModel;

            // The document comes from the view model's region, while the region itself comes from
            // the dialog; thresholds and selection come from the view model.
            var job = new StatisticsJob(model.SourceRegion.Document);
            job.ThresholdCh1 = model.Data.ThresholdCh1;
            job.ThresholdCh2 = model.Data.ThresholdCh2;
            job.SourceRegion = dialog.SourceRegion;
            job.ExportFile = dialog.Filename;
            job.ExportFormat = dialog.ExportFormat;
            job.StatisticsMode = dialog.StatisticsMode;
            job.Selection = model.Selection;

            // Scheduled in the background, so the method returns before any file is written.
            Browser.JobManager.schedule(job, JobSchedulingFlags.BACKGROUND);
        }

        private void SetThreshold_Execute()
        {
            // The dialog edits the view model's Data directly; its result isn't checked here.
            var dialog = new SetThresholdDialog(m_viewModel.Data);
            BrowserUI.WindowManager.showDialog(dialog);
        }

        private void EditValues_Execute()
        {
            var dialog = new SetSelectionDialog(m_viewModel);
            // OK applies the edited selection; any other result reverts it.
            if(BrowserUI.WindowManager.showDialog(dialog) == WINFORMS.DialogResult.OK)
                dialog.ApplySelection(false);
            else
                dialog.RevertSelection();
        }

        private void SetInputRegion_Execute(string value)
        {
            // Unknown values are ignored and the mode stays unchanged.
            switch(value)
            {
                case "Plane":
                    SetStatisticsMode(StatisticsModes.Plane);
                    break;
                case "Frame":
                    SetStatisticsMode(StatisticsModes.Frame);
                    break;
                case "Scope":
                    SetStatisticsMode(StatisticsModes.Scope);
                    break;
                default:
                    break;
            }
        }

        private void SetEditMode_Execute(string editMode)
        {
            // Unknown edit mode strings leave the current mode as it is.
            switch(editMode)
            {
                case "Threshold":
                    m_viewModel.EditMode = ScattergramEditModes.Threshold;
                    break;

                case "Rectangle":
                    m_viewModel.EditMode = ScattergramEditModes.Rectangle;
                    break;

                case "Polygon":
                    m_viewModel.EditMode = ScattergramEditModes.Polygon;
                    break;
            }
        }

        private void CreateColoc_Execute()
        {
            // The export always spans the whole scope's bounds and range, whatever the panel's
            // statistics mode.
            var region = m_viewModel.SourceRegion.WithScopeBounds().WithScopeRange();

            if(region.Document is null || region.Scope is null)
                return;

            var dialog = new SaveColocDialog();

            //
            // init FileName
            //

            try
            {
                // Suggests a name beside the source file, e.g. data/cells.sis gives
                // data/cells-coloc.sis.
                var dir = Path.GetDirectoryName(region.Document.getFilePath());
                var filename = Path.GetFileNameWithoutExtension(region.Document.getFilePath());
                dialog.FileName = Path.Combine(dir, filename + "-coloc.sis");
            }
            catch
            {
                // If building the path throws, the document's own path is offered instead.
                dialog.FileName = region.Document.getFilePath();
            }

            //
            // init existing channels/scopes
            //

            var name = ScopeLabelProvider.GetLabelUndecorated(region.Scope);
            // A blank scope label gives "Coloc"; otherwise the label gets a "-coloc" suffix.
            dialog.NewScopeName = string.IsNullOrWhiteSpace(name) ? "Coloc" : name + "-coloc";
            dialog.InitExistingScopes(region.Document, region.Scope);
            dialog.SourceRegion = region;

            //
            // show dialog
            //

            if(BrowserUI.WindowManager.showDialog(dialog) != WINFORMS.DialogResult.OK)
                return;

            var selection = m_viewModel.Selection;
            // Uses the dialog's region, since the user may have picked another target there.
            region = dialog.SourceRegion; // maybe new file selected

            SaveAsScopeJob job;

            // The chosen option sets the job type; the settings applied after the switch are
            // shared by every job.
            switch(dialog.SelectedOption)
            {
                case SaveAsScopeDialogOption.NewFile:
                    job = new SaveAsDocumentJob(region, selection)
                    {
                        ExistingScopeId = null,
                        TargetScopeName = null,
                        Filename = dialog.FileName,
                    };
                    break;

                case SaveAsScopeDialogOption.NewScope:
                case SaveAsScopeDialogOption.ExistingScope:
                    job = new SaveAsScopeJob(region, selection)
                    {
                        ExistingScopeId = dialog.SelectedOption == SaveAsScopeDialogOption.ExistingScope ? dialog.ExistingScopeId : null,
                        TargetScopeName = dialog.NewScopeName
                    };
                    break;

                case SaveAsScopeDialogOption.NewChannels:
                    job = new SaveAsChannelsJob(region, selection)
                    {
                        ExistingScopeId = null,
                        TargetScopeName = null
                    };
                    break;

                // With an unknown option nothing is scheduled.
                default: return;
            }

            job.RemoveOffset = dialog.RemoveOffset;
            // Either copies source channel values into the result or writes a constant value, as
            // chosen in the dialog.
            job.ChannelMode = dialog.UseSourceChannel ? ExportChannelModes.SourceChannel : ExportChannelModes.ConstantValue;
            job.InvertMask = dialog.InvertMask;

            // Unlike the statistics export, this job is scheduled with the UI flag.
            Browser.JobManager.schedule(job, JobSchedulingFlags.UI);
        }

        private void SaveHistogram_Execute()
        {
            using var dialog = new WINFORMS.SaveFileDialog();
            // FilterIndex is 1-based in this order: 1 PNG, 2 BMP, 3 JPEG; any other index also
            // falls back to PNG.
            dialog.Filter = "PNG (*.png)|*.png|Bitmap (*.bmp)|*.bmp|JPEG (*.jpg)|*.jpg";

            var browser = BrowserUI.WindowManager.GetActiveBrowserWindow();

            if(dialog.ShowDialog(browser.GetForm()) != System.Windows.Forms.DialogResult.OK)
                return;

            BitmapEncoder encoder;

            switch(dialog.FilterIndex)
            {
                case 2:
                    encoder = new BmpBitmapEncoder();
                    break;
                case 3:
                    encoder = new JpegBitmapEncoder();
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }

            // Errors while rendering or writing are caught and dropped, leaving no message for the
            // user.
            try
            {
                var renderTargetBitmap = RenderBitmap();

                // FileMode.Create overwrites an existing file of the same name.
                using(var outputStream = new FileStream(dialog.FileName, FileMode.Create))
                {
                    encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                    encoder.Save(outputStream);
                }
            }
            catch(Exception)
            {
            }
        }
    }
}
