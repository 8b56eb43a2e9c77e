/*
 * Defines the trace tool's commands and options and hands them out as one set. Actions reach the
 * tool, its model, its action context and an ActionSupport helper through the extension methods,
 * which look each one up by type from the action's Context. Most actions follow one pattern.
 * Enabled tests the current point selection in the model, and RunAction passes that selection to
 * an ActionSupport or TraceTool method and returns its boolean result. The refine command is
 * different: it first runs its path search as a modal job and then applies the result. Abstract
 * base classes bind the generic option types to the tool, to its model or to the TracePreferences
 * type.
 */
using calnera.objectstore.edit.exceptions;
using calnera.objectstoreui.traces.preferences;
using calnera.shareui.tools.actions;
using calnera.objectstoreui.styles.lut;
using calnera.objectstore.edit.trace;
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;

namespace calnera.objectstoreui.traces.tools
{
    /// <summary>
    /// Each helper resolves its object again through Context.GetAdapter on every call, with no
    /// caching. The actions below call GetModel() several times in one expression, and each of
    /// those calls is a separate lookup.
    /// </summary>
    public static class TraceToolActionExtensions
    {
        public static TraceTool GetTool(this IToolAction traceToolAction)
        {
            return traceToolAction.Context.GetAdapter<TraceTool>();
        }

        public static TraceToolActionContext GetContext(this IToolAction traceToolAction)
        {
            return traceToolAction.Context.GetAdapter<TraceToolActionContext>();
        }

        public static TraceToolModel GetModel(this IToolAction traceToolAction)
        {
            return traceToolAction.Context.GetAdapter<TraceToolModel>();
        }

        public static ActionSupport GetActionSupport(this IToolAction traceToolAction)
        {
            return traceToolAction.Context.GetAdapter<ActionSupport>();
        }
    }

    /// <summary>
    /// Base for the trace tool's plain commands. It only narrows the constructor so that every
    /// command is bound to a TraceTool.
    /// </summary>
    public abstract class TraceToolAction : AbstractToolAction
    {
        public TraceToolAction(TraceTool tool) : base(tool)
        {
        }
    }

    public abstract class TraceToolOption<T> : ToolOption<T>
    {
        public TraceToolOption(TraceTool tool) : base(tool)
        {
        }
    }

    /// <summary>
    /// The model property is given by name as a string. A renamed model property is therefore
    /// caught by the compiler only where callers build the name with nameof.
    /// </summary>
    public abstract class TraceToolModelOption<T> : ToolModelOption<T>
    {
        public TraceToolModelOption(TraceTool tool, string modelPropertyName) : base(tool, tool.Model, modelPropertyName)
        {
        }
    }

    /// <summary>
    /// Binds to tool.Model in the same way as TraceToolModelOption, but for on/off values.
    /// AutoCommitOption and SmartDrawOption pass nameof(tool.Model.X), which yields only the last
    /// identifier, for example "SmartDrawOption".
    /// </summary>
    public abstract class TraceToolBooleanOption : BooleanOption
    {
        public TraceToolBooleanOption(TraceTool tool, string modelPropertyName) : base(tool, tool.Model, modelPropertyName)
        {
        }
    }

    /// <summary>
    /// Binds to the model property literally named "ToolMode". Each subclass supplies the ToolMode
    /// value it stands for, so SelectModeAction and DrawModeAction share that one property.
    /// </summary>
    public abstract class TraceToolModeAction : ToolModeAction<ToolMode>
    {
        public TraceToolModeAction(TraceTool tool, ToolMode mode) : base(tool, tool.Model, "ToolMode", mode)
        {
        }
    }

    public abstract class TraceToolModelChoiceOption : ToolModelChoiceOption
    {
        public TraceToolModelChoiceOption(TraceTool tool, string modelPropertyName) : base(tool, tool.Model, modelPropertyName)
        {
        }
    }

    public abstract class TraceToolEnumChoiceOption<T> : ToolModelEnumChoiceOption<T> where T : Enum
    {
        public TraceToolEnumChoiceOption(TraceTool tool, string modelPropertyName) : base(tool, tool.Model, modelPropertyName)
        {
        }
    }

