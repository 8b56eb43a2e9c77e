/*
 * Menu action that lets the user pick a new center type and channel for the selected objects that
 * are tracks, then recomputes those tracks' centers. Run checks for a view model and a non-empty
 * selection. InternalRun narrows the selection to tracks through a store command session and shows
 * a modal dialog. On OK it hands the track ids and the chosen settings to
 * TracksCenterCalculationJob as a Change update. Selected objects that are not tracks are skipped.
 */
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objecttrackeditor.commands;
using calnera.objecttrackeditor.dialog;
using calnera.objecttrackeditor.util;
using System.Collections.Generic;

namespace calnera.objecttrackeditor.actions;

internal class ChangeCenterTypeAction : UIContributionInfo
{
    public ChangeCenterTypeAction()
    {
        this.id = "objecttrackeditor.menu.ChangeCenterType";
        this.label = "Change Center Type...";
    }

    public override void Run(ViewerContext viewerContext, object userData)
    {
        if ((viewerContext?.getViewModel()) == null)
            return;

        long[] objectIDs = viewerContext.GetSelection((object)userData);
        if (objectIDs == null || objectIDs.Length == 0)
            return;

        InternalRun(viewerContext, objectIDs);
    }

    private static void InternalRun(ViewerContext viewerContext, long[] objectIds)
    {
        StackViewModel stackViewModel = viewerContext.getStackViewModel();
        if (stackViewModel == null || stackViewModel.getDocument() == null || stackViewModel.getScope() == null)
            return;

        IObjectStoreFactory store = DocumentObjectStore.GetStore(stackViewModel.getDocument(), stackViewModel.ObjectSettings.UseAnalysis);
        List<long> objects = new List<long>();
        // The command session is disposed before the dialog opens, so no store commands stay open
        // while the modal dialog waits.
        using (IObjectStoreCommands commands = store.CreateCommands())
        {
            // The loop reads the result index-aligned with objectIds; e.g. ids [10,11,12] with
            // types [Track, other, Track] leave objects = [10,12].
            int[] objectTypes = commands.GetObjectTypes(objectIds);
            for (int i = 0; i < objectTypes.Length; i++)
            {
                if (objectTypes[i] == ObjectTypes.Track)
                    objects.Add(objectIds[i]);
            }
        }
        if (objects.Count == 0)
            return;

        System.Windows.Forms.DialogResult dialogResult;
        // The dialog is given the scope's SizeC bound; CenterType and CenterChannel are read
        // inside the using block, before the dialog is disposed.
        using (CenterTypesSelectionDialog dialog = new CenterTypesSelectionDialog(stackViewModel.getScope().Bounds.SizeC))
        {
            dialogResult = BrowserUI.WindowManager.showDialog(dialog);
            if (dialogResult != System.Windows.Forms.DialogResult.OK)
                return;


            TracksCenterCalculationJob.UpdateCenters(new TrackEditChanges(new ObjectStoreCommandContext(
                stackViewModel.getDocument(), stackViewModel.getScope(), stackViewModel.ObjectSettings.UseAnalysis)), 
                objects.ToArray(), dialog.CenterType, dialog.CenterChannel, TracksCenterCalculationJob.UpdateType.Change);
        }

    }
}
