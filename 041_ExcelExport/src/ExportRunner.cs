/*
 * Runs one export described by an ExportSettings. The constructor rejects missing settings, a
 * missing data source or a missing filename. Run picks an exporter for the configured format and
 * hands it the settings, then disposes the data source if it is disposable.
 */
using System;
using calnera.ImageAbstraction;
using ExcelExport.Exporter;

namespace ExcelExport;

public class ExportRunner
{
    readonly ExportSettings m_settings;

    public ExportRunner( ExportSettings settings )
    {
        m_settings = settings ?? throw new ArgumentNullException(nameof(settings));
        if (m_settings.DataSource == null)
            throw new ArgumentNullException(nameof(m_settings.DataSource));
        if(m_settings.Filename == null)
            throw new ArgumentNullException( nameof(m_settings.Filename) );
    }

    public IErrorHandler ErrorHandler { get; set; }

    public void Run( IProgressMonitor monitor )
    {
        try
        {
            RunCore( monitor );
        }
        finally
        {
            // Runs whether the export finished, was cancelled or threw, so a disposable data
            // source is released in every case.
            if(m_settings?.DataSource is IDisposable disposableSrc)
                disposableSrc.Dispose();
        }
    }

    void RunCore( IProgressMonitor monitor )
    {
        IExporter exporter;
        switch(m_settings.Format)
        {
            case ExportFormatTypes.ExcelXml:
                exporter = new ExcelXmlExporter();
                break;
            case ExportFormatTypes.CSV:
                // Only the text-based exporters take the culture; the Excel exporter formats
                // numbers with XmlConvert instead.
                exporter = new CSVExporter( m_settings.Culture );
                break;
            case ExportFormatTypes.TextTab:
                exporter = new TextExporter( m_settings.Culture );
                break;
            default:
                throw new Exception( "invalid Format" );
        }
        exporter.SaveDataSource( m_settings, monitor );
    }

    /// <summary>
    /// Replaces a null ErrorHandler with a NullErrorHandler so later code can use the property
    /// without a null check.
    /// </summary>
    public void CheckErrorHandler()
    {
        if(ErrorHandler == null)
            ErrorHandler = new NullErrorHandler();
    }
}
