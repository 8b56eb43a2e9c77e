/*
 * Keyboard actions that reach a viewer's track tool instance. Run looks up the active tool and
 * calls the subclass's InternalRun only when that tool is the track tool multiplexer and holds an
 * instance for the given viewer; in every other case the action does nothing.
 */
using System.Windows.Forms;
using calnera.browser;
using calnera.visionui.tools;


namespace calnera.objecttrackeditor.tools
{
    abstract class TrackToolAction : UIContributionInfo
    {
        protected static string LabelPrefix = "Track Tool: ";

        abstract internal void InternalRun(TrackTool toolInstance);

        public override void Run(ViewerContext viewerContext, object userData)
        {
            if (viewerContext == null)
            {
                return;
            }

            Tool activeTool = BrowserUI.ToolManager.getActiveTool();
            if (activeTool?.Info is ToolMultiplexer<TrackTool> multiplexer)
            {
                TrackTool toolInstance = multiplexer.Find(viewerContext);
				if (toolInstance == null)
				{
					return;
				}
				InternalRun(toolInstance);
			}
        }
    }

    class CancelAction : TrackToolAction
    {
        public CancelAction()
        {
            // The Done label and Shift+Alt+D shortcut cancel the sub-tool's current work through
            // TrackTool.Cancel.
            id = "calnera.objecttrackeditor.tools.DoneAction";
            label = LabelPrefix + "Done";
            ShortcutKeys = Keys.Shift | Keys.Alt | Keys.D;
        }

        internal override void InternalRun(TrackTool toolInstance)
        {
            toolInstance.Cancel();
        }
    }

    class PreviousSpotAction : TrackToolAction
    {
        public PreviousSpotAction()
        {
            id = "calnera.objecttrackeditor.tools.PreviousSpotAction";
            label = LabelPrefix + "Goto previous spot";
            // Shift+Alt+P selects the model's previous spot through the active sub-tool; nothing
            // happens in modes without one.
            ShortcutKeys = Keys.Shift | Keys.Alt | Keys.P;
        }

        internal override void InternalRun(TrackTool toolInstance)
        {
            toolInstance.GotoPreviousSpot();
        }
    }

    class NextSpotAction : TrackToolAction
    {
        public NextSpotAction()
        {
            id = "calnera.objecttrackeditor.tools.NextSpotAction";
            label = LabelPrefix + "Goto next spot";
            // Shift+Alt+N is the forward counterpart.
            ShortcutKeys = Keys.Shift | Keys.Alt | Keys.N;
        }

        internal override void InternalRun(TrackTool toolInstance)
        {
            toolInstance.GotoNextSpot();
        }
    }
}