    /// <summary>
    /// Preference-backed options name a property of TracePreferences instead of the tool model, so
    /// their values live in the preferences and not in TraceToolModel.
    /// </summary>
    public abstract class TracePreferenceOption<T> : PreferenceOption<T>
    {
        public TracePreferenceOption(TraceTool tool, string preferencePropertyName) : base(tool, typeof(TracePreferences), preferencePropertyName)
        {
        }
    }

    public abstract class BooleanTracePreferenceOption : BooleanPreferenceOption
    {
        public BooleanTracePreferenceOption(TraceTool tool, string preferencePropertyName) : base(tool, typeof(TracePreferences), preferencePropertyName)
        {
        }
    }

    public class TraceToolActions
    {
        /// <summary>
        /// Builds a new array of new instances on each call. All of them are bound to the given
        /// tool, so they read and change the same model.
        /// </summary>
        public static IToolAction[] GetActions(TraceTool tool)
        {
            return new IToolAction[]
            {
                new SelectModeAction(tool), new DrawModeAction(tool), new ClearSelectionAction(tool),
                new SelectEdgeAction(tool), new RemoveAction(tool), new RefineAction(tool), new SimplifyAction(tool),
                new ConnectAction(tool), new RemoveBranchAction(tool), new MakeRootAction(tool),
                new MakePrimaryAction(tool), new JumpToObjectAction(tool), new GoBackOrUndoAction(tool),
                new GoForwardOrRedoAction(tool), new CommitAction(tool), new CancelAction(tool), new SemanticTypeChoice(tool),
                new SmartDrawOption(tool), new WorkingChannelChoice(tool)
            };
        }
    }

    /// <summary>
    /// Both arrays hold the same six categories in different orders. The toolbar leads with Modes,
    /// while the context menu leads with Remove, Convert and Select and moves Modes to fourth
    /// place.
    /// </summary>
    public static class ActionEntries
    {
        public static ActionCategory[] Toolbar =
        {
            ActionCategories.Modes,
            ActionCategories.Remove,
            ActionCategories.Convert,
            ActionCategories.Select,
            ActionCategories.Settings,
            ActionCategories.UndoRedoFinish
        };

        public static ActionCategory[] ContextMenu =
        {
            ActionCategories.Remove,
            ActionCategories.Convert,
            ActionCategories.Select,
            ActionCategories.Modes,
            ActionCategories.Settings,
            ActionCategories.UndoRedoFinish
        };
    }

    /// <summary>
    /// Stands for ToolMode.Select. All of its behaviour comes from the mode-action base; this class
    /// only supplies the label, tooltip, icon, S shortcut and priority.
    /// </summary>
    public class SelectModeAction : TraceToolModeAction
    {
        public SelectModeAction(TraceTool tool) : base(tool, ToolMode.Select)
        {
        }

        public override string Label => "Select Mode";

        public override string Tooltip => "Select one or several points on traces.";

        public override System.Drawing.Image Icon => Properties.Resources.pick_point_icon_16;

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.S;

        public override int Priority => 10;
    }

    public class DrawModeAction : TraceToolModeAction
    {
        public DrawModeAction(TraceTool tool) : base(tool, ToolMode.Draw)
        {
        }

        public override string Label => "Draw Mode";

        public override string Tooltip => "Draw a new trace or continue an existing one.";

        public override System.Drawing.Image Icon => Properties.Resources.draw_trace_icon_16;

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.D;

        public override int Priority => 5;
    }

    public class ClearSelectionAction : TraceToolAction
    {
        public ClearSelectionAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "End Current Trace";

        public override string Tooltip => "Finalize the trace without leaving the Draw Mode.";

        public override ActionCategory Category => ActionCategories.Convert;

        public override System.Drawing.Image Icon => Properties.Resources.clear_selection_icon_16;

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.E;

        public override int Priority => 30;

        /// <summary>
        /// Ending a trace is offered only while drawing with at least one selected point. In Select
        /// mode the action stays disabled even when points are selected.
        /// </summary>
        public override bool Enabled => this.GetModel().SelectedPoints.Count() > 0 && this.GetModel().ToolMode == ToolMode.Draw;

        /// <summary>
        /// The return value is always true, because nothing that RemoveSelection does is checked
        /// here.
        /// </summary>
        public override bool RunAction()
        {
            this.GetContext().RemoveSelection();

            return true;
        }
    }

