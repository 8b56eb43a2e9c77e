/*
 * Adds an "Open in Track Editor" entry to a menu when the selected annotation either is a track or
 * has a track among its parents. The menu entry reads the annotation id from the selection's
 * property dictionary and resolves the owning track through the document's object store. It then
 * stores both ids and the viewer context on a new item. Clicking that item selects the ids in the
 * stack view, logs module use and opens the track editor dialog.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.browser;
using calnera.objecttrackeditor.dialog;
using calnera.objectstore.commands;
using Vision.ProductUsage;

namespace calnera.objecttrackeditor.actions {
    [DesignerCategory("Generic")]
    internal class OpenTrackEditorToolStripItem : ToolStripMenuItem {
        public long AnnotationId;

        public long TrackId;

        public ViewerContext ViewerContext;

        protected override void OnClick(EventArgs e) {
            var vm = ViewerContext.getStackViewModel();
            if (vm == null)
                return;
            // When the annotation is itself the track, only that one id is selected; otherwise the
            // annotation and its parent track are selected together.
            if (AnnotationId == TrackId) {
                vm.getViewSelection().Set(AnnotationId);
            } else {
                long[] objIds = new[] {AnnotationId, TrackId};
                vm.getViewSelection().SetRange(objIds);
            }
            ProductUsage.LogUseModule("tracking", "action");

            ObjectTrackEditorDialog.ShowInstance(false);
        }
    }

    internal class OpenTrackEditorMenuEntry : browser.menus.IMenuToolbarEntry {
        public virtual string Id => "objecttrackeditor.menu.ShowTrackEditor";

        public virtual void FillMenubar(browser.menus.IMenuToolBar menubar, ToolStripItemCollection itemCollection) {

            var properties = Adaptable.GetAdapter<Dictionary<string, object>>(menubar.Selection);
            if (properties == null)
                return;

            if (!properties.ContainsKey("AnnotationId"))
                return;

            // The unboxing cast requires the stored value to be a boxed long; any other type
            // throws here.
            var annotationId = (long)properties["AnnotationId"];

            var vm = menubar.ViewerContext.getStackViewModel();
            if (vm == null) 
                return;
            if (vm.getDocument() == null)
                return;

            var store = DocumentObjectStore.GetStore(vm.getDocument(), vm.ObjectSettings.UseAnalysis);

            var trackId = (long)0;
            // The commands object is disposed before the menu item is built, so it is only used to
            // look up the track.
            using (var commands = store.CreateCommands()) {
                if (commands.GetObject(annotationId) is TrackObject) {
                    trackId = annotationId;
                }
                else {
                    var parentIds = commands.GetParentIds(annotationId);
                    // Takes the first parent whose type is Track. A result of 0 from
                    // FirstOrDefault means no such parent exists, and then no entry is added.
                    var parentTrackId = parentIds.FirstOrDefault(pId => commands.GetObjectType(pId) == (int)ObjectType.Track);
                    if (parentTrackId == 0)
                        return;
                    trackId = parentTrackId;
                }
            }

            //Create entry for Tracking Editor
            var item2 = new OpenTrackEditorToolStripItem();
            item2.TrackId = trackId;
            item2.AnnotationId = annotationId;
            item2.ViewerContext = menubar.ViewerContext;
            item2.Text = "Open in Track Editor";
            itemCollection.Add(item2);
        }
    }
}
