/*
 * Connects a stack-based image view model to a 3D volume renderer (EveCore) and keeps the two in
 * step in both directions. Document, scope, tick, plane, channel and color events from the browser
 * side are turned into data reloads, camera and clipping updates and object refreshes on the
 * renderer model. In the other direction, OnInternalModelChanged maps renderer changes back to
 * frames, visible channels, zoom and opacity panels. Data reloads from the timer, document and
 * preference handlers are merged in a DataReloadInfo and throttled by a reload timer. Shared state
 * includes the hovered-id list (locked on its SyncRoot), the adapter dictionary, and guard flags
 * against update loops.
 */
using Microsoft.Extensions.Logging;
using SharpDX;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.interop;
using calnera.browser.opacity;
using calnera.browser.jobs;
using calnera.eve;
using calnera.eve.data;
using calnera.eve.Overlays;
using calnera.eve.Interaction;
using calnera.eve.model;
using calnera.eveviewer.actions;
using calnera.eveviewer.core;
using calnera.eveviewer.feature.measurements.ui;
using calnera.eveviewer.geometry;
using calnera.eveviewer.geometry.objects;
using calnera.eveviewer.geometry.Objects;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.eveviewer.Model;
using calnera.eveviewer.model;
using calnera.eveviewer.OpacityHandling;
using calnera.eveviewer.preferences;
using calnera.eveviewer.preview;
using calnera.eveviewer.Properties;
using calnera.eveviewer.highres;
using calnera.eveviewer.Services;
using calnera.eveviewer.tools;
using calnera.eveviewer.viewer;
using calnera.ImageAbstraction;
using imagecore.license;
using calnera.imagecore.threeD.objtet;
using calnera.objectstore.features.existing;
using calnera.objectstore.styles;
using calnera.eveviewer.geometry.Objects.Styling;
using calnera.eveviewer.OpacityHandling.powerlink;
using calnera.eveviewer.registration_fragment;
using calnera.eveviewer.bookmarks;
using calnera.visionui;
using ObjectHandler = calnera.eveviewer.geometry.objects.ObjectHandler;
using ProjectionProperties = calnera.browser.interop.ProjectionProperties;
using LightingProperties = calnera.browser.interop.LightingProperties;
using ChannelProperties = calnera.browser.interop.ChannelProperties;

namespace calnera.eveviewer
{
    internal class EveViewerModel : StackViewModel, IMoviePlayerAware, IToolAware, IViewModel3d, IFeedbackLayerAware, IServiceProvider, IAdaptable, IViewerObjectSupport, IImage5dProvider, ISliceInteractionHandler
    {
        /// <summary>
        /// Upper bound on channels shown at once; updateConstraints, setVisibleChannels and
        /// setChannelVisible each enforce it.
        /// </summary>
        static int MaxVisibleChannels = 8;

        public event EventHandler PlaneSyncStateChanged;
        public event EventHandler MoviePlayerStateChanged;
        public event PropertyChangedEventHandler ViewModelChanged;
        public event EventHandler GeometrySelectionChanged;
        public event EventHandler AnnotationClippingChanged;

        /// <summary>
        /// Reload requests accumulated by internalSetData until DoReloadData consumes them and
        /// resets this to Empty.
        /// </summary>
        private DataReloadInfo m_dataReloadInfo = DataReloadInfo.Empty();
        private SisDataReader m_dataReader;
        private UIImage m_highresImage;
        private UIImage m_objectLimitReachedWarning;
        private UIImage m_storyboardPreviewWarning;
        private UIImage m_storyboardPreviewPausedWarning;
        private ImageOverlayShape m_objectMemoryWarningImage;

        private int m_objectsNotLoaded = 0;

        /// <summary>
        /// Counter above zero while SetHighResImage raises its own model change, so that
        /// OnInternalModelChanged does not remove the high-resolution image that was just added.
        /// </summary>
        private int m_suspendHighResRemove;

        public ViewerStatus ViewerStatus { get; private set; } = ViewerStatus.Empty;

        public ViewerInteropHandler Interop { get; }

        public StackLocationProvider StackLocationProvider { get; }

        private ExtendedSelectionInteractor m_selectionInteractor;
        private ExtendedTransformationInteractor m_extendedTransformationInteractor;
        private ObjectSplitInteractor m_objectSplitInteractor;
        private ObjectHandler m_objectHandler;
        private ObjectStyleHandler m_objectStyleHandler;
        private PreferenceHandler m_preferenceHandler;
        /// <summary>
        /// Ids currently shown as hovered; every read and write in this class locks the list's
        /// ICollection.SyncRoot, since hover calls may come from different threads.
        /// </summary>
        private List<long> m_hoveredItems;
        /// <summary>
        /// Last object mask given to the data reader; UpdateObjectClipping compares against it to
        /// skip redundant reloads.
        /// </summary>
        private ObjectClippingInfo currentObjectClipping = new ObjectClippingInfo();
        private EveLegend m_legend;
        /// <summary>
        /// Adapter instances keyed by type, filled once in InitializeAdapters and read by
        /// GetAdapter; Bookmarks can replace its entry.
        /// </summary>
        private Dictionary<Type, object> adapters = new Dictionary<Type, object>();
        /// <summary>
        /// Set while SelectItem edits the view selection, so the selection-changed callback does
        /// not refresh objects before SelectItem refreshes them itself.
        /// </summary>
        private bool m_pauseUpdate;
        private bool m_moviePlayerRunning;
        private bool m_annotationClipping;
        private bool m_annotationClippingInvert;
        private CompoundNavigationInteractor m_activeToolInteractor;
        private Tool m_activeTool;
        private FeedbackLayer m_feedbackLayer;
        private ScalebarHandler m_scalebarHandler;
        private UIService m_uiService;
        private RenderService m_renderService;
        private ClippingService m_clippingService;
        private DataService m_dataService;
        private SceneStateService m_sceneStateService;
        private PreviewBoxAdapter m_previewBoxAdapter;
        private EditingObjectsHandler m_editingObjectsHandler;
        private ViewerCoordinateTransformer m_viewerCoordinateTransformer;

        /// <summary>
        /// Short timer that lifts SuspendDataUpload after a burst of color changes has ended.
        /// </summary>
        private readonly System.Timers.Timer m_uploadSuspendTimer;
        /// <summary>
        /// Delayed reload timer used by internalSetData when reload requests arrive in quick
        /// succession.
        /// </summary>
        private readonly System.Timers.Timer m_dataReloadTimer;
        /// <summary>
        /// EveTimer time in milliseconds of the last DoReloadData; used to decide whether a new
        /// request can reload at once.
        /// </summary>
        private long m_dataReloadTick;
        private bool m_isDisposed;
        private bool m_enablePlaneSync;
        /// <summary>
        /// Camera distance of the default view for the current scope; zoom is this divided by the
        /// actual camera distance.
        /// </summary>
        private float m_scopeDefaultViewDistance;
        /// <summary>
        /// Camera distance when zoom was last reported, so that small movements send no zoom
        /// command.
        /// </summary>
        private float m_lastKnownCameraDistance;
        /// <summary>
        /// Set by OnDocumentChanged so that the next setScope does not write a bookmark a second
        /// time for the document that was already saved.
        /// </summary>
        private bool m_documentChangeOccurred;
        /// <summary>
        /// True when the switch came from a previous document to one carrying analysis user data or
        /// unsaved changes; setScope then captures a ViewSetup before the scope changes and applies
        /// it after the bookmark.
        /// </summary>
        private bool m_analysisDocumentChange = false;
        /// <summary>
        /// Re-entrancy guard between SyncClippingToCurrentPlane and SyncCurrentPlaneToClipping,
        /// which would otherwise trigger each other through property-change events.
        /// </summary>
        private bool m_ignorePlaneUpdates;
        /// <summary>
        /// Once a bookmark or an external camera has set the camera, GoToDefaultHomePosition leaves
        /// it alone until the document changes.
        /// </summary>
        private bool m_restoredPositionFromUserSettings;

        /// <summary>
        /// Drives visibility of the memory warning overlay through
        /// OnPropertyChangedMemoryLimitReached.
        /// </summary>
        private bool m_memoryLimitReached = false;

        private ProgressUi dataLoadingProgress = null;

        public EveModel InternalModel => EveCore.Model;

        public UISettings UI => EveCore.Model.RenderSettings.UI;

        public Light Light => EveCore.Model.RenderSettings.Light;

        public EveCamera RenderCamera => EveCore.Model.RenderSettings.Camera;

        public calnera.eve.RenderMode EveRenderMode => InternalModel.RenderSettings.RenderMode;

        public ExtendedSelectionInteractor SelectionInteractor => m_selectionInteractor;

        public ExtendedTransformationInteractor ExtendedRotationInteractor => m_extendedTransformationInteractor;

        public ObjectSplitInteractor ObjectSplitInteractor => m_objectSplitInteractor;

        public EveController Controller => EveCore.Controller;

        public SisDataReader DataReader => m_dataReader;

        public ObjectHandler ObjectHandler
        {
            get { return m_objectHandler; }
        }


        public PreferenceHandler PreferenceHandler
        {
            get { return m_preferenceHandler; }
        }

        public List<long> HoveredItems
        {
            get { return m_hoveredItems; }
        }

        public calnera.browser.ViewerContext ViewerContext => ViewModelEventHandler as ViewerContext;

        /// <summary>
        /// Turning annotation clipping on or off raises AnnotationClippingChanged and rebuilds the
        /// data mask from the current selection.
        /// </summary>
        public bool AnnotationClipping
        {
            get
            {
                return m_annotationClipping;
            }
            set
            {
                if (m_annotationClipping != value)
                {
                    m_annotationClipping = value;

                    OnObjectClippingChanged();

                    UpdateObjectClipping();
                }
            }
        }

        /// <summary>
        /// The invert flag only changes the mask while annotation clipping is on, so the data
        /// reload is skipped when clipping is off.
        /// </summary>
        public bool AnnotationClippingInvert
        {
            get
            {
                return m_annotationClippingInvert;
            }
            set
            {
                if (m_annotationClippingInvert != value)
                {
                    m_annotationClippingInvert = value;

                    OnObjectClippingChanged();

                    if (m_annotationClipping)
                    {
                        UpdateObjectClipping();
                    }
                }
            }
        }

        /// <summary>
        /// Region of interest held by the data reader; the getter yields the default (empty) region
        /// when no reader exists, as after Free.
        /// </summary>
        public ClippingRegion ClippingRegion
        {
            get => m_dataReader?.ROI ?? default(ClippingRegion);
            set
            {
                // Assigning the same region, or any region without a reader, does nothing, which
                // also stops the ClippingSettingsModel echo below from looping back.
                if (m_dataReader == null || m_dataReader.ROI == value)
                    return;

                // After the reader takes the region, objects, slice scaling, persisted ROI, plane
                // sync, rotation center, clipping panel, scalebar and viewport listeners are
                // updated in that order.
                m_dataReader.SetRoi(value);
                m_objectHandler.HandleRoiChanged();
                updateSliceScaling();
                writeROIToUserdata();

                if (m_enablePlaneSync)
                {
                    SyncClippingToCurrentPlane();
                }

                EveCore.InteractorProps.ResetCenterOfRotation();
                // Pushing the region back into the clipping model raises its property change, but
                // ClippingSettingsModel_PropertyChanged sets this property again with an equal
                // value and returns at the equality check.
                GetAdapter<ClippingSettingsModel>().ClippingRegion = ClippingRegion;
                UpdateScalebar();
                ViewerContext?.fireViewPortChanged(new ViewPortChangedEventArgs(ViewPortChange.Bounds));
            }
        }

        /// <summary>
        /// An empty clipping region means the full image, so the maximal view bounds are returned;
        /// otherwise the region's XY rectangle.
        /// </summary>
        public override System.Drawing.Rectangle getViewBounds()
        {
            var region = ClippingRegion;
            if (region.IsEmpty)
                return getViewBoundsMax();

            return new System.Drawing.Rectangle(region.X, region.Y, region.SizeX, region.SizeY);
        }

        public SliceInteractionState SliceInteraction => EveCore.SlicesInteractor.State;

        public Interpolation DataInterpolation { get; private set; }

        public bool PlaneSyncEnabled
        {
            get { return m_enablePlaneSync; }
        }

