/*
 * Lets the user export the current stack view through a native multiformat writer and then queues
 * the export as a background job. The constructor creates the writer, which this object owns until
 * it is disposed. Each run lets a MultiformatExporterDialog fill the format list from that writer.
 * Only after OK are the choices copied into ExportSettings and handed to an ExportJob scheduled
 * against the document. The helpers for file names, free disk space and overwrite prompts share
 * state with that job, and run resets the overwrite choice for each export.
 */
using System;
using System.IO;
using System.Windows.Forms;
using calnera.browser.jobs;
using static calnera.BrowserUI;

namespace calnera.browser;

internal unsafe partial class MultiformatExporter : Exporter, IDisposable
{
  /// <summary>
  /// Native writer owned by this exporter: it is created in the constructor, lent to every dialog,
  /// and freed only by DestroyWriter.
  /// </summary>
  private WriteMultiformatFile* m_multiformatwriter;
  /// <summary>
  /// When true, checkFileExists reuses m_lastSettingFileExists for every later existing file
  /// without asking again.
  /// </summary>
  private bool                  m_checkFileExistsApplyToAll;
  private int                   m_lastSettingFileExists;

  public MultiformatExporter()
  {
    m_multiformatwriter         = WriteMultiformatFile.im(WriteMultiformatFile.NewIm(1));
    m_checkFileExistsApplyToAll = false;
    m_lastSettingFileExists     = 2;
  }

  private void DestroyWriter()
  {
    // The null check and the reset below let Dispose run more than once without freeing the writer
    // twice.
    if (m_multiformatwriter is null)
    {
      return;
    }

    WriteMultiformatFile.delete(m_multiformatwriter, 1);
    m_multiformatwriter = null;
  }

  public override void run(ViewerContext viewerContext)
  {
    // A new export starts without an earlier "apply to all" answer, so the first existing file
    // prompts again.
    m_checkFileExistsApplyToAll = false;
    job(viewerContext);
  }

  /// <summary>
  /// Inserts before the last dot, so "a.b.tif" with "_1" becomes "a.b_1.tif"; with no dot, "export"
  /// becomes "export_1".
  /// </summary>
  private string InsertStringBeforePoint(string filename,
                                         string str)
  {
    int index = filename.LastIndexOf(".");

    if (index >= 0)
    {
      filename = filename.Insert(index, str);
    }
    else
    {
      filename += str;
    }

    GC.KeepAlive(this);
    return filename;
  }

  /// <summary>
  /// Returns false only when the drive's free bytes are at most sizeToCheck (100 free, 100 needed
  /// gives false); a path with no root or any exception lets the export go on.
  /// </summary>
  private bool checkDiskSize(string path,
                             long   sizeToCheck)
  {
    try
    {
      string pathRoot = Path.GetPathRoot(path);

      if (string.IsNullOrEmpty(pathRoot))
      {
        return true;
      }

      DriveInfo driveInfo     = new DriveInfo(pathRoot);
      bool      totalFreeSpace = !(driveInfo.TotalFreeSpace <= sizeToCheck);
      GC.KeepAlive(this);
      return totalFreeSpace;
    }
    catch (Exception)
    {
      return true;
    }
  }

  private void job(ViewerContext viewerContext)
  {
    MultiformatExporterDialog multiformatExporterDialog = new MultiformatExporterDialog(this.m_multiformatwriter);

    // Only stack views can be exported; for any other view model no dialog is shown.
    if (!(viewerContext.getViewModel() is StackViewModel stackViewModel))
    {
      GC.KeepAlive(this);
      return;
    }

    multiformatExporterDialog.setSelectionAvailable(!stackViewModel.getViewSelection().IsEmpty);
    global::calnera.ImageAbstraction.IImage5D scope = stackViewModel.getScope();
    multiformatExporterDialog.setPixeltype(scope.PixelType);

    if (multiformatExporterDialog.ShowDialog() != DialogResult.OK)
    {
      GC.KeepAlive(this);
      return;
    }

    ExportSettings exportSettings = new ExportSettings();
    exportSettings.viewerContext = viewerContext;
    exportSettings.document      = viewerContext.getDocument();
    exportSettings.writeBGRA       = !multiformatExporterDialog.useSingleChannel();
    exportSettings.selectedRegion  = multiformatExporterDialog.getSelectedRegion();
    exportSettings.Filetype        = multiformatExporterDialog.getFileExtension();
    exportSettings.Filename        = multiformatExporterDialog.getFileName();
    exportSettings.overlaySettings = multiformatExporterDialog.getOverlaySettings();

    ExportJob exportJob = new ExportJob(this, exportSettings);
    exportJob.Name = "Multiformat Exporter";
    // The rule ties the job to this document so the scheduler can keep it apart from other work on
    // the same document.
    exportJob.Rule = new DocumentSchedulingRule(exportSettings.document);
    global::calnera.Browser.JobManager.schedule(exportJob, JobSchedulingFlags.Scheduled);
    GC.KeepAlive(this);
  }

  /// <summary>
  /// Returns 8 when the file does not exist; otherwise returns the overwrite answer, asking only
  /// when "apply to all" is not set.
  /// </summary>
  private int checkFileExists(string fileName,
                              string documentName)
  {
    if (File.Exists(fileName))
    {
      if (!m_checkFileExistsApplyToAll)
      {
        OverwriteDialog overwriteDialog = new OverwriteDialog(fileName, documentName);

        WindowManager.showDialog(overwriteDialog);

        int state = overwriteDialog.getState();
        m_lastSettingFileExists = state;

        // Bit 16 of the answer sets "apply to all"; it is cleared below, so a state of 17 is
        // stored and returned as 1.
        if ((state & 16) != 0)
        {
          m_checkFileExistsApplyToAll = true;
        }
        else
        {
          m_checkFileExistsApplyToAll = false;
        }

        m_lastSettingFileExists &= -17;
      }

      return m_lastSettingFileExists;
    }

    return 8;
  }

  /// <summary>
  /// Only the disposing path frees the native writer.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
    {
      DestroyWriter();
    }
  }

  public sealed override void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
    GC.KeepAlive(this);
  }
}
