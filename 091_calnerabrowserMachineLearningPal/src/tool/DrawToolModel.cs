/*
 * Holds the shared state of the brush drawing tool: drawing mode, create or edit function, edited
 * object ids, the selected and clipboard figures, brush radius, working plane and frame, the
 * figures on the plane, and geometry maps. Each setter stores its value and raises PropertyChanged
 * with the property name, which lets views such as the options bar redraw from the model. Most
 * setters notify only when the value really changes, which keeps a view that writes back into the
 * model from looping. A few setters also change other state, such as switching Function to Edit or
 * moving the Selected flag between figures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using calnera.objectstore.geometry;
using calnera.ObjectStore;
using ImageAbstraction.Imaging;
using TeltaTec.Resources;
using System.Drawing;
using MachineLearningPalette;

namespace calnera.browser.MachineLearningPalette.tool
{
    /// <summary>
    /// Describes the Model for the DrawToolBrush.
    /// </summary>
    internal class DrawToolModel : INotifyPropertyChanged
    {
        private DrawToolMode m_mode = DrawToolMode.Brush;
        public DrawToolMode Mode
        {
            get { return m_mode; }
            set
            {
                if (m_mode != value)
                {
                    m_mode = value;
                    OnPropertyChanged("Mode");

                }
            }
        }

        private FunctionStyle m_function;
        public FunctionStyle Function
        {
            get { return m_function; }
            set
            {
                if (m_function != value)
                {
                    m_function = value;
                    OnPropertyChanged("Function");
                }
            }
        }

        private List<long> m_editObjectId = new List<long>();
        public List<long> EditObjectId
        {
            get
            {
                return m_editObjectId;
            }
            // This setter skips the equality check, so it notifies even when the same list is
            // assigned again. It also clears the cached name without raising an EditObjectName
            // event, and then forces Function to Edit. Listeners therefore see EditObjectId first
            // and then, if the function was different, Function.
            set
            {
                    m_editObjectId = value;
                    m_editObjectName = null;
                    OnPropertyChanged("EditObjectId");
                    if (m_function != FunctionStyle.Edit)
                        Function = FunctionStyle.Edit;                
            }
        }
        private List<long> m_otherClassesObjectId = null;
        public List<long> OtherClassesObjectId
        {
            get
            {
                return m_otherClassesObjectId;
            }
            // Like EditObjectId, this setter always notifies and switches Function to Edit. Unlike
            // EditObjectId, it leaves the object name alone.
            set
            {
                m_otherClassesObjectId = value;
                OnPropertyChanged("OtherClassesObjectId");
                if (m_function != FunctionStyle.Edit)
                    Function = FunctionStyle.Edit;
            }
        }
        private string m_editObjectName = null;
        public string EditObjectName
        {
            get { return m_editObjectName; }
            set
            {
                m_editObjectName = value;
                OnPropertyChanged("EditObjectName");
            }
        }

        private DrawToolFigure m_editFigure = null;
        public DrawToolFigure EditFigure
        {
            get { return m_editFigure; }
            // At most one figure is marked Selected through this property. The old figure is
            // deselected before the new one is selected, so swapping figures never leaves both
            // flagged. Assigning null only clears the flag on the previous figure.
            set
            {
                if (m_editFigure != value)
                {
                    if (m_editFigure != null)
                    {
                        m_editFigure.Selected = false;
                    }
                    m_editFigure = value;
                    if (m_editFigure != null)
                    {
                        m_editFigure.Selected = true;
                    }
                    OnPropertyChanged("EditFigure");
                }
            }
        }

        private DrawToolFigure m_clipboardFigure = null;
        public DrawToolFigure ClipboardFigure
        {
            get { return m_clipboardFigure; }
            set
            {
                if (m_clipboardFigure != value)
                {
                    m_clipboardFigure = value;
                    OnPropertyChanged("ClipboardFigure");
                }
            }
        }

        /// <summary>
        /// This is a plain field, so changes to it raise no PropertyChanged event.
        /// </summary>
        public bool UseAnalysisStore = false;

        /// ---------Figure dirty state--------------

        private bool m_dirty = false;
        public bool IsDirty
        {
            get { return m_dirty; }
            set
            {
                if (m_dirty != value)
                {
                    m_dirty = value;                    
                    OnPropertyChanged("IsDirty");
                }
            }
        }

        /// --------Brush properties-----------------
        private int m_brushRadius = 5;
        public int BrushRadius
        {
            get
            {
                return m_brushRadius;
            }
            set
            {
                // Values outside 5..50 are ignored without an error or an event. For example,
                // setting 60 leaves the radius at its previous value, and setting 5 while it is
                // already 5 raises nothing.
                if (m_brushRadius != value && value >= BrushRadiusMin && value <= BrushRadiusMax)
                {
                    m_brushRadius = value;
                    OnPropertyChanged("BrushRadius");
                }
            }
        }
        public int BrushRadiusMax { get { return 50; } }
        public int BrushRadiusMin { get { return 5; } }
        
        /// --------active image plane, frame-----------------
        private int m_workingPlane = 0;
        public int WorkingPlane
        {
            get { return m_workingPlane; }
            set
            {
                if (m_workingPlane != value)
                {
                    m_workingPlane = value;
                    OnPropertyChanged("WorkingPlane");
                }
            }
        }

        private int m_workingFrame = 0;
        public int WorkingFrame
        {
            get { return m_workingFrame; }
            set
            {
                if (m_workingFrame != value)
                {
                    m_workingFrame = value;
                    OnPropertyChanged("WorkingFrame");
                }
            }
        }


        /// --------active Figures-----------------
        // for handling of multiple figures per plane
        private ObservableCollection<DrawToolFigure> m_planeFigures = null;
        /// <summary>
        /// The getter creates an empty observable collection on first use, so callers never receive
        /// null. A null assigned through the setter is replaced with a fresh empty collection on
        /// the next read.
        /// </summary>
        public ICollection<DrawToolFigure> PlaneFigures
        {
            get
            {
                if (m_planeFigures == null)
                {
                    setPlaneFigures(new ObservableCollection<DrawToolFigure>());
                }
                return m_planeFigures;
            }
            set
            {
                if (m_planeFigures != value)
                {                    
                    // The incoming figures are copied into a new collection, so later edits to the
                    // caller's collection are not seen here. Assigning back the instance returned
                    // by the getter compares equal and does nothing.
                    setPlaneFigures(value != null ? new ObservableCollection<DrawToolFigure>(value) : null);
                    OnPropertyChanged("PlaneFigures");
                }
            }
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one. Only the
        /// current collection can then raise "PlaneFigures", and a replaced collection no longer
        /// triggers refreshes.
        /// </summary>
        private void setPlaneFigures(ObservableCollection<DrawToolFigure> figures)
        {
            if (m_planeFigures != null)
            {
                m_planeFigures.CollectionChanged -= OnPlaneFiguresChanged;
            }
            m_planeFigures = figures;
            if (m_planeFigures != null)
            {
                m_planeFigures.CollectionChanged += OnPlaneFiguresChanged;
            }
        }

        /// <summary>
        /// Adds, removes and replacements inside the collection are reported as a change of the
        /// whole PlaneFigures property.
        /// </summary>
        private void OnPlaneFiguresChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("PlaneFigures");
        }

        private SortedDictionary<int, ICollection<Geometry>> m_geometries = null;
        /// <summary>
        /// The maps are sorted by their integer key, so enumeration runs in ascending key order.
        /// Like PlaneFigures, the getter creates an empty map when none is set.
        /// </summary>
        public SortedDictionary<int, ICollection<Geometry>> ObjectGeometries
        {
            get
            {
                if (m_geometries == null)
                {
                    m_geometries = new SortedDictionary<int, ICollection<Geometry>>();
                }
                return m_geometries;
            }
            set
            {
                if (m_geometries != value)
                {
                    m_geometries = value;
                    OnPropertyChanged("ObjectGeometries");
                }
            }
        }

        // keep old geometries for restoring from cancel
        private SortedDictionary<int, ICollection<Geometry>> m_oldGeometries = null;
        public SortedDictionary<int, ICollection<Geometry>> OldObjectGeometries
        {
            get
            {
                if (m_oldGeometries == null)
                {
                    m_oldGeometries = new SortedDictionary<int, ICollection<Geometry>>();
                }

                return m_oldGeometries;
            }

            // This setter stores the backup without raising PropertyChanged, so views are not
            // refreshed when the backup is replaced.
            set
            {
                if (m_oldGeometries != value)
                {
                    m_oldGeometries = value;
                }
            }
        }

        private SortedDictionary<int, ICollection<Geometry>> m_otherGeometries = null;
        public SortedDictionary<int, ICollection<Geometry>> OtherClassesGeometries
        {
            get
            {
                if (m_otherGeometries == null)
                {
                    m_otherGeometries = new SortedDictionary<int, ICollection<Geometry>>();
                }
                return m_otherGeometries;
            }
            set
            {
                if (m_otherGeometries != value)
                {
                    m_otherGeometries = value;
                    OnPropertyChanged("OtherClassesGeometries");
                }
            }
        }

        private bool m_preventHoles = true;
        public bool PreventHoles
        {
            get { return m_preventHoles; }
            set
            {
                if (m_preventHoles != value)
                {
                    m_preventHoles = value;
                    OnPropertyChanged("PreventHoles");
                }
            }
        }
      
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached. The event is raised on the caller's thread.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
