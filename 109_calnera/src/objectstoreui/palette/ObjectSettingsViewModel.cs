/*
 * Holds the state behind the object settings panel: display options for objects, tracks, skeleton
 * parts and projection, the expanded state of three sections, and a command to open the objects
 * dialog. Each property raises PropertyChanged with its own name so bound controls refresh. The
 * value properties raise it only when the value actually changes, while OpenObjectDialog raises it
 * on every set. Nothing here acts on the settings; reading and applying them is left to whatever
 * binds to or observes the model.
 */
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.palette
{
    class ObjectSettingsViewModel : PropertyChangedModel
    {
        /// <summary>
        /// Backing fields start at false or 0 unless initialised here; isFiltered, the three
        /// section flags and dragonTailHeads start true.
        /// </summary>
        private bool hasAnalysis;
        private bool showObjects;
        private bool showBoundingBox;
        private int objectsWithBBIndex;
        private bool isFiltered = true;
        private bool tracksLine;
        private bool tracksSpots;
        private bool tracksVectors;
        private bool dragonTail;
        private bool dimHead;
        private int lineWidthIndex;
        private int tailLength;
        private int headLength;
        private bool zProjection;
        private bool cellBody;
        private bool spines;
        private bool startingPoints;
        private bool branchPoints;
        private bool terminals;
        private int skeletonWidthIndex;
        private int zprojectionPlanes;
        private bool segmentsExpanded = true;
        private bool tracksExpanded = true;
        private bool tracesExpanded = true;
        /// <summary>
        /// Backing store for OpenObjectDialog; it is null until a command is assigned from outside.
        /// </summary>
        private IRelayCommand openObjectStore;
        private bool dragonTailHeads = true;

        public IRelayCommand OpenObjectDialog
        {
            get { return openObjectStore; }
            // Raises PropertyChanged even when the same command is assigned again, unlike the
            // other properties.
            set
            {
                openObjectStore = value;
                OnPropertyChanged("OpenObjectDialog");
            }
        }

        public bool IsFiltered
        {
            get {  return this.isFiltered; }
            // The equality guard suppresses redundant notifications: setting true when already
            // true raises nothing, so a binding that writes back the value it just read triggers
            // no further event.
            set { if (this.isFiltered != value) { this.isFiltered = value; OnPropertyChanged("IsFiltered"); } }
        }

        public bool ShowObjects
        {
            get { return showObjects; }
            set { if (showObjects != value) { showObjects = value; OnPropertyChanged("ShowObjects"); } }
        }

        public bool ShowBoundingBox
        {
            get { return showBoundingBox; }
            set { if (showBoundingBox != value) { showBoundingBox = value; OnPropertyChanged("ShowBoundingBox"); } }
        }

        /// <summary>
        /// Index as chosen by a bound selector; no range is checked, so any int, including a
        /// negative one, is stored and announced.
        /// </summary>
        public int ObjectsWithBBIndex
        {
            get { return objectsWithBBIndex; }
            set { if (objectsWithBBIndex != value) { objectsWithBBIndex = value; OnPropertyChanged("ObjectsWithBBIndex"); } }
        }

        public bool TracksLine
        {
            get { return tracksLine; }
            set { if (tracksLine != value) { tracksLine = value; OnPropertyChanged("TracksLine"); } }
        }

        public bool TracksSpots
        {
            get { return tracksSpots; }
            set { if (tracksSpots != value) { tracksSpots = value; OnPropertyChanged("TracksSpots"); } }
        }

        public bool TracksVectors
        {
            get { return tracksVectors; }
            set { if (tracksVectors != value) { tracksVectors = value; OnPropertyChanged("TracksVectors"); } }
        }

        public bool DragonTail
        {
            get { return dragonTail; }
            set { if (dragonTail != value) { dragonTail = value; OnPropertyChanged("DragonTail"); } }
        }

        public bool DimHead
        {
            get { return dimHead; }
            set { if (dimHead != value) { dimHead = value; OnPropertyChanged("DimHead"); } }
        }
        public int LineWidthIndex
        {
            get { return lineWidthIndex; }
            set { if (lineWidthIndex != value) { lineWidthIndex = value; OnPropertyChanged("LineWidthIndex"); } }
        }
        /// <summary>
        /// Stored as given with no bounds, so a zero or negative length is kept as is; HeadLength
        /// below behaves the same.
        /// </summary>
        public int TailLength
        {
            get { return tailLength; }
            set { if (tailLength != value) { tailLength = value; OnPropertyChanged("TailLength"); } }
        }
        public int HeadLength
        {
            get { return headLength; }
            set { if (headLength != value) { headLength = value; OnPropertyChanged("HeadLength"); } }
        }
        /// <summary>
        /// Independent of ZprojectionPlanes; turning this off keeps the stored plane count
        /// unchanged.
        /// </summary>
        public bool ZProjection
        {
            get { return zProjection; }
            set { if (zProjection != value) { zProjection = value; OnPropertyChanged("ZProjection"); } }
        }

        /// <summary>
        /// Each skeleton part flag below notifies on its own, and the model does not keep them
        /// consistent with one another.
        /// </summary>
        public bool CellBody
        {
            get { return cellBody; }
            set { if (cellBody != value) { cellBody = value; OnPropertyChanged("CellBody"); } }
        }

        public bool Spines
        {
            get { return spines; }
            set { if (spines != value) { spines = value; OnPropertyChanged("Spines"); } }
        }

        public bool StartingPoints
        {
            get { return startingPoints; }
            set { if (startingPoints != value) { startingPoints = value; OnPropertyChanged("StartingPoints"); } }
        }

        public bool BranchPoints
        {
            get { return branchPoints; }
            set { if (branchPoints != value) { branchPoints = value; OnPropertyChanged("BranchPoints"); } }
        }

        public bool Terminals
        {
            get { return terminals; }
            set { if (terminals != value) { terminals = value; OnPropertyChanged("Terminals"); } }
        }
        public int SkeletonWidthIndex
        {
            get { return skeletonWidthIndex; }
            set { if (skeletonWidthIndex != value) { skeletonWidthIndex = value; OnPropertyChanged("SkeletonWidthIndex"); } }
        }
        /// <summary>
        /// No lower bound is enforced, and 0 remains the value until a bound control sets another.
        /// </summary>
        public int ZprojectionPlanes
        {
            get { return zprojectionPlanes; }
            set { if (zprojectionPlanes != value) { zprojectionPlanes = value; OnPropertyChanged("ZprojectionPlanes"); } }
        }

        /// <summary>
        /// Section expansion flags default to true, so all three sections start open.
        /// </summary>
        public bool SegmentsExpanded
        {
            get { return segmentsExpanded; }
            set { if (segmentsExpanded != value)  { segmentsExpanded = value; OnPropertyChanged("SegmentsExpanded"); } }
        }
        public bool TracksExpanded
        {
            get { return tracksExpanded; }
            set { if (tracksExpanded != value)  { tracksExpanded = value; OnPropertyChanged("TracksExpanded"); } }
        }
        public bool TracesExpanded
        {
            get { return tracesExpanded; }
            set { if (tracesExpanded != value)  { tracesExpanded = value; OnPropertyChanged("TracesExpanded"); } }
        }

        /// <summary>
        /// Uses the same change guard as the other properties, written as an early return, and
        /// nameof keeps the notification name in step with the property; the string names used
        /// elsewhere must be kept matching by hand.
        /// </summary>
        public bool DragonTailHeads
        {
            get { return dragonTailHeads; }
            set
            {
                if (value == dragonTailHeads)
                    return;
                dragonTailHeads = value;
                OnPropertyChanged(nameof(DragonTailHeads));
            }
        }
    }
}
