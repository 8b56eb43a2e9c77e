/*
 * Appends each install event's XML text as one line to the log file and flushes after every write.
 * If the file cannot be opened, logging silently does nothing.
 */
using System;
using System.IO;

namespace DrameVo.Installer
{
    internal class InstallLogger
    {
        StreamWriter m_writer;

        public InstallLogger(string logfilename)
        {
            try
            {
                // An existing log is kept and each run's events go after it.
                var stream = new FileStream(logfilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                stream.Seek(0, SeekOrigin.End);
                m_writer = new StreamWriter(stream);
                m_writer.AutoFlush = true;
            }
            catch (Exception)
            {
                // A null writer turns Log into a no-op instead of failing the install.
                m_writer = null;
            }
        }

        public void Log(InstallEvent installEvent)
        {
            if (m_writer != null)
                m_writer.WriteLine(installEvent.ToXml());
        }

        public void Close()
        {
            if (m_writer != null)
            {
                m_writer.Close();
                m_writer = null;
            }
        }
    }
}
