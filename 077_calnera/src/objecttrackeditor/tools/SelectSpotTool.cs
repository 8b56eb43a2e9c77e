/*
 * Mouse and keyboard tool that selects spots in the track model and, when the model is empty,
 * loads a clicked object as a track or spot to edit. A single left click selects the spot under
 * the cursor, or in 3D mode asks the 3D adapter to select the object there. A mouse-up over an
 * object starts editing only when no spot, no track and no spots are loaded yet. Editing looks up
 * the object's parent track in the document's object store, fills the model with all of that
 * track's spots, and selects the best matching spot. The left and right arrow keys step through
 * the model's spots.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.drawing;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.trackeditor;
using Point = System.Drawing.Point;

namespace calnera.objecttrackeditor.tools
{
    internal class SelectSpotTool : AbstractTrackEditTool
    {
        public SelectSpotTool(TrackToolModel model) 
            : base(model)
        {
        }


        #region Property and event handling


        /// <summary>
        /// Starts enabled, but OnSelectModeChanged only runs on a change, so the select cursor is
        /// not set just by constructing the tool.
        /// </summary>
        private bool m_selectModeEnabled = true;

        /// <summary>
        /// accessor for select mode, drives the tool cursor
        /// </summary>
        protected virtual bool SelectMode
        {
            get 
            {
                return m_selectModeEnabled; 
            }
            set
            {
                // The cursor event fires only when the value actually changes, so setting the same
                // value again does nothing.
                if (value != m_selectModeEnabled)
                {
                    m_selectModeEnabled = value;
                    OnSelectModeChanged(m_selectModeEnabled);
                }
            }
        }

        /// <summary>
        /// called when select mode changes
        /// </summary>
        /// <param name="selectModeEnabled"></param>
        protected virtual void OnSelectModeChanged(bool selectModeEnabled)
        {
            if (selectModeEnabled)
                SetToolCursor(TrackTool.SelectCursor);
            else
                SetDefaultToolCursor();
        }

        #endregion Property and event handling



        #region AbstractTool implementation                 


        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
        }


        protected override void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Only a single left click selects; a double click arrives with Clicks == 2 and is
            // ignored here.
            if (e.Button == MouseButtons.Left && e.Clicks == 1)
            {
                if (Is3DMode)
                {
                    m_toolAdapter3d.SelectObjectAt(e.Location);
                    return;
                }

                Spot found = FindSpotAt(e.Location);

                if (found != null)
                    SelectSpot(found);
            }
        }

        protected override void OnMouseMove(object sender, MouseEventArgs e)
        {
        }
        protected override void OnMouseUp(object sender, MouseEventArgs e)
        {
            // A click only starts editing when the model holds nothing yet; once a track or spot
            // is loaded, mouse-up does nothing.
            if (m_model.SelectedSpot == null && m_model.SelectedTrack == null && m_model.Spots.Count() == 0)
            {
                var objectId = FindObject(e.Location);
                if (objectId != 0)
                    StartEditObject(objectId);
            }
        }
        #endregion 


        #region Object selection


        /// <summary>
        /// Returns 0 when nothing is found, and 0 never counts as a valid object id in
        /// StartEditObject or the loaders.
        /// </summary>
        protected long FindObject(Point location)
        {
            if (Is3DMode)
                return m_toolAdapter3d.FindObjectAt(location);

            var objLayer = GetObjectLayer(ViewerContext);
            if (objLayer == null)
                return 0;

            // The first object whose bounds contain the view location wins when objects overlap.
            var found = objLayer.FindFirst(f => f.ObjectBounds.Contains(location));

            return found == null ? 0 : found.ObjectId;
        }

        protected void StartEditObject(long objectId)
        {
            if (objectId == 0)
                return;


            var stackViewModel =  ViewerContext?.getStackViewModel();

            if (stackViewModel == null)
                return;

            if (stackViewModel.getScope() == null)
                return;

            var provider = DocumentObjectStore.GetStore(stackViewModel.getDocument(), stackViewModel.ObjectSettings.UseAnalysis);
            if (provider == null)
                return;

            long trackId = 0;
            // The commands object is disposed at the end of the block, so everything read through
            // its Store happens inside it.
            using (var objectStoreCommands = provider.CreateCommands() )
            {
                // Only the first parent track is used; with no parent, FirstOrDefault gives 0 and
                // the object itself is tried as the track.
                trackId = objectStoreCommands.GetTrackParents(objectId).FirstOrDefault();

                var objectStore = objectStoreCommands.Store;

                Spot spot = null;

                var track = TrackEditLoading.LoadTrackObject(objectStore, trackId != 0 ? trackId : objectId);

                if (track != null)
                {
                    // Spots from every section are joined into one list in section order before
                    // they are added to the model.
                    var spots = track.Sections.Aggregate(new System.Collections.Generic.List<Spot>(), (r, sec) =>
                    {
                        r.AddRange(sec.Spots);
                        return r;
                    });
                    m_model.AddSpots(spots);

                    m_model.SelectedTrack = track;
                }

                // Spot choice: the spot with the clicked id; failing that, the spot at the current
                // tick; if the model has no spots, the object itself is loaded as a single spot.
                if (m_model.Spots.Count() > 0)          // found selected spot in track?
                {
                    spot = m_model.Spots.Where(s => s.Id == objectId).FirstOrDefault();

                    if (spot == null)
                        spot = m_model.GetSpotAtFrame(stackViewModel.getTick());
                }
                else
                    spot = TrackEditLoading.LoadSpotObject(objectStore, objectId);

                if (spot != null)
                    m_model.Select(spot);
            }
        }
        #endregion Object selection


        #region Key handling 


        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Left)
            {
                // The key counts as handled even when there is no previous or next spot, and it is
                // still passed on to the base class.
                SelectSpot(m_model.PreviousSpot);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Right)
            {
                SelectSpot(m_model.NextSpot);
                e.Handled = true;
            }

            base.OnKeyDown(sender, e);
        }


        #endregion

    }
}
