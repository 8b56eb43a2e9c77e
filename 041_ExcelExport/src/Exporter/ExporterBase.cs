/*
 * Drives one export for the concrete exporters. SaveDataSource stores the settings, then calls
 * InitIO, the data source's Initialize and AddDataPage for each page in order, and finally Close,
 * or Cancel after a cancellation. Subclasses own the output resource; the base only orders these
 * calls and keeps errors during cleanup from hiding the original exception.
 */
using System;
using calnera.ImageAbstraction;

namespace ExcelExport.Exporter
{
    public abstract class ExporterBase : IExporter
    {
        protected ExporterBase()
        {
            CloseWithProgress = false;
        }

        protected ExportSettings Settings { get { return m_settings; } }
        protected bool CloseWithProgress { get; set; }

        ExportSettings m_settings;

        public virtual void SaveDataSource( ExportSettings settings, IProgressMonitor monitor )
        {
            m_settings = settings;
            try
            {
                InitIO();   
                m_settings.DataSource.Initialize( monitor );
                SavePages( monitor );
            }
            catch
            {
                CloseNoThrow( monitor );
                throw;
            }

            // A cancelled run ends through Cancel and returns without calling monitor.Done.
            if(monitor.IsCanceled)
            {
                CancelNoThrow();
                return;   
            }

            if(CloseWithProgress)
            {
                var monitor1 = new SubProgressMonitor( monitor, 1, SubProgressMonitorStyles.DisableCancel );
                Close( monitor1 );
                monitor1.Done();
            }
            else
                Close( null );
            monitor.Done();
        }

        private void SavePages( IProgressMonitor monitor )
        {
            int workAmount = m_settings.DataSource.PageCount;
            // The extra unit is reserved for the sub-monitor that Close receives in
            // SaveDataSource, e.g. 3 pages with CloseWithProgress give 4 units of work.
            if(CloseWithProgress)
                ++workAmount;
            monitor.BeginTask( m_settings.Filename, workAmount );
            int pageCount = m_settings.DataSource.PageCount;

            for(int index = 0; index < pageCount; ++index)
            {
                if(monitor.IsCanceled)
                {
                    Cancel();
                    return;
                }
                // Each page gets one unit of the parent's work whatever its row count; the
                // exporters' AddDataPage splits that unit across the page's rows.
                var progressMonitor = new SubProgressMonitor( monitor, 1, SubProgressMonitorStyles.DisableCancel );
                IDataPage dataPage = null;
                try
                {
                    dataPage = m_settings.DataSource.GetPage( index );
                    AddDataPage( index, dataPage, progressMonitor );
                }
                finally
                {
                    // Pages are disposed even when AddDataPage throws; Done runs only after a page
                    // succeeded.
                    if(dataPage is IDisposable disposablePage)
                        disposablePage.Dispose();
                }

                progressMonitor.Done();
            }
        }

        private void CloseNoThrow( IProgressMonitor monitor )
        {
            try
            {
                if(CloseWithProgress)
                {
                    var monitor1 = new SubProgressMonitor( monitor, 1, SubProgressMonitorStyles.DisableCancel );
                    Close( monitor1 );
                    monitor1.Done();
                }
                else
                    Close( null );
            }
            catch
            { }
        }

        private void CancelNoThrow()
        {
            try
            {
                Cancel();
            }
            catch
            { }
        }

        protected abstract void InitIO();
        protected abstract void Cancel();
        protected abstract void AddDataPage(int pageIdx, IDataPage dataPage, IProgressMonitor monitor);
        protected abstract void Close( IProgressMonitor monitor );
    }
}
