/*
 * Holds the trace tool's editing state: the ordered point selection, supporting points, draw
 * start, working channel, frame and image scope, and user options, raising PropertyChanged when
 * they change. Selection edits feed a bounded list of HistoryStep values, which also receives
 * undo/redo tokens through CreateActionToken and ActionDone. A pointer that counts steps back from
 * the newest entry walks this history; HistoryGoBackward and HistoryGoForward move it, and
 * RestoreSelection copies the current step's points back into the selection. Every new entry first
 * discards the steps ahead of the pointer, so recording after going back drops the forward branch.
 */
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.edit.trace;
using calnera.shareui.tools.actions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace calnera.objectstoreui.traces.tools
{
    /// <summary>
    /// One history entry: either a navigation step holding a selection snapshot, or an undo/redo
    /// step named by its action string that also carries the selection taken when the action was
    /// recorded.
    /// </summary>
    public struct HistoryStep : IActionToken
    {
        public HistoryStepType Type;
        public TracePointReference[] Selection;

        public HistoryStep(HistoryStepType type = HistoryStepType.Navigation) {
            Type = type;
            ActionName= type.ToString();
            Selection = [];
        }
        public HistoryStep(TracePointReference pointRef) {
            Type = HistoryStepType.Navigation;
            ActionName = HistoryStepType.Navigation.ToString();
            Selection = [pointRef];
        }
        public HistoryStep(TracePointReference[] points)
        {
            Type = HistoryStepType.Navigation;
            ActionName = HistoryStepType.Navigation.ToString();
            Selection = points;
        }
        /// <summary>
        /// A step built from an action name is always an undo/redo step; its Selection starts empty
        /// and is filled by CreateActionToken and ActionDone.
        /// </summary>
        public HistoryStep(string action) {
            Type = HistoryStepType.UndoRedo;
            ActionName = action;
            Selection = [];
        }
        /// <summary>
        /// For a struct with no parameterless constructor, new() yields the default value, so this
        /// step's Selection and ActionName are null rather than empty; RestoreSelection guards
        /// against that null Selection.
        /// </summary>
        public static HistoryStep Invalid => new();

        public string ActionName { get; set; }
        public bool IsNavigation => Type == HistoryStepType.Navigation;
        public bool IsUndoRedo => Type == HistoryStepType.UndoRedo;
        public bool IsInvalid => Type == HistoryStepType.Invalid;
    }


    public class TraceToolModel : IToolModel, INotifyPropertyChanged
    {
        private ToolMode m_toolMode;
        private List<TracePointReference> m_selectedPoints = [];  // last item is last selected point, visible color is an indicator
        private TracePoint[] m_supportingPoints = [];
        private bool m_autoCommitOption;
        private bool m_showDisabledItemsContextMenuOption = true;
        private bool m_smartDrawOption = true;
        private PickProximityValue m_pickProximity;
        private int m_workingChannel;
        private int m_workingFrame;
        private IImage5D m_workingScope;

        private List<HistoryStep> m_historySteps = [];
        /// <summary>
        /// Counts steps back from the newest entry: 0 means the newest step is current, and a value
        /// equal to the step count means the pointer has moved past the oldest step. Example: with
        /// 5 steps and pointer 2, the current step is index 2.
        /// </summary>
        private int m_historyPointer = 0;
        private TracePointReference m_drawStart;
        /// <summary>
        /// A value below 1 disables the limit in CheckSelectionLimit.
        /// </summary>
        public int MaxSelectedPoints = 200;
        /// <summary>
        /// TrimHistory drops the oldest steps until the count is at most this value.
        /// </summary>
        public int HistoryLimit = 200;

        public ToolMode ToolMode {
            get { return m_toolMode; }
            set {
                if (m_toolMode != value) {
                    m_toolMode = value;
                    OnPropertyChanged();
                }
            }
        }
        public TracePointReference? LastSelectedPoint { get {
                if (m_selectedPoints.Count == 0) {
                    return null;
                }
                return m_selectedPoints.Last();
            } 
        }
        /// <summary>
        /// Returns (second-to-last, last) in selection order, or two nulls when fewer than two
        /// points are selected.
        /// </summary>
        public (TracePointReference?, TracePointReference?) LastTwoSelectedPoints {
            get {
                if (m_selectedPoints.Count < 2) {
                    return (null, null);
                }
                return (m_selectedPoints[m_selectedPoints.Count-2], m_selectedPoints[m_selectedPoints.Count - 1]);
            }
        }
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged;
        /// ClearSupportingPoints sets it to null.
        /// </summary>
        public TracePointReference? DrawStart {
            get => m_drawStart;
            set {
                m_drawStart = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An already selected point is moved to the end rather than duplicated, so it becomes
        /// LastSelectedPoint; then the oldest points beyond MaxSelectedPoints are dropped and the
        /// whole selection is recorded. Example: [a,b,c] plus b gives [a,c,b].
        /// </summary>
        public void AddSelectedPoint(TracePointReference pointRef) {
            if(pointRef == null) {
                return;
            }
            m_selectedPoints.Remove(pointRef);
            m_selectedPoints.Add(pointRef);   // add it to the selection (it becomes last for visual highlight)
            CheckSelectionLimit();
            AddSelectionToHistory(m_selectedPoints.ToArray());
            OnPropertyChanged("SelectedPoints");
        }
        /// <summary>
        /// Replaces the selection with one point and records a single-point step; when that point
        /// is already the only one selected nothing happens, not even an event.
        /// </summary>
        public void SetSelectedPoint(TracePointReference pointRef) {
            if (pointRef == null) {
                return;
            }
            if (m_selectedPoints.Count == 1 && m_selectedPoints.Last() == pointRef) {
                return;   // no change
            }
            m_selectedPoints.Clear();
            m_selectedPoints.Add(pointRef);
            AddSelectionToHistory(pointRef);
            OnPropertyChanged("SelectedPoints");
        }
        /// <summary>
        /// Null entries are dropped. Unlike AddSelectedPoint, no MaxSelectedPoints limit is
        /// applied, and the event fires even when the selection is unchanged; an empty result adds
        /// no step because the array overload ignores empty input.
        /// </summary>
        public void SetSelectedPoints(TracePointReference?[] points, bool addToHistory=true)
        {
            var nnPoints = points.Where(p => p != null).Cast<TracePointReference>().ToArray();
            m_selectedPoints.Clear();
            m_selectedPoints.AddRange(nnPoints);
            if (addToHistory) {
                AddSelectionToHistory(nnPoints);
            }
            OnPropertyChanged("SelectedPoints");
        }
        private void CheckSelectionLimit() {
            while (MaxSelectedPoints >= 1 && m_selectedPoints.Count > MaxSelectedPoints) {
                m_selectedPoints.RemoveAt(0); // remove oldest point
            }
        }   
        
        /// <summary>
        /// Records and notifies only when the point was actually selected; removing the last point
        /// leaves an empty array, which the array overload does not record.
        /// </summary>
        public void RemoveSelectedPoint(TracePointReference pointRef) {
            if (pointRef == null) {
                return;
            }
            if (m_selectedPoints.Remove(pointRef)) {
                AddSelectionToHistory(m_selectedPoints.ToArray());
                OnPropertyChanged("SelectedPoints");
            }
        }

        /// <summary>
        /// Returns without an event when there is neither a selection nor supporting points.
        /// Clearing supporting points also resets DrawStart and raises their own events; an empty
        /// navigation step is recorded only when addToHistory is true.
        /// </summary>
        public void ClearSelection(bool addToHistory = false) {
            if (m_selectedPoints.Count == 0 && m_supportingPoints.Length == 0) {
                return;
            }
            m_selectedPoints.Clear();
            ClearSupportingPoints();
            if (addToHistory) {
                AddEmptySelectionToHistory();
            }
            OnPropertyChanged("SelectedPoints");
        }
        #region History
        /// <summary>
        /// Drops the steps newer than the current one, so the current step becomes last and the
        /// pointer returns to 0. Example: 5 steps with pointer 2 removes indices 3 and 4, leaving 3
        /// steps. Returns whether anything was removed.
        /// </summary>
        private bool ResetForwardHistory() {
            if (HistoryPointer <= 0) {
                return false;
            }
            var removeCnt = m_historySteps.Count - HistoryPointer;
            m_historySteps.RemoveRange(removeCnt, HistoryPointer);
            HistoryPointer = 0;
            return true;
        }
        private bool TrimHistory() {
            if(m_historySteps.Count <= HistoryLimit) {
                return false;
            }
            while (m_historySteps.Count > HistoryLimit) {
                m_historySteps.RemoveAt(0);
            }
            return true;
        }
        /// <summary>
        /// Use this to add a selected point to the history 
        /// you can call this before you actually add the point to the selection list
        /// as long as the point is not added multiple times
        /// and is the same as the one currently highlighted.
        /// </summary>
        private void AddSelectionToHistory(TracePointReference pointRef) {
            if (pointRef == null) {
                return;
            }
            // Forward history is discarded before the duplicate check, so even a call that records
            // nothing ends any pending redo branch.
            ResetForwardHistory();
            if(m_historySteps.Count > 0) {
                var lastStep = m_historySteps.Last();
                if(lastStep.IsNavigation && lastStep.Selection.Length == 1 && lastStep.Selection[0] == pointRef) {
                    return; // no change
                }
            }
            m_historySteps.Add(new HistoryStep(pointRef));
            TrimHistory();
        }
        private void AddEmptySelectionToHistory()
        {
            ResetForwardHistory();
            if (m_historySteps.Count > 0) {
                var lastStep = m_historySteps.Last();
                if (lastStep.IsNavigation && lastStep.Selection.Length == 0) {
                    return; // no change
                }
            }
            m_historySteps.Add(new HistoryStep(HistoryStepType.Navigation));
            TrimHistory();
        }

        private void AddSelectionToHistory(TracePointReference[] points) {
            if (points == null || points.Length == 0) {
                return;
            }
            ResetForwardHistory();
            if (m_historySteps.Count > 0) {
                var lastStep = m_historySteps.Last();
                // The comparison ignores order: equal length with no point of the last step
                // missing from the new points counts as no change, so [a,b] followed by [b,a]
                // records nothing.
                if (lastStep.IsNavigation && lastStep.Selection.Length == points.Length && lastStep.Selection.Except(points).Count() == 0) {
                    return; // no change
                }
            }
            m_historySteps.Add(new HistoryStep(points));
            TrimHistory();

        }

        /// <summary>
        /// Creates an undo/redo token named after the action, carrying the selection at creation
        /// time; it enters the history only when passed to ActionDone.
        /// </summary>
        public IActionToken CreateActionToken(string actionName) {
            HistoryStep step = new (actionName);
            step.Selection = SelectedPoints.ToArray();
            return step;
        }

        /// <summary>
        /// The token must be a HistoryStep or the cast throws. The selection is taken again so the
        /// step reflects the state after the action; unlike selection steps, action steps are never
        /// skipped as duplicates.
        /// </summary>
        public void ActionDone(IActionToken actionToken){
            HistoryStep step = (HistoryStep)actionToken;
            if (step.Type == HistoryStepType.Invalid) {
                return;
            }
            ResetForwardHistory();
            step.Selection = SelectedPoints.ToArray(); // ensure selection is include
            m_historySteps.Add(step);
            TrimHistory();
        }

        /// <summary>
        /// True while the pointer is below the step count, i.e. has not moved past the oldest step.
        /// </summary>
        public bool CanHistoryGoBackward => m_historySteps.Count > m_historyPointer;
        

        /// <summary>
        /// The action goes back in history. If there is no more history, it resets the history.
        /// </summary>
        /// <returns>HistoryStep.Invalid for invalid moves</returns>
        public HistoryStep HistoryGoBackward() {
            if (!CanHistoryGoBackward) {
                return HistoryStep.Invalid;
            }
            // Returns the step being left, then moves the pointer one step older, so an undo sees
            // the action it must reverse. Example: with 3 steps and pointer 0 this returns index 2
            // and sets the pointer to 1; after three calls the pointer is 3 and further calls
            // return Invalid.
            var retStep = HistoryGetCurrent();
            HistoryPointer += 1;
            if (HistoryPointer > m_historySteps.Count) {
                ResetHistory();
            }
            return retStep;
        }

        public bool CanHistoryGoForward { get => m_historyPointer > 0; }
        /// <summary>
        /// The action goes one step forwards in history. If there is no more history, it resets the history.
        /// </summary>
        /// <returns>HistoryStep.Invalid for no step, or invalid move</returns>
        public HistoryStep HistoryGoForward() {
            if (!CanHistoryGoForward) {
                return HistoryStep.Invalid;
            }
            // Moves the pointer one step newer and returns the step arrived at; going back from
            // pointer 0 to 1 and then forward returns the same newest step twice, matching an undo
            // followed by its redo.
            HistoryPointer -= 1;
            if (HistoryPointer < 0) {
                ResetHistory();
                return HistoryStep.Invalid;
            }
            return HistoryGetCurrent();
        }
        /// <summary>
        /// Returns the step at index count - 1 - pointer, or Invalid when the list is empty or the
        /// pointer has passed the oldest step.
        /// </summary>
        public HistoryStep HistoryGetCurrent() {
            if (m_historySteps.Count == 0) {
                return HistoryStep.Invalid;
            }
            if (m_historySteps.Count - 1 - HistoryPointer < 0) {
                return HistoryStep.Invalid;
            }
            if (m_historySteps.Count - 1 - HistoryPointer >= m_historySteps.Count) {
                return HistoryStep.Invalid;
            }
            return m_historySteps[m_historySteps.Count - 1 - HistoryPointer];
        }
        /// <summary>
        /// Replaces the list rather than clearing it and sets the pointer to 0.
        /// </summary>
        public void ResetHistory() {
            m_historySteps = new List<HistoryStep>();
            HistoryPointer = 0;
        }
        /// <summary>
        /// Private and raises no event; only the history methods move it.
        /// </summary>
        private int HistoryPointer {
            get => m_historyPointer;
            set {
                if (value == m_historyPointer) {
                    return;
                }
                m_historyPointer = value;
            }
        }


        /// <summary>
        /// Replaces the selection with the current step's points; when the pointer has passed the
        /// oldest step that step is Invalid with a null Selection, so the selection ends empty. The
        /// event fires in every case and nothing is recorded.
        /// </summary>
        public void RestoreSelection() {
            m_selectedPoints.Clear();
            if(m_historySteps.Count > 0 && HistoryPointer >= 0) {
                var step = HistoryGetCurrent();
                if(step.Selection != null) {
                    m_selectedPoints.AddRange(step.Selection);
                }
            }
            OnPropertyChanged("SelectedPoints");
        }
        #endregion
        /// <summary>
        /// Exposes the live list; CreateActionToken and ActionDone copy it with ToArray so stored
        /// steps do not change with later edits.
        /// </summary>
        public IReadOnlyList<TracePointReference> SelectedPoints => m_selectedPoints;

        /// <summary>
        /// The change check compares array references, so a different array holding the same points
        /// still raises the event; null is stored as an empty array.
        /// </summary>
        public TracePoint[] SupportingPoints { 
            get => m_supportingPoints; 
            set {
                if (m_supportingPoints != value) {
                    m_supportingPoints = value ?? [];
                    OnPropertyChanged();
                }                
            } 
        }
        public void ClearSupportingPoints() {
            SupportingPoints = [];
            DrawStart = null;
        }

        public int WorkingChannel { 
            get => m_workingChannel;
            set {
                if (value == m_workingChannel) {
                    return;
                }
                m_workingChannel = value;
                OnPropertyChanged();
            }
        }
        public int WorkingFrame {
            get => m_workingFrame;
            set {
                if (value == m_workingFrame) {
                    return;
                }
                m_workingFrame = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, without an equality check.
        /// </summary>
        public IImage5D WorkingScope { 
            get => m_workingScope;
            set { 
                m_workingScope = value; 
                OnPropertyChanged(); 
            } 
        }
        public PickProximityValue PickProximity {
            get => m_pickProximity;
            set {
                if (value == m_pickProximity) {
                    return;
                }
                m_pickProximity = value;
                OnPropertyChanged();
            }
        }
        public bool AutoCommitOption {
            get => m_autoCommitOption;
            set {
                if (value == m_autoCommitOption) {
                    return;
                }
                m_autoCommitOption = value;
                OnPropertyChanged();
            }
        }
        public bool ShowDisabledItemsContextMenuOption {
            get => m_showDisabledItemsContextMenuOption;
            set {
                if (value == m_showDisabledItemsContextMenuOption) {
                    return;
                }
                m_showDisabledItemsContextMenuOption = value;
                OnPropertyChanged();
            }
        }
        public bool SmartDrawOption {
            get => m_smartDrawOption;
            set {
                if (value == m_smartDrawOption) {
                    return;
                }
                m_smartDrawOption = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name; the selection methods pass
        /// "SelectedPoints" explicitly because they are not that property's setter.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
