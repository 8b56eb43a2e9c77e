using System;
using System.Windows.Forms;

namespace calnera.browser
{
    /// <summary>Files dropped onto the main window go to the file drag and drop registry.</summary>
    public partial class BrowserWindow
    {
        protected override void OnLoad(EventArgs e)
        {
            AllowDrop = true;
            base.OnLoad(e);
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            string[] files = drgevent.Data?.GetData(DataFormats.FileDrop) as string[];
            drgevent.Effect = BrowserUI.ExtensionRegistry.FileDragDropRegistry.HandleFileDragRequest(BrowserUI.ViewerManager.getActiveViewerContext(), files) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            string[] files = drgevent.Data?.GetData(DataFormats.FileDrop) as string[];
            // Files dropped onto the window go to the active viewer, if any.
            if (files != null)
                BrowserUI.ExtensionRegistry.FileDragDropRegistry.HandleFileDropRequest(BrowserUI.ViewerManager.getActiveViewerContext(), files);
        }
    }
}
