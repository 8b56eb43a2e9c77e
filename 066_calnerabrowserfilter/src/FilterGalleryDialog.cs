/*
 * Runs a filter gallery dialog: the user picks a user filter that has exactly one source and one
 * output, edits its properties and the filter range, watches a live preview, and then applies the
 * filter to the current stack. The constructor builds the controls and a FilterRange from the
 * viewer's stack view model. OnShown creates a temporary one-plane preview document with its
 * output region and starts the first preview. Selection, property, range, resize, splitter and
 * toolbar events all lead to runPreview or runPreviewOrRefresh, which validate, read the original
 * image and schedule a PreviewJob in FilterGalleryJobFamily. Apply runs runFilter and closes;
 * OnClosed cancels that job family and schedules a CleanupJob for the preview document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using System.Diagnostics.CodeAnalysis;
using BrowserControls;
using System.Drawing;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.commands;
using static calnera.Browser;
using Microsoft.Extensions.Logging;
using System.Resources;
using calnera.browser.jobs;
using System.Text;

#pragma warning disable CS8618

namespace calnera.browser.filter
{
    /// <summary>
    /// Many non-nullable fields are assigned only in InitializeComponent, in the constructor or in
    /// OnShown, not where they are declared, and the CS8618 warning for uninitialized non-nullable
    /// fields is turned off above.
    /// </summary>
    public class FilterGalleryDialog : Form
    {
        /** 
         * Filter settings panel.
         */
        #region Members
        FilterRange m_filterRange;

        #endregion

        #region Preview Members
        /*
         * Preview area.
         */
        FilterRegion m_previewInput;
        /// <summary>
        /// Output region inside the temporary preview document, created in OnShown with its origin
        /// at 0,0 and the size of the current plane. runPreview works on a copy resized to each
        /// input region. The input region above it is rebuilt only by handleFilterRegionModified.
        /// </summary>
        FilterRegion m_previewOutput;
        /// <summary>
        /// Temporary document built in OnShown from the current channel count, pixel type and plane
        /// bounds; OnClosed hands it to a CleanupJob and clears this field.
        /// </summary>
        Document? m_previewDocument;
        /// <summary>
        /// View model bound to the preview document and shown by m_stackViewCanvas; OnClosed
        /// disposes it after unhooking it from the canvas.
        /// </summary>
        StackViewModel? m_previewStackViewModel;
        /// <summary>
        /// Shows the original and filtered preview and owns the info and progress figures;
        /// SetProcessingBounds sets its split axes.
        /// </summary>
        StackViewCanvas m_stackViewCanvas;
        /// <summary>
        /// The canvas's own status figure; every validation and preview step writes its message
        /// here and picks the Error or Info style.
        /// </summary>
        InfoFigure m_infoFigure;

        /*
         * Preview progress
         */
        IJobProgressProvider m_progressProvider;
        #endregion

        /**
         * Filter description area.
         */
        #region Filter Description Members
        System.Windows.Forms.TextBox m_descriptionLabel;
        #endregion

        /**
         * Filter selection area.
         */
        #region Filter Selection
        FilterSelectionControl m_filterList;
        /// <summary>
        /// Wrapper chosen in m_filterList, or null while nothing is selected, in which case
        /// validateSelectedFilter fails with "Select a filter.".
        /// </summary>
        FilterDescriptorWrapper? m_selectedFilter;

        /// <summary>
        /// Attached to OnChanged of whichever wrapper is selected. handleFilterSelected detaches it
        /// from the previous wrapper before attaching it to the new one, so property edits of only
        /// the current filter rerun the preview.
        /// </summary>
        FilterDescriptorWrapper.PropertyChangedEventHandler m_propertyChangedHandler;
        #endregion

        /**
         * Filter properties area.
         */
        #region Filter Properties
        PropertyEditor m_propertyEditor;
        /// <summary>
        /// Edits m_filterRange; its RangeModified event rebuilds the preview input region and
        /// reruns the preview.
        /// </summary>
        FilterRangeEditor m_filterRangeEditor;
        #endregion

        /**
         * Context.
         */
        #region Context
        ViewerContext m_viewerContext;
        #endregion
        #region Panels

        #region Left panel

        /// <summary>
        /// Toolbar above the preview canvas, built in the constructor rather than in
        /// InitializeComponent, with two preview-source buttons and four view-mode buttons.
        /// </summary>
        BrowserToolStrip m_previewModeToolBar;
        /// <summary>
        /// Checked at start; SetProcessingBounds then takes a canvas-sized window centred on the
        /// filter bounds at native resolution.
        /// </summary>
        ToolStripButton m_previewNative;
        /// <summary>
        /// When checked, the whole filter bounds are previewed, and runPreviewOrRefresh only
        /// re-reads the original image instead of recomputing the preview.
        /// </summary>
        ToolStripButton m_previewRegion;
        /// <summary>
        /// The four view buttons act as a radio group through handleViewModeClicked; m_showAll
        /// starts checked to match the canvas's FitSize mode.
        /// </summary>
        System.Windows.Forms.ToolStripButton m_showAll;
        System.Windows.Forms.ToolStripButton m_showSplitV;
        System.Windows.Forms.ToolStripButton m_showSplitH;
        System.Windows.Forms.ToolStripButton m_showNone;
        /// <summary>
        /// Group box that hosts the FilterRangeEditor.
        /// </summary>
        System.Windows.Forms.GroupBox m_regionBox;
        #endregion
        #region Right panel

        
        /// <summary>
        /// Fills the space left of the splitter and holds the preview canvas and its toolbar.
        /// </summary>
        System.Windows.Forms.Panel m_leftLayoutPane;
        /// <summary>
        /// Column 0 of the right table, spanning all four rows and holding the filter list;
        /// handleShowFilterPanelButtonClicked shows and hides it.
        /// </summary>
        System.Windows.Forms.Panel m_filterLayoutPane;
        /// <summary>
        /// Group box that hosts the PropertyEditor created in the constructor.
        /// </summary>
        System.Windows.Forms.GroupBox m_propertyBox;
        /// <summary>
        /// Its Enabled state follows the latest validation result; it is also the form's
        /// AcceptButton.
        /// </summary>
        System.Windows.Forms.Button m_okButton;
        #endregion

        #region Middle panel

        /// <summary>
        /// Toggles the filter list column; its image swaps between the two images below to show
        /// which action the next click performs.
        /// </summary>
        System.Windows.Forms.Button m_showFilterPanelButton;
        System.Drawing.Image m_showFilterImage;
        System.Drawing.Image m_hideFilterImage;
        #endregion

        /*
         * Layout management.
         */
        System.Windows.Forms.TableLayoutPanel m_rightLayoutPane;
        /// <summary>
        /// Splitter between the preview pane and the right table; its MinSize changes with the
        /// filter panel's visibility, and each move refreshes the preview.
        /// </summary>
        System.Windows.Forms.Splitter m_spacer;
        BrowserControls.ContextHelpProvider m_helpProvider;
        /// <summary>
        /// Container of designer components, disposed in Dispose(true).
        /// </summary>
        System.ComponentModel.IContainer components;
        
        #endregion

        #region Management

        #region Construction/Destruction

        /// <summary>
        /// Needs a viewer context whose stack view model has a document and a scope. If the model
        /// is null, the null-forgiving calls below throw, and the catch block disposes the form
        /// before rethrowing.
        /// </summary>
        public FilterGalleryDialog(ViewerContext viewerContext)
        {
            m_viewerContext = viewerContext;
            try
            {
                // Must run first: it creates the panes, group boxes and filter list that the
                // following lines fill.
                InitializeComponent();
                // Layout is suspended while the toolbar and canvas are added, so the pane lays out
                // once when ResumeLayout is called.
                m_leftLayoutPane.SuspendLayout();
                m_previewModeToolBar = new BrowserControls.BrowserToolStrip();
                m_previewModeToolBar.SuspendLayout();
                m_previewModeToolBar.Dock = DockStyle.Top;
                m_previewModeToolBar.GripStyle = ToolStripGripStyle.Hidden;
                m_previewModeToolBar.Padding = new Padding(1, 0, 1, 0);
                // Toolbar icons are read by key from the dialog's embedded resources.
                var resources = new System.Resources.ResourceManager("calnera.browser.filter.FilterGalleryDialog", System.Reflection.Assembly.GetExecutingAssembly());
                m_previewNative = new ToolStripButton((Image)resources.GetObject("nativePreview")!);
                // Exactly one of the two preview-source buttons is checked;
                // handlePreviewModeClicked keeps it that way.
                m_previewNative.Checked = true;
                m_previewNative.ToolTipText = "Use a fraction of the current view region in native resolution for the preview";
                m_previewNative.Click += new EventHandler(handlePreviewModeClicked);
                m_previewModeToolBar.Items.Add(m_previewNative);
                m_previewRegion = new ToolStripButton((Image)resources.GetObject("cropPreview")!);
                m_previewRegion.Checked = false;
                m_previewRegion.ToolTipText = "Use the specified image region for preview";
                m_previewRegion.Click += new EventHandler(handlePreviewModeClicked);
                m_previewModeToolBar.Items.Add(m_previewRegion);
                m_previewModeToolBar.Items.Add(new ToolStripSeparator());

                m_showNone = new ToolStripButton((Image)resources.GetObject("viewNone")!);
                m_showNone.Checked = false;
                m_showNone.ToolTipText = "Displays the orginal image only.";
                m_showNone.Click += new EventHandler(handleViewModeClicked);
                m_previewModeToolBar.Items.Add(m_showNone);
                m_showAll = new ToolStripButton((Image)resources.GetObject("viewAll")!);
                m_showAll.Checked = true;
                m_showAll.ToolTipText = "Displays the result of the filter in the preview window.";
                m_showAll.Click += new EventHandler(handleViewModeClicked);
                m_previewModeToolBar.Items.Add(m_showAll);
                m_showSplitV = new ToolStripButton((Image)resources.GetObject("viewSplitV")!);
                m_showSplitV.Checked = false;
                m_showSplitV.ToolTipText = "Displays the orginal and filtered image in a vertical split arrangement.";
                m_showSplitV.Click += new EventHandler(handleViewModeClicked);
                m_previewModeToolBar.Items.Add(m_showSplitV);
                m_showSplitH = new ToolStripButton((Image)resources.GetObject("viewSplitH")!);
                m_showSplitH.Checked = false;
                m_showSplitH.ToolTipText = "Displays the orginal and filtered image in a horizontal split arrangement.";
                m_showSplitH.Click += new EventHandler(handleViewModeClicked);
                m_previewModeToolBar.Items.Add(m_showSplitH);
                
                m_stackViewCanvas = new StackViewCanvas();
                m_stackViewCanvas.Dock = DockStyle.Fill;
                // FitSize matches m_showAll, the view button checked above.
                m_stackViewCanvas.ViewMode = ImageViewMode.FitSize;
                m_leftLayoutPane.Controls.Add(m_stackViewCanvas);
                // The Fill canvas is added before the Top toolbar; docking lays out from the back
                // of the collection, so the toolbar takes the top strip and the canvas fills what
                // is left.
                m_leftLayoutPane.Controls.Add(m_previewModeToolBar);
                m_previewModeToolBar.ResumeLayout(false);
                m_leftLayoutPane.ResumeLayout(false);

                m_filterRangeEditor = new FilterRangeEditor();
                // Each range edit rebuilds m_previewInput from the range and reruns the preview
                // once OnShown has created the output region.
                m_filterRangeEditor.RangeModified += new System.EventHandler(handleFilterRegionModified);
                m_filterRangeEditor.Dock = DockStyle.Fill;
                m_regionBox.Controls.Add(m_filterRangeEditor);

                m_infoFigure = m_stackViewCanvas.InfoFigure;
                m_infoFigure.Padding = new Padding(5);

                // Ties job progress of the gallery family to the canvas's progress figure so
                // preview jobs show progress there; OnClosed removes the controls and unregisters
                // the provider.
                m_progressProvider = new UIProgressProvider(ProgressControlSettings.ModalDialog);
                ((UIProgressProvider)m_progressProvider).setProgressControl(m_stackViewCanvas.ProgressFigure);
                JobManager.registerFamilyProgressProvider(m_progressProvider, FilterGalleryJobFamily.Family);

                m_propertyEditor = new PropertyEditor();
                m_propertyEditor.Dock = DockStyle.Fill;
                // NoSort lists the filter's properties in the order their descriptors supply them,
                // not alphabetically or by category.
                m_propertyEditor.getPropertyGrid().PropertySort = System.Windows.Forms.PropertySort.NoSort;
                m_propertyEditor.HelpVisible = true;
                m_propertyEditor.ListVisible = false;
                m_propertyEditor.ToolbarVisible = false;
                m_propertyEditor.ComboboxVisible = false;
                m_propertyBox.Controls.Add(m_propertyEditor);

                // Initialize filter region 
                var stackViewModel = m_viewerContext.getStackViewModel()!;
                // The range covers the viewer's current document and scope and is shared by the
                // range editor, the preview and the final filter run.
                var filterRange = new FilterRange(stackViewModel.getDocument()!, stackViewModel.getScope());
                
                m_filterRange = filterRange;
                m_filterRangeEditor.FilterRange = filterRange;
                m_filterRangeEditor.StackViewModel = stackViewModel;
                // Fills the filter list with candidates that match the pixel type of the current
                // scope.
                initFilterList();

                m_propertyChangedHandler = new FilterDescriptorWrapper.PropertyChangedEventHandler(handleFilterPropertyChanged);
            }
            catch
            {
                // Releases the partly built form's resources before the exception reaches the
                // caller.
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Disposes the designer components only on explicit disposal; the finally block ensures
        /// the base Form is disposed even if components.Dispose throws.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (disposing) {
                try {
                    if (components != null) {
                        components.Dispose();
                    }
                }
                finally {
                    base.Dispose (disposing);
                }
            }
            else {
                base.Dispose (disposing);
            }
        }

        #endregion

        #region Form Handling
        /// <summary>
        /// Builds the preview target from the current tick and plane. For example, if tick 2 and
        /// plane 5 exist with plane rectangle (100,50,640,480), the scope description gets those
        /// bounds and the output region gets (0,0,640,480). If the tick or plane is out of range,
        /// bounds stays the empty 0x0 rectangle.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            try
            {

                var stackViewModel = m_viewerContext.getStackViewModel()!;
                var scope = stackViewModel.getScope()!;
                var pixelType = scope.PixelType;
                var sizeC = scope.Bounds.SizeC;
                var plane = (int)stackViewModel.getPlane();
                var tick = (int)stackViewModel.getTick();

                Rectangle bounds = new Rectangle();
                // This guard keeps GetPlaneRectangle from being asked for a tick or plane the
                // scope does not have.
                if (scope.Bounds.SizeT > tick && scope.GetSizeZ(tick) > plane)
                {
                    var currentRegion = scope.GetPlaneRectangle(tick, plane);
                    bounds = currentRegion;
                }

                // Keeps the source's channel count and pixel type so filter output fits the
                // preview document.
                ScopeDescription scopeDescription = new("filter",
                                                        sizeC,
                                                        pixelType,
                                                        1,
                                                        1,
                                                        bounds);
                // Create the preview Document, Image and FilterRegions

                var doc = DocumentHandler.createTemporaryDocument(scopeDescription);
                m_previewDocument = doc;

                var img5D = doc.ImageContainer.DefaultImage;
                var bas = img5D.TryGetScope();
                bas.SetPixelSize(scope.PixelSize.X, scope.PixelSize.Y, 1); // 1:1 pixels as input image

                // The output region is addressed relative to the preview document, so only the
                // size of the source plane is kept.
                bounds.Location = System.Drawing.Point.Empty;
                m_previewOutput = new(m_previewDocument, img5D, 0, 0, bounds);

                var stackModel = new StackViewModel(null);
                m_previewStackViewModel = stackModel;
                m_previewStackViewModel.setDocument(m_previewDocument);
                m_stackViewCanvas.StackViewModel = m_previewStackViewModel;
                

                // The base handler runs first, then runPreview, which needs the output region and
                // canvas model set above.
                base.OnShown(e);
                runPreview();
            }
            catch (Exception ex)
            {
                // Any failure while building the preview closes the dialog and logs the exception;
                // OnClosed then releases whatever was already created.
                Close();
                var logger = LogManager.GetLogger(GetType());
                logger.Error("Filter Gallery Failed", ex);
            }
        }

        /// <summary>
        /// Teardown order: unhook the canvas, dispose the preview model and regions, detach and
        /// unregister the progress provider, cancel gallery jobs, then schedule cleanup of the
        /// preview document.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            m_stackViewCanvas.StackViewModel = null;
            m_previewStackViewModel?.Dispose();
            m_previewStackViewModel = null;
            m_previewInput?.Dispose();
            m_previewInput = null!;
            m_previewOutput?.Dispose();
            m_previewOutput = null!;
            ((UIProgressProvider)m_progressProvider).removeAllControls();
            if (m_progressProvider != null)
            {
                JobManager.unregisterFamilyProgressProvider(m_progressProvider, FilterGalleryJobFamily.Family);
                m_progressProvider = null!;
            }
            // Cancels outstanding gallery-family jobs, including any preview still using the
            // regions disposed above.
            JobManager.cancelFamily(FilterGalleryJobFamily.Family);

            var document = m_previewDocument;
            if (document != null)
            {
                // The preview document is released by a scheduled CleanupJob; clearing the field
                // stops a second close from scheduling it again.
                var cleanupJob = new CleanupJob(document);
                JobManager.schedule(cleanupJob);
                m_previewDocument = null;
            }
        }

        /// <summary>
        /// True between ResizeBegin and ResizeEnd, so OnSizeChanged skips previews while the user
        /// drags; m_currentSize holds the size at the start of the drag.
        /// </summary>
        bool m_isResizing;
        Size m_currentSize;

        /// <summary>
        /// Limits the right pane so the preview keeps at least 300 pixels. With a form 1000 wide, a
        /// right pane of 800 becomes 700. ResizeBegin and ResizeEnd also fire when the form is only
        /// moved, so the preview reruns only if the size changed.
        /// </summary>
        protected override void OnResizeEnd(EventArgs e)
        {
            base.OnResizeEnd(e);
            if (m_rightLayoutPane.Width > Width - 300)
                m_rightLayoutPane.Width = Width - 300;

            m_isResizing = false;
            var currentSize = Size;
            if (m_currentSize != currentSize) {
                runPreviewOrRefresh();
            }
        }

        protected override void OnResizeBegin(EventArgs e)
        {
            base.OnResizeBegin(e);
            m_currentSize = Size;
            m_isResizing = true;
        }

        /// <summary>
        /// Handles size changes without a drag, such as maximize. It is skipped while the form is
        /// hidden, which covers the Size set at the end of InitializeComponent.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (Visible && !m_isResizing) {
                runPreviewOrRefresh();
            }
        }
        #endregion

        #region Filter Handling

        /// <summary>
        /// Keeps only user filters with one source and one output, which matches the single input
        /// and output region the preview and runFilter give a filter. If there is no stack view
        /// model, the list stays uninitialized.
        /// </summary>
        private void initFilterList()
        {
            var stackViewModel = m_viewerContext.getStackViewModel();
            if (stackViewModel == null)
            {
                // GC.KeepAlive(this) only keeps the form reachable up to this point; it does not
                // change any result.
                GC.KeepAlive(this);
                return;
            }
            var pixelType = stackViewModel.getScope()!.PixelType;
            var filters = ExtensionRegistry.Filter.getAllFilter(pixelType);

            // Get user filters and filter for 1:1 source:output ratio.
            var filterDescriptors = new List<IFilterDescriptor>();

            foreach (var descriptor in filters)
            {
                if (!descriptor.IsUserFilter)
                    continue;

                var numSources = descriptor.getNumSources();
                var numOutputs = descriptor.getNumOutputs();

                if (numSources == 1 && numOutputs == 1)
                    filterDescriptors.Add(descriptor);
            }
            m_filterList.InitializeFromDescriptors(filterDescriptors);
            GC.KeepAlive(this);
        }

        /**
         * Validate Dialog
         */
        bool validateDialog()
        {
            bool valid = validateFilterRange();
            if (valid) {
                valid = validateSelectedFilter();
            }
            m_okButton.Enabled = valid;
            GC.KeepAlive(this);
            return valid;
        }

        /**
         * Validate Filter Input and Output.
         */
        bool validateFilterRange()
        {
            string rangeMsg = "Filter range: {0}";
            var filterRange = m_filterRange;

            if (filterRange == null)
            {
                m_infoFigure.Text = String.Format(rangeMsg, "Invalid filter region.");
                m_infoFigure.Style = InfoFigure.TextStyle.Error;
                GC.KeepAlive(this);
                return false;
            }
            var sourceImage = filterRange.Document.TryGetImageStack();

            Rectangle filterRect;
            int lowFrame, highFrame;
            long highPlane, highChannel;
            long largestFrame, largestPlane, largestChannel;
            // The counts used below come from the range's own scope, not from the viewer's current
            // scope.
            var scope = m_filterRange.Scope.TryGetScope();

            largestFrame = scope.FrameCount - 1;
            if (m_filterRange.FirstFrame >= 0 && m_filterRange.LastFrame <= largestFrame &&
                m_filterRange.FirstFrame <= m_filterRange.LastFrame)
            {
                lowFrame = m_filterRange.LastFrame;
                highFrame = m_filterRange.LastFrame;

                largestPlane = scope.PlaneCount - 1;
                if (m_filterRange.FirstPlane >= 0 && m_filterRange.LastPlane <= largestPlane &&
                    m_filterRange.FirstPlane <= m_filterRange.LastPlane)
                {
                    lowFrame = m_filterRange.LastPlane;
                    highPlane = m_filterRange.LastPlane;

                    // Unlike the frame and plane checks, this bound is exclusive: with
                    // ChannelCount 3, LastChannel 3 fails and 2 passes.
                    largestChannel = scope.ChannelCount;
                    if (m_filterRange.FirstChannel >= 0 && m_filterRange.LastChannel < largestChannel
                        && m_filterRange.FirstChannel <= m_filterRange.LastChannel)
                    {

                        var boundingRect = scope.BoundingRectangle;
                        filterRect = m_filterRange.Bounds;
                        // Contains is true only when the filter rectangle lies entirely inside the
                        // scope rectangle; an equal rectangle passes.
                        if (!boundingRect.Contains(filterRect))
                        {
                            m_infoFigure.Text = String.Format(rangeMsg, "The specified bounds are invalid.");
                            m_infoFigure.Style = InfoFigure.TextStyle.Error;
                            GC.KeepAlive(this);
                            return false;
                        }
                        else
                            return true;
                    }
                    else
                    {
                        highChannel = m_filterRange.LastChannel;
                        if (m_filterRange.FirstChannel == highChannel)
                            m_infoFigure.Text = String.Format(rangeMsg, "The specified channel does not exist.");
                        else
                            m_infoFigure.Text = String.Format(rangeMsg, "The specified channel range is invalid.");
                        m_infoFigure.Style = InfoFigure.TextStyle.Error;
                        GC.KeepAlive(this);
                        return false;
                    }
                }

                // Reached when the plane check fails after the frames passed.
                lowFrame = m_filterRange.LastPlane;
                if (m_filterRange.FirstPlane == lowFrame)
                    m_infoFigure.Text = String.Format(rangeMsg, "The specified plane is invalid.");
                else
                    m_infoFigure.Text = String.Format(rangeMsg, "The specified plane range is invalid.");
                m_infoFigure.Style = InfoFigure.TextStyle.Error;
                GC.KeepAlive(this);
                return false;

            }
            // Reached only when the frame check fails.
            if (m_filterRange.FirstFrame == m_filterRange.LastFrame)
                m_infoFigure.Text = String.Format(rangeMsg, "The specified time point is invalid.");
            else
                m_infoFigure.Text = String.Format(rangeMsg, "The specified time range is invalid.");
            m_infoFigure.Style = InfoFigure.TextStyle.Error;
            GC.KeepAlive(this);
            return false;
        }

        /**
         * Validate Selected Filter.
         */
        bool validateSelectedFilter()
        {
            // Builds a throwaway filter against the preview regions just to run validateArguments,
            // then disposes it if it is disposable; this method does not touch the Apply button
            // itself.
            var selectedDescriptor = m_selectedFilter;
            if (selectedDescriptor == null)
            {
                m_infoFigure.Text = "Select a filter.";
                m_infoFigure.Style = InfoFigure.TextStyle.Error;
                GC.KeepAlive(this);
                return false;
            }

            var filter = selectedDescriptor.createNewFilter();
            filter.setSource(m_previewInput);
            filter.setOutput(m_previewOutput);

            var sb = new StringBuilder();
            bool valid = filter.validateArguments(sb);
            (filter as IDisposable)?.Dispose();
            if (!valid)
            {
                m_infoFigure.Text = sb.ToString();
                m_infoFigure.Style = InfoFigure.TextStyle.Error;
            }
            GC.KeepAlive(this);
            return valid;
        }

        /// <summary>
        /// Sets the bounds of the given region, which callers pass as a copy of m_previewInput, and
        /// sets the canvas split axes. sacleXY is pixel width divided by pixel height. In native
        /// mode, with a canvas of 600x400, a ratio of 1 and filter bounds (0,0,1000,800), the
        /// window is (200,200,600,400). With bounds (10,10,100,100), the window (-240,-140,600,400)
        /// is cut down to the bounds themselves. The result is then clipped to the source plane
        /// rectangle.
        /// </summary>
        private void SetProcessingBounds(FilterRegion region)
        {
            int height, width;
            double zoomX, zoomY;
            var viewModel = m_viewerContext.getStackViewModel();
            var filterbounds = m_filterRange.Bounds;
            var sacleXY = viewModel!.getScope()!.PixelSize.X /
                viewModel!.getScope()!.PixelSize.Y;


            if (m_previewNative.Checked) {

                //calculate width and height in nativ zoom
                width = (int) ((double)m_stackViewCanvas.Width / (sacleXY));
                height = m_stackViewCanvas.Height;

                // Integer halves of the size difference centre the window; a negative value moves
                // it above or left of the bounds, and the intersection below removes that
                // overhang.
                var x = ((filterbounds.Width - width)/2);
                var left = filterbounds.X + x;

                var y = ((filterbounds.Height - height) / 2);
                var top = filterbounds.Y+ y;

                Rectangle regionRectangle = new Rectangle(left, top, width, height);
                region.Bounds = regionRectangle;

                var intersectRect = Rectangle.Intersect(region.Bounds,  filterbounds);
                region.Bounds = intersectRect;
            }
            else {

                region.Bounds = filterbounds;
            }

            // The source must be a ScopeFilterRegionSource, or this cast throws
            // InvalidCastException.
            var scopeRect =  ((ScopeFilterRegionSource)region.Source).Scope.GetPlaneRectangle(region.Frame, region.Plane);

                scopeRect.Intersect(region.Bounds);
                region.Bounds = scopeRect;
                // The display size comes from this copy of the rectangle passed through
                // RectUtil.Zoom with the pixel ratio horizontally; region.Bounds was already set
                // above.
                RectUtil.Zoom(ref scopeRect, sacleXY, 1.0);

            zoomX = (double)m_stackViewCanvas.Width / scopeRect.Width;
            zoomY = (double)m_stackViewCanvas.Height / scopeRect.Height;


            // Fit factor from canvas size to rectangle size, capped at 1. For a 1200x800 rectangle
            // on a 600x400 canvas it is 0.5, giving split axes at 300 and 200.
            var z = Math.Min(1.0, Math.Min(zoomX, zoomY));
            RectUtil.Zoom(ref scopeRect, z, z);
            var splitX = scopeRect.Width / 2;
             m_stackViewCanvas.SplitAxisX = splitX;
            var splitY = scopeRect.Height / 2;
             m_stackViewCanvas.SplitAxisY = splitY;
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Works on a copy of the preview input. It shows the original image only when the region's
        /// frame and plane exist in its source scope; otherwise the canvas's original image is
        /// cleared.
        /// </summary>
        void CreateStackViewOriginalImage()
        {
            var region = m_previewInput.createCopy();

            if ( region.Frame >= 0 )
            {
                var sourceImage = ((ScopeFilterRegionSource)region.Source).Scope;

                if ( region.Frame < sourceImage.Bounds.SizeT   &&
                     region.Plane >= 0                         &&
                    region.Plane <  ((ScopeFilterRegionSource)region.Source).Scope.GetSizeZ(region.Frame))
                {

                    SetProcessingBounds(region);
                    m_stackViewCanvas.OrginalImage = global::FilterModuleFunctions.ReadOrginalImage(region, m_stackViewCanvas.Width, m_stackViewCanvas.Height);
                    GC.KeepAlive(this);
                    return;
                }
            }
            m_stackViewCanvas.OrginalImage = null;
            GC.KeepAlive(this);
        }
        /**
         * Validate a filter instance. 
         */
        bool validateFilterInstance(Filter filter)
        {
            bool valid;
            var validationLog = new System.Text.StringBuilder();
            if (!filter.validateArguments(validationLog))
            {
                m_infoFigure.Text = validationLog.ToString();
                m_infoFigure.Style = InfoFigure.TextStyle.Error;
                valid = false;
            }
            else
            {
                valid = true;
            }

            m_okButton.Enabled = valid;
            GC.KeepAlive(this);
            return valid;
        }

        /**
         * Executes OnClick on selection if needed and restart preview.
         */
        void runPreviewOrRefresh()
        {
            if (!m_previewRegion.Checked) {
                runPreview();
            } else {
                CreateStackViewOriginalImage();
                m_stackViewCanvas.ForceRefresh();
            }
            GC.KeepAlive(this);
        }


        /**
         * Run a preview in the preview area.
         */
        void runPreview()
        {
            if (!validateDialog())
            {
                CreateStackViewOriginalImage();
                m_infoFigure.update();

                JobManager.cancelFamily(FilterGalleryJobFamily.Family);

                var cancelPreview = new PreviewJob(null, m_previewInput,
                                                   m_previewOutput);
                JobManager.schedule(cancelPreview);
                GC.KeepAlive(this);
                return;
            }

            var region = m_previewInput.createCopy();
            var outputRegion = m_previewOutput.createCopy();

            var sourceImage = ((ScopeFilterRegionSource)region.Source).Scope;
            // A frame or plane beyond the source scope skips the preview and reports the location
            // as missing.
            if (region.Frame < sourceImage.Bounds.SizeT   &&
                region.Plane < ((ScopeFilterRegionSource)region.Source).Scope.GetSizeZ(region.Frame))
            {
                SetProcessingBounds(region);

                // Is there anything to preview?
                if (region.Bounds.Width != 0 &&
                    region.Bounds.Height != 0)
                {
                    m_stackViewCanvas.OrginalImage = global::FilterModuleFunctions.ReadOrginalImage(region, m_stackViewCanvas.Width, m_stackViewCanvas.Height);
                    // The output copy takes the input's size and channels, so the filter maps
                    // regions of equal shape.
                    outputRegion.Size = region.Size;
                    outputRegion.Channels = region.Channels;

                    // Processing config
                    var filter = m_selectedFilter!.createNewFilter();
                    filter.setSource(region);
                    filter.setOutput(outputRegion);

                    JobManager.cancelFamily(FilterGalleryJobFamily.Family);
                    if (!validateFilterInstance(filter)) {
                        (filter as IDisposable)?.Dispose();
                        m_infoFigure.update();
                        GC.KeepAlive(this);
                        return;
                    }

                    // Plane and frame are shown 1-based: Plane 0 and Frame 2 are displayed as
                    // "plane:1, time point:3".
                    object[] args = {
                        region.Plane + 1,
                        region.Frame + 1,
                        region.Bounds.X,
                        region.Bounds.Y,
                        region.Bounds.Width,
                        region.Bounds.Height
                    };
                    m_infoFigure.Text = String.Format("Preview for plane:{0}, time point:{1}, x:{2}, y:{3}, width:{4}, height:{5}",
                                                      args);
                    m_infoFigure.Style = InfoFigure.TextStyle.Info;

                    var job = new PreviewJob(filter, region, outputRegion);

                    // Only failures come back through this handler, in handlePreviewJobFinished.
                    job.JobFinished += new JobFinishedEventHandler(handlePreviewJobFinished);

                    JobManager.schedule(job);

                }
                else
                {
                    m_infoFigure.Text = String.Format("No preview available: The filter region for plane {0}, time point {1} is empty.",
                                                      region.Plane + 1,
                                                      region.Frame + 1);
                    m_infoFigure.Style = InfoFigure.TextStyle.Info;
                    m_infoFigure.update();
                }
                GC.KeepAlive(this);
                return;
            }
            m_infoFigure.Text = String.Format("No preview available: The stack location plane {0}, time point {1} does not exist",
                                              region.Plane + 1,
                                              region.Frame + 1);
            m_infoFigure.Style = InfoFigure.TextStyle.Error;
            m_infoFigure.update();
            GC.KeepAlive(this);
        }

        /**
         * Run filter on stack model.
         */
        void runFilter()
        {
            if (!validateDialog())
                return;

            // Processing config
            var filter = m_selectedFilter!.createNewFilter();
            // Both source and output will be equal.
            var region = m_filterRange.CreateFilterRegion(m_filterRange.FirstPlane, m_filterRange.FirstFrame);
            
            
            filter.setSource(region);
            filter.setOutput(region);

            JobManager.cancelFamily(FilterGalleryJobFamily.Family);

            // A filter that fails validation is disposed and nothing is executed; the failure
            // message is already in the info figure.
            if (!validateFilterInstance(filter)) {
                (filter as IDisposable)?.Dispose();
            }
            else
            {
                var command = new FilterCommand(new FilterRangeJob(filter, m_filterRange), m_filterRange.Copy());
                command.setDescription(m_selectedFilter.FilterDescriptor.getName());
                calnera.Browser.ExecuteCommand(command);
            }
            GC.KeepAlive(this);
        }
        #endregion

        #region UI Handling

        /// <summary>
        /// Delegate target that handlePreviewJobFinished passes to BrowserUI.RunUI to disable
        /// Apply.
        /// </summary>
        void updateOkButton(bool enabled)
        {
            m_okButton.Enabled = enabled;
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Reacts only to PreviewJobs that end with JobResult.Error: it shows the job's error
        /// message and disables Apply. Successful jobs change nothing here.
        /// </summary>
        void handlePreviewJobFinished(Job job)
        {
            if (job is PreviewJob previewJob &&
                job.Result == JobResult.Error)
            {
                m_infoFigure.Text = previewJob.ErrorMessage;
                m_infoFigure.Style = InfoFigure.TextStyle.Error;
                m_infoFigure.update();
                calnera.BrowserUI.RunUI<bool>(updateOkButton, false);
            }
            GC.KeepAlive(this);
        }

        /*
         * Filter selected event handling. 
         */
        void handleFilterSelected(object? sender, EventArgs e)
        {

            var oldSelection = m_selectedFilter;
            if (oldSelection != null)
            {
                oldSelection.OnChanged -= m_propertyChangedHandler!;
            }

            m_selectedFilter = m_filterList.SelectedDescriptor;

            m_propertyEditor.SetSelection(m_selectedFilter);

            if (m_selectedFilter is FilterDescriptorWrapper descriptor)
            {
                var filter = descriptor.FilterDescriptor;
                m_descriptionLabel.Text = filter.getName() + "\r\n\r\n" + filter.getDescription();
            }
            else
                m_descriptionLabel.Text = "No filter selected.";

            var newSelection = m_selectedFilter;
            if (newSelection != null) {
                newSelection.OnChanged += m_propertyChangedHandler!;
            }

            runPreview();
        }

        /*
         * Filter property changed event.
         */
        void handleFilterPropertyChanged(FilterDescriptorWrapper sender)
        {
            runPreview();
        }

        /*
         * Filter region changed event.
         */
        void handleFilterRegionModified(object? sender, EventArgs e)
        {
            m_previewInput = m_filterRange!.CreateFilterRegion(m_filterRange.FirstPlane,
                                                               m_filterRange.FirstFrame);
            if (m_previewOutput != null)
            {
                runPreview();
            }
        }
        
        #endregion

        #region Dialog Buttons
        /// <summary>
        /// Unhooks the canvas before the filter runs. runFilter returns early if validation fails,
        /// but the dialog closes in either case.
        /// </summary>
        void handleOkClicked(object? sender, EventArgs e)
        {
            m_stackViewCanvas.StackViewModel = null;
            runFilter();
            Close();
        }

        /// <summary>
        /// Clicking the button that is already checked does nothing. Otherwise the clicked button
        /// becomes the only checked source button and the preview is recomputed, because the source
        /// changes the processing bounds.
        /// </summary>
        void handlePreviewModeClicked(object? sender, EventArgs e)
        {
            if (sender is ToolStripButton button)
            {
                if (!button.Checked)
                {
                    m_previewNative.Checked = m_previewNative == button;
                    m_previewRegion.Checked = m_previewRegion == button;
                    runPreview();
                }
            }
        }

        /// <summary>
        /// Radio behaviour over the four view buttons; clicking the checked one does nothing. The
        /// mapping as coded is: m_showNone to Native, m_showAll to FitSize, m_showSplitH to VSplit
        /// and m_showSplitV to HSplit. Invalidate repaints the canvas in the new mode.
        /// </summary>
        void handleViewModeClicked(object? sender, EventArgs e)
        {
            if (sender is ToolStripButton button)
            {
                if (!button.Checked)
                {
                    if (sender == m_showNone)
                    {
                        m_showNone.Checked = true;
                        m_showAll.Checked = false;
                        m_showSplitV.Checked = false;
                        m_showSplitH.Checked = false;
                        m_stackViewCanvas.ViewMode = ImageViewMode.Native;

                    }
                    else if (sender == m_showAll)
                    {
                        m_showNone.Checked = false;
                        m_showAll.Checked = true;
                        m_showSplitV.Checked = false;
                        m_showSplitH.Checked = false;
                        m_stackViewCanvas.ViewMode = ImageViewMode.FitSize;
                    }
                    else if (sender == m_showSplitH)
                    {
                        m_showNone.Checked = false;
                        m_showAll.Checked = false;
                        m_showSplitV.Checked = false;
                        m_showSplitH.Checked = true;
                        m_stackViewCanvas.ViewMode = ImageViewMode.VSplit;
                    }
                    else if (sender == m_showSplitV)
                    {
                        m_showNone.Checked = false;
                        m_showAll.Checked = false;
                        m_showSplitV.Checked = true;
                        m_showSplitH.Checked = false;
                        m_stackViewCanvas.ViewMode = ImageViewMode.HSplit;
                    }
                    m_stackViewCanvas.Invalidate();
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Showing the filter list doubles the right pane, capped at the form width minus 200: a
        /// pane of 500 in a 1200 form becomes 1000, and in a 1000 form it becomes 800. Columns
        /// split 50/50 and the splitter minimum becomes 500. Hiding halves the width, gives column
        /// 1 all of it and sets the minimum to 256. The preview then refreshes for the new canvas
        /// size.
        /// </summary>
        void handleShowFilterPanelButtonClicked(object? sender, EventArgs e)
        {
            m_filterLayoutPane.Visible = !m_filterLayoutPane.Visible;
            if (m_filterLayoutPane.Visible)
            {
                m_showFilterPanelButton.Image = m_hideFilterImage;
                m_filterList.Focus();
                m_rightLayoutPane.SuspendLayout();
               
                int width = m_rightLayoutPane.Width*2;
               
                width = Math.Min(Width - 200, width);
              
                m_rightLayoutPane.Width = width;
                m_rightLayoutPane.ColumnStyles[0].Width= 50;
                m_rightLayoutPane.ColumnStyles[1].Width = 50;
                m_spacer.MinSize = 500;
                m_rightLayoutPane.ResumeLayout(true);

            } else {
                m_showFilterPanelButton.Image = m_showFilterImage;
                m_okButton.Focus();
                m_rightLayoutPane.SuspendLayout();
                var width = (m_rightLayoutPane.Width / 2);
                m_rightLayoutPane.Width = width;
               m_rightLayoutPane.ColumnStyles[0].Width = 0;
               m_rightLayoutPane.ColumnStyles[1].Width = 100;
                m_spacer.MinSize = 256; 
                m_rightLayoutPane.ResumeLayout(true);
                PerformLayout();
            }
            runPreviewOrRefresh();
        }

        /// <summary>
        /// Moving the splitter resizes the canvas, so the preview is refreshed or rerun.
        /// </summary>
        void handleSplitterMoved(object? sender, SplitterEventArgs e) 
        {
            runPreviewOrRefresh();
        }
        #endregion
        #endregion

        #region Designer

        /// <summary>
        /// Lays out the form: the preview pane fills the left, then the splitter and the right
        /// table are docked right. The table holds the filter list in column 0 across four rows,
        /// and region, description, properties and buttons in column 1. Its rows are auto, 30
        /// percent, 70 percent and auto. Close has DialogResult.Cancel and is the CancelButton.
        /// Size is set last while the form is hidden, so OnSizeChanged starts no preview.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.Resources.ResourceManager("calnera.browser.filter.FilterGalleryDialog", System.Reflection.Assembly.GetExecutingAssembly());
            components = new System.ComponentModel.Container();
            m_regionBox = new System.Windows.Forms.GroupBox();
            m_filterList = new FilterSelectionControl();
            m_propertyBox = new System.Windows.Forms.GroupBox();
            m_descriptionLabel = new System.Windows.Forms.TextBox();
            m_okButton = new System.Windows.Forms.Button();
            m_leftLayoutPane = new System.Windows.Forms.Panel();
            m_filterLayoutPane = new System.Windows.Forms.Panel();
            m_helpProvider = new BrowserControls.ContextHelpProvider(components);
            m_showFilterPanelButton = new System.Windows.Forms.Button();
            m_rightLayoutPane = new System.Windows.Forms.TableLayoutPanel();
            var descriptionBox = new System.Windows.Forms.GroupBox();
            var filterBox = new System.Windows.Forms.GroupBox();
            var buttonPanel = new BrowserControls.DialogButtonPanel();
            var cancelButton = new System.Windows.Forms.Button();
            m_spacer = new System.Windows.Forms.Splitter();
            m_rightLayoutPane.SuspendLayout();
            filterBox.SuspendLayout();
            descriptionBox.SuspendLayout();
            m_filterLayoutPane.SuspendLayout();
            buttonPanel.SuspendLayout();
            SuspendLayout();
            // 
            // m_rightLayoutPane
            // 
            m_rightLayoutPane.ColumnCount = 2;
            m_rightLayoutPane.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            m_rightLayoutPane.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            m_rightLayoutPane.Controls.Add(m_regionBox, 1, 0);
            m_rightLayoutPane.Controls.Add(descriptionBox, 1, 1);
            m_rightLayoutPane.Controls.Add(m_propertyBox, 1, 2);
            m_rightLayoutPane.Controls.Add(buttonPanel, 1, 3);
            m_rightLayoutPane.Controls.Add(m_filterLayoutPane, 0, 0);
            m_rightLayoutPane.Dock = System.Windows.Forms.DockStyle.Right;
            m_rightLayoutPane.Location = new System.Drawing.Point(528, 0);
            m_rightLayoutPane.Name = "m_rightLayoutPane";
            m_rightLayoutPane.Padding = new System.Windows.Forms.Padding(3, 0, 8, 0);
            m_rightLayoutPane.RowCount = 4;
            m_rightLayoutPane.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_rightLayoutPane.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
            m_rightLayoutPane.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 70F));
            m_rightLayoutPane.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_rightLayoutPane.Size = new System.Drawing.Size(500, 562);
            m_rightLayoutPane.TabIndex = 0;
            m_rightLayoutPane.SetRowSpan(m_filterLayoutPane, 4);
            // 
            // m_filterLayoutPane
            // 
            m_filterLayoutPane.Controls.Add(filterBox);
            m_filterLayoutPane.Dock = System.Windows.Forms.DockStyle.Fill;
            m_filterLayoutPane.Location = new System.Drawing.Point(528, 0);
            m_filterLayoutPane.Name = "m_filterLayoutPane";
            m_filterLayoutPane.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
            m_filterLayoutPane.Size = new System.Drawing.Size(256, 562);
            m_filterLayoutPane.TabIndex = 0;
            // 
            // m_regionBox
            // 
            m_regionBox.AutoSize = true;
            m_regionBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            m_regionBox.Dock = System.Windows.Forms.DockStyle.Fill;
            m_regionBox.Location = new System.Drawing.Point(6, 3);
            m_regionBox.Name = "m_regionBox";
            m_regionBox.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            m_regionBox.Size = new System.Drawing.Size(239, 10);
            m_regionBox.TabIndex = 1;
            m_regionBox.TabStop = false;
            m_regionBox.Text = "Filter Region";
            // 
            // m_descriptionLabel
            // 
            m_descriptionLabel.Name = "m_descriptionLabel";
            m_descriptionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            m_descriptionLabel.Text = "No filter selected.";
            m_descriptionLabel.ReadOnly = true;
            m_descriptionLabel.BackColor = System.Drawing.SystemColors.Control;
            m_descriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_descriptionLabel.WordWrap = true;
            m_descriptionLabel.Multiline = true;
            m_descriptionLabel.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // descriptionBox
            // 
            descriptionBox.AutoSize = true;
            descriptionBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            descriptionBox.Dock = System.Windows.Forms.DockStyle.Fill;
            descriptionBox.Location = new System.Drawing.Point(6, 3);
            descriptionBox.Name = "m_descriptionBox";
            descriptionBox.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            descriptionBox.Size = new System.Drawing.Size(239, 10);
            descriptionBox.TabIndex = 2;
            descriptionBox.TabStop = false;
            descriptionBox.Text = "Filter Description";
            descriptionBox.Controls.Add(m_descriptionLabel);
            // 
            // filterBox
            // 
            filterBox.Controls.Add(m_filterList);
            filterBox.Dock = System.Windows.Forms.DockStyle.Fill;
            filterBox.Location = new System.Drawing.Point(6, 19);
            filterBox.Name = "filterBox";
            filterBox.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            filterBox.Size = new System.Drawing.Size(280, 247);
            filterBox.TabIndex = 3;
            filterBox.TabStop = false;
            filterBox.Text = "Available Filters";
            // 
            // m_filterList
            // 
            m_filterList.Dock = System.Windows.Forms.DockStyle.Fill;
            m_filterList.Name = "m_filterList";
            m_filterList.SelectedDescriptorChanged += new System.EventHandler(handleFilterSelected);
            // 
            // m_propertyBox
            // 
            m_propertyBox.Dock = System.Windows.Forms.DockStyle.Fill;
            m_propertyBox.Location = new System.Drawing.Point(6, 272);
            m_propertyBox.Name = "m_propertyBox";
            m_propertyBox.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            m_propertyBox.Size = new System.Drawing.Size(239, 300);
            m_propertyBox.TabIndex = 3;
            m_propertyBox.TabStop = false;
            m_propertyBox.Text = "Filter Properties";
            // 
            // buttonPanel
            // 
            buttonPanel.BorderStyle = BrowserControls.DialogButtonPanel.DialogButtonPanelBorderStyle.None;
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(m_okButton);
            buttonPanel.Controls.Add(m_showFilterPanelButton);
            buttonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            buttonPanel.Location = new System.Drawing.Point(6, 525);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
            buttonPanel.Size = new System.Drawing.Size(245, 34);
            buttonPanel.TabIndex = 3;
            m_showFilterImage = resources.GetObject("showFilters") as System.Drawing.Image;
            m_hideFilterImage = resources.GetObject("hideFilters") as System.Drawing.Image;
            // 
            // m_showFilterPanelButton
            // 
            m_showFilterPanelButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            m_showFilterPanelButton.Location = new System.Drawing.Point(5, 5);
            m_showFilterPanelButton.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            m_showFilterPanelButton.Name = "m_showFilterPanelButton";
            m_showFilterPanelButton.Size = new System.Drawing.Size(23, 23);
            m_showFilterPanelButton.TabIndex = 3;
            m_showFilterPanelButton.Text = "";
            m_showFilterPanelButton.UseVisualStyleBackColor = true;
            m_showFilterPanelButton.Image = m_hideFilterImage;
            m_showFilterPanelButton.Click += new System.EventHandler(handleShowFilterPanelButtonClicked);
            // 
            // cancelButton
            // 
            cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(174, 5);
            cancelButton.Margin = new System.Windows.Forms.Padding(9, 0, 0, 0);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(65, 23);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Close";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_okButton
            // 
            m_okButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            m_okButton.Location = new System.Drawing.Point(90, 5);
            m_okButton.Margin = new System.Windows.Forms.Padding(9, 0, 0, 0);
            m_okButton.Name = "m_okButton";
            m_okButton.Size = new System.Drawing.Size(75, 23);
            m_okButton.TabIndex = 1;
            m_okButton.Text = "Apply filter";
            m_okButton.UseVisualStyleBackColor = true;
            m_okButton.Click += new System.EventHandler(handleOkClicked);
            // 
            // m_spacer
            // 
            m_spacer.BackColor = System.Drawing.SystemColors.ControlDark;
            m_spacer.Dock = System.Windows.Forms.DockStyle.Right;
            m_spacer.Location = new System.Drawing.Point(524, 0);
            m_spacer.MinExtra = 300;
            m_spacer.MinSize = 500;
            m_spacer.Name = "spacer";
            m_spacer.Size = new System.Drawing.Size(4, 562);
            m_spacer.TabIndex = 1;
            m_spacer.TabStop = false;
            m_spacer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(handleSplitterMoved);
            // 
            // m_leftLayoutPane
            // 
            m_leftLayoutPane.Dock = System.Windows.Forms.DockStyle.Fill;
            m_leftLayoutPane.Location = new System.Drawing.Point(0, 0);
            m_leftLayoutPane.Name = "m_leftLayoutPane";
            m_leftLayoutPane.Size = new System.Drawing.Size(700, 500);
            m_leftLayoutPane.TabIndex = 0;
            // 
            // FilterGalleryDialog
            // 
            AcceptButton = m_okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = cancelButton;
            MinimumSize = new System.Drawing.Size(1000, 480);
            Controls.Add(m_leftLayoutPane);
            Controls.Add(m_spacer);
            Controls.Add(m_rightLayoutPane);
            m_helpProvider.SetHelpID(this, 3406);
            Name = "FilterGalleryDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            MinimizeBox = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Filter Gallery";
            m_rightLayoutPane.ResumeLayout(false);
            m_rightLayoutPane.PerformLayout();
            m_filterLayoutPane.ResumeLayout(false);
            m_filterLayoutPane.PerformLayout();
            descriptionBox.ResumeLayout(false);
            filterBox.ResumeLayout(false);
            buttonPanel.ResumeLayout(false);
            ResumeLayout(false);
            m_isResizing = false;
            Size = new System.Drawing.Size(1200, 700);
        }

        #endregion
     
    }
}