    public class SelectEdgeAction : TraceToolAction
    {
        public SelectEdgeAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Select Trace Section";

        public override string Tooltip => "Select the trace section containing the selected point.";

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.T;

        public override ActionCategory Category => ActionCategories.Select;

        public override System.Drawing.Image Icon => Properties.Resources.select_edge_icon_16;

        /// <summary>
        /// RemoveBranchAction uses the same test, so both actions become available for the same
        /// selections.
        /// </summary>
        public override bool Enabled => this.GetActionSupport().IsAllPointsAtTheSameEdge(this.GetModel().SelectedPoints);

        public override bool RunAction()
        {
            this.GetActionSupport().ExtendSelectionToEdge(this.GetModel().SelectedPoints);

            return true;
        }
    }

    public class RemoveAction : TraceToolAction
    {
        public RemoveAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Remove";

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.Delete;

        public override string Tooltip => "Remove the selected point or the section between the selected points.";

        public override ActionCategory Category => ActionCategories.Remove;

        public override int Priority => 10;

        public override System.Drawing.Image Icon => Properties.Resources.delete_points_icon_16;

        /// <summary>
        /// Enabled and RunAction both pass the whole selection, so the check and the deletion see
        /// the same points.
        /// </summary>
        public override bool Enabled => this.GetActionSupport().CanMagicDeletePoints(this.GetModel().SelectedPoints);

        public override bool RunAction()
        {
            // The second argument is the inverse of the Shift state: a plain Delete passes true
            // and Shift+Delete passes false. The bool from MagicDeletePoints is returned
            // unchanged.
            return this.GetActionSupport().MagicDeletePoints(this.GetModel().SelectedPoints, !this.GetTool().ShiftKeyPressed);
        }
    }

    public class ConnectAction : TraceToolAction
    {
        public ConnectAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Connect";

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.C;

        public override string Tooltip => "Connect the two selected points.";

        public override ActionCategory Category => ActionCategories.Convert;

        public override int Priority => 20;

        public override System.Drawing.Image Icon => Properties.Resources.connect_points_icon_16;

        /// <summary>
        /// Needs exactly two selected points whose pair cannot be split. SimplifyAction requires
        /// the opposite CanSplit result, so for any two-point selection exactly one of Connect and
        /// Simplify is enabled.
        /// </summary>
        public override bool Enabled => this.GetModel().SelectedPoints.Count() == 2 && !this.GetActionSupport().CanSplit(this.GetModel().LastTwoSelectedPoints);

        public override bool RunAction()
        {
            // Only the last two selected points are connected, and the model's SupportingPoints
            // are passed along with them.
            return this.GetActionSupport().AddConnection(this.GetModel().LastTwoSelectedPoints,
                this.GetModel().SupportingPoints);
        }
    }

    public class RefineAction : TraceToolAction
    {
        public RefineAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Refine Connection";

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.N;

        public override string Tooltip => "Recalculate an optimized trace for the selected section.";

        public override ActionCategory Category => ActionCategories.Convert;

        public override int Priority => 19;

        public override System.Drawing.Image Icon => Properties.Resources.refine_trace_icon_16;

        /// <summary>
        /// Unlike Connect and Simplify, this action does not require exactly two selected points.
        /// The selection only has to satisfy IsNPointsAtTheSameEdge with 2.
        /// </summary>
        public override bool Enabled =>
            this.GetActionSupport().IsNPointsAtTheSameEdge(this.GetModel().SelectedPoints, 2);

        public override bool RunAction()
        {
            // Repeats the two-point minimum, so RunAction also returns false for a smaller
            // selection before any job is created.
            if (this.GetModel().SelectedPoints.Count < 2)
                return false;

            // The sorted points of the last section become the fixed points of the search. After
            // the job, only the first and last of them are used again.
            TracePointReference[] fixPoints =
                this.GetActionSupport().GetSortedPointsOfLastSection(this.GetModel().SelectedPoints).ToArray();
            var job = new RefineActionJob
            {
                Tool = this.GetTool(),
                FixPoints = fixPoints,
            };
            
            // The job carries the tool and the fixed points in, and brings SupportingPoints and
            // PathFound back through its public fields.
            Browser.JobManager.schedule(job, JobSchedulingFlags.Modal);

            // State and PathFound are read as soon as schedule returns. If the job did not end in
            // Finished or found no path, the action returns false and RefineConnection is not
            // called.
            if (job.State != JobState.Finished || !job.PathFound)
            {
                return false;
            }

            // The pair handed on spans from the first to the last sorted fixed point. For example,
            // with sorted points A, B and C, RefineConnection receives (A, C) together with the
            // job's supporting points.
            return this.GetActionSupport().RefineConnection((fixPoints.First(), fixPoints.Last()), job.SupportingPoints);
        }
    }

