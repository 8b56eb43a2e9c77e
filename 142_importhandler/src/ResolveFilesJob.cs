/*
 * Background job that expands a list of files and folders into the files whose type is supported
 * for import. run walks the entries, searching each folder and its subfolders through
 * GetFileArray. It filters every file with Helpers.isFileTypeSupportedImport and collects matches
 * in order. Progress advances one unit per top-level entry, and cancellation is checked between
 * entries and between files.
 */
#region Using directives

using System;
using System.IO;

using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser.jobs;

#endregion


namespace importhandler
{
  public class ResolveFilesJob : Job
  {
    private string[] m_fileSystemEntries;
    private List<string> m_filesToImport;

    public ResolveFilesJob(string[] fileSystemEntries)
    {
      Name = calnera.Browser.Product.IsSisConverter ? "Collecting files to convert" : "Collecting files to import";
      m_fileSystemEntries = fileSystemEntries;
      m_filesToImport = new List<string>();
    }

    public string[] FilesToImport
    {
      // Returns a new array on each read, so callers cannot change the collected list.
      get { return m_filesToImport.ToArray(); }
    }

    public string[] FileSystemEntries
    {
      get { return m_fileSystemEntries; }
    }

    public override JobResult run(IProgressMonitor monitor)
    {
      monitor.BeginTask(m_fileSystemEntries.Length);

      foreach (string fsEntry in m_fileSystemEntries)
      {
        if (monitor.IsCanceled)
        {
          return JobResult.Canceled;
        }

        monitor.Task = Path.GetFileName(fsEntry);

        // check if directory => need to recurse!
        if ((File.GetAttributes(fsEntry) & FileAttributes.Directory) == FileAttributes.Directory)
        {
          processDirectory(fsEntry, monitor);
          monitor.Worked();
          continue;
        }

        // only add when file type is supported
        if (Helpers.isFileTypeSupportedImport(fsEntry))
        {
          m_filesToImport.Add(fsEntry);
          monitor.Worked();
          continue;
        };


        monitor.Worked();
      }

      if (monitor.IsCanceled)
      {
        return JobResult.Canceled;
      }

      return JobResult.OK;
    }


    /// <summary>
    /// Returns early on cancellation, and files already added stay in the list. The sub-task shows
    /// the number of files examined, not files accepted, in steps of 100.
    /// </summary>
    private void processDirectory(string directory, IProgressMonitor monitor)
    {
      monitor.Task = "Directory: " + directory;

      // get all files + files in sub dirs
      string[] files = GetFileArray(directory);

      int filesReaded = 0;
      int filesLookedAtForProgressCount = 0;
      foreach (string file in files)
      {
        if (monitor.IsCanceled)
        {
          return;
        }

        // only add when file type is supported
        if (Helpers.isFileTypeSupportedImport(file))
        {
          m_filesToImport.Add(file);
        }

        filesLookedAtForProgressCount++;
        if (filesLookedAtForProgressCount == 100)
        {
          filesReaded += filesLookedAtForProgressCount;
          filesLookedAtForProgressCount = 0;

          monitor.SubTask = filesReaded.ToString() + " files found";
        }
      }

      monitor.SubTask = string.Empty;
    }

    /// <summary>
    /// Returns full paths, with this folder's files first and then each subfolder's, depth first.
    /// Any exception is swallowed, so a folder that cannot be listed contributes only the files
    /// gathered before the failure.
    /// </summary>
    public static string[] GetFileArray(string path)
    {
      List<string> files = new List<string>();

      try
      {
        files.AddRange(Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly).Select<string, FileInfo>(f => new FileInfo(f)).Select<FileInfo, string>(f => f.FullName));

        // add files from sub folders
        string[] folders = Directory.GetDirectories(path);
        foreach (string folder in folders)
        {
          files.AddRange(GetFileArray(folder));
        }
      }
      catch (UnauthorizedAccessException)
      {
      }
      catch (Exception)
      {
      }

      return files.ToArray();
    }
  }
}
