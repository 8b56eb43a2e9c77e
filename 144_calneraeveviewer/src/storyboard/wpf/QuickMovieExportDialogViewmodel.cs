using System.IO;
using calnera.browser;
using Vision.Wpf.Controls.Parts;

namespace calnera.eveviewer.storyboard.wpf
{
    /// <summary>
    /// The target of a quick movie export: a movie file named after the document, in the document's folder.
    /// </summary>
    public class QuickMovieExportDialogViewmodel
    {
        public QuickMovieExportDialogViewmodel(Document document)
        {
            SaveFileInfo = new SaveFileInfo
            {
                FileTypes = new[] { new FileType("MPEG-4 Video", "mp4"), new FileType("AVI Video", "avi") }
            };
            string path = document?.getFilePath();
            if (!string.IsNullOrEmpty(path))
            {
                SaveFileInfo.TargetFolder = Path.GetDirectoryName(path);
                SaveFileInfo.FileName = Path.GetFileNameWithoutExtension(path) + ".mp4";
            }
        }

        public SaveFileInfo SaveFileInfo { get; }
    }
}
