/*
 * Lets the user move frame timestamps of a 5D image through a dialog and turns the chosen offset
 * into a shift command. Run rejects null inputs or an empty selection and shows the time of the
 * first selected frame. It returns false when the dialog is cancelled or the time is left
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using calnera.browser;
using calnera.ImageAbstraction;
using calnera.browser.Dialogs;
using calnera.browser.commands;

namespace metadataviewer.actions
{
    public class SetFrameTimeAction
    {
        public bool Run(Document document,
                        IImage5D image,
                        System.Collections.Generic.ICollection<int> selection)
        {
            if (document == null || image == null)
                return false;

            if (selection == null || selection.Count == 0)
                return false;

            var dlg = new ChangeFrameTimeDialog();
            dlg.MultiSelection = selection.Count > 1;
            // First() follows the collection's enumeration order, which is not sorted here; the
            // time shown is the image start time plus this frame's offset.
            int frame = selection.First();
            var thTime = image.GetStartTime() + image.GetTime(frame);
            var thUtc = thTime.ToUniversalTime();
            // Any exception while setting the shown time is swallowed, so the dialog still opens.
            try
            {
                dlg.FrameDateTime = thUtc;
            }
            catch
            { }
            dlg.StartPosition = FormStartPosition.CenterParent;
            if (dlg.ShowDialog() != DialogResult.OK)
                return false;

            var newUtc = dlg.FrameDateTime;
            // Nothing runs when the dialog reports a zero delta or the confirmed time equals the
            // original one.
            if (dlg.Delta == TimeSpan.Zero || thUtc == newUtc)
                return false;

            // ApplyToAll with one selected frame shifts every frame of the image, and with several
            // it shifts just those. Without ApplyToAll, only the first frame moves.
            if (dlg.ApplyToAll && selection.Count == 1)
            {
                return calnera.Browser.ExecuteCommand(new ShiftAllFramesCommand(document, image, dlg.Delta));
            }
            else
            {
                List<int> frames;
                if (dlg.ApplyToAll)
                    frames= selection.ToList();
                else
                    frames = new List<int>() { frame };

                return calnera.Browser.ExecuteCommand(new ShiftFramesCommand(document, image, frames, dlg.Delta));
            }
        }
    }
}
