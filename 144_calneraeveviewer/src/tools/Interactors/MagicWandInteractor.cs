/*
 * Drives a point-and-click segmentation tool in the 3D viewer and previews what a click would
 * select. While the pointer moves with no button held, it captures the scene once in a
 * stripped-down look (black background, dark ambient light, no geometry, grid or orientation
 * cross) and caches the bitmap and per-channel depth buffers as a MagicWandSceneState. For each
 * move of at least 5 pixels it runs a PreviewCreationJob and draws the resulting region as a
 * translucent overlay on the feedback layer. A left click without dragging builds a seed point,
 * per-channel intensity minimums and a crop on a background task, then runs an ObjectCreationJob
 * whose polylines become a new, selected segment. The cached capture is dropped on wheel zoom and
 * on model changes that alter the rendered picture, while m_suspendUpdates keeps the tool's own
 * temporary changes from dropping it.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.tools;
using calnera.browser.ui.views;
using calnera.browser.util;
using calnera.browser.util.objectsettings;
using calnera.eve;
using calnera.eve.model;
using calnera.eve.Rendering;
using calnera.eveviewer.core.jobs;
using calnera.eveviewer.preferences;
using calnera.eveviewer.tools.Interactors.Selection;
using calnera.eveviewer.tools.Objects;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.visionui;
using Vector3 = SharpDX.Vector3;
using ChannelSettings = calnera.eve.ChannelSettings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace calnera.eveviewer.tools.Interactors
{
    internal class MagicWandInteractor : ExtendedToolInteractor
    {
        /// <summary>
        /// Placeholder overlay bitmap; the first finished preview replaces and disposes it.
        /// </summary>
        private Bitmap m_preview = new Bitmap(100, 100);
        private IFeedbackLayerAware m_feedbackLayer;
        /// <summary>
        /// True once the pointer has been dragged more than 4 pixels with a button down; such a
        /// release refreshes the capture instead of creating a segment.
        /// </summary>
        private bool m_clickMove = false;
        /// <summary>
        /// Button held since the last press, or the default value when none is held; only with no
        /// button held does mouse movement produce previews.
        /// </summary>
        private MouseButtons m_downedButton;
        /// <summary>
        /// Press position, later overwritten with the position of the last preview, so it is also
        /// the reference point for the 5-pixel movement test.
        /// </summary>
        private Point m_mouseDownLocation;
        /// <summary>
        /// Cached scene capture; null means it must be rebuilt by Refresh before previews or clicks
        /// can use it.
        /// </summary>
        private MagicWandSceneState? m_currentSceneState;
        private bool m_suspendUpdates = false;
        /// <summary>
        /// Alt mode as sampled at mouse-down, so a release finishes the gesture in the mode it
        /// started in.
        /// </summary>
        private bool isInAltMode;

        public MagicWandInteractor(EveViewerModel eveViewModel, Tool tool) : base(eveViewModel, tool, InteractionProfile.Tool)
        {
            // Unsubscribed again in Cleanup.
            m_viewerModel.InternalModel.EveModelChanged += HandleEveModelChanged;
            m_feedbackLayer = eveViewModel;
        }

        private void HandleEveModelChanged(object sender, EveModelChangedEventArgs e)
        {
            // Refresh and plain clicks set this flag so the change notifications they cause
            // themselves do not discard the capture they need.
            if (m_suspendUpdates)
            {
                return;
            }
            // Any of these changes alters the picture or depth the capture was taken from, so it
            // is discarded and rebuilt on the next preview. Clipping changes are ignored during a
            // drag, because the release after a drag refreshes anyway.
            if (e.Changes.HasFlag(EveModelChanges.EVE_MODEL_LIGHT_CHANGED) ||
                e.Changes.HasFlag(EveModelChanges.EVE_MODEL_CHANNEL_PROPERTIES_CHANGED) ||
                e.Changes.HasFlag(EveModelChanges.EVE_MODEL_CHANNEL_VISIBILITY_CHANGED) ||
                e.Changes.HasFlag(EveModelChanges.EVE_MODEL_RENDER_MODE_CHANGED) ||
                e.Changes.HasFlag(EveModelChanges.EVE_MODEL_RENDER_PROPERTIES_CHANGED) ||
                e.Changes.HasFlag(EveModelChanges.EVE_MODEL_RENDER_SETTINGS_CHANGED) ||
                e.Changes.HasFlag(EveModelChanges.EVE_MODEL_ISOSURFACE_CHANGED) ||
                (e.Changes.HasFlag(EveModelChanges.EVE_MODEL_CLIPPING_CHANGED) && !m_clickMove))
            {
                m_currentSceneState = null;
            }
        }

        public override void disengage(bool rerender)
        {
            // The base disengage is only forwarded while alt mode is active; otherwise the tool
            // stays engaged.
            if (IsInAltMode())
            {
                base.disengage(rerender);
            }
        }

        public override void handleKeyDown(Keys key)
        {
            base.handleKeyDown(key);
        }

        public override void handleKeyUp(Keys key)
        {
            base.handleKeyUp(key);
            // Releasing a key can change the modifier state, so the cursor is re-evaluated.
            UpdateCursor();
        }

        public override void handleMouseDown(Point location, MouseButtons button)
        {
            m_downedButton = button;
            m_mouseDownLocation = location;
            m_clickMove = false;
            isInAltMode = IsInAltMode();
            base.handleMouseDown(location, button);
        }

        public override void handleMouseMove(Point newLoc)
        {
            if (m_viewerModel is null)
            {
                return;
            }

            base.handleMouseMove(newLoc);
            // In alt mode the base handles the gesture and no preview is shown.
            if (isInAltMode)
            {
                m_feedbackLayer.SetVisibility(m_preview, false);
                return;
            }

            // Distance is the larger of the X and Y offsets: from (100,100) to (103,104) gives 4,
            // to (106,100) gives 6.
            Point diffVector = new Point(m_mouseDownLocation.X - newLoc.X, m_mouseDownLocation.Y - newLoc.Y);
            int diff = Math.Max(Math.Abs(diffVector.X), Math.Abs(diffVector.Y));

            // Change to ClickMove when mouse was pressed and moved atleast 5 pixel
            if (m_downedButton != default(MouseButtons) && diff > 4)
            {
                m_clickMove = true;
                m_feedbackLayer.SetVisibility(m_preview, false);
                return;
            }

            // Check if mouse is still and prebuffer depth-buffers (if needed)
            if (diff < 5 || m_clickMove)
            {
                return;
            }

            // With no capture, one is taken only while no other scene interaction is running;
            // otherwise the move is skipped instead of rendering mid-interaction.
            if (!m_currentSceneState.HasValue && !m_viewerModel.UI.SceneInteractionInProgress)
            {
                Refresh();
            }
            else if (!m_currentSceneState.HasValue)
            {
                return;
            }

            // Becomes the new reference point, so the next preview waits for another move of at
            // least 5 pixels from here.
            m_mouseDownLocation = newLoc;
            m_viewerModel.Controller.getPickingInfo(newLoc.X, newLoc.Y);
            // Yields the channel hit at this pixel, whose cached depth buffer is passed to the
            // preview job.
            if (m_currentSceneState.Value.IsValidLocation(newLoc, out int eveChannelId))
            {
                ViewModelInfo viewModelInfo = CreatePreviewViewModelInfo(newLoc);
                byte[] buffer = m_currentSceneState.Value.DepthMapBuffer[eveChannelId];
                PreviewCreationJob job = new PreviewCreationJob(buffer, buffer, viewModelInfo);
                job.JobFinished += OnPreviewJobFinished;

                // Any queued or running preview for an earlier pointer position is cancelled
                // before the new one is scheduled.
                Browser.JobManager.cancelFamily(PreviewCreationJob.Family);
                Browser.JobManager.schedule(job);
            }
            else
            {
                Browser.JobManager.cancelFamily(PreviewCreationJob.Family);
                // Over an invalid location the old overlay is hidden so it does not suggest a
                // region that would not be selected.
                m_feedbackLayer.SetVisibility(m_preview, false);
            }

            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.EVE_MODEL_FEEDBACK_CHANGED);
        }

        public override void handleMouseUp(Point location, MouseButtons button)
        {
            if (m_viewerModel is null)
            {
                return;
            }

            // A plain click must keep the current capture for the validity check below, so change
            // notifications raised by the base release are ignored.
            if (!m_clickMove)
            {
                m_suspendUpdates = true;
            }

            base.handleMouseUp(location, button);
            m_downedButton = default;
            m_suspendUpdates = false;
            if (isInAltMode)
            {
                isInAltMode = false;
                return;
            }

            // After a drag the view has likely changed, so a fresh capture is taken and no segment
            // is created.
            if (m_clickMove)
            {
                m_clickMove = false;
                Refresh();
                return;
            }
            if (button is not MouseButtons.Left)
            {
                return;
            }

            // Clicks are only acted on where the capture reports a valid channel at that pixel.
            if (!m_currentSceneState.HasValue || !m_currentSceneState.Value.IsValidLocation(location, out int eveChannelId))
            {
                return;
            }

            m_viewerModel.EveCore.InteractorProps.UpdateCenterOfRotation(location);
            // Seed search and per-channel picking run off the UI thread; a null result means no
            // usable seed and nothing is scheduled.
            Task.Factory.StartNew(() =>
            {
                ViewModelInfo viewModelInfo = CreateViewModelInfo(location, eveChannelId);
                if (viewModelInfo is null)
                {
                    return;
                }

                ObjectCreationJob job = new ObjectCreationJob(m_viewerModel.getScope(), viewModelInfo, m_viewerModel.getDocument());
                job.JobFinished += OnJobFinished;

                // Only one object creation runs at a time; a pending one from an earlier click is
                // cancelled.
                Browser.JobManager.cancelFamily(ObjectCreationJob.Family);
                Browser.JobManager.schedule(job);
            });
        }

        public override void handleMouseWheel(float delta, Point location)
        {
            // Zooming changes the rendered picture, so the overlay is hidden, the capture dropped
            // and pending previews cancelled.
            base.handleMouseWheel(delta, location);
            m_feedbackLayer?.SetVisibility(m_preview, false);
            m_currentSceneState = null;

            Browser.JobManager.cancelFamily(PreviewCreationJob.Family);
        }

        // Settings in rendering process

        public void Refresh()
        {
            // Keeps the LIGHT/UI change events raised below from discarding the capture this
            // method creates.
            m_suspendUpdates = true;
            // The user's current look is saved so the finally block can restore it exactly.
            Color bg1 = m_viewerModel.UI.BackgroundColor1;
            Color bg2 = m_viewerModel.UI.BackgroundColor2;
            MeasureboxSetup box = m_viewerModel.UI.MeasureboxSetup;
            bool geo = m_viewerModel.InternalModel.SceneGeometry.Settings.ShowGeometry;
            Lightmode lm = m_viewerModel.Light.Lightmode;
            bool en = m_viewerModel.Light.EnhancedUniform;
            bool oc = m_viewerModel.UI.ShowOrientationCross;
            int accumulationCount = m_viewerModel.InternalModel.RenderSettings.MaxAccumulationCount;

            // Only the opacity is kept; grid, outline box and scale are turned off so they do not
            // appear in the capture.
            MeasureboxSetup newSetup = new()
            {
                ShowGrid = false,
                ShowOutlineBox = false,
                ShowScale = false,
                ShowScaleInfo = false,
                MeasureBoxOpacity = ViewPreferences.Current.MeasureBoxOpacity
            };

            // The finally block restores the saved look and resumes online rendering even if the
            // capture throws.
            try
            {
                m_viewerModel.Controller.SuspendOnlineRendering();
                // Black background, dark ambient light, no geometry, no orientation cross and zero
                // accumulation give a capture with only volume data.
                SetSceneState(Color.Black, Color.Black, newSetup, false, Lightmode.AmbientDark, false, false, 0);
                // Raised so the changed settings take effect before the scene bitmap is read.
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.EVE_MODEL_LIGHT_CHANGED | EveModelChanges.EVE_MODEL_UI_CHANGED);
                CreateSceneState();
            }
            finally
            {
                SetSceneState(bg1, bg2, box, geo, lm, en, oc, accumulationCount);
                m_viewerModel.Controller.ResumeOnlineRendering(false);
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.EVE_MODEL_LIGHT_CHANGED | EveModelChanges.EVE_MODEL_UI_CHANGED);
            }
            m_suspendUpdates = false;
        }

        private void SetSceneState(Color background1, Color background2, MeasureboxSetup setup, bool showGeometry, Lightmode lightmode, bool enhancedUniform, bool showOC, int accumulationCount)
        {
            m_viewerModel.UI.BackgroundColor1 = background1;
            m_viewerModel.UI.BackgroundColor2 = background2;
            m_viewerModel.UI.MeasureboxSetup = setup;
            m_viewerModel.UI.ShowOrientationCross = showOC;
            m_viewerModel.InternalModel.SceneGeometry.Settings.ShowGeometry = showGeometry;
            // Geometry properties are marked dirty so the ShowGeometry change is picked up on the
            // next render.
            m_viewerModel.InternalModel.SceneGeometry.SetPropsDirty(UsageHint.All);
            m_viewerModel.Light.Lightmode = lightmode;
            m_viewerModel.Light.EnhancedUniform = enhancedUniform;
            m_viewerModel.InternalModel.RenderSettings.MaxAccumulationCount = accumulationCount;
        }

        private void CreateSceneState()
        {
            SceneBitmapResult bitmapResult = m_viewerModel.Controller.GetSceneBitmap(true, -1, -1); // reserve memory once
            Bitmap bitmap = Utilities.SceneBufferToBitmap(bitmapResult.SceneBuffer);
            // The scene image and the drop buffer returned with it form the capture used for
            // location checks and preview depth data.
            m_currentSceneState = new MagicWandSceneState(bitmap, bitmapResult.DropBuffer);
        }

        /// <summary>
        /// Detaches from the model, removes the overlay and drops the capture; call when the tool
        /// is no longer used.
        /// </summary>
        internal void Cleanup()
        {
            if (m_viewerModel is not null)
            {
                m_viewerModel.InternalModel.EveModelChanged -= HandleEveModelChanged;
            }
            m_feedbackLayer.RemoveFromFeedbackLayer(m_preview);
            m_currentSceneState = null;
        }

        /// <summary>
        /// Drops each channel whose intensity at sample index location along the click ray is below
        /// its minimum, removing it from both the set and the dictionary. Each channel costs one
        /// PickLocation call with sampleCount samples.
        /// </summary>
        private void RemoveChannels(int location, Point clickLocation, Dictionary<uint, float> minimums, SortedSet<uint> channels, int sampleCount)
        {
            List<uint> channelsToRemove = new List<uint>();
            foreach (uint sisChannel in channels)
            {
                if (m_viewerModel.Controller.PickLocation(m_viewerModel.DataReader.VolumeInstance, clickLocation, sampleCount, (int)sisChannel)[location].Intensity < minimums[sisChannel])
                {
                    channelsToRemove.Add(sisChannel);
                    minimums.Remove(sisChannel);
                }
            }

            // Removal is collected first and done after the loop because a SortedSet cannot be
            // changed while it is enumerated.
            channels.RemoveWhere((p) => channelsToRemove.Contains(p));
        }

        /// <summary>
        /// Builds job parameters for the preview: the crop is the whole captured image and the
        /// range of planes is about 10 units of Z around plane 0. Requires m_currentSceneState to
        /// have a value.
        /// </summary>
        private ViewModelInfo CreatePreviewViewModelInfo(Point clickedLocation)
        {
            ViewModelInfo vmi = new ViewModelInfo();

            // Crop Rectangle
            Rectangle cropping = new Rectangle(0, 0, m_currentSceneState.Value.Width, m_currentSceneState.Value.Height);

            // Calculate zoom factors
            IImage5D scope = m_viewerModel.getScope();
            double zoom = m_viewerModel.getZoomFactor();
            // Ratio is X pixel size over Y. It only changes the factors when above 1: zoom 2 with
            // ratio 2 gives X = 1 and Y = 4; with ratio 0.5 both stay 2.
            double ratio = scope.PixelSize.X / scope.PixelSize.Y;
            double zoomFactorX = ratio < 1 ? zoom : zoom / ratio;
            double zoomFactorY = ratio > 1 ? zoom * ratio : zoom;

            vmi.CurrentView = cropping;
            vmi.Document = m_viewerModel.getDocument();
            vmi.Frame = (int)m_viewerModel.getTick();
            vmi.Location = clickedLocation;
            vmi.Plane = 0;
            vmi.ScopeView = scope.Bounds.Bounds2D;
            vmi.ToleranceThreshold = 0;
            vmi.ZoomFactorX = zoomFactorX;
            vmi.ZoomFactorY = zoomFactorY;
            vmi.Zoom = zoom;
            vmi.Is3D = true;
            vmi.UseHoles = true;

            // Calculate Planes
            double maximalDifference = 10 / scope.PixelSize.Z;
            vmi.FirstPlane = (int)(vmi.Plane - maximalDifference / 2);
            vmi.LastPlane = (int)(vmi.Plane + maximalDifference / 2);

            if (vmi.FirstPlane < 0)
            {
                vmi.FirstPlane = 0;
            }

            if (vmi.LastPlane >= scope.Bounds.SizeZ)
            {
                vmi.LastPlane = scope.Bounds.SizeZ - 1;
            }

            return vmi;
        }

        /// <summary>
        /// Runs on a background task. It searches for a seed along the click ray, keeps the
        /// channels that pass their minimum there, converts those minimums to intensity values,
        /// maps the seed into frame pixels and a plane, and shrinks the crop so the 3D volume fits
        /// the int range. Returns null when no seed is found or the seed lies outside the frame or
        /// plane range.
        /// </summary>
        private ViewModelInfo CreateViewModelInfo(Point clickLocation, int eveChannelId)
        {
            ViewModelInfo vmi = new ViewModelInfo();

            // Compute cropping
            Rectangle cropping = m_viewerModel.getViewBounds();

            // Calculate click position in viewport (in origin size), and extract cropping
            Rectangle clickedViewport = m_viewerModel.getScope().GetFrameRectangle((int)m_viewerModel.getTick());

            // Analyse how many channels have to be clicked depending on given channelId
            m_viewerModel.Controller.SuspendOnlineRendering();

            // Get all visible channels
            SortedSet<uint> sisChannels = new SortedSet<uint>();
            // -1 means every visible channel takes part; otherwise only the SIS channel mapped to
            // the given EVE channel.
            if (eveChannelId == -1)
            {
                sisChannels = new SortedSet<uint>(m_viewerModel.getVisibleChannels());
            }
            else
            {
                uint sisChannel = m_viewerModel.DataReader.GetChannelMapping().FirstOrDefault(c => c.EveChannel == eveChannelId).SisChannel;
                sisChannels.Add(sisChannel);
            }

            // Precalculate minimums at current in sis order
            Dictionary<uint, float> minimums = m_viewerModel.StackLocationProvider.CalculateMinimums(clickLocation, sisChannels);
            // Channels without a computed minimum are removed so later minimums[c] lookups cannot
            // throw.
            sisChannels.RemoveWhere(c => !minimums.ContainsKey(c));
            // Calculate samples as the native logic would
            int sampleCount = m_viewerModel.StackLocationProvider.CalculateSampleCount();
            PickingSample? pos = m_viewerModel.StackLocationProvider.FindSeedLocation(clickLocation, sisChannels, minimums, sampleCount, out int usedLocation, out int seedCCTSampleCount);

            // Resumed before the null check so the early return below still leaves online
            // rendering running.
            m_viewerModel.Controller.ResumeOnlineRendering(false);
            if (pos == null)
            {
                return null;
            }

            // usedLocation is the sample index where the seed was found, so channels are tested at
            // the same depth.
            RemoveChannels(usedLocation, clickLocation, minimums, sisChannels, sampleCount);

            // Update minimums from 0-1 (Picked DataLocation) to 0 - 255 (DataLocation)
            foreach (uint channelId in sisChannels)
            {
                ChannelSettings channel = m_viewerModel.InternalModel.RenderSettings.GetChannels()[(int)channelId];
                // Example: MinIntensity 10, MaxIntensity 210 and relative minimum 0.25 give 10 +
                // 200 × 0.25 = 60.
                minimums[channelId] = channel.MinIntensity + ((channel.MaxIntensity - channel.MinIntensity) * minimums[channelId]);
            }

            // Calculate Vector3 of click location in image coordinates
            Vector3 position;
            // In MIP mode the seed is the ray's maximum intensity, replacing the position found
            // above.
            if (m_viewerModel.EveRenderMode == RenderMode.MIP)
            {
                var seedLocation = m_viewerModel.EveCore.DataLocationService.FindMaximumValue(m_viewerModel.DataReader.VolumeInstance, clickLocation);
                if (seedLocation == null)
                {
                    return null;
                }

                position = seedLocation.Value.PickingSample.Location;

                float mipRelMax = seedLocation.Value.PickingSample.Intensity;

                // for each channel, the min and max values are read from the settings
                // then min is set to min + (max-min) * mipRelMax
                // then this value is reduced by 20% of (max-min)
                // the result is finally set to the minimums for the individual channel
                foreach (uint id in sisChannels)
                {
                    ChannelSettings channel = m_viewerModel.InternalModel.RenderSettings.GetChannels()[(int)id];

                    var sMin = channel.MinIntensity + ((channel.MaxIntensity - channel.MinIntensity) * mipRelMax);
                    var sMax = (channel.MaxIntensity - channel.MinIntensity) * 0.2f;
                    // Example: range 10 to 210 with mipRelMax 0.5 gives sMin 110 and sMax 40, so
                    // the floor is 70; Math.Max only ever raises the minimum.
                    minimums[id] = Math.Max(minimums[id], sMin - sMax);
                }
            }
            else
            {
                // Outside MIP the seed from FindSeedLocation is used, with ROI clipping removed
                // from its normalized position.
                position = m_viewerModel.DataReader.RemoveRoiClipping(pos.Value.Location);
            }

            // The normalized seed is mapped into the frame: X 0 with width 1000 and position.X
            // 0.25 gives 250; Z is scaled by the plane count.
            int posX = (int)(clickedViewport.X + (position.X * clickedViewport.Width));
            int posY = (int)(clickedViewport.Y + (position.Y * clickedViewport.Height));
            int posZ = (int)(position.Z * m_viewerModel.getPlaneCount());

            // Plausibility check
            if (!clickedViewport.Contains(posX, posY) || m_viewerModel.getPlaneMin() > posZ || m_viewerModel.getPlaneMax() < posZ)
            {
                return null;
            }

            // Calculate cropping coefficient, if image is too large for operation
            long length = (long)clickedViewport.Width * (long)clickedViewport.Height * m_viewerModel.getScope().Bounds.SizeZ;
            // Shrinking X and Y by c shrinks the voxel count by c², so it ends up at most about
            // int.MaxValue. Example: 2048×2048×1024 gives c ≈ 0.707, and 1448×1448×1024 is just
            // under int.MaxValue; small volumes keep 1.
            double cropCoefficient = Math.Min(Math.Sqrt(int.MaxValue / (double)length), 1);

            // Calculate zoom factors
            double imageRatio = m_viewerModel.getScope().PixelSize.X / m_viewerModel.getScope().PixelSize.Y;
            // Same aspect correction as the preview, with the crop coefficient in place of the
            // zoom.
            double zoomFactorX = imageRatio < 1 ? cropCoefficient : cropCoefficient / imageRatio;
            double zoomFactorY = imageRatio > 1 ? cropCoefficient * imageRatio : cropCoefficient;

            // Set cropping size to size of used image
            cropping.Width = (int)(clickedViewport.Width * cropCoefficient);
            cropping.Height = (int)(clickedViewport.Height * cropCoefficient);
            cropping.X = clickedViewport.X;
            cropping.Y = clickedViewport.Y;

            // cropping is now scaled to given crop coefficient but still points at upper left viewmodel
            clickedViewport = cropping;

            // adjust cropped mouse position pos
            posX = (int)(posX * cropCoefficient);
            posY = (int)(posY * cropCoefficient);

            // Create ViewModelInfo
            vmi.Minimums = minimums;
            vmi.CurrentView = cropping;
            vmi.Document = m_viewerModel.getDocument();
            vmi.Frame = (int)m_viewerModel.getTick();
            vmi.Location = new Point(posX, posY);
            vmi.Plane = posZ;
            vmi.ScopeView = clickedViewport;
            vmi.ToleranceThreshold = 0;
            vmi.ZoomFactorX = zoomFactorX;
            vmi.ZoomFactorY = zoomFactorY;
            vmi.Zoom = cropCoefficient;
            vmi.Is3D = true;
            // Unlike the preview, the object uses all planes of the scope.
            vmi.FirstPlane = 0;
            vmi.LastPlane = m_viewerModel.getScope().Bounds.SizeZ - 1;
            vmi.ThresholdLimits = 0;
            vmi.UseHoles = true;

            return vmi;
        }

        /// <summary>
        /// Configures the segment command with scope, store choice, history entry, name and tags,
        /// runs it, and on success selects the new object and makes objects visible.
        /// </summary>
        private void CreateSelectionFigure(CreateSegmentCommand csCommand)
        {
            bool useAnalysis = m_viewerModel.ObjectSettings.UseAnalysis;

            ScopeID scopeId = m_viewerModel.getDocument().GetObjectStoreFactory(useAnalysis).GetScopeID(m_viewerModel.getScope());
            csCommand.PutIntoHistory = true;
            csCommand.SetScope(scopeId);
            csCommand.UseAnalysisStore = useAnalysis;
            csCommand.Name = "Magic Wand Segment";

            // ensure Manual tag gets set on new object
            List<string> tags = new List<string>();
            if (null != m_viewerModel.ObjectSettings.Primary?.Tags)
            {
                tags.AddRange(m_viewerModel.ObjectSettings.Primary.Tags);
            }
            if (!tags.Contains(KnownObjectTags.Manual))
            {
                tags.Add(KnownObjectTags.Manual);
            }
            if (!tags.Contains("Magic Wand"))
            {
                tags.Add("Magic Wand");
            }
            csCommand.FilterTags = tags.ToArray();

            // create selection figure
            bool optsuccess = m_viewerModel.getDocument().executeCommand(csCommand);
            if (optsuccess)
            {
                m_viewerModel.getViewSelection().Set(csCommand.CreatedObjectId);
                ObjectSettingsHelper.UpdateObjectSettings(m_viewerModel, 0x1E);
                var settings = m_viewerModel.ObjectSettings;
                settings.ShowObjects = true;
                // Assigned back through the property so the change goes through its setter.
                m_viewerModel.ObjectSettings = settings;
            }
        }

        /// <summary>
        /// Turns the first geometry of a successful preview into a translucent overlay bitmap and
        /// puts it on the feedback layer in place of the previous one; failed jobs and empty
        /// results leave the old overlay in place.
        /// </summary>
        private void OnPreviewJobFinished(Job job)
        {
            Color regionColor = Color.FromArgb(180, 180, 255);
            PreviewCreationJob pCreationJob = (PreviewCreationJob)job;
            if (job.Result != JobResult.Success)
            {
                return;
            }

            List<Geometry> geometries = pCreationJob.getPolylineList();
            if (geometries.Count == 0)
            {
                return;
            }

            RegionMask mask = geometries[0].GetRegionMask();
            byte[] buffer = new byte[mask.Bounds.SizeX * mask.Bounds.SizeY];
            int[] colorBuffer = new int[mask.Bounds.SizeX * mask.Bounds.SizeY];
            // Rasterises the region mask into the byte buffer over the mask's own bounds.
            RegionMaskOperations.FillInBuffer<byte>(mask, mask.Bounds, buffer, 0, 255);

            for (int i = 0; i < buffer.Length; i++)
            {
                byte alphaValue = buffer[i] > 0 ? (byte)40 : (byte)0;
                // Packed as ARGB, the layout of Format32bppArgb: an inside pixel gives 0x28B4B4FF,
                // an outside pixel is fully transparent.
                colorBuffer[i] = alphaValue << 24
                    | regionColor.R << 16
                    | regionColor.G << 8
                    | regionColor.B;
            }

            Bitmap tmp = new Bitmap(mask.Bounds.SizeX, mask.Bounds.SizeY, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Imaging.BitmapData handle = tmp.LockBits(new Rectangle(0, 0, mask.Bounds.SizeX, mask.Bounds.SizeY), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // A single copy works because a 32-bit-per-pixel row is exactly width × 4 bytes, with
            // no padding.
            System.Runtime.InteropServices.Marshal.Copy(colorBuffer, 0, handle.Scan0, colorBuffer.Length);
            tmp.UnlockBits(handle);

            // The old overlay is removed and disposed before the new one takes its place.
            m_feedbackLayer.RemoveFromFeedbackLayer(m_preview);
            m_preview?.Dispose();
            m_preview = tmp;

            // Overlay is placed at the centre of the mask bounds (integer division), with Y
            // mirrored against the render height.
            PointF gripPoint = new PointF((mask.Bounds.X1 + mask.Bounds.X2) / 2, m_viewerModel.InternalModel.RenderSettings.RenderHeight - (mask.Bounds.Y1 + mask.Bounds.Y2) / 2);
            m_feedbackLayer.AddToFeedbackLayer(m_preview);
            m_feedbackLayer.SetPosition(m_preview, gripPoint);

            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.EVE_MODEL_FEEDBACK_CHANGED);
        }

        /// <summary>
        /// On success it turns the job's polylines into a segment at the current tick and hands it
        /// to CreateSelectionFigure.
        /// </summary>
        private void OnJobFinished(Job job)
        {
            ObjectCreationJob ocjob = (ObjectCreationJob)job;
            if (job.Result != JobResult.Success)
            {
                return;
            }

            int zSlice = (int)m_viewerModel.getTick();
            CreateSegmentCommand csCommand = new CreateSegmentCommand(m_viewerModel.getDocument(), ocjob.getPolylineList(), zSlice);
            CreateSelectionFigure(csCommand);
        }
    }
}
