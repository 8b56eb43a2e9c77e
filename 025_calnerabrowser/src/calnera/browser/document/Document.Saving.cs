using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class Document
    {
        /// <summary>Saves the document, reporting one unit of work to the monitor (which may be null); true once saved.</summary>
        public bool Save(IProgressMonitor monitor)
        {
            monitor?.BeginTask("Saving " + FilePath, 1);
            Save();
            monitor?.Done();
            return true;
        }
    }
}
