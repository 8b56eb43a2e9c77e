using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

using System.Windows.Media;

using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.shareui.controls;

using Vision.Wpf.Controls;

using Color = System.Windows.Media.Color;
using histogram = calnera.shareui.controls.histogram;

using calnera;

using calnera.browser;


namespace HistogramPanel
{
    class HistogramController
    {
        #region Private fields

        readonly HistogramViewModel viewModel;

        histogram.HistogramData histogramData = null;

        private ViewerContext viewerContext = null;

        const string CurrentViewRegion = "Current View";
        const string SelectedObjectRegion = "Selected Object";
        const string CurrentPlaneRegion = "Current Plane";
        const string PlanesOfTimePointRegion = "All Planes for current Time Point";
        const string PlaneOverTimePointsRegion = "All Time Points for current Plane";
        const string ImageSetRegion = "Current Image Set";

        readonly Object histogramJobFamilie = new Object();

        List<long> selectedIds = new List<long>();

        bool suspendComputeHistogram = false;

        double colorRangeMin;
        double colorRangeMax;

        #endregion


        #region Construction
        /// <summary>
        /// Constructor of HistogramController class.
        /// </summary>
        /// <param name="vm"></param>
        public HistogramController(HistogramViewModel vm)
        {
            viewModel = vm;
            viewModel.PropertyChanged += On_ViewModel_PropertyChanged;

            viewModel.UseCustomRange = RelayCommand.Create(SetCustomRange);
            viewModel.UseFullRange = RelayCommand.Create(SetFullRange);
        }
        #endregion


        #region Events
        /// <summary>
        /// Viewer context that is used by this controller
        /// </summary>
        public ViewerContext ViewerContext
        {
            get => viewerContext;
            set
            {
                // Assigning the same context again is a no-op. Without this check, handlers could
                // be attached twice.
                if (viewerContext == value) return;

                if (viewerContext != null)
                {
                    // Disconnect events from old context
                    viewerContext.DocumentChanged -= ViewerContext_DocumentChanged;
                    viewerContext.ScopeChanged -= ViewerContext_ScopeChanged;
                    viewerContext.ViewPortChanged -= ViewerContext_ViewPortChanged;
                    viewerContext.PlaneChanged -= ViewerContext_PlaneChanged;
                    viewerContext.FrameChanged -= ViewerContext_FrameChanged;
                    viewerContext.ViewerTypeChanging -= ViewerContext_ViewerTypeChanging;
                    viewerContext.ViewerTypeChanged -= ViewerContext_ViewerTypeChanged;

                    // Remove selection
                    viewerContext.getStackViewModel().getViewSelection().ViewSelectionChanged -= HistogramController_ViewSelectionChanged;

                    // Disconnect document
                    Document_DisconnectEvents(viewerContext.getDocument());
                }

                viewerContext = value;

                // Cancel computation
                Browser.JobManager.cancelFamily(histogramJobFamilie);

                if (viewerContext != null)
                {
                    // Connect events of new context
                    viewerContext.DocumentChanged += ViewerContext_DocumentChanged;
                    viewerContext.ScopeChanged += ViewerContext_ScopeChanged;
                    viewerContext.ViewPortChanged += ViewerContext_ViewPortChanged;
                    viewerContext.PlaneChanged += ViewerContext_PlaneChanged;
                    viewerContext.FrameChanged += ViewerContext_FrameChanged;
                    viewerContext.ViewerTypeChanging += ViewerContext_ViewerTypeChanging;
                    viewerContext.ViewerTypeChanged += ViewerContext_ViewerTypeChanged;

                    // Set selection
                    viewerContext.getStackViewModel().getViewSelection().ViewSelectionChanged += HistogramController_ViewSelectionChanged;

                    // Connect document events
                    Document_ConnectEvents(viewerContext.getDocument());
                }

                CompleteUpdate();
            }
        }

