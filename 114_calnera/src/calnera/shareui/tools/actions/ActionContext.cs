using System.Runtime.CompilerServices;
using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.shareui.tools.actions
{
    /// <summary>One edit of a tool, from its beginning to its confirmation or cancellation.</summary>
    public interface IActionToken
    {
        string ActionName { get; }
    }

    /// <summary>An edit known by its name only.</summary>
    public class BasicActionToken : IActionToken
    {
        public BasicActionToken(string actionName)
        {
            ActionName = actionName;
        }

        public string ActionName { get; }
    }

    /// <summary>
    /// The tool the actions of its tool bar and context menu work on: the viewer it works in and
    /// the edits the actions make. Actions reach the tool and its model through its adapters.
    /// </summary>
    public interface IActionContext : IAdaptable
    {
        ViewerContext ViewerContext { get; }

        IActionToken BeginEdit([CallerMemberName] string actionName = "");

        void ConfirmEdit(IActionToken actionToken);

        void CancelEdit(IActionToken actionToken);
    }

    /// <summary>Whether the label of a category shows above its actions.</summary>
    public enum LabelVisibility
    {
        Visible,
        Hidden,
    }

    /// <summary>A group of a tool's actions in its tool bar and context menu.</summary>
    public class ActionCategory
    {
        public ActionCategory(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public LabelVisibility LabelVisibility { get; set; } = LabelVisibility.Visible;

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>The categories the tools share.</summary>
    public static class ActionCategories
    {
        public static readonly ActionCategory Application = new ActionCategory("Application");
        public static readonly ActionCategory Modes = new ActionCategory("Modes");
        public static readonly ActionCategory Select = new ActionCategory("Select");
        public static readonly ActionCategory Edit = new ActionCategory("Edit");
        public static readonly ActionCategory Convert = new ActionCategory("Convert");
        public static readonly ActionCategory Remove = new ActionCategory("Remove");
        public static readonly ActionCategory UndoRedoFinish = new ActionCategory("Undo, Redo, Finish");
        public static readonly ActionCategory Settings = new ActionCategory("Settings");
    }
}
