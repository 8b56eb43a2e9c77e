using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace calnera.analysisui.controls;

// Special Layout Engine for the Operation View Part, because other engines do no support our feature, that
// the child can exceed the escape the border of its parent
internal class OperationViewPartLayoutEngine : LayoutEngine
{
    public static readonly OperationViewPartLayoutEngine Instance = new OperationViewPartLayoutEngine();

    public override bool Layout(
        object container,
        LayoutEventArgs layoutEventArgs)
    {
        // Layout is handed to the view part itself; any other container is ignored and reports
        // that its parent needs no new layout.
        return container is OperationViewPart operationViewPart
               && operationViewPart.InternalPerformLayout(layoutEventArgs);
    }
}