        /// <summary>
        /// While the movie player runs with the preview preference, the renderer stays in
        /// interactive (reduced quality) mode; when it stops, a LOD update is raised so changes
        /// that arrived during playback are rendered in full.
        /// </summary>
        public bool MoviePlayerRunning
        {
            get { return m_moviePlayerRunning; }
            set
            {
                if (m_moviePlayerRunning != value)
                {
                    m_moviePlayerRunning = value;

                    // enable interactive mode if we are running in movie mode to have enhanced performance
                    if (m_moviePlayerRunning && EvePreferences.UsePreviewForMovieplayer)
                        EveCore.Model.StartInteractiveOperation();
                    // disable or adjust interactive mode if we have changes
                    else if (EvePreferences.UsePreviewForMovieplayer)
                    {
                        EveCore.Model.EndInteractiveOperation();
                        // make sure the rendering is updated with the changes that have arrived while movie player was active
                        EveCore.Model.RaiseModelChanges(EveModelChanges.ModelLodUpdate);
                    }

                    // tell the world that the state has changed
                    MoviePlayerStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Visibility lives on the UI image itself; every set raises ViewModelChanged, even if the
        /// value is unchanged.
        /// </summary>
        public bool ShowStoryboardPreviewWarning {
            get => m_storyboardPreviewWarning.Visible; 
            set
            {
                m_storyboardPreviewWarning.Visible = value;
                OnPropertyChanged(nameof(ShowStoryboardPreviewWarning));
            }
        }

        public bool ShowStoryboardPreviewPausedWarning
        {
            get => m_storyboardPreviewPausedWarning.Visible;
            set
            {
                m_storyboardPreviewPausedWarning.Visible = value;
                OnPropertyChanged(nameof(ShowStoryboardPreviewPausedWarning));
            }
        }

        public int ObjectsNotLoaded
        {
            get { return m_objectsNotLoaded; }
            set
            {
                m_objectsNotLoaded = value;
                OnPropertyChanged(nameof(ObjectsNotLoaded));
            }
        }

        public bool EnableAdvancedFeatures { get; private set; } = false;

        public bool EnableObjectsFeatures { get; private set; } = false;

        public BookmarkHandler Bookmarks { get => GetAdapter<BookmarkHandler>(); set => adapters[typeof(BookmarkHandler)] = value; }

        public EveCore EveCore { get; private set; }

        public VolumeInstance CurrentVolumeInstance => EveCore.Model.SceneData.VolumeInstances.FirstOrDefault();

        public bool IsDisposed => m_isDisposed;

        public ProgressUiManager ProgressUiManager { get; init; }

        /// <summary>
        /// Builds the renderer core from the key, object storage and handlers, both timers,
        /// services and adapters, and only then SetEveCore, which needs the adapters (for example
        /// ClippingSettingsModel). Warning images are built before being added to the renderer UI,
        /// and UpdateUIColors runs last because it uses ProgressUiManager.
        /// </summary>
        public EveViewerModel(calnera.browser.ViewModelEventHandler viewModelEventHandler, byte[] key) : base(viewModelEventHandler)
        {
            EveLogging.UseLoggerFactory(LogManager.GetLoggerFactory());
            EveCore = EveCore.Start(key);
            Interop = new ViewerInteropHandler(this);

            EnableAdvancedFeatures = LicenseHelper.TryValidateFeature(20);
            EnableObjectsFeatures = LicenseHelper.TryValidateFeature(20);

            m_hoveredItems = new List<long>();

            IObjectStorage objectStorage = new ObjectStorage();
            ObjectProvider objectProvider = new ObjectProvider();
            m_objectStyleHandler = new ObjectStyleHandler(this, this, objectProvider, objectStorage, Browser.JobManager);
            m_objectHandler = new ObjectHandler(this, objectStorage, objectProvider, m_objectStyleHandler);
            m_preferenceHandler = new PreferenceHandler(this);

            // Reload timer waits 5000 ms; internalSetData only starts it when the previous reload
            // was less than 3000 ms ago.
            m_dataReloadTimer = new System.Timers.Timer();
            m_dataReloadTimer.Interval = 5000;
            m_dataReloadTimer.Elapsed += OnDataReloadTimer_Tick;

            // A 350 ms quiet period after the last color change before data upload resumes.
            m_uploadSuspendTimer = new System.Timers.Timer();
            m_uploadSuspendTimer.Interval = 350;
            m_uploadSuspendTimer.Elapsed += OnUploadSuspendTimerTick;

            StackLocationProvider = new StackLocationProvider(this);

            InitializeServices();
            InitializeAdapters();

            SetEveCore();

            getViewSelection().ViewSelectionChanged += OnEveViewModelViewSelectionChanged;
            EvePreferences.Changed += OnEvePreferencesChanged;

            m_feedbackLayer = new FeedbackLayer(this);
            m_scalebarHandler = new ScalebarHandler(this, this);

            BuildObjectLimitWarning();
            BuildStoryboardObjectsWarning();
            BuildMemoryLimitWarning();
            SyncWarningImagesToRenderer();

            ProgressUiManager = new ProgressUiManager(EveCore);

            UpdateUIColors();
        }

        /// <summary>
        /// Creates the data reader and renderer defaults, wires the legend, object styles, context
        /// events, model, camera and clipping events, then the selection and transformation
        /// interactors, and registers this instance as slice interaction handler. It runs once from
        /// the constructor, after services and adapters exist.
        /// </summary>
        private void SetEveCore()
        {
            m_dataReader = new SisDataReader(EveCore.Model, EvePreferences.UseDynLod, -1);
            m_dataReader.Interpolation = DataInterpolation;
            InitEveModel();
            EveCore.Model.RenderSettings.DebugSettings.HighResolutionDryRun = EvePreferences.HighResolutionDryRun;
            EveCore.Model.RenderSettings.DebugSettings.FPSCounter = EvePreferences.FPSCounter;
            EveCore.Model.RenderSettings.DebugSettings.RenderStatisticsEnabled = EvePreferences.RenderStatisticsEnabled;
            EveCore.Model.RenderSettings.UI.ShowPrimaryProgress = false;
            // No gain in measurements for normal (non-lod buildings; it's a periodically always changing scissor, i.e. arrays on different gpu items, which cost more than they earn
            EveCore.Model.RenderSettings.PerformanceSettings.ScissoringEnablement = ScissoringEnablement.LodSlicesOnly;

            m_legend = new EveLegend(this, InternalModel);
            UpdateLegend();

            m_objectSplitInteractor = new ObjectSplitInteractor(this);

            BrowserUI.LegendsManager.LegendActivated += OnLegendsManager_LegendActivated;

            // Applies the initial object settings before any object events are subscribed.
            ObjectHandler.UpdateObjectSettings(ObjectSettings);

            ObjectStyleDefaults.Changed += OnObjectStylesChanged;
            (ViewModelEventHandler as ViewerContext).ObjectStylesChanged += OnObjectStylesChanged;
            (ViewModelEventHandler as ViewerContext).ObjectSettingsChanged += OnObjectSettingsChanged;
            (ViewModelEventHandler as ViewerContext).ViewerTypeChanging += OnEveViewModelViewerTypeChanging;

            EveCore.Model.EveModelChanged += OnInternalModelChanged;

            EveCore.Model.RenderSettings.Camera.PropertyChanged += RenderSettingsCamera_PropertyChanged;
            // Plane sync listens to the XY plane only; the XZ and YZ planes are never tied to the
            // current plane.
            GetAdapter<ClippingSettingsModel>().PlaneXY.PropertyChanged += PlaneXY_PropertyChanged;
            GetAdapter<ClippingSettingsModel>().PropertyChanged += ClippingSettingsModel_PropertyChanged;

            ViewerStatus = new ViewerStatus(EveCore.Model, this, ObjectHandler.Strategy);

            m_selectionInteractor = new ExtendedSelectionInteractor(this);
            m_selectionInteractor.PropertyChanged += SelectionInteractor_PropertyChanged;
            m_extendedTransformationInteractor = new ExtendedTransformationInteractor(this, false);
            m_extendedTransformationInteractor.CurrentButtonMapping = InteractionProfile.Rotation;
            // Adding this instance lets the slice interactor call SliceInteractionStart and the
            // other ISliceInteractionHandler methods below.
            EveCore.SlicesInteractor.SliceInteractionHandlers.Add(this);

            InternalModel.ProgressChanged += InternalModel_ProgressChanged;
        }

        /// <summary>
        /// Keeps a single "DataLoading" progress entry: Start replaces any old one, End removes it,
        /// Update writes the fraction as a percent, for example 0.42 becomes 42.
        /// </summary>
        private void InternalModel_ProgressChanged(object sender, calnera.eve.ProgressChangedEventArgs e)
        {
            switch (e.ChangeType)
            {
                case ProgressChangeType.Start:
                    ProgressUiManager.RemoveProgress("DataLoading");
                    dataLoadingProgress =  new ProgressUi("DataLoading", "Loading data", 0, false);
                    ProgressUiManager.AddOrUpdateProgress(dataLoadingProgress);
                    break;
                case ProgressChangeType.End:
                    ProgressUiManager.RemoveProgress("DataLoading");
                    dataLoadingProgress = null;
                    break;
                case ProgressChangeType.Update:
                    // This relies on a Start having come before; dataLoadingProgress is null
                    // outside Start..End.
                    dataLoadingProgress.Progress = (int)(e.Progress * 100);
                    break;
            }
        }

        /// <summary>
        /// When the clipping panel changes the region, the region is applied and the three plane
        /// sliders are reset to the positions the clipping service computes for the new bounds.
        /// </summary>
        private void ClippingSettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ClippingSettingsModel clippingSettingsModel 
                && e.PropertyName == nameof(ClippingSettingsModel.ClippingRegion))
            {
                ClippingRegion = clippingSettingsModel.ClippingRegion;

                // With plane sync on, the XY slider position is owned by
                // SyncClippingToCurrentPlane and is not overwritten here.
                if (!PlaneSyncEnabled)
                {
                    clippingSettingsModel.PlaneXY.Position = m_clippingService.GetRelativeSlicePosition(ClippingPlaneDimension.XY);
                }

                clippingSettingsModel.PlaneXZ.Position = m_clippingService.GetRelativeSlicePosition(ClippingPlaneDimension.XZ);
                clippingSettingsModel.PlaneYZ.Position = m_clippingService.GetRelativeSlicePosition(ClippingPlaneDimension.YZ);
            }
        }

        private void InitializeServices()
        {
            m_uiService = new UIService(this);
            m_dataService = new DataService(this);
            m_renderService = new RenderService(this);
            m_clippingService = new ClippingService(this);
            m_sceneStateService = new SceneStateService(this);
        }

        /// <summary>
        /// Registers one instance per adapter type; Camera maps to the camera owned by the scene
        /// settings model, so both share state.
        /// </summary>
        private void InitializeAdapters()
        {
            adapters.Add(typeof(ClippingSettingsModel), new ClippingSettingsModel(this));
            adapters.Add(typeof(HighresImageExporter), new HighresImageExporter(this));
            adapters.Add(typeof(LightingSettingsModel), new LightingSettingsModel(this));
            adapters.Add(typeof(EveModelAdapter), new EveModelAdapter(this));
            adapters.Add(typeof(IOpacityCurveProvider), new OpacityCurveProvider(this));
            adapters.Add(typeof(IOpacityPresetProvider), AtfPresets.Instance);
            adapters.Add(typeof(RenderService), m_renderService);
            var scopeModel = new SceneSettingsModel(this);
            adapters.Add(typeof(SceneSettingsModel), scopeModel);
            adapters.Add(typeof(Camera), scopeModel.Camera);
            adapters.Add(typeof(ScriptingStoryboardAdapter), new ScriptingStoryboardAdapter(ViewerContext));
            adapters.Add(typeof(BookmarkHandler), new BookmarkHandler(this));
            adapters.Add(typeof(RenderSettingsModel), new RenderSettingsModel(this));
        }

        /// <summary>
        /// A few types are handled before the dictionary: the edit support and preview box adapters
        /// are created lazily on first request and kept; the coordinate transformer returns the
        /// field if set, otherwise a new instance per call; IViewerObjectSupport is this object.
        /// Any other unregistered type yields null.
        /// </summary>
        public T GetAdapter<T>() where T : class
        {
            if (typeof(T) == typeof(IViewerObjectEditSupport))
            {
                if (m_editingObjectsHandler == null)
                {
                    m_editingObjectsHandler = new EditingObjectsHandler(this);
                }
                return m_editingObjectsHandler as T;
            }
            else if (typeof(T) == typeof(PreviewBoxAdapter))
            {
                if (m_previewBoxAdapter == null) //is created often
                {
                    m_previewBoxAdapter = new PreviewBoxAdapter(this);
                }
                return m_previewBoxAdapter as T;
            }
            else if (typeof(T) == typeof(IViewerCoordinateTransformer))
            {
                return (m_viewerCoordinateTransformer ?? new ViewerCoordinateTransformer(this)) as T;
            }

            if (typeof(T) == typeof(IViewerObjectSupport))
                return this as T;

            adapters.TryGetValue(typeof(T), out var adapter);
            return adapter as T;
        }

        /// <summary>
        /// Camera property changes can arrive off the UI thread, so the scalebar refresh is posted
        /// to the UI.
        /// </summary>
        private void RenderSettingsCamera_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BrowserUI.RunAsync(UpdateScalebar);
        }

