/*
 * Saves and restores the 4D viewer's state as one JSON string stored under the key "json" in a
 * memento's root node. SaveState records the scope id, the plane, panel visibility, render flags,
 * a bookmark of the view and, when the storyboard is shown, its key frames. RestoreState returns
 * without changes if anything is missing or the JSON cannot be read. Otherwise it sets the scope
 * and the plane, firing change events only for values that differ, and then applies the flags, the
 * bookmark and the storyboard in that order.
 */
using System;
using calnera.browser;
using calnera.browser.preferences;
using calnera.eve.model;
using calnera.eveviewer.bookmarks;
using calnera.eveviewer.geometry.objects;
using Newtonsoft.Json;

namespace calnera.eveviewer.viewer
{
    class EveViewerMemento
    {
        public string ScopeId { get; set; }
        public uint Plane { get; set; }
        public bool BookmarksVisible { get; set; }

        public bool StoryboardVisible { get; set; }
        public string BookmarkJson { get; set; }
        public string StoryboardJson { get; set; }

        public bool IsScalebarVisible { get; set; }
        public bool IsSliceHandleInteractionEnabled { get; set; }

        public static void SaveState(EveViewer viewer, IMemento memento)
        {
            EveViewerModel viewModel = viewer.ViewModel;
            var scope = viewModel.getScope();
            // With no scope, nothing is written, and a later RestoreState finds no "json" string
            // and returns.
            if (scope == null)
                return;

            var data = new EveViewerMemento();

            data.ScopeId = scope.Id;
            data.Plane = viewModel.getPlane();
            data.BookmarksVisible = viewer.BookmarksVisible;
            data.StoryboardVisible = viewer.StoryboardVisible;

            var renderSettingsModel = viewModel.GetAdapter<RenderSettingsModel>();

            data.IsScalebarVisible = renderSettingsModel.IsScalebarVisible;
            data.IsSliceHandleInteractionEnabled = renderSettingsModel.IsSliceHandleInteractionEnabled;

            var bookmark = Bookmark.CreateBookmark(viewModel);
            data.BookmarkJson = BookmarkSerializer.Instance.SaveBookmark(bookmark);

            // The storyboard JSON is saved only when the storyboard is visible; otherwise it stays
            // null.
            if (data.StoryboardVisible)
            {
                data.StoryboardJson = viewer.Storyboard.KeyFrames.SaveJson();
            }

            string rootJson = JsonConvert.SerializeObject(data);
            memento.RootNode.setString("json", rootJson);
        }

        public static void RestoreState(EveViewer viewer, IMemento memento)
        {
            if (memento == null)
            {
                return;
            }
            var root = memento.RootNode;
            if (root == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(root.getString("json", null)))
            {
                return;
            }

            EveViewerMemento data = null;
            // A malformed string leaves data null, and the check below turns that into a silent
            // return.
            try
            {
                data = JsonConvert.DeserializeObject<EveViewerMemento>(root.getString("json", null));
            }
            catch (Exception)
            {
            }

            if (data == null)
            {
                return;
            }

            if (data.ScopeId == null)
            {
                return;
            }

            EveViewerModel viewModel = viewer.ViewModel;
            ViewerContext vmeh = viewModel.ViewModelEventHandler as ViewerContext;
            Document document = viewModel.getDocument();
            if (document == null)
            {
                return;
            }

            // The saved scope id is looked up in the current document; if no image matches,
            // nothing is restored.
            var scope = document.ImageContainer.GetImage(data.ScopeId);
            if (scope == null)
            {
                return;
            }

            // The scope is set before the bookmark is applied, so the bookmark is applied to the
            // restored scope.
            if (scope != viewModel.getScope())
            {
                viewModel.setScope(scope);
                vmeh.fireScopeChanged(scope);
            }

            if (viewModel.getPlane() != data.Plane)
            {
                viewModel.setPlane(data.Plane);
                vmeh.firePlaneChanged(data.Plane);
            }

            // Saved visibility can only show panels here. A saved false leaves the current state
            // as it is.
            if (data.BookmarksVisible)
                viewer.BookmarksVisible = true;

            if (data.StoryboardVisible)
                viewer.StoryboardVisible = true;

            RenderSettingsModel renderSettingsModel = viewModel.GetAdapter<RenderSettingsModel>();
            renderSettingsModel.IsScalebarVisible = data.IsScalebarVisible;
            renderSettingsModel.IsSliceHandleInteractionEnabled = data.IsSliceHandleInteractionEnabled;

            Bookmark bookmark = BookmarkSerializer.Instance.LoadBookmark(data.BookmarkJson);
            if (bookmark != null)
            {
                // The changes the bookmark reports are raised on the internal model. The restore
                // flag is set only when a bookmark was loaded.
                EveModelChanges changes = bookmark.ApplyTo(viewModel);
                viewModel.InternalModel.RaiseModelChanges(changes);

                viewModel.SetRestoreFlag();
            }

            if (data.StoryboardVisible && !string.IsNullOrEmpty(data.StoryboardJson))
            {
                viewer.Storyboard.KeyFrames.LoadJson(data.StoryboardJson);
            }
        }
    }
}