    /// <summary>
    /// Job to handle the refine trace workload.
    /// </summary>
    class RefineActionJob : Job
    {
        /// <summary>
        /// Inputs set by RefineAction before scheduling; the job only reads them.
        /// </summary>
        public TraceTool Tool;
        public TracePointReference[] FixPoints;
        /// <summary>
        /// Outputs written by run. RefineAction reads them only after it has checked the job state.
        /// </summary>
        public TracePoint[] SupportingPoints;
        public bool PathFound;

        public RefineActionJob()
        {
            this.Name = "Refining connection";
        }

        /// <summary>
        /// RefineTrace fills both outputs, PathFound through an out argument, and receives the
        /// monitor. If the monitor reports cancellation, the job result becomes Aborted instead of
        /// None.
        /// </summary>
        public override JobResult run(IProgressMonitor monitor)
        {
            this.SupportingPoints = this.Tool.RefineTrace(this.FixPoints, out this.PathFound, monitor);

            return monitor.IsCanceled ? JobResult.Aborted : JobResult.None;
        }
    }

    public class SimplifyAction : TraceToolAction
    {
        public SimplifyAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Simplify Connection";

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.I;

        public override string Tooltip => "Simplify the trace between the two selected points.";

        public override ActionCategory Category => ActionCategories.Convert;

        public override int Priority => 18;

        public override System.Drawing.Image Icon => Properties.Resources.simplify_trace_icon_16;

        /// <summary>
        /// The same two-point test as ConnectAction, with the CanSplit result inverted.
        /// </summary>
        public override bool Enabled => this.GetModel().SelectedPoints.Count() == 2 && this.GetActionSupport().CanSplit(this.GetModel().LastTwoSelectedPoints);

        public override bool RunAction()
        {
            // Null means that no pixel size is passed to SimplifyConnection. It stays null when
            // the preference is off, or when the viewer has no stack view model, because of the ?.
            // operator.
            PixelSize? pixelSize = null;
            if (TracePreferences.SimplifyPixelSizeAware)
            {
                // uses pixel size from current rendering scale
                pixelSize = this.GetTool().ViewerContext.getStackViewModel()?.getScope().PixelSize;
            }

            return this.GetActionSupport().SimplifyConnection(this.GetModel().LastTwoSelectedPoints, pixelSize);
        }
    }

    public class RemoveBranchAction : TraceToolAction
    {
        public RemoveBranchAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Remove Branch";

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.R;

        public override string Tooltip => "Remove the branch starting at the selected point.";

        public override ActionCategory Category => ActionCategories.Remove;

        public override System.Drawing.Image Icon => Properties.Resources.remove_branch_icon_16;

        /// <summary>
        /// Enabled for any selection on one edge; RunAction then picks a single starting point from
        /// that selection.
        /// </summary>
        public override bool Enabled => this.GetActionSupport().IsAllPointsAtTheSameEdge(this.GetModel().SelectedPoints);

        public override bool RunAction()
        {
            // With one point selected, the branch starts at that point.
            if (this.GetModel().SelectedPoints.Count() == 1)
            {
                return this.GetActionSupport().RemoveBranch(this.GetModel().LastSelectedPoint);
            }

            // With several points selected, the branch starts at the first point of the last
            // section in sorted order. For example, sorted points P1, P2 and P3 remove the branch
            // from P1.
            var tempPointRefs = this.GetActionSupport().GetSortedPointsOfLastSection(this.GetModel().SelectedPoints).ToArray();
            return this.GetActionSupport().RemoveBranch(tempPointRefs.First());
        }
    }

    public class MakeRootAction : TraceToolAction
    {
        public MakeRootAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Define as Starting Point";

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.G;

        public override string Tooltip => "Define the selected point as starting point of the neurite.";