        /// <summary>
        /// Applies legend visibility from the legends manager. Events from this viewer's own
        /// context always apply; events from another context apply only when that context shows the
        /// same document and the same scope, and are ignored when both legends are hidden.
        /// </summary>
        private void OnLegendsManager_LegendActivated(object sender, LegendActivatedEventArgs e)
        {
            RenderSettingsModel renderSettings = adapters[typeof(RenderSettingsModel)] as RenderSettingsModel;

            if (e.Context != ViewerContext)
            {
                if (!renderSettings.IsLegendVisible && !e.Visibility)
                    return;

                var doc = e.Context.getDocument();
                if (doc == null || doc != ViewerContext.getDocument())
                    return;

                var stackViewModel = e.Context.getStackViewModel();
                if (stackViewModel == null)
                    return;

                var scope = stackViewModel.getScope();
                var currentScope = getScope();
                if (scope == null || scope != currentScope)
                    return;
            }

            renderSettings.SetLegendVisibility(e.Visibility, e.IsTemporary);
            UpdateLegend();
        }

        public void AddScalebarToView() => m_scalebarHandler.AddScalebarToModel();

        public void RemoveScalebarFromView() => m_scalebarHandler.RemoveScalebarFromModel();

        public void RemoveLegendFromModel(EveModel model)
        {
            EveLegend.RemoveLegendUIFromModel(model, m_legend);
        }

        /// <summary>
        /// Picks at the screen point and returns a single-element array with the object id of the
        /// first hit geometry; with no hit, geometry id 0 is resolved through GetObjectId.
        /// </summary>
        public long[] FindObjects(int x, int y)
        {
            PickingResult pickResult = Controller.getPickingInfo(x, y);

            return new long[] {
                GetObjectId(pickResult.GeometryIds.FirstOrDefault())
            };
        }

        /// <summary>
        /// The warning bitmap is disposed after conversion; the UIImage starts hidden at center
        /// (120, 34).
        /// </summary>
        private void BuildObjectLimitWarning()
        {
            using Bitmap objectLimitWarning = Resources.object_limit_warning;
            m_objectLimitReachedWarning = UIImage.FromBitmap(objectLimitWarning);
            m_objectLimitReachedWarning.CenterPosition = new PointF(120, 34);
            m_objectLimitReachedWarning.Visible = false;
        }

        /// <summary>
        /// Both storyboard warnings are placed by their size; for a 200x40 bitmap the center is
        /// (110, -30). Both start hidden.
        /// </summary>
        private void BuildStoryboardObjectsWarning()
        {
            using (var storyboardWarning = Resources.storyboard_preview_warning)
            {
                m_storyboardPreviewWarning = UIImage.FromBitmap(storyboardWarning);
                m_storyboardPreviewWarning.CenterPosition = new(10 + storyboardWarning.Width / 2, -10 - storyboardWarning.Height / 2);
                m_storyboardPreviewWarning.Visible = false;
            }

            using (var storyboardWarning = Resources.storyboard_preview_halted_warning)
            {
                m_storyboardPreviewPausedWarning = UIImage.FromBitmap(storyboardWarning);
                m_storyboardPreviewPausedWarning.CenterPosition = new(10 + storyboardWarning.Width / 2, -10 - storyboardWarning.Height / 2);
                m_storyboardPreviewPausedWarning.Visible = false;
            }
        }

        /// <summary>
        /// The memory warning is an overlay shape on the OverlayManager rather than a UI element,
        /// shown later by OnPropertyChangedMemoryLimitReached.
        /// </summary>
        private void BuildMemoryLimitWarning()
        {
            using Bitmap memoryLimitReachedWarning = Resources.memory_limit_warning;
            
            byte[] bytes = Utilities.BitmapToBytes(memoryLimitReachedWarning);
            m_objectMemoryWarningImage = new ImageOverlayShape(bytes, memoryLimitReachedWarning.Width, memoryLimitReachedWarning.Height, 10, 10)
            {
                IsVisible = false
            };
            EveCore.OverlayManager.AddShape(m_objectMemoryWarningImage);            
        }

        /// <summary>
        /// Adds the three hidden UI warnings to the renderer UI; they are shown by toggling
        /// Visible.
        /// </summary>
        private void SyncWarningImagesToRenderer()
        {
            UI.addUIElement(m_objectLimitReachedWarning);
            UI.addUIElement(m_storyboardPreviewWarning);
            UI.addUIElement(m_storyboardPreviewPausedWarning);
        }

        /// <summary>
        /// Before the viewer type switches away, style, settings and progress subscriptions are
        /// dropped and the scene state is saved as a bookmark in the current document.
        /// </summary>
        private void OnEveViewModelViewerTypeChanging(object sender, EventArgs e)
        {
            ProgressUiManager.IsActive = false;
            (ViewModelEventHandler as ViewerContext).ObjectStylesChanged -= OnObjectStylesChanged;
            (ViewModelEventHandler as ViewerContext).ObjectSettingsChanged -= OnObjectSettingsChanged;
            ObjectStyleDefaults.Changed -= OnObjectStylesChanged;
            if (InternalModel != null)
            {
                InternalModel.ProgressChanged -= InternalModel_ProgressChanged;
            }

            // write UI / bookmarks settings to userdata
            writeSettingsToUserdata(getDocument());
        }

        /// <summary>
        /// Picks label, measurement box and progress colors for dark or bright backgrounds, for
        /// example light gray labels on a dark background and black ones on a bright one.
        /// </summary>
        internal void UpdateUIColors()
        {
            // orientation marker
            UI.RenderFontBordered = false;
            UI.LabelForeColor = UI.DarkBackground ? System.Drawing.Color.LightGray : System.Drawing.Color.Black;
            UI.LabelBackColor = System.Drawing.Color.FromArgb(0x00, 0x00, 0x00, 0x00);
            // slice measurement
            UI.MeasureBoxMainColor = UI.DarkBackground ? System.Drawing.Color.LightGray : System.Drawing.Color.Black;
            UI.MeasureBoxGridColor = UI.DarkBackground ? System.Drawing.Color.FromArgb(0xff, 0x37, 0x37, 0x37) : System.Drawing.Color.FromArgb(0xff, 0x50, 0x50, 0x50);
            // progress
            ProgressUiManager?.SetCurrentTheme(UI.DarkBackground ? ProgressColorSets.DarkTheme : ProgressColorSets.BrightTheme);
        }

        private void OnObjectClippingChanged()
        {
            AnnotationClippingChanged?.Invoke(this, EventArgs.Empty);
        }

        public void DeselectAll()
        {
            getViewSelection().Clear();
            m_objectHandler.UpdateObjectSelection(true);
        }

        public void HideSelection()
        {
            m_objectHandler.HideObjectSelection(true);
        }

        public void DisplaySelection()
        {
            m_objectHandler.DisplayObjectSelection(true);
        }

        /// <summary>
        /// Clears the hover state of each listed object, refreshing each one, then empties the list
        /// under the same lock.
        /// </summary>
        public void DehoverAll()
        {
            lock (((System.Collections.ICollection)m_hoveredItems).SyncRoot)
            {
                foreach (long geoId in m_hoveredItems)
                {
                    int geoIdInt = (int)geoId;
                    ObjectRepresentation objectRepresentation = m_objectHandler.GetObjectById(geoIdInt);
                    objectRepresentation?.SetHoverState(false, triggerRefresh: true);
                }
                m_hoveredItems.Clear();
            }
        }

        private void OnObjectSettingsChanged(object sender, EventArgs e)
        {
            if (m_objectHandler.UpdateObjectSettings(ObjectSettings))
            {
                EveCore.Model.RaiseModelChanges(EveModelChanges.ModelLodUpdate);
            }
        }

        private void OnObjectStylesChanged(object sender, EventArgs e)
        {
            UpdateLegend();

            EveCore.Model.SceneGeometry.Settings.EnableTrackGeometry = ObjectStyleDefaults.ShowTrackGeometry;
            EveCore.Model.SceneGeometry.Settings.EnableTrackVectors = ObjectStyleDefaults.ShowTrackVector;
            EveCore.Model.SceneGeometry.Settings.EnableTrackSpots = ObjectStyleDefaults.ShowTrackSpots;
            EveCore.Model.SceneGeometry.Settings.EnableDragonTail = ObjectStyleDefaults.ShowDragonTail;
            EveCore.Model.SceneGeometry.Settings.DragonTailLength = ObjectStyleDefaults.DragonTailLength;
            EveCore.Model.SceneGeometry.Settings.LookAheadLength = ObjectStyleDefaults.LookAheadLength;
            EveCore.Model.SceneGeometry.Settings.DimFuture = ObjectStyleDefaults.DimFuture;
            EveCore.Model.SceneGeometry.Settings.LineWidth = ToLineWidth(ObjectStyleDefaults.TraceLineWidth);
            EveCore.Model.SceneGeometry.Settings.DragonTailFalloff = 2;
            switch (ObjectStyleDefaults.TrackWidth)
            {
                case TrackWidth.Fine:
                    EveCore.Model.SceneGeometry.Settings.DefaultTrackWidth = 1; 
                    break;
                case TrackWidth.Normal:
                    EveCore.Model.SceneGeometry.Settings.DefaultTrackWidth = 3;
                    break;
                case TrackWidth.Wide:
                    EveCore.Model.SceneGeometry.Settings.DefaultTrackWidth = 5; 
                    break;
            }
            
            EveCore.Model.RenderSettings.TrackCollection.SetTrackPropsDirty();
            m_objectHandler.HandleStyleChanged();
            EveCore.Model.RaiseModelChanges(EveModelChanges.ModelLodUpdate);
        }

        private float ToLineWidth(TraceLineWidth traceLineWidth)
        {
            switch (traceLineWidth)
            {
                case TraceLineWidth.Fine:
                    return 1;
                case TraceLineWidth.Normal:
                    return 3;
                case TraceLineWidth.Wide:
                    return 5;
                default:
                    return 3;
            }
        }

        /// <summary>
        /// Runs three passes over object storage: clear hover on the old ids, set hover on the new
        /// ids, then refresh the union of old and new so objects that lost hover are redrawn too.
        /// Track items toggle their halo instead of a hover state.
        /// </summary>
        internal void HoverObjects(IEnumerable<long> objectIds, bool updateOnDehover)
        {
            lock (((System.Collections.ICollection)m_hoveredItems).SyncRoot)
            {
                // Copy of the old ids, taken before the list is cleared, for the final refresh
                // pass.
                var lastHovered = new List<long>(m_hoveredItems);
                m_objectHandler.ObjectStorage.UpdateAll(
                    o => o.SetHoverState(false, false),
                    m => m.SetHoverState(false, false),
                    t => t.TrackGeometry.RenderHalo = false,
                    m_hoveredItems);

                // The list is replaced, not merged, so ids absent from objectIds stop being
                // hovered.
                m_hoveredItems.Clear();
                m_objectHandler.ObjectStorage.UpdateAll(
                    o => o.SetHoverState(true, false),
                    m => m.SetHoverState(true, false),
                    t => t.TrackGeometry.RenderHalo = true,
                    objectIds);

                m_hoveredItems.AddRange(objectIds);

                m_objectHandler.ObjectStorage.UpdateAll(
                    o => o.RefreshVisualization(),
                    m => m.RefreshVisualization(),
                    _ => { },
                    lastHovered.Union(objectIds));

                // All scene geometry properties are marked dirty before one LOD update is raised
                // for the whole change.
                EveCore.Model.SceneGeometry.SetAllPropsDirty();
                EveCore.Model.RaiseModelChanges(EveModelChanges.ModelLodUpdate);
            }
        }

