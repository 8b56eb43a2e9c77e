using System.IO;
using Vision.Wpf.Controls;

namespace AITrainings
{
    /// <summary>
    /// Data class representing a file to be uploaded.
    /// </summary>
    public class UploadEntry : PropertyChangedModel
    {
        private FileUploadState m_state;
        private double progress;

        /// <summary>
        /// Creates an entry for the given file and determines its size.
        /// </summary>
        /// <param name="filename">The name of the file.</param>
        public UploadEntry(string filename)
        {
            Path = filename;
            try
            {
                FileSize = new FileInfo(filename).Length;
            }
            catch
            {
                // -1 marks the size as unknown. Upload progress and the total work treat such
                // files as zero bytes.
                FileSize = -1;
            }
        }

        /// <summary>
        /// The full file path.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// The upload state of this file.
        /// </summary>
        public FileUploadState State
        {
            get => m_state;
            set => SetProperty(ref m_state, value);
        }

        /// <summary>
        /// The upload progress of this file. 0..1.
        /// </summary>
        public double Progress
        {
            get => progress;
            set => SetProperty(ref progress, value);
        }

        /// <summary>
        /// The file size in bytes. Negative if unknown.
        /// </summary>
        public long FileSize { get; } 
    }
}