        public override ActionCategory Category => ActionCategories.Convert;

        public override bool ShowInContextMenu => false;

        public override int Priority => 10;

        public override System.Drawing.Image Icon => Properties.Resources.make_root_icon_16;

        /// <summary>
        /// Requires exactly one selected point. The point checked here is the same
        /// LastSelectedPoint that MakeRoot then receives.
        /// </summary>
        public override bool Enabled => this.GetModel().SelectedPoints.Count() == 1 && this.GetActionSupport().CanMakeRoot(this.GetModel().LastSelectedPoint);

        public override bool RunAction()
        {
            return this.GetActionSupport().MakeRoot(this.GetModel().LastSelectedPoint);
        }
    }

    public class MakePrimaryAction : TraceToolAction
    {
        public MakePrimaryAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Define as Primary Path";

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.P;

        public override string Tooltip => "Set the branch level of the section containing the selected points to zero. Use color style 'Color by Structure' to view the primary path.";

        public override ActionCategory Category => ActionCategories.Convert;

        public override bool ShowInContextMenu => false;

        public override int Priority => 9;

        public override System.Drawing.Image Icon => Properties.Resources.make_primary_icon_16;

        /// <summary>
        /// Any non-empty selection enables this action, and the whole selection, not only the last
        /// point, is handed to MakePrimary.
        /// </summary>
        public override bool Enabled => this.GetModel().SelectedPoints.Count() > 0;

        public override bool RunAction()
        {
            return this.GetActionSupport().MakePrimary(this.GetModel().SelectedPoints);
        }
    }

    public class JumpToObjectAction : TraceToolAction
    {
        public JumpToObjectAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Go to Trace in Objects Table";

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.O;

        public override string Tooltip => "Open the Objects Table and select the corresponding trace.";

        public override ActionCategory Category => ActionCategories.Select;

        /// <summary>
        /// Only the last selected point decides the target, so with several points selected the
        /// earlier ones are not used.
        /// </summary>
        public override bool Enabled => this.GetModel().SelectedPoints.Count() > 0 && this.GetActionSupport().CanJumpToObject(this.GetModel().LastSelectedPoint);

        public override System.Drawing.Image Icon => Properties.Resources.selected_objects_icon_16;

        public override bool RunAction()
        {
            return this.GetActionSupport().JumpToObject(this.GetModel().LastSelectedPoint);
        }
    }

    public class GoBackOrUndoAction : TraceToolAction
    {
        public GoBackOrUndoAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Step Back";

        public override string Tooltip => "Undo the last change made within the trace tool.";

        public override ActionCategory Category => ActionCategories.UndoRedoFinish;

        public override int Priority => 12;

        public override System.Drawing.Image Icon => Properties.Resources.undo_edit_icon_16;

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.B;

        /// <summary>
        /// The action's availability follows the tool's backward state, but RunAction reports
        /// success unconditionally once invoked.
        /// </summary>
        public override bool Enabled => this.GetTool().CanGoBackward;

        public override bool RunAction()
        {
            this.GetTool().GoBackwardOrUndo();

            return true;
        }
    }

    public class GoForwardOrRedoAction : TraceToolAction
    {
        public GoForwardOrRedoAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Step Forward";

        public override string Tooltip => "Redo the next change made within the trace tool.";

        public override ActionCategory Category => ActionCategories.UndoRedoFinish;

        public override int Priority => 11;

        public override System.Drawing.Image Icon => Properties.Resources.redo_edit_icon_16;

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.F;

        /// <summary>
        /// Mirrors GoBackOrUndoAction: enabled from CanGoForward, and RunAction always returns
        /// true.
        /// </summary>
        public override bool Enabled => this.GetTool().CanGoForward;

        public override bool RunAction()
        {
            this.GetTool().GoForwardOrRedo();

            return true;
        }
    }

    public class CommitAction : TraceToolAction
    {
        public CommitAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Apply Changes";

        public override ActionCategory Category => ActionCategories.UndoRedoFinish;

        public override int Priority => 10;

        /* uses central "OK" icon */
        public override System.Drawing.Image Icon => TeltaTec.Resources.Images.confirm_icon_16;

        /* there are central Ok and Cancel entries for all modules */
        public override bool ShowInContextMenu => false;