        /// <summary>
        /// Without multiHover, existing hovers are cleared first; the new id is added only if the
        /// object handler knows it. notify false lets callers batch several calls before raising
        /// the change.
        /// </summary>
        internal void HoverItem(int geometryId, bool multiHover, bool notify = true)
        {
            lock (((System.Collections.ICollection)m_hoveredItems).SyncRoot)
            {
                if (!multiHover)
                {
                    foreach (long objectId in m_hoveredItems)
                    {
                        int id = (int)objectId;
                        ObjectRepresentation objectRepresentation = m_objectHandler.GetObjectById(id);
                        objectRepresentation?.SetHoverState(false, triggerRefresh: true);
                    }
                    m_hoveredItems.Clear();
                }

                var objectRep = m_objectHandler.GetObjectById(geometryId);
                if (objectRep != null)
                {
                    objectRep.SetHoverState(true, triggerRefresh: true);
                    m_hoveredItems.Add(geometryId);
                }

                if (notify)
                {
                    EveCore.Model.RaiseModelChanges(EveModelChanges.ModelLodUpdate);
                }
            }
        }

        /// <summary>
        /// Geometry ids 1 to 3 are the three slices (1 is XY, 2 is XZ, 3 is YZ) and select a
        /// clipping plane; ids from 4 upward are objects and clear the slice selection before
        /// object selection runs.
        /// </summary>
        public void SelectItem(int geoId, bool multiSelect, bool toggleSelect)
        {
            var clippingSettingsModel = GetAdapter<ClippingSettingsModel>();

            // An object click deselects the slice first, so the slice and object selections do not
            // both stay active.
            if (geoId >= 4) // take care of slice selection
            {
                EveCore.Model.RenderSettings.selectSlice(-1);
                clippingSettingsModel.SelectClippingPlane(null);
            }
            else if (geoId > 0)
            {
                EveCore.Model.RenderSettings.selectSlice(geoId - 1);
                // Slice index is geoId minus one, so geoId 2 gives index 1 and the XZ plane.
                switch (geoId - 1)
                {
                    case 0:
                        clippingSettingsModel.SelectClippingPlane(ClippingPlaneDimension.XY);
                        break;
                    case 1:
                        clippingSettingsModel.SelectClippingPlane(ClippingPlaneDimension.XZ);
                        break;
                    case 2:
                        clippingSettingsModel.SelectClippingPlane(ClippingPlaneDimension.YZ);
                        break;
                }

                if (GeometrySelectionChanged != null)
                {
                    GeometrySelectionChanged.Invoke(this, EventArgs.Empty);
                }

                return;  // return here because otherwise multi-selection would be reset when selection volume OR track is selected
            }

            // Suppresses syncViewSelection during the edits below; the single
            // UpdateObjectSelection at the end does the refresh.
            m_pauseUpdate = true;
            ObjectFilterMode filterMode = ObjectSettings.FilterMode;
            int selectionMode = 0;

            // Unresolvable geometry ids (object id 0), including geoId 0 or negative ids, leave
            // the selection unchanged.
            m_objectHandler.GetObjectIdAndLoadingOrigin(geoId, out var objectId, out var unloaded);
            if (objectId == 0)
            {
                // not a valid selection; do nothing
                m_pauseUpdate = false;
                return;
            }

            // Selection mode 0 replaces the selection; mode 1 adds, used when the filter mode is
            // Selection and the object is not from an unloaded source; mode 2 (multi-select)
            // overrides both and toggles when toggleSelect is set.
            if ((filterMode == ObjectFilterMode.Selection) && !unloaded)
                selectionMode = 1;

            if (multiSelect)
                selectionMode = 2;

            ViewSelection viewSelection = getViewSelection();
            switch (selectionMode)
            {
                // set clicked as selected; no toggle
                case 0:
                    viewSelection.Set(objectId);
                    break;
                // add clicked to selection; no toggle
                case 1:
                    viewSelection.Add(objectId);
                    break;
                // add clicked to selection; toggles selection; for multi-select
                case 2:
                    if (viewSelection.Contains(objectId) && toggleSelect)
                        viewSelection.Remove(objectId);
                    else
                        viewSelection.Add(objectId);
                    break;
            }

            m_objectHandler.UpdateObjectSelection(true);

            m_pauseUpdate = false;
        }

        /// <summary>
        /// Slice geometry ids 1 to 3 have no object and give 0; all other ids are resolved through
        /// the object handler.
        /// </summary>
        public long GetObjectId(int geoId)
        {
            if (geoId > 0 && geoId < 4)
            {
                return 0;
            }

            m_objectHandler.GetObjectIdAndLoadingOrigin(geoId, out var objectId, out var unloaded);
            return objectId;
        }


        /// <summary>
        /// Callback path for view selection changes; skipped while SelectItem is editing the
        /// selection.
        /// </summary>
        private void syncViewSelection()
        {
            if (m_pauseUpdate)
                return;

            m_objectHandler.UpdateObjectSelection(true);
        }

        private void UpdateScalebar()
        {
            m_scalebarHandler.UpdateScalebar();
        }

        internal void UpdateLegend()
        {
            if (m_legend != null)
            {
                m_legend.UpdateLegend(this);
            }
        }

        /// <summary>
        /// Replaces the high-resolution overlay: the new image is swapped in atomically, the old
        /// one removed from the UI, the new one added, then a geometry change is raised so it is
        /// redrawn. A null bitmap just removes the current image.
        /// </summary>
        public void SetHighResImage(Bitmap highResImage)
        {
            UIImage newHighresImage = null;
            if (highResImage != null)
            {
                newHighresImage = UIImage.FromBitmap(highResImage);
                newHighresImage.CenterOnX = true;
                newHighresImage.CenterOnY = true;
                newHighresImage.Visible = true;
            }

            // Exchange old and new UIImage to prevent interruption by event OnInternalModelChanged

            UIImage oldHighresImage = Interlocked.Exchange(ref m_highresImage, newHighresImage);

            if (oldHighresImage != null)
            {
                UI.removeUIElement(oldHighresImage);
            }

            if (newHighresImage != null)
            {
                UI.addUIElement(newHighresImage);
            }

            // If the raised change reaches OnInternalModelChanged during this call, the positive
            // counter makes it return early instead of dropping the new image; any later model
            // change removes it.
            m_suspendHighResRemove++;

            EveCore.Model.RaiseModelChanges(EveModelChanges.ModelGeometry);

            m_suspendHighResRemove--;
        }

        public void SetActiveInteractor(Interactor interactor)
        {
            EveCore.ActiveInteractor = interactor;
        }

        /// <summary>
        /// Does nothing if a bookmark or external camera has already placed the camera for this
        /// document.
        /// </summary>
        public void GoToDefaultHomePosition()
        {
            if (m_restoredPositionFromUserSettings)
                return;

            RestoreDefaultView(actions.DefaultView.Home);
        }

        public void SetRestoreFlag()
        {
            m_restoredPositionFromUserSettings = true;
        }

        /// <summary>
        /// Subscribes to the current document; each handler must be removed again in
        /// deregisterFromDocumentEvents with the same document.
        /// </summary>
        private void registerForDocumentEvents()
        {
            var doc = getDocument();
            if (doc == null)
                return;
            doc.ColorSettingsChanged += OnColorSettingsChanged;

            doc.PixelSizeChanged += OnPixelSizeChanged;
            doc.RegionModified += OnDocumentRegionModified;
            doc.ImageBoundsChanged += OnDocumentImageBoundsChanged;
        }

        private void deregisterFromDocumentEvents(Document doc)
        {
            if (doc == null)
                return;
            doc.ColorSettingsChanged -= OnColorSettingsChanged;

            doc.PixelSizeChanged -= OnPixelSizeChanged;
            doc.RegionModified -= OnDocumentRegionModified;
            doc.ImageBoundsChanged -= OnDocumentImageBoundsChanged;
        }

        /// <summary>
        /// Runs on the UI thread: resets momentum, saves the old document's bookmark, records the
        /// change flags read by setScope, swaps document subscriptions around the base call, clears
        /// objects and memory warning, and hides the legend when the last document closes.
        /// </summary>
        protected override void OnDocumentChanged(Document oldDoc, Document newDoc)
        {
            BrowserUI.RunUI(() =>
            {
                if (m_isDisposed)
                    return;

                // A new document may carry its own bookmark, so the home position must be allowed
                // again.
                m_restoredPositionFromUserSettings = false; //reset!

                // Reset Momentum if active
                if (EveCore.Model.RenderSettings.MomentumModeActive)
                {
                    EveCore.Model.RenderSettings.resetMomentum();
                    EveCore.Model.EndInteractiveOperation();
                }
                // write settings to bookmark
                if (oldDoc != null)
                    writeSettingsToUserdata(oldDoc);

                m_documentChangeOccurred = true;
                // Example: closing a plain image and opening one whose user data has
                // "analysis.ui.experiment" sets this flag; opening the first document (oldDoc
                // null) never does.
                m_analysisDocumentChange = oldDoc != null && (DocumentHasAnalysis(newDoc) || (newDoc != null && newDoc.NeedsSaving));

                // Events of the old document are removed before the base swaps documents, and the
                // new document is registered after.
                deregisterFromDocumentEvents(oldDoc);
                m_objectHandler.ClearObjects();

                base.OnDocumentChanged(oldDoc, newDoc);
                registerForDocumentEvents();

                ObjectHandler.HandleDocumentChanged();
                ResetMemoryLimit();

                // The legend is hidden only when the viewer goes from a document to none and is
                // not disposed.
                if (oldDoc != null && newDoc == null && !m_isDisposed && adapters[typeof(RenderSettingsModel)] is RenderSettingsModel renderSettingsModel)
                {
                    renderSettingsModel.SetLegendVisibility(false, false);
                }
                ObjectSplitInteractor.ClearSplit();

                if (newDoc == null)
                    // we need to deactivate the currently active tool so that the rendering loop doesn't continue to act on it
                    BrowserUI.ToolManager.activateDefaultTool();


                m_uiService.OnScopeChanged();
            });
        }

        /// <summary>
        /// True when the document's user data holds an analysis experiment entry; a null document
        /// has none.
        /// </summary>
        private static bool DocumentHasAnalysis(Document doc)
        {
            if (doc == null)
                return false;
            object resultObj = null;
            bool hasAnalysis = doc.UserData.GetData("analysis.ui.experiment", out resultObj);
            return hasAnalysis;
        }

        /// <summary>
        /// Stores the ROI as six values X, Y, Z, SizeX, SizeY, SizeZ under "4d_roi" only when it
        /// differs from the full image region; a full-size ROI removes the entry, so unclipped
        /// images keep no stored ROI.
        /// </summary>
        private void writeROIToUserdata()
        {
            IImage5D scope = getScope();
            Document doc = getDocument();
            if (doc == null || scope == null)
                return;

            var csroi = ClippingRegion;

            // Write region of interest to userdata if it has been modified
            var imgROI = new ClippingRegion(scope);
            if (imgROI != csroi)
            {
                // Write to userdata
                long[] roi = new long[]{
                    csroi.X,
                    csroi.Y,
                    csroi.Z,
                    csroi.SizeX,
                    csroi.SizeY,
                    csroi.SizeZ,
                    };
                doc.UserData.SetData("4d_roi", roi);
            }
            else
                doc.UserData.RemoveData("4d_roi");
        }

        /// <summary>
        /// Write scene state to userdata bookmark entry
        /// </summary>
        private void writeSettingsToUserdata(Document document)
        {
            IImage5D scope = getScope();
            if (document == null || scope == null)
                return;

            // Get or create Evi user data
            var eviUserData = EveUserData.GetInstance(document);

            // Write data
            eviUserData.SetBookmark(scope.Id, Bookmark.CreateBookmark(this));
        }

