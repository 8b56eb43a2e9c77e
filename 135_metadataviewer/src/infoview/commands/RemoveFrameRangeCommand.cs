/*
 * Removes a set of time points from one image, and raises structure-changed events when the
 * command runs, is undone or is redone. The frame indices are sorted and deduplicated once, when
 * the command is built.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
// using infoview.Properties; -- resources of the older "infoview" assembly: nothing here reads them
using imagecore.interop;
using System.Collections.Generic;
using System.Linq;

namespace infoview.commands
{
    public class RemoveFrameRangeCommand : ScopeStructureCommands
    {
        private int[] m_frames;

        public RemoveFrameRangeCommand(Document document, IImage5D image, IEnumerable<int> frames) : base(document, image)
        {
            // Descending order stops earlier removals from shifting indices still to come.
            // Example: for {2,5}, frame 5 goes first; removing 2 first would turn the old frame 5
            // into 4. Distinct makes the count match the frames actually removed.
            this.m_frames = frames.OrderByDescending(x => x).Distinct().ToArray();
        }

        public override string getDescription()
        {
            return $"Delete {this.m_frames.Length} time points";
        }

        protected override bool CanExecute(IImage5D image)
        {
            return true;
        }

        protected override bool DoExecute()
        {
            var scope = this.GetScope();

            foreach (var frame in m_frames)
            {
                scope.RemoveFrames(frame, 1);
            }

            this.Notify(DocumentStructureChangedType.RemovedTimePoints);

            return true;
        }
        /// <summary>
        /// Redo and undo only raise notifications and do not change the scope here.
        /// </summary>
        protected override bool DoRedo()
        {
            this.Notify(DocumentStructureChangedType.RemovedTimePoints);
            return true;
        }
        protected override bool DoUndo()
        {
            this.Notify(DocumentStructureChangedType.FramesInserted);
            return true;
        }

        private void Notify(DocumentStructureChangedType changeType)
        {            
            // Passes -1 and the number of removed frames.
            var args = new DocumentStructureChangedEventArgs(base.GetImage5D(), changeType, -1, this.m_frames.Length);
            base.Document.fireStructureChanged(args);
        }
    }
}
