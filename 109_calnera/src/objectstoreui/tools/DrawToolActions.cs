/*
 * Defines the commands and options that a drawing tool shows in its toolbar and context menu: mode
 * switches, copy, paste, delete and clear, apply and discard, options bound by name to model
 * properties, and brush-radius stepping. Actions never hold the tool or model in their own fields;
 * they look them up from their context through the extension methods at the top. DrawToolActions
 * assembles two separate action arrays, a full set and a simple-mode set, and ActionEntries fixes
 * the order in which categories appear. Edit commands run their tool call between BeginEdit and
 * ConfirmEdit, passing the token from the first call to the second.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.shareui.tools;
using calnera.shareui.tools.actions;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
// using static ObjectStore.Features.Export.AlgorithmSettingsTransferClasses; // a class this code base lacks; nothing of it is used
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Attach this extension method to dereference the tool
    /// in the context of an action.
    /// </summary>
    /// <remarks>
    /// The tool is stored in the context and can accessed with this
    /// method in an action.
    /// </remarks>
    public static class DrawToolActionExtensions
    {
        /// <summary>
        /// Resolves the DrawTool stored in the action's context by asking the context for a
        /// DrawTool adapter, so an action can reach the tool without keeping a reference to it.
        /// </summary>
        public static DrawTool GetTool(this IToolAction drawToolAction)
        {
            return drawToolAction.Context.GetAdapter<DrawTool>();
        }

        /// <summary>
        /// Resolves the DrawToolModel from the action's context in the same way as GetTool; a null
        /// action gives null instead of a lookup.
        /// </summary>
        public static DrawToolModel? GetModel(this IToolAction drawToolAction)
        {
            // Returning early here keeps a null receiver from reaching the Context access below.
            if (drawToolAction == null)
                return null;

            return drawToolAction.Context.GetAdapter<DrawToolModel>();
        }
    }

    /// <summary>
    /// Base class of all actions of DrawTool.
    /// </summary>
    internal abstract class DrawToolAction : AbstractToolAction
    {
        /// <summary>
        /// Adds nothing to AbstractToolAction; it only narrows construction to a DrawTool so that
        /// GetTool can later resolve the same tool from the context.
        /// </summary>
        public DrawToolAction(DrawTool tool) : base(tool)
        {
        }
    }

    /// <summary>
    /// Base class of actions with a value of type T.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal abstract class DrawToolOption<T> : ToolOption<T>
    {
        /// <summary>
        /// Only forwards the tool to ToolOption&lt;T&gt;; the value handling lives in the base.
        /// </summary>
        public DrawToolOption(DrawTool tool)
            : base(tool)
        {
        }
    }

    /// <summary>
    /// Base class of actions with a value of type T that is connected to a model property.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal abstract class DrawToolModelOption<T> : ToolModelOption<T>
    {
        /// <summary>
        /// Binds the option to tool.Model, so the model must already exist when the action is
        /// built; the property is identified only by the string name.
        /// </summary>
        public DrawToolModelOption(DrawTool tool, string modelPropertyName)
            : base(tool, tool.Model, modelPropertyName)
        {
        }
    }

    /// <summary>
    /// Base class of actions with a boolean value that is connected to a model property.
    /// </summary>
    internal abstract class DrawToolBooleanOption : BooleanOption
    {
        /// <summary>
        /// Binds a boolean option to a model property identified by name; a subclass passes the
        /// exact property name, for example "PreventHoles".
        /// </summary>
        public DrawToolBooleanOption(DrawTool tool, string modelPropertyName)
            : base(tool, tool.Model, modelPropertyName)
        {
        }
    }

    /// <summary>
    /// Base class of actions that represt a mode (which is a choice of the Mode property of the model).
    /// </summary>
    internal abstract class DrawToolModeAction : ToolModeAction<DrawToolMode>
    {
        /// <summary>
        /// Each subclass supplies one DrawToolMode value, and the base ties it to the model
        /// property named "Mode", so every mode action represents one choice of that single
        /// property.
        /// </summary>
        public DrawToolModeAction(DrawTool tool, DrawToolMode mode)
            : base(tool, tool.Model, "Mode", mode)
        {
        }
    }

    /// <summary>
    /// Base class of actions that represt a mode (which is a choice of the ContactHandling property of the model).
    /// </summary>
    internal abstract class DrawToolContactModeAction : ToolModeAction<DrawToolContactHandling>
    {
        /// <summary>
        /// Same pattern as DrawToolModeAction, but the choice is a value of the model's
        /// "ContactHandling" property.
        /// </summary>
        public DrawToolContactModeAction(DrawTool tool, DrawToolContactHandling mode)
            : base(tool, tool.Model, "ContactHandling", mode)
        {
        }

        /// <summary>
        /// Puts every contact-handling mode into the shared contact category, whose label is
        /// hidden.
        /// </summary>
        public override ActionCategory Category => DrawToolActions.ContactCategory;
    }

    /// <summary>
    /// Base class of actions that support a choice of a `ToolModel` property.
    /// </summary>
    internal abstract class DrawToolModelChoiceOption : ToolModelChoiceOption
    {
        /// <summary>
        /// Ties a choice option to a property of tool.Model that is identified only by its name.
        /// </summary>
        public DrawToolModelChoiceOption(DrawTool tool, string modelPropertyName)
            : base(tool, tool.Model, modelPropertyName)
        {
        }
    }

    /// <summary>
    /// Base class of actions that support a choice of a `ToolModel` property of Enum type.
    /// </summary>
    internal abstract class DrawToolEnumChoiceOption<T> : ToolModelEnumChoiceOption<T>
        where T : Enum
    {
        /// <summary>
        /// The Enum constraint lets the base treat the property as an enum choice; T must match the
        /// type of the named model property.
        /// </summary>
        public DrawToolEnumChoiceOption(DrawTool tool, string modelPropertyName)
            : base(tool, tool.Model, modelPropertyName)
        {
        }
    }

    /// <summary>
    /// Collection of tool actions of the DrawTool, as well as some Action categories specific to this tool.
    /// </summary>
    internal class DrawToolActions
    {

        /// <summary>
        /// Builds the full action set; each call creates new action instances, all bound to the
        /// given tool.
        /// </summary>
        internal static IToolAction[] GetActions(DrawTool tool)
        {
            // Select, ellipse and polygon modes, copy, paste, delete, clear, apply and discard
            // appear only in this set; contact-handling modes and the class choice appear only in
            // the simple set.
            return
            [
                new SelectModeAction(tool),
                new BrushModeAction(tool),
                new EraserModeAction(tool),
                new EllipseModeAction(tool),
                new PolygonModeAction(tool),
                new SAMModeAction(tool),
                new SAMAutoNextPlaneOption(tool),            
                new ShapeSelector(tool),
                new CopyAction(tool),
                new PasteAction(tool),
                new DeleteAction(tool),
                new ClearAction(tool),            
                new AlwaysAllowEditOption(tool),
                new AllowHolesOption(tool),
                new IncreaseBrushRadius(tool),
                new DecreaseBrushRadius(tool),
                new BrushRadiusOption(tool), 
                new ApplyAction(tool),
                new DiscardAction(tool),
            ];
        }

        /// <summary>
        /// Builds the reduced action set: a label naming the active app, brush, eraser and
        /// AI-assisted modes, the three contact-handling modes, the refinement and hole options,
        /// brush radius controls and a class choice.
        /// </summary>
        internal static IToolAction[] GetSimpleModeActions(DrawTool tool)
        {
            // SimpleModeInfo is listed first and reads the active app from the model when it is
            // constructed.
            return new IToolAction[]
            {
                new SimpleModeInfo(tool),
                new BrushModeAction(tool),
                new EraserModeAction(tool),
                new SAMModeAction(tool), 
                new ContactHandlingMergeOption(tool),
                new ContactHandlingOverlapOption(tool),
                new ContactHandlingTouchingOption(tool),
                new AlwaysAllowEditOption(tool),
                new AllowHolesOption(tool),
                new IncreaseBrushRadius(tool),
                new DecreaseBrushRadius(tool),
                new BrushRadiusOption(tool), 
                new ActiveDrawClassChoice(tool)
            };
        }

        // ActionCategory for classes (selectable class and task button). This category will only be attached to the context menu.
        internal static ActionCategory ClassesCategory = new ActionCategory("Classes");

        // ActionCategory for contact handling actions (contact handlling mode).
        internal static ActionCategory ContactCategory = new ActionCategory("Contact Handling") { LabelVisibility = LabelVisibility.Hidden };
    }

    /// <summary>
    /// Fixed category orders for the toolbar and the context menu.
    /// </summary>
    internal static class ActionEntries
    {
        /// <summary>
        /// The toolbar has no Classes category, while UndoRedoFinish (apply and discard) appears
        /// only here.
        /// </summary>
        internal static ActionCategory[] Toolbar = [ActionCategories.Application, ActionCategories.Modes, ActionCategories.Edit, ActionCategories.UndoRedoFinish, DrawToolActions.ContactCategory, ActionCategories.Settings];
        /// <summary>
        /// Classes comes first in the context menu, and UndoRedoFinish is left out, which matches
        /// ShowInContextMenu being false on Apply and Discard.
        /// </summary>
        internal static ActionCategory[] ContextMenu = [DrawToolActions.ClassesCategory, ActionCategories.Edit, ActionCategories.Modes, DrawToolActions.ContactCategory, ActionCategories.Settings];
    }

    /// <summary>
    /// Shows the active draw-objects app's name and icon as a label; with no active app it is
    /// hidden.
    /// </summary>
    internal class SimpleModeInfo : AppInformation
    {
        /// <summary>
        /// Holds the app that was active when the action was built; Label, Icon and Hidden all
        /// derive from this captured value.
        /// </summary>
        IDrawObjectsApp m_app;
        /// <summary>
        /// Calls the base constructor with null instead of the tool, so this action cannot rely on
        /// a tool from its base; it reads the model directly from the tool argument instead.
        /// </summary>
        public SimpleModeInfo(DrawTool tool) : base(null)
        {
            m_app = tool.Model.ActiveDrawObjectsApp;
        }

        /// <summary>
        /// The null-conditional access gives a null label when no app is active, a case where
        /// Hidden is true anyway.
        /// </summary>
        public override string Label => m_app?.Name;

        public override Image Icon => m_app?.Icon;

        /// <inheritdoc/>
        public override bool Hidden => m_app == null;

        // Always edit the label!
        public override bool UseAsEditLabel => true;
    }


    /// <summary>
    /// Selecting this action sets the model's Mode to Select, shortcut S.
    /// </summary>
    internal class SelectModeAction : DrawToolModeAction
    {
        public SelectModeAction(DrawTool tool)
            : base(tool, DrawToolMode.Select)
        {
        }

        public override string Label => "Select Mode";

        public override string Tooltip => "Select a shape or object.";

        public override Image Icon => Resources.select_object_icon_16;

        public override Keys ShortcutKeys => Keys.S;

        public override int Priority { get => 10; }
    }

    internal class BrushModeAction : DrawToolModeAction
    {
        public BrushModeAction(DrawTool tool)
            : base(tool, DrawToolMode.Brush)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Brush Mode";

        /// <inheritdoc/>
        public override Image Icon => Resources.brush_tool_icon_16;

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.B;

        public override int Priority { get => 9; }
    }

    internal class EraserModeAction : DrawToolModeAction
    {
        public EraserModeAction(DrawTool tool)
            : base(tool, DrawToolMode.Erase)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Erase Brush Mode";

        /// <inheritdoc/>
        public override Image Icon => Resources.eraser_tool_icon_16;

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.E;

        public override int Priority { get => 4; }
    }

    internal class EllipseModeAction : DrawToolModeAction
    {
        public EllipseModeAction(DrawTool tool)
            : base(tool, DrawToolMode.Ellipse)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Ellipse Mode";

        /// <inheritdoc/>
        public override Image Icon => Resources.ellipse_annotation;

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.L;

        public override int Priority { get => 6; }
    }

    internal class PolygonModeAction : DrawToolModeAction
    {
        public PolygonModeAction(DrawTool tool)
            : base(tool, DrawToolMode.Polygon)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Polygon Mode";

        /// <inheritdoc/>
        public override Image Icon => Resources.polyline_annotation;

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.P;

        public override int Priority { get => 5; }
    }

    internal class SAMModeAction : DrawToolModeAction
    {
        public SAMModeAction(DrawTool tool)
            : base(tool, DrawToolMode.SAM)
        {
        }

        /// <inheritdoc/>
        public override string Label => "AI-assisted Mode";

        /// <inheritdoc/>
        public override string? Tooltip
        {
            get
            {
                // The tooltip is built each time it is read, so it follows the model's current
                // state.
                var model = this.GetModel();
            
                // With an active draw-objects app the result is called a segment; without one it
                // is called a shape.
                if (model.HasActiveDrawObjectsApp)
                    return "Click or click and drag to create a segment.";
                else
                    return "Click or click and drag to create a shape.";
            }
        }

        /// <inheritdoc/>
        public override Image Icon => Resources.AI_mode_icon_16;

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.A;

        public override int Priority { get => 8; }
    }

    internal class CopyAction : DrawToolAction
    {
        public CopyAction(DrawTool tool) : base(tool)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Copy";

        /// <inheritdoc/>
        public override string Tooltip => "Copy selected shape.";

        /// <inheritdoc/>
        public override ActionCategory Category => ActionCategories.Edit;

        /// <inheritdoc/>
        public override int Priority => 9;

        /// <inheritdoc/>
        public override Image Icon => TeltaTec.Resources.Images.copy_icon_16;

        /// <inheritdoc/>
        public override bool Enabled => this.GetTool().IsShapeSelected;

        /// <inheritdoc/>
        public override bool RunAction()
        {
            // The token from BeginEdit is handed back to ConfirmEdit once the copy is done, so the
            // operation runs between those two calls; Enabled keeps this action available only
            // while a shape is selected.
            var tool = this.GetTool();
            var editToken = tool.BeginEdit();
            tool.CopyFigure();
            tool.ConfirmEdit(editToken);
            return true;
        }
    }

    internal class PasteAction : DrawToolAction
    {
        public PasteAction(DrawTool tool) : base(tool)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Paste";

        /// <inheritdoc/>
        public override string Tooltip => "Paste previously copied shape.";

        /// <inheritdoc/>
        public override ActionCategory Category => ActionCategories.Edit;

        /// <inheritdoc/>
        public override int Priority => 8;

        /// <inheritdoc/>
        public override Image Icon => TeltaTec.Resources.Images.paste_icon_16;

        /// <inheritdoc/>
        public override bool Enabled => this.GetTool().CanPasteFigure;

        /// <inheritdoc/>
        public override bool RunAction()
        {
            // Follows the same BeginEdit, operation, ConfirmEdit order as copy; it is enabled only
            // while the tool reports CanPasteFigure.
            var tool = this.GetTool();
            var editToken = tool.BeginEdit();
            tool.PasteFigure();
            tool.ConfirmEdit(editToken);
            return true;
        }
    }

    internal class DeleteAction : DrawToolAction
    {
        public DeleteAction(DrawTool tool) : base(tool)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Delete";

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.Delete;

        /// <inheritdoc/>
        public override string Tooltip => "Delete selected shape.";

        /// <inheritdoc/>
        public override ActionCategory Category => ActionCategories.Edit;

        /// <inheritdoc/>
        public override int Priority => 7;

        /// <inheritdoc/>
        public override Image Icon => TeltaTec.Resources.Images.delete_icon_16;

        /// <inheritdoc/>
        public override bool Enabled => this.GetTool().IsShapeSelected;

        /// <inheritdoc/>
        public override bool RunAction()
        {
            // Deletes the selected shape between BeginEdit and ConfirmEdit; it is reachable
            // through the Delete key and enabled only while a shape is selected.
            var tool = this.GetTool();
            var editToken = tool.BeginEdit();
            tool.DeleteSelectedShape();
            tool.ConfirmEdit(editToken);
            return true;
        }
    }

    internal class ClearAction : DrawToolAction
    {
        public ClearAction(DrawTool tool) : base(tool)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Clear";

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.C;

        /// <inheritdoc/>
        public override string Tooltip => "Clear whole plane.";

        /// <inheritdoc/>
        public override ActionCategory Category => ActionCategories.Edit;

        /// <inheritdoc/>
        public override int Priority => 6;

        /// <inheritdoc/>
        public override Image Icon => TeltaTec.Resources.Images.clear_icon_16;

        /// <inheritdoc/>
        public override bool Enabled => this.GetTool().HasPlaneFigures;

        /// <inheritdoc/>
        public override bool RunAction()
        {
            // Clears every figure on the plane between BeginEdit and ConfirmEdit; it is enabled
            // only while HasPlaneFigures is true.
            var tool = this.GetTool();
            var editToken = tool.BeginEdit();
            tool.ClearPlane();
            tool.ConfirmEdit(editToken);
            return true;
        }
    }

    internal class ApplyAction : DrawToolAction
    {
        public ApplyAction(DrawTool tool) : base(tool)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Apply Changes";

        /// <inheritdoc/>
        public override ActionCategory Category => ActionCategories.UndoRedoFinish;

        /// <inheritdoc/>
        public override int Priority => 10;

        /// <inheritdoc/>
        public override Image Icon => TeltaTec.Resources.Images.confirm_icon_16;

        /// <inheritdoc/>
        public override bool ShowInContextMenu => false;

        /// <inheritdoc/>
        public override bool Enabled => this.GetModel().IsDirty;

        /// <inheritdoc/>
        public override bool RunAction()
        {
            // Calls Finish on the tool with no edit token; the button is enabled only while the
            // model is dirty.
            this.GetTool().Finish();
            return true;
        }
    }

    internal class DiscardAction : DrawToolAction
    {
        public DiscardAction(DrawTool tool) : base(tool)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Discard Changes";

        /// <inheritdoc/>
        public override ActionCategory Category => ActionCategories.UndoRedoFinish;

        /// <inheritdoc/>
        public override int Priority => 9;

        /// <inheritdoc/>
        public override Image Icon => TeltaTec.Resources.Images.cancel_icon_16;

        /// <inheritdoc/>
        public override bool ShowInContextMenu => false;

        /// <inheritdoc/>
        public override bool Enabled =>
            this.GetModel().IsDirty ||
            this.GetModel().Function == FunctionStyle.EditSingle;

        /// <inheritdoc/>
        public override bool RunAction()
        {
            // Enabled when the model is dirty, and also when Function is EditSingle even with no
            // changes, so a single-object edit can always be left through Cancel.
            this.GetTool().Cancel();
            return true;
        }
    }

    /// <summary>
    /// Boolean option bound to the model's "AutoAdvanceToTheNextPlane" property; it is shown only
    /// in AI-assisted mode and toggled with N.
    /// </summary>
    internal class SAMAutoNextPlaneOption : DrawToolBooleanOption
    {
        public SAMAutoNextPlaneOption(DrawTool tool)
            : base(tool, "AutoAdvanceToTheNextPlane")
        {
        }

        /// <inheritdoc/>
        public override string Label => "Advance to the next plane";

        /// <inheritdoc/>
        public override string Tooltip => "Auto advance to the next plane after creating a shape by AI-assisted click or drag.";

        /// <inheritdoc/>
        public override bool Hidden => this.GetModel().Mode != DrawToolMode.SAM;

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.N;

        public override int Priority => 2;
    }

    /// <summary>
    /// Drop-down choice for the model's SamPostprocessing enum property; it is hidden outside
    /// AI-assisted mode.
    /// </summary>
    internal class SAMPostprocessingOption : DrawToolEnumChoiceOption<SamPostprocessing>
    {
        public SAMPostprocessingOption(DrawTool tool) 
            : base(tool, "SamPostprocessing")
        {
        }

        /// <inheritdoc/>
        public override string Label => "Prediction Filter";

        /// <inheritdoc/>
        public override string Tooltip => "Define how to post-process AI-assisted predictions.";

        /// <inheritdoc/>
        public override bool Hidden => this.GetModel().Mode != DrawToolMode.SAM;

        public override int Priority => 5;

        public override ChoiceUiElementHint UiElementHint => ChoiceUiElementHint.DropDown;
    }

    /// <summary>
    /// Disabled warning label that is shown in AI-assisted mode only while the model reports
    /// SamUsesGPU as false.
    /// </summary>
    internal class SAMNoGPUInfo : AppInformation
    {
        public SAMNoGPUInfo(DrawTool tool) : base(tool)
        {
            // Subscribing here is what keeps the warning in step with the model: Hidden depends on
            // SamUsesGPU, so the display has to be refreshed when that property changes.
            tool.Model.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Any other property change is ignored; only a SamUsesGPU change triggers
        /// FireRefreshVisuals.
        /// </summary>
        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DrawToolModel.SamUsesGPU))
                FireRefreshVisuals();
        }

        /// <inheritdoc/>
        public override string Label => "No GPU acceleration";

        /// <inheritdoc/>
        public override Image Icon => TeltaTec.Resources.Images16.Warning;

        /// <inheritdoc/>
        public override string Tooltip => "GPU acceleration is not active (a suitable GPU and/or Cuda GPU support is missing).\nThe computation for AI-assisted mode may take a long time.";

        /// <inheritdoc/>
        public override bool Hidden => this.GetModel().Mode != DrawToolMode.SAM || this.GetModel().SamUsesGPU;

        /// <inheritdoc/>
        public override bool Enabled => false;

        /// <inheritdoc/>
        public override bool UseAsEditLabel => false;

        /// <inheritdoc/>
        public override ActionCategory Category => ActionCategories.Settings;

        /// <inheritdoc/>
        public override int Priority => 1;
    }

    /// <summary>
    /// Presents the same "ContactHandling" property as a single drop-down, as opposed to the three
    /// separate mode actions below.
    /// </summary>
    internal class ContactHandlingOptions : DrawToolEnumChoiceOption<DrawToolContactHandling>
    {
        public ContactHandlingOptions(DrawTool tool) 
            : base(tool, "ContactHandling")
        {
        }

        /// <inheritdoc/>
        public override string Label => "Contact Handling";

        /// <inheritdoc/>
        public override string Tooltip => "Define how to handle overlapping shapes during drawing.";

        public override int Priority => 19;

        public override ChoiceUiElementHint UiElementHint => ChoiceUiElementHint.DropDown;
    }

    /// <summary>
    /// Sets ContactHandling to Overlap, so new shapes may overlap existing ones without merging;
    /// shortcut O.
    /// </summary>
    internal class ContactHandlingOverlapOption : DrawToolContactModeAction
    {
        public ContactHandlingOverlapOption(DrawTool tool)
            : base(tool, DrawToolContactHandling.Overlap)
        {
        }

        public override Image Icon => TeltaTec.Resources.Images.overlap_mode_icon_16;

        /// <inheritdoc/>
        public override string Label => "Overlap Mode";

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.O;

        /// <inheritdoc/>
        public override string Tooltip => "Allow shapes to overlap during drawing without merging them.";

        public override int Priority => 18;
    }

    /// <summary>
    /// Sets ContactHandling to Merge; shortcut M. While this mode is active, AlwaysAllowEditOption
    /// is hidden.
    /// </summary>
    internal class ContactHandlingMergeOption : DrawToolContactModeAction
    {
        public ContactHandlingMergeOption(DrawTool tool)
            : base(tool, DrawToolContactHandling.Merge)
        {
        }

        public override Image Icon => TeltaTec.Resources.Images.merge_mode_icon_16;
        
        /// <inheritdoc/>
        public override string Label => "Merge Mode";

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.M;

        /// <inheritdoc/>
        public override string Tooltip => "In Merge mode any newly drawn shape will get merged with existing shapes as soon as you touch or overlap them.";

        public override int Priority => 19;
    }

    /// <summary>
    /// Sets ContactHandling to Touch, where a new shape stops at existing shapes instead of
    /// overlapping them; shortcut T.
    /// </summary>
    internal class ContactHandlingTouchingOption : DrawToolContactModeAction
    {
        public ContactHandlingTouchingOption(DrawTool tool)
            : base(tool, DrawToolContactHandling.Touch)
        {
        }

        public override Image Icon => TeltaTec.Resources.Images.touch_mode_icon_16;

        /// <inheritdoc/>
        public override string Label => "Touch Mode";

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.T;

        /// <inheritdoc/>
        public override string Tooltip => "Use Touch mode to prevent a newly drawn shape from overlapping an existing shape.\nThe shapes will touch in the end but never overlap.";

        public override int Priority => 17;
    }

    internal class AlwaysAllowEditOption : DrawToolBooleanOption
    {
        /// <summary>
        /// The option is bound to the model's "AutoMergeIfStrokeStartsFromInside" property, even
        /// though its label speaks of refinement.
        /// </summary>
        public AlwaysAllowEditOption(DrawTool tool) 
            : base(tool, "AutoMergeIfStrokeStartsFromInside")
        {
        }

        /// <inheritdoc/>
        public override string Label => this.GetModel().HasActiveDrawObjectsApp == false
            ? "Allow Shape Refinement"
            : "Allow Segment Refinement";

        /// <inheritdoc/>
        public override string Tooltip => this.GetModel().HasActiveDrawObjectsApp == false
            ? "When enabled, you can always edit existing shapes by start drawing a stroke from inside of the shape,\neven if overlap or touch mode is enabled."
            : "When enabled, you can always edit existing segments by start drawing a stroke from inside of the segment,\neven if overlap or touch mode is enabled.";

        public override int Priority => 20;

        /// <summary>
        /// Hidden while merge handling is on, since in that mode strokes touching a shape are
        /// merged anyway, as the tooltip's "even if overlap or touch mode" implies.
        /// </summary>
        public override bool Hidden => this.GetModel().ContactHandlingMerge;
    }

    internal class AllowHolesOption : DrawToolBooleanOption
    {
        /// <summary>
        /// Bound to "PreventHoles", and Inverted makes the check state the opposite of that
        /// property: checked means PreventHoles is false.
        /// </summary>
        public AllowHolesOption(DrawTool tool) 
            : base(tool, "PreventHoles")
        {
        }

        /// <inheritdoc/>
        public override string Label => "Allow Holes";

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.H;

        /// <inheritdoc/>
        public override string Tooltip => "Allow holes? Otherwise holes will be closed automatically.";

        // Invert the meaning of Model.PreventHoles!
        public override bool Inverted => true;

        public override int Priority => 20;
    }
 
    /// <summary>
    /// Boolean option bound to the model's "AutoApply" property.
    /// </summary>
    internal class AutoApplyOption : DrawToolBooleanOption
    {
        public AutoApplyOption(DrawTool tool) 
            : base(tool, "AutoApply")
        {
        }

        /// <inheritdoc/>
        public override string Label => "Auto Apply";

        /// <inheritdoc/>
        public override string Tooltip => "Auto apply after each stroke drawn.";
    }

    internal class BrushRadiusOption : ToolModelIntegerOption
    {
        /// <summary>
        /// Integer option on the model's "BrushRadius" property; its range comes from
        /// BrushRadiusMin and BrushRadiusMax, read from the model each time, with steps of 1.
        /// </summary>
        public BrushRadiusOption(DrawTool tool) 
            : base(tool, tool.Model, "BrushRadius")
        {
        }

        /// <inheritdoc/>
        public override string Label => "Brush Radius";

        /// <inheritdoc/>
        public override string Tooltip => "Size of the brush.\nPress and hold B key and use the mouse wheel to adjust the brush radius.";

        /// <inheritdoc/>
        public override int Min => this.GetModel().BrushRadiusMin;

        /// <inheritdoc/>
        public override int Max => this.GetModel().BrushRadiusMax;

        /// <inheritdoc/>
        public override int Increment => 1;

        /// <inheritdoc/>
        public override bool Hidden => this.GetModel().Mode != DrawToolMode.Brush && this.GetModel().Mode != DrawToolMode.Erase;

        /// <inheritdoc/>
        public override int Priority => 10;
    }

    /// <summary>
    /// Keyboard-only command (Oemplus; it is not shown in the toolbar) that grows the brush radius
    /// by about 10%; it is visible only in brush and erase modes, and enabled only while the radius
    /// is below the maximum.
    /// </summary>
    internal class IncreaseBrushRadius : AbstractToolAction
    {
        public IncreaseBrushRadius(DrawTool tool) : base(tool)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Increase Brush Radius";

        /// <inheritdoc/>
        public override string Tooltip => "Increase the size of the brush by 10%.";

        /// <inheritdoc/>
        public override bool ShowInToolbar => false;
        
        /// <inheritdoc/>
        public override ActionCategory Category => ActionCategories.Settings;

        /// <inheritdoc/>
        public override Image? Icon => null;

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.Oemplus;

        public override int Priority => 15;

        /// <inheritdoc/>
        public override bool Enabled => this.GetModel().BrushRadius < this.GetModel().BrushRadiusMax;

        /// <inheritdoc/>
        public override bool Hidden => this.GetModel().Mode != DrawToolMode.Brush && this.GetModel().Mode != DrawToolMode.Erase;

        /// <inheritdoc/>
        public override bool RunAction()
        {
            // Rounding up means any positive radius grows by at least 1, for example 3 becomes
            // ceil(3.3) = 4 and 7 becomes ceil(7.7) = 8, and the result is capped at
            // BrushRadiusMax; a radius of 0 would stay 0.
            var newSize = Math.Min(this.GetModel().BrushRadiusMax, (int)Math.Ceiling(this.GetModel().BrushRadius * 1.1));
            // The result is written straight to the model's BrushRadius property, with no edit
            // token.
            this.GetModel().BrushRadius = newSize;
            return true;
        }
    }

    /// <summary>
    /// The mirror of IncreaseBrushRadius on OemMinus: it shrinks the radius by about 10% and is
    /// enabled only while the radius is above the minimum.
    /// </summary>
    internal class DecreaseBrushRadius : AbstractToolAction
    {
        public DecreaseBrushRadius(DrawTool tool) : base(tool)
        {
        }

        /// <inheritdoc/>
        public override string Label => "Decrease Brush Radius";

        /// <inheritdoc/>
        public override string Tooltip => "Decrease the size of the brush by 10%.";

        /// <inheritdoc/>
        public override bool ShowInToolbar => false;

        /// <inheritdoc/>
        public override ActionCategory Category => ActionCategories.Settings;

        /// <inheritdoc/>
        public override Image? Icon => null;

        /// <inheritdoc/>
        public override Keys ShortcutKeys => Keys.OemMinus;

        public override int Priority => 14;

        /// <inheritdoc/>
        public override bool Enabled => this.GetModel().BrushRadius > this.GetModel().BrushRadiusMin;

        /// <inheritdoc/>
        public override bool Hidden => this.GetModel().Mode != DrawToolMode.Brush && this.GetModel().Mode != DrawToolMode.Erase;

        /// <inheritdoc/>
        public override bool RunAction()
        {
            // Rounding down means any positive radius shrinks by at least 1, for example 7 becomes
            // floor(6.3) = 6 and 15 becomes floor(13.5) = 13, and the result never goes below
            // BrushRadiusMin.
            var newSize = Math.Max(this.GetModel().BrushRadiusMin, (int)Math.Floor(this.GetModel().BrushRadius * 0.9));
            this.GetModel().BrushRadius = newSize;
            return true;
        }
    }
}