        /// <summary>
        /// Looks up the bookmark by scope id and applies it, then the optional ViewSetup; the
        /// change flags returned by ApplyTo are merged with a LOD update (and clipping when a
        /// ViewSetup was applied) into one notification.
        /// </summary>
        private void restoreSettingsFromUserdata(Document document, ViewSetup viewSetup)
        {
            IImage5D scope = getScope();
            if (document == null || scope == null)
                return;

            var eviUserData = EveUserData.TryGetInstance(document);
            if (eviUserData == null)
                return;

            // Get bookmark using image ID as hash key and apply it (if avail)
            EveModelChanges changes = EveModelChanges.ModelLodUpdate;

            var bookmark = eviUserData.GetBookmark(scope.Id);
            if (bookmark != null)
            {
                // The bookmark's timepoint is overwritten with the current tick before applying,
                // so restoring a bookmark does not move the time frame.
                bookmark.Timepoint = (int)getTick();
                changes |= bookmark.ApplyTo(this);
                m_restoredPositionFromUserSettings = true;
            }

            if (viewSetup != null)
            {
                viewSetup.Apply(this);
                changes |= EveModelChanges.ModelClipping;
            }

            EveCore.Model.RaiseModelChanges(changes);
        }

        #region Ticks, Channels

        /// <summary>
        /// After the base resets visibility, only the first MaxVisibleChannels channels stay
        /// visible; with 10 channels, indices 8 and 9 are hidden.
        /// </summary>
        protected override void updateConstraints(bool resetChannelVisibility)
        {
            base.updateConstraints(resetChannelVisibility);
            // constrain channels to max 8
            if (resetChannelVisibility)
            {
                var visChans = getVisibleChannels();
                if (visChans.Length > MaxVisibleChannels)
                {
                    var newVisChans = visChans.Take(MaxVisibleChannels).ToArray();
                    base.setVisibleChannels(newVisChans);
                }
            }

        }

        /// <summary>
        /// Drops channel indices beyond the scope's channel count and caps the rest at
        /// MaxVisibleChannels before forwarding to the data reader. Example: with 3 channels, [0,
        /// 5] becomes [0], while [5, 6] is ignored entirely because nothing valid remains.
        /// </summary>
        public override void setVisibleChannels(uint[] visibleChannels)
        {
            if (getScope() == null) return;

            var scopeChannelCount = getScope().Bounds.SizeC;
            var filteredVisibleChannels = visibleChannels.Where(chan => chan < scopeChannelCount)
                .ToArray();

            if (filteredVisibleChannels.Length == 0 && visibleChannels.Length != 0)
            {
                return;
            }

            if (filteredVisibleChannels != null && filteredVisibleChannels.Length > MaxVisibleChannels)
            {
                filteredVisibleChannels = filteredVisibleChannels.Take(MaxVisibleChannels).ToArray();
            }
            // The unfiltered request is compared to the current channels, and an identical request
            // causes no reload.
            if (visibleChannels.SequenceEqual(getVisibleChannels()))
                return;

            base.setVisibleChannels(filteredVisibleChannels);
            m_dataReader.SetVisibleChannels(getVisibleChannels());
        }

        /// <summary>
        /// Out-of-range channels and the request to show one more channel when MaxVisibleChannels
        /// are already visible are ignored; hiding is always passed on.
        /// </summary>
        public override void setChannelVisible(uint channel, bool visible)
        {
            if (getScope() == null || channel >= getScope().Bounds.SizeC)
                return;

            var visibleChannels = getVisibleChannels();
            if (visible)
            {
                // A channel already visible can be set visible again even at the limit, as it does
                // not add a channel.
                if (!visibleChannels.Contains(channel) && visibleChannels.Length >= MaxVisibleChannels)
                    return;
            }

            base.setChannelVisible(channel, visible);
            m_dataReader?.SetVisibleChannels(getVisibleChannels());
        }

        /// <summary>
        /// Inserted channels force a scope-changed reload right away rather than through the
        /// throttle in internalSetData.
        /// </summary>
        protected override void onChannelsInserted(DocumentStructureChangedEventArgs args)
        {
            base.onChannelsInserted(args);
            m_dataReloadInfo = DataReloadInfo.ScopeChanged();
            DoReloadData();

        }

        /// <summary>
        /// On the UI thread, the reader drops the deleted channels and the visible list is remapped
        /// for the shifted indices, then listeners receive the new list.
        /// </summary>
        protected override void OnChannelsDeleted(DocumentStructureChangedEventArgs args)
        {           
            if (args.Image != getScope())
                return;

            BrowserUI.RunUI(() =>
            {
                m_dataReader.RemoveChannels(args);

                // Reconfigure displayed channels
                uint[] newVisibleChannels = ChannelRemapper.RemapVisibleAfterDeletion(getVisibleChannels(), (int)args.Index, (int)args.Count);

                // Adjust visible channels
                base.setVisibleChannels(newVisibleChannels);

                // Update channel bindings
                ViewerContext?.fireChannelVisibilityChanged(newVisibleChannels);
            });

        }

        /// <summary>
        /// Home camera, clipping reset, plane sync re-applied, then one clipping change is raised
        /// for the renderer.
        /// </summary>
        private void resetCameraAndClipping()
        {
            GoToDefaultHomePosition();
            GetAdapter<ClippingSettingsModel>()?.Reset();
            if (m_enablePlaneSync)
            {
                SyncClippingToCurrentPlane();
            }

            // Update clipping properties
            EveCore.Model.RaiseModelChanges(EveModelChanges.ModelClipping);
        }

        /// <summary>
        /// Puts a slice back to its unrotated, centered, disabled state, clipping on the normal
        /// side only.
        /// </summary>
        private void resetSlice(DataSlice slice)
        {
            slice.FirstRotationAngle = 0;
            slice.SecondRotationAngle = 0;
            slice.Position = new SharpDX.Vector3(0);
            slice.ClipCounterNormal = false;
            slice.ClipNormal = true;
            slice.Enabled = false;
        }
        #endregion


        /// <summary>
        /// Runs on the UI thread. Saves the bookmark of the outgoing scope unless OnDocumentChanged
        /// already did, switches scope, and on a real change reloads data, resets camera and
        /// clipping, restores the new scope's bookmark, and recomputes zoom, scalebar, legend and
        /// objects.
        /// </summary>
        public override void setScope(IImage5D image)
        {
            BrowserUI.RunUI(() =>
            {
                // getScope still returns the old scope here, so the bookmark is written for the
                // scope being left.
                if (!m_documentChangeOccurred)
                {
                    // write settings to bookmark
                    writeSettingsToUserdata(getDocument());
                }
                else
                {
                    m_documentChangeOccurred = false;
                }

                // The ViewSetup is captured from the current state before the scope changes, so it
                // can be applied to the new scope after its bookmark.
                ViewSetup viewSetup = null;

                if (m_analysisDocumentChange)
                {
                    viewSetup = new ViewSetup(this);
                }

                var oldImage = getScope();
                base.setScope(image);

                // no scope changed events may be fired when there is no scope change or when going from no scope to a no scope state.
                if (oldImage == image)
                    return;

                ProgressUiManager.ClearAll();

                // A scope-changed reload is forced, so data loads immediately rather than after
                // the reload delay.
                internalSetData(DataReloadInfo.ScopeChanged());

                if (image != null)
                {
                    // put Camera and ClippingRegion back to its original state when starting a new scope and restore settings 
                    resetCameraAndClipping();
                    // Restoring comes after the reset so a stored bookmark overrides the defaults.
                    restoreSettingsFromUserdata(getDocument(), viewSetup);

                    // Default view distance must be taken after the new volume is set, since zoom
                    // is derived from it.
                    m_scopeDefaultViewDistance = EveCore.CameraUtilities.GetDefaultViewDistance();
                    UpdateZoom();

                    UpdateScalebar();

                    UI.ShowOrientationCross = EvePreferences.View.ShowOrientationCross;

                    ProgressUiManager.IsActive = true;
                }
                else
                {
                    UI.ShowOrientationCross = false;
                    ProgressUiManager.IsActive = false;
                }

                m_analysisDocumentChange = false;

                UpdateLegend();
                ObjectHandler.HandleScopeChanged();
                m_uiService.OnScopeChanged();
            });
        }

        /// <summary>
        /// Runs on the UI thread and ignores unchanged ticks and scenes without a volume source.
        /// </summary>
        public override void setTick(uint newTick)
        {
            BrowserUI.RunUI(() =>
            {
                if (getTick() == newTick || !EveCore.Model.VolumeSources.Any())
                    return;

                base.setTick(newTick);
                ulong frames = EveCore.Model.VolumeSources.First().VolumeProperties.FrameCount;

                // A tick at or beyond the loaded frame count means the document gained frames, so
                // data is reloaded instead of switching frames; with 10 frames, tick 10 triggers
                // the reload.
                if (newTick >= frames)
                {
                    TickCountChanged();
                    return;
                }

                EveCore.Model.RenderSettings.CurrentFrame = (int)newTick;
                UpdateLegend();
                EveCore.Model.RaiseModelChanges(EveModelChanges.ModelTimeFrame);

                ObjectHandler.HandleFrameChanged();
                
            });
        }

        /// <summary>
        /// Copies document, tick, plane and scope in that order, as each setter depends on the
        /// document; visible channels are copied only when both views have the same channel count.
        /// </summary>
        public override void copyState(ViewModel anotherViewModel)
        {
            if (anotherViewModel is StackViewModel otherStackViewModel)
            {
                setDocument(otherStackViewModel.getDocument());
                setTick(otherStackViewModel.getTick());
                setPlane(otherStackViewModel.getPlane());
                setScope(otherStackViewModel.getScope());
                if (otherStackViewModel.getChannelNumber() == getChannelNumber())
                {
                    setVisibleChannels(otherStackViewModel.getVisibleChannels());
                }

                ObjectSettings = otherStackViewModel.ObjectSettings;

                getViewSelection().SetRange(anotherViewModel.getViewSelection().ToArray());
            }
        }

        public override void setViewBounds(System.Drawing.Rectangle rect)
        {
            base.setViewBounds(rect);
        }

        #region IDisposable
        /// <summary>
        /// Marks the model disposed first so pending UI callbacks bail out, then unsubscribes,
        /// stops the reload timer, disposes handlers, releases the data reader and progress UI, and
        /// calls the base last.
        /// </summary>
        public override void Free()
        {
            m_isDisposed = true;
            (ViewModelEventHandler as ViewerContext).ViewerTypeChanging -= OnEveViewModelViewerTypeChanging;

            EveCore.Model.EveModelChanged -= OnInternalModelChanged;

            m_dataReloadTimer.Stop();

            m_objectHandler.Dispose();
            m_objectStyleHandler.Dispose();
            m_scalebarHandler.Dispose();

            deregisterFromDocumentEvents(getDocument());
            EvePreferences.Changed -= OnEvePreferencesChanged;

            m_dataReader.Cleanup();
            m_dataReader = null;

            ViewerStatus?.Free();

            BrowserUI.LegendsManager.LegendActivated -= OnLegendsManager_LegendActivated;

            m_objectHandler.ClearObjects();
            m_memoryLimitReached = false;
            OnPropertyChangedMemoryLimitReached();

            m_previewBoxAdapter?.Cleanup();
            ProgressUiManager.Dispose();

            base.Free();
        }
        #endregion

        #region calnera.browser.StackViewModel
        /// <summary>
        /// Zoom is the default view distance divided by the camera distance; with default 2.0 and
        /// camera at 4.0 the factor is 0.5.
        /// </summary>
        public override double getZoomFactor()
        {
            var cam = RenderCamera;
            return 1.0 / (cam.Position.Length() / m_scopeDefaultViewDistance);
        }

        #endregion

        /// <summary>
        /// Builds a mask from the current view selection only while annotation clipping is on; an
        /// empty selection or clipping off gives null, meaning no mask.
        /// </summary>
        public ObjectClippingInfo GetObjectClipping()
        {
            if (m_annotationClipping)
            {
                long[] selection = getViewSelection().ToArray();
                if (selection.Length == 0)
                    return null;

                return new ObjectClippingInfo
                {
                    ObjectIds = selection,
                    UseTemporaryStorage = ObjectSettings.UseAnalysis,
                    Invert = m_annotationClippingInvert
                };
            }
            return null;
        }

        /// <summary>
        /// Applies the current object mask to the data reader and reloads it, then resets objects
        /// and slice scaling.
        /// </summary>
        private void UpdateObjectClipping()
        {
            ObjectClippingInfo objectClippingInfo = GetObjectClipping();

            // An unchanged mask, for example null before and after, causes no data reload.
            if (currentObjectClipping == objectClippingInfo)
                return;

            currentObjectClipping = objectClippingInfo;

            m_dataReader.SetObjectMask(this, objectClippingInfo);
            m_dataReader.RunDataUpdate();

            m_objectHandler.ResetObjects();
            updateSliceScaling();
        }

