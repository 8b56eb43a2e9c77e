/*
 * Adapts ExcelWriterOpenXML to the ExporterBase life cycle. InitIO opens a writer on the settings
 * filename using this instance's row and column limits, and each page is forwarded to that writer.
 * Close saves and releases the writer, and Cancel also deletes the file.
 */
using System.IO;
using calnera.ImageAbstraction;

namespace ExcelExport.Exporter
{
    public class ExcelXmlExporter : ExporterBase
    {
        public static string FileTypeFilter = "Excel worksheet (*.xlsx)|*.xlsx";
        public static string Extension = ".xlsx";

        /// <summary>
        /// These statics are copied into each instance by the constructor, so changing them affects
        /// only exporters created afterwards.
        /// </summary>
        public static int ColumnLimit = 0x4000;
        public static int RowLimit = 1000000;

        ExcelWriterOpenXML m_writer;

        int m_rowLimit;
        int m_columnLimit;

        public ExcelXmlExporter()
        {
            CloseWithProgress = false;
            m_columnLimit = ColumnLimit;
            m_rowLimit = RowLimit;
        }

        protected override void InitIO()
        {
            Close( null );
            m_writer = new ExcelWriterOpenXML( m_rowLimit, m_columnLimit );
            m_writer.Open( Settings.Filename );
        }

        /// <summary>
        /// Calls Close first, which saves and nulls m_writer, and then deletes the partial file,
        /// so a cancelled export leaves no workbook behind.
        /// </summary>
        protected override void Cancel()
        {
            Close( null );
            File.Delete( Settings.Filename );
            if(m_writer != null)
            {
                m_writer.Close();
                m_writer = null;
            }
        }

        protected override void Close( IProgressMonitor monitor )
        {
            if(m_writer == null)
                return;

            // Saving can take a long time, so when a monitor is given, its task label is updated
            // before Save.
            if(monitor != null)
                monitor.Task = "Writing to disk (this may take a while)";
            m_writer.Save();

            m_writer.Close();
            m_writer = null;
        }

        protected override void AddDataPage( int pageIdx, IDataPage dataPage, IProgressMonitor monitor )
        {
            m_writer.AddDataPage( pageIdx, dataPage, monitor );   
        }
    }
}
