using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
// using infoview.Properties; -- resources of the older "infoview" assembly: nothing here reads them
using imagecore.interop;
using System.Collections.Generic;
using System.Linq;

namespace infoview.commands
{
    public class RemovePlaneRangeCommand : ScopeStructureCommands
    {
        private int m_frame;
        private int[] m_planes;

        public RemovePlaneRangeCommand(Document document, IImage5D image, int frame, IEnumerable<int> planes) : base(document, image)
        {
            this.m_frame = frame;
            // Planes are removed highest first within the single frame, so the indices still
            // pending do not shift; duplicates are dropped.
            this.m_planes = planes.OrderByDescending(x => x).Distinct().ToArray();
        }

        public override string getDescription()
        {
            return $"Delete {this.m_planes.Length} planes";
        }

        protected override bool CanExecute(IImage5D image)
        {
            return true;
        }

        protected override bool DoExecute()
        {
            var scope = this.GetScope();

            foreach (var plane in m_planes)
            {
                scope.RemovePlanes(m_frame, plane, 1);
            }

            this.Notify(DocumentStructureChangedType.RemovedPlanes);
            
            return true;
        }
        protected override bool DoRedo()
        {
            this.Notify(DocumentStructureChangedType.RemovedPlanes);
            return true;
        }
        protected override bool DoUndo()
        {
            this.Notify(DocumentStructureChangedType.PlanesInserted);
            return true;
        }

        private void Notify(DocumentStructureChangedType changeType)
        {            
            // The plane index is -1 because the removed planes can be scattered; the frame and
            // count locate the change.
            var args = new DocumentStructureChangedEventArgs(base.GetImage5D(), changeType, this.m_frame, -1, this.m_planes.Length);
            base.Document.fireStructureChanged(args);
        }
    }
}
