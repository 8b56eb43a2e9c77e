/*
 * Holds the bindable state of a drawing tool: mode, function, brush size, contact handling, SAM
 * options, the objects being edited, the figures of the current plane and two levels of dirty
 * tracking. Almost every setter raises PropertyChanged only when the value actually changes, so
 * views and tools can bind to it without loops. The model attaches to an IDrawObjectsApp by
 * subscribing to its PropertyChanged, and keeps ActiveSimpleDrawClass in step with the app's
 * ActiveClass in both directions. Dirty state is kept per object id through MarkAsDirty and per
 * plane through changes to the figure collection. InitializePlaneFigures loads figures and then
 * clears the plane flag.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

using calnera.browser;
using calnera.deeplearning.sam;
using calnera.objectstore;
using calnera.objectstore.figures;
using calnera.objectstoreui.preferences;
using calnera.shareui.tools.actions;

namespace calnera.objectstoreui.tools;

public class DrawToolModel : IToolModel, INotifyPropertyChanged
{
    private DrawToolMode m_mode = DrawToolMode.Brush;

    private FunctionStyle m_function;

    private int m_brushRadius = 10;
    private bool m_brushVisible = true;

    private bool m_preventHoles = true;

    /// <summary>
    /// These two start from the preference values read when the model is constructed. Later changes
    /// to the preferences do not reach an existing model.
    /// </summary>
    private DrawToolContactHandling m_contactHandling = ObjectPreferences.DrawToolContactHandling;
    private bool m_autoMergeIfStrokeStartsFromInside = ObjectPreferences.DrawToolAutoMergeIfStrokeStartsFromInside;

    /// <summary>
    /// Stays null until EditObjectIds is read or either edit-id setter runs. EditObjectId treats
    /// null and empty the same way.
    /// </summary>
    private List<long> m_editObjectIdList;
    /// <summary>
    /// Null and empty both mean that no object is dirty. IsDirty and IsObjectDirty handle both
    /// cases.
    /// </summary>
    private HashSet<long> m_dirtyObjectIds;
    private string m_editObjectName;
    /// <summary>
    /// Subclasses that write this field directly skip the IsPlaneDirty notification.
    /// </summary>
    protected bool m_planeDirty; // plane dirty marks any plane figure change

    private int m_workingPlane;
    private int m_workingFrame;
    private string m_workingScopeId;

    private GeometryEditHelper m_geometriesEdit;

    private ObservableCollection<DrawToolFigure> m_planeFigures;

    private DrawToolFigure m_editFigure;
    private DrawToolFigure m_clipboardFigure;

    private bool m_autoApply;

    private bool m_contextMenuShown = false;

    private bool m_preventInterpolation;

    // SAM tool
    private ToolState m_toolState;

    private bool m_samUsesGPU;
    private SamGpuSupport m_samGpuSetup;
    private bool m_samLivePreview = ObjectPreferences.SamLivePreview;
    private bool m_samPreviewContactHandling = ObjectPreferences.SamPreviewContactHandling;
    private bool m_samWorkOnWholePlane = ObjectPreferences.SamWorkOnWholePlane;
    private SamPostprocessing m_samPostprocessing = ObjectPreferences.SamPostProcessing;
    /// <summary>
    /// Starts true, unlike the other SAM flags, which take their values from preferences.
    /// </summary>
    private bool m_samPreviewIsRequired = true;
    private bool m_autoAdvanceToTheNextPlane;

    private IDrawObjectsApp m_activeDrawObjectsApp;
    private IDrawObjectsClass m_activeSimpleDrawClass;

    /// <summary>
    /// Plain public field, so changing it raises no PropertyChanged.
    /// </summary>
    public bool UseAnalysisStore;

    public DrawToolMode Mode
    {
        get => m_mode;
        set
        {
            if (m_mode != value)
            {
                m_mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }
    }

    public FunctionStyle Function
    {
        get => m_function;
        set
        {
            if (m_function != value)
            {
                m_function = value;
                OnPropertyChanged(nameof(Function));
            }
        }
    }

    public ToolState State
    {
        get => m_toolState;
        set
        {
            if (m_toolState != value)
            {
                m_toolState = value;
                OnPropertyChanged(nameof(State));
            }
        }
    }

    public SamGpuSupport SamGpuSetup
    {
        // The getter falls back to None, but the setter compares against the raw field. If the
        // field is null, assigning None still raises a change.
        get => m_samGpuSetup ?? SamGpuSupport.None;
        set
        {
            if (m_samGpuSetup != value)
            {
                m_samGpuSetup = value;
                OnPropertyChanged(nameof(SamGpuSetup));
            }
        }
    }

    public bool SamUsesGPU
    {
        get => m_samUsesGPU;
        set
        {
            if (m_samUsesGPU != value)
            {
                m_samUsesGPU = value;
                OnPropertyChanged(nameof(SamUsesGPU));
            }
        }
    }

    public bool SamLivePreview
    {
        get => m_samLivePreview;
        set
        {
            if (m_samLivePreview != value)
            {
                m_samLivePreview = value;
                OnPropertyChanged(nameof(SamLivePreview));
            }
        }
    }

    public bool SamPreviewContactHandling
    {
        get => m_samPreviewContactHandling;
        set
        {
            if (m_samPreviewContactHandling != value)
            {
                m_samPreviewContactHandling = value;
                OnPropertyChanged(nameof(SamPreviewContactHandling));
            }
        }
    }

    public bool SamPreviewIsRequired
    {
        get => m_samPreviewIsRequired;
        set
        {
            if (m_samPreviewIsRequired != value)
            {
                m_samPreviewIsRequired = value;
                OnPropertyChanged(nameof(SamPreviewIsRequired));
            }
        }
    }

    public bool SamWorkOnWholePlane
    {
        get => m_samWorkOnWholePlane;
        set
        {
            if (m_samWorkOnWholePlane != value)
            {
                m_samWorkOnWholePlane = value;
                OnPropertyChanged(nameof(SamWorkOnWholePlane));
            }
        }
    }

    public SamPostprocessing SamPostprocessing
    {
        get => m_samPostprocessing;
        set
        {
            if (m_samPostprocessing != value)
            {
                m_samPostprocessing = value;
                OnPropertyChanged(nameof(SamPostprocessing));
            }
        }
    }

    public bool AutoAdvanceToTheNextPlane
    {
        get => m_autoAdvanceToTheNextPlane;
        set
        {
            if (m_autoAdvanceToTheNextPlane != value)
            {

                m_autoAdvanceToTheNextPlane = value;
                OnPropertyChanged(nameof(AutoAdvanceToTheNextPlane));
            }
        }
    }

    public IDrawObjectsApp ActiveDrawObjectsApp
    {
        get => m_activeDrawObjectsApp;
        set
        {
            if (m_activeDrawObjectsApp == value)
                return;

            // Detach from the previous app so that its later ActiveClass changes no longer clear
            // this model's edit ids.
            if (m_activeDrawObjectsApp != null)
                m_activeDrawObjectsApp.PropertyChanged -= DrawObjectsApp_PropertyChanged;

            m_activeDrawObjectsApp = value;

            if (m_activeDrawObjectsApp != null)
            {
                m_activeDrawObjectsApp.PropertyChanged += DrawObjectsApp_PropertyChanged;
                // This goes through the ActiveSimpleDrawClass setter. That setter also forces
                // Function to EditMultiple and writes the same class back to the app.
                ActiveSimpleDrawClass = m_activeDrawObjectsApp.ActiveClass;
            }
            else
                ActiveSimpleDrawClass = null;

            OnPropertyChanged(nameof(ActiveDrawObjectsApp));
        }
    }

    public bool HasActiveDrawObjectsApp => m_activeDrawObjectsApp != null;

    void DrawObjectsApp_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Ignores events from an app that is no longer the active one.
        if (ActiveDrawObjectsApp != sender)
            return;

        if (e.PropertyName == nameof(IDrawObjectsApp.ActiveClass))
        {
            // clear edit objects on class switch
            EditObjectIds = [];
            // simpledrawtool now uses ActiveSimpleDrawClass although it belongs to a DrawObjectsApp
            ActiveSimpleDrawClass = ActiveDrawObjectsApp?.ActiveClass;
        }
    }

    public IDrawObjectsClass ActiveSimpleDrawClass
    {
        get => m_activeSimpleDrawClass;
        set
        {
            if (m_activeSimpleDrawClass == value)
                return;
            m_activeSimpleDrawClass = value;

            // Interpolation is prevented whenever a class is set. Because the field is assigned
            // directly, no PreventInterpolation change is raised here.
            m_preventInterpolation = m_activeSimpleDrawClass != null;

            OnPropertyChanged(nameof(ActiveSimpleDrawClass));

            // Write back to the app. If the app announces the change,
            // DrawObjectsApp_PropertyChanged assigns the same class again, and the equality check
            // at the top of this setter ends the round trip.
            if (ActiveDrawObjectsApp != null)
                ActiveDrawObjectsApp.ActiveClass = m_activeSimpleDrawClass;

            if (m_function != FunctionStyle.EditMultiple)
            {
                Function = FunctionStyle.EditMultiple;
            }
        }
    }

    /// <summary>
    /// Sentinel that EditObjectId returns when no id is being edited.
    /// </summary>
    public static long NewObjectId => -1;

    public long EditObjectId
    {
        // Returns the first id of the list. For example, ids [12, 40] give 12, and a null or empty
        // list gives -1.
        get => m_editObjectIdList is { Count: > 0 } ? m_editObjectIdList.First() : NewObjectId;
        set
        {
            // Replaces the whole list with this single id. Unlike EditObjectIds, this setter
            // leaves the dirty set untouched.
            m_editObjectIdList = [value];

            m_editObjectName = null;
            OnPropertyChanged(nameof(EditObjectId));
            // A single id switches to Edit only when no draw-objects app is attached. With an app
            // attached, EditMultiple is kept.
            Function = HasActiveDrawObjectsApp ? FunctionStyle.EditMultiple : FunctionStyle.Edit;
        }
    }

    public IReadOnlyList<long> EditObjectIds
    {
        // The wrapper views the current list. The setter assigns a new list, so a wrapper obtained
        // earlier keeps showing the old ids.
        get => (m_editObjectIdList ??= []).AsReadOnly();
        set
        {
            // Copies the input, so later changes to the caller's collection do not affect the
            // edited ids. Null becomes an empty list.
            m_editObjectIdList = value == null ? [] : [.. value];

            m_editObjectName = null;
            OnPropertyChanged(nameof(EditObjectIds));
            // A new selection starts with no dirty objects.
            DirtyObjectIds = null;
        }
    }

    public string EditObjectName
    {
        get => m_editObjectName;
        set
        {
            m_editObjectName = value;
            OnPropertyChanged(nameof(EditObjectName));
        }
    }

    public IReadOnlyCollection<long> DirtyObjectIds // net48: no IReadOnlySet<T> (nor HashSet.AsReadOnly)
    {
        // Lazily creates an empty set. The live set is returned, not a copy.
        get => m_dirtyObjectIds ??= [];
        private set
        {
            // In this file it is only ever given null. The field then stays null until MarkAsDirty
            // or the getter creates a new set.
            m_dirtyObjectIds = value == null ? null : [.. value];
            OnPropertyChanged(nameof(DirtyObjectIds));
            OnPropertyChanged(nameof(IsDirty));
        }
    }

    public void MarkAsDirty(long objectId, int plane)
    {
        m_dirtyObjectIds ??= [];

        // HashSet.Add returns false for an id that is already present, so notifications fire only
        // the first time. For example, MarkAsDirty(7, 3) twice raises DirtyObjectIds and IsDirty
        // once.
        if (m_dirtyObjectIds.Add(objectId))
        {
            OnPropertyChanged(nameof(DirtyObjectIds));
            OnPropertyChanged(nameof(IsDirty));
        }

        // Only edits on the working plane flag the plane. With WorkingPlane 3, MarkAsDirty(7, 4)
        // adds 7 to the set but leaves IsPlaneDirty unchanged.
        if (plane == WorkingPlane)
            IsPlaneDirty = true;
    }

    public bool IsObjectDirty(long objectId) => m_dirtyObjectIds != null && m_dirtyObjectIds.Contains(objectId);

    public bool IsDirty => m_dirtyObjectIds?.Any() ?? false;

    public bool IsPlaneDirty
    {
        get => m_planeDirty;
        // In this file only InitializePlaneFigures clears the flag. Everything else only sets it.
        private set
        {
            if (m_planeDirty != value)
            {
                m_planeDirty = value;
                OnPropertyChanged(nameof(IsPlaneDirty));
            }
        }
    }

    public DrawToolFigure EditFigure
    {
        get => m_editFigure;
        set
        {
            if (m_editFigure != value)
            {
                // Keeps the Selected flag on at most the one figure held here. The previous figure
                // is deselected before the new one is selected.
                if (m_editFigure != null)
                    m_editFigure.Selected = false;

                m_editFigure = value;

                if (m_editFigure != null)
                    m_editFigure.Selected = true;

                OnPropertyChanged(nameof(EditFigure));
            }
        }
    }

    public bool HasEditFigure => m_editFigure != null;

    public DrawToolFigure ClipboardFigure
    {
        get => m_clipboardFigure;
        set
        {
            if (m_clipboardFigure != value)
            {
                m_clipboardFigure = value;
                OnPropertyChanged(nameof(ClipboardFigure));
            }
        }
    }

    public bool ContextMenuShown
    {
        get => m_contextMenuShown;
        set
        {
            if (m_contextMenuShown != value)
            {
                m_contextMenuShown = value;
                OnPropertyChanged(nameof(ContextMenuShown));
            }
        }
    }

    public int BrushRadius
    {
        get => m_brushRadius;
        set
        {
            // Values outside 1 to 50 are ignored silently. For example, setting 0 or 51 leaves the
            // radius as it was and raises nothing.
            if (m_brushRadius != value
                && value >= BrushRadiusMin
                && value <= BrushRadiusMax)
            {
                m_brushRadius = value;
                OnPropertyChanged(nameof(BrushRadius));
            }
        }
    }

    public bool BrushVisible
    {
        get => m_brushVisible;
        set
        {
            if (m_brushVisible != value)
            {
                m_brushVisible = value;
                OnPropertyChanged(nameof(BrushVisible));
            }
        }
    }

    public int BrushRadiusMax => 50;

    public int BrushRadiusMin => 1;

    public int WorkingPlane
    {
        get => m_workingPlane;
        set
        {
            if (m_workingPlane != value)
            {
                m_workingPlane = value;
                OnPropertyChanged(nameof(WorkingPlane));
            }
        }
    }

    public int WorkingFrame
    {
        get => m_workingFrame;
        set
        {
            if (m_workingFrame != value)
            {
                m_workingFrame = value;
                OnPropertyChanged(nameof(WorkingFrame));
            }
        }
    }

    public string WorkingScopeId
    {
        get => m_workingScopeId;
        set
        {
            // string.Equals compares ordinally, and null equals null, so clearing an already null
            // scope raises nothing.
            if (!string.Equals(m_workingScopeId, value))
            {
                m_workingScopeId = value;
                OnPropertyChanged(nameof(WorkingScopeId));
            }
        }
    }

    public ICollection<DrawToolFigure> PlaneFigures
    {
        get
        {
            // The lazy empty collection does not mark the plane dirty, because setPlaneFigures
            // treats empty to empty as no change.
            if (m_planeFigures == null)
                setPlaneFigures([]); // default stuff - no figures but observable

            return m_planeFigures;
        }
        set
        {
            // Compares by reference against the internal copy. Assigning back the collection the
            // getter returned is therefore a no-op.
            if (m_planeFigures != value)
            {
                // Copies into a new ObservableCollection, so the model owns the collection it
                // listens to. Null clears it, and the next read recreates an empty one.
                setPlaneFigures(value != null ? [.. value] : null);
                OnPropertyChanged(nameof(PlaneFigures));
            }
        }
    }

    public void InitializePlaneFigures(ICollection<DrawToolFigure> figures)
    {
        // The order matters: assigning may mark the plane dirty, and resetting afterwards makes
        // freshly loaded figures count as clean. For example, loading 3 figures first sets the
        // flag, then clears it.
        PlaneFigures = figures;
        IsPlaneDirty = false;
    }

    /// <summary>
    /// Moves the CollectionChanged handler to the new collection. The plane becomes dirty if
    /// figures were removed or added: empty to empty leaves the flag as it was, while any non-empty
    /// old or new set marks it dirty.
    /// </summary>
    private void setPlaneFigures(ObservableCollection<DrawToolFigure> figures)
    {
        // Must be read before the field is replaced, or the old contents would be lost to the
        // dirty check.
        bool hadFigures = m_planeFigures != null && m_planeFigures.Any();

        // Unsubscribing stops edits to the discarded collection from still marking this plane
        // dirty.
        if (m_planeFigures != null)
            m_planeFigures.CollectionChanged -= OnPlaneFiguresChanged;

        m_planeFigures = figures;

        if (hadFigures || (m_planeFigures != null && m_planeFigures.Any()))
            IsPlaneDirty = true;

        if (m_planeFigures != null)
            m_planeFigures.CollectionChanged += OnPlaneFiguresChanged;
    }

    void OnPlaneFiguresChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Every kind of change marks the plane dirty, including reordering and clearing.
        OnPropertyChanged(nameof(PlaneFigures));
        IsPlaneDirty = true;
    }

    public GeometryEditHelper Geometries
    {
        get => m_geometriesEdit ??= new GeometryEditHelper();
        set
        {
            if (m_geometriesEdit != value)
            {
                m_geometriesEdit = value;
                OnPropertyChanged(nameof(Geometries));
            }
        }
    }

    public DrawToolContactHandling ContactHandling
    {
        // Without an app the getter always reports Merge, while the stored choice is kept for when
        // an app is attached.
        get => HasActiveDrawObjectsApp ? m_contactHandling : DrawToolContactHandling.Merge;
        set
        {
            if (m_contactHandling != value)
            {
                // The old flags are read through the getter. With no app attached, both old and
                // new flags reflect Merge, so only ContactHandling itself is announced.
                bool oldOverlap = ContactHandlingOverlap;
                bool oldMerge = ContactHandlingMerge;
                bool oldTouch = ContactHandlingTouching;

                m_contactHandling = value;
                OnPropertyChanged(nameof(ContactHandling));

                if (oldOverlap != ContactHandlingOverlap)
                    OnPropertyChanged(nameof(ContactHandlingOverlap));

                if (oldMerge != ContactHandlingMerge)
                    OnPropertyChanged(nameof(ContactHandlingMerge));

                if (oldTouch != ContactHandlingTouching)
                    OnPropertyChanged(nameof(ContactHandlingTouching));

            }
        }
    }

    public bool ContactHandlingOverlap
    {
        get => ContactHandling == DrawToolContactHandling.Overlap;
        set
        {
            // Turning Overlap off falls back to Merge.
            if (ContactHandlingOverlap != value)
                ContactHandling = value ? DrawToolContactHandling.Overlap : DrawToolContactHandling.Merge;
        }
    }

    public bool ContactHandlingMerge
    {
        get => ContactHandling == DrawToolContactHandling.Merge;
        set
        {
            // Turning Merge off selects Overlap rather than Touch.
            if (ContactHandlingMerge != value)
                ContactHandling = value ? DrawToolContactHandling.Merge : DrawToolContactHandling.Overlap;
        }
    }

    public bool ContactHandlingTouching
    {
        get => ContactHandling == DrawToolContactHandling.Touch;
        set
        {
            // Turning Touching off falls back to Merge.
            if (ContactHandlingTouching != value)
                ContactHandling = value ? DrawToolContactHandling.Touch : DrawToolContactHandling.Merge;
        }
    }

    public bool AutoMergeIfStrokeStartsFromInside
    {
        get => m_autoMergeIfStrokeStartsFromInside;
        set
        {
            if (m_autoMergeIfStrokeStartsFromInside != value)
            {
                m_autoMergeIfStrokeStartsFromInside = value;
                OnPropertyChanged(nameof(AutoMergeIfStrokeStartsFromInside));
            }
        }
    }

    public bool PreventHoles
    {
        get => m_preventHoles;
        set
        {
            if (m_preventHoles != value)
            {
                m_preventHoles = value;
                OnPropertyChanged(nameof(PreventHoles));
            }
        }
    }

    public bool PreventInterpolation
    {
        get => m_preventInterpolation;
        set
        {
            if (m_preventInterpolation != value)
            {
                m_preventInterpolation = value;
                OnPropertyChanged(nameof(PreventInterpolation));
            }
        }
    }

    public bool AutoApply
    {
        get => m_autoApply;
        set
        {
            if (m_autoApply != value)
            {
                m_autoApply = value;
                OnPropertyChanged(nameof(AutoApply));
            }
        }
    }

    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Every caller in this class passes nameof explicitly. The CallerMemberName default applies
    /// only when the argument is omitted.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
}