        /// <summary>
        /// Histogram data object (can be null if not computed yet)
        /// </summary>
        histogram.HistogramData HistogramData
        {
            get => histogramData;
            set
            {
                if (histogramData != null) histogramData.Changed -= HistogramData_Changed;
                histogramData = value;
                if (histogramData != null) histogramData.Changed += HistogramData_Changed;
            }
        }

        /// <summary>
        /// Get current image scope from viewer context
        /// </summary>
        /// <returns></returns>
        IImage5D GetImage()
        {
            return ViewerContext?.getStackViewModel()?.getScope();
        }
        #endregion


        #region Viewermodel events
        /// <summary>
        /// A property of the ViewModel has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void On_ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HistogramViewModel.SelectedChannels))
            {
                UpdateHistogramDisplayChannels();
            }
            if (e.PropertyName == nameof(HistogramViewModel.SelectedRegion))
            {
                ComputeHistogram();
            }
            if (e.PropertyName == nameof(HistogramViewModel.HitTestResult))
            {
                string toolTipString = string.Empty;

                if (viewModel.HitTestResult != null && viewModel.HitTestResult.Entries.Count > 0)
                {
                    HistogramHitTestResultEntry firstEntry = viewModel.HitTestResult.Entries.First();
                    // The bin's start is rounded up and its end rounded down, so only whole
                    // intensities inside the bin are shown. A bin covering 10.0 to 10.9 shows the
                    // single value 10.
                    int iStart = (int)System.Math.Ceiling(firstEntry.IntensityStart);
                    int iEnd = (int)System.Math.Floor(firstEntry.IntensityEnd);
                    if (iEnd - iStart == 0) toolTipString = "Intensitiy: " + iStart.ToString();
                    else toolTipString = "Intensities: " + iStart.ToString() + "..." + iEnd.ToString();

                    foreach (HistogramHitTestResultEntry entry in viewModel.HitTestResult.Entries)
                    {
                        string channelName = ChannelLabelProvider.GetLabel(GetImage(), entry.Row.Channel);
                        toolTipString += Environment.NewLine + channelName + ": " + entry.Count.ToString();
                    }
                }

                viewModel.HistogramToolTip = toolTipString;
            }
            if (e.PropertyName == nameof(HistogramViewModel.LinesStyleActive))
            {
                UpdateDisplayRowColors();
            }
         }
        #endregion


        #region ViewerContext events

        /// <summary>
        /// Viewer type changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ViewerContext_ViewerTypeChanged(object sender, EventArgs e)
        {
            // The handler is attached to whatever selection the new viewer type exposes. It pairs
            // with the detach in ViewerTypeChanging, so it stays attached exactly once.
            if (ViewerContext.getStackViewModel().getViewSelection() != null)
            {
                ViewerContext.getStackViewModel().getViewSelection().ViewSelectionChanged += HistogramController_ViewSelectionChanged;
            }
        }

        /// <summary>
        /// Viewer type changing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ViewerContext_ViewerTypeChanging(object sender, EventArgs e)
        {
            if (ViewerContext.getStackViewModel().getViewSelection() != null)
            {
                ViewerContext.getStackViewModel().getViewSelection().ViewSelectionChanged -= HistogramController_ViewSelectionChanged;
            }
        }
        #endregion


        #region Document events

        /// <summary>
        /// Disconnect all event handlers of document
        /// </summary>
        /// <param name="doc"></param>
        void Document_DisconnectEvents(Document doc)
        {
            if (doc != null)
            {
                doc.ColorSettingsChanged -= Doc_ColorSettingsChanged;
                doc.RegionModified -= Doc_RegionModified;
                doc.ObjectChanged -= Doc_ObjectChanged;
                doc.ChannelNameChanged -= Doc_ChannelNameChanged;
                doc.StructureChanged -= Doc_StructureChanged;
            }
        }

