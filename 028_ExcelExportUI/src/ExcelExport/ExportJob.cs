/*
 * Runs a spreadsheet export as a background job. The work goes to an ExportRunner built from the
 * settings, and the job exposes that runner's error handler. A thrown exception gives Failure, a
 * canceled monitor gives Cancel, and anything else gives Success.
 */
using System;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using ExcelExport.Exporter;

namespace ExcelExport
{
    public class ExportJob : Job
  {
    private ExportRunner m_runner;
    public ExportJob (ExportSettings settings)
    {
      Name = "Saving File";
      m_runner = new ExportRunner (settings);
    }

    public IErrorHandler ErrorHandler
    {
      get { return m_runner.ErrorHandler; }
      set { m_runner.ErrorHandler = value; }
    }

    public override JobResult run (IProgressMonitor monitor)
    {
      try
        {
        m_runner.Run (monitor);
        }
      catch (Exception e)
        {
        var err = new ErrorDescription ("Export failed: " + e.Message, e);
        m_runner.CheckErrorHandler ();
        // The exception is reported through the handler and not rethrown, so callers see only the
        // Failure result.
        m_runner.ErrorHandler.HandleError (err);
        return JobResult.Failure;
        }
      if (!monitor.IsCanceled)
        {
        return JobResult.Success;
        }
      return JobResult.Cancel;
    }
  }
}
