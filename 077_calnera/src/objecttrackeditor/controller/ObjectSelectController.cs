/*
 * Selection-mode controller. A double click on a spot or on a track header selects that object in
 * the editor model and moves the viewer to it without selecting it there. Unlike the connect
 * controller it leaves the frame alone and ignores timeline hits. The spot and header checks run
 * independently.
 */
using calnera.browser;
using calnera.browser.actions;
using calnera.trackeditor.controller;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace calnera.objecttrackeditor.controller
{
    [DesignerCategory("Generic")]
    internal class ObjectSelectController : SelectionController 
    {
        #region properties
        public ViewerContext ViewerContext { get; set; }
        #endregion

        #region mouse events
        protected override void handleMouseDoubleClick(object sender, MouseEventArgs e)
        {
            var position = Editor.GetEditorPosition(e.Location);

            if (position.InTrackEditor && (position.Spot != null))
            {
                Editor.Model.Selection.Set(position.Spot);

                JumpToObject.Run(ViewerContext, position.Spot.Id, false, "trackEditor");
            }

            if (position.InTrackHeader && (position.Track != null))
            {
                Editor.Model.Selection.Set(position.Track);

                JumpToObject.Run(ViewerContext, position.Track.Id, false, "trackEditor");
            }
        }
        #endregion
    }
}