        /// <summary>
        /// Sets perspective projection, camera and geometry defaults, the track gradient from the
        /// track legend's control points, then loads preferences and applies them through the same
        /// handler used for later preference changes.
        /// </summary>
        private void InitEveModel()
        {
            PreferenceHandler.ShowBrandingImage = false;
            UI.ShowOrientationCross = false;
            UI.ProjectionMode = ProjectionMode.Perspective3D;

            RenderCamera.EyeSeparationFactor = 0.05f;
            RenderCamera.FocalLengthAdjustment = 0;

            EveCore.Model.SceneGeometry.Settings.ShowGeometry = true;

            RenderCamera.ProjectionFactor = 0.35f;

            // Track colors follow the legend gradient, one color per control point in order.
            var colorList = BrowserUI.LegendsManager.TrackLegend.Gradient.Gradient.ControlPoints.Select(p => new SharpDX.Color3(p.Color.R, p.Color.G, p.Color.B)).ToList();
            EveCore.Model.RenderSettings.TrackCollection.SetTrackGradient(colorList);


            EveCore.Model.RenderSettings.PerformanceSettings.StepsizeFactor = PerformanceSettings.DefaultLodStepsizeFactor;

            // Preferences are loaded before OnEvePreferencesChanged so the handler compares
            // against current values.
            m_preferenceHandler.LoadFromPreferences();
            OnEvePreferencesChanged(this, EventArgs.Empty);

            GoToDefaultHomePosition();
        }

        internal void RecenterCamera()
        {
            CenterCameraOnPoint(RenderCamera.CalculateVolumeOrigin(), true);
        }

        /// <summary>
        /// Moves the camera sideways so the point lands on the view axis at its current distance.
        /// Example: camera at origin looking along +Z and point (3, 0, 4): distance 5, axis point
        /// (0, 0, 5), shift (3, 0, -1) of length about 3.16. A point already on the axis gives no
        /// move.
        /// </summary>
        internal void CenterCameraOnPoint(SharpDX.Vector3 point, bool notify = true)
        {
            // Reset Momentum if active
            if (EveCore.Model.RenderSettings.MomentumModeActive)
            {
                EveCore.Model.RenderSettings.resetMomentum();
                EveCore.Model.EndInteractiveOperation();
            }

            // toPoint added back to the position equals the target point itself; the shift is the
            // offset from the axis point to the target.
            SharpDX.Vector3 toPoint = point - RenderCamera.Position;
            float distance = toPoint.Length();
            SharpDX.Vector3 pointOnViewAxis = RenderCamera.Position + RenderCamera.ViewDirection * distance;
            SharpDX.Vector3 shift = (RenderCamera.Position + toPoint) - pointOnViewAxis;
            float shiftLength = shift.Length();

            if (shiftLength == 0)
                return;

            shift.Normalize();
            RenderCamera.Move(shift, shiftLength);

            if (notify)
            {
                EveCore.Model.RaiseModelChanges(EveModelChanges.ModelMatrix);
            }
        }

        /// <summary>
        /// Stops any momentum, applies a preset and raises a matrix change; Home is the front view
        /// turned 45 degrees in yaw and 20 in pitch with a small offset.
        /// </summary>
        internal void RestoreDefaultView(DefaultView view)
        {
            // Reset Momentum if active
            if (EveCore.Model.RenderSettings.MomentumModeActive)
            {
                EveCore.Model.RenderSettings.resetMomentum();
                EveCore.Model.EndInteractiveOperation();
            }

            switch (view)
            {
                case DefaultView.Home:
                    EveCore.CameraUtilities.ApplyViewPreset(ViewPreset.Front);
                    RenderCamera.RotateModelYaw(-45f);
                    RenderCamera.RotateModelPitch(-20f);
                    RenderCamera.Move(SharpDX.Vector3.ForwardLH, 0.1f);
                    RenderCamera.Move(SharpDX.Vector3.Right, -0.05f);
                    break;
                case DefaultView.Top:
                    EveCore.CameraUtilities.ApplyViewPreset(ViewPreset.Top);
                    break;
                case DefaultView.Left:
                    EveCore.CameraUtilities.ApplyViewPreset(ViewPreset.Left);
                    break;
                case DefaultView.Front:
                    EveCore.CameraUtilities.ApplyViewPreset(ViewPreset.Front);
                    break;
            }

            EveCore.Model.RaiseModelChanges(EveModelChanges.ModelMatrix);
        }

        /// <summary>
        /// Resets camera and projection before applying the properties; the projection factor is
        /// read first and restored when preserveProjection is set, so only position and orientation
        /// change.
        /// </summary>
        internal void SetCameraState(calnera.eve.CameraProperties camState, bool preserveProjection = true, bool notify = true)
        {
            // Reset Momentum if active
            if (EveCore.Model.RenderSettings.MomentumModeActive)
            {
                EveCore.Model.RenderSettings.resetMomentum();
                EveCore.Model.EndInteractiveOperation();
            }

            // The 0 fallback is never written back; without preservation the reset projection
            // stays.
            float projectionFactor = preserveProjection ? RenderCamera.ProjectionFactor : 0f;

            RenderCamera.resetCamera();
            RenderCamera.resetProjection();
            RenderCamera.setCameraProperties(camState);
            EveCore.InteractorProps.ResetCenterOfRotation();

            if (preserveProjection)
            {
                RenderCamera.ProjectionFactor = projectionFactor;
            }

            if (notify)
            {
                EveCore.Model.RaiseModelChanges(EveModelChanges.ModelMatrix);
            }
        }