        /// <summary>
        /// Connect all event handlers of document
        /// </summary>
        /// <param name="doc"></param>
        void Document_ConnectEvents(Document doc)
        {
            if (doc != null)
            {
                doc.ColorSettingsChanged += Doc_ColorSettingsChanged;
                doc.RegionModified += Doc_RegionModified;
                doc.ObjectChanged += Doc_ObjectChanged;
                doc.ChannelNameChanged += Doc_ChannelNameChanged;
                doc.StructureChanged += Doc_StructureChanged;
            }
        }

        /// <summary>
        /// Anything changed on document scheme
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Doc_StructureChanged(object sender, DocumentStructureChangedEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                if (e.IsChannelChange)
                {
                    if(viewerContext != null && e.Image == viewerContext.getStackViewModel().getScope())
                        CompleteUpdate();
                }
                // Other changes are ignored
            });
        }

        /// <summary>
        /// A channel name has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Doc_ChannelNameChanged(object sender, ChannelNameEventArgs e)
        {
            BrowserUI.RunUI(RefreshChannels);
        }

        /// <summary>
        /// Some objects changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Doc_ObjectChanged(object sender, ObjectEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                if (viewModel.SelectedRegion == SelectedObjectRegion)
                {
                    // The histogram is recomputed only when a changed object is one of the ids
                    // used in the last computation.
                    if (selectedIds.Any(id => e.ObjectIds.Contains(id)))
                    { 
                        ComputeHistogram();
                    }
                }
            });
        }

        /// <summary>
        /// The document region has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Doc_RegionModified(object sender, RegionModifiedEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                // Check if modification affects the currently computed histogram
                bool requiresUpdate = false;

                // If stackViewModel is not available, there is no current image (no document?), 
                // therefore we don't need to update the histogram

                StackViewModel viewModel = ViewerContext?.getStackViewModel();
                if (viewModel == null) return;

                // A global modification always triggers a recompute, whatever region is selected.
                if (e.Global)
                {
                    requiresUpdate = true;
                }
                else
                {
                    IImage5D viewImage = viewModel?.getScope();

                    // Check which regions the histogram is currently computed for
                    switch (this.viewModel.SelectedRegion)
                    {
                        // Check if the change appears on the current plane
                        case CurrentPlaneRegion:
                            {
                                requiresUpdate = viewImage == e.Image &&
                                                 viewModel.getTick() == e.Frame &&
                                                 viewModel.getPlane() == e.Plane;
                            }
                            break;

                        // Check if the change appears on current plane
                        case PlaneOverTimePointsRegion:
                            {
                                requiresUpdate = viewImage == e.Image && viewModel.getPlane() == e.Plane;
                            }
                            break;

                        // Check if the change appears on current time point
                        case PlanesOfTimePointRegion:
                            {
                                requiresUpdate = viewImage == e.Image && viewModel.getTick() == e.Frame;
                            }
                            break;

                        // Check if any of the change appears on image set
                        case ImageSetRegion:
                            {
                                requiresUpdate = viewImage == e.Image;
                            }
                            break;

                        // Check if the change appears on the current view
                        case CurrentViewRegion:
                            {
                                Rectangle viewBounds = viewModel.getViewBounds();
                                double zoom = viewModel.getZoomFactor();
                                viewBounds = new Rectangle((int)(viewBounds.Left / zoom), (int)(viewBounds.Top / zoom),
                                                           (int)(viewBounds.Width / zoom), (int)(viewBounds.Height / zoom));
                                requiresUpdate = viewImage == e.Image &&
                                                 viewModel.getTick() == e.Frame &&
                                                 viewModel.getPlane() == e.Plane;
                                // The view region also requires the edit to overlap the visible
                                // rectangle, scaled to image pixels as in GetRois.
                                if (!e.ModifiedRect.IntersectsWith(viewBounds))
                                {
                                    requiresUpdate = false;
                                }
                            }
                            break;

                        // Check if the change appears on the current selection
                        case SelectedObjectRegion:
                            {
                                // These regions are built from selectedIds as the last
                                // ComputeHistogram left them, not from the live selection. A null
                                // entry in the array would throw here.
                                var rois = CreateRoisForSelectedItems();
                                for (int i = 0; i < rois.Length; i++)
                                {
                                    histogram.Roi roi = rois[i];
                                    if (roi.FirstFrame <= e.Frame && roi.LastFrame >= e.Frame &&
                                        roi.FirstPlane <= e.Plane && roi.LastPlane >= e.Plane)
                                    {
                                        Rectangle roiRect = roi.Bounds;
                                        if (roiRect.IntersectsWith(e.ModifiedRect))
                                        {
                                            requiresUpdate = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }

                if (requiresUpdate)
                {
                    ComputeHistogram();
                }
            });
        }

        /// <summary>
        /// Some channel colors or ranges have changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Doc_ColorSettingsChanged(object sender, ColorSettingsEventArgs e)
        {
            if (viewerContext != null && viewerContext.hasDocument())
            {
                // Causes is compared with ==, so only a change that is exactly Range or exactly
                // ChannelColor is handled here. Unlike the other handlers, this one does not post
                // to the UI thread.
                if (e.Causes == ColorSettingsEventArgs.ChangedSettings.Range)
                {
                    UpdateMinMax();
                }
                if (e.Causes == ColorSettingsEventArgs.ChangedSettings.ChannelColor)
                {
                    RefreshChannels();
                }
            }
        }
        #endregion


        #region StackViewModel events

        /// <summary>
        /// The current frame has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ViewerContext_FrameChanged(object sender, FramePlaneEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                // Frame changes matter only to regions tied to the current frame. A region that
                // covers all frames at the current plane is not affected.
                if (viewModel.SelectedRegion == CurrentPlaneRegion || viewModel.SelectedRegion == CurrentViewRegion || viewModel.SelectedRegion == PlanesOfTimePointRegion)
                {
                    ComputeHistogram();
                }
                // Other regions are not affected by frame changes
            });
        }

        /// <summary>
        /// The current plane has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ViewerContext_PlaneChanged(object sender, FramePlaneEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                // Plane changes matter only to regions tied to the current plane. A region that
                // covers all planes at the current frame is not affected.
                if (viewModel.SelectedRegion == CurrentPlaneRegion || viewModel.SelectedRegion == CurrentViewRegion || viewModel.SelectedRegion == PlaneOverTimePointsRegion)
                {
                    ComputeHistogram();
                }
                // Other regions are not affected by plane changes
            });
        }

        /// <summary>
        /// The selection in the viewer (e.g. selected objects) has changed
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        void HistogramController_ViewSelectionChanged(object source, ViewSelectionEventArgs args)
        {
            BrowserUI.RunUI(() =>
            {
                if (viewModel.SelectedRegion == SelectedObjectRegion)
                {
                    ComputeHistogram();
                }
            });
        }

        /// <summary>
        /// The current view visualizing some part of an image has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ViewerContext_ViewPortChanged(object sender, ViewPortChangedEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                // Moves, resizes and zooms change the visible image region. Other viewport
                // changes leave the current-view histogram valid.
                if (e.Contains(ViewPortChange.Offset) || e.Contains(ViewPortChange.Bounds) || e.Contains(ViewPortChange.ZoomFactor))
                {
                    if (viewModel.SelectedRegion == CurrentViewRegion)
                    {
                        ComputeHistogram();
                    }
                }
                // Other regions are not affected by view port changes
            });
        }

        /// <summary>
        /// The document currently visualized by viewer has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void ViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            BrowserUI.RunUI(() =>
            {
                // The old document is disconnected before the new one is connected, so document
                // events stay attached to one document only.
                Document_DisconnectEvents(args.OldDocument);
                Document_ConnectEvents(args.NewDocument);

                CompleteUpdate();
            });
        }

        /// <summary>
        /// The scope of viewed image has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ViewerContext_ScopeChanged(object sender, ScopeEventArgs e)
        {
            BrowserUI.RunUI(CompleteUpdate);
        }
        #endregion


        #region Helper methods

        /// <summary>
        /// Update everything!
        /// </summary>
        void CompleteUpdate()
        {
            var image = GetImage();
            // A null image or an unsupported pixel type disables the panel and drops any old data.
            // UpdateMinMax, UpdateRegions and ComputeHistogram each return early for a null image.
            viewModel.IsEnabled = image != null && CurrentPixelTypeSupport();
            viewModel.UseRangeRounding = image != null && image.PixelType != PixelType.Float32;
            // This check must come after the null test. CurrentPixelTypeSupport reads
            // GetImage().PixelType without a null check, and || short-circuits before it.
            if (image == null || !CurrentPixelTypeSupport())
            {
                viewModel.Histogram = null;
                HistogramData = null;
            }
            UpdateMinMax();
            UpdateRegions();
            RefreshChannels();
            ComputeHistogram();
        }

        /// <summary>
        /// Refresh available channels
        /// </summary>
        void RefreshChannels()
        {
            var image = GetImage();
            if (image == null)
            {
                viewModel.SelectedChannels = new List<Channel>();
                viewModel.Channels = null;
            }
            else
            {
                // Channel ids run from 0 to SizeC-1, matching the row indices of the histogram
                // data.
                var res = Enumerable.Range(0, (int)image.Bounds.SizeC).Select(id => new Channel(id)).ToList();
                foreach (var ch in res)
                {
                    var cs = image.GetChannelSettings(ch.Id);
                    ch.Name = ChannelLabelProvider.GetLabel(image, ch.Id);
                    // The 101 passed to CreateBrush is kept as given.
                    ch.ChannelColor = cs.Gradient.CreateBrush(true, 101);
                }

                viewModel.Channels = res;
            }
        }

        /// <summary>
        /// DefaultColor for Channel
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <returns></returns>
        Color GetChannelForColor(int channelNumber)
        {
            // Colours repeat every six channels, so channel 6 draws in red like channel 0. Case 5
            // and the default both give black.
            switch (channelNumber % 6)
            {
                case 0:
                    return Colors.Red;

                case 1:
                    return Colors.Green;

                case 2:
                    return Colors.Blue;

                case 3:
                    return Colors.Yellow;

                case 4:
                    return Colors.Magenta;

                case 5:
                    return Colors.Black;

                default:
                    return Colors.Black;
            }
        }

        /// <summary>
        /// Current documents is compatible to histogram
        /// </summary>
        /// <returns></returns>
        bool CurrentPixelTypeSupport()
        {
            var pixelType = GetImage().PixelType;
            // uint64 and float32 images are not supported, so the panel is disabled for them.
            if (pixelType == PixelType.Float64 || pixelType == PixelType.Float32)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compute histogram and show it
        /// </summary>
        void ComputeHistogram()
        {
            // Any earlier job is cancelled before the suspend and image checks. A request that
            // ends early therefore still stops the pending result from landing on stale data.
            Browser.JobManager.cancelFamily(histogramJobFamilie);

            if (suspendComputeHistogram)
                return;

            var image = GetImage();
            if (image != null)
            {
                if (!CurrentPixelTypeSupport())
                {
                    return;
                }

                var rois = GetRois();

                // An empty ROI list clears both the data and the display, so no histogram from an
                // earlier region stays visible.
                if (rois.Length == 0) // No plane selected -> nothing to do
                {
                    HistogramData = null;
                    viewModel.Histogram = null;
                    return;
                }

                var job = new histogram.HistogramJob(ViewerContext.getDocument(), image);
                job.Family = histogramJobFamilie;
                // 8-bit images get one bin per value (256). Every other supported integer type
                // gets 65536 bins, which is one bin per value for 16-bit data.
                int size = 256;
                if (image.PixelType != PixelType.uint8)
                {
                    size = 256 * 256;
                }

                // There is one row per channel, all using part 0. The display looks rows up by
                // channel index, so row index must equal channel id.
                var initialRows = Enumerable.Range(0, (int)image.Bounds.SizeC).Select(c => (channel: c, part: 0));
                // The job writes into this new data object; its Changed event then refreshes the
                // display while the job runs. Replacing it through the property unhooks the old
                // object, so late updates from a cancelled job are not shown.
                HistogramData = new histogram.HistogramData(size, initialRows);

                List<UInt32> channels = new List<UInt32> { };
                for (UInt32 c = 0; c < image.Bounds.SizeC; c++)
                {
                    channels.Add(c);
                }

                job.Init(HistogramData, rois, channels);
                job.JobFinished += Job_JobFinished;

                Browser.JobManager.schedule(job);
            }
        }

        /// <summary>
        /// Histogram data changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void HistogramData_Changed(object sender, histogram.HistogramDataEventArgs e)
        {
            BrowserUI.RunUI(UpdateHistogramDisplayChannels);
        }

        /// <summary>
        /// Get region of interest for histogram calculation
        /// </summary>
        /// <returns></returns>
        histogram.Roi[] GetRois()
        {
            var stackViewModel = ViewerContext?.getStackViewModel();
            // The selected id list is cleared on every call. It is refilled only for the
            // selected-object region, so after another region is computed, Doc_ObjectChanged finds
            // no ids to match.
            selectedIds.Clear();

            var image = GetImage();
            if (image == null || stackViewModel == null)
            {
                // Nothing to do, if there is no image -> this should never happen
                return new histogram.Roi[0];
            }

            var selection = ViewerContext.GetSelection();
            switch (viewModel.SelectedRegion)
            {
                case CurrentViewRegion:
                    {
                        var bounds = ViewerContext.getViewModel().getViewBounds();
                        var zoom = stackViewModel.getZoomFactor();
                        // The view bounds are divided by the zoom factor to get image pixel
                        // coordinates. At zoom 2, a view of 800x600 at (400,200) becomes a region
                        // of 400x300 at (200,100). The integer casts truncate.
                        Rectangle roiRect = new Rectangle((int)(bounds.Left / zoom),
                                                          (int)(bounds.Top / zoom),
                                                          (int)(bounds.Width / zoom),
                                                          (int)(bounds.Height / zoom));
                        return new histogram.Roi[] { new histogram.Roi(
                            image,
                            roiRect,
                            (int)stackViewModel.getTick(), 1,
                            (int)stackViewModel.getPlane(), 1)
                        };
                    }


                // Histogram is for current selection in viewer (e.g. selected objects)
                // Create special roi for selected objects
                case SelectedObjectRegion:
                    // The ids are copied before the regions are built, because
                    // CreateRoisForSelectedItems reads only selectedIds.
                    var objs = stackViewModel.getViewSelection().ToArray();
                    selectedIds.AddRange(objs);
                    return CreateRoisForSelectedItems();

                // Histogram is for current plane
                case CurrentPlaneRegion:
                    return new histogram.Roi[] { new histogram.Roi(image, (int)stackViewModel.getTick(), (int)stackViewModel.getPlane()) };

                // Histogram is for current time frame in image set
                case PlanesOfTimePointRegion:
                    {
                        // There is one ROI per plane at the current frame. Compare
                        // PlaneOverTimePointsRegion, which has one ROI per frame at the current
                        // plane.
                        int planeCount = (int)image.Bounds.SizeZ;
                        int frame = (int)stackViewModel.getTick();
                        var region = new histogram.Roi[planeCount];
                        for (int p = 0; p < planeCount; p++)
                        {
                            region[p] = new histogram.Roi(image, frame, p);
                        }
                        return region;
                    }


                // Histogram is for current plane in image set
                case PlaneOverTimePointsRegion:
                    {
                        int frameCount = (int)image.Bounds.SizeT;
                        int plane = (int)stackViewModel.getPlane();
                        var region = new histogram.Roi[frameCount];
                        for (int f = 0; f < frameCount; f++)
                        {
                            region[f] = new histogram.Roi(image, f, plane);
                        }
                        return region;
                    }

                // Hitogram is for whole image set
                case ImageSetRegion:
                    return new histogram.Roi[] { new histogram.Roi(image) };

                // Everything should be covered. Just to be sure.
                default:
                    return new histogram.Roi[0];
            }

        }

        /// <summary>
        /// Create regions of selected items
        /// </summary>
        /// <returns></returns>
        private histogram.Roi[] CreateRoisForSelectedItems()
        {
            var stackViewModel = ViewerContext?.getStackViewModel();
            // Without a stack view model this returns null, not an empty array. GetRois then reads
            // .Length on the result and fails.
            if (stackViewModel == null) return null;

            // The array has one slot per selected id. A slot stays null when the object store has
            // no bounds for that id or no factory exists, so callers may see null entries.
            histogram.Roi[] res = new histogram.Roi[selectedIds.Count];

            IObjectStoreFactory objFactory = stackViewModel.getDocument().GetObjectStoreFactory(stackViewModel.ObjectSettings.UseAnalysis);
            if (objFactory != null && selectedIds.Count > 0)
                using (IObjectStore objStore = objFactory.CreateStore())
                {
                    for (int i = 0; i < selectedIds.Count; i++)
                    {
                        long selectedId = selectedIds[i];
                        ObjectBounds objBounds = objStore.GetBounds(selectedId);

                        if (objBounds != null)
                        {
                            res[i] = new histogram.Roi(GetImage(),
                                                       new Rectangle(objBounds.X1, objBounds.Y1, objBounds.SizeX, objBounds.SizeY),
                                                       (int)objBounds.T1, (int)objBounds.SizeT,
                                                       (int)objBounds.Z1, (int)objBounds.SizeZ);
                        }
                    }
                }

            return res;
        }

        /// <summary>
        /// Comuting of histogram finished
        /// </summary>
        /// <param name="job"></param>
        void Job_JobFinished(Job job)
        {
            BrowserUI.RunUI(UpdateHistogramDisplayChannels);
        }

        /// <summary>
        /// Update histogram display data objects with currently available channel data.
        /// </summary>
        void UpdateHistogramDisplayChannels()
        {
            int[] channelIds = viewModel.SelectedChannels.Select(chan => chan.Id).ToArray();

            if (HistogramData == null || channelIds == null)
            {
                viewModel.Histogram = null;
                return;
            }

            int[] displayChannelIds = channelIds.Where(c => c >= 0 && c < HistogramData.RowCount).ToArray();

            if (displayChannelIds.Length == 0)
            {
                viewModel.Histogram = null;
                return;
            }

            bool multiChannel = displayChannelIds.Length > 1;

            // Display channels already pass the same bounds check, so this filter never drops
            // anything more.
            var rows = displayChannelIds.Where(c => c >= 0 && c < HistogramData.RowCount)
                                        .Select(c => CreateDisplayRow(HistogramData.GetDataRowForIndex(c), c, multiChannel));


            //  Create the HistogramDisplayData structure that can be displayed by HistogramControl
            viewModel.Histogram = new HistogramDisplayData(rows);

            // Every refresh of the display resets the range to the full range of the first row. A
            // custom range chosen earlier is replaced.
            SetFullRange();
            UpdateDisplayRowColors();
        }

        /// <summary>
        /// Convert actual HistogramDataRow object into a HistogramDisplayDataRow object
        /// that can be visualized
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="channel"></param>
        /// <param name="multiChannel"></param>
        /// <returns></returns>
        HistogramDisplayDataRow CreateDisplayRow(histogram.HistogramDataRow dataRow, int channel, bool multiChannel)
        {
            var image = GetImage();
            if (image == null) return null;

            // This shift is necessary for correct display of selection in histogram
            double range_max;
            if (image.PixelType == PixelType.Float32)
            {
                range_max = dataRow.RangeMax;
            }
            else
            {
                // For integer pixel types RangeMax is treated as exclusive, so one is subtracted
                // to make the shown upper bound the last bin. With 256 bins and RangeMax 256, the
                // row shows 0..255. Float rows keep RangeMax as it is.
                range_max = dataRow.RangeMax - 1;
            }

            return new HistogramDisplayDataRow(
                channel,
                0,
                dataRow.Values,
                dataRow.RangeMin,
                range_max
                );
        }

        void UpdateDisplayRowColors()
        {
            var rows = viewModel?.Histogram?.Rows;
            if (rows == null) return;

            foreach (var r in rows)
            {
                // Get channel color
                var c = GetChannelForColor(r.Channel);
                // Fills are semi-transparent so overlapping channels stay visible: alpha 60 in
                // line style and 120 otherwise. The outline uses the opaque colour.
                var b = new SolidColorBrush(Color.FromArgb(viewModel.LinesStyleActive ? (byte)60 : (byte)120, c.R, c.G, c.B));
                var l = new SolidColorBrush(c);

                // Apply new default color
                r.OverrideColors(new System.Windows.Media.Pen(l, 1.0), b);
            }
        }


        /// <summary>
        /// Update available regions for histogram calculation
        /// </summary>
        void UpdateRegions()
        {
            var image = GetImage();
            if (image == null)
            {
                return;
            }

            // The current view, selected objects and the whole image set are always offered.
            // Per-plane regions are offered only when there is a Z or T axis to choose from, and
            // the two cross-axis regions only when both exist.
            List<string> regions = new List<string> { CurrentViewRegion, SelectedObjectRegion };
            if (image.Bounds.SizeZ > 1 || image.Bounds.SizeT > 1)
            {
                regions.Add(CurrentPlaneRegion);
                if (image.Bounds.SizeZ > 1 && image.Bounds.SizeT > 1)
                {
                    regions.Add(PlanesOfTimePointRegion);
                    regions.Add(PlaneOverTimePointsRegion);
                }
            }
            regions.Add(ImageSetRegion);
            viewModel.Regions = regions;
        }


        /// <summary>
        /// Update min/max of all channel settings
        /// </summary>
        void UpdateMinMax()
        {
            var stackView = viewerContext?.getStackViewModel();
            if (stackView == null)
            {
                return;
            }

            var image = stackView.getScope();
            if (image == null)
            {
                return;
            }

            // The values start from opposite extremes so the first channel sets both. With no
            // channels, min stays at MaxValue and max at MinValue.
            colorRangeMin = double.MaxValue;
            colorRangeMax = double.MinValue;

            for (int c = 0; c < image.Bounds.SizeC; ++c)
            {
                var cs = image.GetChannelSettings(c);
                colorRangeMin = Math.Min(colorRangeMin, cs.RangeMin);
                colorRangeMax = Math.Max(colorRangeMax, cs.RangeMax);
            }
        }

        /// <summary>
        /// Use the range of the channel color settings as histogram range
        /// </summary>
        void SetCustomRange()
        {
            viewModel.HistogramRange = new HistogramIntensityRange(colorRangeMin, colorRangeMax);
        }

        /// <summary>
        /// Use the full data range of the histogram as histogram range
        /// </summary>
        void SetFullRange()
        {
            // Only the first row's raw range is used, even when several channels are shown. When
            // no histogram is shown, the range is left unchanged.
            var range = viewModel?.Histogram?.Rows?.FirstOrDefault()?.RawDataRange;
            if (range != null)
                viewModel.HistogramRange = range;
        }
        #endregion
    }
}
