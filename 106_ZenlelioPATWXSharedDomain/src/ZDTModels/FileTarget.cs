/*
 * Groups a target file name, path and repository; the constructor sets them once, and private
 * setters keep other classes from changing them.
 */
namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public class FileTarget
    {
        public string TargetFile { get; private set; }
        public string TargetPath { get; private set; }
        public string TargetRepository { get; private set; }

        public FileTarget(string targetFile, string targetPath, string targetRepository)
        {
            this.TargetFile = targetFile;
            this.TargetPath = targetPath;
            this.TargetRepository = targetRepository;
        }
    }
}
