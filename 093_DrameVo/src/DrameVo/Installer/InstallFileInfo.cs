/*
 * Pairs a file path with a settable install directory; the extension-less name and last UTC write
 * time are derived from the path on every read, so the time tracks the file's current state.
 */
using System;
using System.IO;

namespace DrameVo.Installer
{
  internal class InstallFileInfo
  {
    readonly string m_fileName;

    public InstallFileInfo(string fileName)
    {
      this.m_fileName = fileName;
    }

    public DirectoryInfo InstallDir { get; set; }

    public string FileNameNoExt
    {
      get
      {
        return Path.GetFileNameWithoutExtension(this.m_fileName);
      }
    }

    public string FileName
    {
      get
      {
        return this.m_fileName;
      }
    }

    public DateTime LastWriteTimeUtc
    {
      get
      {
        return File.GetLastWriteTimeUtc(this.m_fileName);
      }
    }
  }
}
