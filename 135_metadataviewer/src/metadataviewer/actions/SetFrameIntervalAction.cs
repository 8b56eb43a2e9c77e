/*
 * Lets the user set a uniform time interval between frames of a 5D image and applies it through a
 * SetFrameIntervalCommand. Run rejects null inputs or an empty selection, decides which frames are
 * affected and fills the interval dialog with a starting value. It returns true only when the
 * dialog is confirmed and the command reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using calnera.browser;
using calnera.ImageAbstraction;
using calnera.browser.commands;
using calnera.browser.graph;

namespace metadataviewer.actions
{
    public class SetFrameIntervalAction
    {
        public bool Run(Document document, 
                        IImage5D image,
                        System.Collections.Generic.ICollection<int> selection)
        {
            if (document == null || image == null)
                return false;

            if (selection == null || selection.Count == 0)
                return false;

            FrameIntervalForm form = new FrameIntervalForm();
            List<int> framesToConsider;
            // One selected frame means every time point from 0 to SizeT-1 is affected. With two or
            // more, only the selected frames are, and after sorting they must form a run without
            // gaps.
            if (selection.Count == 1)
            {
                framesToConsider = Enumerable.Range(0, image.Bounds.SizeT).ToList();
                form.UserInfo = "All time points are affected.";
            }
            else
            {
                framesToConsider = selection.ToList();
                // Sorting first lets the consecutive check and the starting interval work on
                // ascending frame numbers; for example, {5,3,4} becomes 3,4,5.
                framesToConsider.Sort();
                if (!AbstractFrameTimeCommand.AreFramesConsecutive(framesToConsider))
                {
                    MessageBox.Show("The selected time points must be continuous in order to change the time interval.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                form.UserInfo = String.Format("{0} time points are affected.", framesToConsider.Count);
            }
            // The starting value falls back to the image's equidistant step, or to one second.
            // When two or more frames are affected, the gap between the first two replaces it, so
            // times of 0.0 s and 0.5 s give 0.5 s.
            TimeSpan intvl = image.HasEquidistantTime ? image.GetEquidistantTime() : TimeSpan.FromSeconds(1);
            if (framesToConsider.Count > 1)
                intvl = image.GetTime(framesToConsider[1]) - image.GetTime(framesToConsider[0]);
            form.Interval = intvl;
            form.StartPosition = FormStartPosition.CenterParent;
            // A cancelled dialog and a failed command both return false.
            if (form.ShowDialog() != DialogResult.OK || !(calnera.Browser.ExecuteCommand(new SetFrameIntervalCommand(document, image,
                        framesToConsider, form.Interval))))
                return false;

            return true;
        }
    }
}