        /// <summary>
        /// While a selection drag is running, mask updates wait; they run once IsSelecting turns
        /// false.
        /// </summary>
        private void SelectionInteractor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ExtendedSelectionInteractor.IsSelecting))
                return;

            if (m_annotationClipping && !SelectionInteractor.IsSelecting)
            {
                UpdateObjectClipping();
            }
        }

        /// <summary>
        /// Object selection follows the view selection; the mask is only rebuilt when no drag
        /// selection is running.
        /// </summary>
        private void OnEveViewModelViewSelectionChanged(ViewSelection source, ViewSelectionEventArgs args)
        {
            syncViewSelection();

            if (m_annotationClipping)
            {
                if (!SelectionInteractor.IsSelecting)
                {
                    UpdateObjectClipping();
                }
            }
        }

        /// <summary>
        /// On the UI thread, applies the new pixel size to the data reader, rescales slices, lets
        /// objects rescale from the old to the new size, and raises LOD, clipping and geometry
        /// changes together.
        /// </summary>
        private void OnPixelSizeChanged(object sender, ScopeEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                IImage5D currentImage = getScope();
                if (e.Image != currentImage)
                    return;

                // The old size is read before it is replaced so the object handler can scale
                // existing geometry by the ratio.
                var oldPixelSize = DataReader.PixelSize;
                PixelSize pxSize = currentImage.PixelSize;
                DataReader.PixelSize = new SharpDX.Vector3(
                    (float)pxSize.X,
                    (float)pxSize.Y,
                    (float)pxSize.Z);
                EveCore.Model.RenderSettings.Slice1.updateScaling(EveCore.Model.RenderSettings.GetVoxelScaling());
                EveCore.Model.RenderSettings.Slice2.updateScaling(EveCore.Model.RenderSettings.GetVoxelScaling());
                EveCore.Model.RenderSettings.Slice3.updateScaling(EveCore.Model.RenderSettings.GetVoxelScaling());

                m_objectHandler.UpdatePixelSize(oldPixelSize, DataReader.PixelSize);

                UpdateScalebar();
                EveCore.Model.SceneGeometry.SetAllPropsDirty();
                EveCore.Model.RaiseModelChanges(EveModelChanges.ModelLodUpdate | EveModelChanges.ModelClipping | EveModelChanges.ModelGeometry);
            });
        }

        /// <summary>
        /// Throttles reloads. Requests merge into m_dataReloadInfo; forced ones reload at once.
        /// Otherwise, if no timer is pending and the last reload was more than 3000 ms ago, it
        /// reloads now; else the 5000 ms timer is started. Example: reload at t=0, request at
        /// t=1000 starts the timer, which fires near t=6000 and reloads.
        /// </summary>
        private void internalSetData(DataReloadInfo info)
        {
            m_dataReloadInfo.Combine(info);

            // Forced requests cancel any pending timer so the merged info is not reloaded twice.
            if (m_dataReloadInfo.ForceUpdate)
            {
                m_dataReloadTimer.Stop();
                DoReloadData();
                return;
            }

            if (!m_dataReloadTimer.Enabled)
            {
                // start loading after time delay if there were no new data
                if (EveTimer.Milliseconds - m_dataReloadTick > 3000)
                {
                    DoReloadData();
                    return;
                }
                m_dataReloadTimer.Start();
            }
        }

        /// <summary>
        /// Clears the GPU cache, then either refreshes listed frames (refresh-only requests) or
        /// loads the full scope with the current tick, channels, ROI and object mask. The reload
        /// info and timestamp are reset at the end.
        /// </summary>
        private void DoReloadData()
        {
            EveCore.Model.ResetGPUCache();

            if (m_dataReloadInfo.RefreshOnly)
            {
                if (m_dataReloadInfo.Frames != null)
                {
                    int[] framesArray = m_dataReloadInfo.Frames.ToArray();

                    var refreshRequest = new DataRefreshRequest
                    {
                        Frames = framesArray
                    };
                    EveCore.Model.RefreshDataModel(refreshRequest);
                }

                EveCore.Model.RaiseModelChanges(EveModelChanges.ModelLodUpdate);
            }
            else
            {
                // An empty region is passed as null, meaning no clipping.
                var clippingRegion = ClippingRegion.IsEmpty ? (ClippingRegion?)null : ClippingRegion;

                m_dataReader.SetData(this, getDocument(), getScope(), (int)getTick(), getVisibleChannels(), m_dataReloadInfo.KeepChannelSettings, clippingRegion, GetObjectClipping());
                updateSliceScaling();
            }

            // Timestamp read by internalSetData for the 3000 ms immediate-reload check.
            m_dataReloadTick = EveTimer.Milliseconds;
            m_dataReloadInfo = DataReloadInfo.Empty();
        }

        private void updateSliceScaling()
        {
            EveCore.Model.RenderSettings.Slice1.updateScaling(EveCore.Model.RenderSettings.GetVoxelScaling());
            EveCore.Model.RenderSettings.Slice2.updateScaling(EveCore.Model.RenderSettings.GetVoxelScaling());
            EveCore.Model.RenderSettings.Slice3.updateScaling(EveCore.Model.RenderSettings.GetVoxelScaling());
        }

        /// <summary>
        /// Timer callbacks run on a pool thread, so the reload is marshalled to the UI thread and
        /// checks disposal again there.
        /// </summary>
        private void OnDataReloadTimer_Tick(object sender, EventArgs e)
        {
            if (m_isDisposed)
                return;

            // Stopping first makes Enabled false, so internalSetData can reload instead of
            // restarting the timer.
            m_dataReloadTimer.Stop();
            // The timer fires on a pool thread; the merged reload info is combined, read and reset
            // on the UI thread only, like every other reload request.
            BrowserUI.RunUI(() =>
            {
                if (!m_isDisposed)
                    internalSetData(null);
            });
        }

        protected override void onTicksDeleted(DocumentStructureChangedEventArgs args)
        {
            TickCountChanged();
        }

        protected override void onTicksInserted(DocumentStructureChangedEventArgs args)
        {
        }

        /// <summary>
        /// Reloads data for the new tick range, then refreshes the legend and objects.
        /// </summary>
        private void TickCountChanged()
        {
            internalSetData(DataReloadInfo.ScopeChanged());
            UpdateLegend();
            ObjectHandler.HandleScopeChanged();
        }

        /// <summary>
        /// Image bounds changes reload the scope and reset objects, since their positions depend on
        /// ticks and planes.
        /// </summary>
        private void OnDocumentImageBoundsChanged(object sender, ImageBoundsEventArgs args)
        {
            BrowserUI.RunUI(() =>
            {
                DataReloadInfo info = DataReloadInfo.ScopeChanged();
                internalSetData(info);
                // Updated scene needs to be re-triggered to update objects based on ticks and planes.
                m_objectHandler.ResetObjects();
            });
        }

        /// <summary>
        /// Only edits to the shown image matter; a global edit reloads all frames of the tick
        /// count, a local one only its frame and plane.
        /// </summary>
        private void OnDocumentRegionModified(object sender, RegionModifiedEventArgs args)
        {
            if (getScope() != args.Image)
                return;

            BrowserUI.RunUI(() =>
            {
                UpdateLegend();
                DataReloadInfo info = args.Global ? DataReloadInfo.GlobalRegionModified(getTickCount()) : DataReloadInfo.RegionModified(args.Frame, args.Plane);
                internalSetData(info);
            });
        }

        /// <summary>
        /// Runs when no color change came for 350 ms; data upload resumes and one opacity change is
        /// raised.
        /// </summary>
        private void OnUploadSuspendTimerTick(object sender, EventArgs e)
        {
            m_uploadSuspendTimer.Stop();
            EveCore.Model.RenderSettings.SuspendDataUpload = false;
            EveCore.Model.RaiseModelChanges(EveModelChanges.ModelOpacity);
        }

        /// <summary>
        /// On the UI thread, suspends data upload and picks the cheapest update: if every channel's
        /// intensity window matches the reader's global range, only colors are updated; if a
        /// channel differs, 16-bit caches of UInt16 images clear the GPU cache, other images reload
        /// data keeping channel settings.
        /// </summary>
        private void OnColorSettingsChanged(object sender, ColorSettingsEventArgs args)
        {
            if (getScope() == null)
                return;

            BrowserUI.RunUI(() =>
            {
                m_uploadSuspendTimer.Stop();
                EveCore.Model.RenderSettings.SuspendDataUpload = true;

                // immediateUpdate and cacheFormatChange are exclusive; the loop stops at the first
                // channel whose window differs.
                bool immediateUpdate = false;
                bool cacheFormatChange = false;

                //Determine if we can just adjust the shader intensity settings without
                //reloading any data
                if (getScope().PixelType != PixelType.Unknown)
                {
                    for (int i = 0; i < EveCore.Model.RenderSettings.GetChannels().Count; ++i)
                    {
                        var ch = EveCore.Model.RenderSettings.GetChannels()[i];
                        if (ch.MinIntensity != m_dataReader.GetGlobalMinIntensityValue(i) ||
                            ch.MaxIntensity != m_dataReader.GetGlobalMaxIntensityValue(i))
                        {
                            //a 16-Bit volume shows tiny 8-Bit artifacts
                            //if the 2D representation is 16-Bit
                            //so we need to trigger an 
                            //intensity recalculation in the ShaderHelper for the strips#
                            //Please notice that this hack triggers a lot of unnecessary
                            //volume/cache reloading.
                            if (EvePreferences.Cache16Bit && getScope().PixelType == PixelType.UInt16)
                            {
                                cacheFormatChange = true;
                                break;
                            }
                            else
                            {
                                immediateUpdate = true;
                                break;
                            }
                        }
                    }
                }

                // A full SetData is only needed when the intensity window differs outside the
                // 16-bit cache case.
                if (immediateUpdate)
                {
                    //Configure and setup a cache update, data upload and redraw
                    m_dataReader.SetData(this, getDocument(), getScope(), (int)getTick(), getVisibleChannels(), true, m_dataReader.ROI, null);
                }
                else
                {
                    m_dataReader.UpdateChannelColorInformation();

                    if (cacheFormatChange)
                    {
                        //relaod data and cause volume/cache reloading
                        EveCore.Model.ResetGPUCache();
                    }

                    EveCore.Model.RaiseModelChanges(EveModelChanges.ModelOpacity);
                }

                // Opacity panels are told which channel changed so they can redraw.
                OpacityHandling.OpacityCurveProvider opacityCurvesProvider = GetAdapter<IOpacityCurveProvider>() as OpacityHandling.OpacityCurveProvider;
                opacityCurvesProvider?.NotifyOpacityCurvesChanged(args.Channel);

                // Restarting the timer on each change means upload resumes 350 ms after the last
                // one.
                m_uploadSuspendTimer.Start();
            });
        }

        /// <summary>
        /// Applies preferences to the renderer. Data quality, custom size, interpolation and 16-bit
        /// cache are compared first and, if any differ and a reader exists, copied and a reload
        /// requested. A LOD bias change adds a geometry change to the single notification raised at
        /// the end.
        /// </summary>
        private void OnEvePreferencesChanged(object sender, EventArgs e)
        {
            m_preferenceHandler.ApplyPreferences();

            // Differences are collected before any value is assigned, so the comparisons see the
            // old settings.
            bool dataQualityChanges = false;
            {
                dataQualityChanges |= EveCore.Model.RenderSettings.DataSettings.DataQuality != EvePreferences.DataQuality;
                dataQualityChanges |= EveCore.Model.RenderSettings.DataSettings.CustomQualityMB != EvePreferences.CustomDataQuality;
                dataQualityChanges |= DataInterpolation != EvePreferences.DataInterpolation;
                dataQualityChanges |= EveCore.Model.RenderSettings.DataSettings.Cache16Bit != EvePreferences.Cache16Bit;
            }
            // During construction InitEveModel calls this before any reload is possible only if
            // m_dataReader exists; it is created just before.
            if (m_dataReader != null && dataQualityChanges)
            {
                EveCore.Model.RenderSettings.DataSettings.DataQuality = EvePreferences.DataQuality;
                EveCore.Model.RenderSettings.DataSettings.CustomQualityMB = EvePreferences.CustomDataQuality;
                DataInterpolation = EvePreferences.DataInterpolation;
                EveCore.Model.RenderSettings.DataSettings.Cache16Bit = EvePreferences.Cache16Bit;
                m_dataReader.Interpolation = DataInterpolation;
                internalSetData(DataReloadInfo.PreferencesChanged());
            }
            // Object handler preference work runs on a pool thread and is not awaited.
            Task.Run(() => m_objectHandler.HandlePreferencesChanged(dataQualityChanges));

            EveModelChanges changes = EveModelChanges.ModelLodUpdate;

            if (EveCore.Model.RenderSettings.DataSettings.LodBias != EvePreferences.LodBias)
            {
                EveCore.Model.RenderSettings.DataSettings.LodBias = EvePreferences.LodBias;
                changes |= EveModelChanges.ModelGeometry;
            }

            EveCore.Model.RenderSettings.PerformanceSettings.SuspendLodRequestsDuringMove = EvePreferences.SuspendLoadRequestsDuringMove;

            // The rotation center marker is shown only when both the marker and zoom-to-cursor
            // preferences are on.
            UI.ShowOrientationMarker = EvePreferences.ShowCorIndicator && EvePreferences.View.UseZoomToCursor;
            UI.IsOrientationMarkerContextSensitive = EvePreferences.View.IsOrientationMarkerContextSensitive;
            UI.RotationUpdatesCoR = EvePreferences.RotationUpdatesCor;
            UI.PanningUpdatesCoR = true;
            
            EveCore.Model.SceneGeometry.Settings.LevelsOfTranslucency = EvePreferences.MaxLevelsOfTranslucency;
            EveCore.Model.RenderSettings.DebugSettings.FPSCounter = EvePreferences.FPSCounter;
            EveCore.Model.SceneGeometry.Settings.ClipGeometryOnVolumeBounds = EvePreferences.ClipGeometryOnVolumeBounds;

            EveCore.Model.RaiseModelChanges(changes);
        }

        /// <summary>
        /// Maps renderer changes back to the view model: removes the high-res image, writes
        /// sectional plane interop, updates zoom, camera, visible channels, opacity panels, z
        /// scaling, frame and scalebar depending on which change flags are set.
        /// </summary>
        private void OnInternalModelChanged(object sender, EveModelChangedEventArgs e)
        {
            // SetHighResImage holds the counter above zero while raising its own change.
            if (m_suspendHighResRemove > 0)
            {
                return;
            }

            // Any other model change invalidates the high-res snapshot; the atomic swap keeps it
            // from being removed twice.
            UIImage oldHighresImage = Interlocked.Exchange(ref m_highresImage, null);
            if (oldHighresImage != null)
            {
                UI.removeUIElement(oldHighresImage);
            }

            if (e.HasChange(EveModelChanges.ModelClipping) || e.HasChange(EveModelChanges.ModelTimeFrame) ||
                e.HasChange(EveModelChanges.ModelSectionPlane))
            {
                // Clipping, time or section plane changes rewrite the three slice positions to the
                // document for other viewers.
                DataSlice[] slices = new DataSlice[] { EveCore.Model.RenderSettings.Slice1, EveCore.Model.RenderSettings.Slice2, EveCore.Model.RenderSettings.Slice3 };
                Utilities.WriteSectionalPlaneInterop(getDocument(), getScope(), slices, (int)getTick(), EveCore.Model.RenderSettings.GetVoxelScaling(),
                    EveCore.Model.RenderSettings.GetVolumeDimension(), EveCore.Model.RenderSettings.ZScaling);
            }

            if (e.HasChange(EveModelChanges.ModelPixelSize))
            {
                m_scopeDefaultViewDistance = EveCore.CameraUtilities.GetDefaultViewDistance();
                UpdateZoom();
            }

            if (e.HasChange(EveModelChanges.ModelMatrix))
            {
                UpdateZoom();
                GetAdapter<Camera>().SyncFromRenderer();
            }

            // Renderer channel visibility is translated to document channel indices through the
            // reader mapping; renderer channels without a mapping are left out of the new visible
            // list.
            if (e.HasChange(EveModelChanges.ModelChannel))
            {
                // update channel bindings and tell the documentstore
                var channelSettings = EveCore.Model.RenderSettings.GetChannels();
                var channelMappings = m_dataReader.GetChannelMapping();
                List<uint> newVisibleChannels = new List<uint>();
                for (int eveChIdx = 0; eveChIdx < channelSettings.Count; eveChIdx++)
                {
                    var match = channelMappings.FirstOrDefault(x => x.EveChannel == eveChIdx);
                    if (match != null)
                    {
                        match.Visible = channelSettings[eveChIdx].Visible;
                        if (match.Visible)
                            newVisibleChannels.Add(match.SisChannel);
                    }
                }
                var newVisibleChannelsArray = newVisibleChannels.ToArray();
                base.setVisibleChannels(newVisibleChannelsArray);

                (ViewModelEventHandler as ViewerContext).fireChannelVisibilityChanged(newVisibleChannelsArray);
            }

            // update opacity panels if opacity has changed e.g. through set bookmark or reload data
            if (e.HasChange(EveModelChanges.ModelOpacity) || e.HasChange(EveModelChanges.ModelChannel))
            {
                OpacityHandling.OpacityCurveProvider opacityCurveProvider = GetAdapter<IOpacityCurveProvider>() as OpacityHandling.OpacityCurveProvider;
                opacityCurveProvider?.NotifyOpacityCurvesChanged(calnera.browser.ColorSettingsEventArgs.ALL_CHANNELS);
            }

            if (e.HasChange(EveModelChanges.ModelGeometry))
            {
                // Update voxel scaling
                ObjectHandler.UpdateZscaling(InternalModel.RenderSettings.ZScaling);
            }

            // let the application map the timeframe
            if (e.HasChange(EveModelChanges.ModelTimeFrame))
            {
                // When the renderer moved to another frame, the application is told to set it,
                // which brings the tick back through setTick.
                if ((int)getTick() != EveCore.Model.RenderSettings.CurrentFrame)
                {
                    StackViewModelCommands.SetFrame((ViewerContext)ViewModelEventHandler, EveCore.Model.RenderSettings.CurrentFrame);
                }
            }

            // Grouping follows operator precedence: the preview change only counts once full
            // high-res rendering has completed, while pixel size and section plane changes always
            // refresh the scalebar.
            if (e.HasChange(EveModelChanges.Preview) && Controller.RendererState == calnera.eve.Rendering.RendererState.CompletedFullHighRes || e.HasChange(EveModelChanges.ModelPixelSize) || e.HasChange(EveModelChanges.ModelSectionPlane))
            {
                UpdateScalebar();
            }
        }

        /// <summary>
        /// The plane sync runs only for a real plane change; objects are told about the plane in
        /// every case.
        /// </summary>
        public override void setPlane(uint newPlane)
        {
            uint oldPlane = getPlane();

            base.setPlane(newPlane);

            if (oldPlane != newPlane && m_enablePlaneSync)
            {
                SyncClippingToCurrentPlane();
            }
            ObjectHandler.HandlePlaneChanged();
        }

        /// <summary>
        /// Turning sync on moves the XY clipping plane to the current plane at once; while on, the
        /// XY rotation handle is disabled so the plane stays axis-aligned.
        /// </summary>
        public void SetPlaneSync(bool enable)
        {
            if (enable == m_enablePlaneSync)
                return;

            if (enable)
            {
                m_enablePlaneSync = true;
                SyncClippingToCurrentPlane();
            }
            else
            {
                m_enablePlaneSync = false;
            }

            // The state is also written to preferences through the preference handler.
            InternalModel.RenderSettings.Slice1.Handle.IsRotateHandleDisabled = m_enablePlaneSync;
            PreferenceHandler.SyncClippingToCurrentPlane = enable;

            if (PlaneSyncStateChanged != null)
            {
                PlaneSyncStateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// While synced, enabling the XY plane snaps it to the current plane, and moving it changes
        /// the current plane.
        /// </summary>
        private void PlaneXY_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!PlaneSyncEnabled)
                return;

            switch (e.PropertyName)
            {
                case nameof(ClippingPlaneModel.IsEnabled):
                    if (GetAdapter<ClippingSettingsModel>().PlaneXY.IsEnabled)
                    {
                        SyncClippingToCurrentPlane();
                    }
                    break;

                // Note: ClippingPlaneModel Position and Rotation are synchronized 
                case nameof(ClippingPlaneModel.Position):
                    SyncCurrentPlaneToClipping();
                    break;
            }
        }        

        /// <summary>
        /// Moves the XY clipping plane to the center of the current plane within the ROI, on a
        /// scale of -1 to 1. Example: plane 5, Z start 0, 10 planes: (5 + 0.5 - 0) / 10 = 0.55,
        /// then (0.55 - 0.5) * 2 = 0.1. Does nothing when the XY plane is disabled.
        /// </summary>
        private void SyncClippingToCurrentPlane()
        {
            if (m_ignorePlaneUpdates)
                return;

            if (!GetAdapter<ClippingSettingsModel>().PlaneXY.IsEnabled)
                return;

            // prevent update loop
            m_ignorePlaneUpdates = true;

            // Yaw and pitch are zeroed below so the plane stays parallel to the image planes.
            uint plane = getPlane();
            int z0 = ClippingRegion.Z;
            int sizeZ = ClippingRegion.SizeZ;

            // compute relative clipping plane position out of zero to one based on the current plane and the clipping region
            float slicePosition = (plane + 0.5f - z0) / sizeZ;

            // compute relative SliceProperties position which is set between -1 to 1 from slicePosition zero to one.
            slicePosition = (slicePosition - 0.5f) * 2;

            var clippingSettingsModel = GetAdapter<ClippingSettingsModel>();
            clippingSettingsModel.PlaneXY.Yaw = 0;
            clippingSettingsModel.PlaneXY.Pitch = 0;
            clippingSettingsModel.PlaneXY.Position = slicePosition;

            m_ignorePlaneUpdates = false;
        }

        // This method is called on sliceproperties position changes and should update the viewer current plane
        private void SyncCurrentPlaneToClipping()
        {
            if (m_ignorePlaneUpdates)
                return;

            // prevent update loop
            m_ignorePlaneUpdates = true;

            var clippingService = GetService<ClippingService>();
            if (clippingService == null)
                return;

            float slicePosition = clippingService.GetRelativeSlicePosition(EveCore.Model.RenderSettings.Slice1);

            int z0 = ClippingRegion.Z;
            int sizeZ = ClippingRegion.SizeZ;
            // Inverse of SyncClippingToCurrentPlane: position 0.1 with Z start 0 and 10 planes
            // gives (0.05 + 0.5) * 10 - 0.5 = 5, rounded to plane 5.
            int newPlane = (int)Math.Round(((slicePosition / 2 + 0.5f) * sizeZ - 0.5f + z0));
            if (newPlane != getPlane())
            {
                StackViewModelCommands.SetPlane((ViewerContext)ViewModelEventHandler, newPlane);
            }

            m_ignorePlaneUpdates = false;
        }
        /// <summary>
        /// Sends a zoom command only when the camera distance changed by at least 0.01 since the
        /// last report; zoom is default distance over actual distance.
        /// </summary>
        private void UpdateZoom()
        {            
            var cam = RenderCamera;
            float camDistance = cam.Position.Length();

            // Distance change lower 1%? then no zoom notification
            if (Math.Abs(camDistance - m_lastKnownCameraDistance) < 0.01f)
                return;

            m_lastKnownCameraDistance = camDistance;

            // Example: default distance 2.0 and camera at 1.0 report a zoom of 2.0.
            double zoom = 1.0 / (m_lastKnownCameraDistance / m_scopeDefaultViewDistance);
            StackViewModelCommands.SetZoom((ViewerContext)ViewModelEventHandler, zoom);
        }

        /// <summary>
        /// Raises the warning update only on the first call until ResetMemoryLimit clears the flag.
        /// </summary>
        public void NotifyMemoryLimitReached()
        {
            if (m_memoryLimitReached)
                return;

            m_memoryLimitReached = true;
            OnPropertyChangedMemoryLimitReached();
        }

        public void ResetMemoryLimit()
        {
            m_memoryLimitReached = false;
            OnPropertyChangedMemoryLimitReached();
        }

        /// <summary>
        /// The memory warning is shown only when objects are shown and the limit was reached; the
        /// overlay does not exist before BuildMemoryLimitWarning.
        /// </summary>
        private void OnPropertyChangedMemoryLimitReached()
        {
            if (m_objectMemoryWarningImage == null)
                return;

            if (!ObjectSettings.ShowObjects)
            {
                m_objectMemoryWarningImage.IsVisible = false;
                return;
            }

            if (m_memoryLimitReached)
            {
                m_objectMemoryWarningImage.IsVisible = true;
            }
            else
            {
                m_objectMemoryWarningImage.IsVisible = false;
            }
        }

        /// <summary>
        /// Raises ViewModelChanged, not the base PropertyChanged, with the given property name.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = ViewModelChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IMoviePlayerAware

        #endregion

        #region IToolAware

        /// <summary>
        /// Any active tool is deactivated first. The tool gets a compound interactor pairing its
        /// own interactor with a navigation interactor using the Tool button mapping, which becomes
        /// the active interactor; the tool's interactor is returned as adapter.
        /// </summary>
        public IToolAdapter ActivateTool(Tool tool)
        {
            if (ActiveTool != null)
                DeactivateTool(ActiveTool);

            m_activeTool = tool;
            AdaptableEveToolInteractor toolInteractor = new AdaptableEveToolInteractor(tool, this);
            ExtendedTransformationInteractor transInteractor = new ExtendedTransformationInteractor(this, true);
            transInteractor.CurrentButtonMapping = InteractionProfile.Tool;
            transInteractor.SetParent(tool);
            m_activeToolInteractor = new CompoundNavigationInteractor(toolInteractor, transInteractor, this, tool);
            EnableActiveToolInteractor();

            return toolInteractor;
        }

        /// <summary>
        /// Only clears the active tool; the active interactor is left as it was, and
        /// EnableActiveToolInteractor does nothing until another tool is activated.
        /// </summary>
        public void DeactivateTool(Tool tool)
        {
            m_activeTool = null;
        }

        /// <summary>
        /// Needs both an active tool and its compound interactor.
        /// </summary>
        public void EnableActiveToolInteractor()
        {
            if (m_activeTool == null)
                return;

            if (m_activeToolInteractor == null)
                return;

            SetActiveInteractor(m_activeToolInteractor);
        }

        public void AddToFeedbackLayer(Bitmap image)
        {
            m_feedbackLayer.Add(image);
        }

        public void RemoveFromFeedbackLayer(Bitmap image)
        {
            m_feedbackLayer.Remove(image);
        }

        public void SetPosition(Bitmap image, PointF pos)
        {
            m_feedbackLayer.SetPosition(image, pos);
        }

        public void SetVisibility(Bitmap image, bool visible)
        {
            m_feedbackLayer.SetVisibility(image, visible);
        }

        #endregion

        #region IViewModel3d

        public Tool ActiveTool
        {
            get { return m_activeTool; }
        }

        //IViewModel3d API

        public calnera.browser.interop.CameraProperties Camera
        {
            get => Interop.Camera;

            // user action or external automation set a new camera position
            set
            {
                // A camera set from outside counts as restored, so GoToDefaultHomePosition will
                // not overwrite it.
                Interop.Camera = value;
                // Mark restoration already done..
                m_restoredPositionFromUserSettings = true;
            }
        }

        public List<ClippingProperties> Clipping
        {
            get => Interop.Clipping;
            set => Interop.Clipping = value;
        }

        public SceneProperties SceneProperties
        {
            get => Interop.SceneProperties;
            set => Interop.SceneProperties = value;
        }

        public ProjectionProperties Projection
        {
            get => Interop.Projection;
            set => Interop.Projection = value;
        }

        public LightingProperties Lighting
        {
            get => Interop.Lighting;
            set => Interop.Lighting = value;
        }

        public List<ChannelProperties> Channels
        {
            get => Interop.Channels;
            set => Interop.Channels = value;
        }

        public calnera.browser.interop.RenderMode RenderMode
        {
            get => Interop.RenderMode;
            set => Interop.RenderMode = value;
        }

        public List<OpacityGradation> Opacity
        {
            get => Interop.Opacity;
            set => Interop.Opacity = value;
        }


        public calnera.browser.interop.Color3 Background
        {
            get => Interop.Background;
            set => Interop.Background = value;
        }

        public List<IsoSurfaceProperties> IsoSurfaces
        {
            get => Interop.IsoSurfaces;
            set => Interop.IsoSurfaces = value;
        }

        public void StartInteractiveOperation()
        {
            Interop.StartInteractiveOperation();
        }

        public void EndInteractiveOperation()
        {
            Interop.EndInteractiveOperation();
        }

        #endregion

        /// <summary>
        /// Returns the service instances built in InitializeServices; other types give null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if(serviceType == typeof(UIService)) return m_uiService;
            if(serviceType == typeof(RenderService)) return m_renderService;
            if(serviceType == typeof(DataService)) return m_dataService;
            if(serviceType == typeof(ClippingService)) return m_clippingService;
            if(serviceType == typeof(SceneStateService)) return m_sceneStateService;

            return null;
        }

        public T GetService<T>() where T : class => GetService(typeof(T)) as T;

        /// <summary>
        /// The 3D view has no stack position for screen coordinates, so all three transforms return
        /// Invalid.
        /// </summary>
        public override ImageStackLocation TransformViewerLocation(System.Drawing.Point viewerLocation) => ImageStackLocation.Invalid;

        public override ImageStackLocation TransformViewerPoints(System.Drawing.Point[] viewerPoints) => ImageStackLocation.Invalid;

        public override ImageStackLocation TransformViewerRectangle(System.Drawing.Rectangle viewerRectangle) => ImageStackLocation.Invalid;

        private ClippingSettingsModel ClippingModel => GetAdapter<ClippingSettingsModel>();
        /// <summary>
        /// Slice ids match the geometry ids of SelectItem, so starting to drag a slice selects its
        /// clipping plane.
        /// </summary>
        public void SliceInteractionStart(DataSlice slice, int sliceID)
        {
            SelectItem(sliceID, false, false);
        }

        /// <summary>
        /// Relative slice positions from the renderer are forwarded to the selected clipping plane
        /// model, if any, while dragging.
        /// </summary>
        public void SliceMoveInteraction(DataSlice slice, int sliceID, float newRelativePosition)
        {
            ClippingModel.SelectedPlane?.SyncUpdatedPosition(newRelativePosition);
        }

        public void SliceRotateInteraction(DataSlice slice, int sliceID)
        {
            ClippingModel.SelectedPlane?.SyncUpdatedAngles(slice.FirstRotationAngle, slice.SecondRotationAngle);
        }

        /// <summary>
        /// A null position means the interaction ended without a move, so the plane model is not
        /// updated.
        /// </summary>
        public void SliceInteractionEnd(DataSlice slice, int sliceID, float? newRelativePosition)
        {
            if (newRelativePosition != null)
            {
                ClippingModel.SelectedPlane?.SyncUpdatedPosition(newRelativePosition.Value);
            }
        }

        /// <summary>
        /// Explicit interface implementation forwarding to the base document getter.
        /// </summary>
        Document IImage5dProvider.getDocument() => base.getDocument();
    }

}
