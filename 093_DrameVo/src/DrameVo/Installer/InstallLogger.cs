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
                // FileMode.OpenOrCreate does not truncate, so new lines overwrite an existing log
                // from its start; a shorter run leaves older text after the last line written.
                var stream = new FileStream(logfilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                m_writer = new StreamWriter(stream);
                m_writer.AutoFlush = true;
            }
            catch (Exception)
            {
                // A log that cannot be opened turns every Log and Close call into a no-op instead
                // of stopping the install.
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
