/*
 * Contract for saving a data source from export settings while reporting progress to a monitor.
 */
using calnera.ImageAbstraction;

namespace ExcelExport.Exporter
{
    interface IExporter
    {
        void SaveDataSource(ExportSettings settings, IProgressMonitor monitor);
    }
}
