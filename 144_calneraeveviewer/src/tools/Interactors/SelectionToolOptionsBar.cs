namespace calnera.eveviewer.tools.Interactors
{
    using System.Windows.Forms;

    /// <summary>
    /// Options bar of the 4D selection tool. The tool builds its mode and brush controls into the
    /// shared tool options bar itself (SelectionInteractorTool), so this bar adds nothing of its own.
    /// </summary>
    internal class SelectionToolOptionsBar : UserControl
    {
    }
}