        /* allow commit only, if there is something to change */
        public override bool Enabled => this.GetTool().IsDirty;

        public override bool RunAction()
        {
            // The tool's own result is returned, so a failed commit reports false to the caller.
            return this.GetTool().CommitChanges();
        }
    }

    public class CancelAction : TraceToolAction
    {
        public CancelAction(TraceTool tool) : base(tool)
        {
        }

        public override string Label => "Discard Changes";

        public override ActionCategory Category => ActionCategories.UndoRedoFinish;

        public override int Priority => 9;

        /* uses central "cancel" icon */
        public override System.Drawing.Image Icon => TeltaTec.Resources.Images.cancel_icon_16;

        /* there are central Ok and Cancel entries for all modules */
        public override bool ShowInContextMenu => false;

        /* allow discard only, if there is something to change */
        public override bool Enabled => this.GetTool().IsDirty;

        public override bool RunAction()
        {
            // As with CommitAction, the result of DiscardChanges is passed through unchanged.
            return this.GetTool().DiscardChanges();
        }
    }

    public class AdjustPlaneOption : BooleanTracePreferenceOption
    {
        /// <summary>
        /// nameof yields "AdjustPlaneToSelectedPoint", which is passed to the base class as the
        /// preference property name on TracePreferences.
        /// </summary>
        public AdjustPlaneOption(TraceTool tool) : base(tool, nameof(TracePreferences.AdjustPlaneToSelectedPoint))
        {
        }

        public override string Label => "Adjust current plane to last selected point";

        // can not be show as it is a menu option
        public override bool ShowInToolbar => false;
    }

    public class ShowPointsOfSelectedTraceMenuOption : BooleanTracePreferenceOption
    {
        /// <summary>
        /// Bound to the TracePreferences property ShowPointsOfSelectedTrace through nameof, so a
        /// rename of that property is caught by the compiler.
        /// </summary>
        public ShowPointsOfSelectedTraceMenuOption(TraceTool tool) : base(tool, nameof(TracePreferences.ShowPointsOfSelectedTrace))
        {
        }

        public override string Label => "Show edit points of selected trace (2D)";

        // can not be show as it is a menu option
        public override bool ShowInToolbar => false;
    }

    public class KeepAddModeAfterConnectMenuOption : BooleanTracePreferenceOption
    {
        /// <summary>
        /// Stored as the TracePreferences property KeepAddModeAfterConnect, so the value is held in
        /// the preferences rather than in the tool model.
        /// </summary>
        public KeepAddModeAfterConnectMenuOption(TraceTool tool) : base(tool, nameof(TracePreferences.KeepAddModeAfterConnect))
        {
        }

        public override string Label => "Stay in Continue Trace mode after connect";

        public override string Tooltip => "Avoid automatically switch back to the Select mode after continue a trace with connect.";

        // can not be show as it is a menu option
        public override bool ShowInToolbar => false;
    }

    public class AutoCommitOption : TraceToolBooleanOption
    {
        /// <summary>
        /// nameof(tool.Model.AutoCommitOption) becomes just "AutoCommitOption" at compile time, and
        /// the tool instance is not touched to form the name.
        /// </summary>
        public AutoCommitOption(TraceTool tool) : base(tool, nameof(tool.Model.AutoCommitOption))
        {
        }

        public override string Label => "Auto Apply";
        public override string Tooltip => "Apply changes automatically after each edit.";

        // can not be show as it is a menu option
        public override bool ShowInToolbar => false;
    }

    public class SmartDrawOption : TraceToolBooleanOption
    {
        /// <summary>
        /// Unlike the other boolean options here, this one is shown in both the toolbar and the
        /// context menu, and it carries an icon and the A shortcut.
        /// </summary>
        public SmartDrawOption(TraceTool tool) : base(tool, nameof(tool.Model.SmartDrawOption))
        {
        }

        public override string Label => "Automatic Mode";

        public override string Tooltip => "Detect the new trace path automatically based on intensity values while drawing.";

        public override System.Drawing.Image Icon => Properties.Resources.smart_draw_icon_16;

        public override System.Windows.Forms.Keys ShortcutKeys => System.Windows.Forms.Keys.A;

        public override bool ShowInToolbar => true;

        public override bool ShowInContextMenu => true;
    }
}
